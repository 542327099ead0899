/*
 * Implements the document management handler as a no-op: nothing is stored, read or moved, and
 * each query returns an empty or negative answer, so code using it can run without a document
 * store.
 */
using System.Collections.Generic;
using System.IO;
using Jalnetor.Framework.Common;
using Jalnetor.Framework.Common.DocumentProduction;

namespace Jalnetor.Framework.DPService
{
    public class NullDocumentManagementHandler : IDocumentManagementHandler
    {

        public List<ExternalDocument> GetDocumentsForReference(string masterRef)
        {

            return new List<ExternalDocument>();

        }

        public UploadDocumentResult UploadDocument(byte[] document, string documentName, string contentType, Dictionary<string, object> metadata)
        {
            // Reports an immediate, undelayed upload with no folder; the document bytes, name,
            // content type and metadata are discarded.
            UploadDocumentResult result = new UploadDocumentResult()
            {
                IsDocumentUploadDelayed = false,
                Folder = null
            };



            return result;
        }

        public Stream GetDocument(string destURL)
        {
            // Callers receive null rather than an empty stream, so they must check the result
            // before reading from it.
            return null;
        }

        public void UpdateMetadata(string documentPath, string documentReference, Dictionary<string, object> metadata)
        {
            return;
        }

        public bool CheckIfDocumentMetadataUpdateRequired(IDocument document, IDocumentControlLog documentControlLog)
        {
   
            return false;
        }

    

  
        /// <summary>
        /// Returns a freshly constructed result with no properties set, unlike UploadDocument,
        /// which sets the delay flag and folder explicitly.
        /// </summary>
        public UploadDocumentResult MoveDocument(string sourcePath, string destinationPath, string contentType, Dictionary<string, object> metadata)
        {

            return new UploadDocumentResult();
        }

        public void RenameFile(string destinUrl, string fileName)
        {

        }
    }
}
