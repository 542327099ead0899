namespace Jalnetor.Framework.Logging
{
    /// <summary>
    /// Writes log messages at the debug, info and error levels.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Gets whether debug messages are written.
        /// </summary>
        bool IsDebugEnabled { get; }

        /// <summary>
        /// Gets whether info messages are written.
        /// </summary>
        bool IsInfoEnabled { get; }

        /// <summary>
        /// Gets whether error messages are written.
        /// </summary>
        bool IsErrorEnabled { get; }

        /// <summary>
        /// Writes a debug message.
        /// </summary>
        void Debug(object message);

        /// <summary>
        /// Writes an info message.
        /// </summary>
        void Info(object message);

        /// <summary>
        /// Writes an error message.
        /// </summary>
        void Error(object message);
    }
}
