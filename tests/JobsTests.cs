/*
 * Checks the e-mail composer, the SOAP job-complete notice, the DMS metadata per product level,
 * the viewer URL and the two document stores. The e-mail test feeds a header-and-body stream plus
 * typed recipients and a stored attachment, then parses the output with MimeKit to see what a mail
 * client would get. The notice test runs a local HttpListener on a loopback port, captures the
 * posted request, then checks that a second send with nothing listening is only logged to standard
 * error.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Jalnetor.Metadata.BusinessComponent;
using MimeKit;
using Xunit;

namespace Jalnetor.Framework.DPService.Tests
{
    /// <summary>
    /// E-mail composition, the job-complete notice, DMS metadata, the viewer URL and the stores.
    /// </summary>
    public class JobsTests
    {
        [Fact]
        public void GenerateEmail_ComposesHeadersRecipientsBccAndTheStoredAttachment()
        {
            var file = Path.GetFullPath("attachment-" + Guid.NewGuid().ToString("N"));
            File.WriteAllBytes(file, new byte[] { 7, 8 });
            // Two logs; only the newer one, by CreatedTime, is expected to supply the attachment's
            // file and name.
            var attached = new Document { DocumentControlLog = { new DocumentControlLog { Folder = "old", CreatedTime = DateTime.Today }, new DocumentControlLog { Folder = file, DocumentName = "letter.pdf", CreatedTime = DateTime.Now } } };
            // Types 1, 2, 3, 3 give r0 in To, r1 in Cc, and r2 and r3 in Bcc.
            var recipients = new[] { 1, 2, 3, 3 }.Select((type, i) => new DocumentRecipient { RecipientType = (short)type, Email = $"r{i}@x.org" }).ToList();
            var document = new MemoryStream(Encoding.UTF8.GetBytes("From: f@x.org\r\nTo: a@x.org, b@x.org\r\nCc: c@x.org\r\nSubject: Your letter\r\n\r\nHello"));
            var output = new MemoryStream();

            EmailDocumentHelper.GenerateEmail(document, new[] { new DocumentAttachment { AttachmentDocument = attached } }, recipients, false, output);

            var text = Encoding.UTF8.GetString(output.ToArray());
            // Exactly one Bcc header, written first and joined by commas without spaces.
            Assert.Single(Regex.Matches(text, "^Bcc:", RegexOptions.Multiline));
            Assert.StartsWith("Bcc: r2@x.org,r3@x.org" + Environment.NewLine + "From: f@x.org", text);
            var mail = MimeMessage.Load(new MemoryStream(output.ToArray()));
            Assert.Equal("Your letter", mail.Subject);
            // The typed recipients are appended after the addresses already in the stream's To and
            // Cc headers.
            Assert.Equal("a@x.org b@x.org r0@x.org|c@x.org r1@x.org|r2@x.org r3@x.org", string.Join("|", new[] { mail.To, mail.Cc, mail.Bcc }.Select(list => string.Join(" ", list.Mailboxes.Select(m => m.Address)))));
            Assert.Contains("Hello", mail.TextBody);
            var attachment = (MimePart)Assert.Single(mail.Attachments);
            var content = new MemoryStream();
            // Decoding undoes the transfer encoding, so the bytes match the file written above.
            attachment.Content.DecodeTo(content);
            Assert.Equal("letter.pdf", attachment.FileName);
            Assert.Equal(new byte[] { 7, 8 }, content.ToArray());
        }

        [Fact]
        public async Task JobComplete_PostsTheSoapNotice_AndOnlyLogsAnUnreachableEndpoint()
        {
            const string url = "http://127.0.0.1:18092/jobs/";
            string body;
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                // Send runs on another task because this one must accept the request on the
                // listener.
                var send = Task.Run(() => new DPMessageJobComplete(url, "a<b & 'c'", 42, true).Send());
                var context = await listener.GetContextAsync();
                body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
                Assert.Equal("POST", context.Request.HttpMethod);
                // SOAP 1.1: text/xml with a SOAPAction header and the 1.1 envelope.
                Assert.Equal(("text/xml", "\"http://tempuri.org/JobComplete\""), (context.Request.ContentType.Split(';')[0], context.Request.Headers["SOAPAction"]));
                // Closing the response lets the pending Send complete.
                context.Response.Close();
                await send;
            }

            Assert.Contains("xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"", body);
            // The message is XML-escaped: <, & and ' become &lt;, &amp; and &apos;.
            Assert.Contains("<documentRequestID>42</documentRequestID><success>true</success><message>a&lt;b &amp; &apos;c&apos;</message>", body);
            var error = Console.Error;
            var log = new StringWriter();
            // Standard error is swapped for a writer so the logged error can be read, and restored
            // in finally.
            Console.SetError(log);
            try
            {
                // Nothing listens now; the test expects Send to log and return rather than throw.
                new DPMessageJobComplete(url, null, 1, false).Send();
            }
            finally
            {
                Console.SetError(error);
            }

            Assert.Contains("ERROR Jalnetor.Framework.DPService.DPMessageJobComplete", log.ToString());
        }

        [Fact]
        public void GetMetadata_AddsTheReferencesOfEachLevel()
        {
            var service = new XIAPDMSMetadataService();
            var log = new DocumentControlLog { DocumentControlLogID = 5 };
            string Metadata(short level) => string.Join(",", service.GetMetadata(null, log, new ProductDocument { DocumentLevel = level, ProductVersion = new ProductVersion { ProductCode = "MOTOR" } }, "R", "D").Select(p => p.Key + "=" + p.Value));

            // Level 1 adds a header reference, 2 a claim and detail reference with the product
            // code, 3 only the claim, 4 an allocation group, 5 a journal, and 6 a name with its
            // usage type taken from the second reference.
            Assert.Equal("DocumentControlLogID=5,HeaderReference=R", Metadata(1));
            Assert.Equal("DocumentControlLogID=5,ClaimReference=R,ClaimDetailReference=D,ProductCode=MOTOR", Metadata(2));
            Assert.Equal("DocumentControlLogID=5,ClaimReference=R,ProductCode=MOTOR", Metadata(3));
            Assert.Equal("DocumentControlLogID=5,AllocationGroupReference=R", Metadata(4));
            Assert.Equal("DocumentControlLogID=5,JournalReference=R", Metadata(5));
            Assert.Equal("DocumentControlLogID=5,NameReference=R,NameUsageTypeCode=D", Metadata(6));
            // With no product document there is no metadata at all.
            Assert.Null(service.GetMetadata(null, log, null, "R", "D"));
        }

        [Fact]
        public void GetDocumentURL_JoinsLibraryTypeAndFlattenedReference_AndNeedsBoth()
        {
            var viewer = new SharePointDocumentViewer();

            // '/' and '\' in the reference are flattened to '_': POL/2/A\B becomes POL_2_A_B.
            Assert.Equal("http://127.0.0.1:18091/dms/LTR/POL_2_A_B/doc", viewer.GetDocumentURL(1, "LTR", @"POL/2/A\B", "Letter", "doc"));
            Assert.Equal("ViewDocument parameters not supplied.", Assert.Throws<Exception>(() => viewer.GetDocumentURL(1, "LTR", null, "Letter", "doc")).Message);
        }

        [Fact]
        public void FileSystemStore_GivesBackWhatWasUploaded()
        {
            // The destination mixes '\' and '/', the form the file-system store takes.
            var destination = Path.GetFullPath("store-" + Guid.NewGuid().ToString("N")) + @"\Batch/jobs-store.pdf";
            var store = new JALNETORFileSystemHandler();

            var result = store.UploadDocument(new byte[] { 4, 5 }, destination, "ProductPolicy", null);

            // The store files at once, so the returned folder is the destination and the upload is
            // not delayed.
            Assert.Equal((destination, false), (result.Folder, result.IsDocumentUploadDelayed));
            Assert.Equal(new byte[] { 4, 5 }, ((MemoryStream)store.GetDocument(destination)).ToArray());
        }

        [Fact]
        public void NullStore_KeepsNothing()
        {
            var destination = Path.GetFullPath("none-" + Guid.NewGuid().ToString("N")) + @"\Batch/a.pdf";
            var store = new NullDocumentManagementHandler();

            var result = store.UploadDocument(new byte[] { 1 }, destination, "ProductPolicy", null);

            // The null store reports no folder, writes no file and finds nothing afterwards.
            Assert.Equal((null, false), (result.Folder, result.IsDocumentUploadDelayed));
            Assert.False(File.Exists(destination));
            Assert.Null(store.GetDocument(destination));
            Assert.Empty(store.GetDocumentsForReference("R"));
        }
    }
}
