/*
 * Writes one plugin trace entry for each session or application event it receives and takes no
 * other action. Each override names its event and a few fields from its notification. The handlers
 * are bound to SessionNotifications when DirectorVdaPlugin.StartPlugin passes an instance to
 * RegisterSessionEventListener.
 */
using Obrotro.Cds.BrokerAgent.Log;
using Obrotro.Cds.CommandQueueInterface;

namespace Obrotro.Dmc.Vda.Plugin
{
    public class DirectorSessionEventListener : SessionEventListener
    {
        public override void OnApplicationKilled(PluginAppEventNotification appEventNotification)
        {
            Log.Plugin.TraceEntry("OnApplicationKilled: [SessionKey=" + appEventNotification.SessionKey + ", BrowserName=" + appEventNotification.BrowserName + "]");
        }

        public override void OnApplicationLaunched(PluginAppEventNotification appEventNotification)
        {
            Log.Plugin.TraceEntry("OnApplicationLaunched: [SessionKey=" + appEventNotification.SessionKey + ", BrowserName=" + appEventNotification.BrowserName + "]");
        }

        public override void OnPrepareSession(PluginPrepareSessionEventNotification prepareSessionNotification)
        {
            // User name, domain, reconnect flag and success are logged, but a fixed xxxx is
            // written in place of the launch token, so this line never puts the token value into
            // the trace.
            Log.Plugin.TraceEntry("OnPrepareSession: [SessionKey=" + prepareSessionNotification.SessionKey + ", UserName=" + prepareSessionNotification.UserName + 
                ", Domain=" + prepareSessionNotification.Domain + ", IsReconnect=" + prepareSessionNotification.IsReconnect +
                ", LaunchToken=xxxx, Success=" + prepareSessionNotification.Success + "]");
        }

        public override void OnLogOn(PluginSessionEventNotification sessionEventNotification)
        {
            Log.Plugin.TraceEntry("OnLogOn: [SessionKey=" + sessionEventNotification.SessionKey + "]");
        }

        public override void OnLogOnComplete(PluginSessionEventNotification sessionEventNotification)
        {
            Log.Plugin.TraceEntry("OnLogOnComplete: [SessionKey=" + sessionEventNotification.SessionKey + "]");
        }
                
        /// <summary>
        /// Connect notifications are logged by protocol only; this entry writes no session key.
        /// </summary>
        public override void OnConnect(PluginConnectEventNotification connectNotification)
        {
            Log.Plugin.TraceEntry("OnConnect: [Protocol=" + connectNotification.Protocol + "]");
        }
        
        public override void OnDisconnect(PluginSessionEventNotification sessionEventNotification)
        {
            Log.Plugin.TraceEntry("OnDisconnect: [SessionKey=" + sessionEventNotification.SessionKey + "]");
        }

        public override void OnReconnect(PluginSessionEventNotification sessionEventNotification)
        {
            Log.Plugin.TraceEntry("OnReconnect: [SessionKey=" + sessionEventNotification.SessionKey + "]");
        }
        
        /// <summary>
        /// RegisterSessionEventListener binds this handler through PreLogoffEventHandler, so this
        /// entry is written on the pre-logoff notification.
        /// </summary>
        public override void OnLogOff(PluginSessionEventNotification sessionEventNotification)
        {
            Log.Plugin.TraceEntry("OnLogOff: [SessionKey=" + sessionEventNotification.SessionKey + "]");
        }

        public override void OnTerminateSession(PluginTerminateEventNotification terminateNotification)
        {
            // The terminate reason code is logged as received, with no translation, next to the
            // session key.
            Log.Plugin.TraceEntry("OnTerminateSession: [SessionKey=" + terminateNotification.SessionKey + ", TerminateReasonCode=" + terminateNotification.TerminateReasonCode + "]");
        }

    }
}
