/*
 * Tests how DocumentHandler files external documents, finds the data XML for a template and builds
 * output names. Most cases share one product template, _Named, whose additional info sets an
 * output path pattern under a fresh directory. Doc and Log are in-memory document and control-log
 * objects, so ProcessExternalDocument writes its results onto objects the test reads back
 * directly, and Data is the collection the handler is expected to reach by the JobsData reference.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Jalnetor.Framework.Common;
using Jalnetor.Framework.Metadata;
using Jalnetor.Metadata.BusinessComponent;
using Jalnetor.Metadata.Data.Enums;
using Xunit;

namespace Jalnetor.Framework.DPService.Tests
{
    /// <summary>
    /// DocumentHandler: external documents filed in the file-system store, data XML, output names.
    /// </summary>
    public class DocumentHandlerTests
    {
        /// <summary>
        /// A new GUID per run, so each run files into its own directory.
        /// </summary>
        private static readonly string _Dir = Path.GetFullPath("filed-" + Guid.NewGuid().ToString("N"));

        // SystemValueSetCache reads the templates once per process: stored before the first call.
        private static readonly ProductDocument _Named = Product(null, "<OverrideParameters><OutputPathAndFileName>" + _Dir
            + @"\<Parameter>headerreference</Parameter>/<Parameter>claimdetailreference</Parameter>-<Parameter>documentname</Parameter></OutputPathAndFileName></OverrideParameters>");

        [Fact]
        public void ProcessExternalDocument_FilesTheBytesWhereTheDefinitionSaysAndArchivesTheLog()
        {
            var withDetail = new Doc();
            var without = new Doc();

            // The detail reference D1 is passed here and left out on the next call, to show how a
            // missing part is dropped.
            DocumentHandler.ProcessExternalDocument(new byte[] { 1, 2 }, withDetail, "jobs-a.pdf", "P1", "D1");
            DocumentHandler.ProcessExternalDocument(new byte[] { 3 }, without, "jobs-b.pdf", "P2");

            var log = withDetail.LatestDocumentControlLog;
            // Pattern _Dir\<header>/<detail>-<name> filled with P1, D1 and jobs-a.pdf gives
            // _Dir\P1/D1-jobs-a.pdf; the external reference stays null and the log is archived.
            Assert.Equal(new object[] { _Dir + @"\P1/D1-jobs-a.pdf", null, (short)StaticValues.DocumentStatus.Archived }, new object[] { log.Folder, log.ExternalReference, log.DocumentStatus });
            Assert.Equal(new byte[] { 1, 2 }, File.ReadAllBytes(log.Folder));
            // Without a detail reference both the empty part and the '-' after it are dropped:
            // _Dir\P2/jobs-b.pdf.
            Assert.Equal(_Dir + @"\P2/jobs-b.pdf", without.LatestDocumentControlLog.Folder);
            Assert.Equal(new byte[] { 3 }, File.ReadAllBytes(without.LatestDocumentControlLog.Folder));
        }

        [Fact]
        public void GetXmlData_AsksTheCollectionNamedByTheTemplatesHandler()
        {
            var collected = Product(new ProcessHandler { ExternalReference = "JobsData" }, null);

            // _Named has no process handler, so no data is collected and the result is empty.
            Assert.Equal(string.Empty, DocumentHandler.GetXmlData(_Named, null, null, 1));
            Assert.Equal("<Data log=\"9\" />", DocumentHandler.GetXmlData(collected, null, new Log { DocumentControlLogID = 9 }, 1));
            // With no log the collection returns null, which is expected to surface as
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => DocumentHandler.GetXmlData(collected, null, null, 1));
        }

        [Fact]
        public void BuildOutputPathAndFileName_FillsTheDefinitionOrKeepsTheName()
        {
            // The data sits in a namespace; the XPath part of the pattern uses the same d prefix
            // and is expected to find 2026.
            var data = new XmlDocument { InnerXml = "<d:Data xmlns:d=\"urn:d\"><d:Year>2026</d:Year></d:Data>" };
            const string info = "<Info><OverrideParameters><OutputPathAndFileName>out/<Parameter>/d:Data/d:Year</Parameter>/<Parameter>claimreference</Parameter>-<Parameter>documentcontrollogid</Parameter>/<Parameter>claimdetailreference</Parameter>/<Parameter>DocumentName</Parameter></OutputPathAndFileName></OverrideParameters></Info>";

            // Parameter names match regardless of case (DocumentName here, documentname in
            // _Named); the null detail reference drops with its '/', giving out/2026/P1-9/a.pdf.
            Assert.Equal("out/2026/P1-9/a.pdf", DocumentHandler.BuildOutputPathAndFileName(data, info, "a.pdf", "Letter", "P1", null, 9));
            // Info without OutputPathAndFileName, or no info at all, leaves the document name
            // unchanged.
            Assert.Equal("a.pdf", DocumentHandler.BuildOutputPathAndFileName(data, "<Info/>", "a.pdf", "Letter", "P1", null, 9));
            Assert.Equal("a.pdf", DocumentHandler.BuildOutputPathAndFileName(data, null, "a.pdf", "Letter", "P1", null, 9));
        }

        /// <summary>
        /// The template is saved through a control log so the handler can find it in the database.
        /// </summary>
        private static ProductDocument Product(ProcessHandler handler, string info)
        {
            var template = Db.Template(null);
            template.ProcessHandler = handler;
            template.XmlExternalEngineAdditionalInfo = info;
            return Db.ProductLog(template).Document.ProductDocument;
        }

        /// <summary>The data collection registered as JobsData: the log id, or null without a log.</summary>
        public class Data : IDataCollection
        {
            public XmlElement GetData(IDictionary<string, object> contextData)
            {
                // Read under the key documentControlLog; a null entry yields a null element.
                var log = (IDocumentControlLog)contextData["documentControlLog"];
                return log == null ? null : new XmlDocument { InnerXml = $"<Data log=\"{log.DocumentControlLogID}\"/>" }.DocumentElement;
            }
        }

        private class Log : IDocumentControlLog
        {
            public long DocumentControlLogID { get; set; }
            public string Folder { get; set; }
            public string ExternalReference { get; set; }
            public short? DocumentStatus { get; set; }
            public string DocumentName { get; set; }
        }

        private class Doc : IDocument
        {
            public object Parent => null;
            /// <summary>
            /// Every Doc reports log id 9 and the _Named template.
            /// </summary>
            public IDocumentControlLog LatestDocumentControlLog { get; } = new Log { DocumentControlLogID = 9 };
            public IMetadataDocument GetMetadataDocument() => _Named;
            public IDocumentControlLog LoadDocumentControlLog() => LatestDocumentControlLog;
        }
    }
}
