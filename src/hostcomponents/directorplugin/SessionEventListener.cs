/*
 * Defines empty default handlers for the ten session and application notifications that
 * VdaPlugin.RegisterSessionEventListener binds as delegates. A subclass overrides only the events
 * it needs; the ones it leaves alone are still registered and do nothing when raised.
 */
using Obrotro.Cds.CommandQueueInterface;

namespace Obrotro.Dmc.Vda.Plugin
{
    /// <summary>
    /// Marked abstract so it cannot be created directly, yet it declares no abstract members, so a
    /// subclass compiles with no overrides at all.
    /// </summary>
    public abstract class SessionEventListener
    {
        public virtual void OnApplicationKilled(PluginAppEventNotification appEventNotification)
        {

        }

        public virtual void OnApplicationLaunched(PluginAppEventNotification appEventNotification)
        {

        }

        public virtual void OnConnect(PluginConnectEventNotification connectNotification)
        {
                     
        }

        public virtual void OnPrepareSession(PluginPrepareSessionEventNotification prepareSessionNotification)
        {
           
        }

        public virtual void OnLogOn(PluginSessionEventNotification sessionEventNotification)
        {
                  
        }

        public virtual void OnLogOnComplete(PluginSessionEventNotification sessionEventNotification)
        {
            
        }
        public virtual void OnReconnect(PluginSessionEventNotification sessionEventNotification)
        {
            
        }

        public virtual void OnDisconnect(PluginSessionEventNotification sessionEventNotification)
        {
            
        }

        public virtual void OnLogOff(PluginSessionEventNotification sessionEventNotification)
        {
           
        }

        public virtual void OnTerminateSession(PluginTerminateEventNotification terminateNotification)
        {
            
        }

    }

}
