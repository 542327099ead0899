namespace Jalnetor.Metadata.BusinessComponent
{
    /// <summary>
    /// A plug-in, named by its ObjectFactory registration.
    /// </summary>
    public class ProcessHandler
    {
        /// <summary>Gets or sets the id.</summary>
        public long ProcessHandlerID { get; set; }

        /// <summary>Gets or sets the registration name.</summary>
        public string ExternalReference { get; set; }
    }
}
