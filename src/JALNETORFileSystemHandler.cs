namespace Jalnetor.Framework.DPService
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Jalnetor.Framework.Common;
    using System.Reflection;
    using Jalnetor.Framework.Validation;
    using Jalnetor.Framework.Logging;
    using Jalnetor.Framework.Common.DocumentProduction;


    /// <summary>
    /// Implementation that uses the JALNETOR File System as Document Management Handler (DMS).
    /// </summary>
    public class JALNETORFileSystemHandler : IDocumentManagementHandler
    {
        #region Fields
        #region Private Properties
        /// <summary>
        /// Gets the logger for the different logging levels.
        /// </summary>
        private static readonly ILogger _Logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion //Private Properties
        #endregion //Fields

        #region Methods

        #region UploadDocument
		/// <summary>
		/// This method will upload the document provided to the file system.
		/// </summary>
		/// <param name="document">Document as byte array</param>
		/// <param name="destinationUrl">Document URL</param>
		/// <param name="contentType">Content Type of the Document</param>
		/// <param name="metadata">Metadata</param>
		/// <returns>An UploadDocumentResult containing: - display url of the uploaded document, on success or empty string on error - bool to flag whether or not the upload or metadata application is delayed</returns>
		public UploadDocumentResult UploadDocument(byte[] document, string destinationUrl, string contentType, Dictionary<string, object> metadata)
		{
			// The result is never marked as delayed, because the file write happens synchronously
			// within this call.
			UploadDocumentResult result = new UploadDocumentResult();
			result.IsDocumentUploadDelayed = false;

			using (new PerfLogger(typeof(JALNETORFileSystemHandler), "FileSystemUploadDocument"))
			{
				// The null checks sit inside the PerfLogger scope, so a rejected call is still
				// timed.
				ArgumentCheck.ArgumentNullCheck(document, "document");
				ArgumentCheck.ArgumentNullCheck(destinationUrl, "destinationUrl");
				if (_Logger.IsDebugEnabled)
				{
					_Logger.Debug("UploadDocument()");
				}
				// The returned path is stored as the result's Folder.
				result.Folder = this.UploadFile(document, destinationUrl, contentType, metadata);
			}
            return result;
		}
        #endregion

        #region GetDocument
        /// <summary>
        /// This method will retrieve the document provided.
        /// </summary>
        /// <param name="docURL">Document URL</param>
        /// <returns>Stream containing docuemnt contents.</returns>
        public Stream GetDocument(string docURL)
        {
            // The whole file is read into memory, and the path is used as a local file path rather
            // than a URL.
            return new MemoryStream(File.ReadAllBytes(docURL));
        }
        #endregion

        #region Constructors
        /// <summary>
        /// set instances.
        /// </summary>
        public JALNETORFileSystemHandler()
        {
        }
        #endregion

        #region UploadFile
        /// <summary>
        /// Upload the document as a file into the filesystem.
        /// </summary>
        /// <param name="document">Document as byte array</param>
        /// <param name="destinationUrl">Document URL</param>
        /// <param name="contentType">Content Type of the Document</param>
        /// <param name="metadata">Metadata</param>
        /// <returns>Display url of the uploaded document, on success, or empty string on failure</returns>
        private string UploadFile(byte[] document, string destinationUrl, string contentType, Dictionary<string, object> metadata)
        {
            using (new PerfLogger(typeof(JALNETORFileSystemHandler), "UploadFile"))
            {
                // Get the part of the URL that is the folder name, and create it if it doesn't exist.
                string folderName = this.GetFolderName(destinationUrl);
                // destinationUrl is expected to mix separators. The text up to the last backslash
                // is the parent directory, and the text from there up to the first forward slash
                // is the folder name. For example, "C:\\docs\\Batch/file.pdf" gives "C:\\docs"
                // plus the folder "Batch", so the directory created is "C:\\docs\\Batch".
                string creationPath = this.GetFolderCreationPath(destinationUrl) + "\\" + folderName;
                // Directory creation is skipped when the folder already exists.
                if (!Directory.Exists(creationPath))
                {
                    Directory.CreateDirectory(creationPath);
                }

                // Get the file name from the URL
                Uri uploadUri = new Uri(destinationUrl);
                // The file name comes from the URI's local path, so destinationUrl must also parse
                // as an absolute Uri.
                string fileName = Path.GetFileName(uploadUri.LocalPath);
                
                // Create the destination file from the temp path, unique to this upload
                string tempPath = Path.GetTempPath() + Guid.NewGuid().ToString("N") + fileName;
                
                // Write the file
                File.WriteAllBytes(tempPath, document);

                // If the source file exists move it to the right location
                if (File.Exists(tempPath))
                {
                    // A file already at the destination is replaced.
                    File.Move(tempPath, destinationUrl, true);
                }
            }

            // The input path is returned unchanged as the display location.
            return destinationUrl;
        }
        #endregion


        #region GetFolderName
        /// <summary>
        /// If the string has no backslash, lastSlash is -1 and the name starts at index 0. If the
        /// string has no forward slash after the last backslash, the length is negative and
        /// Substring throws.
        /// </summary>
        private string GetFolderName(string src)
        {
            int lastSlash = src.LastIndexOf("\\");
            int firstFwdSlash = src.IndexOf("/", lastSlash + 1);
            return src.Substring(lastSlash + 1, firstFwdSlash - lastSlash - 1);
        }
        #endregion

        #region GetFolderCreationPath
        /// <summary>
        /// Everything before the last backslash is returned. A path with no backslash makes
        /// Substring throw because the length is -1.
        /// </summary>
        private string GetFolderCreationPath(string src)
        {
            int lastSlash = src.LastIndexOf("\\");
            return src.Substring(0, lastSlash);
        }
        #endregion

        #region  UpdateMetadata
        /// <summary>
        /// Update the Metadata for the document.
        /// </summary>
        /// <param name="documentPath">The document path.</param>
        /// <param name="documentReference">The document reference.</param>
        /// <param name="metadata">Metadata as key value pair.</param>
        public void UpdateMetadata(string documentPath, string documentReference, Dictionary<string, object> metadata)
        {
            //no action
        }
        #endregion

		#region CheckIfMetadataUpdateRequired
		/// <summary>
		/// Checks if the document's metadata requires updating.
		/// </summary>
		/// <param name="document">The document.</param>
		/// <param name="documentControlLog">The document control log.</param>
		/// <returns>True - if metadata update required</returns>
		public bool CheckIfDocumentMetadataUpdateRequired(IDocument document, IDocumentControlLog documentControlLog)
		{
            // The file system keeps no metadata, so an update is never required.
            return false;
		}
		#endregion

        #region MoveDocument
        /// <summary>
        /// Moving a document is not performed by the file system handler.
        /// </summary>
        /// <param name="sourcePath">Document URL</param>
        /// <param name="destinationPath">Document URL</param>
        /// <param name="contentType">Content Type of the Document</param>
        /// <param name="metadata">Metadata</param>
        /// <returns>An empty UploadDocumentResult.</returns>
        public UploadDocumentResult MoveDocument(string sourcePath, string destinationPath, string contentType,
            Dictionary<string, object> metadata)
        {
            // The result comes back with no folder set, so callers cannot treat it as a moved
            // document.
            return new UploadDocumentResult();
        }
        #endregion

        #region RenameFile
        /// <summary>
        /// Renaming a file is not performed by the file system handler.
        /// </summary>
        /// <param name="destinUrl">Destination folder path</param>
        /// <param name="fileName">File name</param>
        public void RenameFile(string destinUrl, string fileName)
        {
        }
        #endregion

        #endregion
    }
}
