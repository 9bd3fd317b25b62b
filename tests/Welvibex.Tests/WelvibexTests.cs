using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using Microsoft.Win32;
using Xunit;
using static Welvibex.Tests.Helpers;

namespace Welvibex.Tests
{
    public class WelvibexTests : IDisposable
    {
        private const string WebService = "http://127.0.0.1:8731/WebService.asmx";
        /// <summary>
        /// The output-reading thread writes this log while the test thread reads it, so both sides
        /// go through a lock on it.
        /// </summary>
        private readonly StringWriter backendLog = new StringWriter();
        private Process backend;

        private string BackendLog
        {
            get { lock (backendLog) return backendLog.ToString(); }
        }

        public WelvibexTests()
        {
            // Passing false means a missing key does not throw.
            Registry.CurrentUser.DeleteSubKeyTree("Software\\Ralretro", false);
        }

        public void Dispose()
        {
            StopBackend();
            foreach (var form in Application.OpenForms.Cast<Form>().ToArray())
                form.Dispose();
        }

        // Starts the stand-in back end in its own process, with the given terminal servers in place of its own.
        private void StartBackend(params string[] servers)
        {
            var folder = CopyToTemp("ColoBackend.exe");
            var lines = File.ReadAllLines(Output("backend.txt"));
            // Any given server lines replace every server line of the shipped backend.txt; with
            // none, the file is copied unchanged.
            File.WriteAllLines(Path.Combine(folder, "backend.txt"), servers.Length > 0 ? lines.Where(l => !l.StartsWith("server")).Concat(servers) : lines);
            lock (backendLog)
                backendLog.GetStringBuilder().Clear();
            backend = Run("mono", Path.Combine(folder, "ColoBackend.exe") + " " + WebService);
            backend.OutputDataReceived += (s, e) => { lock (backendLog) backendLog.WriteLine(e.Data); };
            backend.BeginOutputReadLine();
            // The back end prints this only after Start has opened its hosts and listeners, so
            // calls made afterwards find them ready.
            Assert.True(Pump(() => BackendLog.Contains("Back end serving")));
            // The test host's first call takes seconds under Mono, longer than the window waits for the server list.
            new ColoWebService.WebServiceSoapClient().getTSServers();
        }

        private void StopBackend()
        {
            if (backend != null && !backend.HasExited)
                backend.Kill();
            // WaitForExit makes sure the process is gone before the next StartBackend reuses its
            // ports.
            backend?.WaitForExit();
        }

        private static void Login(FormLogin form, string company, string user, string password)
        {
            ((TextBox)Field(form, "tbCompany")).Text = company;
            ((TextBox)Field(form, "tbUserName")).Text = user;
            ((TextBox)Field(form, "tbPass")).Text = password;
            // The null stands for the sender. The handler runs on this thread, so any message box
            // it shows is closed from inside it by the Helpers timer.
            Call(form, "buttonOK_Click", null, EventArgs.Empty);
        }

        [Fact]
        public void TSInstallRegistersThePlugInOnce()
        {
            Registry.CurrentUser.DeleteSubKeyTree("Software\\Microsoft\\Terminal Server Client\\Default\\AddIns\\TSPrint", false);
            // Constructing a window installs the plug-in. The second window finds the registry
            // value, skips the install and keeps its initial message.
            Assert.Equal("TSPrint installed", new FormLogin().progressMessage);
            Assert.Equal("{84799D60-C36E-4F59-BC2D-0EF409A3B021}", Registry.GetValue(
                "HKEY_CURRENT_USER\\Software\\Microsoft\\Terminal Server Client\\Default\\AddIns\\TSPrint", "Name", null));
            Assert.Equal("Connecting...", new FormLogin().progressMessage);
        }

        [Fact]
        public void ServerListComesFromTheServiceAndIsCachedForWhenItIsDown()
        {
            var builtIn = OpenLogin();
            // Before any back end has run, the list holds two built-in entries.
            Assert.Equal(new[] { "S1.ple  0", "S2.ple  0" }, ((ComboBox)Field(builtIn, "ddServerList")).Items.Cast<string>());
            StartBackend();
            var fetched = OpenLogin();
            StopBackend();
            var cached = OpenLogin();
            // Checked after StopBackend: the window opened with the service down shows the same
            // entries that the previous window fetched.
            Assert.Equal(new[] { "S1.0.1  3", "S2.0.1  5" }, ((ComboBox)Field(fetched, "ddServerList")).Items.Cast<string>());
            Assert.Equal(new[] { "S1.0.1  3", "S2.0.1  5" }, ((ComboBox)Field(cached, "ddServerList")).Items.Cast<string>());

            // Cancel both closes and disposes the window.
            Call(cached, "buttonCancel_Click", null, EventArgs.Empty);
            Assert.True(cached.IsDisposed);
        }

        [Fact]
        public void LoginChecksItsFieldsAndTheUserThenRunsTheRemoteProgramUntilTheSessionEnds()
        {
            StartBackend();
            var form = OpenLogin();
            // Each of the first four attempts fails a different check, in the order the messages
            // are asserted; a blank company counts as empty.
            Login(form, " ", "jdoe", "welcome1");
            Login(form, "acme", "", "welcome1");
            Login(form, "acme", "jdoe", "");
            Login(form, "acme", "jdoe", "wrong");
            // The last message shows that the service is asked about company.user.
            Assert.Equal(new[] { "please enter company", "please enter user name", "please enter password",
                "Unknown user or wrong password: acme.jdoe" }, Messages);

            Login(form, "acme", "jdoe", "welcome1");
            // Pumping lets the queued session events run. If the window never hides, the failure
            // text carries the progress, the messages and the back-end log.
            Assert.True(Pump(() => !form.Visible), form.progressMessage + " " + string.Join(" ", Messages) + BackendLog);
            Assert.Contains("acme.jdoe started c:\\welvibex\\colorun\\colorun.exe app=welvibex64", BackendLog);
            Assert.Equal("acme", Registry.GetValue(RalretroKey, "company", null));

            StopBackend();
            // Killing the back end ends the session, after which the window disposes itself.
            Assert.True(Pump(() => form.IsDisposed));
        }

        [Fact]
        public void UnreachableServerMovesOnToTheNextClosingLogsOffAndPastTheListCannotConnect()
        {
            StartBackend("server 127.0.0.2 4430 S0 0", "server 127.0.0.1 4431 S1 0");
            var form = OpenLogin();
            Login(form, "acme", "ccsales", "welcome2");
            Assert.True(Pump(() => !form.Visible), form.progressMessage + " " + string.Join(" ", Messages) + BackendLog);
            Assert.Contains("acme.ccsales started c:\\welvibex\\colorun\\colorun.exe app=ccsales", BackendLog);
            Assert.Empty(Messages);
            // Closing the window runs the logoff script on the session before the session ends.
            form.Close();
            Assert.True(Pump(() => BackendLog.Contains("acme.ccsales started Z:\\apps\\logoff.bat")));

            StopBackend();
            // With only the unreachable server listed, the window runs out of servers and tells
            // the user.
            StartBackend("server 127.0.0.2 4430 S0 0");
            Login(OpenLogin(), "acme", "ccsales", "welcome2");
            Assert.True(Pump(() => Messages.Contains("Cannot connect to server")));
        }

        [Fact]
        public void HiddenKeysShowTheDebugViewAndForceMultiSessionAcrossRestarts()
        {
            var form = OpenLogin();
            // One second of pumping lets the window show before keys are sent to it.
            Pump(() => false, 1);
            // xdotool holds ctrl while typing "debugmulti" into the window, which must reveal the
            // hidden label and server list.
            var keys = Run("xdotool", "windowfocus --sync " + form.Handle + " keydown ctrl key d e b u g m u l t i keyup ctrl");
            Assert.True(Pump(() => keys.HasExited && ((Label)Field(form, "labelMulti")).Visible));
            Assert.True(((ComboBox)Field(form, "ddServerList")).Visible);

            // A fresh window shows both as well, so the forced setting outlives the window that
            // received the keys.
            var restarted = OpenLogin();
            Assert.True(((ComboBox)Field(restarted, "ddServerList")).Visible);
            Assert.True(((Label)Field(restarted, "labelMulti")).Visible);
        }

        [Fact]
        public void UpdateIsOfferedForAnotherVersionOnlyOnceInFifteenMinutesAndOlderOnlyWhenAllowed()
        {
            var manifest = "";
            var installer = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Welvibex", "installer", "jlimoclient.msi");
            // Deleting the installer first makes the final read prove that this run downloaded it.
            File.Delete(installer);
            using (Serve("http://127.0.0.1:8733/", path => System.Text.Encoding.UTF8.GetBytes(path == "/manifest.json" ? manifest : "installer")))
            {
                var form = new FormLogin();
                AnswerMessageBoxes();
                Answer = DialogResult.No;
                foreach (var version in new[] { "\"1.0.0.0\"", "\"0.9.0.0\"", "\"0.9.0.0\", allowDowngrade: true", "\"2.0.0.0\"" })
                {
                    manifest = "{ version: " + version + " }";
                    Answer = version == "\"2.0.0.0\"" ? DialogResult.Yes : DialogResult.No;
                    Call(form, "CheckInstallerUpdate");
                }
                Assert.Equal(new[] { "A rollback version (0.9.0.0) is available. Install now?", "A newer version (2.0.0.0) is available. Install now?" }, Messages.Take(2));
                Assert.Equal("installer", File.ReadAllText(installer));

                Messages.Clear();
                // A fifth check right after the accepted offer shows no message, so the window
                // does not offer again at once.
                Call(form, "CheckInstallerUpdate");
                Assert.Empty(Messages);
            }
        }
    }
}
