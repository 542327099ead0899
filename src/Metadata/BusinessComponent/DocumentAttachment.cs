using System.ComponentModel.DataAnnotations.Schema;

namespace Jalnetor.Metadata.BusinessComponent
{
    /// <summary>
    /// An attachment of an e-mail document: another document, or a stored file.
    /// </summary>
    public class DocumentAttachment
    {
        /// <summary>Gets or sets the id.</summary>
        public long DocumentAttachmentID { get; set; }

        /// <summary>Gets or sets the id of the e-mail document.</summary>
        public long DocumentID { get; set; }

        /// <summary>Gets or sets the e-mail document.</summary>
        [ForeignKey(nameof(DocumentID))]
        public virtual Document Document { get; set; }

        /// <summary>Gets or sets the id of the attached document.</summary>
        public long? AttachmentDocumentID { get; set; }

        /// <summary>Gets or sets the attached document.</summary>
        [ForeignKey(nameof(AttachmentDocumentID))]
        public virtual Document AttachmentDocument { get; set; }

        /// <summary>Gets or sets the location of an attached file.</summary>
        public string Attachment { get; set; }
    }
}
