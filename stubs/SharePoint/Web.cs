// Stand-in for the SharePoint client library (Microsoft.SharePoint.Client.Web): a farm folder with a
// ".web" marker.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SharePointStandIn;

namespace Microsoft.SharePoint.Client
{
    /// <summary>A web (site). Its URL path can be read only once a query has loaded it.</summary>
    public sealed class Web
    {
        internal Web(string serverRelativeUrl, bool loaded)
        {
            Url = serverRelativeUrl;
            Loaded = loaded;
        }

        internal string Url { get; }

        internal bool Loaded { get; set; }

        /// <summary>Gets the URL path of the web ("/" for the root web); throws until loaded.</summary>
        public string ServerRelativeUrl => Loaded ? Url : throw new InvalidOperationException("The property or field 'ServerRelativeUrl' has not been initialized.");

        /// <summary>Gets the webs directly below this one.</summary>
        public IEnumerable<Web> Webs =>
            Directory.GetDirectories(Farm.PathOf(Url))
                .Where(d => System.IO.File.Exists(Path.Combine(d, Farm.WebMarker)))
                .Select(d => new Web(Url.TrimEnd('/') + "/" + Path.GetFileName(d), true));

        /// <summary>Gets the lists of the web.</summary>
        public ListCollection Lists => new ListCollection(Url);

        /// <summary>Returns the file at the URL path.</summary>
        public File GetFileByServerRelativeUrl(string serverRelativeUrl)
        {
            return new File(serverRelativeUrl);
        }

        /// <summary>Returns the user with the logon name (accepted as given).</summary>
        public User EnsureUser(string logonName)
        {
            return new User(logonName);
        }

        /// <summary>Whether a query has loaded the web.</summary>
        public bool IsPropertyAvailable(string propertyName)
        {
            return Loaded;
        }
    }
}
