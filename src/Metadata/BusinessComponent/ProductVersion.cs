namespace Jalnetor.Metadata.BusinessComponent
{
    /// <summary>
    /// A version of a product.
    /// </summary>
    public class ProductVersion
    {
        /// <summary>Gets or sets the id.</summary>
        public long ProductVersionID { get; set; }

        /// <summary>Gets or sets the product code.</summary>
        public string ProductCode { get; set; }
    }
}
