using System;
using System.Security.Claims;
using System.Threading;

namespace Jalnetor.Framework
{
    /// <summary>
    /// Gives the identity that the current call runs under.
    /// </summary>
    public static class JalnetorIdentity
    {
        /// <summary>
        /// Returns the caller's principal identity when it is a claims identity, otherwise the
        /// identity of the user that runs the process.
        /// </summary>
        public static ClaimsIdentity GetCurrentIdentity()
        {
            if (Thread.CurrentPrincipal?.Identity is ClaimsIdentity identity)
            {
                return identity;
            }

            return new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, Environment.UserName) }, "Process");
        }
    }
}
