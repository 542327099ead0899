// Stand-in for the SharePoint search client library (Microsoft.SharePoint.Client.Search.Query.ResultTable).
using System.Collections.Generic;

namespace Microsoft.SharePoint.Client.Search.Query
{
    /// <summary>A table of search results.</summary>
    public sealed class ResultTable
    {
        internal ResultTable(IEnumerable<IDictionary<string, object>> resultRows)
        {
            ResultRows = resultRows;
        }

        /// <summary>Gets the rows: property name to value.</summary>
        public IEnumerable<IDictionary<string, object>> ResultRows { get; }
    }
}
