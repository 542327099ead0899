using System.Collections.Generic;

namespace Jalnetor.Framework.Entity
{
    /// <summary>
    /// A business object that tracks its changes.
    /// </summary>
    public interface IBusinessComponent
    {
        /// <summary>
        /// Gets the names of the properties changed since the object was loaded.
        /// </summary>
        IEnumerable<string> PropertiesChanged { get; }

        /// <summary>
        /// Gets the names of the properties not yet saved.
        /// </summary>
        IEnumerable<string> DirtyPropertyList { get; }
    }
}
