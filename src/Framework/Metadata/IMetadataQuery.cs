namespace Jalnetor.Framework.Metadata
{
    /// <summary>
    /// Queries of the metadata database.
    /// </summary>
    public interface IMetadataQuery
    {
        /// <summary>
        /// Returns the external reference of the process handler of the metadata document's
        /// template, or null when it has none.
        /// </summary>
        string GetDocumentTemplateProcessHandlerExternalReference(long metadataDocumentId, short documentLevel);
    }
}
