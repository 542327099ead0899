// Stand-in: the document generation engine, an outside renderer that the system names in a
// production engine's info. This one fills a plain-text template file.
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Jalnetor.Metadata.Data.Enums;

namespace Jalnetor.Framework.DocumentProduction
{
    /// <summary>
    /// Renders the template file named externalTemplateName from the engine info's TemplateFolder,
    /// replacing each {Name} with the text of the first Name element of the parameters XML, else of
    /// the data XML. The engine info's OutputFile is the document's path and name, and
    /// PrintRestriction true restricts printing.
    /// </summary>
    public class TemplateRenderer : IDocumentGenerationHandler
    {
        /// <summary>
        /// Gets the engine info's OutputFile.
        /// </summary>
        public string FilePath { get; private set; }

        /// <summary>
        /// Gets the engine info's OutputFile.
        /// </summary>
        public string Filename => FilePath;

        /// <summary>
        /// Renders the document. A non-interactive run returns it in report; an interactive run
        /// writes it to OutputFile and returns that as URLToDocument. A missing template file gives
        /// a "Failed: ...;" status without XMLResponse.
        /// </summary>
        public string GenerateDocument(string externalTemplateName, string xmlExternalEngineAdditionalInfo, string xmlData, string parameters, StaticValues.DocumentGenerationType generationType, out Stream report, out bool hasPrintRestriction)
        {
            var info = Load(xmlExternalEngineAdditionalInfo);
            FilePath = Text(info, "OutputFile");
            hasPrintRestriction = string.Equals(Text(info, "PrintRestriction"), "true", StringComparison.OrdinalIgnoreCase);
            report = null;

            var template = Path.Combine(Text(info, "TemplateFolder") ?? string.Empty, externalTemplateName);
            if (!File.Exists(template))
            {
                return $"Failed: template {externalTemplateName} not found;";
            }

            XmlDocument parameterXml = Load(parameters), dataXml = Load(xmlData);
            var document = Regex.Replace(File.ReadAllText(template), @"\{(\w+)\}",
                match => Text(parameterXml, match.Groups[1].Value) ?? Text(dataXml, match.Groups[1].Value) ?? match.Value);

            if (generationType == StaticValues.DocumentGenerationType.Interactive)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, document);
                return $"<XMLResponse><URLToDocument>{FilePath}</URLToDocument></XMLResponse>";
            }

            report = new MemoryStream(Encoding.UTF8.GetBytes(document));
            return "<XMLResponse/>";
        }

        private static XmlDocument Load(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return null;
            }

            var document = new XmlDocument();
            document.LoadXml(xml);
            return document;
        }

        private static string Text(XmlDocument xml, string name)
        {
            return xml?.SelectSingleNode($"//*[local-name()='{name}']")?.InnerText;
        }
    }
}
