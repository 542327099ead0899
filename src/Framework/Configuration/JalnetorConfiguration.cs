using System;
using System.Collections.Specialized;
using System.Xml;

namespace Jalnetor.Framework.Configuration
{
    /// <summary>
    /// The calling program's .config file: its appSettings and its elements by path.
    /// </summary>
    public class JalnetorConfiguration
    {
        private readonly Lazy<XmlDocument> _Document = new Lazy<XmlDocument>(Load);

        /// <summary>
        /// Gets the appSettings of the .config file.
        /// </summary>
        public NameValueCollection AppSettings => System.Configuration.ConfigurationManager.AppSettings;

        /// <summary>
        /// Returns the element at the given path below the configuration root (for example
        /// jalnetor/custom/sharepointConfiguration) as an XmlNode, or null when it is absent.
        /// </summary>
        public T GetSection<T>(string path) where T : class
        {
            return _Document.Value?.SelectSingleNode("/configuration/" + path) as T;
        }

        /// <summary>
        /// Reads the .config file once, as ConfigurationManager reads its sections once.
        /// </summary>
        private static XmlDocument Load()
        {
            var file = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None).FilePath;
            if (!System.IO.File.Exists(file))
            {
                return null;
            }

            var document = new XmlDocument();
            document.Load(file);
            return document;
        }
    }
}
