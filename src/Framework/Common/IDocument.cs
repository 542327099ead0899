using Jalnetor.Framework.Metadata;
using Jalnetor.Metadata.Data;

namespace Jalnetor.Framework.Common
{
    /// <summary>
    /// A document of a business object, handed in by the caller.
    /// </summary>
    public interface IDocument : IDocumentData
    {
        /// <summary>
        /// Gets the business object that the document belongs to.
        /// </summary>
        object Parent { get; }

        /// <summary>
        /// Gets the latest control log of the document.
        /// </summary>
        IDocumentControlLog LatestDocumentControlLog { get; }

        /// <summary>
        /// Returns the metadata document that configures the document.
        /// </summary>
        IMetadataDocument GetMetadataDocument();

        /// <summary>
        /// Loads the latest control log of the document from its store.
        /// </summary>
        IDocumentControlLog LoadDocumentControlLog();
    }
}
