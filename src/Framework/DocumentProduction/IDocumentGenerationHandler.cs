using System.IO;
using Jalnetor.Metadata.Data.Enums;

namespace Jalnetor.Framework.DocumentProduction
{
    /// <summary>
    /// A document generation engine, named in the production engine's info.
    /// </summary>
    public interface IDocumentGenerationHandler
    {
        /// <summary>
        /// Gets the path that the generated document is stored under.
        /// </summary>
        string FilePath { get; }

        /// <summary>
        /// Gets the file name of the generated document.
        /// </summary>
        string Filename { get; }

        /// <summary>
        /// Generates the document from the template and returns the engine's status XML; the
        /// document comes back in report (none for interactive runs).
        /// </summary>
        string GenerateDocument(string externalTemplateName, string xmlExternalEngineAdditionalInfo, string xmlData, string parameters, StaticValues.DocumentGenerationType generationType, out Stream report, out bool hasPrintRestriction);
    }
}
