using System;
using System.Collections.Generic;
using System.IO;
using Obrotro.Cds.CommandQueueInterface;
using Obrotro.Dmc.Vda.Command;
using Obrotro.Dmc.Vda.Plugin;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DirectorPlugin.Tests
{
    /// <summary>
    /// The plug-in as the host joins it: started once, then reached through the host's command queue and
    /// session notifications, with a registry file that names the stand-in session scripts.
    /// </summary>
    public static class PluginHost
    {
        /// <summary>
        /// Requests carry the key in this lower-case form, while the registry file names it
        /// upper-case inside braces.
        /// </summary>
        public const string SessionKey = "6f9619ff-8b86-d011-b42d-00c04fc964ff";

        /// <summary>
        /// Static initializers run in text order, so Repository must come before Plugin, whose
        /// Start writes a registry that uses it.
        /// </summary>
        public static readonly string Repository = FindRepository();

        public static readonly DirectorVdaPlugin Plugin = Start();

        private static string FindRepository()
        {
            string folder = AppContext.BaseDirectory;
            // Walks up from the build output to the solution folder; with no such file,
            // GetDirectoryName reaches null at the root and Path.Combine throws.
            while (!File.Exists(Path.Combine(folder, "DirectorPlugin.slnx")))
            {
                folder = Path.GetDirectoryName(folder);
            }
            return folder;
        }

        private static DirectorVdaPlugin Start()
        {
            // The registry has to exist before StartPlugin; session 1 serves until a test points
            // it elsewhere.
            UseRegistry(1, "");
            var plugin = new DirectorVdaPlugin();
            plugin.StartPlugin();
            return plugin;
        }

        /// <summary>Points the registry at a file where SessionKey is session sessionId, with more lines at the end.</summary>
        public static void UseRegistry(int sessionId, string moreLines)
        {
            string file = Path.Combine(Path.GetTempPath(), "director-plugin-tests.reg");
            // Inside the interpolation "{{{" yields a literal brace around the key, and x8 gives
            // eight hex digits, so session 90 becomes dword:0000005a. moreLines follows the last
            // newline and must be whole registry lines.
            File.WriteAllText(file, $@"[HKEY_LOCAL_MACHINE\Software\Obrotro\VirtualDesktopAgent]
""ScriptPath""=""{Path.Combine(Repository, "stubs", "scripts")}""

[HKEY_LOCAL_MACHINE\Software\Obrotro\Ica\Session\CtxSessions]
""{{{SessionKey.ToUpper()}}}""=dword:{sessionId:x8}

[HKEY_LOCAL_MACHINE\Software\Obrotro\Ica\Session\{sessionId}\Connection]
""HdxProtocol""=""UDP""
" + moreLines);
            // The variable is process-wide, so each call switches the registry for every test; the
            // assembly attribute keeps tests from running side by side.
            Environment.SetEnvironmentVariable("OBROTRO_REGISTRY", file);
        }

        /// <summary>One synchronous message through the delegate that the plug-in registered.</summary>
        public static PluginSynchronousMessageResponse Sync(string commandName, byte[] message = null)
        {
            // Reading Plugin forces the static initialization that starts the plug-in before the
            // command queue is used.
            _ = Plugin;
            var request = new PluginSynchronousMessageList();
            request.MessageList.Add(new PluginSynchronousMessage(commandName, message ?? new byte[0]));
            List<PluginSynchronousMessageResponse> responses = CommandQueue.ProcessSynchronousMessage(request).ResponseList;
            // One message goes in, so anything but exactly one response fails the test.
            return Assert.Single(responses);
        }

        /// <summary>The reply to a command that succeeded.</summary>
        public static T Reply<T>(string commandName, byte[] message = null)
        {
            PluginSynchronousMessageResponse response = Sync(commandName, message);
            Assert.Equal(PluginSynchronousMessageSuccessStatus.OK, response.Status);
            return SerializerUtil.DeserializePayload<T>(response.Response);
        }

        /// <summary>What the plug-in writes to standard output (to the broker) or standard error (its traces) during an action.</summary>
        public static string Capture(Action action, bool traces)
        {
            _ = Plugin;
            var writer = new StringWriter();
            TextWriter original = traces ? Console.Error : Console.Out;
            // Only the chosen stream is swapped; the finally restores it even when the action
            // throws.
            if (traces) Console.SetError(writer); else Console.SetOut(writer);
            try
            {
                action();
            }
            finally
            {
                if (traces) Console.SetError(original); else Console.SetOut(original);
            }
            return writer.ToString();
        }
    }
}
