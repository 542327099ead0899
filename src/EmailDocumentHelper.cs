/*
 * Turns a plain-text email template into a MIME message written to an output stream. GenerateEmail
 * splits the template into header lines and a body at the first blank line and reads From, To, Cc
 * and Subject from the headers. It then adds extra recipients through AddRecipients and files
 * through AddAttachments. When there is any Bcc recipient, the message is buffered in memory and
 * AddBccInStream copies it to the output with a Bcc header placed before the From line. Otherwise
 * the message is written straight to the output.
 */
using Jalnetor.Framework.Common;
using Jalnetor.Framework.Entity;
using Jalnetor.Framework.Extensions;
using Jalnetor.Framework.Logging;
using Jalnetor.Framework.Metadata;
using Jalnetor.Metadata.BusinessComponent;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Net.Mime;
using System.Text;

namespace Jalnetor.Framework.DPService
{
    /// <summary>
    /// This helper class implements helper methods for functionality in regards to composing Email documents.
    /// </summary>
    public class EmailDocumentHelper
    {
        /// <summary>
        /// Gets the current logger for this class.
        /// </summary>
        /// <value>The current logger for this class.</value>
        private static readonly ILogger _Logger = LoggerFactory.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Generates the email.
        /// </summary>
        /// <param name="document">The document with email headers and content.</param>
        /// <param name="attachments">The attachments to be included in the email.</param>
        /// <param name="recipients">The recipients of the email.</param>
        /// <param name="isHtmlBody">Determines whether the body of the mail is of html format</param>
        /// <param name="outputStream">The output stream where the email is written to.</param>
        public static void GenerateEmail(Stream document, IEnumerable<DocumentAttachment> attachments, IEnumerable<DocumentRecipient> recipients, bool isHtmlBody, Stream outputStream)
        {
            if (_Logger.IsDebugEnabled)
            {
                _Logger.Debug("GenerateEmail");
            }

            // Reading starts from the beginning whatever the caller's position, so document must
            // be seekable.
            document.Position = 0;

            var streamReader = new StreamReader(document);
            var headerLines = new List<string>();
            var contentLines = new List<string>();

            var isHeader = true;

            while (streamReader.EndOfStream == false)
            {
                var line = streamReader.ReadLine();

                if (string.IsNullOrWhiteSpace(line) && isHeader)
                {
                    isHeader = false;
                }

                (isHeader ? headerLines : contentLines).Add(line);
            }

            // Closing the reader also closes the document stream, so the caller cannot read it
            // afterwards.
            streamReader.Close();

            // Header names are matched case-insensitively after trimming. Exactly one From line is
            // required, since Single throws on none or several. To and Cc may be missing but not
            // repeated, and any Subject line after the first is ignored.
            var subject = headerLines.FirstOrDefault(line => line.Trim().ToLower().StartsWith("subject:"));

            var from = headerLines.Single(line => line.Trim().ToLower().StartsWith("from:"));
            var to = headerLines.SingleOrDefault(line => line.Trim().ToLower().StartsWith("to:"));
            var cc = headerLines.SingleOrDefault(line => line.Trim().ToLower().StartsWith("cc:"));

            var body = string.Join("\r\n", contentLines);

            // Disposing the message also closes the attachment streams.
            using var message = new MailMessage();

            message.From = new MailAddress(from.Trim().Substring("from:".Length + 1).Trim());

            if (!string.IsNullOrEmpty(to))
            {
                // Each comma-separated address becomes a To entry; the Cc header below is parsed
                // the same way.
                var tos = to.Substring("to:".Length + 1).Trim().Split(new char[] { ',' });

                foreach (var a in tos)
                {
                    message.To.Add(new MailAddress(a.Trim()));
                }
            }

            if (!string.IsNullOrEmpty(cc))
            {
                var ccs = cc.Substring("cc:".Length + 1).Trim().Split(new char[] { ',' });

                foreach (var a in ccs)
                {
                    message.CC.Add(new MailAddress(a.Trim()));
                }
            }

            message.Body = body;

            message.IsBodyHtml = isHtmlBody;

            // The subject is set only when text follows "subject: ": "Subject: Hi" trims to 11
            // characters, more than 9, and gives "Hi".
            var subjectLength = "subject:".Length;
            if (!string.IsNullOrWhiteSpace(subject) && subject.Trim().Length > subjectLength + 1)
            {
                message.Subject = subject.Trim().Substring(subjectLength + 1).Trim();
            }

            // Recipients from the list are added on top of those taken from the template headers.
            AddRecipients(message, recipients);

            AddAttachments(message, attachments);

            message.BodyEncoding = Encoding.UTF8;
            
            // Bcc can only have entries here through AddRecipients, from recipients of type 3.
            if (!message.Bcc.IsNullOrEmpty())
            {
                var tmpstream = new MemoryStream();
                message.WriteToStream(tmpstream);

                // Insert the BCC header into the generated email
                AddBccInStream(tmpstream, outputStream, recipients);
            }
            else
            {
                message.WriteToStream(outputStream);
            }
        }

        /// <summary>
        /// Adds the recipients.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="recipients">The recipients.</param>
        private static void AddRecipients(MailMessage message, IEnumerable<DocumentRecipient> recipients)
        {
            // Null or empty recipients add nothing. Type 1 adds a To entry, 2 a Cc entry and 3 a
            // Bcc entry; any other type is skipped.
            if (recipients.IsNullOrEmpty())
            {
                return;
            }

            foreach (var recipient in recipients)
            {
                if (Convert.ToInt32(recipient.RecipientType) == 1)
                {
                    message.To.Add(new MailAddress(recipient.Email));
                }
                else if (Convert.ToInt32(recipient.RecipientType) == 2)
                {
                    message.CC.Add(new MailAddress(recipient.Email));
                }
                else if (Convert.ToInt32(recipient.RecipientType) == 3)
                {
                    message.Bcc.Add(new MailAddress(recipient.Email));
                }
            }
        }


        /// <summary>
        /// Adds the attachments.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="attachments">The attachments.</param>
        private static void AddAttachments(MailMessage message, IEnumerable<DocumentAttachment> attachments)
        {
            if (attachments.IsNullOrEmpty())
            {
                return;
            }

            foreach (var attachment in attachments)
            {
                DocumentControlLog targetDocument = null;
                // An attachment linked to a document uses that document's newest control log by
                // CreatedTime; First throws if the document has no logs.
                if (attachment.AttachmentDocument != null)
                {
                    targetDocument = attachment.AttachmentDocument.DocumentControlLog
                                               .OrderByDescending(x => x.CreatedTime)
                                               .First();
                }

                var fileFullPath = string.Empty;
                // If target document is empty, just use the attachment annotation
                if (targetDocument != null)
                {
                    // The stored Folder wins; UrlReplyAddress is used only when Folder is blank.
                    fileFullPath = string.IsNullOrWhiteSpace(targetDocument.Folder) ? targetDocument.UrlReplyAddress : targetDocument.Folder;
                }
                else
                {
                    // Use the Attachment.
                    fileFullPath = attachment.Attachment;
                }

                var file = ObjectFactory.Resolve<IDocumentManagementHandler>().GetDocument(fileFullPath);

                // The stream from the document management handler is attached under the document's
                // name. For a plain attachment it uses the file name part of the path, so
                // "docs/report.pdf" gives "report.pdf".
                var item = new Attachment(file, new ContentType()
                {
                    Name = targetDocument != null ? targetDocument.DocumentName : Path.GetFileName(fileFullPath)
                });

                message.Attachments.Add(item);

            }
        }

        /// <summary>
        /// Adds BCCs in outgoing stream
        /// </summary>
        /// <param name="oldstream">The old stream without Bcc.</param>
        /// <param name="newstream">The new stream with Bcc.</param>
        /// <param name="recipients">The recipients of the email.</param>
        public static void AddBccInStream(Stream oldstream, Stream newstream, IEnumerable<DocumentRecipient> recipients)
        {
            oldstream.Position = 0;
            string bcc = string.Empty;

            foreach (DocumentRecipient tempRecipient in recipients)
            {
                if (Convert.ToInt32(tempRecipient.RecipientType) == 3)
                {
                    if (bcc == "")
                    {
                        bcc = tempRecipient.Email;
                    }
                    else
                    {
                        bcc = bcc + "," + tempRecipient.Email;
                    }
                }
            }
            
            var reader = new StreamReader(oldstream);
            var writer = new StreamWriter(newstream);

            string hline;

            // Lines are copied one by one until the From header, matched case-insensitively. The
            // Bcc line is then written, followed by that line and the rest of the stream
            // unchanged.
            while ((hline = reader.ReadLine()) != null)
            {
                string[] parts = SplitHeaderLine(hline);

                if (!parts.IsNullOrEmpty() && parts[0].ToLower() != "from")
                {
                    writer.WriteLine(hline);
                }
                else
                {
                    writer.WriteLine("Bcc: " + bcc);
                    writer.WriteLine(hline);
                    writer.Write(reader.ReadToEnd());
                    // The writer is flushed but not disposed, which leaves newstream open for the
                    // caller.
                    writer.Flush();

                    break;
                }
            }
        }

        /// <summary>
        /// Splits the header line at the ':'.
        /// </summary>
        /// <param name="headerLine">The header line.</param>
        /// <returns></returns>
        private static string[] SplitHeaderLine(string headerLine)
        {
            // Splits at the first colon only, so "Subject: a:b" gives "Subject" and "a:b"; a line
            // with no colon gives null.
            int colonIndex;
            if ((colonIndex = headerLine.IndexOf(':')) == -1)
            {
                return null;
            }
            return new string[] { headerLine.Substring(0, colonIndex).Trim(), headerLine.Substring(colonIndex + 1).Trim() };
        }
    }
}
