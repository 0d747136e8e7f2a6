using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Obrotro.Dmc.Vda.Command
{
    /// <summary>
    /// GetApplicationIconReply holds the application icons for a given GetApplicationIconPayload request
    /// </summary>
    [DataContract]
    [SuppressMessage("Microsoft.Maintainability", "CA1507:Types should not extend certain base types",
        Justification = "This code is not used anymore, just kept in the source right now")]
    public class GetApplicationIconReply
    {
        /// <summary>
        /// The application icon in form of a byte array
        /// </summary>
        [DataMember]
        public byte[] Icon { get; set; }
    }
}
