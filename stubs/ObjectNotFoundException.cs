// Stand-in: replaces System.Data.ObjectNotFoundException of the .NET Framework, which .NET lacks.
namespace System.Data
{
    /// <summary>
    /// Thrown when an expected object, such as a configuration section, is not found.
    /// </summary>
    public class ObjectNotFoundException : Exception
    {
        /// <summary>
        /// Creates the exception with its message.
        /// </summary>
        public ObjectNotFoundException(string message) : base(message)
        {
        }
    }
}
