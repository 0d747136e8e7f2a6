// Stand-in of the broker agent service's session notifications (Obrotro.Cds.CommandQueueInterface):
// the ten session events a plug-in can listen to, and the notifications they carry.
using System;
using System.Collections.Generic;

namespace Obrotro.Cds.CommandQueueInterface
{
    public class PluginSessionEventNotification
    {
        public string SessionKey { get; set; }
    }

    public class PluginAppEventNotification : PluginSessionEventNotification
    {
        public string BrowserName { get; set; }
    }

    public class PluginPrepareSessionEventNotification : PluginSessionEventNotification
    {
        public string UserName { get; set; }

        public string Domain { get; set; }

        public bool IsReconnect { get; set; }

        public bool Success { get; set; }
    }

    public class PluginConnectEventNotification
    {
        public string Protocol { get; set; }
    }

    public class PluginTerminateEventNotification : PluginSessionEventNotification
    {
        public int TerminateReasonCode { get; set; }
    }

    public delegate void AppKilledEventHandler(PluginAppEventNotification notification);
    public delegate void AppLaunchEventHandler(PluginAppEventNotification notification);
    public delegate void ConnectEventHandler(PluginConnectEventNotification notification);
    public delegate void DisconnectEventHandler(PluginSessionEventNotification notification);
    public delegate void ReconnectEventHandler(PluginSessionEventNotification notification);
    public delegate void LogonCompleteEventHandler(PluginSessionEventNotification notification);
    public delegate void LogonEventHandler(PluginSessionEventNotification notification);
    public delegate void PrepareSessionEventHandler(PluginPrepareSessionEventNotification notification);
    public delegate void PreLogoffEventHandler(PluginSessionEventNotification notification);
    public delegate void TerminateEventHandler(PluginTerminateEventNotification notification);

    public static class SessionNotifications
    {
        // The handlers of each event, under the type of their delegate.
        private static readonly Dictionary<Type, Delegate> handlers = new Dictionary<Type, Delegate>();

        private static void Add(Delegate handler)
        {
            handlers[handler.GetType()] = Delegate.Combine(handlers.GetValueOrDefault(handler.GetType()), handler);
        }

        private static void Remove(Delegate handler)
        {
            handlers[handler.GetType()] = Delegate.Remove(handlers.GetValueOrDefault(handler.GetType()), handler);
        }

        /// <summary>Host side: raises the event whose handlers are of the given delegate type.</summary>
        public static void Raise(Type handlerType, object notification)
        {
            handlers.GetValueOrDefault(handlerType)?.DynamicInvoke(notification);
        }

        public static void RegisterAppKilledEventHandler(AppKilledEventHandler handler) => Add(handler);
        public static void DeRegisterAppKilledEventHandler(AppKilledEventHandler handler) => Remove(handler);
        public static void RegisterAppLaunchEventHandler(AppLaunchEventHandler handler) => Add(handler);
        public static void DeRegisterAppLaunchEventHandler(AppLaunchEventHandler handler) => Remove(handler);
        public static void RegisterConnectEventHandler(ConnectEventHandler handler) => Add(handler);
        public static void DeRegisterConnectEventHandler(ConnectEventHandler handler) => Remove(handler);
        public static void RegisterDisconnectEventHandler(DisconnectEventHandler handler) => Add(handler);
        public static void DeRegisterDisconnectEventHandler(DisconnectEventHandler handler) => Remove(handler);
        public static void RegisterReconnectEventHandler(ReconnectEventHandler handler) => Add(handler);
        public static void DeRegisterReconnectEventHandler(ReconnectEventHandler handler) => Remove(handler);
        public static void RegisterLogonCompleteEventHandler(LogonCompleteEventHandler handler) => Add(handler);
        public static void DeRegisterLogonCompleteEventHandler(LogonCompleteEventHandler handler) => Remove(handler);
        public static void RegisterLogonEventHandler(LogonEventHandler handler) => Add(handler);
        public static void DeRegisterLogonEventHandler(LogonEventHandler handler) => Remove(handler);
        public static void RegisterPrepareSessionEventHandler(PrepareSessionEventHandler handler) => Add(handler);
        public static void DeRegisterPrepareSessionEventHandler(PrepareSessionEventHandler handler) => Remove(handler);
        public static void RegisterPreLogoffEventHandler(PreLogoffEventHandler handler) => Add(handler);
        public static void DeRegisterPreLogoffEventHandler(PreLogoffEventHandler handler) => Remove(handler);
        public static void RegisterTerminateEventHandler(TerminateEventHandler handler) => Add(handler);
        public static void DeRegisterTerminateEventHandler(TerminateEventHandler handler) => Remove(handler);
    }
}
