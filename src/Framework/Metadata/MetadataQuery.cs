/*
 * Returns the process handler's external reference for a metadata document by choosing, from the
 * level, the table that holds documents of that level, then finding the row by id. Unknown levels
 * give null.
 */
using System.Linq;
using Jalnetor.Metadata.BusinessComponent;
using StaticLevel = Jalnetor.Metadata.Data.Enums.StaticValues.DocumentLevel;

namespace Jalnetor.Framework.Metadata
{
    /// <summary>
    /// Queries of the metadata database.
    /// </summary>
    public class MetadataQuery : IMetadataQuery
    {
        /// <summary>
        /// Returns the external reference of the process handler of the metadata document's
        /// template, or null when it has none.
        /// </summary>
        public string GetDocumentTemplateProcessHandlerExternalReference(long metadataDocumentId, short documentLevel)
        {
            // Each call opens its own context and disposes it before returning, so only a plain
            // string leaves the method.
            using (var metadata = MetadataEntitiesFactory.GetMetadataEntities())
            {
                // A level value that matches no case falls to default and yields null.
                switch ((StaticLevel)documentLevel)
                {
                    case StaticLevel.ProductLineOfBusiness:
                    case StaticLevel.ProductClaimType:
                    case StaticLevel.ProductPolicy:
                        // The projection runs in the query, so only the reference is read;
                        // FirstOrDefault gives null when no row has the id.
                        return metadata.ProductDocument.Where(d => d.ProductDocumentID == metadataDocumentId).Select(d => d.DocumentTemplate.ProcessHandler.ExternalReference).FirstOrDefault();
                    case StaticLevel.AccountingCompany:
                    case StaticLevel.AccountingCompanyOperation:
                        // Both accounting levels share this table, whose template navigation is
                        // InternalDocumentTemplate.
                        return metadata.AccCompanyDocument.Where(d => d.AccCompanyDocumentID == metadataDocumentId).Select(d => d.InternalDocumentTemplate.ProcessHandler.ExternalReference).FirstOrDefault();
                    case StaticLevel.NameUsageType:
                        return metadata.NameUsageTypeDocument.Where(d => d.NameUsageTypeDocumentID == metadataDocumentId).Select(d => d.InternalDocumentTemplate.ProcessHandler.ExternalReference).FirstOrDefault();
                    case StaticLevel.LedgerAccount:
                    case StaticLevel.LedgerAccountBucket:
                        return metadata.LedgerAccountDocument.Where(d => d.LedgerAccountDocumentID == metadataDocumentId).Select(d => d.InternalDocumentTemplate.ProcessHandler.ExternalReference).FirstOrDefault();
                    default:
                        return null;
                }
            }
        }
    }
}
