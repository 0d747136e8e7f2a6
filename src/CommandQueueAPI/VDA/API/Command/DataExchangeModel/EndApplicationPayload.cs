using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Obrotro.Dmc.Vda.Command
{
    /// <summary>
    /// EndApplication id the payload sent out to the Broker.  It has enough information for the Broker to make a decision of either sending a command or not
    /// </summary>
    [DataContract]
    [SuppressMessage("Microsoft.Maintainability", "CA1507:Types should not extend certain base types",
        Justification = "This code is not used anymore, just kept in the source right now")]
    public class EndApplicationPayload
    {
        /// <summary>
        /// Grab the Application window handle
        /// </summary>
        [DataMember]
        public ulong ApplicationId { get; set; }
        
        /// <summary>
        /// The session id of the application
        /// </summary>
        [DataMember]
        public string SessionId { get; set; }
    }


    /// <summary>
    /// EndApplicationRely will capture the result of a terminate application operation.  The only result is known by the error code
    /// </summary>
    [DataContract]
    [SuppressMessage("Microsoft.Maintainability", "CA1507:Types should not extend certain base types",
        Justification = "This code is not used anymore, just kept in the source right now")]
    public class EndApplicationReply
    {
        /// <summary>
        /// get or set the error code of the operation
        /// </summary>
        [DataMember]
        public int ErrorCode { get; set; }
    }
}
