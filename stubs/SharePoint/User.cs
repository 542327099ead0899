// Stand-in for the SharePoint client library (Microsoft.SharePoint.Client.User).
namespace Microsoft.SharePoint.Client
{
    /// <summary>A user of a web; stored in a field as its logon name.</summary>
    public sealed class User
    {
        internal User(string loginName)
        {
            LoginName = loginName;
        }

        internal string LoginName { get; }
    }
}
