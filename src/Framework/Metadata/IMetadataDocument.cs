namespace Jalnetor.Framework.Metadata
{
    /// <summary>
    /// The configuration of a document at one of the document levels.
    /// </summary>
    public interface IMetadataDocument
    {
        /// <summary>
        /// Gets the id of the metadata document within its level.
        /// </summary>
        long MetadataDocumentID { get; }

        /// <summary>
        /// Gets the document level (StaticValues.DocumentLevel).
        /// </summary>
        short? DocumentLevel { get; }

        /// <summary>
        /// Gets the code of the document template.
        /// </summary>
        string DocumentTemplateCode { get; }
    }
}
