/*
 * Stores an externally produced document in document management and records the outcome on the
 * document's latest control log. ProcessExternalDocument drives the flow. It finds the document
 * template and asks GetXmlData for the template's data XML. It passes that XML and the template's
 * override settings to BuildOutputPathAndFileName to choose the stored file name. It then uploads
 * the bytes and copies the returned folder and reference back onto the log. GetXmlData and
 * BuildOutputPathAndFileName are public and can also be called on their own.
 */
using Jalnetor.Framework.Common;
using Jalnetor.Framework.Common.DocumentProduction;
using Jalnetor.Framework.Entity;
using Jalnetor.Framework.Extensions;
using Jalnetor.Framework.Logging;
using Jalnetor.Framework.Metadata;
using Jalnetor.Framework.Validation;
using Jalnetor.Metadata.BusinessComponent;
using Jalnetor.Metadata.Data;
using static Jalnetor.Metadata.Data.Enums.StaticValues;
using DocumentLevel = Jalnetor.Metadata.Data.Enums.StaticValues.DocumentLevel;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.Linq;
using System.Security.Claims;

namespace Jalnetor.Framework.DPService
{
    /// <summary>
    /// This helper class implements helper methods for functionality in regards to Documents of different kinds.
    /// </summary>
    public class DocumentHandler
    {
        /// <summary>
        /// Gets the current logger for this class.
        /// </summary>
        /// <value>The current logger for this class.</value>
        private static readonly ILogger _Logger = LoggerFactory.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Overload for documents without a detail reference; it passes null, which reaches both
        /// the DMS metadata and the file name parameters.
        /// </summary>
        public static void ProcessExternalDocument(byte[] document, IDocument doc, string documentName, string reference)
        {
            ProcessExternalDocument(document, doc, documentName, reference, null);
        }

        /// <summary>
        /// Requires document, doc, documentName and reference to be non-null; detailReference may
        /// be null. The method changes doc.LatestDocumentControlLog in place, so the caller sees
        /// the new folder, reference and status on that log.
        /// </summary>
        public static void ProcessExternalDocument(byte[] document, IDocument doc, string documentName, string reference, string detailReference)
        {
            using (new PerfLogger(typeof(DocumentHandler), "ProcessExternalDocument"))
            {
                ArgumentCheck.ArgumentNullCheck(document, "document");
                ArgumentCheck.ArgumentNullCheck(doc, "doc");
                ArgumentCheck.ArgumentNullCheck(documentName, "documentName");
                ArgumentCheck.ArgumentNullCheck(reference, "reference");

                if (_Logger.IsDebugEnabled)
                {
                    _Logger.Debug("ProcessExternalDocument()");
                }

                IMetadataDocument metadataDocument = doc.GetMetadataDocument();

                // The template is matched by code against the cached system values; the lines
                // below read its FileType and override settings, so a template with this code is
                // expected to exist.
                var template = SystemValueSetCache.GetSystemValues<IDocumentTemplateData>(SystemValueSetCodeEnum.DocumentTemplate)
                                                    .FirstOrDefault(a => a.Code == metadataDocument.DocumentTemplateCode);

                // Stays null when GetXmlData returns an empty string, which happens when no data
                // collection is configured; BuildOutputPathAndFileName then receives a null
                // document.
                XmlDocument dataElement = null;

                string dataElementString = GetXmlData(metadataDocument, (IDocumentContainer)doc.Parent, doc.LatestDocumentControlLog, template.FileType);

                if (!string.IsNullOrEmpty(dataElementString))
                {
                    dataElement = new XmlDocument();
                    dataElement.LoadXml(dataElementString);
                }

                // The control log ID feeds the documentcontrollogid and documentrequestid values
                // used in the output name.
                string outputFileName = BuildOutputPathAndFileName(dataElement, template.XmlExternalEngineAdditionalInfo, documentName, template.ExternalTemplateName, reference, detailReference, doc.LatestDocumentControlLog.DocumentControlLogID);

                IDocumentManagementHandler documentMgmService = ObjectFactory.Resolve<IDocumentManagementHandler>();

                var metadata = ObjectFactory.Resolve<IDMSMetadataService>().GetMetadata(doc, doc.LatestDocumentControlLog, metadataDocument, reference, detailReference);
                // The stored level number is cast to DocumentLevel and sent as the enum member's
                // name, not as the number.
                UploadDocumentResult result = documentMgmService.UploadDocument(document, outputFileName, ((DocumentLevel)metadataDocument.DocumentLevel.Value).ToString(), metadata);

                doc.LatestDocumentControlLog.Folder = result.Folder;

                doc.LatestDocumentControlLog.ExternalReference = result.ExternalDocumentReference;

                // A delayed upload leaves DocumentStatus as it was; only a completed upload marks
                // the log Archived.
                if (!result.IsDocumentUploadDelayed)
                {
                    doc.LatestDocumentControlLog.DocumentStatus = (short)DocumentStatus.Archived;
                }
            }
        }

        /// <summary>
        /// Returns an empty string when no data collection handler reference is configured for the
        /// document and level. Throws InvalidOperationException when the resolved collection yields
        /// null.
        /// </summary>
        public static string GetXmlData(IMetadataDocument metadataDocument, IDocumentContainer documentContainer, IDocumentControlLog documentControlLog, short? fileType)
        {
            using (new PerfLogger(typeof(DocumentHandler), "GetXmlData"))
            {
                string identifier = ObjectFactory.Resolve<IMetadataQuery>().GetDocumentTemplateProcessHandlerExternalReference(metadataDocument.MetadataDocumentID, metadataDocument.DocumentLevel.Value);

                if (!String.IsNullOrWhiteSpace(identifier))
                {
                    if (_Logger.IsDebugEnabled)
                    {
                        _Logger.Debug(String.Format("ProcessDocument() -> loading DataCollection for identifier {0}", identifier));
                    }

                    // The reference read from metadata is the name the IDataCollection is resolved
                    // under, so each document type can bind its own data source.
                    var dataCollection = ObjectFactory.Resolve<IDataCollection>(identifier);

                    var dataParameter = new Dictionary<string, object>
                    {
                        {"businessComponent", documentContainer},
                        {"documentControlLog", documentControlLog}
                    };

                    var dataElement = dataCollection.GetData(dataParameter);

                    if (dataElement != null)
                    {
                        return dataElement.OuterXml;
                    }
                    else
                    {
                        throw new InvalidOperationException(String.Format("IDataCollection for Name :- {0} returned null dataElement", "DocumentDataCollectionPlugin"));
                    }
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public static string BuildOutputPathAndFileName(XmlDocument document, string overrideParameters, string documentName, string externalTemplateName, string reference, string detailReference, long documentControlLogID)
        {
            using (new PerfLogger(typeof(DocumentHandler), "BuildOutputPathAndFileName"))
            {
                if (_Logger.IsDebugEnabled)
                {
                    _Logger.Debug("BuildOutputPathAndFileName()");
                }

                XmlDocument overrideParameters_doc = new XmlDocument();

                // Without override settings the document name is kept; other text must be
                // well-formed XML, or it throws here.
                if (string.IsNullOrEmpty(overrideParameters))
                {
                    return documentName;
                }

                overrideParameters_doc.LoadXml(overrideParameters);

                var namespaceManager = DocumentProductionHelper.CreateNamespaceManager(document);

                // The path template comes only from an OutputPathAndFileName element under
                // OverrideParameters; for example "<OverrideParameters/>" returns documentName
                // unchanged.
                XmlNode outputpathandFileNode = overrideParameters_doc.SelectSingleNode("//OverrideParameters/OutputPathAndFileName");

                if (outputpathandFileNode == null)
                {
                    return documentName;
                }

                // Keys are case-insensitive, so UserId and userid find the same entry. Some keys
                // are aliases: with reference "R1" and log ID 42, claimreference and
                // headerreference both hold "R1", and documentcontrollogid and documentrequestid
                // both hold 42.
                var parameters = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);

                parameters["userid"] = JalnetorIdentity.GetCurrentIdentity().Name;
                parameters["documentcontrollogid"] = documentControlLogID;
                parameters["documentrequestid"] = documentControlLogID;
                parameters["externalTemplateName"] = externalTemplateName;
                parameters["claimreference"] = reference;
                parameters["headerreference"] = reference;
                parameters["claimdetailreference"] = detailReference;
                parameters["documentname"] = documentName;

                // The result is whatever PopulateParameterValues builds from these values, the
                // data XML and the selected node.
                return DocumentProductionHelper.PopulateParameterValues(parameters, document, namespaceManager, outputpathandFileNode, true);
            }
        }
    }
}
