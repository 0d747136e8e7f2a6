using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Obrotro.Dmc.Vda.Command
{
    /// <summary>
    /// HdxProtocolReply holds the HDX protocol value of a session
    /// </summary>
    [DataContract]
    [SuppressMessage("Microsoft.Maintainability", "CA1507:Types should not extend certain base types",
        Justification = "This code is not used anymore, just kept in the source right now")]
    public class HdxProtocolReply
    {
        /// <summary>
        /// The HDX protocol value of the requested session, carried as a string and not parsed
        /// here.
        /// </summary>
        [DataMember]
        public string HdxProtocolValue { get; set; }
    }
}
