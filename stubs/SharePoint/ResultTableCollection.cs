// Stand-in for the SharePoint search client library (Microsoft.SharePoint.Client.Search.Query.ResultTableCollection).
using System.Collections.Generic;

namespace Microsoft.SharePoint.Client.Search.Query
{
    /// <summary>The result tables of a search.</summary>
    public sealed class ResultTableCollection : List<ResultTable>
    {
    }
}
