/*
 * Traces each asynchronous broker message and echoes it back at normal urgency, so command PING
 * with payload x returns as REPLY_PING with payload "ECHO: x".
 */
using Obrotro.Cds.CommandQueueInterface;
using Obrotro.Cds.BrokerAgent.Log;

namespace Obrotro.Dmc.Vda.Plugin
{
    public class DirectorCommandReceiver : CommandReceiver
    {
        public override void OnReceive(PluginCommandQueueMessage message)
        {
            Log.Plugin.TraceEntry("Received Message:  [CommandName=" + message.CommandName + ", Payload=" + message.PayLoad + "]");

            // Echo back to the broker as it is
            SendCommand("REPLY_" + message.CommandName, "ECHO: " + message.PayLoad);
        }
    }
}
