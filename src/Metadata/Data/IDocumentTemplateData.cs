namespace Jalnetor.Metadata.Data
{
    /// <summary>
    /// A document template record.
    /// </summary>
    public interface IDocumentTemplateData
    {
        /// <summary>
        /// Gets the code of the template.
        /// </summary>
        string Code { get; }

        /// <summary>
        /// Gets the file type (2: an e-mail).
        /// </summary>
        short? FileType { get; }

        /// <summary>
        /// Gets the template's additional info XML for the engine.
        /// </summary>
        string XmlExternalEngineAdditionalInfo { get; }

        /// <summary>
        /// Gets the name of the template in the engine.
        /// </summary>
        string ExternalTemplateName { get; }
    }
}
