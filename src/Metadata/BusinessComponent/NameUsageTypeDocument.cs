using System.ComponentModel.DataAnnotations.Schema;
using Jalnetor.Framework.Metadata;

namespace Jalnetor.Metadata.BusinessComponent
{
    /// <summary>
    /// A document configured for a name usage type (level 6).
    /// </summary>
    public class NameUsageTypeDocument : IMetadataDocument
    {
        /// <summary>Gets or sets the id.</summary>
        public long NameUsageTypeDocumentID { get; set; }

        /// <summary>Gets or sets the document level (StaticValues.DocumentLevel).</summary>
        public short? DocumentLevel { get; set; }

        /// <summary>Gets or sets the id of the template.</summary>
        public long? DocumentTemplateID { get; set; }

        /// <summary>Gets or sets the template.</summary>
        [ForeignKey(nameof(DocumentTemplateID))]
        public virtual DocumentTemplate InternalDocumentTemplate { get; set; }

        /// <summary>Gets or sets the id of the condition handler.</summary>
        public long? ProcessHandlerID { get; set; }

        /// <summary>Gets or sets the condition handler.</summary>
        [ForeignKey(nameof(ProcessHandlerID))]
        public virtual ProcessHandler ProcessHandler { get; set; }

        /// <summary>Gets the id.</summary>
        [NotMapped]
        public long MetadataDocumentID => NameUsageTypeDocumentID;

        /// <summary>Gets the code of the template.</summary>
        [NotMapped]
        public string DocumentTemplateCode => InternalDocumentTemplate?.Code;
    }
}
