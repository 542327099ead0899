using System.Collections.Generic;
using System.Xml;

namespace Jalnetor.Framework.Common
{
    /// <summary>
    /// Collects the data XML of a document.
    /// </summary>
    public interface IDataCollection
    {
        /// <summary>
        /// Returns the data of the document that the context describes.
        /// </summary>
        XmlElement GetData(IDictionary<string, object> contextData);
    }
}
