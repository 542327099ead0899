using System.Collections.Generic;

namespace Jalnetor.Metadata.BusinessComponent
{
    /// <summary>
    /// A version of a document template.
    /// </summary>
    public class DocumentTemplateVersion
    {
        /// <summary>Gets or sets the id.</summary>
        public long DocumentTemplateVersionID { get; set; }

        /// <summary>Gets or sets the id of the template.</summary>
        public long DocumentTemplateID { get; set; }

        /// <summary>Gets or sets whether this is the latest version.</summary>
        public bool? IsLatestVersion { get; set; }

        /// <summary>Gets or sets the fields.</summary>
        public virtual ICollection<DocumentTemplateField> DocumentTemplateFields { get; set; } = new List<DocumentTemplateField>();
    }
}
