using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Obrotro.Dmc.Vda.Command
{
    /// <summary>
    /// ProfilePayload holds the information needed to provision a shadowsession in response to a ProfileLoad Command
    /// </summary>
    [DataContract]
    [SuppressMessage("Microsoft.Maintainability", "CA1507:Types should not extend certain base types",
        Justification = "This code is not used anymore, just kept in the source right now")]
    public class ProfileLoadPayload
    {
        /// <summary>
        /// The session whose profile load data is requested. The answer comes back as a
        /// ProfileLoadReply.
        /// </summary>
        [DataMember]
        public string SessionId { get; set; }
    }

}
