using System.IO;
using Jalnetor.Framework.Configuration;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;

namespace Jalnetor.Framework.Common
{
    /// <summary>
    /// Sends stored e-mail documents through the SMTP server of the appSettings SmtpServer and
    /// SmtpPort.
    /// </summary>
    public class MailSender
    {
        /// <summary>
        /// Sends the MIME message as it is to the recipients of its To, Cc and Bcc headers; the
        /// Bcc header itself is not transmitted.
        /// </summary>
        public bool SendEmail(Stream email)
        {
            var message = MimeMessage.Load(email);
            var settings = ConfigurationFactory.ConfigurationManager.AppSettings;
            using (var client = new SmtpClient())
            {
                client.Connect(settings["SmtpServer"], int.Parse(settings["SmtpPort"] ?? "25"), SecureSocketOptions.None);
                client.Send(message);
                client.Disconnect(true);
            }

            return true;
        }
    }
}
