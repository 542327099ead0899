namespace Jalnetor.Framework.Common.DocumentProduction
{
    /// <summary>
    /// A document kept in a document store.
    /// </summary>
    public class ExternalDocument
    {
    }
}
