// Stand-in for the SharePoint client library (Microsoft.SharePoint.Client.FileCollection).
using System.IO;
using SharePointStandIn;

namespace Microsoft.SharePoint.Client
{
    /// <summary>The files in a folder.</summary>
    public sealed class FileCollection
    {
        private readonly string url;

        internal FileCollection(string url)
        {
            this.url = url;
        }

        /// <summary>Stores the file; a new one gets a document id (_dlc_DocId), a replaced one keeps its fields.</summary>
        public File Add(FileCreationInformation parameters)
        {
            string fileUrl = url + "/" + parameters.Url;
            string path = Farm.PathOf(fileUrl);
            if (System.IO.File.Exists(path) && !parameters.Overwrite)
            {
                throw new IOException("A file already exists: " + fileUrl);
            }

            using (var target = System.IO.File.Create(path))
            {
                parameters.ContentStream.CopyTo(target);
            }

            var fields = Farm.ReadFields(path);
            if (!fields.ContainsKey(Farm.DocIdField))
            {
                fields[Farm.DocIdField] = Farm.NewDocumentId();
                Farm.WriteFields(path, fields);
            }

            return new File(fileUrl);
        }
    }
}
