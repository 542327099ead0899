using System;
using System.ComponentModel.DataAnnotations.Schema;
using Jalnetor.Framework.Common;

namespace Jalnetor.Metadata.BusinessComponent
{
    /// <summary>
    /// A production run of a document, with its status and output.
    /// </summary>
    public class DocumentControlLog : IDocumentControlLog
    {
        /// <summary>Gets or sets the id.</summary>
        public long DocumentControlLogID { get; set; }

        /// <summary>Gets or sets the id of the document.</summary>
        public long? DocumentID { get; set; }

        /// <summary>Gets or sets the document.</summary>
        [ForeignKey(nameof(DocumentID))]
        [InverseProperty(nameof(BusinessComponent.Document.DocumentControlLog))]
        public virtual Document Document { get; set; }

        /// <summary>Gets or sets the id of the batch.</summary>
        public long? BatchControlLogID { get; set; }

        /// <summary>Gets or sets the batch.</summary>
        [ForeignKey(nameof(BatchControlLogID))]
        public virtual BatchControlLog BatchControlLog { get; set; }

        /// <summary>Gets or sets the location of the stored document.</summary>
        public string Folder { get; set; }

        /// <summary>Gets or sets the reply address.</summary>
        public string UrlReplyAddress { get; set; }

        /// <summary>Gets or sets the name of the document.</summary>
        public string DocumentName { get; set; }

        /// <summary>Gets or sets the store's reference of the document.</summary>
        public string ExternalReference { get; set; }

        /// <summary>Gets or sets the time the log was created.</summary>
        public DateTime? CreatedTime { get; set; }

        /// <summary>Gets or sets the status (StaticValues.DocumentStatus).</summary>
        public short? DocumentStatus { get; set; }

        /// <summary>Gets or sets the print action (StaticValues.DocumentPrintAction).</summary>
        public short? DocumentPrintAction { get; set; }

        /// <summary>Gets or sets the finalization action (StaticValues.DocumentFinalizationAction).</summary>
        public short? DocumentFinalizationAction { get; set; }

        /// <summary>Gets or sets the id of the error log header.</summary>
        public long? ErrorLogHeaderID { get; set; }

        /// <summary>Gets or sets the error log header.</summary>
        [ForeignKey(nameof(ErrorLogHeaderID))]
        public virtual ErrorLogHeader ErrorLogHeader { get; set; }

        /// <summary>Gets or sets the time production ended.</summary>
        public DateTime? EndTime { get; set; }

        /// <summary>Gets or sets the data XML.</summary>
        public string XmlData { get; set; }

        /// <summary>Gets or sets the parameters XML.</summary>
        public string XmlParameters { get; set; }

        /// <summary>Gets or sets the size in KB.</summary>
        public long? FileSize { get; set; }

        /// <summary>Gets or sets the time the document was sent by e-mail.</summary>
        public DateTime? DateEmailSent { get; set; }

        /// <summary>Gets or sets the id of the user who sent it.</summary>
        public long? EmailSentByUserID { get; set; }
    }
}
