/*
 * GetGpuInfo reply contract: GPU make, driver version text, device count and an array of
 * virtualization modes, each serialized as a DataMember.
 */
using System.Runtime.Serialization;

namespace Obrotro.Dmc.Vda.Command
{
    [DataContract]
    public class GpuInfo
    {
        [DataMember]
        public GpuMake Make { get; set; }

        [DataMember]
        public string DriverVersion { get; set; }

        [DataMember]
        public uint DeviceCount { get; set; }

        [DataMember]
        public GpuVirtualizationMode[] VirtualizationModes { get; set; }
    }
}
