using Jalnetor.Metadata.Data;

namespace Jalnetor.Framework.Common
{
    /// <summary>
    /// A control log of a document.
    /// </summary>
    public interface IDocumentControlLog : IDocumentControlLogData
    {
        /// <summary>
        /// Gets or sets the location of the stored document.
        /// </summary>
        string Folder { get; set; }

        /// <summary>
        /// Gets or sets the store's reference of the document.
        /// </summary>
        string ExternalReference { get; set; }

        /// <summary>
        /// Gets or sets the status (StaticValues.DocumentStatus).
        /// </summary>
        short? DocumentStatus { get; set; }

        /// <summary>
        /// Gets or sets the name of the document.
        /// </summary>
        string DocumentName { get; set; }
    }
}
