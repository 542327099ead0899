namespace Jalnetor.Framework.Configuration
{
    /// <summary>
    /// Gives access to the calling program's configuration.
    /// </summary>
    public static class ConfigurationFactory
    {
        /// <summary>
        /// Gets the configuration of the calling program's .config file.
        /// </summary>
        public static JalnetorConfiguration ConfigurationManager { get; } = new JalnetorConfiguration();
    }
}
