namespace Jalnetor.Metadata.BusinessComponent
{
    /// <summary>
    /// A document generation engine.
    /// </summary>
    public class DocumentProductionEngine
    {
        /// <summary>Gets or sets the id.</summary>
        public long DocumentProductionEngineID { get; set; }

        /// <summary>Gets or sets the engine info XML (its HandlerName).</summary>
        public string GenerationEngineInfo { get; set; }

        /// <summary>Gets or sets the engine's own settings XML.</summary>
        public string XmlExternalEngineInfo { get; set; }
    }
}
