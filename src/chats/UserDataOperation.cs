/*
 * Add, remove and replace operation kinds, implicitly numbered 0, 1 and 2.
 */
namespace chats {
public enum UserDataOperation
  {
    Add,
    Remove,
    Replace,
  }
}
