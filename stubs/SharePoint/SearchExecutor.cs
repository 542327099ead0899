// Stand-in for the SharePoint search client library (Microsoft.SharePoint.Client.Search.Query.SearchExecutor),
// searching the farm folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SharePointStandIn;

namespace Microsoft.SharePoint.Client.Search.Query
{
    /// <summary>Runs searches.</summary>
    public sealed class SearchExecutor
    {
        private readonly ClientContext context;

        /// <summary>Creates the executor for the context.</summary>
        public SearchExecutor(ClientContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Finds the files and folders below the query's path:"url" clauses (or the context's web)
        /// whose name or text holds every other word of the query (OR, AND and parentheses aside).
        /// Rows hold only the selected properties of Filename and IsContainer.
        /// </summary>
        public ClientResult<ResultTableCollection> ExecuteQuery(KeywordQuery query)
        {
            var scopes = Regex.Matches(query.QueryText, "path:\"([^\"]*)\"").Select(m => new Uri(m.Groups[1].Value).AbsolutePath)
                .DefaultIfEmpty(context.Web.Url).Select(Farm.PathOf).Where(Directory.Exists);
            string[] words = Regex.Replace(query.QueryText, "path:\"[^\"]*\"|[()]|\\bOR\\b|\\bAND\\b", " ").Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var rows = scopes.SelectMany(d => Directory.EnumerateFileSystemEntries(d, "*", SearchOption.AllDirectories)).Distinct()
                .Select(e => new { Name = Path.GetFileName(e), Text = System.IO.File.Exists(e) ? System.IO.File.ReadAllText(e) : string.Empty, IsContainer = Directory.Exists(e) })
                .Where(e => !e.Name.StartsWith(".") && words.All(w => (e.Name + " " + e.Text).Contains(w, StringComparison.OrdinalIgnoreCase)))
                .Select(e => (IDictionary<string, object>)new Dictionary<string, object> { ["Filename"] = e.Name, ["IsContainer"] = e.IsContainer }
                    .Where(p => query.SelectProperties.Contains(p.Key)).ToDictionary(p => p.Key, p => p.Value));
            return new ClientResult<ResultTableCollection>(new ResultTableCollection { new ResultTable(rows.ToList()) });
        }
    }
}
