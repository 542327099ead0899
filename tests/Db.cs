using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Jalnetor.Metadata.BusinessComponent;
using Microsoft.EntityFrameworkCore;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Jalnetor.Framework.DPService.Tests
{
    /// <summary>
    /// The test metadata database (metadata-tests.db, made anew for each run) and its rows.
    /// </summary>
    internal static class Db
    {
        [ModuleInitializer]
        internal static void Reset()
        {
            AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", typeof(Db).Assembly.Location + ".config");
            File.Delete("metadata-tests.db");
        }

        /// <summary>Saves the entity with all that it refers to.</summary>
        public static T Add<T>(T entity) where T : class
        {
            using (var metadata = MetadataEntitiesFactory.GetMetadataEntities())
            {
                metadata.Add(entity);
                metadata.SaveChanges();
            }

            return entity;
        }

        /// <summary>Reads the control log back.</summary>
        public static DocumentControlLog Log(long id)
        {
            using (var metadata = MetadataEntitiesFactory.GetMetadataEntities())
            {
                return metadata.DocumentControlLog.AsNoTracking().Single(log => log.DocumentControlLogID == id);
            }
        }

        /// <summary>A non-interactive product template with the given engine info and a type code.</summary>
        public static DocumentTemplate Template(string generationEngineInfo, string xmlExternalEngineInfo = null)
        {
            return new DocumentTemplate
            {
                Code = "T" + Guid.NewGuid().ToString("N"),
                DocumentGenerationType = 2,
                ExternalTemplateName = "Letter",
                FileType = 1,
                DocumentProductionEngine = generationEngineInfo == null ? null : new DocumentProductionEngine { GenerationEngineInfo = generationEngineInfo, XmlExternalEngineInfo = xmlExternalEngineInfo },
                DocumentTemplateVersions = { new DocumentTemplateVersion { IsLatestVersion = true, DocumentTemplateFields = { new DocumentTemplateField { ConfigurableFieldID = 6111, DefaultValue = "LTR" } } } }
            };
        }

        /// <summary>A control log in a new batch for a new document at product level 1 of the template.</summary>
        public static DocumentControlLog ProductLog(DocumentTemplate template, Action<Document> configure = null)
        {
            var document = new Document { ProductDocument = new ProductDocument { DocumentLevel = 1, DocumentTemplate = template, ProductVersion = new ProductVersion { ProductCode = "MOTOR" } } };
            configure?.Invoke(document);
            return Add(new DocumentControlLog { Document = document, BatchControlLog = new BatchControlLog(), CreatedTime = DateTime.Now });
        }
    }
}
