namespace Jalnetor.Metadata.Data
{
    /// <summary>
    /// A document record.
    /// </summary>
    public interface IDocumentData
    {
    }
}
