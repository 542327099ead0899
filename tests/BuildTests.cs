/*
 * Exercises the request-handler entry points that need only the metadata database: error logging,
 * picking the next log of a batch, control-log updates, ProcessDocument failures and the two name
 * helpers. Each test builds its rows through Db, calls one static handler method, then reads the
 * rows back through a fresh context with Db.Log, so the assertions see what was saved rather than
 * tracked entities. No engine or store takes part, so a ProcessDocument call here ends at an error
 * record or a fault.
 */
using System;
using System.Linq;
using System.ServiceModel;
using Jalnetor.Framework.Common;
using Jalnetor.Metadata.BusinessComponent;
using Jalnetor.Metadata.Data.Enums;
using Xunit;

namespace Jalnetor.Framework.DPService.Tests
{
    /// <summary>
    /// The jobs that need only the framework and the metadata database.
    /// </summary>
    public class BuildTests
    {
        [Fact]
        public void AddDocumentControlLogError_RecordsTheCutMessageUnderANewHeader()
        {
            // A template without a production engine; ProductLog also gives the log a new batch,
            // which the error header is tied to.
            var log = Db.ProductLog(Db.Template(null));

            // The 300-character message and the null alias are expected to become a 255-character
            // message under the default alias.
            DPRequestHandler.AddDocumentControlLogError(log.DocumentControlLogID, StaticValues.MessageLevel.Error, new string('x', 300), null);

            var stored = Db.Log(log.DocumentControlLogID);
            // Recording an error also moves the document to CompletedWithErrors.
            Assert.Equal((short)StaticValues.DocumentStatus.CompletedWithErrors, stored.DocumentStatus);
            using (var metadata = MetadataEntitiesFactory.GetMetadataEntities())
            {
                var detail = metadata.ErrorLogDetail.Single(d => d.ErrorLogHeaderID == stored.ErrorLogHeaderID);
                Assert.Equal(new string('x', 255), detail.Message);
                Assert.Equal("Document Processing Error", detail.MessageAlias);
                // The header carries the log's batch, which is why a log without a batch is
                // expected to fault in the next test.
                Assert.Equal(log.BatchControlLogID, metadata.ErrorLogHeader.Single(h => h.ErrorLogHeaderID == stored.ErrorLogHeaderID).BatchControlLogID);
            }
        }

        [Fact]
        public void AddDocumentControlLogError_WithoutBatch_IsAFault()
        {
            var log = Db.Add(new DocumentControlLog());

            // The fault message is expected to name the failing log id.
            var fault = Assert.Throws<FaultException>(() => DPRequestHandler.AddDocumentControlLogError(log.DocumentControlLogID, StaticValues.MessageLevel.Error, "boom", "alias"));

            Assert.Contains(log.DocumentControlLogID.ToString(), fault.Message);
        }

        [Fact]
        public void GetNextDocumentControlLogIDFromBatch_GivesTheLowestNotPickedUp()
        {
            var batch = Db.Add(new BatchControlLog());
            // The first log is already Sent, so it is skipped even though its id is the lowest.
            var first = Db.Add(new DocumentControlLog { BatchControlLogID = batch.BatchControlLogID, DocumentStatus = (short)StaticValues.DocumentStatus.Sent });
            var second = Db.Add(new DocumentControlLog { BatchControlLogID = batch.BatchControlLogID });
            Db.Add(new DocumentControlLog { BatchControlLogID = batch.BatchControlLogID });

            Assert.Equal(second.DocumentControlLogID, DPRequestHandler.GetNextDocumentControlLogIDFromBatch(batch.BatchControlLogID));

            DPRequestHandler.UpdateDocumentControlLog(second.DocumentControlLogID, StaticValues.DocumentStatus.Sent);
            // After the second log is marked Sent, the third is next; it was added straight after,
            // so its id is one higher. A batch with no logs gives 0.
            Assert.Equal(second.DocumentControlLogID + 1, DPRequestHandler.GetNextDocumentControlLogIDFromBatch(batch.BatchControlLogID));
            Assert.Equal(0, DPRequestHandler.GetNextDocumentControlLogIDFromBatch(Db.Add(new BatchControlLog()).BatchControlLogID));
        }

        [Fact]
        public void UpdateDocumentControlLogData_StoresFieldsAndSizeInKbRoundedUp()
        {
            var log = Db.Add(new DocumentControlLog());
            var end = new DateTime(2026, 12, 1, 10, 0, 0);

            // FileSize 1025 bytes is stored in KB rounded up: 1025 / 1024 is just over 1, so 2.
            DPRequestHandler.UpdateDocumentControlLogData(new DocumentControlLogData
            {
                DocumentControlLogID = log.DocumentControlLogID,
                DocumentStatus = (short)StaticValues.DocumentStatus.ReadyToPrint,
                EndTime = end,
                UrlReplyAddress = "http://reply",
                DocumentName = "a.pdf",
                Folder = "dir",
                XmlData = "<d/>",
                XmlParameters = "<p/>",
                FileSize = 1025
            });

            var stored = Db.Log(log.DocumentControlLogID);
            Assert.Equal((short)StaticValues.DocumentStatus.ReadyToPrint, stored.DocumentStatus);
            // Comparing object arrays checks each element in turn; 2L because the stored size is a
            // long.
            Assert.Equal(new object[] { end, "http://reply", "a.pdf", "dir", "<d/>", "<p/>", 2L },
                new object[] { stored.EndTime, stored.UrlReplyAddress, stored.DocumentName, stored.Folder, stored.XmlData, stored.XmlParameters, stored.FileSize });

            DPRequestHandler.UpdateDocumentControlLog(log.DocumentControlLogID, StaticValues.DocumentStatus.Archived);
            Assert.Equal((short)StaticValues.DocumentStatus.Archived, Db.Log(log.DocumentControlLogID).DocumentStatus);
        }

        [Fact]
        public void ProcessDocument_UnknownId_SurfacesAsAFault()
        {
            // An id with no row is expected to reach the caller as a FaultException.
            Assert.Throws<FaultException>(() => DPRequestHandler.ProcessDocument(987654, "REF", null));
        }

        [Fact]
        public void ProcessDocument_WithoutProductionEngine_RecordsTheError()
        {
            var log = Db.ProductLog(Db.Template(null));

            DPRequestHandler.ProcessDocument(log.DocumentControlLogID, "REF/1", null);

            var stored = Db.Log(log.DocumentControlLogID);
            Assert.Equal((short)StaticValues.DocumentStatus.CompletedWithErrors, stored.DocumentStatus);
            using (var metadata = MetadataEntitiesFactory.GetMetadataEntities())
            {
                // The missing engine is recorded as a message code rather than thrown.
                Assert.Equal("DOCUMENT_PRODUCTIONENGINE_NOT_SPECIFIED", metadata.ErrorLogDetail.Single(d => d.ErrorLogHeaderID == stored.ErrorLogHeaderID).Message);
            }
        }

        [Fact]
        public void EncodeForFileName_ReplacesInvalidCharacters()
        {
            // Each invalid character becomes its character code between percent signs: '/' is 47
            // and ':' is 58, and '%' itself becomes %37%.
            Assert.Equal("a%47%b%58%c%37%", DPRequestHandler.EncodeForFileName("a/b:c%"));
        }

        [Fact]
        public void BuildDocumentName_JoinsTheParts()
        {
            // The parts are joined as name, reference, type code, id with dots; '/' and '\' in the
            // reference become '_'. A null type code fails with ParamName documentTypeCode.
            Assert.Equal("Letter.P_1_A.LTR.42", DPRequestHandler.BuildDocumentName("P/1\\A", "Letter", "LTR", "42"));
            Assert.Equal("documentTypeCode", Assert.Throws<ArgumentNullException>(() => DPRequestHandler.BuildDocumentName("P", "Letter", null, "42")).ParamName);
        }
    }
}
