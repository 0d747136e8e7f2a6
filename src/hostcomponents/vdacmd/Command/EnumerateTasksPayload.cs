/*
 * Request contract shared by GetRunningApplications and GetRunningProcesses, carrying the session
 * id as text.
 */
using System.Runtime.Serialization;
using System;

namespace Obrotro.Dmc.Vda.Command
{
    [DataContract]
    public class EnumerateTasksPayload
    {
        [DataMember]
        public String SessionId { get; set; }
    }
}
