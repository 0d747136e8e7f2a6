/*
 * GetWindowsSessionId reply contract: an unsigned 32-bit Windows session number.
 */
using System;
using System.Runtime.Serialization;

namespace Obrotro.Dmc.Vda.Command
{
    [DataContract]
    public class GetWindowsSessionIdReply
    {
        [DataMember]
        public UInt32 WindowsSessionId { get; set; }
    }
}
