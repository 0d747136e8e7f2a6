/*
 * Tests send the Director plug-in each kind of request the broker agent would send: synchronous
 * commands with payloads serialized by SerializerUtil, messages from the broker through
 * CommandQueue, and session events through SessionNotifications.Raise. They then check the
 * deserialized replies, the text sent to the broker and the plug-in's traces. Reply, Sync,
 * UseRegistry, Capture, SessionKey and Plugin come from the PluginHost class imported by the
 * static using. Several tests set registry contents first, since session IDs, protocols and
 * shadowing settings are read from there.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using Obrotro.Cds.CommandQueueInterface;
using Obrotro.Dmc.Vda.Command;
using Obrotro.Dmc.Vda.Plugin;
using Xunit;
using static DirectorPlugin.Tests.PluginHost;

namespace DirectorPlugin.Tests
{
    public class DirectorPluginTests
    {
        [Fact]
        public void GetWindowsSessionIdMapsTheBrokerSessionKeyThroughTheRegistry()
        {
            // The reply must carry the number handed to UseRegistry, here 42, as the Windows
            // session ID of SessionKey; no extra registry text is given.
            UseRegistry(42, "");
            var reply = Reply<GetWindowsSessionIdReply>("GetWindowsSessionId",
                SerializerUtil.SerializePayload(new GetWindowsSessionIdPayload { BrokerSessionKey = Guid.Parse(SessionKey) }));
            Assert.Equal(42u, reply.WindowsSessionId);
        }

        [Fact]
        public void SessionsTheRegistryDoesNotHoldAreRefused()
        {
            // The extra text, in the .reg form the registry stub reads, maps only the key ending
            // in 9 to session 9, so a fresh key from Guid.NewGuid has no entry.
            UseRegistry(1, "[HKEY_LOCAL_MACHINE\\Software\\Obrotro\\Ica\\Session\\CtxSessions]\n\"{00000000-0000-0000-0000-000000000009}\"=dword:00000009\n");
            Exception unknownKey = Assert.ThrowsAny<Exception>(() => Sync("GetWindowsSessionId",
                SerializerUtil.SerializePayload(new GetWindowsSessionIdPayload { BrokerSessionKey = Guid.NewGuid() })));
            // Sync is expected to throw here; the message only has to contain this phrase.
            Assert.Contains("Unable to determine session ID", unknownKey.Message);

            // Session 9 is known by its key, but the text gives it no Connection key, so reading
            // the protocol must fail on the path Session\9\Connection.
            Exception noConnection = Assert.ThrowsAny<Exception>(() => Sync("GetHdxProtocol",
                SerializerUtil.SerializePayload(new HdxProtocolPayload { SessionId = "00000000-0000-0000-0000-000000000009" })));
            Assert.Contains(@"Session\9\Connection' not found", noConnection.Message);
        }

        [Fact]
        public void GetHdxProtocolReadsTheSessionsConnection()
        {
            UseRegistry(3, "");
            var reply = Reply<HdxProtocolReply>("GetHdxProtocol", SerializerUtil.SerializePayload(new HdxProtocolPayload { SessionId = SessionKey }));
            // With no extra registry text, the protocol read for the session is expected to be
            // UDP.
            Assert.Equal("UDP", reply.HdxProtocolValue);
        }

        [Fact]
        public void GetMachineMetricValuesReportsMeasuredPercentages()
        {
            // The figures come from live samples of the machine, so only ranges are checked: the
            // test expects at least 1 percent of memory in use, and processor time between 0 and
            // 100.
            var metrics = Reply<MachineMetrics>("GetMachineMetricValues");
            Assert.InRange(metrics.PercentageMemoryUsage, 1, 100);
            Assert.InRange(metrics.PercentageProcessorUsage, 0, 100);
        }

        [Fact]
        public void GetDiskOperationSpecReportsMeasuredDiskFigures()
        {
            // The disk figures are measured too, so only broad bounds are asserted.
            var spec = Reply<DiskOperationSpec>("GetDiskOperationSpec");
            Assert.InRange(spec.AverageDiskTransfersPerSecond, 0, 60);
            Assert.InRange(spec.DiskQueueLength, 0, 10000);
        }

        [Fact]
        public void EndProcessKillsTheProcess()
        {
            // The child would sleep for 60 seconds, so its exit within the 5-second wait shows
            // that EndProcess ended it; using disposes the Process object even when an assertion
            // fails.
            using (Process child = Process.Start("sleep", "60"))
            {
                var reply = Reply<EndProcessReply>("EndProcess", SerializerUtil.SerializePayload(new EndProcessPayload { ProcessId = child.Id }));
                Assert.Equal(0, reply.ErrorCode);
                Assert.True(child.WaitForExit(5000));
            }
        }

        [Fact]
        public void GetRAConnectionStringRefusesWhenShadowingIsDisabled()
        {
            // EnableSessionShadowing set to dword 0 must give shadowing off, no SSL, port -1 and
            // an empty password, in exactly this field order.
            UseRegistry(1, "[HKEY_LOCAL_MACHINE\\Software\\Obrotro\\VirtualDesktopAgent]\n\"EnableSessionShadowing\"=dword:00000000\n");
            var reply = Reply<GetRAConnectionStringReply>("GetRAConnectionString",
                SerializerUtil.SerializePayload(new GetRAConnectionStringPayload { SessionId = SessionKey }));
            Assert.Equal("ShadowAllowed:False;UseSSL:False;PortNumber:-1;Password:", reply.RAConnectionString);
        }

        [Fact]
        public void CommandsYetToImplementRoundTripTheirFixedReplies()
        {
            // Each reply is deserialized and its fixed values are pinned, so any change to what
            // these commands return fails here.
            UseRegistry(1, "");
            Assert.Equal(0, Reply<GetIcaLatencyReply>("GetIcaLatency", SerializerUtil.SerializePayload(new GetIcaLatencyPayload { UserName = "user" })).Latency);
            Assert.Equal(0, Reply<DiskMetrics>("GetDiskMetrics").ReadOperationsPerSec);
            GpuInfo gpuInfo = Reply<GpuInfo>("GetGpuInfo");
            Assert.Equal(GpuMake.Amd, gpuInfo.Make);
            Assert.Equal(new[] { GpuVirtualizationMode.None }, gpuInfo.VirtualizationModes);
            Assert.Equal(0u, Reply<GpuMetrics>("GetGpuMetrics").GpuUtilization);
            Assert.False(Reply<bool>("IsGpuAvailable"));
            Assert.Equal(GPODataState.Exception, Reply<GPODataReply>("GetGPOData", SerializerUtil.SerializePayload(new GPODataPayload { UserName = "user" })).DataState);
            Assert.Equal(ProfileDataState.Exception, Reply<ProfileLoadReply>("GetProfileLoadData", SerializerUtil.SerializePayload(new ProfileLoadPayload { SessionId = SessionKey })).DataState);
            Assert.Equal(StartupMetricsState.Exception, Reply<StartupMetricsReply>("GetStartupMetrics", SerializerUtil.SerializePayload(new StartupMetricsPayload { SessionId = SessionKey })).ServerDataState);
        }

        [Fact]
        public void UnknownCommandIsAnError()
        {
            // An unknown command comes back as a response with the error status and this exact
            // message, not as an exception.
            PluginSynchronousMessageResponse response = Sync("GetNothing");
            Assert.Equal(PluginSynchronousMessageSuccessStatus.PluginErrorExecutingCommand, response.Status);
            Assert.Equal("Invalid Command : GetNothing", response.Message);
        }

        [Fact]
        public void BrokerMessagesAreEchoedToTheBroker()
        {
            // Only the output to the broker is captured, without traces. The echo goes out under
            // the command name prefixed REPLY_, with the payload prefixed ECHO: and its inner
            // space kept.
            string toBroker = Capture(() => CommandQueue.DeliverMessageFromBroker(new PluginCommandQueueMessage("Ping", "hello there")), traces: false);
            Assert.Contains("[CommandName=REPLY_Ping, Payload=ECHO: hello there]", toBroker);
        }

        // Each session event, and the trace that names it.
        private static readonly (Type Handler, object Notification, string Trace)[] sessionEvents =
        {
            (typeof(AppKilledEventHandler), new PluginAppEventNotification { SessionKey = "k", BrowserName = "b" }, "OnApplicationKilled: [SessionKey=k, BrowserName=b]"),
            (typeof(AppLaunchEventHandler), new PluginAppEventNotification { SessionKey = "k", BrowserName = "b" }, "OnApplicationLaunched: [SessionKey=k, BrowserName=b]"),
            (typeof(PrepareSessionEventHandler), new PluginPrepareSessionEventNotification { SessionKey = "k", UserName = "u", Domain = "d", Success = true },
                "OnPrepareSession: [SessionKey=k, UserName=u, Domain=d, IsReconnect=False, LaunchToken=xxxx, Success=True]"),
            (typeof(LogonEventHandler), new PluginSessionEventNotification { SessionKey = "k" }, "OnLogOn: [SessionKey=k]"),
            (typeof(LogonCompleteEventHandler), new PluginSessionEventNotification { SessionKey = "k" }, "OnLogOnComplete: [SessionKey=k]"),
            (typeof(ConnectEventHandler), new PluginConnectEventNotification { Protocol = "TCP" }, "OnConnect: [Protocol=TCP]"),
            (typeof(DisconnectEventHandler), new PluginSessionEventNotification { SessionKey = "k" }, "OnDisconnect: [SessionKey=k]"),
            (typeof(ReconnectEventHandler), new PluginSessionEventNotification { SessionKey = "k" }, "OnReconnect: [SessionKey=k]"),
            (typeof(PreLogoffEventHandler), new PluginSessionEventNotification { SessionKey = "k" }, "OnLogOff: [SessionKey=k]"),
            (typeof(TerminateEventHandler), new PluginTerminateEventNotification { SessionKey = "k", TerminateReasonCode = 4 }, "OnTerminateSession: [SessionKey=k, TerminateReasonCode=4]"),
        };

        /// <summary>
        /// Raises the ten events in table order. SessionNotifications.Raise calls every handler
        /// registered under that delegate type and does nothing for a type that has none.
        /// </summary>
        private static void RaiseEverySessionEvent()
        {
            foreach (var sessionEvent in sessionEvents)
            {
                SessionNotifications.Raise(sessionEvent.Handler, sessionEvent.Notification);
            }
        }

        /// <summary>
        /// Counts literal, non-overlapping occurrences. Regex.Escape is needed because the traces
        /// hold brackets: unescaped, "[SessionKey=k]" would be a character class matching single
        /// letters.
        /// </summary>
        private static int Count(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;

        [Fact]
        public void SessionEventsAreTracedUnderTheirOwnNames()
        {
            // Traces are captured here, not the output to the broker.
            string traces = Capture(RaiseEverySessionEvent, traces: true);
            // Each count must be exactly one: zero means an event went untraced, and two means a
            // handler ran twice or another event wrote the same trace.
            Assert.All(sessionEvents, sessionEvent => Assert.Equal(1, Count(traces, sessionEvent.Trace)));
        }

        [Fact]
        public void DeregisteredReceiversAndListenersGetNothingMore()
        {
            // A second receiver and listener are registered and then deregistered at once, before
            // any message or event is sent.
            var receiver = new DirectorCommandReceiver();
            var listener = new DirectorSessionEventListener();
            Plugin.RegisterCommandReceiver(receiver);
            Plugin.RegisterSessionEventListener(listener);
            Plugin.DeregisterCommandReceiver(receiver);
            Plugin.DeregisterSessionEventListener(listener);

            string toBroker = Capture(() => CommandQueue.DeliverMessageFromBroker(new PluginCommandQueueMessage("Ping", "once")), traces: false);
            string traces = Capture(RaiseEverySessionEvent, traces: true);

            // One echo and one trace apiece come only from what stayed registered; had the removed
            // pair still been attached, each count would be two.
            Assert.Equal(1, Count(toBroker, "ECHO: once"));
            Assert.All(sessionEvents, sessionEvent => Assert.Equal(1, Count(traces, sessionEvent.Trace)));
        }
    }
}
