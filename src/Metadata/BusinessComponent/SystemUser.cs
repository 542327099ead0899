namespace Jalnetor.Metadata.BusinessComponent
{
    /// <summary>
    /// A user of the system.
    /// </summary>
    public class SystemUser
    {
        /// <summary>Gets or sets the id.</summary>
        [System.ComponentModel.DataAnnotations.Key]
        public long UserID { get; set; }

        /// <summary>Gets or sets the identity (login name).</summary>
        public string UserIdentity { get; set; }
    }
}
