// Stand-in for the SharePoint client library (Microsoft.SharePoint.Client.Folder): a farm folder.
namespace Microsoft.SharePoint.Client
{
    /// <summary>A folder of a library.</summary>
    public sealed class Folder
    {
        private readonly string url;

        internal Folder(string url)
        {
            this.url = url;
        }

        /// <summary>Gets the name.</summary>
        public string Name => url.Substring(url.LastIndexOf('/') + 1);

        /// <summary>Gets the folders in this folder.</summary>
        public FolderCollection Folders => new FolderCollection(url);

        /// <summary>Gets the files in this folder.</summary>
        public FileCollection Files => new FileCollection(url);
    }
}
