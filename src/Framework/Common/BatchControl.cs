using Jalnetor.Framework.Utils;
using Jalnetor.Metadata.BusinessComponent;
using Jalnetor.Metadata.Data.Enums;

namespace Jalnetor.Framework.Common
{
    /// <summary>
    /// The error log of the batches.
    /// </summary>
    public static class BatchControl
    {
        /// <summary>
        /// Adds an error log header to the batch and returns its id.
        /// </summary>
        public static long AddErrorLogHeader(long batchControlLogId)
        {
            using (var metadata = MetadataEntitiesFactory.GetMetadataEntities())
            {
                var header = new ErrorLogHeader { BatchControlLogID = batchControlLogId, CreatedTime = DateTimeUtils.GetDateTimeNow() };
                metadata.ErrorLogHeader.Add(header);
                metadata.SaveChanges();
                return header.ErrorLogHeaderID;
            }
        }

        /// <summary>
        /// Adds a message to the error log header.
        /// </summary>
        public static void AddErrorLogDetail(long errorLogHeaderId, StaticValues.MessageLevel messageLevel, string message, string messageAlias)
        {
            using (var metadata = MetadataEntitiesFactory.GetMetadataEntities())
            {
                metadata.ErrorLogDetail.Add(new ErrorLogDetail { ErrorLogHeaderID = errorLogHeaderId, MessageLevel = (short)messageLevel, Message = message, MessageAlias = messageAlias });
                metadata.SaveChanges();
            }
        }
    }
}
