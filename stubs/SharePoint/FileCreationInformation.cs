// Stand-in for the SharePoint client library (Microsoft.SharePoint.Client.FileCreationInformation).
using System.IO;

namespace Microsoft.SharePoint.Client
{
    /// <summary>A file to add to a folder.</summary>
    public sealed class FileCreationInformation
    {
        /// <summary>Gets or sets the file name.</summary>
        public string Url { get; set; }

        /// <summary>Gets or sets the content.</summary>
        public Stream ContentStream { get; set; }

        /// <summary>Gets or sets whether an existing file is replaced.</summary>
        public bool Overwrite { get; set; }
    }
}
