namespace Jalnetor.Framework.Common
{
    /// <summary>
    /// Gives the address at which a document is viewed.
    /// </summary>
    public interface IDocumentViewer
    {
        /// <summary>
        /// Returns the URL of the document.
        /// </summary>
        string GetDocumentURL(long documentControlLogID, string documentTypeCode, string reference, string externalTemplateName, string documentName);
    }
}
