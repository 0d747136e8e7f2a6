using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Obrotro.Dmc.Vda.Command
{
    /// <summary>
    /// RAConnectionStringPayload holds the information needed to fetch the RAConnection String in response to a GetRAConnection Command
    /// </summary>
    [DataContract]
    [SuppressMessage("Microsoft.Maintainability", "CA1507:Types should not extend certain base types",
        Justification = "This code is not used anymore, just kept in the source right now")]
    public class GetRAConnectionStringPayload
    {
        /// <summary>
        /// The session whose RA connection string is requested. The result comes back in
        /// GetRAConnectionStringReply.RAConnectionString.
        /// </summary>
        [DataMember]
        public string SessionId { get; set; }
    }
}
