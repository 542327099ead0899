using System.IO;
using System.Net.Mail;
using MimeKit;

namespace Jalnetor.Framework.Extensions
{
    /// <summary>
    /// Extensions of mail messages.
    /// </summary>
    public static class MailMessageExtensions
    {
        /// <summary>
        /// Writes the message as MIME text to the stream, without a Bcc header.
        /// </summary>
        public static void WriteToStream(this MailMessage message, Stream stream)
        {
            var mimeMessage = MimeMessage.CreateFromMailMessage(message);
            mimeMessage.Headers.RemoveAll(HeaderId.Bcc);
            mimeMessage.WriteTo(stream);
        }
    }
}
