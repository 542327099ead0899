/*
 * Runs ProcessDocument end to end with the template renderer as engine and the file system as
 * store. Log writes a template file named Letter into a per-test directory and saves a template
 * whose engine info points the renderer at that directory; its OutputFile is left as a
 * placeholder, and the test expects it to be filled from the template's OutputPathAndFileName
 * pattern. The helper classes at the end are referenced by name from the templates: PolicyData and
 * NoData as data collections, RefusingCondition as a condition. Each test then reads the stored
 * control log and, where used, the output file or mail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Jalnetor.Framework.Common;
using Jalnetor.Framework.DocumentProduction;
using Jalnetor.Metadata.BusinessComponent;
using MimeKit;
using Xunit;
using Status = Jalnetor.Metadata.Data.Enums.StaticValues.DocumentStatus;

namespace Jalnetor.Framework.DPService.Tests
{
    /// <summary>
    /// DPRequestHandler.ProcessDocument with the template renderer stand-in as engine and the file
    /// system as store.
    /// </summary>
    public class ProcessDocumentTests : IDisposable
    {
        // The file system store takes <dir>\<folder>/<file>; on Linux "T:\..\docs" is one
        // directory in the working directory.
        private readonly string _Dir = $"T:\\{Guid.NewGuid():N}\\docs";

        /// <summary>
        /// Each test gets its own directory and removes it in Dispose, so output files never carry
        /// over.
        /// </summary>
        public ProcessDocumentTests()
        {
            Directory.CreateDirectory(_Dir);
        }

        public void Dispose()
        {
            Directory.Delete(_Dir, true);
        }

        /// <summary>A control log whose template Letter has the text; the engine info says where the output goes.</summary>
        private DocumentControlLog Log(string text, string info = "", Action<DocumentTemplate> template = null, Action<Document> document = null)
        {
            // The file name matches the template's ExternalTemplateName, Letter.
            File.WriteAllText(Path.Combine(_Dir, "Letter"), text);
            // The engine is named by HandlerName; the [OutputPathAndFileName] placeholder is
            // expected to be replaced with the path built below.
            var t = Db.Template("<HandlerName>Renderer</HandlerName>", $"<EngineInfo><TemplateFolder>{_Dir}</TemplateFolder><OutputFile>[OutputPathAndFileName]</OutputFile>{info}</EngineInfo>");
            // Fills to _Dir/<Holder from the data>-<log id>.txt; with no data the Holder part and
            // its '-' drop, leaving _Dir/<id>.txt.
            t.XmlExternalEngineAdditionalInfo = $"<EngineInfo><OverrideParameters><OutputPathAndFileName>{_Dir}/<Parameter>/Policy/Holder</Parameter>-<Parameter>documentcontrollogid</Parameter>.txt</OutputPathAndFileName></OverrideParameters></EngineInfo>";
            template?.Invoke(t);
            return Db.ProductLog(t, document);
        }

        [Fact]
        public void NonInteractive_StoresTheRenderedDocumentAndRecordsIt()
        {
            // 1100 dots push the file past 1024 bytes, so its stored size is 2 KB; the Policy
            // handler supplies Holder Smith.
            var id = Log("{HeaderReference} {Holder} {DocumentTypeCode}" + new string('.', 1100), template: t => t.ProcessHandler = new ProcessHandler { ExternalReference = "Policy" }).DocumentControlLogID;

            // The reference P/1\2 is expected to be flattened to P_1_2 before it reaches the
            // template.
            DPRequestHandler.ProcessDocument(id, "P/1\\2", null);

            var stored = Db.Log(id);
            Assert.Equal((short)Status.ReadyToPrint, stored.DocumentStatus);
            Assert.Equal($"{_Dir}/Smith-{id}.txt", stored.Folder);
            Assert.Equal($"Smith-{id}.txt", stored.DocumentName);
            Assert.Equal($"<Policy Log=\"{id}\"><Holder>Smith</Holder></Policy>", stored.XmlData);
            Assert.Contains("<HeaderReference>P_1_2</HeaderReference>", stored.XmlParameters);
            Assert.NotNull(stored.EndTime);
            Assert.Equal(2, stored.FileSize);
            // HeaderReference comes from the parameters, Holder from the data and LTR from the
            // template field's default value.
            Assert.StartsWith("P_1_2 Smith LTR.", File.ReadAllText(stored.Folder));
        }

        [Fact]
        public void EngineInfo_IsMergedIntoTheTemplateInfo()
        {
            // An attribute value with spaces is matched as text.
            var id = Log("x", "<Font name=\"Times New Roman\"/>").DocumentControlLogID;
            DPRequestHandler.ProcessDocument(id, "P1", null);
            Assert.Equal((short)Status.ReadyToPrint, Db.Log(id).DocumentStatus);

            // A template without additional info takes the engine info as it is.
            id = Log("x", template: t =>
            {
                t.XmlExternalEngineAdditionalInfo = null;
                // OutputFile is given directly here, since with no additional info no path pattern
                // is filled.
                t.DocumentProductionEngine.XmlExternalEngineInfo = $"<EngineInfo><TemplateFolder>{_Dir}</TemplateFolder><OutputFile>{_Dir}/plain.txt</OutputFile></EngineInfo>";
            }).DocumentControlLogID;
            DPRequestHandler.ProcessDocument(id, "P1", null);
            Assert.Equal($"{_Dir}/plain.txt", Db.Log(id).Folder);
        }

        /// <summary>
        /// FileType 2 makes the output an e-mail; format 1 is expected to give an HTML body and 2 a
        /// plain-text one.
        /// </summary>
        [Theory]
        [InlineData(1, "text/html")]
        [InlineData(2, "text/plain")]
        public void FileType2_StoresTheOutputAsAnEmail(short format, string bodyType)
        {
            var attachment = Path.Combine(_Dir, "terms.txt");
            File.WriteAllText(attachment, "terms");
            var log = Log("From: office@example.com\nSubject: Policy {HeaderReference}\n\nDear customer", template: t => { t.FileType = 2; t.EmailFormatType = format; }, document: d =>
            {
                d.DocumentRecipient.Add(new DocumentRecipient { RecipientType = 1, Email = "ann@example.com" });
                // An attachment given by path rather than by a stored document.
                d.DocumentAttachment.Add(new DocumentAttachment { Attachment = attachment });
            });

            DPRequestHandler.ProcessDocument(log.DocumentControlLogID, "P1", null);

            // The stored folder holds the mail itself, with the recipient and attachment added to
            // the rendered headers.
            var mail = MimeMessage.Load(Db.Log(log.DocumentControlLogID).Folder);
            Assert.Equal("ann@example.com", mail.To.ToString());
            Assert.Equal("Policy P1", mail.Subject);
            Assert.Equal(bodyType, mail.BodyParts.First().ContentType.MimeType);
            Assert.Equal("terms.txt", ((MimePart)mail.Attachments.Single()).FileName);
        }

        [Theory]
        [InlineData("", Status.InProgress)]
        [InlineData("<PrintRestriction>true</PrintRestriction>", Status.AwaitingPrintPermission)]
        public void Interactive_UploadsNothingAndRepliesWithTheUrl(string info, Status status)
        {
            // DocumentGenerationType 1 is interactive, so the renderer writes the file and replies
            // with its path.
            var id = Log("{HeaderReference}", info, t => t.DocumentGenerationType = 1).DocumentControlLogID;

            DPRequestHandler.ProcessDocument(id, "P1", null);

            var stored = Db.Log(id);
            Assert.Equal((short)status, stored.DocumentStatus);
            // No data collection, so the Holder part drops and the reply URL is _Dir/<id>.txt;
            // nothing is uploaded, so Folder and FileSize stay null.
            Assert.Equal($"{_Dir}/{id}.txt", stored.UrlReplyAddress);
            Assert.Null(stored.Folder);
            Assert.Null(stored.FileSize);
        }

        /// <summary>
        /// A print restriction waits for permission unless a print action is set; a finalization
        /// action gives ReadyToPrint and changes the draft status only from 0 to 2.
        /// </summary>
        [Theory]
        [InlineData(true, 0, 0, 0, Status.AwaitingPrintPermission, 0)]
        [InlineData(true, 1, 0, 0, Status.PrintProcessStarted, 0)]
        [InlineData(false, 0, 1, 0, Status.ReadyToPrint, 2)]
        [InlineData(false, 0, 1, 1, Status.ReadyToPrint, 1)]
        [InlineData(false, 0, 2, 2, Status.ReadyToPrint, 1)]
        public void PrintAndFinalizationActions_SetTheStatuses(bool restricted, int print, int finalization, int draft, Status status, int draftAfter)
        {
            // The bool is written as True or False; the renderer compares it without regard to
            // case.
            var log = Log("x", $"<PrintRestriction>{restricted}</PrintRestriction>", document: d => d.DocumentDraftStatus = (short)draft);
            using (var metadata = MetadataEntitiesFactory.GetMetadataEntities())
            {
                // The actions are set on the saved row because ProductLog has no hook for the log
                // itself.
                var stored = metadata.DocumentControlLog.Find(log.DocumentControlLogID);
                stored.DocumentPrintAction = (short)print;
                stored.DocumentFinalizationAction = (short)finalization;
                metadata.SaveChanges();
            }

            DPRequestHandler.ProcessDocument(log.DocumentControlLogID, "P1", null);

            Assert.Equal((short)status, Db.Log(log.DocumentControlLogID).DocumentStatus);
            using (var metadata = MetadataEntitiesFactory.GetMetadataEntities())
            {
                Assert.Equal((short)draftAfter, metadata.Document.Find(log.DocumentID).DocumentDraftStatus);
            }
        }

        [Fact]
        public void RefusingCondition_IgnoresTheDocument()
        {
            // The condition handler Refuse is resolved to RefusingCondition, which turns every
            // document down.
            var log = Log("x", document: d => d.ProductDocument.InternalDocumentConditionProcessHandler = new ProcessHandler { ExternalReference = "Refuse" });

            DPRequestHandler.ProcessDocument(log.DocumentControlLogID, "P1", null);

            var stored = Db.Log(log.DocumentControlLogID);
            Assert.Equal((short)Status.Ignored, stored.DocumentStatus);
            Assert.Null(stored.ErrorLogHeaderID);
            // An ignored document logs no error and writes no output, so only the template remains
            // in the directory.
            Assert.Equal(new[] { "Letter" }, Directory.GetFiles(_Dir).Select(Path.GetFileName));
        }

        [Theory]
        [InlineData("NoData", "Letter", "IDataCollection for Name :- NoData returned null dataElement")]
        [InlineData(null, "Missing", "Failed: template Missing not found")]
        public void Failures_AreRecordedAsErrors(string dataCollection, string templateName, string message)
        {
            var log = Log("x", template: t =>
            {
                t.ExternalTemplateName = templateName;
                t.ProcessHandler = dataCollection == null ? null : new ProcessHandler { ExternalReference = dataCollection };
            });

            DPRequestHandler.ProcessDocument(log.DocumentControlLogID, "P1", null);

            var stored = Db.Log(log.DocumentControlLogID);
            Assert.Equal((short)Status.CompletedWithErrors, stored.DocumentStatus);
            // A failed run stores no document name.
            Assert.Null(stored.DocumentName);
            using (var metadata = MetadataEntitiesFactory.GetMetadataEntities())
            {
                Assert.Equal(message, metadata.ErrorLogDetail.Single(d => d.ErrorLogHeaderID == stored.ErrorLogHeaderID).Message);
            }
        }
    }

    /// <summary>A condition handler that refuses every document.</summary>
    internal class RefusingCondition : IDocumentConditioning
    {
        public bool CanProcess(long documentControlLogId) => false;
    }

    /// <summary>A data collection that gives the policy of the control log.</summary>
    internal class PolicyData : IDataCollection
    {
        public XmlElement GetData(IDictionary<string, object> contextData)
        {
            var data = new XmlDocument();
            // Built from the context key documentControlLogID, so the stored XML carries the log's
            // id.
            data.LoadXml($"<Policy Log=\"{contextData["documentControlLogID"]}\"><Holder>Smith</Holder></Policy>");
            return data.DocumentElement;
        }
    }

    /// <summary>A data collection that finds no data.</summary>
    internal class NoData : IDataCollection
    {
        public XmlElement GetData(IDictionary<string, object> contextData) => null;
    }
}
