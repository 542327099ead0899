using System;

namespace Jalnetor.Framework.Utils
{
    /// <summary>
    /// Date and time helpers.
    /// </summary>
    public static class DateTimeUtils
    {
        /// <summary>
        /// Returns the current local date and time.
        /// </summary>
        public static DateTime GetDateTimeNow()
        {
            return DateTime.Now;
        }
    }
}
