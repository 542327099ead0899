using System.Globalization;
using System.Xml;

namespace Jalnetor.Framework.Messages
{
    /// <summary>
    /// Gives the texts of the message resource shipped with the library.
    /// </summary>
    public static class MessageServiceFactory
    {
        /// <summary>
        /// Returns the text for the key, formatted with the arguments.
        /// </summary>
        public static string GetMessageBody(string key, params object[] args)
        {
            var messages = new XmlDocument();
            using (var stream = typeof(MessageServiceFactory).Assembly.GetManifestResourceStream("Jalnetor.Framework.Messages.Messages.xml"))
            {
                messages.Load(stream);
            }

            var text = messages.SelectSingleNode($"/messages/message[@key='{key}']").InnerText;
            return string.Format(CultureInfo.InvariantCulture, text, args);
        }
    }
}
