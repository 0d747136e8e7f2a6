/*
 * GetWindowsSessionId request contract, keyed by the broker's session Guid rather than by a name.
 */
using System;
using System.Runtime.Serialization;


namespace Obrotro.Dmc.Vda.Command
{
    [DataContract]
    public class GetWindowsSessionIdPayload
    {
        [DataMember]
        public Guid BrokerSessionKey { get; set; }
    }
}
