using System.Collections.Generic;

namespace Jalnetor.Framework.Common
{
    /// <summary>
    /// A business object that holds documents.
    /// </summary>
    public interface IDocumentContainer
    {
        /// <summary>
        /// Gets the documents.
        /// </summary>
        IEnumerable<IDocument> Documents { get; }
    }
}
