/*
 * Runs one queued document through production and records the outcome on its control log.
 * ProcessDocument marks the log Sent, loads the log and its document with eager includes, and
 * turns the template and engine settings into a DocumentGenerationInfo. It may then ask a
 * condition handler whether to continue and a data collection service for XML data. Next it merges
 * the engine XML settings, fills their placeholders, calls the resolved generation handler,
 * optionally wraps the output as an email, uploads it and writes the results back. Failures become
 * error entries through AddDocumentControlLogError, which also sets CompletedWithErrors, while
 * SendEmail mails an already produced document and records that result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.ServiceModel;
using System.Xml;
using Jalnetor.Framework.Common;
using Jalnetor.Framework.Common.DocumentProduction;
using Jalnetor.Framework.Configuration;
using Jalnetor.Framework.DocumentProduction;
using Jalnetor.Framework.Logging;
using Jalnetor.Framework.Messages;
using Jalnetor.Framework.Metadata;
using Jalnetor.Framework.Utils;
using Jalnetor.Framework.Validation;
using Jalnetor.Metadata.BusinessComponent;
using Jalnetor.Metadata.Data;
using Jalnetor.Metadata.Data.Enums;
using Microsoft.EntityFrameworkCore;
using Document = Jalnetor.Metadata.BusinessComponent.Document;

namespace Jalnetor.Framework.DPService
{
    /// <summary>
    /// Processes the documents for document generation
    /// </summary>
    public class DPRequestHandler
    {
        /// <summary>
        /// Logger that is used to log all the messages.
        /// </summary>
        private static readonly ILogger _Logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Key under which the control log id is passed in the context data given to the data
        /// collection service.
        /// </summary>
        private const string DocumentControlLogIdArgument = "documentControlLogID";

        public static long? ProcessId;

        /// <summary>
        /// Processes the document with the document control log id.
        /// </summary>
        /// <param name="documentControlLogId">Document Control Log Id to process.</param>
        public static void ProcessDocument(long documentControlLogId, string reference, string detailReference)
        {
            // These are declared outside the try so later steps can use what the metadata block
            // loads; xmlValue stays null when no data collection service is configured.
            string xmlValue = null;
            Document document = null;
            IMetadataDocument metadataDocument = null;
            DocumentControlLog docControlLog = null;
            if (_Logger.IsDebugEnabled)
                _Logger.Debug($"ProcessDocument() -> Starting processing for documentControlLogId: { documentControlLogId} reference: { reference}");


            // The status is set to Sent before the try block, so a failure here reaches the caller
            // instead of being recorded as a document error.
            UpdateDocumentControlLog(documentControlLogId, StaticValues.DocumentStatus.Sent);

            try
            {
                #region get documentControlLog details
                using (MetadataEntities metadata = MetadataEntitiesFactory.GetMetadataEntities())
                {
                    // Related entities are eager-loaded because the context is disposed at the end
                    // of this block, while the document, its recipients, attachments and templates
                    // are still read later, for example by GenerateEmail and the DMS metadata
                    // service.
                    docControlLog = metadata.DocumentControlLog.Include("Document.DocumentRecipient").Include("Document.DocumentAttachment.AttachmentDocument.DocumentControlLog")
                        .Include("Document.ProductDocument.ProductVersion").Include("Document.ProductDocument.DocumentTemplate")
                        .Include("Document.InternalAccCompanyDocument.InternalDocumentTemplate").Include("Document.InternalNameUsageTypeDocument.InternalDocumentTemplate")
                        .Include("Document.InternalLedgerAccountDocument.InternalDocumentTemplate").FirstOrDefault(dpr => dpr.DocumentControlLogID == documentControlLogId);

                    // A missing log or a log without a document throws ArgumentException, which
                    // the outer catch records as an error entry for this id.
                    if (docControlLog == null)
                    {
                        _Logger.Error($"Invalid Document Control Log Id {documentControlLogId}");
                        throw new ArgumentException($"Invalid Document Control Log Id {documentControlLogId}");
                    }

                    if (docControlLog.Document != null)
                    {
                        document = docControlLog.Document;
                        metadataDocument = document.MetadataDocument;
                    }
                    else
                    {
                        _Logger.Error($"ProcessDocument() -> Document record not found for control log id {documentControlLogId}");
                        throw new ArgumentException($"Document record not found for control log id {documentControlLogId}");
                    }
                }
                #endregion

                var metaDocID = metadataDocument.MetadataDocumentID;
                // The numeric DocumentLevel decides in GetDocumentInfo which metadata table holds
                // the template, and its name is also passed to the uploader.
                var reportLevel = (StaticValues.DocumentLevel)metadataDocument.DocumentLevel;
                DocumentGenerationInfo documentInfo = GetDocumentInfo(metaDocID, reportLevel);

                // A configured condition handler can stop production: CanProcessDocument then
                // marks the log Ignored and this method returns without an error entry.
                if (!string.IsNullOrWhiteSpace(documentInfo.DocumentConditionProcessHandler))
                {
                    if (!CanProcessDocument(documentInfo, documentControlLogId))
                    {
                        return;
                    }
                }

                if (!string.IsNullOrEmpty(documentInfo.DataCollectionService))
                {
                    if (_Logger.IsDebugEnabled)
                        _Logger.Debug($"ProcessDocument() -> loading DataCollection for identifier {documentInfo.DataCollectionService}");
                   // The service is resolved by the identifier from the template's process handler
                   // and receives the control log id under DocumentControlLogIdArgument; the outer
                   // XML of the element it returns becomes the document data.
                   IDataCollection dataCollection = ObjectFactory.Resolve<IDataCollection>(documentInfo.DataCollectionService);
                    IDictionary<string, object> contextData = new Dictionary<string, object>
                    {
                        {DocumentControlLogIdArgument, documentControlLogId}
                    };
                    //get data from data collection handler
                    XmlElement dataElement = dataCollection.GetData(contextData);

                    if (dataElement != null)
                        xmlValue = dataElement.OuterXml;
                    else
                    {
                        // A null element is recorded as an error and ends processing before any
                        // generator runs.
                        var message = $"IDataCollection for Name :- {documentInfo.DataCollectionService} returned null dataElement";
                        _Logger.Error(message);
                        AddDocumentControlLogError(documentControlLogId, StaticValues.MessageLevel.Error, message, string.Empty);
                        return;
                    }
                }

                // Keys ignore case, so the entry added as externalTemplateName also matches
                // lower-case lookups. The same reference is stored under four keys and the control
                // log id under two.
                Dictionary<string, object> prodAddParameters = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
                prodAddParameters["documentcontrollogid"] = documentControlLogId;
                prodAddParameters["documentrequestid"] = documentControlLogId;
                prodAddParameters["userid"] = JalnetorIdentity.GetCurrentIdentity().Name;
                prodAddParameters["claimreference"] = reference;
                prodAddParameters["headerreference"] = reference;
                prodAddParameters["allocationgroupreference"] = reference;
                prodAddParameters["journalreference"] = reference;
                prodAddParameters["claimdetailreference"] = detailReference;
                prodAddParameters["externalTemplateName"] = documentInfo.ExternalTemplateName;

                // This is null when the production engine has no external engine info;
                // placeholders are then not replaced, and the generator receives null for this
                // argument.
                string xmlExtEngineAddInfo = GetXmlExternalEngineAdditionalInfo(documentInfo.ExternalEngineInfo, documentInfo.ExternalTemplateAdditionalInfo, documentInfo.EngineAdditionalInfo);

                if (xmlExtEngineAddInfo != null)
                {
                    xmlExtEngineAddInfo = OverrideParameters(xmlExtEngineAddInfo, xmlValue, prodAddParameters);
                }

                // The handler identifier is the first child text of a root HandlerName element in
                // the engine's generation info; an empty result, including from empty or
                // unparsable info, leads to the DOCUMENT_PRODUCTIONENGINE_NOT_SPECIFIED error
                // below.
                var documentGenHandlerIdentifier = GetXMLNodeValue(documentInfo.GenerationEngineInfo, "/HandlerName");

                if (!string.IsNullOrEmpty(documentGenHandlerIdentifier))
                {
                    if (_Logger.IsDebugEnabled)
                        _Logger.Debug($"ProcessDocument() -> loading DocumentGenrator for identifier {documentGenHandlerIdentifier}");

                    IDocumentGenerationHandler docGenerator = ObjectFactory.Resolve<IDocumentGenerationHandler>(documentGenHandlerIdentifier);
                    // Slashes of both kinds become underscores, e.g. CL/2\A becomes CL_2_A; this
                    // replaced value is also used for the DMS metadata and the viewer URL. A null
                    // reference throws here and is recorded by the outer catch.
                    reference = reference.Replace('/', '_');
                    reference = reference.Replace('\\', '_');
                    // The parameters XML is built by concatenation. The reference is escaped; the
                    // type code and template name must not contain markup characters, or the
                    // generator receives invalid XML.
                    var parameters = "<Parameters><DocumentControlLogID>" + documentControlLogId + "</DocumentControlLogID><HeaderReference>"
                                        + SecurityElement.Escape(reference) + "</HeaderReference><DocumentTypeCode>" + documentInfo.DocumentTypeCode
                                        + "</DocumentTypeCode><ExternalTemplateName>" + documentInfo.ExternalTemplateName + "</ExternalTemplateName></Parameters>";

                    if (_Logger.IsDebugEnabled)
                    {
                        _Logger.Debug($"ProcessDocument() -> ExternalTemplateName {documentInfo.ExternalTemplateName}");
                        _Logger.Debug($"ProcessDocument() -> parameters {parameters}");
                        _Logger.Debug($"ProcessDocument() -> xmlExtEngineAddInfo {xmlExtEngineAddInfo}");
                    }


                    string statusMessages = null;

                    UploadDocumentResult uploadResult = new UploadDocumentResult();
                    Stream report = null;
                    long? fileSize = null;

                    // ReadyToPrint is the default; a print restriction reported by the generator
                    // changes it to AwaitingPrintPermission.
                    var documentStatus = StaticValues.DocumentStatus.ReadyToPrint;

                    // The generator returns its status text and hands back the produced stream
                    // through report, which may be null. DocumentGenerationType must have a value;
                    // .Value throws otherwise and the outer catch records it.
                    statusMessages = docGenerator.GenerateDocument(documentInfo.ExternalTemplateName, xmlExtEngineAddInfo, xmlValue,
                                                                                  parameters, (StaticValues.DocumentGenerationType)documentInfo.DocumentGenerationType.Value, out report, out bool hasPrintRestriction);

                    if (hasPrintRestriction)
                        documentStatus = StaticValues.DocumentStatus.AwaitingPrintPermission;

                    if (report != null)
                    {
                        // FileType 2 turns the generated output into an email message built with
                        // the document's recipients and attachments, and EmailFormatType must then
                        // have a value. The using block disposes the generator's stream once the
                        // email stream has replaced it.
                        if (documentInfo.FileType == 2)
                        {
                            using (Stream reportStream = report)
                                report = GenerateEmail(document, reportStream, documentInfo.EmailFormatType.Value);
                        }
                        else
                            report.Position = 0;

                        // The stream is positioned at 0 above because CopyTo reads from the
                        // current position. The finally closes the report even if resolving the
                        // handler or uploading throws, and that exception then reaches the outer
                        // catch. fileSize is the byte length of the stream that is uploaded, so
                        // for emails it is the email's size.
                        try
                        {
                            fileSize = report.Length;
                            var uploader = ObjectFactory.Resolve<IDocumentManagementHandler>();
                            var reportBytes = new MemoryStream();
                            report.CopyTo(reportBytes);
                            var metadata = ObjectFactory.Resolve<IDMSMetadataService>().GetMetadata(docControlLog.Document, docControlLog, metadataDocument, reference, detailReference);
                            // The uploader gets the raw bytes, the generator's FilePath, the
                            // document level name and the DMS metadata; its folder and external
                            // reference are stored below for non-interactive output.
                            uploadResult = uploader.UploadDocument(reportBytes.ToArray(), docGenerator.FilePath, reportLevel.ToString(), metadata);
                            reportBytes.Close();
                        }
                        finally
                        {
                            report.Close();
                        }
                    }

                    if (_Logger.IsDebugEnabled)
                        _Logger.Debug($"ProcessDocument() -> statusMessages from DocumentGenrator {statusMessages}");

                    // This stays empty unless an interactive response carries a URLToDocument
                    // node.
                    string outputUrl = string.Empty;

                    // The control log receives results only when the status text contains
                    // XMLResponse; that text must then be well-formed XML, or LoadXml throws into
                    // the outer catch. Interactive runs clear the status text and take the first
                    // URLToDocument node anywhere in the response as the reply address.
                    if (statusMessages.Contains("XMLResponse"))
                    {
                        XmlDocument xmlResponse = new XmlDocument();
                        xmlResponse.LoadXml(statusMessages);

                        if (xmlResponse.ChildNodes.Count > 0)
                        {
                            if (documentInfo.DocumentGenerationType == (int)StaticValues.DocumentGenerationType.Interactive)
                            {

                                statusMessages = string.Empty;
                                XmlNode urlToDocumentNode = xmlResponse.SelectSingleNode("//URLToDocument");
                                if (urlToDocumentNode != null)
                                {
                                    outputUrl = urlToDocumentNode.InnerXml;
                                }
                            }

                        }

                        DocumentControlLogData documentControlLogData = new DocumentControlLogData();
                        documentControlLogData.DocumentControlLogID = documentControlLogId;
                        documentControlLogData.UrlReplyAddress = outputUrl;
                        documentControlLogData.FileSize = fileSize;

                        // Only the part after the last forward slash is kept as the document name,
                        // e.g. out/docs/letter.pdf becomes letter.pdf; backslashes are not split.
                        string fileName = docGenerator.Filename;
                        int index = fileName.LastIndexOf("/");
                        if (index != -1)
                        {
                            fileName = fileName.Substring(index + 1);
                        }
                        documentControlLogData.DocumentName = fileName;

                        // Non-interactive runs point the log's folder either at the viewer page,
                        // when no stream was produced, or at the uploaded location. They also
                        // stamp the end time and keep the data XML and the parameters XML.
                        if (documentInfo.DocumentGenerationType == (int)StaticValues.DocumentGenerationType.NonInteractive)
                        {
                            if (report == null)
                            {
                                // Example: with a ViewDocumentURI of V, id 42, type code LTR,
                                // reference CL_1 and template T, this gives
                                // V?DocumentControlLogID=42&DocumentTypeCode=LTR&Reference=CL_1&ExternalTemplateName=T,
                                // with the values inserted as they are.
                                string dpViewer = "{0}?DocumentControlLogID={1}&DocumentTypeCode={2}&Reference={3}&ExternalTemplateName={4}";
                                var viewDocUri = GetDPViewerURL();
                                dpViewer = string.Format(dpViewer, viewDocUri, documentControlLogId, documentInfo.DocumentTypeCode, reference, documentInfo.ExternalTemplateName);
                                documentControlLogData.Folder = dpViewer;

                            }
                            else if (uploadResult != null)
                            {
                                documentControlLogData.Folder = uploadResult.Folder;
                                documentControlLogData.ExternalReference = uploadResult.ExternalDocumentReference;
                            }

                            documentControlLogData.DocumentControlLogID = documentControlLogId;
                            documentControlLogData.EndTime = DateTimeUtils.GetDateTimeNow();
                            if (!string.IsNullOrEmpty(xmlValue))
                                documentControlLogData.XmlData = xmlValue;
                            documentControlLogData.XmlParameters = parameters;

                            if (_Logger.IsDebugEnabled)
                                _Logger.Debug($"ProcessDocument() -> Document Genrated with Name {documentControlLogData.DocumentName} and URL {documentControlLogData.Folder}");
                        }
                        else
                        {
                            // Interactive sessions become InProgress unless a print restriction
                            // has left the status at AwaitingPrintPermission.
                            if (!hasPrintRestriction)
                                documentStatus = StaticValues.DocumentStatus.InProgress;

                            if (_Logger.IsDebugEnabled)
                                _Logger.Debug($"ProcessDocument() -> Interactive session prepared with URL {documentControlLogData.UrlReplyAddress}");
                        }

                        documentControlLogData.DocumentStatus = (short)documentStatus;
                        // A manual print action overrides whichever status was chosen above with
                        // PrintProcessStarted.
                        if (docControlLog.DocumentPrintAction == (short)StaticValues.DocumentPrintAction.ManualPrint)
                        {
                            documentControlLogData.DocumentStatus = (short)StaticValues.DocumentStatus.PrintProcessStarted;
                        }

                        // Finalize changes only a document still in a draft state to FinalVersion,
                        // leaving a NotDraft document unchanged. A NotDraft action marks the
                        // document NotDraft whatever its current state.
                        if (docControlLog.DocumentFinalizationAction == (int)StaticValues.DocumentFinalizationAction.Finalize)
                        {
                            if (document.DocumentDraftStatus != (short)StaticValues.DocumentDraftStatus.NotDraft)
                            {
                                UpdateDocumentDraftStatus(document.DocumentID, StaticValues.DocumentDraftStatus.FinalVersion);
                            }
                        }


                        if (docControlLog.DocumentFinalizationAction == (int)StaticValues.DocumentFinalizationAction.NotDraft)
                        {
                            UpdateDocumentDraftStatus(document.DocumentID, StaticValues.DocumentDraftStatus.NotDraft);
                        }

                        // Writes the status, end time, name, folder, data and file size in one
                        // update; UpdateDocumentControlLogData first converts the byte size to
                        // kilobytes.
                        UpdateDocumentControlLogData(documentControlLogData);


                    }
                    else if (!string.IsNullOrEmpty(statusMessages))
                    {
                        // The last character of the trimmed message is dropped before storing,
                        // e.g. "Template missing;" is stored as "Template missing". An empty
                        // message records nothing, so the log keeps the Sent status.
                        statusMessages = statusMessages.Substring(0, statusMessages.Trim().Length - 1);
                        AddDocumentControlLogError(documentControlLogId, StaticValues.MessageLevel.Error, statusMessages, string.Empty);
                    }
                }
                else
                {
                    // Reached when no handler identifier could be read from the engine's
                    // generation info.
                    _Logger.Error("ProcessDocument() -> DOCUMENT_PRODUCTIONENGINE_NOT_SPECIFIED");
                    AddDocumentControlLogError(documentControlLogId, StaticValues.MessageLevel.Error,
                                               "DOCUMENT_PRODUCTIONENGINE_NOT_SPECIFIED", string.Empty);
                }
            }
            catch (Exception ex)
            {
                // Any failure in the steps above is logged and stored as an error entry, which
                // also sets CompletedWithErrors; if recording itself fails,
                // AddDocumentControlLogError throws a FaultException out of this method.
                _Logger.Error(ex);
                AddDocumentControlLogError(documentControlLogId, StaticValues.MessageLevel.Error, ex.Message, string.Empty);
            }

        }

        /// <summary>
        /// Resolves the conditioning handler from the document's condition process handler
        /// identifier. When the handler refuses, the log is updated to Ignored with no other data,
        /// and false tells ProcessDocument to stop; true lets production continue.
        /// </summary>
        private static bool CanProcessDocument(DocumentGenerationInfo documentInfo, long documentControlLogId)
        {
            if (_Logger.IsDebugEnabled)
                _Logger.Debug($"ProcessDocument() -> loading DocumentConditionProcessHandler for identifier {documentInfo.DocumentConditionProcessHandler}");

            var docCondition = ObjectFactory.Resolve<IDocumentConditioning>(documentInfo.DocumentConditionProcessHandler);

            if (!docCondition.CanProcess(documentControlLogId))
            {
                UpdateDocumentControlLogData(new DocumentControlLogData()
                {
                    DocumentControlLogID = documentControlLogId,
                    DocumentStatus = (short)StaticValues.DocumentStatus.Ignored
                });
                return false;
            }

            return true;
        }

        /// <summary>
        /// Mails a document already produced for this control log and records the result. The
        /// document is fetched from the log's Folder, or from its UrlReplyAddress when Folder is
        /// empty, and is passed to MailSender as a stream. True sets the status Emailed with the
        /// send time and the user id looked up from userIdentity; false leaves the log unchanged.
        /// </summary>
        public static bool SendEmail(long documentControlLogId, string userIdentity)
        {
            try
            {
                using (MetadataEntities metadata = MetadataEntitiesFactory.GetMetadataEntities())
                {
                    DocumentControlLog docControlLog = metadata.DocumentControlLog.Include("Document.ProductDocument")
                        .FirstOrDefault(dpr => dpr.DocumentControlLogID == documentControlLogId);

                    if (docControlLog == null)
                    {
                        _Logger.Error($"Invalid Document Control Log Id {documentControlLogId}");
                        throw new ArgumentException($"Invalid Document Control Log Id {documentControlLogId}");
                    }

                    var path = docControlLog.Folder;

                    if (string.IsNullOrEmpty(path))
                        path = docControlLog.UrlReplyAddress;
                    if (_Logger.IsDebugEnabled)
                        _Logger.Debug(path);

                    var fileProcessor = ObjectFactory.Resolve<IDocumentManagementHandler>();

                    bool mailSent;
                    // The stream is disposed as soon as the mail has been sent, before the status
                    // update.
                    using (Stream report = fileProcessor.GetDocument(path))
                        mailSent = new MailSender().SendEmail(report);

                    if (mailSent)
                    {
                        //update the column DateEmailSent
                        var userId = metadata.GetUserIdByUserIdentity(userIdentity);
                        ObjectFactory.Resolve<IDocumentControlLogSqls>()
                            .UpdateControlLogForEmail(documentControlLogId, StaticValues.DocumentStatus.Emailed, DateTimeUtils.GetDateTimeNow(), userId);
                    }
                    return mailSent;
                }
            }

            catch (Exception ex)
            {
                // An error entry is written first, which sets CompletedWithErrors, and EmailFailed
                // then overwrites that status, so EmailFailed is the final status. The exception
                // is rethrown to the caller.
                _Logger.Error(ex.Message);
                AddDocumentControlLogError(documentControlLogId, StaticValues.MessageLevel.Error, ex.Message, string.Empty);
                UpdateDocumentControlLog(documentControlLogId, StaticValues.DocumentStatus.EmailFailed);
                throw ex;
            }
        }
        /// <summary>
        /// Gets the next document from the batch
        /// </summary>
        /// <param name="batchControlLogId">The batch control log id.</param>
        /// <returns>Next Document Control Log Id</returns>
        public static long GetNextDocumentControlLogIDFromBatch(long batchControlLogId)
        {
            // Delegates the lookup to the IDocumentControlLogSqls implementation.
            return ObjectFactory.Resolve<IDocumentControlLogSqls>().GetNextDocumentControlLogIDFromBatch(batchControlLogId);
        }

        /// <summary>
        /// Adds an Error Entry 
        /// </summary>
        /// <param name="documentControlLogID"></param>
        /// <param name="messageLevel"></param>
        /// <param name="errorMessage"></param>
        /// <param name="messageAlias"></param>
        public static void AddDocumentControlLogError(long documentControlLogID, StaticValues.MessageLevel messageLevel, string errorMessage, string messageAlias)
        {
            if (_Logger.IsErrorEnabled)
                _Logger.Error(string.Format("AddDocumentControlLogError() -> for documentControlLogID {0} error {1}", documentControlLogID, errorMessage));

            try
            {
                // Messages are cut to 255 characters before storage, e.g. a 300-character
                // exception text keeps its first 255.
                if (!string.IsNullOrEmpty(errorMessage) && errorMessage.Length > 255)
                    errorMessage = errorMessage.Substring(0, 255);

                // An empty alias falls back to a generic one.
                if (string.IsNullOrEmpty(messageAlias)) messageAlias = "Document Processing Error";

                // Each call creates a new error log header under the document's batch, adds one
                // detail line to it, and links the header to the control log while setting
                // CompletedWithErrors. A document without a batch makes GetBatchControlIdFromDocId
                // throw.
                long errLogHeaderId = BatchControl.AddErrorLogHeader(GetBatchControlIdFromDocId(documentControlLogID));
                BatchControl.AddErrorLogDetail(errLogHeaderId, messageLevel, errorMessage,
                                                 messageAlias);

                ObjectFactory.Resolve<IDocumentControlLogSqls>().UpdateControlLogStatus(documentControlLogID,
                                               StaticValues.DocumentStatus.CompletedWithErrors, errLogHeaderId);

            }
            catch (Exception ex)
            {
                // Any failure while recording is logged and rethrown as a FaultException that
                // carries only the message.
                _Logger.Error(ex);
                throw new FaultException(ex.Message);
            }

        }

        /// <summary>
        /// Gets the batch control log id of a document control log.
        /// </summary>
        /// <param name="documentControlLogID"></param>
        /// <returns></returns>
        private static long GetBatchControlIdFromDocId(long documentControlLogID)
        {
            if (_Logger.IsDebugEnabled)
                _Logger.Debug($"Getting Next Document from Batch {documentControlLogID}");

            using (var metaEntities = MetadataEntitiesFactory.GetMetadataEntities())
            {
                // Selects the related batch log through the navigation property; a missing control
                // log, or one without a batch, yields null and therefore id 0.
                var batchControlLog =
                    metaEntities.DocumentControlLog.Include("BatchControlLog").Where(
                        controlLog => controlLog.DocumentControlLogID == documentControlLogID).Select(
                            controlLog => controlLog.BatchControlLog).FirstOrDefault();

                var batchControlLogId = (batchControlLog == null) ? 0 : batchControlLog.BatchControlLogID;

                if (_Logger.IsDebugEnabled)
                    _Logger.Debug($"BatchLog Id returned for Document Log Id is ({batchControlLogId}) => {documentControlLogID}");

                // Id 0 counts as no batch and raises InvalidOperationException with a text from
                // the message service.
                if (batchControlLogId == 0)
                    throw new InvalidOperationException(MessageServiceFactory.GetMessageBody("GetBatchControlIdFromDocId", documentControlLogID));

                return batchControlLogId;
            }
        }

        /// <summary>
        /// Builds an email from the generated document into a new memory stream, with attachments
        /// in ascending DocumentAttachmentID order plus the document's recipients. emailFormatType
        /// 1 sets sendAsHTML, and any other value clears it. The stream is positioned at 0 so the
        /// caller, who owns it, reads from the start.
        /// </summary>
        private static MemoryStream GenerateEmail(Document document, Stream documentStream, short emailFormatType)
        {
            if (_Logger.IsDebugEnabled)
                _Logger.Debug("GenerateEmail()");

            var sendAsHTML = emailFormatType == 1;

            MemoryStream emailDocumentStream = new MemoryStream();
            EmailDocumentHelper.GenerateEmail(documentStream, document.DocumentAttachment.OrderBy(c => c.DocumentAttachmentID), document.DocumentRecipient, sendAsHTML, emailDocumentStream);
            emailDocumentStream.Position = 0;
            return emailDocumentStream;
        }

        public static void UpdateDocumentControlLog(long controlLogId, StaticValues.DocumentStatus documentStatus)
        {
            // Sets only the status and passes null for the error log header.
            ObjectFactory.Resolve<IDocumentControlLogSqls>().UpdateControlLogStatus(controlLogId, documentStatus, null);
        }

        public static void UpdateDocumentControlLogData(DocumentControlLogData data)
        {
            // FileSize on the passed object is overwritten with kilobytes rounded up, e.g. 1500
            // bytes gives 1.46 and is stored as 2; a null size stays null.
            IDocumentControlLogSqls sqlhelper = ObjectFactory.Resolve<IDocumentControlLogSqls>();

            // convert size in bytes to kb
            if (data.FileSize != null)
                data.FileSize = (long)Math.Ceiling((data.FileSize / 1024f).Value);

            sqlhelper.UpdateControlLog(data.DocumentControlLogID, (StaticValues.DocumentStatus)data.DocumentStatus, data.EndTime,
                data.UrlReplyAddress, data.DocumentName, data.Folder, data.XmlData, data.XmlParameters, data.FileSize);
        }

        /// <summary>
        /// Updates DraftStatus by DocumentId
        /// </summary>
        /// <param name="documentId"></param>
        /// <param name="draftStatus"></param>
        private static void UpdateDocumentDraftStatus(long documentId, StaticValues.DocumentDraftStatus draftStatus)
        {
            // Delegates to the SQL helper; ProcessDocument decides when a change is due.
            ObjectFactory.Resolve<IDocumentControlLogSqls>().UpdateDocumentDraftStatus(documentId, draftStatus);
        }

        /// <summary>
        /// Gets the Document Generation Information For Document levels
        /// </summary>
        /// <param name="metadataDocumentID">Metadata Document ID</param>
        /// <param name="documentLevel">DocumentLevel</param>
        /// <returns>Document Generation Information</returns>
        private static DocumentGenerationInfo GetDocumentInfo(long metadataDocumentID, StaticValues.DocumentLevel documentLevel)
        {
            // The document level picks the metadata table whose row matches the id, and which
            // process handler of that row becomes the condition handler: the internal condition
            // handler for product and accounting company levels, the row's ProcessHandler for name
            // usage types, and its InternalProcessHandler for ledger accounts. Single throws
            // unless exactly one row matches, and any other level returns null.
            DocumentGenerationInfo documentInfo = null;
            // A zero id is rejected before any query.
            ArgumentCheck.ArgumentZeroCheck(metadataDocumentID, "metadataDocumentID");

            if (_Logger.IsDebugEnabled)
                _Logger.Debug($"GetDocumentInfo() -> Getting info for metadataDocumentId: {metadataDocumentID}");

            using (var metadata = MetadataEntitiesFactory.GetMetadataEntities())
            {
                if (documentLevel == StaticValues.DocumentLevel.ProductLineOfBusiness || documentLevel == StaticValues.DocumentLevel.ProductClaimType || documentLevel == StaticValues.DocumentLevel.ProductPolicy)
                {
                    // The includes load the engine and process handlers so that
                    // DocumentGenerationInfo can read them after the context is disposed.
                    var documentType = metadata.ProductDocument.Include("DocumentTemplate.DocumentProductionEngine")
                        .Include("DocumentTemplate.ProcessHandler")
                        .Include("InternalDocumentConditionProcessHandler").Single(pd => pd.ProductDocumentID == metadataDocumentID);

                    documentInfo = new DocumentGenerationInfo(documentType.DocumentTemplate, documentType.InternalDocumentConditionProcessHandler);
                }
                else if (documentLevel == StaticValues.DocumentLevel.AccountingCompany || documentLevel == StaticValues.DocumentLevel.AccountingCompanyOperation)
                {
                    var documentType = metadata.AccCompanyDocument.Include("InternalDocumentTemplate.DocumentProductionEngine")
                        .Include("InternalDocumentTemplate.ProcessHandler")
                        .Include("InternalDocumentConditionProcessHandler").Single(accComDoc => accComDoc.AccCompanyDocumentID == metadataDocumentID);

                    documentInfo = new DocumentGenerationInfo(documentType.InternalDocumentTemplate, documentType.InternalDocumentConditionProcessHandler);
                }
                else if (documentLevel == StaticValues.DocumentLevel.NameUsageType)
                {
                    var documentType = metadata.NameUsageTypeDocument.Include("InternalDocumentTemplate.DocumentProductionEngine")
                        .Include("InternalDocumentTemplate.ProcessHandler")
                        .Include("ProcessHandler").Single(nameUsageDoc => nameUsageDoc.NameUsageTypeDocumentID == metadataDocumentID);

                    documentInfo = new DocumentGenerationInfo(documentType.InternalDocumentTemplate, documentType.ProcessHandler);
                }
                else if (documentLevel == StaticValues.DocumentLevel.LedgerAccount || documentLevel == StaticValues.DocumentLevel.LedgerAccountBucket)
                {
                    var documentType = metadata.LedgerAccountDocument.Include("InternalDocumentTemplate.DocumentProductionEngine")
                        .Include("InternalDocumentTemplate.ProcessHandler")
                        .Include("InternalProcessHandler").Single(ledgerAccDoc => ledgerAccDoc.LedgerAccountDocumentID == metadataDocumentID);

                    documentInfo = new DocumentGenerationInfo(documentType.InternalDocumentTemplate, documentType.InternalProcessHandler);
                }
                if (_Logger.IsDebugEnabled)
                    _Logger.Debug($"GetDocumentInfo() -> Document Info {documentInfo}");
                return documentInfo;
            }
        }

        /// <summary>
        /// Overrides the parameters in external engine additional info with document controllogid data element
        /// </summary>
        /// <param name="Xml">External Engine AdditionalInfo</param>
        /// <param name="xmlData">XML Data</param>
        /// <param name="contextData">Context Data</param>
        /// <returns></returns>
        private static string OverrideParameters(string Xml, string xmlData, Dictionary<string, object> contextData)
        {
            // Fills bracketed placeholders in the merged engine XML. Each child of the first
            // OverrideParameters element names a placeholder, e.g. a child ClaimRef replaces every
            // [ClaimRef] in the text with a value from PopulateParameterValues, which gets the
            // context parameters, the data document and its namespace manager. Children whose
            // placeholder is absent are skipped, and because the nodes come from the XML as first
            // parsed, replaced values cannot add new parameters.
            XmlDocument extAdditionalInfoDoc = new XmlDocument();
            extAdditionalInfoDoc.LoadXml(Xml);


            XmlDocument docLogXmlDoc = null;
            XmlNamespaceManager nsmgr = null;

            // Without data XML, the data document and the namespace manager stay null and are
            // passed on as null.
            if (!string.IsNullOrEmpty(xmlData))
            {
                docLogXmlDoc = new XmlDocument();
                docLogXmlDoc.LoadXml(xmlData);
                nsmgr = DocumentProductionHelper.CreateNamespaceManager(docLogXmlDoc);
            }

            XmlNode overrideParameters = extAdditionalInfoDoc.SelectSingleNode("//OverrideParameters");

            if (overrideParameters != null)
            {
                foreach (XmlNode node in overrideParameters.ChildNodes)
                {
                    if (!Xml.Contains("[" + node.Name + "]"))
                        continue;

                    if (node.Name == "EngineAdditionalInfo") // This needs to be handled in merging method, since we need to take node values also.
                        continue;

                    // Only OutputPathAndFileName, compared in any letter case, is asked to drop
                    // null parameters.
                    var removeNullParameters = node.Name.ToLower() == "outputpathandfilename";

                    var value = DocumentProductionHelper.PopulateParameterValues(contextData, docLogXmlDoc, nsmgr, node, removeNullParameters);

                    Xml = Xml.Replace("[" + node.Name + "]", value);
                }
            }
            return Xml;
        }

        /// <summary>
        /// Gets XML External Engine AdditionalInfo - Initally before process it will be merged with production info and will be returned
        /// </summary>
        /// <param name="xmlExtEngineInfo">XML External Engine Info</param>
        /// <param name="xmlExtEngineAdditionalInfo">XML External Engine Additional Info</param>
        /// <param name="engineAdditionalInfo">Engine Additional Info</param>
        /// <returns></returns>
        private static string GetXmlExternalEngineAdditionalInfo(string xmlExtEngineInfo, string xmlExtEngineAdditionalInfo, string engineAdditionalInfo)
        {
            // Combines the engine's XML info with the template's additional info. No engine info
            // gives null, and engine info alone is returned as the outer XML of its root element.
            // With both, MergeXml copies missing engine elements into the template's document and
            // returns that. Malformed XML throws after being logged at debug level.
            string xmlExtEngineAddInfo = null;

            try
            {
                XmlDocument xmlExtEngineInfoDoc = null;
                if (!string.IsNullOrEmpty(xmlExtEngineInfo))
                {
                    xmlExtEngineInfoDoc = new XmlDocument();
                    xmlExtEngineInfoDoc.LoadXml(xmlExtEngineInfo);
                }

                XmlDocument xmlExtEngineAdditionalInfoDoc = null;

                if (!string.IsNullOrEmpty(xmlExtEngineAdditionalInfo))
                {
                    xmlExtEngineAdditionalInfoDoc = new XmlDocument();
                    xmlExtEngineAdditionalInfoDoc.LoadXml(xmlExtEngineAdditionalInfo);
                }


                if (xmlExtEngineInfoDoc != null)
                {
                    // A template without additional info takes the engine info as it is.
                    xmlExtEngineAddInfo = xmlExtEngineAdditionalInfoDoc == null ? xmlExtEngineInfoDoc.DocumentElement.OuterXml
                        : MergeXml(xmlExtEngineAdditionalInfoDoc, xmlExtEngineInfoDoc.DocumentElement, engineAdditionalInfo);
                }

            }
            catch (XmlException xe)
            {
                _Logger.Debug(xe.Message);
                throw;
            }
            catch (Exception e)
            {
                _Logger.Debug(e.Message);
                throw;
            }
            return xmlExtEngineAddInfo;
        }

        /// <summary>
        /// Loads xmlParameters and returns the text of the first child of the node at targetNode.
        /// An absent node gives an empty string; any exception, such as from empty or malformed XML
        /// or a node with no children, is logged at debug level and also gives an empty string.
        /// </summary>
        private static string GetXMLNodeValue(string xmlParameters, string targetNode)
        {
            string nodeValue = string.Empty;
            XmlDocument xmlDoc = new XmlDocument();

            try
            {
                xmlDoc.LoadXml(xmlParameters);
                XmlNode node = xmlDoc.SelectSingleNode(targetNode);

                if (node != null)
                {
                    nodeValue = node.FirstChild.InnerText;
                }
            }
            catch (Exception e)
            {
                _Logger.Debug(e.Message);
            }
            return nodeValue;
        }

        /// <summary>
        /// Recursively copies into xmlEngineinfoDoc the elements under root that it lacks. An
        /// element without attributes counts as present when any element of that name exists
        /// anywhere in the target. Missing elements are deep-copied under the first target element
        /// named like their parent, and text nodes are skipped because they have no attributes.
        /// Each level returns the whole target document's outer XML, and only the top call's result
        /// is used.
        /// </summary>
        private static string MergeXml(XmlDocument xmlEngineinfoDoc, XmlNode root, string engineAdditionalInfo)
        {
            try
            {
                foreach (XmlNode node in root.ChildNodes)
                {
                    // For child nodes with attributes, if the node doesn't exist - It will be added.
                    if (node.Attributes != null)
                    {
                        if (node.Attributes.Count > 0)
                        {
                            // The XPath matches only on the node's first attribute, with the value
                            // quoted as text. So an element counts as present when any descendant
                            // of the same name carries that first attribute with that value. Other
                            // attributes are ignored in the match.
                            var nodes = xmlEngineinfoDoc.SelectNodes(".//" + node.Name + "[@" + node.Attributes[0].Name + "='" + node.Attributes[0].Value + "']");

                            if (nodes.Count == 0)
                            {
                                // ImportNode with deep set to true brings the whole subtree into
                                // the target document; if no element is named like the parent,
                                // AppendChild on null throws, and the catch rethrows.
                                var newNode = xmlEngineinfoDoc.ImportNode(node, true);
                                XmlNode parentNode = xmlEngineinfoDoc.SelectSingleNode(".//" + root.Name);
                                parentNode.AppendChild(newNode);
                            }
                            else if (node.InnerText == "[EngineAdditionalInfo]")
                            {
                                // An existing element whose text is exactly [EngineAdditionalInfo]
                                // adds a new EngineAdditionalInfo element, holding
                                // engineAdditionalInfo, under the first OverrideParameters
                                // element; OverrideParameters skips this name, so the value
                                // travels as node content.
                                var newElem = xmlEngineinfoDoc.CreateNode(XmlNodeType.Element, "EngineAdditionalInfo", string.Empty);
                                newElem.InnerText = engineAdditionalInfo;

                                XmlNode parentNode = xmlEngineinfoDoc.SelectSingleNode(".//OverrideParameters");
                                parentNode.AppendChild(newElem);
                            }

                        }
                        else
                        {
                            if (node.Name != "#text" && xmlEngineinfoDoc.SelectNodes(".//" + node.Name).Count == 0)
                            {
                                var newNode = xmlEngineinfoDoc.ImportNode(node, true);
                                XmlNode parentNode = xmlEngineinfoDoc.SelectSingleNode(".//" + root.Name);
                                parentNode.AppendChild(newNode);
                            }
                        }
                    }

                    // Recursion also visits the children of nodes just imported; since copies of
                    // them now exist in the target, they are not added twice.
                    if (node.HasChildNodes)
                    {
                        MergeXml(xmlEngineinfoDoc, node, engineAdditionalInfo);
                    }
                }

                return xmlEngineinfoDoc.DocumentElement.OuterXml;
            }
            catch (Exception e)
            {
                // Errors are logged at debug level and rethrown to
                // GetXmlExternalEngineAdditionalInfo.
                _Logger.Debug(e.Message);
                throw e;
            }
        }

        private static string GetDPViewerURL()
        {
            // Base address of the document viewer, used for non-interactive output that produced
            // no stream.
            return ConfigurationFactory.ConfigurationManager.AppSettings.Get("ViewDocumentURI");
        }

        /// <summary>
        /// Encodes a file name by replacing all invalid characters as per windows naming convention.
        /// </summary>
        /// <param name="name">File name to encode.</param>
        /// <returns></returns>
        public static string EncodeForFileName(string name)
        {
            // Each listed character becomes its decimal code between percent signs, e.g. "a/b"
            // becomes "a%47%b" and "50%" becomes "50%37%". The percent sign is handled first, so
            // the percent signs added for later characters are not encoded again.
            char[] invalidChars = "%\\/:*?<>|".ToCharArray();

            foreach (char c in invalidChars)
            {
                var code = string.Format("%{0}%", (int)c);
                name = name.Replace(c.ToString(), code);
            }
            return name;
        }

        /// <summary>
        /// Builds a document name which is different from the actual file name.
        /// </summary>
        /// <param name="reference"></param>
        /// <param name="externalTemplateName"></param>
        /// <param name="documentTypeCode"></param>
        /// <returns></returns>
        public static string BuildDocumentName(string reference, string externalTemplateName, string documentTypeCode, string documentControllogID)
        {
            // Null checks run before any use. Slashes in the reference become underscores as in
            // ProcessDocument, e.g. reference CL/1, template T, type LTR and id 42 give
            // T.CL_1.LTR.42.
            ArgumentCheck.ArgumentNullCheck(reference, "reference");
            ArgumentCheck.ArgumentNullCheck(externalTemplateName, "externalTemplateName");
            ArgumentCheck.ArgumentNullCheck(documentTypeCode, "documentTypeCode");
            ArgumentCheck.ArgumentNullCheck(documentControllogID, "documentControllogID");

            reference = reference.Replace('/', '_');
            reference = reference.Replace('\\', '_');

            return $"{externalTemplateName}.{reference}.{documentTypeCode}.{documentControllogID}";
        }

        /// <summary>
        /// Internal class to represent the Document Generation related information
        /// for a XMLDHandler to be used.
        /// </summary>
        private class DocumentGenerationInfo
        {
            /// <summary>
            /// Reads what production needs from an eagerly loaded template and the chosen condition
            /// process handler. DataCollectionService stays null without a template process
            /// handler, and the engine strings are empty without an engine.
            /// DocumentConditionProcessHandler is empty without a handler, which ProcessDocument
            /// treats as no condition.
            /// </summary>
            public DocumentGenerationInfo(DocumentTemplate documentTemplate, ProcessHandler processHandler)
            {
                if (documentTemplate.ProcessHandler != null)
                    DataCollectionService = documentTemplate.ProcessHandler.ExternalReference;

                DocumentGenerationType = documentTemplate.DocumentGenerationType;
                ExternalTemplateName = documentTemplate.ExternalTemplateName;
                ExternalTemplateAdditionalInfo = documentTemplate.XmlExternalEngineAdditionalInfo;

                GenerationEngineInfo = documentTemplate.DocumentProductionEngine != null ? documentTemplate.DocumentProductionEngine.GenerationEngineInfo : string.Empty;
                ExternalEngineInfo = documentTemplate.DocumentProductionEngine != null ? documentTemplate.DocumentProductionEngine.XmlExternalEngineInfo : string.Empty;

                // Only the template version flagged as latest supplies DocumentTypeCode, taken
                // from the default value of its single field with configurable field ID 6111, and
                // a blank value becomes empty. Single throws if that version has no such field or
                // more than one; with no latest version, DocumentTypeCode stays null.
                var templateVersion = (from dtv in documentTemplate.DocumentTemplateVersions
                                       where dtv.IsLatestVersion == true
                                       select dtv).FirstOrDefault();

                if (templateVersion != null)
                {
                    var defaultField = templateVersion.DocumentTemplateFields.Where(x => x.ConfigurableFieldID == 6111).Single();

                    DocumentTypeCode = (string.IsNullOrWhiteSpace(defaultField.DefaultValue)) ? string.Empty : defaultField.DefaultValue; // Hard coded DocumentTypeCode configurablefieldid
                }

                EmailFormatType = documentTemplate.EmailFormatType;
                EngineAdditionalInfo = documentTemplate.EngineAdditionalInfo;
                // FileType is read as a short; ProcessDocument treats 2 as email output.
                FileType = (short)documentTemplate.FileType;
                DocumentConditionProcessHandler = processHandler != null ? processHandler.ExternalReference : string.Empty;
            }

            /// <summary>
            /// Identifier of the data collection service; null or empty means the document has no
            /// XML data.
            /// </summary>
            public string DataCollectionService { get; set; }


            /// <summary>
            /// Compared with the Interactive and NonInteractive values in ProcessDocument, which
            /// also requires it to have a value.
            /// </summary>
            public short? DocumentGenerationType { get; set; }

            public string ExternalTemplateName { get; set; }

            public string ExternalTemplateAdditionalInfo { get; set; }

            /// <summary>
            /// Engine XML whose root HandlerName element names the generation handler.
            /// </summary>
            public string GenerationEngineInfo { get; set; }

            public string ExternalEngineInfo { get; set; }

            public string EngineAdditionalInfo { get; set; }

            /// <summary>
            /// A value of 1 makes GenerateEmail send HTML; it is required when FileType is 2.
            /// </summary>
            public short? EmailFormatType { get; set; }

            public short FileType { get; set; }

            public string DocumentTypeCode { get; set; }

            public string DocumentConditionProcessHandler { get; set; }

            /// <summary>
            /// Used by the debug log in GetDocumentInfo; the email format, file type, engine
            /// additional info and condition handler fields are not included.
            /// </summary>
            public override string ToString()
            {
                return $"DataCollectionService: {DataCollectionService}, DocumentGenerationType : {DocumentGenerationType}, ExternalTemplateName: {ExternalTemplateName}, ExternalTemplateAdditionalInfo: {ExternalTemplateAdditionalInfo}, GenerationEngineInfo: {GenerationEngineInfo}, ExternalEngineInfo: {ExternalEngineInfo}, DocumentTypeCode: {DocumentTypeCode}";
            }
        }
    }
}
