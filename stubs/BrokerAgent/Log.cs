// Stand-in of the broker agent service's trace log (Obrotro.Cds.BrokerAgent.Log): one trace a line on
// standard error, with its level.
using System;

namespace Obrotro.Cds.BrokerAgent.Log
{
    /// <summary>The plug-ins' trace.</summary>
    public class Plugin
    {
        protected Plugin()
        {
        }

        public static void TraceEntry(string message) => Write("Entry", message);

        public static void TraceExit(string message) => Write("Exit", message);

        public static void TraceInformation(string message) => Write("Information", message);

        public static void TraceError(string message) => Write("Error", message);

        internal static void Write(string level, string message) => Console.Error.WriteLine($"[{level}] {message}");
    }

    /// <summary>The plug-ins' debug trace.</summary>
    public static class PluginDebug
    {
        public static void TraceInformation(string message, Exception exception = null) => Plugin.Write("Debug", message + exception);
    }

    /// <summary>The service's traces by name: Log.Plugin is the plug-ins' trace.</summary>
    public static class Log
    {
        public class Plugin : global::Obrotro.Cds.BrokerAgent.Log.Plugin
        {
        }
    }
}
