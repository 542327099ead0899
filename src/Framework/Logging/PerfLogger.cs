using System;
using System.Diagnostics;

namespace Jalnetor.Framework.Logging
{
    /// <summary>
    /// Logs at debug level how long the block that it is disposed at the end of took.
    /// </summary>
    public sealed class PerfLogger : IDisposable
    {
        private readonly ILogger _Logger;
        private readonly string _Operation;
        private readonly Stopwatch _Watch = Stopwatch.StartNew();

        /// <summary>
        /// Starts timing the named operation of the given type.
        /// </summary>
        public PerfLogger(Type type, string operation)
        {
            _Logger = LoggerFactory.GetLogger(type);
            _Operation = operation;
        }

        /// <summary>
        /// Logs the elapsed time.
        /// </summary>
        public void Dispose()
        {
            if (_Logger.IsDebugEnabled)
            {
                _Logger.Debug($"{_Operation} took {_Watch.ElapsedMilliseconds} ms");
            }
        }
    }
}
