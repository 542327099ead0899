using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using Jalnetor.Metadata.Data;

namespace Jalnetor.Metadata.BusinessComponent
{
    /// <summary>
    /// A document template with its engine, data collection and versions.
    /// </summary>
    public class DocumentTemplate : IDocumentTemplateData
    {
        /// <summary>Gets or sets the id.</summary>
        public long DocumentTemplateID { get; set; }

        /// <summary>Gets or sets the code.</summary>
        public string Code { get; set; }

        /// <summary>Gets or sets the id of the data collection.</summary>
        public long? ProcessHandlerID { get; set; }

        /// <summary>Gets or sets the data collection.</summary>
        [ForeignKey(nameof(ProcessHandlerID))]
        public virtual ProcessHandler ProcessHandler { get; set; }

        /// <summary>Gets or sets the generation type (StaticValues.DocumentGenerationType).</summary>
        public short? DocumentGenerationType { get; set; }

        /// <summary>Gets or sets the name of the template in the engine.</summary>
        public string ExternalTemplateName { get; set; }

        /// <summary>Gets or sets the template's additional info XML for the engine.</summary>
        public string XmlExternalEngineAdditionalInfo { get; set; }

        /// <summary>Gets or sets the engine additional info text.</summary>
        public string EngineAdditionalInfo { get; set; }

        /// <summary>Gets or sets the id of the production engine.</summary>
        public long? DocumentProductionEngineID { get; set; }

        /// <summary>Gets or sets the production engine.</summary>
        [ForeignKey(nameof(DocumentProductionEngineID))]
        public virtual DocumentProductionEngine DocumentProductionEngine { get; set; }

        /// <summary>Gets or sets the versions.</summary>
        public virtual ICollection<DocumentTemplateVersion> DocumentTemplateVersions { get; set; } = new List<DocumentTemplateVersion>();

        /// <summary>Gets or sets the e-mail format (1: HTML).</summary>
        public short? EmailFormatType { get; set; }

        /// <summary>Gets or sets the file type (2: an e-mail).</summary>
        public short? FileType { get; set; }
    }
}
