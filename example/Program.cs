/*
 * Seeds a non-interactive policy-letter document control log, with its template and production
 * engine, into the metadata database. It then has DPRequestHandler produce it and reads the log
 * back to print its status, name, folder and size. The log must be saved first, because saving
 * assigns the DocumentControlLogID that ProcessDocument receives. When a folder was recorded, the
 * registered IDocumentManagementHandler returns the stored document and its text is printed.
 */
using System;
using System.IO;
using System.Linq;
using Jalnetor.Framework.Common;
using Jalnetor.Framework.DPService;
using Jalnetor.Metadata.BusinessComponent;
using Jalnetor.Metadata.Data.Enums;

// Plays the calling service: seeds a policy letter in the metadata database, has the library
// produce it, and shows what the library recorded and stored.
const string reference = "POL-2026-0001";
Directory.CreateDirectory("templates");
// The file name matches ExternalTemplateName and the directory matches TemplateFolder in the
// engine info below.
File.WriteAllText(Path.Combine("templates", "PolicyLetter"), "Policy {HeaderReference}\nDocument type {DocumentTypeCode}, control log {DocumentControlLogID}\n");

var template = new DocumentTemplate
{
    Code = "POLICYLETTER",
    DocumentGenerationType = (short)StaticValues.DocumentGenerationType.NonInteractive,
    ExternalTemplateName = "PolicyLetter",
    FileType = 1,
    DocumentProductionEngine = new DocumentProductionEngine
    {
        GenerationEngineInfo = "<HandlerName>TemplateRenderer</HandlerName>",
        XmlExternalEngineInfo = "<EngineInfo><TemplateFolder>templates</TemplateFolder><OutputFile>[OutputPathAndFileName]</OutputFile></EngineInfo>"
    },
    // The file system store takes <directory>\<folder>/<file>.
    XmlExternalEngineAdditionalInfo = @"<EngineInfo><OverrideParameters><OutputPathAndFileName>D:\dms\Policies/<Parameter>headerreference</Parameter>-<Parameter>documentcontrollogid</Parameter>.txt</OutputPathAndFileName></OverrideParameters></EngineInfo>",
    DocumentTemplateVersions = { new DocumentTemplateVersion { IsLatestVersion = true, DocumentTemplateFields = { new DocumentTemplateField { ConfigurableFieldID = 6111, DefaultValue = "LTR" } } } }
};
var log = new DocumentControlLog
{
    Document = new Document { ProductDocument = new ProductDocument { DocumentLevel = (short)StaticValues.DocumentLevel.ProductLineOfBusiness, DocumentTemplate = template } },
    BatchControlLog = new BatchControlLog(),
    CreatedTime = DateTime.Now
};
using (var metadata = MetadataEntitiesFactory.GetMetadataEntities())
{
    metadata.Add(log);
    // SaveChanges fills log.DocumentControlLogID, which is then handed to ProcessDocument.
    metadata.SaveChanges();
}

DPRequestHandler.ProcessDocument(log.DocumentControlLogID, reference, null);

// A new context queries the database, so the row shows what production wrote rather than the copy
// saved above.
using (var metadata = MetadataEntitiesFactory.GetMetadataEntities())
{
    var result = metadata.DocumentControlLog.Single(l => l.DocumentControlLogID == log.DocumentControlLogID);
    Console.WriteLine($"Status:   {(StaticValues.DocumentStatus)result.DocumentStatus}");
    Console.WriteLine($"Document: {result.DocumentName}");
    Console.WriteLine($"Folder:   {result.Folder}");
    Console.WriteLine($"Size:     {result.FileSize} KB");
    // Retrieval is skipped when no folder was recorded on the log.
    if (result.Folder != null)
    {
        // The reader disposes the store's stream.
        using (var stored = new StreamReader(ObjectFactory.Resolve<IDocumentManagementHandler>().GetDocument(result.Folder)))
        {
            Console.Write(stored.ReadToEnd());
        }
    }
}
