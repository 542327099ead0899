using System;
using System.Net;
using System.IO;
using System.Security;
using System.Text;
using Jalnetor.Framework.Logging;

namespace Jalnetor.Framework.DPService
{
    /// <summary>
    /// Sends the job complete message to the client
    /// </summary>
    public sealed class DPMessageJobComplete
    {
        private static readonly ILogger _Logger = LoggerFactory.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private string _EndpointAddress;
        private string _Message;
        private Int64 _RequestID;
        private bool _Success;

        /// <summary>
        /// Initialize a new instance of the Job Complete Message
        /// </summary>
        /// <param name="endpointAddress">The address to send the message to</param>
        /// <param name="errorMessage">The error message</param>
        /// <param name="requestID">The unique request identifier</param>
        /// <param name="success">Indicates whether the process was successful</param>
        public DPMessageJobComplete(string endpointAddress, string errorMessage, Int64 requestID, bool success)
        {
            _EndpointAddress = endpointAddress;
            _Message = errorMessage;
            _RequestID = requestID;
            _Success = success;
        }

        /// <summary>
        /// Gets or sets EndpointAddress.
        /// </summary>
        /// <value>The Endpoint Address</value>
        public string EndpointAddress
        {
            get { return _EndpointAddress; }
            set { _EndpointAddress = value; }
        }

        /// <summary>
        /// Gets or sets Message.
        /// </summary>
        /// <value>The Message</value>
        public string Message
        {
            get { return _Message; }
            set { _Message = value; }
        }

        /// <summary>
        /// Gets or sets RequestID.
        /// </summary>
        /// <value>The RequestID</value>
        public Int64 RequestID
        {
            get { return _RequestID; }
            set { _RequestID = value; }
        }

        /// <summary>
        /// Gets or sets Success.
        /// </summary>
        /// <value>The Success</value>
        public bool Success
        {
            get { return _Success; }
            set { _Success = value; }
        }

        /// <summary>
        /// Sends the Job Complete Message
        /// </summary>
        public void Send()
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(EndpointAddress);
                // The quoted value is the SOAP 1.1 action header, matching the SOAP 1.1 envelope
                // below.
                request.Headers.Add(@"SOAPAction", "\"http://tempuri.org/JobComplete\"");
                request.ContentType = "text/xml;charset=\"utf-8\"";
                request.Accept = "text/xml";
                request.Method = "POST";

                StringBuilder sb = new StringBuilder();
                // The whitespace between elements is literal text in the body; the receiver has to
                // tolerate it.
                sb.Append("<soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">\r\n\t\t\t\t\t\t\t\t\t\t<soap:Body>\r\n\t\t\t\t\t\t\t\t\t\t<JobComplete xmlns=\"http://tempuri.org/\">\r\n\t\t\t\t\t\t\t\t\t\t<documentRequestID>");
                sb.Append(RequestID);
                sb.Append("</documentRequestID><success>");
                // bool.ToString gives "True" or "False", but xsd:boolean only accepts lowercase
                // "true" or "false".
                sb.Append(Success.ToString().ToLower());
                sb.Append("</success><message>");
                // Escapes <, >, &, quotes and apostrophes so the message cannot break the XML. A
                // null Message appends nothing, leaving an empty message element.
                sb.Append(SecurityElement.Escape(Message));
                sb.Append("</message></JobComplete></soap:Body></soap:Envelope>");

                using (Stream stream = request.GetRequestStream())
                {
                    // Disposing the writer flushes the body and closes the request stream, which
                    // must happen before GetResponse is called.
                    using (StreamWriter sw = new StreamWriter(stream))
                    {
                        sw.Write(sb.ToString());
                    }
                }

                // The response is requested only to complete the call and surface HTTP errors as
                // exceptions; its body is ignored and disposed at once.
                using (WebResponse response = request.GetResponse())
                {
                }
            }
            catch (Exception ex)
            {
                // Every failure, including a null or malformed EndpointAddress, is logged and
                // swallowed, so the caller never learns whether the notification arrived.
                _Logger.Error(ex);
            }
        }
    }
}
