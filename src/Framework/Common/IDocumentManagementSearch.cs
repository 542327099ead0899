using System.Collections.Generic;

namespace Jalnetor.Framework.Common
{
    /// <summary>
    /// Searches the documents of a container.
    /// </summary>
    public interface IDocumentManagementSearch
    {
        /// <summary>
        /// Returns the container's documents that match the query.
        /// </summary>
        List<IDocument> DocumentSearch(IDocumentContainer documentContainer, string queryText);
    }
}
