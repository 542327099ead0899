namespace Jalnetor.Framework.DPService
{
    /// <summary>
    /// Interface for a http request for document production.
    /// </summary>
    public interface IDocumentProductionJob
    {
        /// <summary>
        /// Update the status of the document request after completion
        /// </summary>
        /// <param name="documentRequestID">ID of the newly recorded document request</param>
        /// <param name="success">Determine whether the document production has completed successfully</param>
        /// <param name="message">Error message</param>
        void JobComplete(int documentRequestID, bool success, string message);
    }
}
