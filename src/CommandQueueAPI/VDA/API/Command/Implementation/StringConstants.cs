/*
 * Holds the fixed strings used by the command implementations: Windows performance-counter
 * category, counter and instance names, profile and session labels, and short metric codes for
 * client, server and profile-management startup. The three static arrays at the end group those
 * codes so each set can be walked in declared order. Several labels are kept outside every array.
 */
using System.Diagnostics.CodeAnalysis;

namespace Obrotro.Dmc.Vda.Command.Implementation
{
    /// <summary>
    /// Command constants
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1724:TypeNamesShouldNotMatchNamespaces",
        Justification = "Duplicate name not raised by previous file analysis")]
    internal static class StringConstants
    {
        /// <summary>
        /// The counter for free physical memory under the Memory category, whose name is
        /// SystemMemory.
        /// </summary>
        internal const string AvailableMemoryBytes = "Available Bytes";
        /// <summary>
        /// This is the same text as DiskLatency below, so the two constants are interchangeable as
        /// strings.
        /// </summary>
        internal const string AverageDiskTransfer = "Avg. Disk sec/Transfer";
        internal const string ObrotroProfileManagement = "Obrotro Profile Management";
        internal const string Delimiter = ";";
        internal const string DiskQueueLength = "Current Disk Queue Length";
        internal const string DiskSize = "DiskSize";
        internal const string ICALatency = "ICA Session";
        internal const string Idle = "Idle";
        /// <summary>
        /// The counter in the Process category that gives a process instance its numeric process
        /// id.
        /// </summary>
        internal const string IdProcess = "ID Process";
        internal const string LastRecordedICALatency = "Latency - Last Recorded";
        internal const string LogonDuration = "Logon Duration";
        /// <summary>
        /// The Process-category counter for private working set, reported in bytes.
        /// </summary>
        internal const string MemoryArg = "Working Set - Private";
        internal const string Process = "Process";
        internal const string Processor = "Processor";
        /// <summary>
        /// This is the same text as ProcessArg; both the Processor and Process categories expose a
        /// counter with this name.
        /// </summary>
        internal const string PercentProcessorTime = "% Processor Time";
        internal const string ProfilePath = "Obrotro Profile Path";
        internal const string PhysicalDisk = "PhysicalDisk";
        internal const string ProcessArg = "% Processor Time";
        internal const string Separator = ":";
        internal const string SystemMemory = "Memory";
        /// <summary>
        /// The instance name that aggregates every instance of a category, such as all processors
        /// or all disks.
        /// </summary>
        internal const string Total = "_Total";
        internal const string TotalPhysicalMemory = "Total Physical Memory";
        internal const string UserName = "User Name";
        internal const string vCPU = "vCPU";

        // Guest HDX Insight Related

        internal const string DiskReadsPerSecond = "Disk Reads/sec";
        /// <summary>
        /// This pairs with DiskReadsPerSecond, and both are PhysicalDisk counters.
        /// </summary>
        internal const string DiskWritesPerSecond = "Disk Writes/sec";
        internal const string DiskLatency = "Avg. Disk sec/Transfer";

        // Startup Metrics

        internal const string ClientStartup = "ClientStartup";
        /// <summary>
        /// Client-side metric codes; each one from here through TRWD is listed in
        /// ClientStartupMetrics.
        /// </summary>
        internal const string AECD = "AECD";
        internal const string CFDCD = "CFDCD";
        internal const string COCD = "COCD";
        internal const string IFDCD = "IFDCD";
        internal const string LPWD = "LPWD";
        internal const string NRCD = "NRCD";
        internal const string NRWD = "NRWD";
        internal const string RECD = "RECD";
        internal const string REWD = "REWD";
        internal const string SCCD = "SCCD";
        internal const string SCD = "SCD";
        internal const string SLCD = "SLCD";
        internal const string TRWD = "TRWD";

        //server data
        internal const string ServerStartup = "ServerStartup";
        /// <summary>
        /// Unlike the server codes that follow, this is not part of ServerStartupMetrics.
        /// </summary>
        internal const string ServerEndTime = "EndTime";
        internal const string CASD = "CASD";
        internal const string CONSD = "CONSD";
        internal const string COSD = "COSD";
        internal const string DMSD = "DMSD";
        internal const string PCSD = "PCSD";
        internal const string PNCOSD = "PNCOSD";
        internal const string SCSD = "SCSD";
        internal const string SSSD = "SSSD";

        //upm server data
        internal const string UpmServerStartup = "UpmServerStartup";
        /// <summary>
        /// Profile-management codes; these four plus SSSDCorrection make up
        /// UPMServerStartupMetrics.
        /// </summary>
        internal const string PLSD = "PLSD";
        internal const string LESD = "LESD";
        internal const string ALSD = "ALSD";
        internal const string GPSD = "GPSD";
        internal const string SSSDCorrection = "SSSDCorrection";
        /// <summary>
        /// This event label and those below it belong to none of the three arrays.
        /// </summary>
        internal const string ProfileLoadStart = "ProfileLoadStart";
        internal const string UPMStart = "UPMStart";
        internal const string ProfileLoaded = "ProfileLoaded";
        internal const string LogonScriptsStart = "LogonScriptsStart";
        internal const string LogonScriptsComplete = "LogonScriptsComplete";
        internal const string GroupPolicyStart = "GroupPolicyStart";
        internal const string GroupPolicyComplete = "GroupPolicyComplete";
        internal const string DesktopReady = "DesktopReady";

        /// <summary>
        /// Holds the 13 client codes; the ClientStartup label itself is not included.
        /// </summary>
        internal static string[] ClientStartupMetrics = new string[]{
            AECD,
            CFDCD,
            COCD,
            IFDCD,
            LPWD,
            NRCD,
            NRWD,
            RECD,
            REWD,
            SCCD,
            SCD,
            SLCD,
            TRWD};

        /// <summary>
        /// Holds the 8 server codes; ServerStartup and ServerEndTime are left out.
        /// </summary>
        internal static string[] ServerStartupMetrics = new string[] {
            CASD,
            CONSD,
            COSD,
            DMSD,
            PCSD,
            PNCOSD,
            SCSD,
            SSSD};

        /// <summary>
        /// Holds the 5 profile-management codes, ending with SSSDCorrection, whose name begins with
        /// the server code SSSD.
        /// </summary>
        internal static string[] UPMServerStartupMetrics = new string[] {
            PLSD,
            LESD,
            ALSD,
            GPSD,
            SSSDCorrection};
    }
}
