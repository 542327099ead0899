namespace Jalnetor.Metadata.BusinessComponent
{
    /// <summary>
    /// A configurable field of a template version.
    /// </summary>
    public class DocumentTemplateField
    {
        /// <summary>Gets or sets the id.</summary>
        public long DocumentTemplateFieldID { get; set; }

        /// <summary>Gets or sets the id of the template version.</summary>
        public long DocumentTemplateVersionID { get; set; }

        /// <summary>Gets or sets the configurable field (6111: the document type code).</summary>
        public long ConfigurableFieldID { get; set; }

        /// <summary>Gets or sets the default value.</summary>
        public string DefaultValue { get; set; }
    }
}
