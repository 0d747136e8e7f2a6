/*
 * Describes one running process as a data contract: DataContractSerializer writes only the
 * [DataMember] properties below, each as an element named after its property.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Obrotro.Dmc.Vda.Command
{
    /// <summary>
    /// RunningApplicationsProcess id the serializabble class containing all the information about one single running process
    /// </summary>
    [DataContract]
    [SuppressMessage("Microsoft.Maintainability", "CA1507:Types should not extend certain base types",
        Justification = "This code is not used anymore, just kept in the source right now")]
    [SuppressMessage("Microsoft.Interoperability", "CA1405:COM visible type extends a CLS non-compliant type",
        Justification = "This type is serialized over the network and so can be accessed from anywhere.")]
    public class RunningProcess
    {
        /// <summary>
        /// The operating-system process id, held as an int.
        /// </summary>
        [DataMember]
        public int ProcessId { get; set; }

        /// <summary>
        /// The session is numeric here, unlike the string SessionId used by the payload types.
        /// </summary>
        [DataMember]
        public int SessionId { get; set; }

        [DataMember]
        public string ProcessName { get; set; }

        [DataMember]
        public string UserName { get; set; }

        /// <summary>
        /// Private memory in kilobytes, not bytes; as an int it tops out near 2 TiB (2,147,483,647
        /// KB).
        /// </summary>
        [DataMember]
        public int MemoryPrivateInKB { get; set; }

        /// <summary>
        /// A whole-number percentage, so fractional CPU usage cannot be represented.
        /// </summary>
        [DataMember]
        public int CpuUsagePercent { get; set; }

    }

}
