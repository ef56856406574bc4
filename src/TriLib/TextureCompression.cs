namespace TriLib
{
    /// <summary>
    /// Determines the type of compression which could be applied to some texture.
    /// </summary>
    public enum TextureCompression
    {
        /// <summary>
        /// None is 0, so it is the default for any unset field and matches the default in
        /// TexturePreLoadHandle.
        /// </summary>
        None = 0,
        NormalQuality = 1,
        HighQuality = 2,
    }
}
