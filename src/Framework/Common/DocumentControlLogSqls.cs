using System;
using System.Linq;
using Jalnetor.Metadata.BusinessComponent;
using Jalnetor.Metadata.Data.Enums;
using Microsoft.EntityFrameworkCore;

namespace Jalnetor.Framework.Common
{
    /// <summary>
    /// The updates and queries of the document control logs in the metadata database; an update
    /// of an id that does not exist changes nothing.
    /// </summary>
    public class DocumentControlLogSqls : IDocumentControlLogSqls
    {
        /// <summary>
        /// Sets the status of the log and, when given, links its error log header.
        /// </summary>
        public void UpdateControlLogStatus(long documentControlLogId, StaticValues.DocumentStatus documentStatus, long? errorLogHeaderId)
        {
            using (var metadata = MetadataEntitiesFactory.GetMetadataEntities())
            {
                metadata.DocumentControlLog.Where(log => log.DocumentControlLogID == documentControlLogId).ExecuteUpdate(log =>
                {
                    log.SetProperty(l => l.DocumentStatus, (short)documentStatus);
                    if (errorLogHeaderId != null)
                    {
                        log.SetProperty(l => l.ErrorLogHeaderID, errorLogHeaderId);
                    }
                });
            }
        }

        /// <summary>
        /// Sets the status and the output fields of the log.
        /// </summary>
        public void UpdateControlLog(long documentControlLogId, StaticValues.DocumentStatus documentStatus, DateTime? endTime, string urlReplyAddress, string documentName, string folder, string xmlData, string xmlParameters, long? fileSize)
        {
            using (var metadata = MetadataEntitiesFactory.GetMetadataEntities())
            {
                metadata.DocumentControlLog.Where(log => log.DocumentControlLogID == documentControlLogId).ExecuteUpdate(log => log
                    .SetProperty(l => l.DocumentStatus, (short)documentStatus)
                    .SetProperty(l => l.EndTime, endTime)
                    .SetProperty(l => l.UrlReplyAddress, urlReplyAddress)
                    .SetProperty(l => l.DocumentName, documentName)
                    .SetProperty(l => l.Folder, folder)
                    .SetProperty(l => l.XmlData, xmlData)
                    .SetProperty(l => l.XmlParameters, xmlParameters)
                    .SetProperty(l => l.FileSize, fileSize));
            }
        }

        /// <summary>
        /// Sets the draft status of the document.
        /// </summary>
        public void UpdateDocumentDraftStatus(long documentId, StaticValues.DocumentDraftStatus draftStatus)
        {
            using (var metadata = MetadataEntitiesFactory.GetMetadataEntities())
            {
                metadata.Document.Where(d => d.DocumentID == documentId).ExecuteUpdate(d => d.SetProperty(p => p.DocumentDraftStatus, (short)draftStatus));
            }
        }

        /// <summary>
        /// Returns the lowest id in the batch whose status is not yet set, 0 when none is left.
        /// </summary>
        public long GetNextDocumentControlLogIDFromBatch(long batchControlLogId)
        {
            using (var metadata = MetadataEntitiesFactory.GetMetadataEntities())
            {
                return metadata.DocumentControlLog
                    .Where(log => log.BatchControlLogID == batchControlLogId && log.DocumentStatus == null)
                    .OrderBy(log => log.DocumentControlLogID)
                    .Select(log => log.DocumentControlLogID)
                    .FirstOrDefault();
            }
        }

        /// <summary>
        /// Sets the status, the time sent and the user who sent the log's document by e-mail.
        /// </summary>
        public void UpdateControlLogForEmail(long documentControlLogId, StaticValues.DocumentStatus documentStatus, DateTime dateEmailSent, long? userId)
        {
            using (var metadata = MetadataEntitiesFactory.GetMetadataEntities())
            {
                metadata.DocumentControlLog.Where(log => log.DocumentControlLogID == documentControlLogId).ExecuteUpdate(log => log
                    .SetProperty(l => l.DocumentStatus, (short)documentStatus)
                    .SetProperty(l => l.DateEmailSent, dateEmailSent)
                    .SetProperty(l => l.EmailSentByUserID, userId));
            }
        }
    }
}
