/*
 * GetIcaLatency reply contract holding a single signed 32-bit latency value.
 */
using System;
using System.Runtime.Serialization;

namespace Obrotro.Dmc.Vda.Command
{
    [DataContract]
    public class GetIcaLatencyReply
    {
        [DataMember]
        public Int32 Latency { get; set; }
    }
}
