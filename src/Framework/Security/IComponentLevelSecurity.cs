namespace Jalnetor.Framework.Security
{
    /// <summary>
    /// A business object whose access is granted per component.
    /// </summary>
    public interface IComponentLevelSecurity
    {
        /// <summary>
        /// Gets whether the current user may see the object.
        /// </summary>
        bool? HasDisplayAccess { get; }
    }
}
