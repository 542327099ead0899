using System.Configuration;
using System.Linq;
using Microsoft.EntityFrameworkCore;

namespace Jalnetor.Metadata.BusinessComponent
{
    /// <summary>
    /// The metadata database (SQLite, connection string MetadataEntities of the .config), with
    /// lazy loading of the navigations.
    /// </summary>
    public class MetadataEntities : DbContext
    {
        /// <summary>Gets or sets the document control logs.</summary>
        public virtual DbSet<DocumentControlLog> DocumentControlLog { get; set; }

        /// <summary>Gets or sets the documents.</summary>
        public virtual DbSet<Document> Document { get; set; }

        /// <summary>Gets or sets the product documents.</summary>
        public virtual DbSet<ProductDocument> ProductDocument { get; set; }

        /// <summary>Gets or sets the accounting company documents.</summary>
        public virtual DbSet<AccCompanyDocument> AccCompanyDocument { get; set; }

        /// <summary>Gets or sets the name usage type documents.</summary>
        public virtual DbSet<NameUsageTypeDocument> NameUsageTypeDocument { get; set; }

        /// <summary>Gets or sets the ledger account documents.</summary>
        public virtual DbSet<LedgerAccountDocument> LedgerAccountDocument { get; set; }

        /// <summary>Gets or sets the document templates.</summary>
        public virtual DbSet<DocumentTemplate> DocumentTemplate { get; set; }

        /// <summary>Gets or sets the batch control logs.</summary>
        public virtual DbSet<BatchControlLog> BatchControlLog { get; set; }

        /// <summary>Gets or sets the error log headers.</summary>
        public virtual DbSet<ErrorLogHeader> ErrorLogHeader { get; set; }

        /// <summary>Gets or sets the error log details.</summary>
        public virtual DbSet<ErrorLogDetail> ErrorLogDetail { get; set; }

        /// <summary>Gets or sets the users.</summary>
        public virtual DbSet<SystemUser> SystemUser { get; set; }

        /// <summary>
        /// Returns the id of the user with the identity, or null when there is none.
        /// </summary>
        public long? GetUserIdByUserIdentity(string userIdentity)
        {
            return SystemUser.Where(u => u.UserIdentity == userIdentity).Select(u => (long?)u.UserID).FirstOrDefault();
        }

        /// <summary>
        /// Opens the database of the MetadataEntities connection string with lazy loading.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseLazyLoadingProxies()
                .UseSqlite(ConfigurationManager.ConnectionStrings["MetadataEntities"].ConnectionString);
        }
    }
}
