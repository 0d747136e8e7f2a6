/*
 * GetIcaLatency request contract; it identifies the target only by user name.
 */
using System.Runtime.Serialization;

namespace Obrotro.Dmc.Vda.Command
{
    [DataContract]
    public class GetIcaLatencyPayload
    {
        [DataMember]
        public string UserName { get; set; }
    }
}
