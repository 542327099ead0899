namespace Jalnetor.Metadata.Data
{
    /// <summary>
    /// A document control log record.
    /// </summary>
    public interface IDocumentControlLogData
    {
        /// <summary>
        /// Gets the id of the log.
        /// </summary>
        long DocumentControlLogID { get; }
    }
}
