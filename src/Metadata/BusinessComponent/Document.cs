using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using Jalnetor.Framework.Metadata;
using Jalnetor.Metadata.Data;

namespace Jalnetor.Metadata.BusinessComponent
{
    /// <summary>
    /// A document with its recipients, attachments, control logs and the metadata document that
    /// configures it.
    /// </summary>
    public class Document : IDocumentData
    {
        /// <summary>Gets or sets the id.</summary>
        public long DocumentID { get; set; }

        /// <summary>Gets or sets the draft status (StaticValues.DocumentDraftStatus).</summary>
        public short? DocumentDraftStatus { get; set; }

        /// <summary>Gets or sets the recipients.</summary>
        public virtual ICollection<DocumentRecipient> DocumentRecipient { get; set; } = new List<DocumentRecipient>();

        /// <summary>Gets or sets the attachments.</summary>
        [InverseProperty(nameof(BusinessComponent.DocumentAttachment.Document))]
        public virtual ICollection<DocumentAttachment> DocumentAttachment { get; set; } = new List<DocumentAttachment>();

        /// <summary>Gets or sets the control logs.</summary>
        public virtual ICollection<DocumentControlLog> DocumentControlLog { get; set; } = new List<DocumentControlLog>();

        /// <summary>Gets or sets the id of the product document.</summary>
        public long? ProductDocumentID { get; set; }

        /// <summary>Gets or sets the product document.</summary>
        [ForeignKey(nameof(ProductDocumentID))]
        public virtual ProductDocument ProductDocument { get; set; }

        /// <summary>Gets or sets the id of the accounting company document.</summary>
        public long? AccCompanyDocumentID { get; set; }

        /// <summary>Gets or sets the accounting company document.</summary>
        [ForeignKey(nameof(AccCompanyDocumentID))]
        public virtual AccCompanyDocument InternalAccCompanyDocument { get; set; }

        /// <summary>Gets or sets the id of the name usage type document.</summary>
        public long? NameUsageTypeDocumentID { get; set; }

        /// <summary>Gets or sets the name usage type document.</summary>
        [ForeignKey(nameof(NameUsageTypeDocumentID))]
        public virtual NameUsageTypeDocument InternalNameUsageTypeDocument { get; set; }

        /// <summary>Gets or sets the id of the ledger account document.</summary>
        public long? LedgerAccountDocumentID { get; set; }

        /// <summary>Gets or sets the ledger account document.</summary>
        [ForeignKey(nameof(LedgerAccountDocumentID))]
        public virtual LedgerAccountDocument InternalLedgerAccountDocument { get; set; }

        /// <summary>Gets whichever of the four metadata documents is set.</summary>
        [NotMapped]
        public IMetadataDocument MetadataDocument => (IMetadataDocument)ProductDocument ?? (IMetadataDocument)InternalAccCompanyDocument
            ?? (IMetadataDocument)InternalNameUsageTypeDocument ?? InternalLedgerAccountDocument;
    }
}
