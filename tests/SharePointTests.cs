/*
 * Each test builds a fresh farm folder under the temp path containing a root web, a "dms" web and
 * a "Docs" list, then serves it at Site through FarmServer. The farm path is published through an
 * environment variable before FarmServer is built. Documents go in through
 * JALNETORSharepointHandler.UploadDocument using the Upload helper, and Field reads list item
 * fields back through the SharePoint client API. Doc and Container are minimal implementations of
 * the document interfaces used by the metadata and search checks. Dispose stops the server and
 * deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Jalnetor.Framework.Common;
using Jalnetor.Framework.Common.DocumentProduction;
using Jalnetor.Framework.Entity;
using Jalnetor.Framework.Metadata;
using Jalnetor.Framework.Security;
using Jalnetor.Metadata.BusinessComponent;
using SharePointStandIn;
using Xunit;

namespace Jalnetor.Framework.DPService.Tests
{
    /// <summary>
    /// The SharePoint jobs against the stand-in farm (a temp folder) and its server on port 18091.
    /// </summary>
    public sealed class SharePointTests : IDisposable
    {
        /// <summary>
        /// Site has no trailing slash: the helpers append paths to it, and FarmServer is given Site
        /// + "/".
        /// </summary>
        private const string Site = "http://127.0.0.1:18091";
        /// <summary>
        /// A fresh GUID per test instance keeps runs from sharing files.
        /// </summary>
        private readonly string farm = Path.Combine(Path.GetTempPath(), "farm-" + Guid.NewGuid().ToString("N"));
        private readonly FarmServer server;
        private readonly JALNETORSharepointHandler handler = new JALNETORSharepointHandler();

        public SharePointTests()
        {
            Directory.CreateDirectory(Path.Combine(farm, "dms/Docs"));
            // The empty .web files mark the farm root and dms as webs.
            File.WriteAllText(Path.Combine(farm, ".web"), "");
            File.WriteAllText(Path.Combine(farm, "dms/.web"), "");
            // Docs declares the columns PolicyRef and DocumentControlLogID and the content type
            // 0x0101A1; the upload test expects that content type for level ProductPolicy.
            File.WriteAllText(Path.Combine(farm, "dms/Docs/.list"), "column PolicyRef\ncolumn DocumentControlLogID\ncontentType 0x0101A1 Policy Document\n");
            Environment.SetEnvironmentVariable("SHAREPOINT_STANDIN_ROOT", farm);
            server = new FarmServer(Site + "/");
        }

        public void Dispose()
        {
            // The server is disposed before the folder it serves is deleted.
            server.Dispose();
            Directory.Delete(farm, true);
        }

        [Fact]
        public void UploadDocument_StoresTheFileWithItsFieldsAndGivesTheDocIdLink()
        {
            var result = Upload("P-1/2021/a.txt", "policy");
            // Level ProductLineOfBusiness is used to check a content type that the list does not
            // declare.
            Upload("P-1/b.txt", "header", "ProductLineOfBusiness");

            // The returned Folder is a DocIdRedir link under the dms web, built from
            // ExternalDocumentReference rather than from the file path.
            Assert.Equal(Site + "/dms/_layouts/15/DocIdRedir.aspx?ID=" + result.ExternalDocumentReference, result.Folder);
            // The intermediate folders P-1/2021 are created on upload.
            Assert.Equal("policy", File.ReadAllText(Path.Combine(farm, "dms/Docs/P-1/2021/a.txt")));
            string user = JalnetorIdentity.GetCurrentIdentity().Name;
            // PolicyRef is set while NoColumn, which has no column, is dropped; Author and Editor
            // are the current identity.
            Assert.Equal(new[] { "P-1", "0x0101A1", user, user }, new[] { "PolicyRef", "ContentTypeId", "Author", "Editor" }.Select(f => Field("P-1/2021/a.txt", f)));
            // The level's content type is not one of the list's: no metadata.
            Assert.Equal(new[] { null, null, user }, new[] { "PolicyRef", "ContentTypeId", "Author" }.Select(f => Field("P-1/b.txt", f)));

            // A library of the root web.
            Directory.CreateDirectory(Path.Combine(farm, "Root"));
            // An empty .list makes Root a library with no columns.
            File.WriteAllText(Path.Combine(farm, "Root/.list"), "");
            // There is no web segment in the URL, and the metadata is null.
            handler.UploadDocument(Encoding.UTF8.GetBytes("root"), Site + "/Root/P-1/c.txt", "ProductPolicy", null);
            Assert.Equal("root", File.ReadAllText(Path.Combine(farm, "Root/P-1/c.txt")));
        }

        [Fact]
        public void GetDocument_ReadsTheDocumentBehindTheLink()
        {
            using (var reader = new StreamReader(handler.GetDocument(Upload("a.txt", "hello").Folder)))
            {
                Assert.Equal("hello", reader.ReadToEnd());
            }
        }

        [Fact]
        public void CheckIfDocumentMetadataUpdateRequired_UntilUpdateMetadataWritesTheLogId()
        {
            string link = Upload("a.txt", "x").Folder;
            var log = new DocumentControlLog { DocumentControlLogID = 7, Folder = link };
            // A check is needed while the item's DocumentControlLogID field does not yet hold the
            // log's id of 7.
            Assert.True(handler.CheckIfDocumentMetadataUpdateRequired(new Doc(), log));

            // The id is passed as a long; Other has no matching column.
            handler.UpdateMetadata(link, null, new Dictionary<string, object> { ["DocumentControlLogID"] = 7L, ["PolicyRef"] = "P-2", ["Other"] = 1 });

            Assert.Equal(new[] { "7", "P-2" }, new[] { Field("a.txt", "DocumentControlLogID"), Field("a.txt", "PolicyRef") });
            // Once the field matches the log id, no update is needed unless PropertiesChanged is
            // non-empty.
            Assert.False(handler.CheckIfDocumentMetadataUpdateRequired(new Doc(), log));
            Assert.True(handler.CheckIfDocumentMetadataUpdateRequired(new Doc { PropertiesChanged = new[] { "Status" } }, log));
            // A log with no Folder and the default id gives false.
            Assert.False(handler.CheckIfDocumentMetadataUpdateRequired(new Doc(), new DocumentControlLog()));
        }

        [Fact]
        public void MoveDocument_MovesTheFileWithItsFieldsToAnotherFolder()
        {
            string id = Upload("A/m.txt", "m").ExternalDocumentReference;

            // Move takes plain file URLs, not the DocIdRedir link.
            var result = handler.MoveDocument(Site + "/dms/Docs/A/m.txt", Site + "/dms/Docs/B/C/m.txt", "ProductPolicy", null);

            Assert.Equal(Site + "/dms/Docs/B/C/m.txt", result.Folder);
            Assert.False(File.Exists(Path.Combine(farm, "dms/Docs/A/m.txt")));
            // The moved item keeps its _dlc_DocId, so the id from the upload still identifies it.
            Assert.Equal(id, Field("B/C/m.txt", "_dlc_DocId"));
        }

        [Fact]
        public void RenameFile_RenamesAndSetsTitle_ButNotForAnEmptyName()
        {
            string link = Upload("r.txt", "r").Folder;

            // An empty name leaves the file where it is.
            handler.RenameFile(link, "");
            Assert.True(File.Exists(Path.Combine(farm, "dms/Docs/r.txt")));

            handler.RenameFile(link, "s.txt");
            Assert.False(File.Exists(Path.Combine(farm, "dms/Docs/r.txt")));
            // Renaming also sets Title to the new name.
            Assert.Equal("s.txt", Field("s.txt", "Title"));
        }

        [Fact]
        public void DocumentSearch_ReturnsTheVisibleDocumentsHoldingTheWord()
        {
            // There are three documents: a.txt is visible and contains "alpha", b.txt contains
            // "alpha" but has HasDisplayAccess false, and c.txt is visible without the word.
            var docs = new[] { ("a.txt", "alpha one", true), ("b.txt", "two alpha", false), ("c.txt", "beta", true) }
                .Select(d => new Doc { HasDisplayAccess = d.Item3, LatestDocumentControlLog = new DocumentControlLog { DocumentName = d.Item1, Folder = Upload("S/" + d.Item1, d.Item2).Folder } })
                .ToList();
            var search = new DocumentManagementSearch(new JalnetorSharePointSearch());

            Assert.Equal(new[] { docs[0] }, search.DocumentSearch(new Container { Documents = docs }, "alpha"));
            var noFolder = new Doc { HasDisplayAccess = true, LatestDocumentControlLog = new DocumentControlLog { DocumentName = "a.txt" } };
            // A log with no Folder yields nothing, even though a.txt with "alpha" exists.
            Assert.Empty(search.DocumentSearch(new Container { Documents = new[] { noFolder } }, "alpha"));
        }

        private UploadDocumentResult Upload(string path, string text, string level = "ProductPolicy")
        {
            // NoColumn has no column in Docs, so every upload also checks that unknown metadata
            // keys are tolerated.
            var metadata = new Dictionary<string, object> { ["PolicyRef"] = "P-1", ["NoColumn"] = "x" };
            return handler.UploadDocument(Encoding.UTF8.GetBytes(text), Site + "/dms/Docs/" + path, level, metadata);
        }

        private static string Field(string path, string name)
        {
            var file = new Microsoft.SharePoint.Client.ClientContext(Site).Web.GetFileByServerRelativeUrl("/dms/Docs/" + path);
            // An unset field reads back as null, which the upload test expects for a content type
            // the list does not have.
            return (string)file.ListItemAllFields[name];
        }

        /// <summary>
        /// Only LatestDocumentControlLog, HasDisplayAccess and PropertiesChanged carry test values;
        /// the other members return null.
        /// </summary>
        private sealed class Doc : IDocument, IBusinessComponent, IComponentLevelSecurity
        {
            public IDocumentControlLog LatestDocumentControlLog { get; set; }

            public bool? HasDisplayAccess { get; set; }

            public IEnumerable<string> PropertiesChanged { get; set; }

            public IEnumerable<string> DirtyPropertyList => null;

            public object Parent => null;

            public IMetadataDocument GetMetadataDocument() => null;

            public IDocumentControlLog LoadDocumentControlLog() => LatestDocumentControlLog;
        }

        private sealed class Container : IDocumentContainer
        {
            public IEnumerable<IDocument> Documents { get; set; }
        }
    }
}
