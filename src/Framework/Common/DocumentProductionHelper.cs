using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace Jalnetor.Framework.Common
{
    /// <summary>
    /// Fills the parameter definitions of the document templates.
    /// </summary>
    public static class DocumentProductionHelper
    {
        /// <summary>
        /// Returns a namespace manager with the namespaces that the data's root element declares,
        /// under their prefixes; null for no data.
        /// </summary>
        public static XmlNamespaceManager CreateNamespaceManager(XmlDocument document)
        {
            if (document == null)
            {
                return null;
            }

            var namespaceManager = new XmlNamespaceManager(document.NameTable);
            if (document.DocumentElement != null)
            {
                foreach (XmlAttribute attribute in document.DocumentElement.Attributes)
                {
                    if (attribute.Prefix == "xmlns")
                    {
                        namespaceManager.AddNamespace(attribute.LocalName, attribute.Value);
                    }
                }
            }

            return namespaceManager;
        }

        /// <summary>
        /// Returns the text of the definition: its text nodes as they are, each Parameter element
        /// replaced by that key of the parameters or, when it starts with '/', that XPath in the
        /// data. A null value is empty text; with removeNullParameters it is left out together
        /// with the text right after it.
        /// </summary>
        public static string PopulateParameterValues(Dictionary<string, object> parameters, XmlDocument data, XmlNamespaceManager namespaceManager, XmlNode definition, bool removeNullParameters)
        {
            var text = new StringBuilder();
            var skipNextText = false;
            foreach (XmlNode node in definition.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element && node.Name == "Parameter")
                {
                    var value = GetParameterValue(parameters, data, namespaceManager, node.InnerText.Trim());
                    skipNextText = value == null && removeNullParameters;
                    text.Append(value);
                }
                else if (node.NodeType == XmlNodeType.Text || node.NodeType == XmlNodeType.CDATA)
                {
                    if (!skipNextText)
                    {
                        text.Append(node.Value);
                    }

                    skipNextText = false;
                }
            }

            return text.ToString();
        }

        private static string GetParameterValue(Dictionary<string, object> parameters, XmlDocument data, XmlNamespaceManager namespaceManager, string name)
        {
            if (name.StartsWith("/"))
            {
                var node = data == null ? null : namespaceManager == null ? data.SelectSingleNode(name) : data.SelectSingleNode(name, namespaceManager);
                return node?.InnerText;
            }

            return parameters.TryGetValue(name, out var value) ? value?.ToString() : null;
        }
    }
}
