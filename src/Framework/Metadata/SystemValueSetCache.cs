using System.Collections.Generic;
using System.Linq;
using Jalnetor.Metadata.BusinessComponent;

namespace Jalnetor.Framework.Metadata
{
    /// <summary>
    /// The system value sets, loaded from the metadata database once per process.
    /// </summary>
    public static class SystemValueSetCache
    {
        private static readonly Dictionary<SystemValueSetCodeEnum, object[]> _Values = new Dictionary<SystemValueSetCodeEnum, object[]>();

        /// <summary>
        /// Returns the values of the set; the document templates for DocumentTemplate.
        /// </summary>
        public static IEnumerable<T> GetSystemValues<T>(SystemValueSetCodeEnum code)
        {
            lock (_Values)
            {
                if (!_Values.TryGetValue(code, out var values))
                {
                    using (var metadata = MetadataEntitiesFactory.GetMetadataEntities())
                    {
                        values = metadata.DocumentTemplate.ToArray();
                    }

                    _Values[code] = values;
                }

                return values.Cast<T>();
            }
        }
    }
}
