namespace TriLib
{
    /// <summary>
    /// Represents a delegate which is called after a metadata is processed.
    /// </summary>
    public delegate void MetadataProcessedHandle(AssimpMetadataType metadataType, uint metadataIndex, string metadataKey, object metadataValue);
}
