/*
 * Declares a synchronous request-reply contract. Most operations take a payload object and return
 * a typed reply, while the disk, machine-metric and GPU queries take no arguments and return their
 * result object or flag directly.
 */
using System.Collections.ObjectModel;
using Obrotro.Dmc.Vda.Command;
namespace Obrotro.Dmc.Vda.Command.Interface
{
	public interface IDirectorPluginSyncInterface
	{
		GetWindowsSessionIdReply GetWindowsSessionId(GetWindowsSessionIdPayload payload);

		GetIcaLatencyReply GetIcaLatency(GetIcaLatencyPayload payload);

		HdxProtocolReply GetHdxProtocol(HdxProtocolPayload payload);

		DiskOperationSpec GetDiskOperationSpec();

		/// <summary>
		/// Returns Collection&lt;T&gt; from System.Collections.ObjectModel, which is why that
		/// namespace is imported.
		/// </summary>
		Collection<RunningApplication> EnumerateTasks(EnumerateTasksPayload payload);

		EndApplicationReply EndApplication(EndApplicationPayload payload);

		GetApplicationIconReply GetApplicationIcon(GetApplicationIconPayload payload);

		/// <summary>
		/// Takes the same payload type as EnumerateTasks but returns processes rather than
		/// applications.
		/// </summary>
		Collection<RunningProcess> EnumerateProcesses(EnumerateTasksPayload payload);

		EndProcessReply EndProcess(EndProcessPayload payload);

		GetRAConnectionStringReply GetRAConnectionString(GetRAConnectionStringPayload payload);

		MachineMetrics GetMachineMetricValues();

		DiskMetrics GetDiskMetrics();

		GpuInfo GetGpuInfo();

		GpuMetrics GetGpuMetrics();

		GPODataReply GetGPOData(GPODataPayload payload);

		bool IsGpuAvailable();

		ProfileLoadReply GetProfileLoadData(ProfileLoadPayload profileLoadPayload);

		StartupMetricsReply GetStartupMetricsData(StartupMetricsPayload startupMetricsPayload);
	}
}
