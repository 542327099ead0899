namespace Jalnetor.Metadata.BusinessComponent
{
    /// <summary>
    /// An error message of an error log header.
    /// </summary>
    public class ErrorLogDetail
    {
        /// <summary>Gets or sets the id.</summary>
        public long ErrorLogDetailID { get; set; }

        /// <summary>Gets or sets the id of the header.</summary>
        public long ErrorLogHeaderID { get; set; }

        /// <summary>Gets or sets the level (StaticValues.MessageLevel).</summary>
        public short MessageLevel { get; set; }

        /// <summary>Gets or sets the message.</summary>
        public string Message { get; set; }

        /// <summary>Gets or sets the message alias.</summary>
        public string MessageAlias { get; set; }
    }
}
