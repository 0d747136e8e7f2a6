using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Obrotro.Dmc.Vda.Command
{
    /// <summary>
    /// RunningApplication id the serializabble class containing all the information about one single running application
    /// </summary>
    [DataContract]
    [SuppressMessage("Microsoft.Maintainability", "CA1507:Types should not extend certain base types",
        Justification = "This code is not used anymore, just kept in the source right now")]
    [SuppressMessage("Microsoft.Interoperability", "CA1405:COM visible type extends a CLS non-compliant type",
        Justification = "This type is serialized over the network and so can be accessed from anywhere.")]
    public class RunningApplication
    {
        /// <summary>
        /// Title of a running applications
        /// </summary>
        [DataMember]
        public String Title { get; set; }

        /// <summary>
        /// The handle of the application
        /// </summary>
        [DataMember]
        public IntPtr WindowHandle { get; set; }

        /// <summary>
        /// Application running or not
        /// </summary>
        [DataMember]
        public bool Status { get; set; }
        /// <summary>
        /// Application process id 
        /// </summary>
        [DataMember]
        public int ProcessId { get; set; }

        /// <summary>
        /// Application type(seamless or nonseamless)
        /// </summary>
        [DataMember]
        public AppType ApplicationType { get; set; }

    }

}
