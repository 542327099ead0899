using System;
using Jalnetor.Framework.Configuration;

namespace Jalnetor.Framework.Logging
{
    /// <summary>
    /// Creates the loggers; the level comes from the LogLevel appSetting (Debug, Info or Error,
    /// Error when not set) and the lines go to standard error.
    /// </summary>
    public static class LoggerFactory
    {
        /// <summary>
        /// Returns the logger for the given type.
        /// </summary>
        public static ILogger GetLogger(Type type)
        {
            string setting = ConfigurationFactory.ConfigurationManager.AppSettings["LogLevel"];
            int level = string.Equals(setting, "Debug", StringComparison.OrdinalIgnoreCase) ? 0
                : string.Equals(setting, "Info", StringComparison.OrdinalIgnoreCase) ? 1 : 2;
            return new StandardErrorLogger(type.FullName, level);
        }

        /// <summary>
        /// Writes the enabled levels to standard error.
        /// </summary>
        private class StandardErrorLogger : ILogger
        {
            private readonly string _Name;
            private readonly int _Level;

            public StandardErrorLogger(string name, int level)
            {
                _Name = name;
                _Level = level;
            }

            public bool IsDebugEnabled => _Level <= 0;

            public bool IsInfoEnabled => _Level <= 1;

            public bool IsErrorEnabled => true;

            public void Debug(object message)
            {
                Write(IsDebugEnabled, "DEBUG", message);
            }

            public void Info(object message)
            {
                Write(IsInfoEnabled, "INFO", message);
            }

            public void Error(object message)
            {
                Write(IsErrorEnabled, "ERROR", message);
            }

            private void Write(bool enabled, string level, object message)
            {
                if (enabled)
                {
                    Console.Error.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {_Name} - {message}");
                }
            }
        }
    }
}
