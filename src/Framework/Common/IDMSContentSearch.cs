using System.Collections.Generic;

namespace Jalnetor.Framework.Common
{
    /// <summary>
    /// Searches the content of the stored documents.
    /// </summary>
    public interface IDMSContentSearch
    {
        /// <summary>
        /// Returns the names of the documents in the folders that match the query.
        /// </summary>
        List<string> QueryDocuments(string queryText, IEnumerable<string> sharePointSearchFolders);
    }
}
