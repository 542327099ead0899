using System;
using Jalnetor.Metadata.Data.Enums;

namespace Jalnetor.Framework.Common
{
    /// <summary>
    /// The updates and queries of the document control logs.
    /// </summary>
    public interface IDocumentControlLogSqls
    {
        /// <summary>
        /// Sets the status of the log and, when given, links its error log header.
        /// </summary>
        void UpdateControlLogStatus(long documentControlLogId, StaticValues.DocumentStatus documentStatus, long? errorLogHeaderId);

        /// <summary>
        /// Sets the status and the output fields of the log.
        /// </summary>
        void UpdateControlLog(long documentControlLogId, StaticValues.DocumentStatus documentStatus, DateTime? endTime, string urlReplyAddress, string documentName, string folder, string xmlData, string xmlParameters, long? fileSize);

        /// <summary>
        /// Sets the draft status of the document.
        /// </summary>
        void UpdateDocumentDraftStatus(long documentId, StaticValues.DocumentDraftStatus draftStatus);

        /// <summary>
        /// Returns the lowest id in the batch whose status is not yet set, 0 when none is left.
        /// </summary>
        long GetNextDocumentControlLogIDFromBatch(long batchControlLogId);

        /// <summary>
        /// Sets the status, the time sent and the user who sent the log's document by e-mail.
        /// </summary>
        void UpdateControlLogForEmail(long documentControlLogId, StaticValues.DocumentStatus documentStatus, DateTime dateEmailSent, long? userId);
    }
}
