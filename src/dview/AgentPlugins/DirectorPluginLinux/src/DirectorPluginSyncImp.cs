/*
 * Serves synchronous monitoring and control requests for a Linux desktop agent. It maps broker
 * session keys to local session numbers through registry-style keys, reads performance counters,
 * and runs external scripts that list applications and processes, end them, fetch window icons and
 * start VNC shadowing servers. Script locations come from a root key that is opened lazily, and
 * the ScriptPath and ScriptExtension values read from it are cached. Shadowing state is static and
 * so shared by every instance: a map from session key to ShadowSession and a set of reserved ports
 * in 6001–6099, each guarded by its own lock. GetRAConnectionString asks the user, reserves a
 * port, starts a server and records it, and each call that gets past the shadowing check ends by
 * pruning records whose port no longer has a TCP listener.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Memory;
using SixLabors.ImageSharp.Formats.Png;
using Obrotro.Cds.BrokerAgent.Log;
using Obrotro.Cds.BrokerAgent.Pal.Registry;
using Obrotro.Cds.BrokerAgent.Pal.PerfCounter;
using Obrotro.Dmc.Vda.Command.Interface;
using Obrotro.Cds.Util;

namespace Obrotro.Dmc.Vda.Command.Implementation
{
    /// <summary>
    /// Instance fields only cache registry values. The shadow-session map and the port set are
    /// static, so separate instances still coordinate ports and sessions through the same two
    /// locks.
    /// </summary>
    public class DirectorPluginSyncImp : IDirectorPluginSyncInterface
    {
        /// <summary>
        /// Root key opened once by GetRegistryKey and then reused for every later read. While the
        /// key cannot be opened it stays null, and each call tries to open it again.
        /// </summary>
        private IRegistryKey m_RegistryKey;

        public const string VdaRegistryRoot = @"Software\Obrotro\VirtualDesktopAgent";

        private const string ceipShadowCountKey = "shadow_count";
        // runtime port generation
        private static int g_portLowerBound = 6001;
        /// <summary>
        /// Inclusive bounds scanned by GetFreePortInRange, which gives 99 candidate ports for
        /// concurrent shadow servers.
        /// </summary>
        private static int g_portUpperBound = 6099;

        // synchronization object.
        private static object g_portLock = new object();
        /// <summary>
        /// g_shadowLock guards shadowSessionMap and g_portLock guards portUsageSet. Where both are
        /// held, g_shadowLock is taken first and g_portLock inside it, as in RemoveVncServerRecord.
        /// </summary>
        private static object g_shadowLock = new object();

        // keep track of opened ports, so there is no conflict.
        private static IDictionary<string, ShadowSession> shadowSessionMap = new Dictionary<string, ShadowSession>();
        /// <summary>
        /// Ports reserved by this process. A port is added as soon as it is chosen, before any
        /// server listens on it, so a concurrent call does not pick it while IsLocalPortFree still
        /// reports it as free.
        /// </summary>
        private static HashSet<int> portUsageSet = new HashSet<int>();

        private const string EnableSessionShadowing = "EnableSessionShadowing";
        private const string ShadowingUseSSL = "ShadowingUseSSL";
        /// <summary>
        /// The four fields are the allow flag, the SSL flag, the port and the password. A refusal
        /// gives "ShadowAllowed:False;UseSSL:False;PortNumber:-1;Password:".
        /// </summary>
        private const string ShadowingReturnStr = "ShadowAllowed:{0};UseSSL:{1};PortNumber:{2};Password:{3}";

        /// <summary>
        /// These fallbacks are used only when the value is absent under the root key: shadowing is
        /// allowed and SSL is off.
        /// </summary>
        private const int defaultEnableSessionShadowing = 1;
        private const int defaultShadowingUseSSL = 0;

        /// <summary>
        /// Holds one value per session, named by the braced upper-case broker key, whose data is
        /// the local session number.
        /// </summary>
        private const string g_ctxSessionKey = @"Software\Obrotro\Ica\Session\CtxSessions";
        /// <summary>
        /// {0} is filled with the local session number to reach that session's connection values.
        /// </summary>
        private const string g_ctxSessionConnectionKey = @"Software\Obrotro\Ica\Session\{0}\Connection";
        /// <summary>
        /// Marker searched for in the start-server script output, where a line of the form
        /// "VNCPID:&lt;n&gt;" carries the server's process id.
        /// </summary>
        private const string g_pidStr = "VNCPID";
        /// <summary>
        /// {0} receives a random name with its dots removed. The leading dot makes the result a
        /// hidden file under that directory.
        /// </summary>
        private const string g_passwdPath = @"/var/xdl/.{0}.passwd";

        #region Public functions

        /// <summary>
        /// Cached after the first non-empty read. An empty or missing value is read again on the
        /// next call.
        /// </summary>
        private string m_ScriptPath;
        private string m_ScriptExt;
        /// <summary>
        /// Holds the last value read. If the root key cannot be opened, the getters return this
        /// unchanged, which is false before any successful read.
        /// </summary>
        private bool m_enableSessionShadowing;
        private bool m_shadowingUseSSL;

        public GetWindowsSessionIdReply GetWindowsSessionId(GetWindowsSessionIdPayload payload)
        {
            Plugin.TraceEntry(" GetWindowsSessionId() is called...");

            // The key is turned into a string and looked up in the session map. A missing session
            // throws from the conversion, so no reply is built. The int result is cast to uint for
            // the reply.
            uint lWindowsSessionID = (uint)ConvertBrokeredSessionIdToActualSessionId(payload.BrokerSessionKey.ToString());

            GetWindowsSessionIdReply resp = new GetWindowsSessionIdReply();
            resp.WindowsSessionId = lWindowsSessionID;

            Plugin.TraceExit($"  GetWindowsSessionId() is returning...");

            return resp;
        }

        public GetIcaLatencyReply GetIcaLatency(GetIcaLatencyPayload payload)
        {
            Plugin.TraceEntry($"DirectorPluginSyncImp.GetIcaLatency: Enter - Username {payload.UserName}");

            GetIcaLatencyReply sRt = new GetIcaLatencyReply();
            sRt.Latency = 0;

            Plugin.TraceExit($"DirectorPluginSyncImp.GetIcaLatency: Exit - Username {payload.UserName}");
            return sRt;
        }

        public DiskOperationSpec GetDiskOperationSpec()
        {
            Plugin.TraceEntry("DirectorPluginSyncImp.GetDiskOperationSpec: Enter");

            DiskOperationSpec sRt = new DiskOperationSpec();
            // A missing counter yields 0 here rather than an error.
            sRt.AverageDiskTransfersPerSecond = GetPhysicalTransfersPerSecond();
            // Math.Round uses banker's rounding by default, so a queue length of 2.5 reports 2 and
            // 3.5 reports 4.
            sRt.DiskQueueLength = (int)Math.Round(GetPhysicalDiskQueueLength());

            Plugin.TraceExit("DirectorPluginSyncImp.GetDiskOperationSpec: Exit");
            return sRt;
        }

        public MachineMetrics GetMachineMetricValues()
        {
            Plugin.TraceEntry("DirectorPluginSyncImp.GetMachineMetricValues: Enter");

            MachineMetrics sRt = new MachineMetrics();
            // Both percentages are rounded the same way. For example, 37.6 becomes 38 and 12.5
            // becomes 12.
            sRt.PercentageProcessorUsage = (int)Math.Round(GetProcessorPercentageTotal());
            sRt.PercentageMemoryUsage = (int)Math.Round(GetMemoryPercentageUsed());

            Plugin.TraceExit("DirectorPluginSyncImp.GetMachineMetricValues: Exit");
            return sRt;
        }

        public HdxProtocolReply GetHdxProtocol(HdxProtocolPayload payload)
        {
            Plugin.TraceEntry("DirectorPluginSyncImp.GetHdxProtocol: Enter");
            HdxProtocolReply sRt = new HdxProtocolReply();

            // Throws if the session key is unknown. GetSessionConnectionInfoString also throws if
            // the Connection key or its HdxProtocol value is missing, so the reply is only
            // returned with a real value.
            int sessionId = ConvertBrokeredSessionIdToActualSessionId(payload.SessionId);
            sRt.HdxProtocolValue = GetSessionConnectionInfoString(@"HdxProtocol", sessionId);

            Plugin.TraceExit("DirectorPluginSyncImp.GetHdxProtocol: Exit");
            return sRt;
        }


        public DiskMetrics GetDiskMetrics()
        {
            Plugin.TraceEntry("DirectorPluginSyncImp.GetDiskMetrics: Enter");
            DiskMetrics sRt = new DiskMetrics();
            sRt.ReadOperationsPerSec = 0;
            sRt.WriteOperationsPerSec = 0;
            sRt.AverageDiskSecPerTransfer = 0;

            Plugin.TraceExit("DirectorPluginSyncImp.GetDiskMetrics: Yet to implement, return dummy values.");
            Plugin.TraceExit("DirectorPluginSyncImp.GetDiskMetrics: Exit");
            return sRt;
        }

        public GpuInfo GetGpuInfo()
        {
            Plugin.TraceEntry("DirectorPluginSyncImp.GetGpuInfo: Enter");
            GpuVirtualizationMode[] modes = new GpuVirtualizationMode[1];
            GpuInfo sRt = new GpuInfo()
            {
                Make = GpuMake.Amd,
                DriverVersion = "n/a",
                DeviceCount = 0,
                VirtualizationModes = modes
            };

            Plugin.TraceExit("DirectorPluginSyncImp.GetGpuInfo: Yet to implement, return dummy values.");
            Plugin.TraceExit("DirectorPluginSyncImp.GetGpuInfo: Exit");
            return sRt;
        }

        public GpuMetrics GetGpuMetrics()
        {
            Plugin.TraceEntry("DirectorPluginSyncImp.GetGpuMetrics: Enter");

            GpuMetrics sRt = new GpuMetrics();
            sRt.GpuUtilization = 0;
            sRt.MemoryUtilization = 0;
            sRt.EncoderUtilization = 0;
            sRt.DecoderUtilization = 0;

            Plugin.TraceExit("DirectorPluginSyncImp.GetGpuMetrics: Yet to implement, return dummy values.");
            Plugin.TraceExit("DirectorPluginSyncImp.GetGpuMetrics: Exit");
            return sRt;
        }

        public bool IsGpuAvailable()
        {
            Plugin.TraceEntry("DirectorPluginSyncImp.IsGpuAvailable: Enter");

            bool sRt = false;

            Plugin.TraceExit("DirectorPluginSyncImp.IsGpuAvailable: Yet to implement, return false.");
            Plugin.TraceExit("DirectorPluginSyncImp.IsGpuAvailable: Exit");
            return sRt;
        }


        public Collection<RunningApplication> EnumerateTasks(EnumerateTasksPayload payload)
        {
            // The conversion runs before the entry trace, so an unknown session throws without
            // logging an entry.
            int sessionId = ConvertBrokeredSessionIdToActualSessionId(payload.SessionId);
            Plugin.TraceEntry($"DirectorPluginSyncImp.EnumerateTasks: Enter - Session ID {sessionId}");

            Collection<RunningApplication> tasklist = new Collection<RunningApplication>();

            string[] args = { sessionId.ToString() };

            // Each output line is expected to describe one window as its pid, window handle and
            // title.
            string[] lines = AgentUtils.ExecScriptMultiline(GetScript("enumapps"), args);
            Plugin.TraceEntry($"DirectorPluginSyncImp.EnumerateTasks: Successfully got tasks for session ID {sessionId}. Processing returned list.");
            PluginDebug.TraceInformation($"DirectorPluginSyncImp.EnumerateTasks: Returned {lines.Length} applications");

            // For example, "1234 56789 Terminal Window" gives pid 1234, handle 56789 and title
            // "Terminal Window". The match is not anchored, so leading text before the first
            // digits is ignored.
            string pattern = @"(\d+)\s+(\d+)\s+(.*)";

            foreach (string line in lines)
            {
                PluginDebug.TraceInformation($"Processing Application (PID    WinHandle    AppTitle): {line}");

                Match match = Regex.Match(line, pattern);

                Plugin.TraceInformation($"DirectorPluginSyncImp.EnumerateTasks: Task: {line}");

                // With three capture groups a successful match always has four groups, group 0
                // being the whole match. Lines that do not match are skipped without error.
                if (match.Success && match.Groups.Count == 4)
                {
                    string strOfPid = match.Groups[1].Value;
                    string strOfWindowHandle = match.Groups[2].Value;
                    string strOfAppTile = match.Groups[3].Value;

                    int pid = 0;
                    long windowHandle = 0;

                    // TryParse rejects values that overflow. For example, a pid above int.MaxValue
                    // drops the line instead of throwing.
                    if (!String.IsNullOrEmpty(strOfPid) && int.TryParse(strOfPid, out pid) &&
                        !String.IsNullOrEmpty(strOfWindowHandle) && long.TryParse(strOfWindowHandle, out windowHandle))
                    {
                        // Every entry is reported as a local, running application. The 64-bit
                        // handle is converted to IntPtr.
                        RunningApplication app = new RunningApplication()
                        {
                            ApplicationType = AppType.Local,
                            ProcessId = pid,
                            Status = true,
                            Title = strOfAppTile,
                            WindowHandle = (IntPtr)windowHandle
                        };

                        tasklist.Add(app);
                        Plugin.TraceInformation($"DirectorPluginSyncImp.EnumerateTasks: Task added");
                    }
                }
            }

            Plugin.TraceExit($"DirectorPluginSyncImp.EnumerateTasks: Exit - Session ID {sessionId}");
            return tasklist;
        }

        public EndApplicationReply EndApplication(EndApplicationPayload payload)
        {
            Plugin.TraceEntry($"DirectorPluginSyncImp.EndApplication: Enter - Window handle {payload.ApplicationId}");

            int sessionId = ConvertBrokeredSessionIdToActualSessionId(payload.SessionId);
            int result = 0;
            // The script receives the local session number and the window handle, in that order.
            string[] args = { sessionId.ToString(), payload.ApplicationId.ToString() };
            // The script's exit code is passed back unchanged as the reply's ErrorCode.
            result = AgentUtils.ExecScriptWithExitValue(GetScript("endApplication"), args);

            EndApplicationReply endAppReply = new EndApplicationReply();
            endAppReply.ErrorCode = result;

            Plugin.TraceExit($"DirectorPluginSyncImp.EndApplication: Exit - Window handle {payload.ApplicationId}. Result {result}");
            return endAppReply;
        }

        public GetApplicationIconReply GetApplicationIcon(GetApplicationIconPayload payload)
        {
            Plugin.TraceEntry($"DirectorPluginSyncImp.GetApplicationIcon: Enter - Window handle {payload.ApplicationId}");

            int sessionId = ConvertBrokeredSessionIdToActualSessionId(payload.SessionId);
            GetApplicationIconReply reply = new GetApplicationIconReply();

            string[] args = { sessionId.ToString(), payload.ApplicationId.ToString() };
            // The script prints the path of an image file for the window. Empty output leaves Icon
            // unset in the reply.
            string result = AgentUtils.ExecScript(GetScript("icon4win"), args);

            if (!string.IsNullOrEmpty(result))
            {
                Plugin.TraceInformation($"DirectorPluginSyncImp.GetApplicationIcon: Reading icon for application - Window handle {payload.ApplicationId}");

                try
                {
                    // ImageSharp detects the file's format while loading, and the image is
                    // re-encoded in that same format into memory.
                    using (var image = SixLabors.ImageSharp.Image.Load(result, out var format))
                    using (var ms = new MemoryStream())
                    {
                        image.Save(ms, format);
                        ms.Flush();
                        // ToArray copies the whole stream content regardless of the current
                        // position.
                        reply.Icon = ms.ToArray();
                    }
                }
                // Catch the exception if the file is malformed. Let the client side handle it.
                catch (Exception exception) when (exception is IOException || exception is ImageFormatException)
                {
                    // Only IO and format errors are caught here, leaving Icon null. Other
                    // exceptions propagate, but the finally block still runs.
                    Plugin.TraceError($"DirectorPluginSyncImp.GetApplicationIcon: Error getting icon for application with window handle {payload.ApplicationId}. Error: {exception.Message}");
                    PluginDebug.TraceInformation($"Exception: ", exception);
                }
                finally
                {
                    try
                    {
                        // The temporary image is removed whether decoding succeeded or failed. A
                        // failed delete is only logged.
                        File.Delete(result);
                    }
                    catch (IOException)
                    {
                        Plugin.TraceInformation($"DirectorPluginSyncImp.GetApplicationIcon: Unable to delete {result}");
                    }

                }

                Plugin.TraceInformation($"DirectorPluginSyncImp.GetApplicationIcon: Got icon - Window handle {payload.ApplicationId}");
            }

            Plugin.TraceExit($"DirectorPluginSyncImp.GetApplicationIcon: Exit - Window handle {payload.ApplicationId}");
            return reply;
        }

        public Collection<RunningProcess> EnumerateProcesses(EnumerateTasksPayload payload)
        {
            int sessionId = ConvertBrokeredSessionIdToActualSessionId(payload.SessionId);
            Plugin.TraceEntry($"DirectorPluginSyncImp.EnumerateProcesses: Enter - Window handle {sessionId}");

            Collection<RunningProcess> processList = new Collection<RunningProcess>();

            string[] args = { sessionId.ToString() };

            // Each output line is expected to hold pid, session id, user, private memory in KB,
            // CPU percentage and process name.
            string[] lines = AgentUtils.ExecScriptMultiline(GetScript("enumtasks"), args);
            Plugin.TraceEntry($"DirectorPluginSyncImp.EnumerateProcesses: Successfully got processes for session ID {sessionId}. Processing returned list.");
            PluginDebug.TraceInformation($"DirectorPluginSyncImp.EnumerateTasks: Returned {lines.Length} applications");

            // For example, "812 3 root 20480 12.7 bash" gives pid 812, session 3, user root, 20480
            // KB and CPU "12.7". The user must contain no whitespace, and the CPU value must
            // contain a decimal point or the line does not match.
            string pattern = @"(\d+)\s+(\d+)\s+(\S+)\s+(\d+)\s+(\d+\.\d+)\s+(.*)";

            foreach (string line in lines)
            {
                PluginDebug.TraceInformation($"Processing Application (PID    SessionID    Username    Memory    CPU    ProcessName): {line}");
                Match match = Regex.Match(line, pattern);

                Plugin.TraceInformation($"DirectorPluginSyncImp.EnumerateProcesses: Process: {line}");

                // Six capture groups plus the whole match always give seven groups on success.
                if (match.Success && match.Groups.Count == 7)
                {
                    string strOfPid = match.Groups[1].Value;
                    string strOfSessionId = match.Groups[2].Value;
                    string strOfUsername = match.Groups[3].Value;
                    string strOfMemory = match.Groups[4].Value;
                    // Keeps only the digits before the point, so 12.7 becomes 12 and 99.9 becomes
                    // 99. The CPU value is truncated, not rounded. The pattern guarantees a dot,
                    // so IndexOf never returns -1 here.
                    string strOfCpuUsage = match.Groups[5].Value.Substring(0, match.Groups[5].Value.IndexOf("."));
                    string strOfProcessName = match.Groups[6].Value;

                    int pid = 0;
                    int sessId = 0;
                    int numOfMemory = 0;
                    int numOfCpuUsage = 0;

                    // A line is dropped if any numeric field fails to parse. For example, memory
                    // above int.MaxValue KB is rejected rather than wrapped.
                    if (!String.IsNullOrEmpty(strOfPid) && int.TryParse(strOfPid, out pid) &&
                        !String.IsNullOrEmpty(strOfSessionId) && int.TryParse(strOfSessionId, out sessId) &&
                        !String.IsNullOrEmpty(strOfUsername) &&
                        !String.IsNullOrEmpty(strOfMemory) && int.TryParse(strOfMemory, out numOfMemory) &&
                        !String.IsNullOrEmpty(strOfCpuUsage) && int.TryParse(strOfCpuUsage, out numOfCpuUsage) &&
                        !String.IsNullOrEmpty(strOfProcessName))
                    {
                        RunningProcess process = new RunningProcess
                        {
                            ProcessId = pid,
                            SessionId = sessId,
                            UserName = strOfUsername,
                            MemoryPrivateInKB = numOfMemory,
                            CpuUsagePercent = numOfCpuUsage,
                            ProcessName = strOfProcessName
                        };

                        processList.Add(process);
                        Plugin.TraceInformation($"DirectorPluginSyncImp.EnumerateProcesses: Process added");
                    }
                }
            }

            Plugin.TraceExit($"DirectorPluginSyncImp.EnumerateProcesses: Exit - Window handle {sessionId}");
            return processList;
        }

        public EndProcessReply EndProcess(EndProcessPayload payload)
        {
            Plugin.TraceEntry($"DirectorPluginSyncImp.EndProcess: Enter - Window handle {payload.ProcessId}");

            int result = 0;
            // Sends signal 9 to the given pid directly, without going through the script directory
            // or checking the session.
            string[] args = { "-9", payload.ProcessId.ToString() };
            // The exit status of kill is returned as ErrorCode, where 0 means the signal was
            // delivered.
            result = AgentUtils.ExecScriptWithExitValue("/bin/kill", args);

            EndProcessReply endProcessReply = new EndProcessReply();
            endProcessReply.ErrorCode = result;

            Plugin.TraceInformation($"DirectorPluginSyncImp.EndProcess: Exit - Window handle {payload.ProcessId}. Result {result}");
            return endProcessReply;
        }

        public GetRAConnectionStringReply GetRAConnectionString(GetRAConnectionStringPayload payload)
        {
            string sessionInfo = payload.SessionId;
            Plugin.TraceEntry($"DirectorPluginSyncImp.GetRAConnectionString: Enter - sessionInfo {sessionInfo}");

            // formatted result string.
            string formattedVncConnInfo = "";
            // the vnc password string.
            string vncPassword = "";
            // the port which the ceip server should use to connect to local for shadow session, will be returned to the client ceip.
            int vncPortNumber = -1;

            // Every return path fills RAConnectionString from ShadowingReturnStr, so the caller
            // always receives the four-field string.
            GetRAConnectionStringReply response = new GetRAConnectionStringReply();

            // get session id int
            int sessionId = ConvertBrokeredSessionIdToActualSessionId(sessionInfo);

            // if shadowing not enabled, return shadowing not allowed response already.
            if (!GetEnableSessionShadowing())
            {
                Plugin.TraceInformation("DirectorPluginSyncImp.GetRAConnectionString: Session shadowing not enabled in confdb.");
                formattedVncConnInfo = String.Format(ShadowingReturnStr, "False", "False", vncPortNumber, vncPassword);
                response.RAConnectionString = formattedVncConnInfo;
                Plugin.TraceExit("DirectorPluginSyncImp.GetRAConnectionString: Exit");
                return response;
            }

            // cannot use key to identify a session, the sid is only currently unique.
            ShadowSession session;
            // Request type sent to the popup script. It is 1 when there is no record or the
            // recorded server's port has no listener, and 2 when a recorded server is still
            // listening. A value of 2 also causes that server to be killed before a new one
            // starts.
            int reqType = 1;
            // if the vnc server no longer exists, we need to ask the user to re-allow it, otherwise we can reuse it.
            lock (g_shadowLock)
            {
                // The lock is released before the user prompt, so the map can change while the
                // prompt is shown. It is checked again below.
                if (shadowSessionMap.TryGetValue(sessionInfo, out session))
                {
                    reqType = IsLocalPortFree(session.PortNumber) ? 1 : 2;
                }
            }

            // query whether the user allows the connection every time.
            // reasult == 2 : allow
            // reasult == 3 : not allow
            // reasult == other or exception : not allow

            if (!GetUserDecision(sessionId, reqType))
            {
                // On refusal nothing is started and no port is reserved, but pruning still runs
                // before returning.
                Plugin.TraceInformation("DirectorPluginSyncImp.GetRAConnectionString: User does not allow shadowing for this session.");
                formattedVncConnInfo = String.Format(ShadowingReturnStr, "False", "False", vncPortNumber, vncPassword);
                response.RAConnectionString = formattedVncConnInfo;
            }
            else
            {
                // we need to generate a vnc connection info string if the user allows the shadowing.

                // if the vnc server has been killed (e.g. because of sleeping while idle), remove the record, otherwise we cannot start anothter one
                // since sessionKey is not a unique key for a session, we need check whether the vnc server still exists.
                lock (g_shadowLock)
                {
                    // Any existing record for this key is dropped, so a fresh server with a new
                    // port and password is started on every accepted request.
                    if (shadowSessionMap.TryGetValue(sessionInfo, out session))
                    {
                        Plugin.TraceInformation($"DirectorPluginSyncImp.GetRAConnectionString: Check whether VNC server for session: { sessionInfo }! still exists");
                        if (2 == reqType)
                        {
                            Plugin.TraceInformation($"DirectorPluginSyncImp.GetRAConnectionString: terminate current vnc server for {sessionInfo}");
                            session.KillShadowSession(GetScript("sessionshadowing"));
                        }
                        Plugin.TraceInformation($"DirectorPluginSyncImp.GetRAConnectionString: VNC server no longer exists for session: { sessionInfo }, remove the record.");
                        // Called while g_shadowLock is held. RemoveVncServerRecord then takes
                        // g_portLock, which fixes the lock order as shadow before port.
                        RemoveVncServerRecord(session);
                    }
                }

                // get a free port for new vnc server.
                vncPortNumber = GetFreePortInRange(g_portLowerBound, g_portUpperBound);
                // -1 means all 99 ports in the range are reserved or already have a listener. The
                // reply then reports port -1 with shadowing disallowed.
                if (vncPortNumber < 0)
                {
                    Plugin.TraceInformation($"DirectorPluginSyncImp.GetRAConnectionString: Could not find a free port for shadowing.");
                    formattedVncConnInfo = String.Format(ShadowingReturnStr, "False", "False", vncPortNumber, vncPassword);
                }
                else
                {
                    bool useSSL = GetShaodwingUseSSL();
                    // get password as random string.
                    vncPassword += GeneratePassword();
                    // the ceip server might be on another machine, so save password to local file.
                    string passwordFilePath = GeneratePasswordFilePath();

                    Plugin.TraceInformation($"DirectorPluginSyncImp.GetRAConnectionString: Shadow session for session: { sessionInfo }, sessionId {sessionId}");
                    // the ceip server uses sessionId to shadow the session.
                    string[] args = { "--startserver", sessionId.ToString(), vncPortNumber.ToString(), vncPassword, passwordFilePath, useSSL.ToString() };
                    string[] lines = AgentUtils.ExecScriptMultiline(GetScript("sessionshadowing"), args);
                    // Returns -1 if no VNCPID line appears, and 0 if the value after the colon is
                    // not a number. Both values count as failure below.
                    int procNumber = GetProceNumberFromResult(lines);

                    // script call succeed
                    if (procNumber > 0)
                    {
                        lock (g_shadowLock)
                        {
                            // if there already exist a vnc for the same session in the map, terminate it.
                            ShadowSession currentSession;
                            // Another request for the same key may have stored a record while the
                            // prompt and the script ran outside the lock. That server is killed
                            // and its record removed, so the following Add does not throw on a
                            // duplicate key.
                            if (shadowSessionMap.TryGetValue(sessionInfo, out currentSession))
                            {
                                Plugin.TraceInformation($"DirectorPluginSyncImp.GetRAConnectionString: Shadow requests for session: { sessionInfo } appear too fast, terminate previous server");
                                currentSession.KillShadowSession(GetScript("sessionshadowing"));
                                RemoveVncServerRecord(currentSession);
                            }

                            shadowSessionMap.Add(sessionInfo, new ShadowSession(vncPortNumber, procNumber, vncPassword, passwordFilePath, sessionInfo));
                            Plugin.TraceInformation($"DirectorPluginSyncImp.GetRAConnectionString: send shadow session info to ceip server: { sessionInfo }");
                        }

                    }
                    else
                    {
                        Plugin.TraceError($"DirectorPluginSyncImp.GetRAConnectionString: Setup VNC server failed.");
                        lock (g_portLock)
                        {
                            Plugin.TraceInformation($"DirectorPluginSyncImp.GetRAConnectionString: remvoe port record: {vncPortNumber}");
                            // Releases the reserved port after a failed start so a later call can
                            // choose it again.
                            portUsageSet.Remove(vncPortNumber);
                        }
                    }

                    Plugin.TraceInformation($"DirectorPluginSyncImp.GetRAConnectionString: procNumber {procNumber}");
                    // For example, a success reads
                    // "ShadowAllowed:True;UseSSL:False;PortNumber:6001;Password:" followed by 32
                    // hex digits. A failed start reports False with the port that was tried.
                    formattedVncConnInfo = String.Format(ShadowingReturnStr, (procNumber > 0) ? "True" : "False", useSSL.ToString(), vncPortNumber, vncPassword);
                }

            }

            // Drops every recorded server whose port currently has no listener, along with its
            // password file and port reservation.
            RemoveFreedVncServerRecords();
            // print hash table for debug
            lock (g_shadowLock)
            {
                foreach (KeyValuePair<string, ShadowSession> record in shadowSessionMap)
                {
                    Plugin.TraceInformation($"DirectorPluginSyncImp.GetRAConnectionString: key: {record.Key}, session: {record.Value}");
                }
            }

            Plugin.TraceInformation($"DirectorPluginSyncImp.GetRAConnectionString: Port used: ");
            lock (g_portLock)
            {
                foreach (int port in portUsageSet)
                {
                    Plugin.TraceInformation($"DirectorPluginSyncImp.GetRAConnectionString: {port}");
                }
            }

            response.RAConnectionString = formattedVncConnInfo;
            Plugin.TraceInformation($"DirectorPluginSyncImp.GetRAConnectionString: Exit");
            return response;
        }

        public GPODataReply GetGPOData(GPODataPayload payload)
        {
            Plugin.TraceEntry("DirectorPluginSyncImp.GetGPOData: Enter");
            GPODataReply resp = new GPODataReply();

            Plugin.TraceExit("DirectorPluginSyncImp.GetGPOData: Yet to implement, return dummy values.");
            Plugin.TraceExit("DirectorPluginSyncImp.GetGPOData: Exit");
            return resp;
        }

        public ProfileLoadReply GetProfileLoadData(ProfileLoadPayload profileLoadPayload)
        {
            Plugin.TraceEntry("DirectorPluginSyncImp.GetProfileLoadData: Enter");
            ProfileLoadReply resp = new ProfileLoadReply();

            Plugin.TraceExit("DirectorPluginSyncImp.GetProfileLoadData: Yet to implement, return dummy values.");
            Plugin.TraceExit("DirectorPluginSyncImp.GetProfileLoadData: Exit");
            return resp;
        }

        public StartupMetricsReply GetStartupMetricsData(StartupMetricsPayload startupMetricsPayload)
        {
            Plugin.TraceEntry("DirectorPluginSyncImp.GetStartupMetricsData: Enter");
            StartupMetricsReply resp = new StartupMetricsReply();

            Plugin.TraceExit("DirectorPluginSyncImp.GetStartupMetricsData: Yet to implement, return dummy values.");
            Plugin.TraceExit("DirectorPluginSyncImp.GetStartupMetricsData: Exit");
            return resp;
        }
        #endregion

        #region Private Views and Functions

        /**
        * In call case, we need to remove the expired vnc record which has not been triggerred at beginning of the call.
        */
        private void RemoveFreedVncServerRecords()
        {
            // Keys are collected first because removing entries from a Dictionary while
            // enumerating it throws InvalidOperationException.
            IList<string> removingRecords = new List<string>();
            Plugin.TraceEntry("DirectorPluginSyncImp.removeFreedVncServerRecords: Enter ");

            lock (g_shadowLock)
            {
                foreach (KeyValuePair<string, ShadowSession> record in shadowSessionMap)
                {
                    // A record counts as ended when no TCP listener is bound to its port.
                    if (IsLocalPortFree(record.Value.PortNumber))
                    {
                        removingRecords.Add(record.Key);
                    }
                }

                foreach (string key in removingRecords)
                {
                    ShadowSession removedSession;
                    if (shadowSessionMap.TryGetValue(key, out removedSession))
                    {
                        RemoveVncServerRecord(removedSession);
                    }
                }
            }

            Plugin.TraceExit("DirectorPluginSyncImp.removeFreedVncServerRecords: Exit ");
        }

        /// <summary>
        /// Expects the caller to hold g_shadowLock, since it removes from shadowSessionMap without
        /// taking that lock itself. Both callers in this class hold it.
        /// </summary>
        private void RemoveVncServerRecord(ShadowSession session)
        {
            Plugin.TraceEntry(String.Format("DirectorPluginSyncImp.removeVncServerRecord: Remove VNC server record for session {0}", session.SessionKey));

            // The password file is deleted before the record is dropped, so the path is still
            // known when the file is removed.
            session.DeletePasswordFile();
            shadowSessionMap.Remove(session.SessionKey);
            lock (g_portLock)
            {
                Plugin.TraceExit(String.Format("DirectorPluginSyncImp.removeVncServerRecord: Remove port record: {0}", session.PortNumber));
                portUsageSet.Remove(session.PortNumber);
            }
        }

        /**
        * generate path for storage of the password file
        */
        private string GeneratePasswordFilePath()
        {
            // GetRandomFileName returns eight characters, a dot and three characters. With the dot
            // removed, for example, "ab3xk2qz.f0p" gives "/var/xdl/.ab3xk2qzf0p.passwd".
            string path = string.Format(g_passwdPath, Path.GetRandomFileName().Replace(".", ""));

            Plugin.TraceExit(String.Format("DirectorPluginSyncImp.generatePasswordFilePath: generate password file path {0}", path));
            return path;
        }

        /**
        * extract the proc number from the script output, return -1 if nothing found.
        */
        private int GetProceNumberFromResult(string[] lines)
        {
            // Every line containing the marker is parsed, so the last one wins. If no line
            // contains it, the result stays -1.
            int procNumber = -1;

            foreach (string line in lines)
            {
                if (line.Contains(g_pidStr))
                {
                    // Takes the text after the first colon. For example, "VNCPID:4321" gives 4321.
                    // A failed TryParse sets procNumber to 0.
                    int.TryParse(line.Split(":")[1], out procNumber);
                }
            }
            return procNumber;
        }

        /**
        * Generate random password.
        */
        private string GeneratePassword()
        {
            // A new GUID without its dashes gives a 32-character lowercase hex string.
            return System.Guid.NewGuid().ToString().Replace("-", "");
        }

        /**
        * Get free port number between two values, both included.
        */
        private int GetFreePortInRange(int from, int to)
        {
            // The search and the reservation happen under one lock, so two concurrent calls never
            // receive the same port.
            lock (g_portLock)
            {
                for (int i = from; i <= to; i++)
                {
                    // Scans upward and returns the lowest usable port. For example, if 6001 is
                    // already reserved and 6002 has a listener, 6003 is returned and reserved.
                    if (!portUsageSet.Contains(i) && IsLocalPortFree(i))
                    {
                        portUsageSet.Add(i);
                        Plugin.TraceExit(String.Format("DirectorPluginSyncImp.getFreePortInRange: get free port {0}", i));
                        return i;
                    }
                }
            }

            return -1;
        }

        /**
        * Check whether the given local port is free with current active tcp connections.
        */
        private bool IsLocalPortFree(int port)
        {
            bool isAvailable = true;
            // Lists every TCP listener on the machine on any address, IPv4 or IPv6, not just those
            // started here. Only the port number is compared.
            System.Net.IPEndPoint[] tcpConnInfoArray = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners();

            foreach (System.Net.IPEndPoint info in tcpConnInfoArray)
            {
                if (info.Port == port)
                {
                    isAvailable = false;
                    break;
                }
            }

            return isAvailable;
        }
        #endregion

        #region Helper functions

        private static int ConvertBrokeredSessionIdToActualSessionId(Guid sessionKey)
        {
            // Guid.ToString gives the hyphenated lowercase form, which the string overload then
            // upper-cases and wraps in braces.
            return ConvertBrokeredSessionIdToActualSessionId(sessionKey.ToString());
        }

        private static int ConvertBrokeredSessionIdToActualSessionId(string sessionKey)
        {
            IRegistry registry = new Registry();

            try
            {
                // The tripled braces in the interpolated string produce literal braces. For
                // example, "1a2b-…" becomes "{1A2B-…}", the form used as value names under the
                // session map key.
                string wkgSessKeyUpperCase = $@"{{{sessionKey.ToUpper()}}}";
                Plugin.TraceEntry($@"DirectorPluginSyncImp.ConvertBrokeredSessionIdToActualSessionId: Enter - Session Key: '{wkgSessKeyUpperCase}'");

                IRegistryKey ctxSessKey = registry.LocalMachine.OpenSubkey(g_ctxSessionKey);

                if (ctxSessKey != null)
                {
                    try
                    {
                        // The stored value must be an int for this cast to succeed. A missing
                        // value comes back as the default -1.
                        int sessionId = (int)ctxSessKey.GetValue(wkgSessKeyUpperCase, -1);
                        // -1 is turned into an exception, so callers never receive -1 and must
                        // expect a throw for ended sessions.
                        if (sessionId != -1)
                        {
                            Plugin.TraceInformation($@"DirectorPluginSyncImp.ConvertBrokeredSessionIdToActualSessionId: Found Session ID: '{sessionId}'");
                            return sessionId;
                        }
                        else
                        {
                            Plugin.TraceInformation($@"DirectorPluginSyncImp.ConvertBrokeredSessionIdToActualSessionId: Error: Session ID for Key '{wkgSessKeyUpperCase}' not found in Registry.");
                            throw new Exception($@"Director Plugin: Unable to determine session ID for user session. NULL session ID returned for Session Key '{wkgSessKeyUpperCase}'. The session possibly no longer exists.");
                        }
                    }
                    finally
                    {
                        // The key is closed on both the found and the not-found path.
                        ctxSessKey.Close();
                    }
                }
                else
                {
                    Plugin.TraceInformation($@"DirectorPluginSyncImp.ConvertBrokeredSessionIdToActualSessionId: Error: Registry Key '{g_ctxSessionKey}' is null");
                    throw new Exception($"Director Plugin: Registry key '{g_ctxSessionKey}' not found. NULL value returned.");
                }
            }
            finally
            {
                Plugin.TraceExit(@"DirectorPluginSyncImp.ConvertBrokeredSessionIdToActualSessionId: Exit");
            }
        }

        private static string GetSessionConnectionInfoString(string keyName, int sessionId)
        {
            Registry registry = new Registry();

            try
            {
                // For session 5, the placeholder is filled to give a path ending in
                // Session\5\Connection.
                string tmpKeyPath = string.Format(g_ctxSessionConnectionKey, sessionId);

                Plugin.TraceEntry($@"DirectorPluginSyncImp.getSessionConnectionInfoString: Enter - registry path: '{tmpKeyPath}'");

                IRegistryKey connInfoKey = registry.LocalMachine.OpenSubkey(tmpKeyPath);

                if (connInfoKey != null)
                {
                    try
                    {
                        // The value must be a string. Null, meaning a missing value, is turned
                        // into an exception after the key is closed in the finally block.
                        string usingHdxProtocolString = (string)connInfoKey.GetValue(keyName);
                        if (usingHdxProtocolString != null)
                        {
                            Plugin.TraceEntry($@"DirectorPluginSyncImp.getSessionConnectionInfoString: Found value: {usingHdxProtocolString} for key: {keyName} ");
                            return usingHdxProtocolString;
                        }
                        else
                        {
                            Plugin.TraceEntry($@"DirectorPluginSyncImp.getSessionConnectionInfoString: Error: Value for Key '{keyName}' not found in Registry.");
                            throw new Exception($@"Director Plugin: Unable to get value for key: {keyName}");
                        }
                    }
                    finally
                    {
                        connInfoKey.Close();
                    }
                }
                else
                {
                    Plugin.TraceEntry($"DirectorPluginSyncImp.getSessionConnectionInfoString: Error: Registry Key '{tmpKeyPath}' is null");
                    throw new Exception($"Director Plugin: Registry key '{tmpKeyPath}' not found. NULL value returned.");
                }
            }
            finally
            {
                Plugin.TraceExit(@"DirectorPluginSyncImp.getSessionConnectionInfoString: Exit");
            }
        }

        private IRegistryKey GetRegistryKey()
        {
            // The key is kept open for the life of the instance and shared by the script and
            // shadowing getters.
            if (m_RegistryKey == null)
            {
                IRegistry registry = new Registry();
                m_RegistryKey = registry.LocalMachine.OpenSubkey(VdaRegistryRoot);
            }
            return m_RegistryKey;
        }

        private string GetScriptPath()
        {
            if (String.IsNullOrEmpty(m_ScriptPath) && GetRegistryKey() != null)
            {
                // If the value is missing it stays null and is read again on the next call.
                m_ScriptPath = (string)GetRegistryKey().GetValue("ScriptPath");
            }

            return m_ScriptPath;
        }

        private string GetScriptFileExt()
        {
            if (string.IsNullOrEmpty(m_ScriptExt) && GetRegistryKey() != null)
            {
                // Defaults to ".sh" only when the value is absent. When the root key cannot be
                // opened, the result stays null and GetScript adds no extension.
                m_ScriptExt = (string)GetRegistryKey().GetValue("ScriptExtension", ".sh");
            }

            return m_ScriptExt;
        }

        private string GetScript(string name)
        {
            string scriptExt = GetScriptFileExt();
            if (!string.IsNullOrEmpty(scriptExt))
            {
                // Accepts the extension with or without a leading dot. Both "sh" and ".sh" turn
                // "enumapps" into "enumapps.sh", and an empty extension leaves the name bare.
                if (!scriptExt.StartsWith("."))
                {
                    name += ".";
                }
                name += scriptExt;
            }

            // For example, a ScriptPath of "/opt/scripts" gives "/opt/scripts/enumapps.sh".
            return Path.Combine(GetScriptPath(), name);
        }

        /// <summary>
        /// Look for option to allow shadowing in VDA reg settings. Default to shadowing allowed when option does not exist
        /// </summary>
        /// <returns>true if RDP shadowing option is enabled, false otherwise</returns>
        private bool GetEnableSessionShadowing()
        {
            if (GetRegistryKey() != null)
            {
                // Read again on every call, so registry changes take effect on the next request.
                // Any non-zero value enables shadowing: 0 gives false, and 1 or 2 give true.
                int intEnableSessionShadowing = (int)GetRegistryKey().GetValue(EnableSessionShadowing, defaultEnableSessionShadowing);
                m_enableSessionShadowing = intEnableSessionShadowing == 0 ? false : true;
            }

            Plugin.TraceExit($"DirectorPluginSyncImp.GetEnableSessionShadowing: Exit - Shadowing enabled: {m_enableSessionShadowing}");
            return m_enableSessionShadowing;
        }

        /// <summary>
        /// Look for option to use ssl shadowing in VDA reg settings. Default to do not use ssl shadowing when option does not exist
        /// </summary>
        /// <returns>true if use ssl shadow, false otherwise</returns>
        private bool GetShaodwingUseSSL()
        {
            if (GetRegistryKey() != null)
            {
                // Follows the same rule as shadowing enablement, with a default of 0 (SSL off)
                // when the value is absent.
                int intShadowingUseSSL = (int)GetRegistryKey().GetValue(ShadowingUseSSL, defaultShadowingUseSSL);
                m_shadowingUseSSL = intShadowingUseSSL == 0 ? false : true;
            }

            Plugin.TraceExit($"DirectorPluginSyncImp.GetShaodwingUseSSL: Exit - Shadowing use ssl: {m_shadowingUseSSL}");
            return m_shadowingUseSSL;
        }

        /// <summary>
        /// Execute the get-decision script.
        /// </summary>
        /// <returns>true if the user click allow, false otherwise</returns>
        private bool GetUserDecision(int sessionId, int reqType)
        {
            bool ret = false;

            Plugin.TraceEntry($"DirectorPluginSyncImp.GetUserDecision: Enter - get user decision for session {sessionId}");

            // request user for decision. on front end this is a message box with Allow/Reject button.
            string[] args = { "--popupquery", sessionId.ToString(), reqType.ToString() };

            // The script's exit code carries the user's choice rather than a success status.
            int reasult = AgentUtils.ExecScriptWithExitValue(GetScript("sessionshadowing"), args);
            if (2 == reasult)
            {
                Plugin.TraceExit("DirectorPluginSyncImp.GetUserDecision: Exit - user decision: Allow");
                ret = true;
            }
            else if (3 == reasult)
            {
                Plugin.TraceExit("DirectorPluginSyncImp.GetUserDecision: Exit - user decision: Not Allow");
            }
            else
            {
                Plugin.TraceExit("DirectorPluginSyncImp.GetUserDecision: Exit - get user decision failed");
            }
            return ret;
        }

        private double GetProcessorPercentageTotal()
        {
            // FindPerformanceCounter returns null when the counter is absent. Each getter then
            // returns 0, so a missing counter looks the same as an idle one.
            var cpuCounter = (IPerformanceCounter)PerformanceCounters.GetInstance().FindPerformanceCounter("Processor", "ProcessorPercentTime", "_Total");
            if (cpuCounter != null)
            {
                return cpuCounter.NextValue();
            }

            return 0;
        }

        private double GetMemoryPercentageUsed()
        {
            var memoryCounter = (IPerformanceCounter)PerformanceCounters.GetInstance().FindPerformanceCounter("Memory", "MemoryPercentUsage");
            if (memoryCounter != null)
            {
                return memoryCounter.NextValue();
            }

            return 0;
        }

        private float GetPhysicalTransfersPerSecond()
        {
            // Returns float, unlike the other three getters, to match
            // AverageDiskTransfersPerSecond, which receives it unrounded.
            var transferCounter = (IPerformanceCounter)PerformanceCounters.GetInstance().FindPerformanceCounter("PhysicalDisk", "DiskAverageSecondsPerTransfer");
            if (transferCounter != null)
            {
                return transferCounter.NextValue();
            }

            return 0;
        }

        private double GetPhysicalDiskQueueLength()
        {
            // The value read here is rounded to an int by GetDiskOperationSpec.
            var queueCounter = (IPerformanceCounter)PerformanceCounters.GetInstance().FindPerformanceCounter("PhysicalDisk", "DiskTotalQueueLength");
            if (queueCounter != null)
            {
                return queueCounter.NextValue();
            }

            return 0;
        }
        #endregion
    }
}
