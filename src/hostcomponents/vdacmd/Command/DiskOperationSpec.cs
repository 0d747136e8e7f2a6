/*
 * GetDiskOperationSpec reply contract: average disk transfers per second and a 32-bit disk queue
 * length.
 */
using System;
using System.Runtime.Serialization;

namespace Obrotro.Dmc.Vda.Command
{
    [DataContract]
    public class DiskOperationSpec
    {
        [DataMember]
        public double AverageDiskTransfersPerSecond { get; set; }
        [DataMember]
        public Int32 DiskQueueLength { get; set; }
    }
}
