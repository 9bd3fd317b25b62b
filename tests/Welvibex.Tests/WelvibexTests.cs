using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ColoBackend;
using Microsoft.Win32;
using Xunit;
using static Welvibex.Tests.Helpers;

namespace Welvibex.Tests
{
    public class WelvibexTests : IDisposable
    {
        private const string WebService = "http://127.0.0.1:8731/WebService.asmx";
        private readonly StringWriter backendLog = new StringWriter();
        private readonly TextWriter console = Console.Out;
        private Backend backend;

        public WelvibexTests()
        {
            Registry.CurrentUser.DeleteSubKeyTree("Software\\Ralretro", false);
            Console.SetOut(backendLog);
        }

        public void Dispose()
        {
            backend?.Stop();
            Console.SetOut(console);
            foreach (var form in Application.OpenForms.Cast<Form>().ToArray())
                form.Dispose();
        }

        private void StartBackend(params string[] servers)
        {
            var lines = File.ReadAllLines(Output("backend.txt"));
            backend = new Backend(servers.Length > 0 ? lines.Where(l => !l.StartsWith("server")).Concat(servers).ToArray() : lines);
            backend.Start(new[] { WebService });
        }

        private static void Login(FormLogin form, string company, string user, string password)
        {
            ((TextBox)Field(form, "tbCompany")).Text = company;
            ((TextBox)Field(form, "tbUserName")).Text = user;
            ((TextBox)Field(form, "tbPass")).Text = password;
            Call(form, "buttonOK_Click", null, EventArgs.Empty);
        }

        [Fact]
        public void TSInstallRegistersThePlugInOnce()
        {
            Registry.CurrentUser.DeleteSubKeyTree("Software\\Microsoft\\Terminal Server Client\\Default\\AddIns\\TSPrint", false);
            Assert.Equal("TSPrint installed", new FormLogin().progressMessage);
            Assert.Equal("{84799D60-C36E-4F59-BC2D-0EF409A3B021}", Registry.GetValue(
                "HKEY_CURRENT_USER\\Software\\Microsoft\\Terminal Server Client\\Default\\AddIns\\TSPrint", "Name", null));
            Assert.Equal("Connecting...", new FormLogin().progressMessage);
        }

        [Fact]
        public void ServerListComesFromTheServiceAndIsCachedForWhenItIsDown()
        {
            var builtIn = OpenLogin();
            Assert.Equal(new[] { "S1.ple  0", "S2.ple  0" }, ((ComboBox)Field(builtIn, "ddServerList")).Items.Cast<string>());
            StartBackend();
            var fetched = OpenLogin();
            backend.Stop();
            var cached = OpenLogin();
            Assert.Equal(new[] { "S1.0.1  3", "S2.0.1  5" }, ((ComboBox)Field(fetched, "ddServerList")).Items.Cast<string>());
            Assert.Equal(new[] { "S1.0.1  3", "S2.0.1  5" }, ((ComboBox)Field(cached, "ddServerList")).Items.Cast<string>());

            Call(cached, "buttonCancel_Click", null, EventArgs.Empty);
            Assert.True(cached.IsDisposed);
        }

        [Fact]
        public void LoginChecksItsFieldsAndTheUserThenRunsTheRemoteProgramUntilTheSessionEnds()
        {
            StartBackend();
            var form = OpenLogin();
            Login(form, " ", "jdoe", "welcome1");
            Login(form, "acme", "", "welcome1");
            Login(form, "acme", "jdoe", "");
            Login(form, "acme", "jdoe", "wrong");
            Assert.Equal(new[] { "please enter company", "please enter user name", "please enter password",
                "Unknown user or wrong password: acme.jdoe" }, Messages);

            Login(form, "acme", "jdoe", "welcome1");
            Assert.True(Pump(() => !form.Visible));
            Assert.Contains("acme.jdoe started c:\\welvibex\\colorun\\colorun.exe app=welvibex64", backendLog.ToString());
            Assert.Equal("acme", Registry.GetValue(RalretroKey, "company", null));

            backend.Stop();
            Assert.True(Pump(() => form.IsDisposed));
        }

        [Fact]
        public void UnreachableServerMovesOnToTheNextClosingLogsOffAndPastTheListCannotConnect()
        {
            StartBackend("server 127.0.0.2 4430 S0 0", "server 127.0.0.1 4431 S1 0");
            var form = OpenLogin();
            Login(form, "acme", "ccsales", "welcome2");
            Assert.True(Pump(() => !form.Visible));
            Assert.Contains("acme.ccsales started c:\\welvibex\\colorun\\colorun.exe app=ccsales", backendLog.ToString());
            Assert.Empty(Messages);
            form.Close();
            Assert.True(Pump(() => backendLog.ToString().Contains("acme.ccsales started Z:\\apps\\logoff.bat")));

            backend.Stop();
            StartBackend("server 127.0.0.2 4430 S0 0");
            Login(OpenLogin(), "acme", "ccsales", "welcome2");
            Assert.True(Pump(() => Messages.Contains("Cannot connect to server")));
        }

        [Fact]
        public void HiddenKeysShowTheDebugViewAndForceMultiSessionAcrossRestarts()
        {
            var form = OpenLogin();
            Pump(() => false, 1);
            var keys = Run("xdotool", "windowfocus --sync " + form.Handle + " keydown ctrl key d e b u g m u l t i keyup ctrl");
            Assert.True(Pump(() => keys.HasExited && ((Label)Field(form, "labelMulti")).Visible));
            Assert.True(((ComboBox)Field(form, "ddServerList")).Visible);

            var restarted = OpenLogin();
            Assert.True(((ComboBox)Field(restarted, "ddServerList")).Visible);
            Assert.True(((Label)Field(restarted, "labelMulti")).Visible);
        }

        [Fact]
        public void UpdateIsOfferedForAnotherVersionOnlyOnceInFifteenMinutesAndOlderOnlyWhenAllowed()
        {
            var manifest = "";
            var installer = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Welvibex", "installer", "jlimoclient.msi");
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
                Call(form, "CheckInstallerUpdate");
                Assert.Empty(Messages);
            }
        }
    }
}
