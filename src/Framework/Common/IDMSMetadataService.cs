using System.Collections.Generic;
using Jalnetor.Framework.Metadata;
using Jalnetor.Metadata.Data;

namespace Jalnetor.Framework.Common
{
    /// <summary>
    /// Gives the metadata that a document is stored with.
    /// </summary>
    public interface IDMSMetadataService
    {
        /// <summary>
        /// Returns the metadata of the document.
        /// </summary>
        Dictionary<string, object> GetMetadata(IDocumentData document, IDocumentControlLogData documentControlLog, IMetadataDocument metadataDocument, string reference, string detailReference);
    }
}
