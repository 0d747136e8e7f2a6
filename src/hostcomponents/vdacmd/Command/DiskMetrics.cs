/*
 * GetDiskMetrics reply contract: 64-bit read and write operations per second plus average seconds
 * per disk transfer.
 */
using System;
using System.Runtime.Serialization;

namespace Obrotro.Dmc.Vda.Command
{
    [DataContract]
    public class DiskMetrics
    {
        [DataMember]
        public Int64 ReadOperationsPerSec { get; set; }
        [DataMember]
        public Int64 WriteOperationsPerSec { get; set; }
        [DataMember]
        public double AverageDiskSecPerTransfer { get; set; }
    }
}
