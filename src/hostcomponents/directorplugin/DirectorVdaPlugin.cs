/*
 * Hosts the director plugin. StartPlugin creates performance counters, starts a SysStat instance,
 * and registers an echoing command receiver, a logging session listener and a synchronous message
 * delegate; StopPlugin stops that SysStat. Synchronous batches arrive in OnMessageReceived, which
 * hands each message to ExecuteCommand and returns the replies in the same order. ExecuteCommand
 * switches on the command name, deserializes the message bytes into a request contract where the
 * command takes one, calls a fresh DirectorPluginSyncImp, and serializes the result into an OK
 * response. Unknown names and null GPU results produce a PluginErrorExecutingCommand response
 * whose body is the ASCII text of its message.
 */
using System;
using System.Collections.Generic;
using Obrotro.Dmc.Vda.Command;
using Obrotro.Dmc.Vda.Command.Implementation;
using Obrotro.Dmc.Vda.Command.Interface;
using Obrotro.Cds.CommandQueueInterface;
using Obrotro.Cds.BrokerAgent.Log;
using Obrotro.Cds.BrokerAgent.Pal.PerfCounter;
using System.Text;

namespace Obrotro.Dmc.Vda.Plugin
{

    /// <summary>
    /// The registration helpers come from VdaPlugin, which wires handlers into the static
    /// CommandQueue and SessionNotifications hubs.
    /// </summary>
    public class DirectorVdaPlugin : VdaPlugin
    {
        /// <summary>
        /// Assigned and started in StartPlugin and stopped in StopPlugin, so StartPlugin must run
        /// before StopPlugin is called on the same instance.
        /// </summary>
        private SysStat directorSysStat;

        /// <summary>
        /// The constructor only traces; no counters or handlers exist until StartPlugin runs.
        /// </summary>
        public DirectorVdaPlugin()
        {
            Log.Plugin.TraceInformation("Initializing Director plugin");
        }

        /// <summary>
        /// This method is part of the bootstrap process for the plugin
        /// For a director plugin, this method is also responsible for registering handlers to receive commands
        /// </summary>
        public void StartPlugin()
        {
            // This entry pairs with the TraceExit at the end of the method, which is reached only
            // if every step before it returns normally.
            Log.Plugin.TraceEntry("Starting Director plugin");

            // Create the instances for perfmon counters required to get the machine metrics
            PerformanceCounterFactory performanceCounterFactory = new PerformanceCounterFactory();
            // Each call gives a Windows counter category, counter name and instance; "_Total" is
            // the instance that sums all processors, and the other three calls pass an empty
            // instance name.
            performanceCounterFactory.NewInstance("Processor", "% Processor Time", "_Total");
            performanceCounterFactory.NewInstance("Memory", "% Memory Usage", "");
            performanceCounterFactory.NewInstance("PhysicalDisk", "Total Disk Queue Length", "");
            performanceCounterFactory.NewInstance("PhysicalDisk", "Avg. Disk sec/Transfer", "");

            //SysStat wrapper class initialization.
            directorSysStat = new SysStat();
            // SysStat is started only after the counters above exist; StopPlugin later stops this
            // same instance.
            directorSysStat.Start();

            // Create a new command receiver & register it
            DirectorCommandReceiver commandReceiver = new DirectorCommandReceiver();
            // RegisterCommandReceiver wraps OnReceive in a MessageFromBrokerEventHandler on
            // CommandQueue so asynchronous broker messages reach the echo receiver; the session
            // listener and the synchronous delegate are registered next, all after SysStat is
            // running.
            RegisterCommandReceiver(commandReceiver);

            // Register Session Event handler
            RegisterSessionEventListener(new DirectorSessionEventListener());


            //Register synchronus messge event handler
            CommandQueue.RegisterProcessSynchronousMessageDelegate(OnMessageReceived);

            // This line is reached only when every registration call above returned without
            // throwing.
            string message = "Director plugin loaded successfully";
            Log.Plugin.TraceExit(message);
        }

        /// <summary>
        /// Public and static so it can be passed as the synchronous message delegate; it reads no
        /// instance state, so each result depends only on the batch passed in.
        /// </summary>
        public static PluginSynchronousMessageResponseList OnMessageReceived(PluginSynchronousMessageList message)
        {
            Log.Plugin.TraceEntry("   OnMessageReceived() called...");
            // ResponseList is set to an empty list before the loop, so a batch with no messages
            // returns an empty list, not a null one.
            PluginSynchronousMessageResponseList response = new PluginSynchronousMessageResponseList();
            response.ResponseList = new List<PluginSynchronousMessageResponse>();

            // Messages are handled one at a time in list order, so response i answers message i; a
            // batch of GetDiskMetrics then Foo returns an OK reply followed by an error reply.
            foreach (PluginSynchronousMessage commandData in message.MessageList)
            {
                Log.Plugin.TraceInformation("Received the command : " + commandData.CommandName);
                // ExecuteCommand has no exception handling, so an exception from any command
                // leaves this method before the list is returned.
                PluginSynchronousMessageResponse singleResponse = ExecuteCommand(commandData);
                response.ResponseList.Add(singleResponse);
            }
            Log.Plugin.TraceExit("  OnMessageReceived() returning...");
            return response;
        }

        /// <summary>
        /// This method is responsible for execution of commands received from DAS (synchronous message).
        /// Returns the response holding the serialized reply of the command.
        /// </summary>

        private static PluginSynchronousMessageResponse ExecuteCommand(PluginSynchronousMessage packet)
        {
            Log.Plugin.TraceEntry("  ExecuteCommand() is called..... ");
            // Every switch branch, including default, assigns plugResponse, so this null is never
            // what gets returned.
            PluginSynchronousMessageResponse plugResponse = null;
            string plugMessage = null;
            //Object of plugin interface
            IDirectorPluginSyncInterface pluginObj = new DirectorPluginSyncImp();
            // if serilization successful then we will return byte array serilized for the return type
            byte[] serilizedObject = null;

            // A C# string switch compares ordinally and is case-sensitive, so "getdiskmetrics"
            // falls to default, and a null CommandName also lands in default.
            switch (packet.CommandName)
            {
                // Commands with a request follow one pattern: deserialize packet.Message into the
                // request contract, call the matching DirectorPluginSyncImp method, serialize the
                // reply under its contract type, and answer OK with "Success". Here a broker
                // session Guid goes in and an unsigned Windows session id comes out.
                case "GetWindowsSessionId":
                    GetWindowsSessionIdPayload windowsIdPayload = SerializerUtil.DeserializePayload<GetWindowsSessionIdPayload>(packet.Message);
                    serilizedObject = SerializerUtil.SerializePayload<GetWindowsSessionIdReply>(pluginObj.GetWindowsSessionId(windowsIdPayload));
                    plugMessage = "Success";
                    plugResponse = new PluginSynchronousMessageResponse(PluginSynchronousMessageSuccessStatus.OK, plugMessage, serilizedObject);
                    break;
                // Latency is looked up by user name and returned as a signed 32-bit value.
                case "GetIcaLatency":
                    GetIcaLatencyPayload icaLatencyPayload = SerializerUtil.DeserializePayload<GetIcaLatencyPayload>(packet.Message);
                    serilizedObject = SerializerUtil.SerializePayload<GetIcaLatencyReply>(pluginObj.GetIcaLatency(icaLatencyPayload));
                    plugMessage = "Success";
                    plugResponse = new PluginSynchronousMessageResponse(PluginSynchronousMessageSuccessStatus.OK, plugMessage, serilizedObject);
                    break;
                // This command takes no request, so packet.Message is not read.
                case "GetDiskOperationSpec":
                    serilizedObject = SerializerUtil.SerializePayload<DiskOperationSpec>(pluginObj.GetDiskOperationSpec());
                    plugMessage = "Success";
                    plugResponse = new PluginSynchronousMessageResponse(PluginSynchronousMessageSuccessStatus.OK, plugMessage, serilizedObject);
                    break;
                // This case and GetRunningProcesses both deserialize EnumerateTasksPayload; this
                // one calls EnumerateTasks and serializes a Collection of RunningApplication.
                case "GetRunningApplications":
                    EnumerateTasksPayload appPayload = SerializerUtil.DeserializePayload<EnumerateTasksPayload>(packet.Message);
                    serilizedObject = SerializerUtil.SerializePayload<System.Collections.ObjectModel.Collection<RunningApplication>>(pluginObj.EnumerateTasks(appPayload));
                    plugMessage = "Success";
                    plugResponse = new PluginSynchronousMessageResponse(PluginSynchronousMessageSuccessStatus.OK, plugMessage, serilizedObject);
                    break;
                // The status is set to OK without reading the EndApplicationReply, so any outcome
                // travels only inside the serialized reply.
                case "EndApplication":
                    EndApplicationPayload endApplicationPayload = SerializerUtil.DeserializePayload<EndApplicationPayload>(packet.Message);
                    serilizedObject = SerializerUtil.SerializePayload<EndApplicationReply>(pluginObj.EndApplication(endApplicationPayload));
                    plugMessage = "Success";
                    plugResponse = new PluginSynchronousMessageResponse(PluginSynchronousMessageSuccessStatus.OK, plugMessage, serilizedObject);
                    break;
                case "GetApplicationIcon":
                    GetApplicationIconPayload appIconPayload = SerializerUtil.DeserializePayload<GetApplicationIconPayload>(packet.Message);
                    serilizedObject = SerializerUtil.SerializePayload<GetApplicationIconReply>(pluginObj.GetApplicationIcon(appIconPayload));
                    plugMessage = "Success";
                    plugResponse = new PluginSynchronousMessageResponse(PluginSynchronousMessageSuccessStatus.OK, plugMessage, serilizedObject);
                    break;
                // Same request type as GetRunningApplications, but this case calls
                // EnumerateProcesses and serializes a Collection of RunningProcess.
                case "GetRunningProcesses":
                    EnumerateTasksPayload procPayload = SerializerUtil.DeserializePayload<EnumerateTasksPayload>(packet.Message);
                    serilizedObject = SerializerUtil.SerializePayload<System.Collections.ObjectModel.Collection<RunningProcess>>(pluginObj.EnumerateProcesses(procPayload));
                    plugMessage = "Success";
                    plugResponse = new PluginSynchronousMessageResponse(PluginSynchronousMessageSuccessStatus.OK, plugMessage, serilizedObject);
                    break;
                case "EndProcess":
                    EndProcessPayload endProcesspayload = SerializerUtil.DeserializePayload<EndProcessPayload>(packet.Message);
                    serilizedObject = SerializerUtil.SerializePayload<EndProcessReply>(pluginObj.EndProcess(endProcesspayload));
                    plugMessage = "Success";
                    plugResponse = new PluginSynchronousMessageResponse(PluginSynchronousMessageSuccessStatus.OK, plugMessage, serilizedObject);
                    break;
                case "GetRAConnectionString":
                    GetRAConnectionStringPayload raConnStringPayload = SerializerUtil.DeserializePayload<GetRAConnectionStringPayload>(packet.Message);
                    serilizedObject = SerializerUtil.SerializePayload<GetRAConnectionStringReply>(pluginObj.GetRAConnectionString(raConnStringPayload));
                    plugMessage = "Success";
                    plugResponse = new PluginSynchronousMessageResponse(PluginSynchronousMessageSuccessStatus.OK, plugMessage, serilizedObject);
                    break;
                // No request is read; the MachineMetrics reply carries the memory and processor
                // percentages.
                case "GetMachineMetricValues":
                    serilizedObject = SerializerUtil.SerializePayload<MachineMetrics>(pluginObj.GetMachineMetricValues());
                    plugMessage = "Success";
                    plugResponse = new PluginSynchronousMessageResponse(PluginSynchronousMessageSuccessStatus.OK, plugMessage, serilizedObject);
                    break;
                case "GetHdxProtocol":
                    HdxProtocolPayload hdxProtocolpayload = SerializerUtil.DeserializePayload<HdxProtocolPayload>(packet.Message);
                    serilizedObject = SerializerUtil.SerializePayload<HdxProtocolReply>(pluginObj.GetHdxProtocol(hdxProtocolpayload));
                    plugMessage = "Success";
                    plugResponse = new PluginSynchronousMessageResponse(PluginSynchronousMessageSuccessStatus.OK, plugMessage, serilizedObject);
                    break;
                // No request is read; the reply is the DiskMetrics contract.
                case "GetDiskMetrics":
                    serilizedObject = SerializerUtil.SerializePayload<DiskMetrics>(pluginObj.GetDiskMetrics());
                    plugMessage = "Success";
                    plugResponse = new PluginSynchronousMessageResponse(PluginSynchronousMessageSuccessStatus.OK, plugMessage, serilizedObject);
                    break;
                // A bare bool is serialized as the reply, with no wrapper contract.
                case "IsGpuAvailable":
                    serilizedObject = SerializerUtil.SerializePayload<bool>(pluginObj.IsGpuAvailable());
                    plugMessage = "Success";
                    plugResponse = new PluginSynchronousMessageResponse(PluginSynchronousMessageSuccessStatus.OK, plugMessage, serilizedObject);
                    break;
                // Unlike the cases above, the result is checked before serializing, and a null
                // GpuInfo produces an error response instead of serialized data.
                case "GetGpuInfo":
                    GpuInfo gpuInfo = pluginObj.GetGpuInfo();
                    if (gpuInfo == null)
                    {
                        plugMessage = "Invalid Command : " + packet.CommandName;
                        // The error body is the ASCII bytes of the message itself, so the caller
                        // gets "Invalid Command : GetGpuInfo" as both message and data, the same
                        // shape as an unknown command.
                        plugResponse = new PluginSynchronousMessageResponse(PluginSynchronousMessageSuccessStatus.PluginErrorExecutingCommand, plugMessage, Encoding.ASCII.GetBytes(plugMessage));
                    }
                    else
                    {
                        serilizedObject = SerializerUtil.SerializePayload<GpuInfo>(gpuInfo);
                        plugMessage = "Success";
                        plugResponse = new PluginSynchronousMessageResponse(PluginSynchronousMessageSuccessStatus.OK, plugMessage, serilizedObject);
                    }
                    break;
                // Handled like GetGpuInfo: null metrics become the error response, and anything
                // else is serialized with status OK.
                case "GetGpuMetrics":
                    GpuMetrics gpuMetrics = pluginObj.GetGpuMetrics();
                    if (gpuMetrics == null)
                    {
                        plugMessage = "Invalid Command : " + packet.CommandName;
                        plugResponse = new PluginSynchronousMessageResponse(PluginSynchronousMessageSuccessStatus.PluginErrorExecutingCommand, plugMessage, Encoding.ASCII.GetBytes(plugMessage));
                    }
                    else
                    {
                        serilizedObject = SerializerUtil.SerializePayload<GpuMetrics>(gpuMetrics);
                        plugMessage = "Success";
                        plugResponse = new PluginSynchronousMessageResponse(PluginSynchronousMessageSuccessStatus.OK, plugMessage, serilizedObject);
                    }
                    break;
                case "GetGPOData":
                    GPODataPayload gpoPayload = SerializerUtil.DeserializePayload<GPODataPayload>(packet.Message);
                    serilizedObject = SerializerUtil.SerializePayload<GPODataReply>(pluginObj.GetGPOData(gpoPayload));
                    plugMessage = "Success";
                    plugResponse = new PluginSynchronousMessageResponse(PluginSynchronousMessageSuccessStatus.OK, plugMessage, serilizedObject);
                    break;
                case "GetProfileLoadData":
                    ProfileLoadPayload profileLoadPayload = SerializerUtil.DeserializePayload<ProfileLoadPayload>(packet.Message);
                    serilizedObject = SerializerUtil.SerializePayload<ProfileLoadReply>(pluginObj.GetProfileLoadData(profileLoadPayload));
                    plugMessage = "Success";
                    plugResponse = new PluginSynchronousMessageResponse(PluginSynchronousMessageSuccessStatus.OK, plugMessage, serilizedObject);
                    break;
                // The switch label is GetStartupMetrics, but the method called is
                // GetStartupMetricsData.
                case "GetStartupMetrics":
                    StartupMetricsPayload startUpMetricsPayload = SerializerUtil.DeserializePayload<StartupMetricsPayload>(packet.Message);
                    serilizedObject = SerializerUtil.SerializePayload<StartupMetricsReply>(pluginObj.GetStartupMetricsData(startUpMetricsPayload));
                    plugMessage = "Success";
                    plugResponse = new PluginSynchronousMessageResponse(PluginSynchronousMessageSuccessStatus.OK, plugMessage, serilizedObject);
                    break;
                // Any name not listed above, such as "Foo", yields status
                // PluginErrorExecutingCommand, message "Invalid Command : Foo", and that message's
                // ASCII bytes as the body; non-ASCII characters in the name encode as '?'.
                default:
                    plugMessage = "Invalid Command : " + packet.CommandName;
                    plugResponse = new PluginSynchronousMessageResponse(PluginSynchronousMessageSuccessStatus.PluginErrorExecutingCommand, plugMessage, Encoding.ASCII.GetBytes(plugMessage));
                    break;
            }
            Log.Plugin.TraceExit(" ExecuteCommand() is returning...");
            // The response goes straight back to OnMessageReceived, which appends it to the batch
            // list.
            return plugResponse;
        }
        /// <summary>
        /// This method is called once all the plugin have stopped and the DAS is getting destroyed
        /// </summary>
        public void StopPlugin()
        {
            // Stopping SysStat thread.
            directorSysStat.Stop();

            //stopping plugin 
            Log.Plugin.TraceInformation("Director VDA plugin stopped successfully");
        }
    }


}
