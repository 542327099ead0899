// Stand-in for the SharePoint client library (Microsoft.SharePoint.Client.ContentType).
namespace Microsoft.SharePoint.Client
{
    /// <summary>A content type of a library.</summary>
    public sealed class ContentType
    {
        internal ContentType(string id, string name)
        {
            Id = id;
            Name = name;
        }

        /// <summary>Gets the id (the value of an item's ContentTypeId field).</summary>
        public string Id { get; }

        /// <summary>Gets the name.</summary>
        public string Name { get; }
    }
}
