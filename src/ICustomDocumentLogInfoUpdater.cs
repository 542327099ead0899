/*
 * Declares a hook that updates a DocumentLogInfo from a given Document.
 */
namespace Jalnetor.Framework.DPService
{
    using Jalnetor.Metadata.BusinessComponent;

    public interface ICustomDocumentLogInfoUpdater
    {
        void UpdateDocumentLogInfo(DocumentLogInfo documentLogInfo, Document document);
    }
}
