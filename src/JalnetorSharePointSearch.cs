/*
 * Searches SharePoint for document file names, optionally limited to the folders behind a list of
 * document URLs. The constructor reads a configuration flag that decides whether explicit network
 * credentials are used. If the flag is on, QueryDocuments reads those credentials on every call.
 * QueryDocuments builds the keyword query text, turning each folder URL into a path: restriction
 * after following any DocIdRedir.aspx redirects with HEAD requests. It then runs the query through
 * the SharePoint client object model and returns the Filename of each non-container row.
 */
namespace Jalnetor.Framework.DPService
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Data;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Text;
    using System.Xml;
    using Microsoft.SharePoint.Client;
    using Microsoft.SharePoint.Client.Search.Query;
    using Jalnetor.Framework.Common;
    using Jalnetor.Framework.Configuration;
    using Jalnetor.Framework.Logging;

    public class JalnetorSharePointSearch : IDMSContentSearch
    {
        private string sharePointUrl;

        private bool isCredentialsProvided;

        private static readonly ILogger Logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string SHAREPOINT_CREDENTIALS = "SharepointCredentials";

        private const string USERNAME = "username";

        private const string PASSWORD = "password";

        private const string DOMAIN = "domain";

        private const string SharePointSearchPathCommand = @"path:""{0}""";

        private const string SharePointSearchProperty = "Filename";

        private const string ContainerSearchProperty = "IsContainer";

        private const string SharePointAppSetting = "SharePointURI";

        private const string LayoutIdentifier = "/_layouts";

        public JalnetorSharePointSearch()
        {
            // A missing sharepointConfiguration section is fatal, so construction throws instead
            // of running with defaults.
            XmlNode sharepointConfig = ConfigurationFactory.ConfigurationManager.GetSection<XmlNode>(@"jalnetor/custom/sharepointConfiguration");
            if (sharepointConfig == null)
            {
                throw new ObjectNotFoundException("Can not find a sharepointConfiguration section in configuration file");
            }

            // The XPath starts with //, so the element may sit anywhere in the owning XML
            // document. Only the text true, in any letter case, turns credentials on; a missing
            // element leaves them off.
            XmlNode credentialsProvidedNode = sharepointConfig.SelectSingleNode(@"//isCredentialsProvided");
            if (credentialsProvidedNode != null && credentialsProvidedNode.InnerText.ToLower() == "true")
            {
                this.isCredentialsProvided = true;
            }

            // Read from the SharePointURI app setting and used as the ClientContext address for
            // every query.
            this.sharePointUrl = ConfigurationFactory.ConfigurationManager.AppSettings[SharePointAppSetting];
        }

        /// <summary>
        /// Returns the Filename of each non-container row in the first result table, or an empty
        /// list when no table comes back.
        /// </summary>
        public List<string> QueryDocuments(string queryText, IEnumerable<string> sharePointSearchFolders)
        {
            NetworkCredential cred = null;
            if (this.isCredentialsProvided)
            {
                // Read on each call, so whenever the flag is on this section must exist and hold
                // username, password and domain keys.
                Hashtable settings = (Hashtable)System.Configuration.ConfigurationManager.GetSection(SHAREPOINT_CREDENTIALS);
                string username = (string)settings[USERNAME];
                string password = (string)settings[PASSWORD];
                string domain = (string)settings[DOMAIN];
                cred = new NetworkCredential(username, password, domain);
            }

            // The same credential, possibly null, is passed down so that redirect lookups
            // authenticate the same way as the search.
            string queryString = this.BuildSearchQueryText(queryText, sharePointSearchFolders, cred);

            using (ClientContext clientContext = new ClientContext(this.sharePointUrl))
            {
                if (this.isCredentialsProvided)
                {
                    clientContext.AuthenticationMode = ClientAuthenticationMode.Default;
                    clientContext.Credentials = cred;
                }

                KeywordQuery keywordQuery = new KeywordQuery(clientContext);
                keywordQuery.QueryText = queryString;
                // Turning off duplicate trimming lets files with identical content each appear in
                // the results.
                keywordQuery.TrimDuplicates = false;

                // Only the two properties read by the loop below are requested.
                keywordQuery.SelectProperties.Clear();
                keywordQuery.SelectProperties.Add(SharePointSearchProperty);
                keywordQuery.SelectProperties.Add(ContainerSearchProperty);

                SearchExecutor searchExecutor = new SearchExecutor(clientContext);
                // This call only queues the request; results.Value is filled once
                // clientContext.ExecuteQuery sends the batch, so the two calls must stay in this
                // order.
                ClientResult<ResultTableCollection> results = searchExecutor.ExecuteQuery(keywordQuery);
                clientContext.ExecuteQuery();

                List<string> documentLocations = new List<string>();

                if (results.Value.Any())
                {
                    foreach (IDictionary<string, object> row in results.Value[0].ResultRows)
                    {
                        // A row whose IsContainer is null counts as a file; only rows flagged true
                        // are skipped.
                        if (row[ContainerSearchProperty] == null || !Convert.ToBoolean(row[ContainerSearchProperty]))
                        {
                            documentLocations.Add((string)row[SharePointSearchProperty]);
                        }
                    }
                }

                return documentLocations;
            }
        }

        /// <summary>
        /// Appends the caller's text plus a space, then a parenthesised OR group of path: terms.
        /// With no folders the text is returned alone, and with neither input the result is an
        /// empty string.
        /// </summary>
        public string BuildSearchQueryText(string queryText, IEnumerable<string> allDocumentFolders, NetworkCredential networkCredentials)
        {
            StringBuilder queryString = new StringBuilder();
            if (!string.IsNullOrEmpty(queryText))
            {
                queryString.Append(queryText).Append(" ");
            }

            if (allDocumentFolders != null && allDocumentFolders.Any())
            {
                IEnumerable<string> groupedFolders =
                    allDocumentFolders.Select(
                        documentFolder => new { documentFolder, index = documentFolder.IndexOf(LayoutIdentifier) })
                        .Where(a => a.index != -1)
                        .GroupBy(a => a.documentFolder.Substring(0, a.index), a => a.documentFolder)
                        .Select(grp => new { grp, folder = grp.First() }).Select(
                            a => string.Format(SharePointSearchPathCommand, this.GetSharePointPathFromFolderPath(a.folder, networkCredentials)));

                queryString.Append("(").Append(string.Join(" OR ", groupedFolders)).Append(")");
            }

            return queryString.ToString();
        }

        /// <summary>
        /// Turns a URL into the path of its parent folder, following DocIdRedir.aspx redirects
        /// first so that the real document address is used.
        /// </summary>
        private string GetSharePointPathFromFolderPath(string documentUrl, NetworkCredential networkCredential)
        {
            Uri sharePointUri = new Uri(documentUrl);
            string sharepointSite = sharePointUri.GetLeftPart(UriPartial.Authority);

            // Get Absolute URI for metadata update purpose
            int numIterations = 0;

            // The loop allows at most 10 hops. When GetHttpRedirect hands back the same URL, the
            // loop repeats until that cap is reached.
            while (documentUrl.IndexOf("DocIdRedir.aspx", StringComparison.InvariantCultureIgnoreCase) > 0 && numIterations < 10)
            {
                documentUrl = this.GetHttpRedirect(documentUrl, networkCredential);

                // A relative Location header is made absolute against the scheme, host and port of
                // the first URL.
                if (!documentUrl.StartsWith("http"))
                {
                    documentUrl = sharepointSite + documentUrl;
                }

                numIterations++;
            }

            // A URL still naming DocIdRedir.aspx after 10 hops means the redirect never resolved,
            // so the whole query is aborted.
            if (documentUrl.IndexOf("DocIdRedir.aspx", StringComparison.InvariantCultureIgnoreCase) > 0 && numIterations == 10)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("SharePoint fault. Failed to get Absolute URI for document after 10 attempts via GetRidrectURL() call.");
                }

                throw new Exception("SharePoint failed to get the Absolute URI for the document from SharePoint and so metadata update failed. Please check log files for more detail.");
            }

            return documentUrl.Substring(0, documentUrl.LastIndexOf('/'));
        }

        /// <summary>
        /// Sends a HEAD request without following redirects and returns its Location header. It
        /// returns the input URL unchanged when that header is missing or blank, or when the
        /// request fails.
        /// </summary>
        private string GetHttpRedirect(string documentUrl, NetworkCredential networkCredential)
        {
            var request = (HttpWebRequest)WebRequest.Create(documentUrl);
            request.Method = "HEAD";
            request.AllowAutoRedirect = false;
            request.Timeout = 200000;

            // With no explicit credential, the process's default credentials are sent.
            if (networkCredential == null)
            {
                request.UseDefaultCredentials = true;
            }
            else
            {
                request.UseDefaultCredentials = false;
                request.Credentials = networkCredential;
            }

            string location = string.Empty;
            try
            {
                var httpWebResponse = request.GetResponse();
                location = httpWebResponse.Headers["Location"];
                httpWebResponse.Close();
            }
            catch (Exception ex)
            {
                // Errors are only logged; location stays empty, so the fallback below returns the
                // original URL and the caller's hop limit ends the retries.
                Logger.Error("Absolute URI retrieval error: " + ex.Message);

                if (ex.InnerException != null && ex.InnerException.Message != null)
                {
                    Logger.Error("Inner exception: " + ex.InnerException.Message);
                }
            }

            if (location == null || location.Trim() == string.Empty)
            {
                location = documentUrl;
            }

            return location;
        }
    }
}
