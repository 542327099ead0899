using System.Collections.Generic;
using System.IO;
using Jalnetor.Framework.Common.DocumentProduction;

namespace Jalnetor.Framework.Common
{
    /// <summary>
    /// A document store.
    /// </summary>
    public interface IDocumentManagementHandler
    {
        /// <summary>
        /// Stores the document at the destination with its metadata.
        /// </summary>
        UploadDocumentResult UploadDocument(byte[] document, string destinationUrl, string contentType, Dictionary<string, object> metadata);

        /// <summary>
        /// Returns the stored document.
        /// </summary>
        Stream GetDocument(string docURL);

        /// <summary>
        /// Updates the metadata of the stored document.
        /// </summary>
        void UpdateMetadata(string documentPath, string documentReference, Dictionary<string, object> metadata);

        /// <summary>
        /// Returns whether the stored document's metadata needs an update.
        /// </summary>
        bool CheckIfDocumentMetadataUpdateRequired(IDocument document, IDocumentControlLog documentControlLog);

        /// <summary>
        /// Moves the stored document to another folder.
        /// </summary>
        UploadDocumentResult MoveDocument(string sourcePath, string destinationPath, string contentType, Dictionary<string, object> metadata);

        /// <summary>
        /// Renames the stored document.
        /// </summary>
        void RenameFile(string destinUrl, string fileName);
    }
}
