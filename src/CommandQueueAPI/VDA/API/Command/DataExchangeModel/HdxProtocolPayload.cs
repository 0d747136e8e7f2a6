using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Obrotro.Dmc.Vda.Command
{
    /// <summary>
    /// HdxProtocolPayload holds the information needed to capture the HDX protocol value
    /// </summary>
    [DataContract]
    public class HdxProtocolPayload
    {
        /// <summary>
        /// The session whose HDX protocol value is requested.
        /// </summary>
        [DataMember]
        public string SessionId { get; set; }
    }

}
