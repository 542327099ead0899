using System;

namespace Jalnetor.Metadata.BusinessComponent
{
    /// <summary>
    /// The head of the errors recorded for a batch at one time.
    /// </summary>
    public class ErrorLogHeader
    {
        /// <summary>Gets or sets the id.</summary>
        public long ErrorLogHeaderID { get; set; }

        /// <summary>Gets or sets the id of the batch.</summary>
        public long BatchControlLogID { get; set; }

        /// <summary>Gets or sets the time it was recorded.</summary>
        public DateTime CreatedTime { get; set; }
    }
}
