using System.Diagnostics.CodeAnalysis;
using System.IO;
using Obrotro.Cds.Util;
namespace Obrotro.Dmc.Vda.Command
{
    /// <summary>
    /// ShadowSession holds the information that the Monitor plugin needs to manage the lifecycle of the Shadowing Session.  
    /// It is returned by the PluginReply<ShadowSession> structure.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1507:Types should not extend certain base types",
        Justification = "This code is not used anymore, just kept in the source right now")]
    public class ShadowSession
    {
        /// <summary>
        /// This is the port clients use to connect to the Vnc Server 
        /// (and in the case of WinVnc, it is the port the Vnc Server uses
        /// to listen for new connections).
        /// </summary>
        public int PortNumber { get; set; }

        /// <summary>
        /// The process id of the Vnc Shadow server process handling the ShadowSession.  
        /// </summary>
        public int ProcNumber { get; set; }

        /// <summary>
        /// This is the default password for shadow session created by this plugin. 
        /// It must be kept confidential, as it is used by any Vnc Viewer to gain 
        /// access to the desktop through a Vnc Extension.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// This is the specific password for shadow session created by this plugin.
        /// In case the Broker needs to prompt end user if there are multiple shadow sessions.
        /// </summary>
        public string PasswordFilePath { get; set; }

        /// <summary>
        /// This is the session key
        /// </summary>
        public string SessionKey { get; set; }

        /// <summary>
        /// This is a easy-to-use constructor for test code to reduce the ADE effort
        /// </summary>
        public ShadowSession(int portNumber, int procNumber, string password, string passwordFilePath, string sessionKey)
        {
            // Every value is stored as given. Nothing is checked, so null passwords or paths are
            // accepted.
            PortNumber = portNumber;
            ProcNumber = procNumber;
            Password = password;
            PasswordFilePath = passwordFilePath;
            SessionKey = sessionKey;
        }

        /// <summary>
        /// Terminate the Vnc server process handling this shadow session by running the given script.
        /// </summary>
        public void KillShadowSession(string scriptPath)
        {
            // Only ProcNumber is logged. The password and the session key stay out of the trace.
            Obrotro.Cds.BrokerAgent.Log.Plugin.TraceEntry(string.Format("ShadowSession.killShadowSession: terminate vnc server, process id: {0}", ProcNumber));
            // The script receives "--killserver" followed by the process id as a decimal string.
            string[] vncKillingArgs = { "--killserver", ProcNumber.ToString() };
            var killHandle = AgentUtils.ExecScriptWithExitValue(scriptPath, vncKillingArgs);
            // An exit value of 0 is logged as SUCCEED and any other value as FAILED. The result is
            // only logged; nothing is thrown or returned, so callers cannot tell whether the kill
            // worked.
            Obrotro.Cds.BrokerAgent.Log.Plugin.TraceExit(string.Format("ShadowSession.killShadowSession: terminate shadowsession: {0}.", killHandle == 0 ? "SUCCEED" : "FAILED"));
        }

        /// <summary>
        /// Delete the password file
        /// </summary>
        public void DeletePasswordFile()
        {
            // The password file path is logged, but the password itself is not.
            Obrotro.Cds.BrokerAgent.Log.Plugin.TraceEntry(string.Format("ShadowSession.DeletePasswordFile: delete password file {0} for vnc server, process id: {1}", PasswordFilePath, ProcNumber));
            try
            {
                // File.Exists returns false for a null, empty or inaccessible path, so those cases
                // end in the "does not exist" trace instead of a delete.
                if (File.Exists(PasswordFilePath))
                {
                    // Only IOException is caught. Other exceptions from the delete, such as
                    // UnauthorizedAccessException, reach the caller.
                    File.Delete(PasswordFilePath);
                }
                else
                {
                    Obrotro.Cds.BrokerAgent.Log.Plugin.TraceInformation(string.Format("ShadowSession.DeletePasswordFile: password file {0} does not exist", PasswordFilePath));
                }
            }
            catch (IOException)
            {
                // On failure the file may remain on disk, and only an error trace records it.
                Obrotro.Cds.BrokerAgent.Log.Plugin.TraceError(string.Format("ShadowSession.DeletePasswordFile: delete password file for vnc server failed, process id: {0}", ProcNumber));
            }
        }
        
        public override string ToString()
        {
            // Password and SessionKey are left out on purpose, so the string can be logged. The
            // password file path is still included.
            return "PortNumber: " + PortNumber.ToString() + ", ProcNumber: " + ProcNumber.ToString() + ", Password File: " + PasswordFilePath;
        }
    }
}
