/*
 * Connects a document-management interface to SharePoint through the client object model, using
 * settings read once when the handler is constructed. Uploads send bytes to a URL, creating any
 * missing folders, then apply the configured content type and matching metadata, set author and
 * editor, and return the item's _dlc_DocId. Documents can also be streamed back, moved, renamed or
 * have their metadata updated. Each operation splits its URL into a scheme-plus-host site and a
 * server-relative path, and opens a ClientContext there, adding a NetworkCredential from the
 * SharepointCredentials section when the static credentials flag is set. GetSite walks sub-webs
 * one path segment at a time, and CreateRequiredFolder finds or creates folders the same way.
 * Metadata, rename and check calls first resolve DocIdRedir.aspx redirects through HEAD requests,
 * then load the list item.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using Jalnetor.Framework.Common;
using Jalnetor.Framework.Common.DocumentProduction;
using Jalnetor.Framework.Configuration;
using Jalnetor.Framework.DPService;
using Jalnetor.Framework.Entity;
using Jalnetor.Framework.Logging;
using Jalnetor.Framework.Validation;
using Jalnetor.Metadata.BusinessComponent;
using Jalnetor.Metadata.Data;
using Microsoft.SharePoint.Client.Search;
using Microsoft.SharePoint.Client.Search.Query;
using System.Runtime.CompilerServices;
using FileCreationInformation = Microsoft.SharePoint.Client.FileCreationInformation;
using Field = Microsoft.SharePoint.Client.Field;
using ListItem = Microsoft.SharePoint.Client.ListItem;
using File = Microsoft.SharePoint.Client.File;

namespace Jalnetor.Framework.DPService
{
    /// <summary>
    /// Each instance holds the location template and content-type map read by its constructor. The
    /// credentials flag is static, so it is shared by every instance in the process.
    /// </summary>
    public class JALNETORSharepointHandler : IDocumentManagementHandler
    {
        /// <summary>
        /// Composite format string used by UploadDocument. {0} receives the target web's absolute
        /// URL and {1} the returned document reference; it stays empty when the locationTemplate
        /// node is missing, which makes Folder an empty string.
        /// </summary>
        private string locationTemplate;
        /// <summary>
        /// Name of the application configuration section read as a Hashtable; the three key
        /// constants below index into it.
        /// </summary>
        private const string SHAREPOINT_CREDENTIALS = "SharepointCredentials";
        private const string USERNAME = "username";
        private const string PASSWORD = "password";
        private const string DOMAIN = "domain";
        private static readonly ILogger _Logger = LoggerFactory.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Maps each configured DocumentLevel attribute to a SharePoint content type name.
        /// UploadFile looks up the caller's contentType here and compares the result with list
        /// content type names.
        /// </summary>
        private Dictionary<string, string> contentTypes = new Dictionary<string, string>();
        /// <summary>
        /// Only the constructor writes this, and only ever to true, so once any configuration
        /// enables credentials they stay enabled for all later instances.
        /// </summary>
        private static bool isCredentialsProvided = false;
        public JALNETORSharepointHandler()
        {
            // A missing section stops construction with ObjectNotFoundException, so no handler
            // exists without configuration.
            var sharepointConfigXml = ConfigurationFactory.ConfigurationManager.GetSection<XmlNode>("jalnetor/custom/sharepointConfiguration");
            if (sharepointConfigXml == null)
            {
                throw new ObjectNotFoundException("Can not find a sharepointConfiguration section in configuration file");
            }
            // These XPath expressions begin with //, so they search from the root of the tree
            // holding the section node rather than only beneath it.
            var locationTemplateNode = sharepointConfigXml.SelectSingleNode("//locationTemplate");
            locationTemplate = locationTemplateNode == null ? string.Empty : locationTemplateNode.InnerText;

            var sharepointCTXml = sharepointConfigXml.SelectSingleNode("//contentTypes");
            // Each child node adds one entry. A duplicate DocumentLevel value makes Dictionary.Add
            // throw ArgumentException, which aborts construction.
            foreach (XmlNode node in sharepointCTXml.ChildNodes)
            {
                contentTypes.Add(node.Attributes["DocumentLevel"].Value, node.InnerText);
            }

            var credentialsProvidedNode = sharepointConfigXml.SelectSingleNode("//isCredentialsProvided");
            // ToLower makes the comparison case-insensitive, so "True" also enables credentials;
            // any other text leaves the flag unchanged.
            if (credentialsProvidedNode != null && credentialsProvidedNode.InnerText.ToLower() == "true")
            {
                isCredentialsProvided = true;
            }
        }
        /// <summary>
        /// Rejects a null document or destinationUrl, then delegates to UploadFile. That call
        /// returns the document reference and, through its out parameter, the target web's absolute
        /// URL; both feed the location template. Uploads here are never reported as delayed.
        /// </summary>
        public UploadDocumentResult UploadDocument(byte[] document, string destinationUrl, string contentType, Dictionary<string, object> metadata)
        {
            UploadDocumentResult uploadDocumentResult = new UploadDocumentResult();
            uploadDocumentResult.IsDocumentUploadDelayed = false;
            using (new PerfLogger(typeof(JALNETORSharepointHandler), "UploadDocument"))
            {
                ArgumentCheck.ArgumentNullCheck(document, "document");
                ArgumentCheck.ArgumentNullCheck(destinationUrl, "destinationUrl");
                if (_Logger.IsDebugEnabled)
                {
                    _Logger.Debug("UploadDocument()");
                }
                string relocation;
                uploadDocumentResult.ExternalDocumentReference = UploadFile(destinationUrl, contentType, metadata, document, out relocation);
                uploadDocumentResult.Folder = string.Format(locationTemplate, relocation, uploadDocumentResult.ExternalDocumentReference);
                return uploadDocumentResult;
            }
        }

        public System.IO.Stream GetDocument(string docURL)
        {
            #region Setup Sharepoint
            string scheme = "http://";
            if (docURL.StartsWith("https://"))
            {
                scheme = "https://";
            }
            int hostLength = docURL.Substring(scheme.Length).IndexOf('/');
            string currentSite = docURL.Substring(0, scheme.Length + hostLength);
            #endregion

            using (var clientContext = new ClientContext(currentSite))
            {
                #region Credentials
                if (isCredentialsProvided)
                {
                    string userName = null;
                    string domain = null;
                    Hashtable sharepointCredential = (Hashtable)ConfigurationManager.GetSection(SHAREPOINT_CREDENTIALS);

                    userName = (string)sharepointCredential[USERNAME];
                    string password = (string)sharepointCredential[PASSWORD];
                    domain = (string)sharepointCredential[DOMAIN];

                    // Unlike the other operations, this one wraps the credential in a
                    // CredentialCache entry limited to NTLM for the site URI.
                    CredentialCache cache = new CredentialCache();
                    cache.Add(new Uri(currentSite), "NTLM", new NetworkCredential(userName, password, domain));
                    clientContext.Credentials = cache;
                }
                #endregion
                clientContext.AuthenticationMode = ClientAuthenticationMode.Default;
                // Runs a batch with nothing loaded before the direct binary download below.
                clientContext.ExecuteQuery();

                // Replace strips every occurrence of the site prefix, leaving the server-relative
                // path that OpenBinaryDirect expects.
                string fileToRetrieveUrl = docURL.Replace(currentSite, string.Empty);
                return Microsoft.SharePoint.Client.File.OpenBinaryDirect(clientContext, fileToRetrieveUrl).Stream;
            }
        }

        #region Private methods

        /// <summary>
        /// Uploads in a fixed order. It finds the target web and derives library, folder and file
        /// name from the path, creates folders, then adds the file. Next it loads the item and
        /// reads _dlc_DocId. If a configured content type matches, it applies that type with the
        /// metadata, then sets author and editor. The returned value is _dlc_DocId, and site
        /// receives the web's absolute URL.
        /// </summary>
        private string UploadFile(string destinUrl, string contentType, Dictionary<string, object> metadata, byte[] document, out string site)
        {
            using (new PerfLogger(typeof(JALNETORSharepointHandler), "UploadFile"))
            {
                #region Setup Sharepoint
                string scheme = "http://";
                if (destinUrl.StartsWith("https://"))
                {
                    scheme = "https://";
                }
                int hostLength = destinUrl.Substring(scheme.Length).IndexOf('/');
                string currentSite = destinUrl.Substring(0, scheme.Length + hostLength);
                #endregion

                // The context is rooted at scheme plus host; GetSite then walks down from this
                // root web to the deepest sub-web that matches the path.
                using (ClientContext clientContext = new ClientContext(currentSite))
                {
                    string userName = null;
                    string domain = null;
                    #region Credentials
                    // Without configured credentials the context keeps its default authentication,
                    // and userName and domain stay null; they are only read further down under the
                    // same flag.
                    if (isCredentialsProvided)
                    {
                        Hashtable sharepointCredential = (Hashtable)ConfigurationManager.GetSection(SHAREPOINT_CREDENTIALS);

                        userName = (string)sharepointCredential[USERNAME];
                        string password = (string)sharepointCredential[PASSWORD];
                        domain = (string)sharepointCredential[DOMAIN];

                        clientContext.AuthenticationMode = ClientAuthenticationMode.Default;
                        clientContext.Credentials = new NetworkCredential(userName, password, domain);
                    }
                    #endregion

                    string fileUrl = string.Empty;
                    string relativeUrl = destinUrl.Replace(currentSite, string.Empty);

                    // Find target web
                    Web targetWeb = GetSite(clientContext, relativeUrl);

                    string webServerRelativeUrl = currentSite + targetWeb.ServerRelativeUrl;
                    site = webServerRelativeUrl;

                    // After stripping the leading web path the leading slash is cut off, e.g.
                    // "/sites/a/Docs/2021/x.pdf" with web "/sites/a" gives "Docs/2021/x.pdf",
                    // library "Docs", folder path "Docs/2021", file "x.pdf".
                    relativeUrl = relativeUrl.Substring(targetWeb.ServerRelativeUrl.TrimEnd('/').Length).Substring(1);

                    // For a file placed directly in the library, such as "Docs/x.pdf", both
                    // indexes are 4. The folder path and the library are then both "Docs", so
                    // CreateRequiredFolder skips that segment and returns the library's root
                    // folder.
                    int firstslashindex = relativeUrl.IndexOf("/");
                    int lastslashindex = relativeUrl.LastIndexOf("/");


                    fileUrl = relativeUrl.Substring(0, lastslashindex);

                    String library = relativeUrl.Substring(0, firstslashindex);

                    // The first remaining path segment is used as the list title, so the library's
                    // display title must equal the URL segment.
                    List currentList = targetWeb.Lists.GetByTitle(library);
                    // Folder creation runs its own round trips, so the destination folder exists
                    // before the file is queued for upload into it.
                    Folder parentFolder = CreateRequiredFolder(clientContext, currentList, library, fileUrl);
                    string documentFileName = relativeUrl.Substring(lastslashindex + 1);

                    // Create file into file collection.
                    var fileCreationInfo = new FileCreationInformation
                    {
                        Url = documentFileName,
                        ContentStream = new MemoryStream(document),
                        Overwrite = true
                    };
                    // Overwrite replaces a file of the same name. The add is only queued here; the
                    // upload happens at the ExecuteQuery call below.
                    var uploadFile = parentFolder.Files.Add(fileCreationInfo);
                    ListItem item = uploadFile.ListItemAllFields;

                    clientContext.Load(item);
                    clientContext.Load(targetWeb);
                    clientContext.Load(currentList.ContentTypes);

                    // First round trip: uploads the file and loads the new item, the target web
                    // and the list's content types.
                    clientContext.ExecuteQuery();

                    // _dlc_DocId is requested in a separate round trip after the upload has
                    // completed; this is the value the method returns at the end.
                    clientContext.Load(item, p => p["_dlc_DocId"]);
                    clientContext.ExecuteQuery();

                    ContentType contentTypeData = null;
                    string column;
                    // When contentType has no configured entry, column stays null and no list
                    // content type is matched. A null contentType makes TryGetValue throw
                    // ArgumentNullException.
                    contentTypes.TryGetValue(contentType, out column);
                    foreach (var sharepointContentType in currentList.ContentTypes)
                    {
                        if (sharepointContentType.Name == column)
                        {
                            contentTypeData = sharepointContentType;
                            break;
                        }
                    }

                    // Metadata and content type are written only when both a matching content type
                    // and metadata exist. Otherwise the item keeps its defaults, but author and
                    // editor are still set below.
                    if (contentTypeData != null && metadata != null)
                    {
                        if (_Logger.IsDebugEnabled)
                        {
                            _Logger.Debug("Adding metadata to uploaded file");
                        }
                        foreach (var key in metadata.Keys)
                        {
                            // Only keys already present among the loaded item's field values are
                            // written; any other keys are silently ignored.
                            if (item.FieldValues.ContainsKey(key))
                            {
                                item[key] = metadata[key];
                            }
                        }

                        // The content type change goes out in the same update and round trip as
                        // the metadata values.
                        item["ContentTypeId"] = contentTypeData.Id;
                        item.Update();
                        clientContext.ExecuteQuery();
                    }

                    // set the editor and author of the list item to current user.
                    User user = null;
                    if (isCredentialsProvided)
                    {
                        user = targetWeb.EnsureUser(domain + "\\" + userName);
                    }
                    else
                    {
                        user = targetWeb.EnsureUser(JalnetorIdentity.GetCurrentIdentity().Name);
                    }
                    clientContext.Load(user);
                    clientContext.ExecuteQuery();

                    // Author and Editor are written in a final, separate update after any metadata
                    // update.
                    item["Author"] = user;
                    item["Editor"] = user;
                    item.Update();
                    clientContext.ExecuteQuery();

                    return (item["_dlc_DocId"]).ToString();
                }
            }
        }
        /// <summary>
        /// Walks sub-webs along the path and returns the deepest match. With a sub-web at "/a" and
        /// path "/a/Docs/x.pdf", "/a" matches and the prefix becomes "/a/". "/a/Docs" then has no
        /// matching web, so the loop stops and web "/a" is returned. Segments after the first miss
        /// are never checked, and each segment tried costs one round trip.
        /// </summary>
        private Web GetSite(ClientContext clientContext, string urlToUpload)
        {
            using (new PerfLogger(typeof(JALNETORSharepointHandler), "GetSite"))
            {
                if (_Logger.IsDebugEnabled)
                {
                    _Logger.Debug("GetSite()");
                }

                // Dropping the leading slash keeps Split from producing an empty first segment.
                urlToUpload = urlToUpload.StartsWith("/") ? urlToUpload.Substring(1) : urlToUpload;

                string[] urlArray = urlToUpload.Split('/');

                Web currentSite = clientContext.Web;
                // Loaded with the first query, so the root web's path can be read when no sub-web
                // matches.
                clientContext.Load(currentSite, w => w.ServerRelativeUrl);

                string relativeUrl = "/";

                foreach (string site in urlArray)
                {
                    if (_Logger.IsInfoEnabled)
                    {
                        _Logger.Info(string.Format("GetSite() -> LoadQuery for site location {0}", relativeUrl + site));
                    }
                    var webs = clientContext.LoadQuery(currentSite.Webs.Where(p => p.ServerRelativeUrl == relativeUrl + site));
                    clientContext.ExecuteQuery();
                    Web web = webs.FirstOrDefault();
                    if (web == null)
                    {
                        break;
                    }

                    currentSite = web;
                    relativeUrl = relativeUrl + site + "/";
                }
                if (_Logger.IsDebugEnabled)
                {
                    _Logger.Debug(String.Format("GetSite() -> site location {0}", currentSite.ServerRelativeUrl));
                }

                return currentSite;
            }
        }
        /// <summary>
        /// Starts at the list's root folder and handles the path one segment at a time, reusing a
        /// child folder with the same name or creating it. Each step loads the next level's Folders
        /// in its own round trip. For library "Docs" and path "Docs/2021/Q1" it skips "Docs", finds
        /// or creates "2021" and then "Q1", and returns the Q1 folder.
        /// </summary>
        private Folder CreateRequiredFolder(ClientContext clientContext, List list, string library, string parentFolderUrl)
        {
            using (new PerfLogger(typeof(JALNETORSharepointHandler), "CreateRequiredFolder"))
            {
                if (_Logger.IsDebugEnabled)
                {
                    _Logger.Debug("CreateRequiredFolder()");
                }

                Folder parentFolder = list.RootFolder;
                clientContext.Load(list.RootFolder.Folders);
                clientContext.ExecuteQuery();
                FolderCollection folderCollection = list.RootFolder.Folders;
                string[] brokenUrl = parentFolderUrl.Split('/');
                foreach (string childFolder in brokenUrl)
                {
                    // Empty segments and any segment equal to the library name are skipped at
                    // every depth, not only in first position.
                    if (childFolder == string.Empty || childFolder == library)
                    {
                        continue;
                    }

                    bool alreadyFound = false;
                    foreach (Folder folder in folderCollection)
                    {
                        // Names are compared on the client with ordinal, case-sensitive string
                        // equality.
                        if (folder.Name == childFolder)
                        {
                            if (_Logger.IsDebugEnabled)
                            {
                                _Logger.Debug(string.Format("CreateRequiredFolder() -> {0} folder already exist", childFolder));
                            }
                            parentFolder = folder;
                            clientContext.Load(parentFolder.Folders);
                            clientContext.ExecuteQuery();
                            folderCollection = parentFolder.Folders;
                            alreadyFound = true;
                            break;
                        }
                    }

                    if (!alreadyFound)
                    {
                        if (_Logger.IsDebugEnabled)
                        {
                            _Logger.Debug(string.Format("CreateRequiredFolder() -> creating {0} folder", childFolder));
                        }

                        // The new folder is created on the server by the ExecuteQuery that
                        // follows, before the next segment is handled.
                        parentFolder = folderCollection.Add(childFolder);
                        clientContext.Load(parentFolder.Folders);
                        clientContext.ExecuteQuery();
                        folderCollection = parentFolder.Folders;
                    }
                }
                return parentFolder;
            }
        }

        /// <summary>
        /// To get the full URL path which was given as input from DocIdRedir.aspx
        /// </summary>
        /// <param name="documentUrl">Url which was given as input</param>
        /// <returns>Full path of URL</returns>
        private string GetRedirectURL(string documentUrl, NetworkCredential networkCredential)
        {
            // Sends a HEAD request with redirects disabled so the Location header can be read. The
            // method recurses only while Location points to DocIdRedir.aspx again and differs from
            // the current path; otherwise it returns the Location header or the request address.
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(documentUrl);
            req.Method = "HEAD";
            // With auto-redirect off, a 3xx response is returned as-is, so its Location header can
            // be read instead of being followed.
            req.AllowAutoRedirect = false;
            if (networkCredential != null)
            {
                req.UseDefaultCredentials = false;
                req.Credentials = networkCredential;
            }
            else
            {
                req.UseDefaultCredentials = true;
            }

            WebResponse res = null;

            try
            {
                if (_Logger.IsDebugEnabled)
                {
                    _Logger.Debug("Invoking GetRedirectURL with url : " + documentUrl);
                }

                res = req.GetResponse();
                if (_Logger.IsDebugEnabled)
                {
                    if (res.Headers["Location"] != null)
                    {
                        _Logger.Debug("Response Header Location = " + res.Headers["Location"]);
                    }
                    else
                    {
                        _Logger.Debug("Response Header Location is blank");
                    }
                    _Logger.Debug("req.RequestUri.PathAndQuery is = " + req.RequestUri.PathAndQuery);
                }

                // IndexOf must be greater than zero, so a Location that begins with
                // DocIdRedir.aspx does not count. Comparing with PathAndQuery stops a redirect to
                // the same path from recursing forever.
                if (!string.IsNullOrWhiteSpace(res.Headers["Location"])
                    && res.Headers["Location"].IndexOf("DocIdRedir.aspx") > 0
                    && req.RequestUri.PathAndQuery != res.Headers["Location"])
                {
                    // Removing PathAndQuery from AbsoluteUri leaves scheme, host and port, to
                    // which the server-relative Location is appended before the next request.
                    string updateDocumentUrl = req.RequestUri.AbsoluteUri.Replace(req.RequestUri.PathAndQuery, "") + res.Headers["Location"];
                    res.Close();
                    return GetRedirectURL(updateDocumentUrl, networkCredential);
                }
            }
            catch (WebException ex)
            {
                if (_Logger.IsDebugEnabled)
                {
                    _Logger.Debug("Exception of req.GetResponse has been consumed intentionally.");
                    _Logger.Debug(ex);
                }
            }
            catch (Exception ex)
            {
                if (_Logger.IsDebugEnabled)
                {
                    _Logger.Debug("Error invoking GetRedirectURL with url : " + documentUrl);
                    _Logger.Debug(ex);
                }
            }

            // After an exception res is null, which leaves location null.
            string location = res != null ? res.Headers["Location"] : null;
            res?.Close();

            if (_Logger.IsDebugEnabled)
            {
                _Logger.Debug("Final url : " + location);
            }

            // A response without a Location header returns the request address. Since no redirect
            // was followed, that address is the URL this call received.
            if (!string.IsNullOrWhiteSpace(location))
            {
                return location;
            }
            else
            {
                return req.Address.AbsoluteUri;
            }
        }

        /// <summary>
        /// Resolves the item through SetupSharepointAndReturnFileItem, which creates the context
        /// that this method then disposes. Values are set only for keys that are already fields of
        /// the item, and the single update and round trip happen only when at least one key
        /// matched.
        /// </summary>
        public void UpdateMetadata(string destinUrl, string documentReference, Dictionary<string, object> metadata)
        {
            ClientContext clientContext = null;
            if (_Logger.IsInfoEnabled)
            {
                _Logger.Info(string.Format("UpdateMetadata() -> destination URL -- {0}", destinUrl));
            }
            // If the lookup throws, SetupSharepointAndReturnFileItem has already disposed its
            // context, so the using below is never reached.
            ListItem item = SetupSharepointAndReturnFileItem(destinUrl, out clientContext);

            using (clientContext)
            {
                bool found = false;
                foreach (var key in metadata.Keys)
                {
                    if (item.FieldValues.ContainsKey(key))
                    {
                        item[key] = metadata[key];
                        found = true;
                    }
                }

                if (found)
                {
                    item.Update();
                    clientContext.ExecuteQuery();
                }
            }
        }

        /// <summary>
        /// Returns true without any remote call when the business component has changed or dirty
        /// properties. Returns false when the log has not been saved yet (ID 0). Otherwise it loads
        /// the item at the log's Folder URL and reports true only when its DocumentControlLogID
        /// value is empty.
        /// </summary>
        public bool CheckIfDocumentMetadataUpdateRequired(IDocument document, IDocumentControlLog documentControlLog)
        {
            var propertiesChanged = (document as IBusinessComponent).PropertiesChanged;
            if ((propertiesChanged != null && propertiesChanged.Any())
                || ((document as IBusinessComponent).DirtyPropertyList != null && (document as IBusinessComponent).DirtyPropertyList.Count() > 0))
            {
                return true;
            }

            // For an incoming document, DCL will be saved in the end of the processing. So DCL will not exists when creating the document folder.
            if (documentControlLog.DocumentControlLogID == 0)
            {
                return false;
            }

            ClientContext clientContext = null;
            if (_Logger.IsInfoEnabled)
            {
                _Logger.Info(string.Format("CheckIfDocumentMetadataUpdateRequired() -> DocumentControlLogID {0}, DestinationURL {1}", documentControlLog.DocumentControlLogID, documentControlLog.Folder));
            }

            ListItem item = SetupSharepointAndReturnFileItem(documentControlLog.Folder, out clientContext);

            using (clientContext)
            {
                // An empty DocumentControlLogID value on the stored item is the only remote
                // condition that reports an update as required.
                if (item["DocumentControlLogID"] == null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Resolves redirects, opens a context at scheme plus host, finds the target web and loads
        /// the file's list item. The context is handed to the caller through the out parameter, and
        /// the caller must dispose it. If any step after creation fails, the context is disposed
        /// here and the exception rethrown.
        /// </summary>
        private ListItem SetupSharepointAndReturnFileItem(string destinUrl, out ClientContext clientContext)
        {
            #region Setup Sharepoint
            NetworkCredential networkCredential = null;

            if (isCredentialsProvided)
            {
                Hashtable sharepointCredential = (Hashtable)ConfigurationManager.GetSection(SHAREPOINT_CREDENTIALS);

                string userName = (string)sharepointCredential[USERNAME];
                string password = (string)sharepointCredential[PASSWORD];
                string domain = (string)sharepointCredential[DOMAIN];

                networkCredential = new NetworkCredential(userName, password, domain);
            }
            // Redirect resolution runs before the URL is split, so a DocIdRedir.aspx link is
            // turned into the file's location first. The HEAD requests use the same credential, or
            // default credentials when none are configured.
            destinUrl = GetRedirectURL(destinUrl, networkCredential);

            string scheme = "http://";
            if (destinUrl.StartsWith("https://"))
            {
                scheme = "https://";
            }
            int hostLength = destinUrl.Substring(scheme.Length).IndexOf('/');
            string currentSite = destinUrl.Substring(0, scheme.Length + hostLength);

            clientContext = new ClientContext(currentSite);
            #endregion
            Microsoft.SharePoint.Client.File itemFile = null;
            ListItem item = null;
            try
            {
                #region Credentials
                if (isCredentialsProvided)
                {
                    clientContext.AuthenticationMode = ClientAuthenticationMode.Default;
                    clientContext.Credentials = networkCredential;
                }
                #endregion

                string relativeUrl = destinUrl.Replace(currentSite, string.Empty);
                if (_Logger.IsInfoEnabled)
                {
                    _Logger.Info(string.Format("SetupSharepointAndReturnFileItem() -> Accessing Site URL {0}", relativeUrl));
                }

                // Find target web
                Web targetWeb = GetSite(clientContext, relativeUrl);
                // The full server-relative path from the host root is passed, not a path relative
                // to the found web.
                itemFile = targetWeb.GetFileByServerRelativeUrl(relativeUrl);
                clientContext.Load(itemFile, f => f.ListItemAllFields);
                clientContext.ExecuteQuery();
                item = itemFile.ListItemAllFields;
            }
            catch
            {
                clientContext.Dispose();
                throw;
            }

            return item;
        }
        public UploadDocumentResult MoveDocument(string sourcePath, string destinationPath, string contentType, Dictionary<string, object> metadata)
        {
            var uploadDocumentResult = new UploadDocumentResult();
            try
            {
                #region Setup Sharepoint
                string scheme = "http://";
                if (sourcePath.StartsWith("https://"))
                {
                    scheme = "https://";
                }
                int hostLength = sourcePath.Substring(scheme.Length).IndexOf('/');
                string currentSite = sourcePath.Substring(0, scheme.Length + hostLength);

                string pathForFolder = sourcePath.Substring(currentSite.Length);
                string source = pathForFolder.Substring(0, pathForFolder.LastIndexOf('/'));
                string destination = destinationPath.Substring(currentSite.Length);
                destination = destination.Substring(0, destination.LastIndexOf('/'));
                #endregion

                using (ClientContext clientContext = new ClientContext(currentSite + "/" + pathForFolder.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries).First()))
                {
                    string userName = null;
                    string domain = null;
                    #region Credentials
                    if (isCredentialsProvided)
                    {
                        Hashtable sharepointCredential = (Hashtable)ConfigurationManager.GetSection(SHAREPOINT_CREDENTIALS);

                        userName = (string)sharepointCredential[USERNAME];
                        string password = (string)sharepointCredential[PASSWORD];
                        domain = (string)sharepointCredential[DOMAIN];

                        clientContext.AuthenticationMode = ClientAuthenticationMode.Default;
                        clientContext.Credentials = new NetworkCredential(userName, password, domain);
                    }
                    #endregion

                    // ServerRelativeUrl is requested in the same round trip as the source file,
                    // unless the web already has it.
                    if (!clientContext.Web.IsPropertyAvailable("ServerRelativeUrl"))
                    {
                        clientContext.Load(clientContext.Web, w => w.ServerRelativeUrl);
                    }

                    // The file is addressed by its full server-relative path, and only Name and
                    // ServerRelativeUrl are loaded.
                    var sourceFile = clientContext.Web.GetFileByServerRelativeUrl(pathForFolder);
                    clientContext.Load(sourceFile, f => f.Name, f => f.ServerRelativeUrl);
                    clientContext.ExecuteQuery();

                    var destinationFileUrl = "";
                    // Find target web
                    string relativeUrl = destinationPath.Replace(currentSite, string.Empty);
                    // GetSite starts its walk from this context's web rather than from the host
                    // root.
                    Web targetWeb = GetSite(clientContext, relativeUrl);
                    var webServerRelativeUrl = currentSite + targetWeb.ServerRelativeUrl;

                    relativeUrl = relativeUrl.Substring(targetWeb.ServerRelativeUrl.TrimEnd('/').Length).Substring(1);

                    int firstslashindex = relativeUrl.IndexOf("/");
                    int lastslashindex = relativeUrl.LastIndexOf("/");

                    destinationFileUrl = relativeUrl.Substring(0, lastslashindex);

                    String library = relativeUrl.Substring(0, firstslashindex);

                    List currentList = targetWeb.Lists.GetByTitle(library);
                    // Folders along the destination path are created first, so the move target
                    // exists.
                    Folder parentFolder = CreateRequiredFolder(clientContext, currentList, library, destinationFileUrl);

                    // Swaps the source folder path for the destination folder path inside the file
                    // URL, so the file keeps its source name, for example
                    // "/sites/a/Docs/2022/x.pdf"; the file-name part of destinationPath is not
                    // used.
                    var destinationFilePath = sourceFile.ServerRelativeUrl.Replace(source, destination);
                    // Overwrite replaces any file already at the target path, and the move runs at
                    // the ExecuteQuery that follows.
                    sourceFile.MoveTo(destinationFilePath, MoveOperations.Overwrite);
                    clientContext.ExecuteQuery();

                    // Only Folder is filled in, with the file's new absolute URL; the other result
                    // properties keep their defaults.
                    uploadDocumentResult.Folder = currentSite + destinationFilePath;
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged as an error and rethrown unchanged.
                _Logger.Error(ex);
                throw;
            }

            return uploadDocumentResult;
        }

        /// <summary>
        /// A null or empty fileName does nothing. Otherwise the item is located through redirect
        /// resolution and FileLeafRef and Title are both set to the same string in one update and
        /// round trip.
        /// </summary>
        public void RenameFile(string destinUrl, string fileName)
        {
            try
            {
                if (!string.IsNullOrEmpty(fileName))
                {
                    ClientContext clientContext = null;
                    if (_Logger.IsInfoEnabled)
                    {
                        _Logger.Info(string.Format("RenameFile() -> destination URL -- {0} change to {1}", destinUrl, fileName));
                    }
                    ListItem item = SetupSharepointAndReturnFileItem(destinUrl, out clientContext);

                    using (clientContext)
                    {
                        item["FileLeafRef"] = fileName;
                        item["Title"] = fileName;
                        item.Update();
                        clientContext.ExecuteQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
                throw;
            }
        }

        #endregion
    }
}
