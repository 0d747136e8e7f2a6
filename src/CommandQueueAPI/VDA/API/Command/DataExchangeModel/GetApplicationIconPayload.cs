using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Obrotro.Dmc.Vda.Command
{
    /// <summary>
    /// The ApplicationIconPayload holds the information needed to retrieve application icons for a specific set of running applications
    /// </summary>
    [DataContract]
    [SuppressMessage("Microsoft.Maintainability", "CA1507:Types should not extend certain base types",
        Justification = "This code is not used anymore, just kept in the source right now")]
    public class GetApplicationIconPayload
    {
        /// <summary>
        /// The Identifier of the application that for which the connected user would like to get the icon.
        /// </summary>
        [DataMember]
        public ulong ApplicationId { get; set; }

        /// <summary>
        /// The session id of the application
        /// </summary>
        [DataMember]
        public string SessionId { get; set; }
    }

}
