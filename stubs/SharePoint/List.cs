// Stand-in for the SharePoint client library (Microsoft.SharePoint.Client.List): a folder of a web
// with a ".list" file naming its columns and content types.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SharePointStandIn;

namespace Microsoft.SharePoint.Client
{
    /// <summary>A document library.</summary>
    public sealed class List
    {
        private readonly string url;

        internal List(string url)
        {
            if (!System.IO.File.Exists(Path.Combine(Farm.PathOf(url), Farm.ListFile)))
            {
                throw new FileNotFoundException("List does not exist: " + url);
            }

            this.url = url;
        }

        /// <summary>Gets the folder of the library.</summary>
        public Folder RootFolder => new Folder(url);

        /// <summary>Gets the content types of the library.</summary>
        public IEnumerable<ContentType> ContentTypes =>
            Farm.Values(Farm.ListOf(Farm.PathOf(url)), "contentType").Select(v => v.Split(' ', 2)).Select(p => new ContentType(p[0], p[1]));
    }
}
