/*
 * GetGpuMetrics reply contract with four unsigned readings: GPU, memory, encoder and decoder
 * utilization; ExecuteCommand returns an error status when none is produced.
 */
using System.Runtime.Serialization;

namespace Obrotro.Dmc.Vda.Command
{
    [DataContract]
    public class GpuMetrics
    {
        [DataMember]
        public uint GpuUtilization { get; set; }

        [DataMember]
        public uint MemoryUtilization { get; set; }

        [DataMember]
        public uint EncoderUtilization { get; set; }

        [DataMember]
        public uint DecoderUtilization { get; set; }
    }
}
