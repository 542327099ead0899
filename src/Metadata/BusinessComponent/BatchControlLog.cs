namespace Jalnetor.Metadata.BusinessComponent
{
    /// <summary>
    /// A batch of document production runs.
    /// </summary>
    public class BatchControlLog
    {
        /// <summary>Gets or sets the id.</summary>
        public long BatchControlLogID { get; set; }
    }
}
