using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Npgsql;
using POSLink;
using Tai;
using Tai.Core.Utilities;
using Xunit;

namespace ELLATRA.WinService.Tests
{
    public class FrmRunTests : IDisposable
    {
        /// <summary>
        /// Values under this key in HKEY_CURRENT_USER name programs that Windows starts at the
        /// user's logon.
        /// </summary>
        private const string RunKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        /// <summary>
        /// Holds processes that a test started; Dispose kills those that are still running.
        /// </summary>
        private readonly List<Process> _processes = new List<Process>();
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test has its own form
        /// and process list.
        /// </summary>
        private readonly frmRun _form = new frmRun();

        public FrmRunTests()
        {
            // The host's part: Windows always has the Run key, Mono's registry makes it on demand.
            Registry.CurrentUser.CreateSubKey(RunKeyPath).Dispose();
            // At logon the program starts in another folder than its own.
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        }

        public void Dispose()
        {
            // Mono's NotifyIcon ignores the container it is given, so the form does not dispose it;
            // left to the finalizer, it fails at unload while its balloon tip is open.
            ((NotifyIcon)Field(_form, "notifyEllatra")).Dispose();
            _form.Dispose();
            foreach (var process in _processes.Where(p => !p.HasExited))
            {
                process.Kill();
            }
            // Leaves the shared Configs row at 21:00 for the next test, whatever this test wrote
            // or deleted.
            SetCloseTime("21:00");
        }

        [Fact]
        public void Start_HidesTheLogoShowsTheTrayIconAndRunsAtLogon()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(RunKeyPath, true))
            {
                // The stale path makes the assertion below prove that the form overwrites an
                // existing value, not just adds one when it is missing.
                key.SetValue("ELLATRA.WinService.exe", "/old/path/ELLATRA.WinService.exe");
            }

            Start();

            Assert.False(_form.Visible);
            var notify = (NotifyIcon)Field(_form, "notifyEllatra");
            Assert.True(notify.Visible);
            Assert.Equal("ELLATRA Windows Service", notify.Text);
            Assert.Same(Field(_form, "contextMenuStrip1"), notify.ContextMenuStrip);
            using (var key = Registry.CurrentUser.OpenSubKey(RunKeyPath))
            {
                Assert.Equal(Application.ExecutablePath, key.GetValue("ELLATRA.WinService.exe"));
            }
        }

        /// <summary>
        /// The batch close is expected 30 minutes before closing. "21:00" gives today plus 20.5
        /// hours (20:30), and "00:00" gives today at 23:30. An empty or missing row leaves the
        /// timer off and the menu text unchanged.
        /// </summary>
        [Theory]
        [InlineData("21:00", 20.5, "Send request batch close at 08:30 PM")]
        [InlineData("00:00", 23.5, "Send request batch close at 11:30 PM")]
        [InlineData("", null, "ProSalonPOS Services")]
        [InlineData(null, null, "ProSalonPOS Services")]
        public void Start_SchedulesTheBatchClose30MinutesBeforeClosingTime(string content, double? hours, string menuText)
        {
            SetCloseTime(content);

            Start();

            Assert.Equal(menuText, ((ToolStripItem)Field(_form, "proSalonPOSServicesToolStripMenuItem")).Text);
            Assert.Equal(hours.HasValue, ((System.Windows.Forms.Timer)Field(_form, "timerBatchClose")).Enabled);
            // Field boxes a null DateTime? as null, so the rows without a schedule compare with
            // null.
            Assert.Equal(hours.HasValue ? DateTime.Today.AddHours(hours.Value) : (DateTime?)null, Field(_form, "timeClose"));
        }

        [Fact]
        public void BatchClose_AtTheScheduledTime_SendsInitThenBatchCloseAndReportsComplete()
        {
            var requests = StartTerminal();
            // Closing 30 minutes and 2 seconds from now puts the batch close 2 seconds away, well
            // inside the 15 seconds WaitForBalloon allows.
            SetCloseTime(DateTime.Now.AddMinutes(30).AddSeconds(2).ToString("HH:mm:ss"));

            Start();
            var timeClose = (DateTime)Field(_form, "timeClose");

            Assert.Equal(new[] { "Complete", "BatchClose Request: OK" }, WaitForBalloon());
            Assert.Equal(new[] { "Request: INIT|UNKNOWN", "Request: BATCHCLOSE|||||||" }, requests.Skip(1));
            // After a close, the next one is expected a day later, with the timer still running.
            Assert.Equal(timeClose.AddDays(1), Field(_form, "timeClose"));
            Assert.True(((System.Windows.Forms.Timer)Field(_form, "timerBatchClose")).Enabled);
        }

        [Fact]
        public void BatchClose_StartedAfterTheWindow_MovesToTheNextDay()
        {
            // The batch close time lies 30 seconds in the past. The test expects the form to move
            // it to tomorrow within 3 seconds.
            SetCloseTime(DateTime.Now.AddMinutes(30).AddSeconds(-30).ToString("HH:mm:ss"));
            Start();
            var timeClose = (DateTime)Field(_form, "timeClose");

            Assert.True(PumpUntil(() => timeClose.AddDays(1).Equals(Field(_form, "timeClose")), 3000));
        }

        [Theory]
        [InlineData("silent", "Connect to PAX error. Action Timeout.")]
        [InlineData("closed", "Connect to PAX error. Connection refused")]
        [InlineData("declining", "BatchClose Request: BATCH NOT OPEN")]
        public void BatchClose_WhenTheTerminalFails_ShowsAWarning(string terminal, string message)
        {
            // Port 0 lets the system pick a free port. This listener never accepts, so a
            // connection gets no answer ("silent"); stopping it at once leaves the port closed
            // ("closed").
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            if (terminal == "closed")
            {
                listener.Stop();
            }
            if (terminal == "declining")
            {
                StartTerminal("100023", "BATCH NOT OPEN");
            }
            else
            {
                WriteCommSetting(port);
            }
            // Runs the steps directly, skipping the timer. ProcessBatchClose runs only when
            // InitPOS returns true, so the connection failures are expected to warn from InitPOS
            // alone.
            Call(_form, "LoadComm");
            if ((bool)Call(_form, "InitPOS"))
            {
                Call(_form, "ProcessBatchClose");
            }

            Assert.Equal(new[] { "Warning", message }, WaitForBalloon());
            listener.Stop();
        }

        [Fact]
        public void LoadComm_TakesExactKeysSkipsEmptyValuesAndKeepsTheLastRepeat()
        {
            // The expected result is: keys match case exactly ("commtype" is ignored), "IP="
            // leaves DestIP null, and the second PORT wins with its spaces trimmed.
            File.WriteAllLines(DirFile.GetRootPath("commsetting.ini"), new[] { "[PAX]", "CommType=TCP", "commtype=UART", "IP=", "PORT=10009", "PORT= 10010 ", "TIMEOUT=500" });
            Call(_form, "LoadComm");

            var setting = ((PosLink)Field(_form, "pg")).CommSetting;
            Assert.Equal(new[] { "TCP", null, "10010", "500" }, new[] { setting.CommType, setting.DestIP, setting.DestPort, setting.TimeOut });
        }

        [Theory]
        [InlineData("21:00", "2026-12-13 21:00:00")]
        [InlineData("21:00:15", "2026-12-13 21:00:15")]
        [InlineData("25:00", null)]
        public void ToDate_JoinsTheDayWithHoursAndMinutesOrSeconds(string time, string expected)
        {
            // The '/' in the format becomes the current culture's date separator, the same one
            // ToDate's parse expects. "25:00" is no valid HH, so that row expects null.
            var date = string.Format("{0:dd/MM/yyyy}", new DateTime(2026, 12, 13));

            Assert.Equal(expected == null ? (DateTime?)null : DateTime.Parse(expected), date.ToDate(time));
        }

        [Fact]
        public void StartSoftware_StartsThePosProgram()
        {
            string posProgram = DirFile.GetRootPath("ELLATRASoft.exe");
            Start();

            ((ToolStripItem)Field(_form, "toolStripMenuItemStartSoftWare")).PerformClick();

            Process started = null;
            // The POS program is found by its command line, read from /proc. When that read throws
            // an IOException, CommandLine gives an empty string, and the wait times out after 10
            // seconds.
            Assert.True(PumpUntil(() => (started = Process.GetProcesses().FirstOrDefault(p => CommandLine(p).Contains(posProgram))) != null, 10000));
            // Added here so that Dispose kills it.
            _processes.Add(started);
        }

        [Fact]
        public void Exit_ClosesTheProgram()
        {
            Start();

            ((ToolStripItem)Field(_form, "toolStripMenuItemExit")).PerformClick();

            Assert.Empty(Application.OpenForms);
        }

        [Fact]
        public void ClickingTheLogo_HidesTheWindow()
        {
            Start();
            _form.Show();

            // OnClick is protected, so it is invoked through reflection. This raises picLogo's
            // Click event the way a user's click would.
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Field(_form, "picLogo"), new object[] { EventArgs.Empty });

            Assert.False(_form.Visible);
        }

        /// <summary>
        /// Shows the form and waits up to 10 seconds for it to hide itself. The tests take that as
        /// the end of its startup.
        /// </summary>
        private void Start()
        {
            _form.Show();
            Assert.True(PumpUntil(() => !_form.Visible, 10000));
        }

        /// <summary>
        /// Pumps pending messages and timer ticks every 10 ms until done is true or time runs out.
        /// Checking done once more at the end means a condition met on the last pump still counts.
        /// </summary>
        private static bool PumpUntil(Func<bool> done, int milliseconds)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return done();
        }

        private static string[] WaitForBalloon()
        {
            Form balloon = null;
            // The balloon tip is looked for as an open form of type BalloonWindow; its private
            // title field and its Text give the title and the message.
            Assert.True(PumpUntil(() => (balloon = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "BalloonWindow")) != null, 15000));
            return new[] { (string)Field(balloon, "title"), balloon.Text };
        }

        /// <summary>
        /// Starts the terminal stand-in on a free port and points commsetting.ini at it; the list
        /// gathers what it prints.
        /// </summary>
        private List<string> StartTerminal(params string[] batchCloseAnswer)
        {
            var lines = new List<string>();
            var terminal = new Process { StartInfo = new ProcessStartInfo(DirFile.GetRootPath("PaxTerminal.exe"), "0 " + string.Join(" ", batchCloseAnswer.Select(a => "\"" + a + "\""))) { UseShellExecute = false, RedirectStandardOutput = true } };
            // Output arrives on another thread, hence the lock. A null Data marks the end of the
            // stream.
            terminal.OutputDataReceived += (sender, e) => { lock (lines) { if (e.Data != null) lines.Add(e.Data); } };
            terminal.Start();
            terminal.BeginOutputReadLine();
            _processes.Add(terminal);
            Assert.True(PumpUntil(() => { lock (lines) { return lines.Count > 0; } }, 10000));
            WriteCommSetting(int.Parse(lines[0].Split(':').Last()));
            return lines;
        }

        private static string CommandLine(Process process)
        {
            try
            {
                return File.ReadAllText("/proc/" + process.Id + "/cmdline");
            }
            catch (IOException)
            {
                return "";
            }
        }

        private static void WriteCommSetting(int port)
        {
            // TIMEOUT=1000 is the stub's wait in milliseconds, both for the connection and for the
            // answer.
            File.WriteAllLines(DirFile.GetRootPath("commsetting.ini"), new[] { "CommType=TCP", "IP=127.0.0.1", "PORT=" + port, "TIMEOUT=1000" });
        }

        private static void SetCloseTime(string content)
        {
            using (var connection = new NpgsqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["TaiDataContext"].ConnectionString))
            {
                connection.Open();
                // Null deletes the row, while any other value, "" included, is upserted. ON
                // CONFLICT needs a unique index on Key, Site and Lang.
                var command = new NpgsqlCommand(content == null
                    ? "DELETE FROM \"Configs\" WHERE \"Key\" = 'time_app_close'"
                    : "INSERT INTO \"Configs\" VALUES ('time_app_close', 'main', 'vn', @content) ON CONFLICT (\"Key\", \"Site\", \"Lang\") DO UPDATE SET \"Content\" = @content", connection);
                // The cast gives string and DBNull one type for ??.
                command.Parameters.AddWithValue("content", (object)content ?? DBNull.Value);
                command.ExecuteNonQuery();
            }
        }

        private static object Field(object target, string name)
        {
            // Reads a private instance field. A wrong name gives a null FieldInfo and throws a
            // NullReferenceException.
            return target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        private static object Call(object target, string name)
        {
            return target.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, null);
        }
    }
}
