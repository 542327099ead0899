/*
 * Carries per-document logging and notification settings as a WCF data contract. Because the class
 * has the DataContract attribute, only members marked DataMember are serialized, so a new property
 * added without that attribute would not cross the wire.
 */
using System.Runtime.Serialization;
using Jalnetor.Metadata.Data.Enums;

namespace Jalnetor.Framework.DPService
{
    [DataContract]
    public class DocumentLogInfo
    {
        [DataMember]
        public bool IsPreparationNotifiedByEmail{ get; set; }
        [DataMember]
        public bool IsTaskCreatedOnPreparation { get; set; }
        [DataMember]
        public bool IsCreationNotifiedByEmail { get; set; }
        [DataMember]
        public bool IsEmailSentAutomaticallyOnCreation { get; set; }
        [DataMember]
        public string UrlReplyAddress { get; set; }
        [DataMember]
        public string DocumentName { get; set; }
        [DataMember]
        public string Folder { get; set; }
        [DataMember]
        public long CreationEventID { get; set; }
        [DataMember]
        public long ClaimDetailID { get; set; }
        [DataMember]
        public long TaskInitialUserID { get; set; }
        [DataMember]
        public long DistributionEventID { get; set; }
        [DataMember]
        public StaticValues.DocumentStatus DocumentStatus { get; set; }
        [DataMember]
        public StaticValues.DocumentLevel DocumentLevel { get; set; }
        /// <summary>
        /// Nullable, so a document with no trigger type serializes as an explicit nil rather than
        /// as a default enum value.
        /// </summary>
        [DataMember]
        public StaticValues.CreationEventTriggerType? CreationEventTriggerType { get; set; }
        [DataMember]
        public string NextMetadataDocumentReference { get; set; }
    }
}
