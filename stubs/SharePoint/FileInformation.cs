// Stand-in for the SharePoint client library (Microsoft.SharePoint.Client.FileInformation).
using System.IO;

namespace Microsoft.SharePoint.Client
{
    /// <summary>The content of a file read by File.OpenBinaryDirect.</summary>
    public sealed class FileInformation
    {
        internal FileInformation(Stream stream)
        {
            Stream = stream;
        }

        /// <summary>Gets the content; the caller closes it.</summary>
        public Stream Stream { get; }
    }
}
