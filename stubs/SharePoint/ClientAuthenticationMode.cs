// Stand-in for the SharePoint client library (Microsoft.SharePoint.Client.ClientAuthenticationMode).
namespace Microsoft.SharePoint.Client
{
    /// <summary>How a context signs in.</summary>
    public enum ClientAuthenticationMode
    {
        /// <summary>With the context's credentials.</summary>
        Default = 0
    }
}
