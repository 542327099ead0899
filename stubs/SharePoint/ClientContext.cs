// Stand-in for the SharePoint client library (Microsoft.SharePoint.Client.ClientContext), working on the
// farm folder of SharePointStandIn.Farm.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using SharePointStandIn;

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// A connection to a web. Every operation takes effect at once, so ExecuteQuery only checks
    /// that the web exists and marks the webs passed to Load as loaded.
    /// </summary>
    public sealed class ClientContext : IDisposable
    {
        private readonly List<Web> toLoad = new List<Web>();

        /// <summary>Opens the web at the URL.</summary>
        public ClientContext(string webFullUrl)
        {
            Web = new Web("/" + new Uri(webFullUrl).AbsolutePath.Trim('/'), false);
        }


        /// <summary>Gets the web of the context.</summary>
        public Web Web { get; }

        /// <summary>Gets or sets the credentials (accepted as given).</summary>
        public ICredentials Credentials { get; set; }

        /// <summary>Gets or sets the authentication mode (accepted as given).</summary>
        public ClientAuthenticationMode AuthenticationMode { get; set; }

        /// <summary>Loads the object's properties with the next query; only a web needs it.</summary>
        public void Load<T>(T clientObject, params Func<T, object>[] retrievals)
        {
            if (clientObject is Web web)
            {
                toLoad.Add(web);
            }
        }

        /// <summary>Returns the query, evaluated when enumerated.</summary>
        public IEnumerable<T> LoadQuery<T>(IEnumerable<T> clientObjects)
        {
            return clientObjects;
        }

        /// <summary>Fails when the context's web does not exist.</summary>
        public void ExecuteQuery()
        {
            if (!System.IO.File.Exists(Path.Combine(Farm.PathOf(Web.Url), Farm.WebMarker)))
            {
                throw new WebException("The remote server returned an error: (404) Not Found: " + Web.Url);
            }

            toLoad.ForEach(web => web.Loaded = true);
            toLoad.Clear();
        }

        /// <summary>Closes the context.</summary>
        public void Dispose()
        {
        }
    }
}
