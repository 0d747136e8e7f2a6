/*
 * GetMachineMetricValues reply contract with memory and processor usage as signed 32-bit
 * percentages.
 */
using System;
using System.Runtime.Serialization;

namespace Obrotro.Dmc.Vda.Command
{
    [DataContract]
    public class MachineMetrics
    {
        [DataMember]
        public Int32 PercentageMemoryUsage { get; set; }
        [DataMember]
        public Int32 PercentageProcessorUsage { get; set; }
    }
}
