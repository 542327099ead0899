namespace Jalnetor.Metadata.BusinessComponent
{
    /// <summary>
    /// Opens the metadata database, creating its schema on first use.
    /// </summary>
    public static class MetadataEntitiesFactory
    {
        private static readonly object _Lock = new object();
        private static bool _Created;

        /// <summary>
        /// Returns a new context of the metadata database.
        /// </summary>
        public static MetadataEntities GetMetadataEntities()
        {
            var metadata = new MetadataEntities();
            lock (_Lock)
            {
                if (!_Created)
                {
                    metadata.Database.EnsureCreated();
                    _Created = true;
                }
            }

            return metadata;
        }
    }
}
