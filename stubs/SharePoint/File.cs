// Stand-in for the SharePoint client library (Microsoft.SharePoint.Client.File): a file in a farm folder.
using System.IO;
using SharePointStandIn;

namespace Microsoft.SharePoint.Client
{
    /// <summary>A file of a library.</summary>
    public sealed class File
    {
        internal File(string serverRelativeUrl)
        {
            ServerRelativeUrl = serverRelativeUrl;
        }

        /// <summary>Gets the URL path.</summary>
        public string ServerRelativeUrl { get; private set; }

        /// <summary>Gets the name.</summary>
        public string Name => ServerRelativeUrl.Substring(ServerRelativeUrl.LastIndexOf('/') + 1);

        /// <summary>Gets the list item with the file's fields.</summary>
        public ListItem ListItemAllFields => new ListItem(this);

        /// <summary>Moves the file with its fields to the URL path; the folder must exist.</summary>
        public void MoveTo(string newUrl, MoveOperations flags)
        {
            string from = Farm.PathOf(ServerRelativeUrl);
            string to = Farm.PathOf(newUrl);
            System.IO.File.Move(from, to, flags.HasFlag(MoveOperations.Overwrite));
            if (System.IO.File.Exists(Farm.FieldsOf(from)))
            {
                System.IO.File.Move(Farm.FieldsOf(from), Farm.FieldsOf(to), true);
            }

            ServerRelativeUrl = newUrl;
        }

        /// <summary>Reads the file at the URL path or behind a DocIdRedir.aspx?ID=x link.</summary>
        public static FileInformation OpenBinaryDirect(ClientContext context, string serverRelativeUrl)
        {
            return new FileInformation(new MemoryStream(System.IO.File.ReadAllBytes(Farm.PathOf(Farm.Resolve(serverRelativeUrl)))));
        }
    }
}
