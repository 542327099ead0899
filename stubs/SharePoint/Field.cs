// Stand-in for the SharePoint client library (Microsoft.SharePoint.Client.Field): only named by a
// using alias of JALNETORSharepointHandler; no member is used.
namespace Microsoft.SharePoint.Client
{
    /// <summary>A column of a list.</summary>
    public sealed class Field
    {
        private Field()
        {
        }
    }
}
