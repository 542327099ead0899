// Stand-in for the SharePoint search client library (Microsoft.SharePoint.Client.Search.Query.KeywordQuery).
using System.Collections.Generic;

namespace Microsoft.SharePoint.Client.Search.Query
{
    /// <summary>A keyword search.</summary>
    public sealed class KeywordQuery
    {
        /// <summary>Creates the query for the context.</summary>
        public KeywordQuery(ClientContext context)
        {
        }

        /// <summary>Gets or sets the words and path:"url" clauses.</summary>
        public string QueryText { get; set; }

        /// <summary>Gets or sets whether near-duplicates are trimmed (the stand-in returns none).</summary>
        public bool TrimDuplicates { get; set; }

        /// <summary>Gets the properties that the rows hold.</summary>
        public List<string> SelectProperties { get; } = new List<string>();
    }
}
