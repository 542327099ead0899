namespace Jalnetor.Framework.DocumentProduction
{
    /// <summary>
    /// Decides whether a document is produced.
    /// </summary>
    public interface IDocumentConditioning
    {
        /// <summary>
        /// Returns whether the document of the control log is to be produced.
        /// </summary>
        bool CanProcess(long documentControlLogId);
    }
}
