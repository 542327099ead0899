// Stand-in for the SharePoint client library (Microsoft.SharePoint.Client.Web): a farm folder with a
// ".web" marker.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SharePointStandIn;

namespace Microsoft.SharePoint.Client
{
    /// <summary>A web (site).</summary>
    public sealed class Web
    {
        internal Web(string serverRelativeUrl)
        {
            ServerRelativeUrl = serverRelativeUrl;
        }

        /// <summary>Gets the URL path of the web ("/" for the root web).</summary>
        public string ServerRelativeUrl { get; }

        /// <summary>Gets the webs directly below this one.</summary>
        public IEnumerable<Web> Webs =>
            Directory.GetDirectories(Farm.PathOf(ServerRelativeUrl))
                .Where(d => System.IO.File.Exists(Path.Combine(d, Farm.WebMarker)))
                .Select(d => new Web(ServerRelativeUrl.TrimEnd('/') + "/" + Path.GetFileName(d)));

        /// <summary>Gets the lists of the web.</summary>
        public ListCollection Lists => new ListCollection(ServerRelativeUrl);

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

        /// <summary>Always true: properties are read from the farm when asked for.</summary>
        public bool IsPropertyAvailable(string propertyName)
        {
            return true;
        }
    }
}
