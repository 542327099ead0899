using System;

namespace Jalnetor.Framework.Validation
{
    /// <summary>
    /// Checks method arguments.
    /// </summary>
    public static class ArgumentCheck
    {
        /// <summary>
        /// Throws ArgumentNullException when the value is null.
        /// </summary>
        public static void ArgumentNullCheck(object value, string name)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }

        /// <summary>
        /// Throws ArgumentException when the value is 0.
        /// </summary>
        public static void ArgumentZeroCheck(long value, string name)
        {
            if (value == 0)
            {
                throw new ArgumentException($"{name} must not be 0.", name);
            }
        }
    }
}
