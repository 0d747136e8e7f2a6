using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Obrotro.Dmc.Vda.Command
{
    /// <summary>
    /// StartupMetricsPayload holds the information needed to capture the startup metrics
    /// </summary>
    [DataContract]
    [SuppressMessage("Microsoft.Maintainability", "CA1507:Types should not extend certain base types",
        Justification = "This code is not used anymore, just kept in the source right now")]
    public class StartupMetricsPayload
    {
        /// <summary>
        /// The session whose startup metrics are requested. The answer comes back as a
        /// StartupMetricsReply.
        /// </summary>
        [DataMember]
        public string SessionId { get; set; }
    }

}
