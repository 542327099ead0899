namespace Jalnetor.Metadata.BusinessComponent
{
    /// <summary>
    /// A recipient of an e-mail document.
    /// </summary>
    public class DocumentRecipient
    {
        /// <summary>Gets or sets the id.</summary>
        public long DocumentRecipientID { get; set; }

        /// <summary>Gets or sets the id of the document.</summary>
        public long DocumentID { get; set; }

        /// <summary>Gets or sets the recipient type (1 To, 2 Cc, 3 Bcc).</summary>
        public short? RecipientType { get; set; }

        /// <summary>Gets or sets the e-mail address.</summary>
        public string Email { get; set; }
    }
}
