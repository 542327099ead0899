/*
 * The test class also serves as the message store for an in-process SmtpServer on loopback port
 * 18025, so every message it accepts ends up in SaveAsync. StoredEmail writes a .eml file through
 * EmailDocumentHelper.GenerateEmail with one binary attachment and recipients of types 1, 2 and 3.
 * The success test calls DPRequestHandler.SendEmail inside Serve, so the server is listening, then
 * compares what arrived with the stored file and checks the log fields that were updated. The
 * failure test calls it with no server running.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Jalnetor.Metadata.BusinessComponent;
using Jalnetor.Metadata.Data.Enums;
using MimeKit;
using SmtpServer;
using SmtpServer.Mail;
using SmtpServer.Protocol;
using SmtpServer.Storage;
using Xunit;

namespace Jalnetor.Framework.DPService.Tests
{
    /// <summary>
    /// DPRequestHandler.SendEmail against an SMTP server on 127.0.0.1:18025.
    /// </summary>
    public class SendEmailTests : MessageStore
    {
        /// <summary>
        /// One entry per accepted message, in arrival order; the first test reads index 0 and then
        /// index 1. xUnit creates a new class instance for each test, so the list starts empty
        /// every time.
        /// </summary>
        private readonly List<(string[] To, string Text)> _Received = new List<(string[], string)>();

        /// <summary>Keeps the envelope recipients and the text of a received message.</summary>
        public override Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction, ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
        {
            // transaction.To holds the envelope (RCPT TO) recipients, so a recipient whose Bcc
            // header was stripped from the text still shows up here.
            _Received.Add((transaction.To.Select(m => m.AsAddress()).ToArray(), Encoding.UTF8.GetString(buffer.ToArray())));
            // A success reply tells the sending client that the message was accepted.
            return Task.FromResult(SmtpResponse.Ok);
        }

        private void Serve(Action send)
        {
            var options = new SmtpServerOptionsBuilder().ServerName("localhost").Endpoint(e => e.Endpoint(new IPEndPoint(IPAddress.Loopback, 18025))).Build();
            var services = new SmtpServer.ComponentModel.ServiceProvider();
            // Registering this instance as the message store is what routes received messages to
            // SaveAsync.
            services.Add(this);
            var server = new SmtpServer.SmtpServer(options, services);
            // The start task is discarded because the server keeps running until Shutdown; send
            // runs while it serves.
            _ = server.StartAsync(CancellationToken.None);
            try
            {
                send();
            }
            finally
            {
                // Runs in finally so the port is released even when send throws or an assertion
                // inside it fails.
                server.Shutdown();
                // Waiting for ShutdownTask lets the next test bind port 18025 again.
                server.ShutdownTask.Wait();
            }
        }

        private static string StoredEmail(string file)
        {
            // The bytes include 0 and 250, so the later byte-for-byte comparison checks that
            // non-text content survives encoding and decoding.
            File.WriteAllBytes("policy.pdf", new byte[] { 0, 1, 2, 250 });
            using (var output = File.Create(file))
            {
                EmailDocumentHelper.GenerateEmail(new MemoryStream(Encoding.UTF8.GetBytes("From: office@insurer.test\r\nSubject: Your policy\r\n\r\nDear client,\r\nsee attached.")),
                    new[] { new DocumentAttachment { Attachment = "policy.pdf" } },
                    new[] { 1, 2, 3 }.Select(t => new DocumentRecipient { RecipientType = (short)t, Email = "r" + t + "@client.test" }), false, output);
            }

            // Returning the name lets callers use it inline as either Folder or UrlReplyAddress.
            return file;
        }

        [Fact]
        public void SendEmail_SendsTheStoredMessageToAllRecipientsWithoutBcc()
        {
            var user = Db.Add(new SystemUser { UserIdentity = "CORP\\mailer" });
            // The two logs keep the file path in different properties (Folder here,
            // UrlReplyAddress next), so both sources of the stored message are exercised.
            var log = Db.Add(new DocumentControlLog { Folder = StoredEmail("folder.eml"), BatchControlLog = new BatchControlLog() });
            var replyLog = Db.Add(new DocumentControlLog { UrlReplyAddress = StoredEmail("reply.eml"), BatchControlLog = new BatchControlLog() });
            // The one-second margin lets a stored timestamp slightly earlier than the call still
            // fall in range.
            var before = DateTime.Now.AddSeconds(-1);

            Serve(() =>
            {
                Assert.True(DPRequestHandler.SendEmail(log.DocumentControlLogID, user.UserIdentity));
                Assert.True(DPRequestHandler.SendEmail(replyLog.DocumentControlLogID, user.UserIdentity));
            });

            // Line endings are normalised so the comparison ignores CRLF versus LF.
            var stored = File.ReadAllText("folder.eml").Replace("\r\n", "\n");
            var bcc = "Bcc: r3@client.test\n";
            Assert.StartsWith(bcc, stored);
            // The sent text must equal the stored file with only its leading Bcc line removed;
            // TrimEnd ignores differences in trailing newlines.
            Assert.Equal(stored.Substring(bcc.Length).TrimEnd(), _Received[0].Text.Replace("\r\n", "\n"));
            // Even though the Bcc header is gone, r3 is still an envelope recipient. Ordering the
            // list keeps the check independent of RCPT order.
            Assert.Equal(new[] { "r1@client.test", "r2@client.test", "r3@client.test" }, _Received[0].To.OrderBy(a => a));
            var message = MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(_Received[0].Text)));
            // The expected body keeps a leading blank line.
            Assert.Equal("\nDear client,\nsee attached.", message.TextBody.Replace("\r\n", "\n").TrimEnd());
            var content = new MemoryStream();
            ((MimePart)message.Attachments.Single()).Content.DecodeTo(content);
            Assert.Equal(File.ReadAllBytes("policy.pdf"), content.ToArray());
            var sent = Db.Log(log.DocumentControlLogID);
            Assert.Equal((short)StaticValues.DocumentStatus.Emailed, sent.DocumentStatus);
            Assert.InRange(sent.DateEmailSent.Value, before, DateTime.Now);
            Assert.Equal(user.UserID, sent.EmailSentByUserID);
            // The reply log produced the second message, addressed to the same envelope
            // recipients.
            Assert.Equal(2, _Received.Count);
            Assert.Equal(_Received[0].To, _Received[1].To);
            Assert.Equal((short)StaticValues.DocumentStatus.Emailed, Db.Log(replyLog.DocumentControlLogID).DocumentStatus);
        }

        [Fact]
        public void SendEmail_Failures()
        {
            var log = Db.Add(new DocumentControlLog { Folder = StoredEmail("folder.eml"), BatchControlLog = new BatchControlLog() });

            // No server is listening on 18025, so the connection is refused and the
            // SocketException reaches the caller.
            Assert.Throws<SocketException>(() => DPRequestHandler.SendEmail(log.DocumentControlLogID, "CORP\\mailer"));

            // Although the call threw, the log was still marked EmailFailed and linked through
            // ErrorLogHeaderID to an error detail that mentions the refusal.
            var failed = Db.Log(log.DocumentControlLogID);
            Assert.Equal((short)StaticValues.DocumentStatus.EmailFailed, failed.DocumentStatus);
            using (var metadata = MetadataEntitiesFactory.GetMetadataEntities())
            {
                Assert.Contains("refused", metadata.ErrorLogDetail.Single(d => d.ErrorLogHeaderID == failed.ErrorLogHeaderID).Message);
            }

            // An unknown id has no batch, so recording its error fails as a fault.
            Assert.Throws<FaultException>(() => DPRequestHandler.SendEmail(-1, "CORP\\mailer"));
        }
    }
}
