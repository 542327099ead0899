// Stand-in for the SharePoint client library (Microsoft.SharePoint.Client.FolderCollection).
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SharePointStandIn;

namespace Microsoft.SharePoint.Client
{
    /// <summary>The folders in a folder.</summary>
    public sealed class FolderCollection : IEnumerable<Folder>
    {
        private readonly string url;

        internal FolderCollection(string url)
        {
            this.url = url;
        }

        /// <summary>Creates the folder with the name.</summary>
        public Folder Add(string name)
        {
            Directory.CreateDirectory(Path.Combine(Farm.PathOf(url), name));
            return new Folder(url + "/" + name);
        }

        /// <summary>Lists the folders.</summary>
        public IEnumerator<Folder> GetEnumerator()
        {
            return Directory.GetDirectories(Farm.PathOf(url)).Select(d => new Folder(url + "/" + Path.GetFileName(d))).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
