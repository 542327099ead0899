// Stand-in for the SharePoint client library (Microsoft.SharePoint.Client.ListCollection).
namespace Microsoft.SharePoint.Client
{
    /// <summary>The lists of a web.</summary>
    public sealed class ListCollection
    {
        private readonly string webUrl;

        internal ListCollection(string webUrl)
        {
            this.webUrl = webUrl;
        }

        /// <summary>Returns the list whose folder in the web has the title as its name.</summary>
        public List GetByTitle(string title)
        {
            return new List(webUrl.TrimEnd('/') + "/" + title);
        }
    }
}
