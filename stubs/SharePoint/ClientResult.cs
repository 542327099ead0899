// Stand-in for the SharePoint client library (Microsoft.SharePoint.Client.ClientResult).
namespace Microsoft.SharePoint.Client
{
    /// <summary>The result of a call.</summary>
    public sealed class ClientResult<T>
    {
        internal ClientResult(T value)
        {
            Value = value;
        }

        /// <summary>Gets the value.</summary>
        public T Value { get; }
    }
}
