namespace Jalnetor.Framework.DPService
{
    using System.Collections.Generic;
    using System.Linq;
    using Jalnetor.Framework.Validation;
    using Jalnetor.Framework.Common;
    using Jalnetor.Framework.Security;
    using Jalnetor.Metadata.Data;
    using Jalnetor.Framework.Entity;

    /// <summary>
    /// Class that defines the functionality for Document Management searching.
    /// </summary>
    public class DocumentManagementSearch : IDocumentManagementSearch
    {
        /// <summary>
        /// The content searcher.
        /// </summary>
        private IDMSContentSearch contentSearcher = null;

        /// <summary>
        /// Initializes a new instance of the DocumentManagementSearch class.
        /// </summary>
        /// <param name="contentSearcher">
        /// The content searcher.
        /// </param>
        public DocumentManagementSearch(IDMSContentSearch contentSearcher)
        {
            this.contentSearcher = contentSearcher;
        }

        /// <summary>
        /// Returns the documents in the given document container based on the 
        /// given query criteria.
        /// </summary>
        /// <param name="documentContainer">
        /// The container with the documents to search against.
        /// </param>
        /// <param name="queryText">
        /// The search query criteria.
        /// </param>
        /// <returns>
        /// The returned list of documents to the document container for the document criteria.
        /// </returns>
        public List<IDocument> DocumentSearch(IDocumentContainer documentContainer, string queryText)
        {
            /* Start logical parameter checks */
            ArgumentCheck.ArgumentNullCheck(documentContainer, "documentContainer");
            /* End logical parameter checks */

            List<IDocument> results = new List<IDocument>();

            //only use the documents in the containter that have had the content searched previously
            //ie the ones we have control log numbers for
            if ( documentContainer.Documents.Any() )
            {
                // Documents with no control log are skipped entirely. A log with a nonzero ID is
                // reloaded through LoadDocumentControlLog, and an ID of 0 keeps the in-memory log
                // as it is.
                var allDocuments = (from document in documentContainer.Documents
                    where document.LatestDocumentControlLog != null
                    select new {
                        Document = document,
                        DocumentLog = document.LatestDocumentControlLog.DocumentControlLogID != 0 ? document.LoadDocumentControlLog() : document.LatestDocumentControlLog })
                        .ToList();

                // Only logs with a non-empty folder are passed to the content searcher. Duplicate
                // folders are not removed, so two documents sharing a folder send that folder
                // twice.
                string[] documentFolders = allDocuments
                        .Where(item => !string.IsNullOrEmpty(item.DocumentLog.Folder))
                        .Select(item => item.DocumentLog.Folder).ToArray();

                // The searcher is never called with an empty folder list, so a container whose
                // logs all lack folders returns an empty list.
                if (documentFolders.Any())
                {
                    List<string> contentSearcherResults = contentSearcher.QueryDocuments(queryText, documentFolders);

                    // A null result from the searcher is treated as no matches rather than as an
                    // error.
                    if (contentSearcherResults != null)
                    {
                        // Names are matched to logs case-insensitively. A name that matches
                        // several logs yields each of those documents, and a name returned twice
                        // adds its document twice.
                        foreach (IDocument document in from documentName in contentSearcherResults
                                                       from item in allDocuments
                                                       where string.Equals(item.DocumentLog.DocumentName, documentName, System.StringComparison.InvariantCultureIgnoreCase)
                                                       select item.Document)
                        {
                            // A document that does not implement IComponentLevelSecurity is left
                            // out, as is one without display access.
                            IComponentLevelSecurity securableDocument = document as IComponentLevelSecurity;
                            if (securableDocument != null && securableDocument.HasDisplayAccess == true)
                            {
                                results.Add(document);
                            }
                        }
                    }
                }
            }

            // Return the collection of document to the caller
            return results;
        }
    }
}
