/*
 * Integration tests that drive the plug-in's session commands against a real X server. A class
 * fixture starts Xvfb on a free display number, and the test constructor points the registry file
 * at that number, so SessionKey resolves to a session whose id equals the display. Each test opens
 * xterm windows or sleep processes on the display, sends one command through PluginHost.Reply and
 * checks the reply against what it opened. The shadowing tests answer the plug-in's message box
 * themselves by locating its buttons with xwininfo and clicking them with xdotool.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Obrotro.Dmc.Vda.Command;
using Xunit;
using static DirectorPlugin.Tests.PluginHost;

namespace DirectorPlugin.Tests
{
    /// <summary>A session's X display (Xvfb), with the programs that the tests open on it.</summary>
    public sealed class SessionDisplay : IDisposable
    {
        /// <summary>
        /// Picks the lowest display from 90 through 189 that has no X lock file; First throws if
        /// all 100 are taken.
        /// </summary>
        public readonly int Number = Enumerable.Range(90, 100).First(n => !File.Exists($"/tmp/.X{n}-lock"));
        private readonly Process server;

        public SessionDisplay()
        {
            server = Process.Start("Xvfb", $":{Number} -screen 0 1024x768x24");
            // Polls for the server's socket for up to 100 × 100 ms, about 10 seconds, so that
            // clients started afterwards can connect.
            for (int i = 0; i < 100 && !File.Exists($"/tmp/.X11-unix/X{Number}"); i++)
            {
                System.Threading.Thread.Sleep(100);
            }
        }

        /// <summary>Starts a program with DISPLAY set to this display, or to the one after it.</summary>
        public Process Open(string program, string arguments, int display = 0)
        {
            var startInfo = new ProcessStartInfo(program, arguments) { RedirectStandardOutput = true, RedirectStandardError = true };
            // A display of 0 means this fixture's own; with Number 90 and display 91, DISPLAY
            // becomes ":91", which puts a process outside the session.
            startInfo.Environment["DISPLAY"] = ":" + (display == 0 ? Number : display);
            return Process.Start(startInfo);
        }

        /// <summary>Runs a program on this display to its end, and hands back its output.</summary>
        public string Run(string program, string arguments)
        {
            // The 20-second timeout bounds programs that can wait forever, such as xdotool with
            // --sync. Output is read to the end before waiting, so a full pipe cannot stall the
            // child.
            using (Process process = Open("timeout", "20 " + program + " " + arguments))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output.Trim();
            }
        }

        /// <summary>Opens a terminal window with that title, and hands back its process and window id.</summary>
        public (Process Process, ulong Window) OpenWindow(string title)
        {
            // The sleep keeps the xterm open for ten minutes. The anchored ^title$ pattern matches
            // only this exact title, --sync waits until the window is visible, and xdotool prints
            // the decimal window id.
            Process terminal = Open("xterm", $"-T \"{title}\" -e sleep 600");
            return (terminal, ulong.Parse(Run("xdotool", $"search --sync --onlyvisible --name \"^{title}$\"")));
        }

        public void Dispose()
        {
            // Sends the default TERM signal to Xvfb, then waits for it to exit.
            Process.Start("kill", server.Id.ToString()).WaitForExit();
            server.WaitForExit();
        }
    }

    /// <summary>
    /// IClassFixture shares one SessionDisplay across every test in this class. It is created
    /// before the first test and disposed after the last.
    /// </summary>
    public class SessionScriptTests : IClassFixture<SessionDisplay>
    {
        private readonly SessionDisplay display;
        private readonly byte[] sessionPayload;

        public SessionScriptTests(SessionDisplay display)
        {
            this.display = display;
            // Maps SessionKey to a session id equal to the display number. The process test later
            // checks that the reported SessionId is display.Number.
            UseRegistry(display.Number, "");
            // A payload that carries only the session key, reused by the commands that list
            // windows and processes.
            sessionPayload = SerializerUtil.SerializePayload(new EnumerateTasksPayload { SessionId = SessionKey });
        }

        [Fact]
        public void GetRunningApplicationsListsTheSessionsWindows()
        {
            var first = display.OpenWindow("First window");
            var second = display.OpenWindow("Second window");
            try
            {
                var applications = Reply<Collection<RunningApplication>>("GetRunningApplications", sessionPayload);
                // Each title must appear exactly once, carrying the xterm's process id and the
                // window id that xdotool found. Both ids are cast to long so that the differing
                // numeric types compare.
                foreach (var (process, window, title) in new[] { (first.Process, first.Window, "First window"), (second.Process, second.Window, "Second window") })
                {
                    RunningApplication application = Assert.Single(applications, app => app.Title == title);
                    Assert.Equal(process.Id, application.ProcessId);
                    Assert.Equal((long)window, (long)application.WindowHandle);
                }
            }
            finally
            {
                first.Process.Kill();
                second.Process.Kill();
            }
        }

        [Fact]
        public void GetApplicationIconReturnsAnImageOfTheWindow()
        {
            var window = display.OpenWindow("Icon window");
            try
            {
                var reply = Reply<GetApplicationIconReply>("GetApplicationIcon",
                    SerializerUtil.SerializePayload(new GetApplicationIconPayload { ApplicationId = window.Window, SessionId = SessionKey }));
                using (var image = SixLabors.ImageSharp.Image.Load(reply.Icon))
                {
                    // The returned bytes must decode as an image no wider than 32 pixels.
                    Assert.InRange(image.Width, 1, 32);
                }
            }
            finally
            {
                window.Process.Kill();
            }
        }

        [Fact]
        public void GetApplicationIconRepliesWithNoIconForAClosedWindow()
        {
            var window = display.OpenWindow("Closed window");
            // Waiting for the exit ensures the window id names a window that no longer exists.
            window.Process.Kill();
            window.Process.WaitForExit();
            // Runs on a task with a 5-second limit, so a command that hangs fails the test instead
            // of blocking it.
            var reply = Task.Run(() => Reply<GetApplicationIconReply>("GetApplicationIcon",
                SerializerUtil.SerializePayload(new GetApplicationIconPayload { ApplicationId = window.Window, SessionId = SessionKey })));
            Assert.True(reply.Wait(TimeSpan.FromSeconds(5)));
            Assert.Null(reply.Result.Icon);
        }

        [Fact]
        public void GetApplicationIconRepliesWithNoIconAndDeletesTheFileWhenTheImageIsMalformed()
        {
            // An import first on PATH that writes text where the image should be, and a folder of its own for the file.
            string folder = Directory.CreateTempSubdirectory().FullName;
            // The stub loops over its arguments so $file ends as the last one, then writes plain
            // text into that file instead of an image.
            File.WriteAllText(Path.Combine(folder, "import"), "#!/bin/sh\nfor file; do :; done\necho not an image > \"$file\"\n");
            File.SetUnixFileMode(Path.Combine(folder, "import"), UnixFileMode.UserRead | UnixFileMode.UserExecute);
            string path = Environment.GetEnvironmentVariable("PATH"), temporary = Environment.GetEnvironmentVariable("TMPDIR");
            var window = display.OpenWindow("Malformed icon window");
            try
            {
                // Putting the folder first on PATH makes the stub shadow the real import. Pointing
                // TMPDIR at the folder lets the test see any temporary file left behind.
                Environment.SetEnvironmentVariable("PATH", folder + ":" + path);
                Environment.SetEnvironmentVariable("TMPDIR", folder);
                var reply = Reply<GetApplicationIconReply>("GetApplicationIcon",
                    SerializerUtil.SerializePayload(new GetApplicationIconPayload { ApplicationId = window.Window, SessionId = SessionKey }));
                Assert.Null(reply.Icon);
                // Only the stub remaining shows the malformed image file was removed.
                Assert.Equal(new[] { "import" }, Directory.GetFiles(folder).Select(Path.GetFileName));
            }
            finally
            {
                // PATH and TMPDIR are process-wide, so they are restored even when an assertion
                // fails.
                Environment.SetEnvironmentVariable("PATH", path);
                Environment.SetEnvironmentVariable("TMPDIR", temporary);
                window.Process.Kill();
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void EndApplicationClosesTheWindowsApplication()
        {
            var window = display.OpenWindow("Closing window");
            var reply = Reply<EndApplicationReply>("EndApplication",
                SerializerUtil.SerializePayload(new EndApplicationPayload { ApplicationId = window.Window, SessionId = SessionKey }));
            Assert.Equal(0, reply.ErrorCode);
            // Besides error code 0, the xterm must actually exit within 5 seconds.
            Assert.True(window.Process.WaitForExit(5000));
        }

        [Fact]
        public void GetRunningProcessesListsTheProcessesOfTheSessionOnly()
        {
            Process[] ours = { display.Open("sleep", "600"), display.Open("sleep", "600") };
            // This process differs only in having the next display number, so it must not be
            // counted as part of the session.
            Process other = display.Open("sleep", "600", display.Number + 1);
            try
            {
                var processes = Reply<Collection<RunningProcess>>("GetRunningProcesses", sessionPayload);
                foreach (Process process in ours)
                {
                    RunningProcess listed = Assert.Single(processes, listed => listed.ProcessId == process.Id);
                    // The tests expect to run as root, since sleep inherits the test process's
                    // user.
                    Assert.Equal(("sleep", display.Number, "root"), (listed.ProcessName, listed.SessionId, listed.UserName));
                }
                Assert.DoesNotContain(processes, listed => listed.ProcessId == other.Id);
            }
            finally
            {
                Array.ForEach(ours, process => process.Kill());
                other.Kill();
            }
        }

        /// <summary>A shadowing request, which the session's user answers by clicking one of the message box's buttons.</summary>
        private string RequestShadowing(int button)
        {
            // Runs on a task because the reply only arrives after the user answers the message
            // box, which this method clicks meanwhile.
            Task<GetRAConnectionStringReply> request = Task.Run(() => Reply<GetRAConnectionStringReply>("GetRAConnectionString",
                SerializerUtil.SerializePayload(new GetRAConnectionStringPayload { SessionId = SessionKey })));
            string box = display.Run("xdotool", "search --sync --onlyvisible --name \"^Session shadowing$\"");
            // The buttons are the lowest windows in the box, from left to right: Allow, Reject.
            var windows = Regex.Matches(display.Run("xwininfo", "-tree -id " + box), @"\d+x\d+\+-?\d+\+-?\d+\s+\+(-?\d+)\+(-?\d+)")
                .Select(match => (X: int.Parse(match.Groups[1].Value), Y: int.Parse(match.Groups[2].Value))).ToList();
            // xwininfo -tree lines end with absolute "+x+y" coordinates, which the regex captures.
            // The buttons are the windows with the largest Y, ordered left to right, so index 0 is
            // Allow and 1 is Reject. The click lands 5 pixels inside each button's corner.
            var buttons = windows.Where(window => window.Y == windows.Max(w => w.Y)).OrderBy(window => window.X).ToList();
            display.Run("xdotool", $"mousemove {buttons[button].X + 5} {buttons[button].Y + 5} click 1");
            Assert.True(request.Wait(30000));
            return request.Result.RAConnectionString;
        }

        /// <summary>
        /// Matches the full command line of the x11vnc serving this display. int.Parse fails unless
        /// exactly one pid is printed.
        /// </summary>
        private int ShadowServer() => int.Parse(display.Run("pgrep", $"-f \"^x11vnc -display :{display.Number} \""));

        /// <summary>
        /// The state field follows the ") " that closes the command name, so "1234 (x11vnc) Z 1"
        /// gives "Z 1", which means a zombie. A missing /proc entry also counts as ended.
        /// </summary>
        private static bool Ended(int pid) => !File.Exists($"/proc/{pid}/stat") || File.ReadAllText($"/proc/{pid}/stat").Split(") ")[1].StartsWith("Z");

        [Fact]
        public void GetRAConnectionStringStartsAVncServerWhenTheUserAllows()
        {
            // Snapshot of the password files taken beforehand, so exactly one new file can be
            // attributed to this request.
            string[] passwordFiles = Directory.Exists("/var/xdl") ? Directory.GetFiles("/var/xdl") : new string[0];
            // For example "ShadowAllowed:True;UseSSL:False;PortNumber:5900;Password:abc1" yields
            // port 5900 and password abc1.
            Match allowed = Regex.Match(RequestShadowing(0), @"^ShadowAllowed:True;UseSSL:False;PortNumber:(\d+);Password:(\w+)$");
            Assert.True(allowed.Success);
            using (var client = new TcpClient("127.0.0.1", int.Parse(allowed.Groups[1].Value)))
            {
                // An RFB server begins by sending its version string, which starts with "RFB ".
                var version = new byte[4];
                client.GetStream().ReadExactly(version);
                Assert.Equal("RFB ", System.Text.Encoding.ASCII.GetString(version));
            }
            Assert.Single(Directory.GetFiles("/var/xdl").Except(passwordFiles));

            // A second allowed request must end the first server and start another with a
            // different pid.
            int firstServer = ShadowServer();
            Assert.StartsWith("ShadowAllowed:True;", RequestShadowing(0));
            Assert.True(Ended(firstServer));
            Assert.NotEqual(firstServer, ShadowServer());

            // A rejection reports port -1 and an empty password.
            Assert.Equal("ShadowAllowed:False;UseSSL:False;PortNumber:-1;Password:", RequestShadowing(1));
        }
    }
}
