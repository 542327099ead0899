using System.ComponentModel.DataAnnotations.Schema;
using Jalnetor.Framework.Metadata;

namespace Jalnetor.Metadata.BusinessComponent
{
    /// <summary>
    /// A document configured for a product (levels 1-3).
    /// </summary>
    public class ProductDocument : IMetadataDocument
    {
        /// <summary>Gets or sets the id.</summary>
        public long ProductDocumentID { get; set; }

        /// <summary>Gets or sets the document level (StaticValues.DocumentLevel).</summary>
        public short? DocumentLevel { get; set; }

        /// <summary>Gets or sets the id of the template.</summary>
        public long? DocumentTemplateID { get; set; }

        /// <summary>Gets or sets the template.</summary>
        [ForeignKey(nameof(DocumentTemplateID))]
        public virtual DocumentTemplate DocumentTemplate { get; set; }

        /// <summary>Gets or sets the id of the condition handler.</summary>
        public long? DocumentConditionProcessHandlerID { get; set; }

        /// <summary>Gets or sets the condition handler.</summary>
        [ForeignKey(nameof(DocumentConditionProcessHandlerID))]
        public virtual ProcessHandler InternalDocumentConditionProcessHandler { get; set; }

        /// <summary>Gets or sets the id of the product version.</summary>
        public long? ProductVersionID { get; set; }

        /// <summary>Gets or sets the product version.</summary>
        [ForeignKey(nameof(ProductVersionID))]
        public virtual ProductVersion ProductVersion { get; set; }

        /// <summary>Gets the product version that the document belongs to.</summary>
        [NotMapped]
        public object Parent => ProductVersion;

        /// <summary>Gets the id.</summary>
        [NotMapped]
        public long MetadataDocumentID => ProductDocumentID;

        /// <summary>Gets the code of the template.</summary>
        [NotMapped]
        public string DocumentTemplateCode => DocumentTemplate?.Code;
    }
}
