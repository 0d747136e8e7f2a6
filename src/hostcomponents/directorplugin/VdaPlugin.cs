using Obrotro.Cds.CommandQueueInterface;
using Obrotro.Dmc.Vda.Command.Interface;
using Obrotro.Dmc.Vda.Command.Implementation;

namespace Obrotro.Dmc.Vda.Plugin
{
    /// <summary>
    /// Thin wrapper over the static CommandQueue and SessionNotifications registration calls. It
    /// holds no state, so registrations live in those static hubs, not in this object.
    /// </summary>
    public class VdaPlugin
    {
        /// <summary>
        /// Registers a new command receiver that will allow DAS and the current plugin to intercommunicate
        /// </summary>
        /// <param name="commandReceiver">The command receiver object which implements an OnRecieve method</param>
        public void RegisterCommandReceiver(CommandReceiver commandReceiver)
        {
            // Binds the virtual OnReceive, so the override of the concrete receiver type is what
            // runs.
            CommandQueue.RegisterMessageFromBrokerEventHandler(new MessageFromBrokerEventHandler(commandReceiver.OnReceive));
        }

        /// <summary>
        /// Deregisters a current registered command receiver
        /// </summary>
        /// <param name="commandReceiver">The command receiver object which implements an OnRecieve method</param>
        public void DeregisterCommandReceiver(CommandReceiver commandReceiver)
        {
            // A new delegate over the same object and method compares equal to the one registered.
            // Pass the same receiver instance; another instance of the same class does not match.
            CommandQueue.DeRegisterMessageFromBrokerEventHandler(new MessageFromBrokerEventHandler(commandReceiver.OnReceive));
        }

        /// <summary>
        /// Registers a new session event listener that will receive all the registered session events
        /// </summary>
        /// <param name="sessionEventListener">The session event listener object which implements the event handlers</param>
        public void RegisterSessionEventListener(SessionEventListener sessionEventListener)
        {
            // All ten events are registered together; this method offers no way to subscribe to
            // only some of them.
            SessionNotifications.RegisterAppKilledEventHandler(new AppKilledEventHandler(sessionEventListener.OnApplicationKilled));
            SessionNotifications.RegisterAppLaunchEventHandler(new AppLaunchEventHandler(sessionEventListener.OnApplicationLaunched));
            SessionNotifications.RegisterConnectEventHandler(new ConnectEventHandler(sessionEventListener.OnConnect));
            SessionNotifications.RegisterDisconnectEventHandler(new DisconnectEventHandler(sessionEventListener.OnDisconnect));
            SessionNotifications.RegisterReconnectEventHandler(new ReconnectEventHandler(sessionEventListener.OnReconnect));
            SessionNotifications.RegisterLogonCompleteEventHandler(new LogonCompleteEventHandler(sessionEventListener.OnLogOnComplete));
            SessionNotifications.RegisterLogonEventHandler(new LogonEventHandler(sessionEventListener.OnLogOn));
            SessionNotifications.RegisterPrepareSessionEventHandler(new PrepareSessionEventHandler(sessionEventListener.OnPrepareSession));
            // OnLogOff is hooked to the PreLogoff notification.
            SessionNotifications.RegisterPreLogoffEventHandler(new PreLogoffEventHandler(sessionEventListener.OnLogOff));
            SessionNotifications.RegisterTerminateEventHandler(new TerminateEventHandler(sessionEventListener.OnTerminateSession));
        }

        /// <summary>
        /// Deregisters a current session event listener and thus the listener will stop receiving all the session events
        /// </summary>
        /// <param name="sessionEventListener">The session event listener object which shall be deregistered</param>
        public void DeregisterSessionEventListener(SessionEventListener sessionEventListener)
        {
            // Must mirror the registration list one for one. An event registered there but not
            // removed here keeps calling the listener.
            SessionNotifications.DeRegisterAppKilledEventHandler(new AppKilledEventHandler(sessionEventListener.OnApplicationKilled));
            SessionNotifications.DeRegisterAppLaunchEventHandler(new AppLaunchEventHandler(sessionEventListener.OnApplicationLaunched));
            SessionNotifications.DeRegisterConnectEventHandler(new ConnectEventHandler(sessionEventListener.OnConnect));
            SessionNotifications.DeRegisterDisconnectEventHandler(new DisconnectEventHandler(sessionEventListener.OnDisconnect));
            SessionNotifications.DeRegisterReconnectEventHandler(new ReconnectEventHandler(sessionEventListener.OnReconnect));
            SessionNotifications.DeRegisterLogonCompleteEventHandler(new LogonCompleteEventHandler(sessionEventListener.OnLogOnComplete));
            SessionNotifications.DeRegisterLogonEventHandler(new LogonEventHandler(sessionEventListener.OnLogOn));
            SessionNotifications.DeRegisterPrepareSessionEventHandler(new PrepareSessionEventHandler(sessionEventListener.OnPrepareSession));
            SessionNotifications.DeRegisterPreLogoffEventHandler(new PreLogoffEventHandler(sessionEventListener.OnLogOff));
            SessionNotifications.DeRegisterTerminateEventHandler(new TerminateEventHandler(sessionEventListener.OnTerminateSession));
        }
    }
}
