namespace Jalnetor.Framework.Metadata
{
    /// <summary>
    /// The system value sets.
    /// </summary>
    public enum SystemValueSetCodeEnum
    {
        /// <summary>
        /// The document templates.
        /// </summary>
        DocumentTemplate
    }
}
