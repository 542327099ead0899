namespace Jalnetor.Metadata.Data
{
    /// <summary>
    /// The levels of the documents by what they belong to; the stored values are those of
    /// StaticValues.DocumentLevel.
    /// </summary>
    public enum DocumentLevel
    {
        /// <summary>
        /// A header (policy header) document.
        /// </summary>
        Header = 1,

        /// <summary>
        /// A risk document.
        /// </summary>
        Risk = 2,

        /// <summary>
        /// A policy document.
        /// </summary>
        Policy = 3,

        /// <summary>
        /// An allocation group document.
        /// </summary>
        AllocationGroup = 4,

        /// <summary>
        /// A journal document.
        /// </summary>
        Journal = 5,

        /// <summary>
        /// A name document.
        /// </summary>
        Name = 6
    }
}
