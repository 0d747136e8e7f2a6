/*
 * Defines an application-type enum and a static table of string command names, one for each plugin
 * operation, plus the plugin's own name.
 */
namespace Obrotro.Dmc.Vda.Command
{
		public enum AppType
		{
			Local,
			Hosted,
			AppV
		}

		/// <summary>
		/// These are const fields, so their values are copied into any assembly compiled against
		/// them, and changing one requires rebuilding those callers.
		/// </summary>
		public static class CommandNameConstants
		{
			public const string PluginName = "DirectorPlugin";

			public const string GetWindowsSessionId = "GetWindowsSessionId";

			public const string GetIcaLatency = "GetIcaLatency";

			public const string GetDiskOperationSpec = "GetDiskOperationSpec";

			/// <summary>
			/// The string differs from the member name: EnumerateTasks maps to
			/// "GetRunningApplications".
			/// </summary>
			public const string EnumerateTasks = "GetRunningApplications";

			public const string EndApplication = "EndApplication";

			public const string GetApplicationIcon = "GetApplicationIcon";

			public const string EnumerateProcesses = "GetRunningProcesses";

			public const string EndProcess = "EndProcess";

			public const string GetRAConnectionString = "GetRAConnectionString";

			public const string GetMachineMetricValues = "GetMachineMetricValues";

			public const string GetHdxProtocol = "GetHdxProtocol";

			public const string GetDiskMetrics = "GetDiskMetrics";

			public const string GetGpuInfo = "GetGpuInfo";

			public const string GetGpuMetrics = "GetGpuMetrics";

			public const string IsGpuAvailable = "IsGpuAvailable";

			public const string GetGPOData = "GetGPOData";

			public const string GetProfileLoadData = "GetProfileLoadData";

			/// <summary>
			/// The string lacks the Data suffix of the interface method GetStartupMetricsData.
			/// </summary>
			public const string GetStartupMetrics = "GetStartupMetrics";
		}
}
