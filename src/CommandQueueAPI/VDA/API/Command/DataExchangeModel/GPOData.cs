using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Obrotro.Dmc.Vda.Command
{
    /// <summary>
    /// GPOData id the serializable class containing the GPO's Id, Name, Time, Description and ErrorCode
    /// </summary>
    [DataContract]
    [SuppressMessage("Microsoft.Maintainability", "CA1507:Types should not extend certain base types",
        Justification = "This code is not used anymore, just kept in the source right now")]
    [SuppressMessage("Microsoft.Interoperability", "CA1405:COM visible type extends a CLS non-compliant type",
        Justification = "This type is serialized over the network and so can be accessed from anywhere.")]
    public class GPOData
    {
        /// <summary>
        /// The CSE Name of the group policy
        /// </summary>
        [DataMember]
        public string CseName { get; set; }

        /// <summary>
        /// The Id of the group policy
        /// </summary>
        [DataMember]
        public uint Id { get; set; }

        /// <summary>
        /// The execution time of the group policy
        /// </summary>
        [DataMember]
        public uint Time { get; set; }

        /// <summary>
        /// The description of the group policy(name of the policy)
        /// </summary>
        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// The ErrorCode of the group policy
        /// </summary>
        [DataMember]
        public uint ErrorCode { get; set; }

        /// <summary>
        /// The type of the group policy (Machine or User)
        /// </summary>
        [DataMember]
        public CSEState State { get; set; }
    }

    /// <summary>
    /// GPODataReply holds the GPOData initial information and the group policies from GPO Data
    /// </summary>
    [DataContract]
    [SuppressMessage("Microsoft.Maintainability", "CA1507:Types should not extend certain base types",
        Justification = "This code is not used anymore, just kept in the source right now")]
    public class GPODataReply
    {
        /// <summary>
        /// The Collection of group policies
        /// </summary>
        [DataMember]
        public System.Collections.ObjectModel.Collection<GPOData> Policies { get; set; }

        /// <summary>
        /// The UserName of the Header
        /// </summary>
        [DataMember]
        public string UserName { get; set; }  

        /// <summary>
        /// The DataState of the collection.
        /// </summary>
        [DataMember]
        public GPODataState DataState { get; set; }
    }
}
