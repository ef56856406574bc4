/*
 * Picture sizes from Small to ExtraLarge, numbered from one rather than zero.
 */
namespace Xbox {
public enum UserPictureSize
  {
    Small = 1,
    Medium = 2,
    Large = 3,
    ExtraLarge = 4,
  }
}
