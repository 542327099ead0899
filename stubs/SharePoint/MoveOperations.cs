// Stand-in for the SharePoint client library (Microsoft.SharePoint.Client.MoveOperations).
using System;

namespace Microsoft.SharePoint.Client
{
    /// <summary>Options of File.MoveTo.</summary>
    [Flags]
    public enum MoveOperations
    {
        /// <summary>Replace a file at the destination.</summary>
        Overwrite = 1
    }
}
