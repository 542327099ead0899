using System.Runtime.Serialization;

namespace Jalnetor.Framework.DPService
{
    /// <summary>
    /// This class is used to expose an exception of type DPFaultException to the client.
    /// This class exposes a set of fields to provide additional info  about the error that has occured on the server
    /// </summary>
    [DataContract]

    public class DPFaultException
    {

        /// <summary>
        /// Backing fields for the data contract members below; only the public properties are
        /// serialized.
        /// </summary>
        private int _ErrorId;

        private string _Description;

        private string _DetailedInformation;


        /// <summary>
        /// Gets or sets the ErrorId, for the error that has occured on the server.
        /// </summary>
        /// <value>The ErrorId for the error that has occured on the server.</value>
        [DataMember]
        public int ErrorId
        {
            get { return _ErrorId; }
            set { _ErrorId = value; }
        }

        /// <summary>
        /// Gets or sets the Description, for the error that has occured on the server.
        /// </summary>
        /// <value>The Description for the error that has occured on the server.</value>
        [DataMember]
        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }


        /// <summary>
        /// Gets or sets the DetailedInformation, for the error that has occured on the server.
        /// </summary>
        /// <value>The DetailedInformation for the error that has occured on the server.</value>
        [DataMember]
        public string DetailedInformation
        {
            get { return _DetailedInformation; }
            set { _DetailedInformation = value; }
        }
    }
}
