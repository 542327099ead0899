// Stand-in for the SharePoint farm's storage: the folder (environment variable SHAREPOINT_STANDIN_ROOT)
// that the SharePoint client stand-in and FarmServer work on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using IOFile = System.IO.File;

namespace SharePointStandIn
{
    /// <summary>
    /// The farm folder: a URL path is the folder path under it; a web has a ".web" marker, a
    /// document library a ".list" file (lines "column Name", "contentType Id Name"), and each file
    /// its field values in ".name.fields" beside it. Names starting with '.' are the farm's own.
    /// </summary>
    internal static class Farm
    {
        internal const string WebMarker = ".web";
        internal const string ListFile = ".list";
        internal const string DocIdField = "_dlc_DocId";
        private const string DocIdRedir = "/_layouts/15/DocIdRedir.aspx?ID=";

        internal static string Root => Path.GetFullPath(Environment.GetEnvironmentVariable("SHAREPOINT_STANDIN_ROOT")
            ?? throw new InvalidOperationException("SHAREPOINT_STANDIN_ROOT is not set"));

        internal static string PathOf(string serverRelativeUrl) => Path.Combine(Root, Uri.UnescapeDataString(serverRelativeUrl).Trim('/'));

        internal static string UrlOf(string path) => "/" + Path.GetRelativePath(Root, path).Replace('\\', '/');

        internal static string FieldsOf(string path) => Path.Combine(Path.GetDirectoryName(path), "." + Path.GetFileName(path) + ".fields");

        internal static Dictionary<string, string> ReadFields(string path)
        {
            string fields = FieldsOf(path);
            return IOFile.Exists(fields) ? JsonSerializer.Deserialize<Dictionary<string, string>>(IOFile.ReadAllText(fields)) : new Dictionary<string, string>();
        }

        internal static void WriteFields(string path, Dictionary<string, string> fields) => IOFile.WriteAllText(FieldsOf(path), JsonSerializer.Serialize(fields));

        /// <summary>The next document id of the farm.</summary>
        internal static string NewDocumentId()
        {
            string counter = Path.Combine(Root, ".lastid");
            int next = (IOFile.Exists(counter) ? int.Parse(IOFile.ReadAllText(counter)) : 0) + 1;
            IOFile.WriteAllText(counter, next.ToString());
            return "DOC-" + next;
        }

        /// <summary>The lines of the ".list" file of the library that holds the path.</summary>
        internal static string[] ListOf(string path)
        {
            for (string dir = path; dir != null && dir.StartsWith(Root); dir = Path.GetDirectoryName(dir))
            {
                if (IOFile.Exists(Path.Combine(dir, ListFile)))
                {
                    return IOFile.ReadAllLines(Path.Combine(dir, ListFile));
                }
            }

            throw new FileNotFoundException("No document library holds " + path);
        }

        /// <summary>The texts after "kind " in the lines of a list file.</summary>
        internal static IEnumerable<string> Values(string[] lines, string kind) =>
            lines.Where(l => l.StartsWith(kind + " ")).Select(l => l.Substring(kind.Length + 1).Trim());

        /// <summary>
        /// The server-relative URL of the document that a web's DocIdRedir.aspx?ID=x link names;
        /// any other URL as it is.
        /// </summary>
        internal static string Resolve(string url)
        {
            int at = url.IndexOf(DocIdRedir, StringComparison.OrdinalIgnoreCase);
            if (at < 0)
            {
                return url;
            }

            string id = Uri.UnescapeDataString(url.Substring(at + DocIdRedir.Length).Split('&')[0]);
            string fields = Directory.EnumerateFiles(PathOf(url.Substring(0, at)), ".*.fields", SearchOption.AllDirectories)
                .FirstOrDefault(f => JsonSerializer.Deserialize<Dictionary<string, string>>(IOFile.ReadAllText(f)).GetValueOrDefault(DocIdField) == id)
                ?? throw new FileNotFoundException("No document has the id " + id);
            string name = Path.GetFileName(fields);
            return UrlOf(Path.Combine(Path.GetDirectoryName(fields), name.Substring(1, name.Length - 8)));
        }
    }
}
