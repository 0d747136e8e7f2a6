/*
 * Carries the user name for which group-policy data is requested, as a plain serializable class
 * with no other state.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Obrotro.Dmc.Vda.Command
{
    /// <summary>
    /// GPODataPayload holds the GPO information needed to capture the group policies
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1507:Types should not extend certain base types",
        Justification = "This code is not used anymore, just kept in the source right now")]
    [SuppressMessage("Microsoft.Interoperability", "CA1405:COM visible type extends a CLS non-compliant type",
        Justification = "This type is serialized over the network and so can be accessed from anywhere.")]
    public class GPODataPayload
    {
        /// <summary>
        /// This is the request's only property; GPODataReply carries a UserName property of the
        /// same name.
        /// </summary>
        [DataMember]
        public string UserName { get; set; }
    }
}
