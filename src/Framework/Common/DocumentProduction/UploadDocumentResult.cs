namespace Jalnetor.Framework.Common.DocumentProduction
{
    /// <summary>
    /// Where a document store filed a document.
    /// </summary>
    public class UploadDocumentResult
    {
        /// <summary>
        /// Gets or sets the location of the stored document.
        /// </summary>
        public string Folder { get; set; }

        /// <summary>
        /// Gets or sets the store's own reference of the document.
        /// </summary>
        public string ExternalDocumentReference { get; set; }

        /// <summary>
        /// Gets or sets whether the upload finishes later.
        /// </summary>
        public bool IsDocumentUploadDelayed { get; set; }
    }
}
