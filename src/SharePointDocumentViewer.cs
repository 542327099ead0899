using System;
using Jalnetor.Framework.Common;
using Jalnetor.Framework.Configuration;

namespace Jalnetor.Framework.DPService
{
    /// <summary>
    /// Implementation of IDocumentViewer for the purposes of viewing a document
    /// using SharePoint Document Management.
    /// </summary>
    /// <remarks>
    /// Expected values being passed to ViewDocument are:
    ///	documentTypeCode - Taken from DocumentConfig.DocumentTypeCode
    ///	reference - Taken from the Document.Header.HeaderReference
    ///	externalTemplateName - Taken from DocumentConfig.ExternalTemplateName
    ///	documentName - Taken from DocumentConfig.DocumentName
    ///	
    /// The url to the document library and document library subfolder is assumed to come from
    /// the SharePointURI appSetting.
    /// </remarks>
    public class SharePointDocumentViewer : IDocumentViewer
    {
        #region Public Methods
        #region GetDocumentURL

        /// <summary>
        /// Retrieves thge URL to the specified document based on the supplied information.
        /// </summary>
        /// <param name="documentTypeCode">
        /// The document type code used to identify which document type is needed.
        ///	 Maps to the SharePoint folder name for the batch file grouping.
        /// </param>
        /// <param name="reference">
        /// The document producition batch reference.
        /// </param>
        /// <param name="externalTemplateName">
        /// The external template name used to identify which document template is needed.
        /// </param>
        /// <param name="documentName">
        /// The name of the document output file without the extension.
        /// </param>
        /// <returns>
        /// The URL of the specified document.
        /// </returns>
        public string GetDocumentURL(long documentControlLogID, string documentTypeCode, string reference,
                                     string externalTemplateName, string documentName)
        {
            // The setting is read on every call, so a change to the configuration is picked up
            // without a restart.
            string documentLibrary = ConfigurationFactory.ConfigurationManager.AppSettings["SharePointURI"];

            if (string.IsNullOrEmpty(documentLibrary))
            {
                throw new Exception("AppSetting SharePointURI is not configured.");
            }

            // Both the type code and the reference are required. The document name is not checked,
            // so a null name leaves the URL ending in a slash.
            if (!string.IsNullOrEmpty(documentTypeCode) && !string.IsNullOrEmpty(reference))
            {
                //Replace eitehr fwd or back slashes in policy reference as the site url will break with eithe of these chars!
                reference = reference.Replace('/', '_');
                // Each slash becomes an underscore so the reference stays one path segment. For
                // example, "POL/2/A\B" becomes "POL_2_A_B".
                reference = reference.Replace('\\', '_');

                if (documentLibrary.EndsWith("/"))
                {
                    documentLibrary = documentLibrary.Substring(0, documentLibrary.Length - 1);
                }

                documentLibrary = string.Format("{0}/{1}/{2}/{3}", documentLibrary, documentTypeCode, reference,
                                                documentName);
            }
            else
            {
                throw new Exception("ViewDocument parameters not supplied.");
            }

            return documentLibrary;
        }

        # endregion GetDocumentURL
        #endregion Public Methods
    }
}
