using System;
using Jalnetor.Metadata.Data;

namespace Jalnetor.Framework.Common
{
    /// <summary>
    /// The fields of a document control log that a production run writes.
    /// </summary>
    public class DocumentControlLogData : IDocumentControlLogData
    {
        /// <summary>
        /// Gets or sets the id of the log.
        /// </summary>
        public long DocumentControlLogID { get; set; }

        /// <summary>
        /// Gets or sets the reply address (the URL of an interactive document).
        /// </summary>
        public string UrlReplyAddress { get; set; }

        /// <summary>
        /// Gets or sets the size of the document.
        /// </summary>
        public long? FileSize { get; set; }

        /// <summary>
        /// Gets or sets the name of the document.
        /// </summary>
        public string DocumentName { get; set; }

        /// <summary>
        /// Gets or sets the location of the stored document.
        /// </summary>
        public string Folder { get; set; }

        /// <summary>
        /// Gets or sets the store's reference of the document.
        /// </summary>
        public string ExternalReference { get; set; }

        /// <summary>
        /// Gets or sets the time production ended.
        /// </summary>
        public DateTime? EndTime { get; set; }

        /// <summary>
        /// Gets or sets the data XML.
        /// </summary>
        public string XmlData { get; set; }

        /// <summary>
        /// Gets or sets the parameters XML.
        /// </summary>
        public string XmlParameters { get; set; }

        /// <summary>
        /// Gets or sets the status (StaticValues.DocumentStatus).
        /// </summary>
        public short? DocumentStatus { get; set; }
    }
}
