/*
 * The form asks for a company, user ID and password, checks them against a SOAP web service, then
 * uses an embedded RDP ActiveX control (rc) to reach one of several terminal servers and start a
 * remote program in RemoteApp mode. On first activation InitApp loads the server list from the web
 * service, caches it as JSON in the per-user registry key, and falls back to the cached copy or to
 * two built-in entries. The connection then moves forward through control events: OnConnecting,
 * OnConnected, OnLoginComplete (which starts the program) and OnRemoteProgramDisplayed (which
 * hides the form). Two timers force a disconnect when a step stalls, and OnDisconnected reads the
 * shared connecting flag to decide whether to try the next server or close the form. After
 * initialization a thread-pool check reads an update manifest and hands any install prompt back to
 * the UI thread.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Configuration;

using Microsoft.Win32;
using System.Collections.Specialized;
using System.Net;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Runtime.InteropServices;
using System.IO;
using System.Linq;
using ColoService.Utils.PipeUtils;
using System.ServiceModel;
using Welvibex.ColoWebService;
using Welvibex.Properties;
using Newtonsoft.Json;
using System.Security.Cryptography;
using MSTSCLib;

namespace Welvibex
{
   public class FormLogin : System.Windows.Forms.Form
   {
      /// <summary>
      /// Every registry read and write in this form goes through this per-user key.
      /// Registry.GetValue returns null when the key itself is missing, and returns the supplied
      /// default only when the key exists but the value does not.
      /// </summary>
      private const string ralretroRegKey = "HKEY_CURRENT_USER\\SOFTWARE\\Ralretro";
      private const string installerUpdateAttemptVersionRegName = "InstallerUpdateAttemptVersion";
      private const string installerUpdateAttemptUtcTicksRegName = "InstallerUpdateAttemptUtcTicks";
      /// <summary>
      /// Length of the window in which a repeat prompt for the same target version is suppressed;
      /// ShouldSuppressRepeatedUpdatePrompt compares elapsed UTC time against it.
      /// </summary>
      private const int installerUpdateAttemptCooldownMinutes = 15;
      /// <summary>
      /// Shape of the update manifest JSON. version must parse as System.Version; an empty
      /// installerUrl falls back to the InstallerFallbackUrl setting; allowDowngrade is required
      /// before an older version is offered; force turns the prompt into an OK-only box; message
      /// replaces the default prompt text.
      /// </summary>
      private class InstallerUpdateInfo
      {
         public string version { get; set; }
         public string installerUrl { get; set; }
         public string installerFileName { get; set; }
         public bool allowDowngrade { get; set; }
         public bool force { get; set; }
         public string message { get; set; }
      }

      /// <summary>
      /// Index 0 is the primary endpoint and index 1 the backup. buttonOK_Click relies on this
      /// order, and InitApp tries the URLs in this order. Values in the app settings take
      /// precedence over the built-in URLs.
      /// </summary>
      private string[] wsURLs = new string[] {
         ConfigurationManager.AppSettings["WebServiceUrl"] ?? "https://service.example/WSActiveDirColo/WebService.asmx",
         ConfigurationManager.AppSettings["WebServiceBackupUrl"] ?? "https://service-backup.example/WSActiveDirColo/WebService.asmx"
      };


      /// <summary>
      /// Instance cap per session when multiSession is on. killPrevInstance kills the other
      /// same-named processes beyond this cap, so that together with the current process at most
      /// this many remain.
      /// </summary>
      const int MAX_MULTI_SESSION_ALLOWED = 3;

      /// <summary>
      /// Effective multi-session switch: the stored or server-granted preference ORed with
      /// forceMultiSession. It is set only through UpdateMultiSession.
      /// </summary>
      public static bool multiSession = false;
      private bool forceMultiSession = false;

      /// <summary>
      /// RunWelvibex later prefixes this value once with "-homePath\\", and FormClosing passes it
      /// as the argument to the logoff script.
      /// </summary>
      private String userHomeFolder = Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX ? Environment.GetEnvironmentVariable("HOME") : Environment.ExpandEnvironmentVariables("%HOMEDRIVE%%HOMEPATH%");

      StringCollection serverUrl;
      StringCollection serverBackupUrl;
      StringCollection serverPort;
      private StringCollection tsAddr;
      /// <summary>
      /// The mutex name is the process name plus the user name, so the scope is per user. The
      /// constructor requests initial ownership, and isOnlyInstance records whether this call
      /// created the mutex.
      /// </summary>
      public static System.Threading.Mutex Mutex;
      private static bool isOnlyInstance;
      /// <summary>
      /// Buffer of characters typed with Ctrl held. FormLogin_KeyDown compares it against
      /// secretPass and secretMulti.
      /// </summary>
      private string secret = "";
      private string secretPass = "DEBUG";
      private string secretMulti = "MULTI";
      /// <summary>
      /// connecting is true from Connect until OnConnected, and the timers can set it again. When
      /// it is true, a disconnect moves on to the next server instead of closing the form. loading
      /// is true while the remote program is starting.
      /// </summary>
      private bool connecting;
      private bool loading;
      /// <summary>
      /// Stays null until InitApp has run. InitApp uses that null as its run-once guard, so later
      /// Activated events do nothing.
      /// </summary>
      private BestServerEntry[] bestServer;
      /// <summary>
      /// Index into bestServer, kept in step with ddServerList.SelectedIndex. It can temporarily
      /// equal bestServer.Length, which means every server has been tried.
      /// </summary>
      private int curTSServer;
      private bool updateCheckStarted;

      private System.ComponentModel.IContainer components = null;
      private System.Windows.Forms.TextBox tbCompany;
      private System.Windows.Forms.Label label1;
      private System.Windows.Forms.Label label2;
      private System.Windows.Forms.TextBox tbPass;
      private System.Windows.Forms.Label label3;
      private System.Windows.Forms.TextBox tbUserName;
      private System.Windows.Forms.Button buttonOK;
      private System.Windows.Forms.Button buttonCancel;
      private System.Windows.Forms.CheckBox cbMultiMon;
      private System.Windows.Forms.PictureBox pictureBox2;
      private System.Windows.Forms.Label labelMessage;
      private AxMSTSCLib.AxMsRdpClient7NotSafeForScripting rc;
      private System.Windows.Forms.ComboBox ddServerList;
      private System.Windows.Forms.TextBox textBox1;
      private System.Windows.Forms.Button buttonRunWelvibex;
      private System.Windows.Forms.Label labelMulti;
      private System.Windows.Forms.Timer timerConnect;
      private System.Windows.Forms.Timer timerWelvibex;


      public string progressMessage { get { return labelMessage.Text; } }

      /// <summary>
      /// Shows or hides the server dropdown. It returns early when the visibility already matches.
      /// textBox1 and rc are always hidden here. Both branches give a 290×215 size, so only the
      /// border style changes with show.
      /// </summary>
      void Debug(bool show)
      {

         if (ddServerList.Visible == show)
            return;

         ddServerList.Visible = show;
         textBox1.Visible = false;
         rc.Visible = false;
         Width = show ? 290 : 290;
         Height = show ? 215 : 215;
         this.FormBorderStyle = show ? FormBorderStyle.Sizable : FormBorderStyle.Fixed3D;

      }
      /// <summary>
      /// Loads forceMultiSession first, because the overload below ORs it in. The stored preference
      /// defaults to "yes" and is written back by the overload.
      /// </summary>
      void UpdateMultiSession()
      {
         forceMultiSession = (string)Registry.GetValue(ralretroRegKey, "forceMultiSession", "no") == "yes";

         UpdateMultiSession((string)Registry.GetValue(ralretroRegKey, "multiSession", "yes") == "yes");
      }

      /// <summary>
      /// Persists the requested preference but computes the effective value with the force flag.
      /// Example: a stored "no" with a forced "yes" still sets multiSession to true.
      /// </summary>
      void UpdateMultiSession(bool allowMultiSessions)
      {
         Registry.SetValue(ralretroRegKey, "multiSession", allowMultiSessions ? "yes" : "no");
         multiSession = allowMultiSessions || forceMultiSession;
      }

      /// <summary>
      /// Loads the cached server list. Any failure leaves bestServer null, and InitApp then falls
      /// back to the built-in entries.
      /// </summary>
      void RestoreBestServer()
      {
         string bsJson = (string)Registry.GetValue(ralretroRegKey, "bestServer", "");
         try
         {  
            // The empty array exists only to supply the runtime type BestServerEntry[] to the
            // deserializer.
            if (bestServer == null)
               bestServer = new BestServerEntry[0];
            bestServer = (BestServerEntry[])Newtonsoft.Json.JsonConvert.DeserializeObject(bsJson, bestServer.GetType());
         }
         catch (Exception e)
         {
            bestServer = null;
         }
      }

      /// <summary>
      /// The cache write is best effort; serialization or registry errors are swallowed.
      /// </summary>
      void StoreBestServer()
      {
         try
         {
            Registry.SetValue(ralretroRegKey, "bestServer", Newtonsoft.Json.JsonConvert.SerializeObject(bestServer));
         }
         catch (Exception e)
         {
         }
      }
      public static void SingleInstanceCheck()
      {

         Mutex = new System.Threading.Mutex(true, Process.GetCurrentProcess().ProcessName + System.Environment.UserName, out isOnlyInstance);
      }

      /// <summary>
      /// Lists the same-named processes in the current session, sorted with ProcessComparer, and
      /// counts every one except the current process. A process is killed once the count reaches
      /// the cap. Example: with a cap of 3 and four others, the first two in sort order survive and
      /// the last two are killed; with a cap of 1, all others are killed.
      /// </summary>
      void killPrevInstance()
      {
         int allowed = multiSession ? MAX_MULTI_SESSION_ALLOWED : 1;
         Process current = Process.GetCurrentProcess();
         int currId = current.Id;
         int currentSessionId = current.SessionId;
         // Filtering on session ID leaves other users' instances on a shared host untouched.
         Process[] runningNow = Process.GetProcessesByName(current.ProcessName).Where(p => p.SessionId == currentSessionId).ToArray();
         Array.Sort(runningNow, new ProcessComparer());

         int cnt = 0;
         for (int i = 0; i < runningNow.Length; i++)
         {
            if (runningNow[i].Id != currId)
            {
               cnt++;
               if (cnt >= allowed)
               {
                  runningNow[i].Kill();
               }
            }
         }
      }

      string getVersion()
      {
         string product = Assembly.GetEntryAssembly().GetName().Name;
         string fileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;

         if (!string.IsNullOrWhiteSpace(fileVersion))
         {
            return string.Format("{0} {1}", product, fileVersion);
         }

         // old way using assembly version info
         Version ver = Assembly.GetExecutingAssembly().GetName().Version;
         return string.Format("{4} {0}.{1}.{2}.{3}", ver.Major, ver.Minor, ver.Build, ver.Revision, product);
      }

      /// <summary>
      /// The controls must exist before showProgress touches them. UpdateMultiSession must run
      /// before killPrevInstance, because killPrevInstance reads multiSession to choose its cap.
      /// </summary>
      public FormLogin()
      {
         InitializeComponent();

         new TSInstall(this).Install();

         SingleInstanceCheck();

         UpdateMultiSession();

         killPrevInstance();
         Text = getVersion();
         showProgress(false);
      }

      /// <summary>
      /// The trailing space lets callers append status text directly, giving for example "S1
      /// Connecting ...".
      /// </summary>
      string GetServerName(int i)
      {
         return bestServer[i].serverName + " ";
      }
      /// <summary>
      /// Validates the trimmed fields and saves the company and user name. It then verifies the
      /// credentials on the primary service, retries on the backup, and on success hands the
      /// response to StartConnection.
      /// </summary>
      private void buttonOK_Click(object sender, EventArgs e)
      {
         // Clearing both flags ensures that Connect's guard does not block a second attempt after
         // an earlier one was abandoned.
         connecting = loading = false;
         // The trimmed text is written back to the boxes, so the registry and the RDP user name
         // both get the trimmed values; the password is never trimmed.
         tbCompany.Text = tbCompany.Text.Trim();
         tbUserName.Text = tbUserName.Text.Trim();

         if (tbCompany.Text == "")
         {
            MessageBox.Show("please enter company", "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            tbCompany.Focus();
            return;
         }
         if (tbUserName.Text == "")
         {
            MessageBox.Show("please enter user name", "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            tbUserName.Focus();
            return;
         }

         if (tbPass.Text == "")
         {
            MessageBox.Show("please enter password", "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            tbPass.Focus();
            return;
         }

         Registry.SetValue(ralretroRegKey, "company", tbCompany.Text);
         Registry.SetValue(ralretroRegKey, "username", tbUserName.Text);
         UpdateProgress(GetServerName(curTSServer) + "Verifying...");
         WebServiceSoapClient wsc = new WebServiceSoapClient();
         wsc.Endpoint.Address = new System.ServiceModel.EndpointAddress(wsURLs[0]);
         // Each call gets five seconds before it counts as a failure and moves on to the backup
         // URL.
         wsc.InnerChannel.OperationTimeout = new TimeSpan(0, 0, 5);
         Response response = null;
         bool succeeded = false;
         try
         {
            try
            {
               // The service login is "company.user", for example "acme.jdoe".
               response = wsc.verifyUserCredentials(tbCompany.Text + "." + tbUserName.Text, tbPass.Text);
               succeeded = response.Sucsess;
            }
            catch (Exception e1)
            {
               // Any exception on the primary, including a timeout, is retried once with a new
               // client on wsURLs[1].
               try
               {
                  wsc = new WebServiceSoapClient();
                  wsc.Endpoint.Address = new System.ServiceModel.EndpointAddress(wsURLs[1]);
                  response = wsc.verifyUserCredentials(tbCompany.Text + "." + tbUserName.Text, tbPass.Text);
                  succeeded = response.Sucsess;
               }
               catch (Exception e2)
               {
                  // When the backup also fails, the login continues with response still null.
                  // StartConnection then keeps the previously stored AllowMultiSession value.
                  succeeded = true;
               }
            }

            // This branch runs only when a response came back reporting failure. If its Errors
            // list is empty, the indexing throws, and the outer catch shows the stack trace
            // instead.
            if (!succeeded)
            {
               showProgress(false);
               MessageBox.Show(response.Errors[0], "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
               return;
            }
            StartConnection(response);
         }
         catch (Exception ex)
         {
            // Shows the first server error when there is one, otherwise the stack trace; with no
            // response at all it shows an empty message.
            MessageBox.Show(response != null ? (response.Errors.Count > 0 ? response.Errors[0] : ex.StackTrace) : "" , "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            showProgress(false);
         }
         finally
         {
            // Close can throw on a faulted channel, so the exception is swallowed here.
            try
            {
               wsc.Close();
               wsc = null;
            }
            catch { }
         }
      }

      /// <summary>
      /// A non-null response overwrites the stored AllowMultiSession setting. killPrevInstance runs
      /// again because the cap may have shrunk, for example from 3 to 1, before Connect begins.
      /// </summary>
      void StartConnection(Response response)
      {
         if (response != null)
         {
            Settings.Default.AllowMultiSession = response.AllowMultiSession;
         }

         UpdateMultiSession(Settings.Default.AllowMultiSession);
         killPrevInstance();
         Connect();
      }
      /// <summary>
      /// InitApp calls this once, before any Connect. It sets redirection, RemoteApp mode, display
      /// size and multi-monitor use. Any failure is shown and a "Disconnect" message is sent over
      /// the "coloServicePipe" pipe.
      /// </summary>
      void initRdp()
      {
         try
         {
            
            rc.AdvancedSettings2.RedirectDrives = true;
            rc.AdvancedSettings8.RedirectDevices = true;
            rc.AdvancedSettings8.RedirectPOSDevices = true;
            rc.AdvancedSettings8.RedirectPrinters = true;

            rc.AdvancedSettings8.RedirectClipboard = true;
            rc.AdvancedSettings8.RedirectSmartCards = true;
            rc.AdvancedSettings.PluginDlls = "TSPrint.dll,{84799D60-C36E-4F59-BC2D-0EF409A3B021}";
            rc.AdvancedSettings8.RelativeMouseMode = true;
            rc.AdvancedSettings8.AudioCaptureRedirectionMode = true;

            rc.AdvancedSettings.BitmapPeristence = 1;
            rc.AdvancedSettings.Compress = 1;
            rc.AdvancedSettings8.GrabFocusOnConnect = true;
            rc.AdvancedSettings8.EnableCredSspSupport = false;

            // The extended-settings interface comes from the OCX itself. If setting ZoomLevel
            // fails, the error is ignored and the rest of the setup continues.
            var adv = (MSTSCLib.IMsRdpExtendedSettings)rc.GetOcx();
            try
            {
               object zoomLevel = "1920,1080";
               adv.set_Property("ZoomLevel", ref zoomLevel);
            }
            catch (Exception)
            {
            }

            rc.FullScreen = false;
            rc.ColorDepth = 32;


            // Each desktop dimension is capped at 3840×2160. Example: three 1920-wide monitors
            // side by side give a virtual width of 5760, which is clamped to 3840.
            rc.DesktopWidth = Math.Min(SystemInformation.VirtualScreen.Width, 3840);
            rc.DesktopHeight = Math.Min(SystemInformation.VirtualScreen.Height, 2160);
            // RemoteApp mode shows only the windows of the started program, not a full remote
            // desktop.
            rc.RemoteProgram2.RemoteProgramMode = true; 
            
            int osBuildNumber = 0;
            // A build string that does not parse leaves 0 and takes the else branch. A missing key
            // throws, and the outer catch handles it.
            int.TryParse(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion").GetValue("CurrentBuild").ToString(), out osBuildNumber);
            // Builds above 17134 use interface 7, which also enables default camera redirection;
            // camera errors are ignored. Older builds use interface 5 for multi-monitor only.
            if (osBuildNumber > 17134)
            {
               MSTSCLib.IMsRdpClientNonScriptable7 nonScriptable7 = (MSTSCLib.IMsRdpClientNonScriptable7)rc.GetOcx();
               nonScriptable7.UseMultimon = true;

               try
               {
                  nonScriptable7.CameraRedirConfigCollection.RedirectByDefault = true;
                  nonScriptable7.CameraRedirConfigCollection.Rescan();
               }
               catch (Exception e)
               {
               }
            }
            else
            {
               MSTSCLib.IMsRdpClientNonScriptable5 nonScriptable5 = (MSTSCLib.IMsRdpClientNonScriptable5)rc.GetOcx();
               nonScriptable5.UseMultimon = true;
            }
            rc.AdvancedSettings.ContainerHandledFullScreen = 1;
         }
         catch (Exception e)
         {

            MessageBox.Show(e.Message + e.StackTrace, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            (new PipeClient()).startClient("Disconnect", "coloServicePipe");

         }
      }


      /// <summary>
      /// Does nothing while a connection attempt is in progress. Otherwise it targets the selected
      /// entry, using its index field as the port and its name as the host, passes the password
      /// through the non-scriptable interface, and arms a 10-second timerConnect.
      /// </summary>
      void Connect()
      {
         if (connecting)
            return;

         // curTSServer reaches Length only after OnDisconnected has moved past the last entry.
         // Example: with two servers, failures on 0 and 1 raise it to 2, the message is shown, and
         // both the index and the dropdown go back to 0.
         if (curTSServer >= bestServer.Length)
         {
            curTSServer = 0;
            ddServerList.SelectedIndex = 0;
            MessageBox.Show("Cannot connect to server");
            showProgress(false);
            return;
         }
         connecting = true;
         loading = false;
         try
         {
            // OnDisconnected has already moved the dropdown to curTSServer, so both agree here; a
            // manual choice in the dropdown also takes effect at this point.
            curTSServer = ddServerList.SelectedIndex;
            rc.AdvancedSettings8.RDPPort = bestServer[curTSServer].index;
            rc.Server = bestServer[curTSServer].name;
            rc.UserName = tbCompany.Text + "." + tbUserName.Text + "@domain.example";
            var adv1 = (MSTSCLib.IMsTscNonScriptable)rc.GetOcx();
            adv1.ClearTextPassword = tbPass.Text;
            rc.AdvancedSettings2.singleConnectionTimeout = 1;
            rc.Connect();
            // If the login has not finished when the timer fires, timerConnect_Tick disconnects
            // with connecting set, so OnDisconnected tries the next server.
            timerConnect.Interval = 10000;
            timerConnect.Enabled = true;
         }
         catch (Exception e)
         {
            MessageBox.Show(e.Message + e.StackTrace, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
         }
      }
      /// <summary>
      /// Disconnecting raises OnDisconnected, which closes the form when connecting is false and
      /// tries the next server when it is true. If Disconnect throws, the form closes directly.
      /// </summary>
      private void buttonCancel_Click(object sender, EventArgs e)
      {
         try
         {
            rc.Disconnect();
         }
         catch (Exception ex)
         {
            Close();
         }
      }

      /// <summary>
      /// Activated fires every time the form gains focus; the bestServer guard makes InitApp run
      /// only once.
      /// </summary>
      private void FormLogin_Activated(object sender, EventArgs e)
      {
         InitApp();
      }

      /// <summary>
      /// Marshals the update through Invoke when called off the UI thread, and swallows all
      /// exceptions. Lines go into the log box only while textBox1 is visible.
      /// </summary>
      public void UpdateProgress(string progressMsg)
      {
         try
         {
            labelMessage.Visible = true;

            if (InvokeRequired)
            {
               Invoke(new MethodInvoker(() =>
               {
                  labelMessage.Text = progressMsg;
                  if (textBox1.Visible)
                  {
                     textBox1.AppendText(progressMsg);
                     textBox1.AppendText(Environment.NewLine);
                  }
               }));
            }
            else
            {
               labelMessage.Text = progressMsg;
               if (textBox1.Visible)
               {
                  textBox1.AppendText(progressMsg + "\n");
                  textBox1.AppendText(Environment.NewLine);
               }
            }
         }
         catch { }
      }

      /// <summary>
      /// true locks all inputs and shows the status label; false unlocks the inputs and hides the
      /// label.
      /// </summary>
      public void showProgress(bool show)
      {
         tbCompany.Enabled = !show;
         tbUserName.Enabled = !show;
         tbPass.Enabled = !show;
         buttonOK.Enabled = !show;
         ddServerList.Enabled = !show;
         labelMessage.Visible = show;
      }

      /// <summary>
      /// If a session is still connected while the control is hidden, the logoff script is started
      /// on the server with the home folder argument before the form goes away.
      /// </summary>
      private void FormLogin_FormClosing(object sender, FormClosingEventArgs e)
      {
         if (rc != null && rc.Connected == 1 && !rc.Visible)
         {
            rc.RemoteProgram2.ServerStartProgram(@"Z:\apps\logoff.bat", null, @"Z:\apps", false, userHomeFolder, false);
         }
      }

      /// <summary>
      /// Clearing connecting means a later disconnect closes the form instead of trying the next
      /// server.
      /// </summary>
      private void rc_OnConnected(object sender, EventArgs e)
      {
         connecting = false;
         UpdateProgress(GetServerName(curTSServer) + "Logging in ...");
      }

      /// <summary>
      /// Repeated connecting events add two dots each, so "S1 Connecting ..." becomes "S1
      /// Connecting .....".
      /// </summary>
      private void rc_OnConnecting(object sender, EventArgs e)
      {
         showProgress(true);
         if (labelMessage.Text.Contains("Connecting"))
            UpdateProgress(labelMessage.Text + "..");
         else
            UpdateProgress(GetServerName(curTSServer) + "Connecting ...");
      }

      /// <summary>
      /// With the control visible, the program waits for the Run button; otherwise it starts
      /// immediately.
      /// </summary>
      private void rc_OnLoginComplete(object sender, EventArgs e)
      {
         if (rc.Visible)
         {
            UpdateProgress(GetServerName(curTSServer) + "Login Complete");
            buttonRunWelvibex.Visible = true;
         }
         else
            RunWelvibex();
      }

      /// <summary>
      /// Replaces the connect watchdog with an 8-second load watchdog that OnRemoteProgramDisplayed
      /// cancels. A user name of "ccsales", in any case, selects that application; every other user
      /// name selects "welvibex64".
      /// </summary>
      private void RunWelvibex()
      {
         timerConnect.Enabled = false;
         loading = true;
         timerWelvibex.Interval = 8000;
         timerWelvibex.Enabled = true;

         UpdateProgress(GetServerName(curTSServer) + "Loading Welvibex ...");
         // The StartsWith check keeps the prefix from being added twice when the program is run
         // again.
         if (!userHomeFolder.StartsWith("-homePath\\"))
            userHomeFolder = "-homePath\\" + userHomeFolder;
         var application = (tbUserName.Text.ToLower()=="ccsales") ? "ccsales" : "welvibex64";

         rc.RemoteProgram.ServerStartProgram(@"c:\welvibex\colorun\colorun.exe", null, "", false, "app=" + application, false);
      }

      /// <summary>
      /// While connecting is set, it advances to the next server. Example with two servers: index 0
      /// moves to 1 and is selected; index 1 moves to 2, and Connect then reports "Cannot connect".
      /// Otherwise the session has ended and the form closes.
      /// </summary>
      private void rc_OnDisconnected(object sender, AxMSTSCLib.IMsTscAxEvents_OnDisconnectedEvent e)
      {
         UpdateProgress(GetServerName(curTSServer) + "Disconnected");
         buttonRunWelvibex.Visible = false;
         if (connecting)
         {
            connecting = false;
            curTSServer++;
            if (curTSServer < bestServer.Length)
               ddServerList.SelectedIndex = curTSServer;
            Connect();
         }
         else
            Close();
      }

      /// <summary>
      /// Error code -2 returns at once and leaves the connection untouched. Any other error shows a
      /// message and disconnects; since connecting was cleared in OnConnected, that disconnect
      /// closes the form.
      /// </summary>
      private void rc_OnLogonError(object sender, AxMSTSCLib.IMsTscAxEvents_OnLogonErrorEvent e)
      {
         if (e.lError == -2)
            return;
         MessageBox.Show("Wrong credentials", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
         UpdateProgress("Disconnecting...");
         rc.Disconnect();
      }

      /// <summary>
      /// Stops the load watchdog. The form is hidden rather than closed, so the control and its
      /// session stay alive.
      /// </summary>
      private void rc_OnRemoteProgramDisplayed(object sender, AxMSTSCLib.IMsTscAxEvents_OnRemoteProgramDisplayedEvent e)
      {
         timerWelvibex.Enabled = false;
         if (!rc.Visible )
            Hide();
      }
       

      /// <summary>
      /// Loads the saved fields and toggles, then queries getTSServers on each URL in order with a
      /// 2-second timeout and stops at the first success. The list is cached, restored or replaced
      /// by defaults, and then fills the dropdown. Application.DoEvents keeps the status text
      /// painted while these synchronous calls block.
      /// </summary>
      private void InitApp()
      {
         if (bestServer != null)
            return;

         UpdateMultiSession();

         initRdp();
         showProgress(true);
         UpdateProgress("Initializing...");
         Application.DoEvents();
         serverUrl = new StringCollection();
         serverBackupUrl = new StringCollection();
         serverPort = new StringCollection();
         tsAddr = new StringCollection();

         // GetValue returns null only when the key is missing, so on a first run the fields stay
         // empty.
         if ((string)Registry.GetValue(ralretroRegKey, "company", "") != null)
         {
            tbCompany.Text = (string)Registry.GetValue(ralretroRegKey, "company", "");
            tbUserName.Text = (string)Registry.GetValue(ralretroRegKey, "username", "");
            cbMultiMon.Checked = (string)Registry.GetValue(ralretroRegKey, "multimon", "yes") == "yes";
         }

         Debug((string)Registry.GetValue(ralretroRegKey, "ddServerList", "no") == "yes");


         forceMultiSession = (string)Registry.GetValue(ralretroRegKey, "forceMultiSession", "no") == "yes";

         labelMulti.Visible = forceMultiSession;

         curTSServer = 0;
         foreach (string wsURL in wsURLs)
         {
            Application.DoEvents();
            using (var wsc2 = new WebServiceSoapClient())
            {
               wsc2.Endpoint.Address = new System.ServiceModel.EndpointAddress(wsURL);
               wsc2.InnerChannel.OperationTimeout = new TimeSpan(0, 0, 2);
               try
               {
                  bestServer = wsc2.getTSServers().ToArray();
                  break;
               }
               catch (Exception ex)
               {
               }
            }
         }
         // A fresh non-empty list replaces the cache; otherwise the cached list is loaded.
         if (bestServer != null && bestServer.Length > 0)
            StoreBestServer();
         else 
            RestoreBestServer();


         // The two built-in entries are used only when both the services and the cache gave
         // nothing.
         if (bestServer == null || bestServer.Length == 0)
         {
            bestServer = new BestServerEntry[2];
            bestServer[0] = new BestServerEntry();
            bestServer[0].index = 4431;
            bestServer[0].name = "ts1.example";
            bestServer[0].serverName = "S1";
            bestServer[1] = new BestServerEntry();
            bestServer[1].index = 4432;
            bestServer[1].name = "ts2.example";
            bestServer[1].serverName = "S2";
         }

         for (int i = 0; i < bestServer.Length; i++)
         {
            // Each item shows serverName, a dot, the last three characters of the host name, two
            // spaces and numberOfUsers; for the built-in first entry the prefix is "S1.ple". Host
            // names shorter than three characters make Substring throw.
            ddServerList.Items.Add(string.Format("{0}  {1}", bestServer[i].serverName + "." + bestServer[i].name.Substring(bestServer[i].name.Length - 3), bestServer[i].numberOfUsers));
         }

         // Selecting index 0 raises SelectedIndexChanged, which sets curTSServer to 0.
         ddServerList.SelectedIndex = 0;
         showProgress(false);
         // Focus goes to the first empty field, checked in the order company, user name, password.
         if (tbCompany.Text.Trim() == "")
            tbCompany.Focus();
         else
            if (tbUserName.Text.Trim() == "")
            tbUserName.Focus();
         else
            if (tbPass.Text.Trim() == "")
            tbPass.Focus();

         StartInstallerUpdateCheck();
      }

      /// <summary>
      /// Starts the update check at most once per form. Only the exact setting value "false"
      /// disables it; any other value, including "False", leaves it on. The check runs on a
      /// thread-pool thread.
      /// </summary>
      void StartInstallerUpdateCheck()
      {
         if (updateCheckStarted)
            return;

         var isUpdateCheckEnabled = ConfigurationManager.AppSettings["InstallerUpdateCheckEnabled"] ?? "true";
         if (isUpdateCheckEnabled == "false")
            return;

         updateCheckStarted = true;
         ThreadPool.QueueUserWorkItem(_ => CheckInstallerUpdate());
      }

      /// <summary>
      /// Uses the deployment version when the app is network deployed, and otherwise the assembly
      /// version. Exceptions from the deployment API fall through to the assembly version.
      /// </summary>
      Version GetCurrentAppVersion()
      {
         try
         {
            if (System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed)
               return System.Deployment.Application.ApplicationDeployment.CurrentDeployment.CurrentVersion;
         }
         catch
         {
         }

         return Assembly.GetExecutingAssembly().GetName().Version;
      }

      bool ShouldSuppressRepeatedUpdatePrompt(Version targetVersion)
      {
         try
         {
            var storedTargetVersion = (string)Registry.GetValue(ralretroRegKey, installerUpdateAttemptVersionRegName, "");
            var storedTicks = (string)Registry.GetValue(ralretroRegKey, installerUpdateAttemptUtcTicksRegName, "");

            if (string.IsNullOrWhiteSpace(storedTargetVersion) || string.IsNullOrWhiteSpace(storedTicks))
               return false;

            Version storedVersion;
            if (!Version.TryParse(storedTargetVersion, out storedVersion))
               return false;

            long ticks;
            if (!long.TryParse(storedTicks, out ticks))
               return false;

            if (storedVersion != targetVersion)
               return false;

            // The ticks are read as UTC because MarkUpdateAttempt stores UtcNow.Ticks.
            var lastAttemptUtc = new DateTime(ticks, DateTimeKind.Utc);
            return DateTime.UtcNow - lastAttemptUtc < TimeSpan.FromMinutes(installerUpdateAttemptCooldownMinutes);
         }
         catch
         {
            return false;
         }
      }

      /// <summary>
      /// This runs before the download, so a failed or cancelled install still starts the cooldown.
      /// </summary>
      void MarkUpdateAttempt(Version targetVersion)
      {
         try
         {
            Registry.SetValue(ralretroRegKey, installerUpdateAttemptVersionRegName, targetVersion.ToString());
            Registry.SetValue(ralretroRegKey, installerUpdateAttemptUtcTicksRegName, DateTime.UtcNow.Ticks.ToString());
         }
         catch
         {
         }
      }

      /// <summary>
      /// Runs on a worker thread, and every failure is swallowed. It needs a manifest URL, a
      /// parseable version that differs from the current one, permission for any downgrade, no
      /// active cooldown and an installer URL before it queues the prompt.
      /// </summary>
      void CheckInstallerUpdate()
      {
         try
         {
            var manifestUrl = ConfigurationManager.AppSettings["InstallerUpdateManifestUrl"];
            if (string.IsNullOrWhiteSpace(manifestUrl))
               return;

            // This setting is process-wide, so every later ServicePointManager connection in the
            // process uses TLS 1.2.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            InstallerUpdateInfo updateInfo = null;
            using (var wc = new WebClient())
            {
               var manifestJson = wc.DownloadString(manifestUrl);
               updateInfo = JsonConvert.DeserializeObject<InstallerUpdateInfo>(manifestJson);
            }

            if (updateInfo == null || string.IsNullOrWhiteSpace(updateInfo.version))
               return;

            Version latestVersion;
            if (!Version.TryParse(updateInfo.version, out latestVersion))
               return;

            var currentVersion = GetCurrentAppVersion();
            if (latestVersion == currentVersion)
               return;

            var isDowngrade = latestVersion < currentVersion;
            if (isDowngrade && !updateInfo.allowDowngrade)
               return;

            if (ShouldSuppressRepeatedUpdatePrompt(latestVersion))
               return;

            if (string.IsNullOrWhiteSpace(updateInfo.installerUrl))
               updateInfo.installerUrl = ConfigurationManager.AppSettings["InstallerFallbackUrl"];

            if (string.IsNullOrWhiteSpace(updateInfo.installerUrl))
               return;

            // On the worker thread InvokeRequired is normally true. BeginInvoke queues the prompt
            // without blocking the worker; if it throws, the outer catch swallows the error.
            if (InvokeRequired)
            {
               BeginInvoke(new MethodInvoker(() => PromptAndInstallUpdate(updateInfo, latestVersion, currentVersion, isDowngrade)));
            }
            else
            {
               PromptAndInstallUpdate(updateInfo, latestVersion, currentVersion, isDowngrade);
            }
         }
         catch
         {
         }
      }

      /// <summary>
      /// With force set, the box offers only OK and the result is ignored. The installer is
      /// downloaded under LocalApplicationData, started according to its extension and downgrade
      /// status, and the form closes once the start succeeds.
      /// </summary>
      void PromptAndInstallUpdate(InstallerUpdateInfo updateInfo, Version latestVersion, Version currentVersion, bool isDowngrade)
      {
         var promptText = string.IsNullOrWhiteSpace(updateInfo.message)
            ? isDowngrade
               ? string.Format("A rollback version ({0}) is available. Install now?", latestVersion)
               : string.Format("A newer version ({0}) is available. Install now?", latestVersion)
            : updateInfo.message;

         var result = MessageBox.Show(
            promptText,
            "Update Available",
            updateInfo.force ? MessageBoxButtons.OK : MessageBoxButtons.YesNo,
            MessageBoxIcon.Information);

         if (!updateInfo.force && result != DialogResult.Yes)
            return;

         try
         {
            MarkUpdateAttempt(latestVersion);

            var tempDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Welvibex", "installer");
            Directory.CreateDirectory(tempDir);

            // A manifest file name is reduced to its last path part, so "..\\setup.msi" becomes
            // "setup.msi". Without one, an installer URL ending in .exe switches the default name
            // to the .exe form.
            var fileName = "jlimoclient.msi";
            if (!string.IsNullOrWhiteSpace(updateInfo.installerFileName))
            {
               var cleanFileName = Path.GetFileName(updateInfo.installerFileName);
               if (!string.IsNullOrWhiteSpace(cleanFileName))
                  fileName = cleanFileName;
            }
            else
            {
               try
               {
                  var urlFile = Path.GetFileName(new Uri(updateInfo.installerUrl).LocalPath);
                  if (!string.IsNullOrWhiteSpace(urlFile) && string.Equals(Path.GetExtension(urlFile), ".exe", StringComparison.OrdinalIgnoreCase))
                     fileName = "jlimoclient.exe";
               }
               catch
               {
               }
            }

            var tempInstaller = Path.Combine(tempDir, fileName);

            using (var wc = new WebClient())
            {
               ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
               wc.DownloadFile(updateInfo.installerUrl, tempInstaller);
            }

            // The choice of launcher depends on the final local file name, not on the URL.
            if (tempInstaller.EndsWith(".msi", StringComparison.OrdinalIgnoreCase))
            {
               if (isDowngrade)
               {
                  // Single quotes are doubled because the path is placed inside a single-quoted
                  // PowerShell string.
                  var escapedInstaller = tempInstaller.Replace("'", "''");
                  // The elevated script looks for an uninstall entry with that display name, the
                  // current version and a braced GUID key. It removes that entry quietly if found
                  // and then installs the downloaded MSI.
                  var repairCmd = string.Format(
                     "$v='{0}';$msi='{1}';$u=Get-ItemProperty HKLM:\\Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\*,HKLM:\\Software\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\* -ErrorAction SilentlyContinue | Where-Object {{ $_.DisplayName -eq 'Welvibex Client' -and $_.DisplayVersion -eq $v -and $_.PSChildName -match '^\\{{.+\\}}$' }} | Select-Object -First 1; if($u){{ Start-Process msiexec.exe -ArgumentList ('/x ' + $u.PSChildName + ' /qn /norestart REBOOT=ReallySuppress') -Wait }}; Start-Process msiexec.exe -ArgumentList ('/i \"' + $msi + '\" /qb+ /norestart REBOOT=ReallySuppress')",
                     currentVersion.ToString(),
                     escapedInstaller);

                  Process.Start(new ProcessStartInfo
                  {
                     FileName = "powershell.exe",
                     Arguments = "-NoProfile -ExecutionPolicy Bypass -Command \"" + repairCmd + "\"",
                     UseShellExecute = true,
                     Verb = "runas",
                     WindowStyle = ProcessWindowStyle.Hidden
                  });
               }
               else
               {
                  try
                  {
                     // Opens the MSI through the shell with elevation. If the shell reports error
                     // 1155 for the file, msiexec is started directly with the same file.
                     Process.Start(new ProcessStartInfo
                     {
                        FileName = tempInstaller,
                        UseShellExecute = true,
                        Verb = "runas",
                        WindowStyle = ProcessWindowStyle.Normal
                     });
                  }
                  catch (System.ComponentModel.Win32Exception winEx) when (winEx.NativeErrorCode == 1155)
                  {
                     Process.Start(new ProcessStartInfo
                     {
                        FileName = "msiexec.exe",
                        Arguments = string.Format("/i \"{0}\" /qb+ /norestart REBOOT=ReallySuppress", tempInstaller),
                        UseShellExecute = true,
                        Verb = "runas",
                        WindowStyle = ProcessWindowStyle.Normal
                     });
                  }
               }
            }
            else
            {
               Process.Start(tempInstaller);
            }
            // Reached only after an installer process has started; any exception skips this call
            // and leaves the form open.
            Close();
         }
         catch (System.ComponentModel.Win32Exception ex)
         {
            // User cancelled the UAC prompt; treat as a no-op and let them continue using the app.
            if (ex.NativeErrorCode == 1223)
               return;

            // Error 1223 returns silently; every other Win32 error is reported.
            MessageBox.Show("Update download failed: " + ex.Message, "Update Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
         }
         catch (Exception ex)
         {
            MessageBox.Show("Update download failed: " + ex.Message, "Update Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
         }
      }

      /// <summary>
      /// KeyPreview routes keys here. Ctrl plus a key above space appends a character, and the
      /// buffer is cleared as soon as it is no longer a prefix of either trigger word. Example:
      /// Ctrl+D keeps "D", then Ctrl+X makes "DX", which matches neither and is cleared. A full
      /// match toggles the server list or the forced multi-session flag and saves it.
      /// </summary>
      private void FormLogin_KeyDown(object sender, KeyEventArgs e)
      {
         if (((Control.ModifierKeys & Keys.Control) == Keys.Control) && e.KeyValue > (char)32)
         {
            secret += ((char)e.KeyValue).ToString();
            if (!secretPass.StartsWith(secret.ToUpper()) && !secretMulti.StartsWith(secret.ToUpper()))
            {
               secret = "";
            }
            else
               if (secret.ToUpper() == secretPass)
            {
               var v = !ddServerList.Visible;
               Debug(v);
               ddServerList.Visible = v;
               Registry.SetValue(ralretroRegKey, "ddServerList", ddServerList.Visible ? "yes" : "no");

               secret = "";

            }

            if (secret.ToUpper() == secretMulti)
            {
               forceMultiSession = !forceMultiSession;
               labelMulti.Visible = forceMultiSession;
               Registry.SetValue(ralretroRegKey, "forceMultiSession", forceMultiSession ? "yes" : "no" );
               secret = "";

            }
         }
      }

      /// <summary>
      /// Keeps curTSServer in step with a manual choice and with the programmatic selections made
      /// in Connect and OnDisconnected.
      /// </summary>
      private void ddServerList_SelectedIndexChanged(object sender, EventArgs e)
      {
         curTSServer = ddServerList.SelectedIndex;

      }

      /// <summary>
      /// This handler and the diagnostic ones below report only while the control is visible;
      /// otherwise the event is ignored.
      /// </summary>
      private void rc_OnFatalError(object sender, AxMSTSCLib.IMsTscAxEvents_OnFatalErrorEvent e)
      {
         if (rc.Visible)
            UpdateProgress("rc_OnFatalError " + e.errorCode.ToString());
      }

      private void rc_OnServiceMessageReceived(object sender, AxMSTSCLib.IMsTscAxEvents_OnServiceMessageReceivedEvent e)
      {
         if (rc.Visible)
            UpdateProgress("rc_OnServiceMessageReceived " + e.serviceMessage);
      }

      private void rc_OnChannelReceivedData(object sender, AxMSTSCLib.IMsTscAxEvents_OnChannelReceivedDataEvent e)
      {
         if (rc.Visible)
            UpdateProgress("rc_OnChannelReceivedData " + e.data);
      }

      private void rc_OnAutoReconnected(object sender, EventArgs e)
      {
         if (rc.Visible)
            UpdateProgress("rc_OnAutoReconnected");
      }

      private void rc_OnConnectionBarPullDown(object sender, EventArgs e)
      {
         if (rc.Visible)
            UpdateProgress("rc_OnConnectionBarPullDown");
      }

      private void rc_OnUserNameAcquired(object sender, AxMSTSCLib.IMsTscAxEvents_OnUserNameAcquiredEvent e)
      {
         if (rc.Visible)
            UpdateProgress("rc_OnUserNameAcquired " + e.bstrUserName);
      }

      private void rc_OnNetworkStatusChanged(object sender, AxMSTSCLib.IMsTscAxEvents_OnNetworkStatusChangedEvent e)
      {
         if (rc.Visible)
            UpdateProgress("rc_OnNetworkStatusChanged");
      }

      private void rc_OnWarning(object sender, AxMSTSCLib.IMsTscAxEvents_OnWarningEvent e)
      {
         if (rc.Visible)
            UpdateProgress("rc_OnWarning " + e.warningCode.ToString());
      }

      private void buttonRunWelvibex_Click(object sender, EventArgs e)
      {
         RunWelvibex();
      }

      /// <summary>
      /// Fires 10 seconds after Connect. If loading has not started, connecting becomes true, so
      /// the forced disconnect makes OnDisconnected try the next server.
      /// </summary>
      private void timerConnect_Tick(object sender, EventArgs e)
      {
         timerConnect.Enabled = false;
         connecting = !loading;
         try
         {
            rc.Disconnect();
         }
         catch (Exception ex)
         {
         }
      }

      /// <summary>
      /// Fires when the program has not shown a window within 8 seconds of launch. Setting
      /// connecting makes the disconnect move on to the next server instead of closing the form.
      /// </summary>
      private void timerWelvibex_Tick(object sender, EventArgs e)
      {
         timerWelvibex.Enabled = false;
         loading = false;
         connecting = true;
         try
         {
            rc.Disconnect();
         }
         catch (Exception ex)
         {
         }
      }

      /// <summary>
      /// The container owns both timers, so disposing it stops them along with the form.
      /// </summary>
      protected override void Dispose(bool disposing)
      {
         if (disposing && (components != null))
         {
            components.Dispose();
         }
         base.Dispose(disposing);
      }

      /// <summary>
      /// Besides the layout, this wires all rc events and both timer ticks. It makes Enter act as
      /// Login and Escape as Cancel, and turns on KeyPreview so FormLogin_KeyDown sees keys before
      /// the child controls do.
      /// </summary>
      private void InitializeComponent()
      {
         this.components = new System.ComponentModel.Container();
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormLogin));
         this.tbCompany = new System.Windows.Forms.TextBox();
         this.label1 = new System.Windows.Forms.Label();
         this.label2 = new System.Windows.Forms.Label();
         this.tbPass = new System.Windows.Forms.TextBox();
         this.label3 = new System.Windows.Forms.Label();
         this.tbUserName = new System.Windows.Forms.TextBox();
         this.buttonOK = new System.Windows.Forms.Button();
         this.buttonCancel = new System.Windows.Forms.Button();
         this.cbMultiMon = new System.Windows.Forms.CheckBox();
         this.pictureBox2 = new System.Windows.Forms.PictureBox();
         this.labelMessage = new System.Windows.Forms.Label();
         this.ddServerList = new System.Windows.Forms.ComboBox();
         this.textBox1 = new System.Windows.Forms.TextBox();
         this.buttonRunWelvibex = new System.Windows.Forms.Button();
         this.labelMulti = new System.Windows.Forms.Label();
         this.timerConnect = new System.Windows.Forms.Timer(this.components);
         this.timerWelvibex = new System.Windows.Forms.Timer(this.components);
         this.rc = new AxMSTSCLib.AxMsRdpClient7NotSafeForScripting();
         ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.rc)).BeginInit();
         this.SuspendLayout();
         // 
         // tbCompany
         // 
         this.tbCompany.Location = new System.Drawing.Point(85, 26);
         this.tbCompany.Name = "tbCompany";
         this.tbCompany.Size = new System.Drawing.Size(164, 20);
         this.tbCompany.TabIndex = 0;
         // 
         // label1
         // 
         this.label1.AutoSize = true;
         this.label1.Location = new System.Drawing.Point(25, 28);
         this.label1.Name = "label1";
         this.label1.Size = new System.Drawing.Size(51, 13);
         this.label1.TabIndex = 1;
         this.label1.Text = "Company";
         // 
         // label2
         // 
         this.label2.AutoSize = true;
         this.label2.Location = new System.Drawing.Point(24, 81);
         this.label2.Name = "label2";
         this.label2.Size = new System.Drawing.Size(53, 13);
         this.label2.TabIndex = 3;
         this.label2.Text = "Password";
         // 
         // tbPass
         // 
         this.tbPass.AcceptsReturn = true;
         this.tbPass.Location = new System.Drawing.Point(85, 78);
         this.tbPass.Name = "tbPass";
         this.tbPass.PasswordChar = '*';
         this.tbPass.Size = new System.Drawing.Size(164, 20);
         this.tbPass.TabIndex = 2;
         // 
         // label3
         // 
         this.label3.AutoSize = true;
         this.label3.Location = new System.Drawing.Point(23, 54);
         this.label3.Name = "label3";
         this.label3.Size = new System.Drawing.Size(43, 13);
         this.label3.TabIndex = 5;
         this.label3.Text = "User ID";
         // 
         // tbUserName
         // 
         this.tbUserName.Location = new System.Drawing.Point(85, 52);
         this.tbUserName.Name = "tbUserName";
         this.tbUserName.Size = new System.Drawing.Size(164, 20);
         this.tbUserName.TabIndex = 1;
         // 
         // buttonOK
         // 
         this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
         this.buttonOK.Location = new System.Drawing.Point(84, 118);
         this.buttonOK.Name = "buttonOK";
         this.buttonOK.Size = new System.Drawing.Size(75, 23);
         this.buttonOK.TabIndex = 6;
         this.buttonOK.TabStop = false;
         this.buttonOK.Text = "Login";
         this.buttonOK.UseVisualStyleBackColor = true;
         this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
         // 
         // buttonCancel
         // 
         this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
         this.buttonCancel.Location = new System.Drawing.Point(173, 118);
         this.buttonCancel.Name = "buttonCancel";
         this.buttonCancel.Size = new System.Drawing.Size(75, 23);
         this.buttonCancel.TabIndex = 7;
         this.buttonCancel.TabStop = false;
         this.buttonCancel.Text = "Cancel";
         this.buttonCancel.UseVisualStyleBackColor = true;
         this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
         // 
         // cbMultiMon
         // 
         this.cbMultiMon.AutoSize = true;
         this.cbMultiMon.Location = new System.Drawing.Point(5, 122);
         this.cbMultiMon.Name = "cbMultiMon";
         this.cbMultiMon.Size = new System.Drawing.Size(71, 17);
         this.cbMultiMon.TabIndex = 12;
         this.cbMultiMon.TabStop = false;
         this.cbMultiMon.Text = "Multi-mon";
         this.cbMultiMon.UseVisualStyleBackColor = true;
         this.cbMultiMon.Visible = false;
         // 
         // pictureBox2
         // 
         this.pictureBox2.Image = global::Welvibex.Properties.Resources.Ralretro_logo_Transparent;
         this.pictureBox2.Location = new System.Drawing.Point(211, 154);
         this.pictureBox2.Name = "pictureBox2";
         this.pictureBox2.Size = new System.Drawing.Size(58, 18);
         this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
         this.pictureBox2.TabIndex = 15;
         this.pictureBox2.TabStop = false;
         // 
         // labelMessage
         // 
         this.labelMessage.AutoSize = true;
         this.labelMessage.BackColor = System.Drawing.Color.Transparent;
         this.labelMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.labelMessage.ForeColor = System.Drawing.Color.Black;
         this.labelMessage.Location = new System.Drawing.Point(2, 159);
         this.labelMessage.Name = "labelMessage";
         this.labelMessage.Size = new System.Drawing.Size(70, 13);
         this.labelMessage.TabIndex = 21;
         this.labelMessage.Text = "Connecting...";
         // 
         // ddServerList
         // 
         this.ddServerList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
         this.ddServerList.Font = new System.Drawing.Font("Arial Narrow", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.ddServerList.FormattingEnabled = true;
         this.ddServerList.Location = new System.Drawing.Point(87, 149);
         this.ddServerList.Name = "ddServerList";
         this.ddServerList.Size = new System.Drawing.Size(108, 23);
         this.ddServerList.TabIndex = 23;
         this.ddServerList.TabStop = false;
         this.ddServerList.Visible = false;
         this.ddServerList.SelectedIndexChanged += new System.EventHandler(this.ddServerList_SelectedIndexChanged);
         // 
         // textBox1
         // 
         this.textBox1.Location = new System.Drawing.Point(384, 10);
         this.textBox1.Multiline = true;
         this.textBox1.Name = "textBox1";
         this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Both;
         this.textBox1.Size = new System.Drawing.Size(364, 209);
         this.textBox1.TabIndex = 25;
         this.textBox1.Visible = false;
         // 
         // buttonRunWelvibex
         // 
         this.buttonRunWelvibex.Location = new System.Drawing.Point(145, 263);
         this.buttonRunWelvibex.Name = "buttonRunWelvibex";
         this.buttonRunWelvibex.Size = new System.Drawing.Size(75, 23);
         this.buttonRunWelvibex.TabIndex = 26;
         this.buttonRunWelvibex.Text = "Run Welvibex";
         this.buttonRunWelvibex.UseVisualStyleBackColor = true;
         this.buttonRunWelvibex.Visible = false;
         this.buttonRunWelvibex.Click += new System.EventHandler(this.buttonRunWelvibex_Click);
         // 
         // labelMulti
         // 
         this.labelMulti.AutoSize = true;
         this.labelMulti.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.labelMulti.ForeColor = System.Drawing.Color.Green;
         this.labelMulti.Location = new System.Drawing.Point(9, -3);
         this.labelMulti.Name = "labelMulti";
         this.labelMulti.Size = new System.Drawing.Size(16, 13);
         this.labelMulti.TabIndex = 27;
         this.labelMulti.Text = "m";
         this.labelMulti.Visible = false;
         // 
         // timerConnect
         // 
         this.timerConnect.Tick += new System.EventHandler(this.timerConnect_Tick);
         // 
         // timerWelvibex
         // 
         this.timerWelvibex.Tick += new System.EventHandler(this.timerWelvibex_Tick);
         // 
         // rc
         // 
         this.rc.Enabled = true;
         this.rc.Location = new System.Drawing.Point(384, 225);
         this.rc.Name = "rc";
         this.rc.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("rc.OcxState")));
         this.rc.Size = new System.Drawing.Size(364, 228);
         this.rc.TabIndex = 22;
         this.rc.Visible = false;
         this.rc.OnConnecting += new System.EventHandler(this.rc_OnConnecting);
         this.rc.OnConnected += new System.EventHandler(this.rc_OnConnected);
         this.rc.OnLoginComplete += new System.EventHandler(this.rc_OnLoginComplete);
         this.rc.OnDisconnected += new AxMSTSCLib.IMsTscAxEvents_OnDisconnectedEventHandler(this.rc_OnDisconnected);
         this.rc.OnChannelReceivedData += new AxMSTSCLib.IMsTscAxEvents_OnChannelReceivedDataEventHandler(this.rc_OnChannelReceivedData);
         this.rc.OnFatalError += new AxMSTSCLib.IMsTscAxEvents_OnFatalErrorEventHandler(this.rc_OnFatalError);
         this.rc.OnWarning += new AxMSTSCLib.IMsTscAxEvents_OnWarningEventHandler(this.rc_OnWarning);
         this.rc.OnRemoteProgramDisplayed += new AxMSTSCLib.IMsTscAxEvents_OnRemoteProgramDisplayedEventHandler(this.rc_OnRemoteProgramDisplayed);
         this.rc.OnLogonError += new AxMSTSCLib.IMsTscAxEvents_OnLogonErrorEventHandler(this.rc_OnLogonError);
         this.rc.OnUserNameAcquired += new AxMSTSCLib.IMsTscAxEvents_OnUserNameAcquiredEventHandler(this.rc_OnUserNameAcquired);
         this.rc.OnServiceMessageReceived += new AxMSTSCLib.IMsTscAxEvents_OnServiceMessageReceivedEventHandler(this.rc_OnServiceMessageReceived);
         this.rc.OnConnectionBarPullDown += new System.EventHandler(this.rc_OnConnectionBarPullDown);
         this.rc.OnNetworkStatusChanged += new AxMSTSCLib.IMsTscAxEvents_OnNetworkStatusChangedEventHandler(this.rc_OnNetworkStatusChanged);
         this.rc.OnAutoReconnected += new System.EventHandler(this.rc_OnAutoReconnected);
         // 
         // FormLogin
         // 
         this.AcceptButton = this.buttonOK;
         this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.AutoSize = true;
         this.BackColor = System.Drawing.Color.WhiteSmoke;
         this.CancelButton = this.buttonCancel;
         this.ClientSize = new System.Drawing.Size(270, 173);
         this.Controls.Add(this.labelMulti);
         this.Controls.Add(this.buttonRunWelvibex);
         this.Controls.Add(this.textBox1);
         this.Controls.Add(this.ddServerList);
         this.Controls.Add(this.rc);
         this.Controls.Add(this.labelMessage);
         this.Controls.Add(this.cbMultiMon);
         this.Controls.Add(this.buttonCancel);
         this.Controls.Add(this.buttonOK);
         this.Controls.Add(this.label3);
         this.Controls.Add(this.tbUserName);
         this.Controls.Add(this.label2);
         this.Controls.Add(this.tbPass);
         this.Controls.Add(this.label1);
         this.Controls.Add(this.tbCompany);
         this.Controls.Add(this.pictureBox2);
         this.DoubleBuffered = true;
         this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
         this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
         this.KeyPreview = true;
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.Name = "FormLogin";
         this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
         this.Text = "Ralretro Login";
         this.Activated += new System.EventHandler(this.FormLogin_Activated);
         this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormLogin_FormClosing);
         this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormLogin_KeyDown);
         ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
         ((System.ComponentModel.ISupportInitialize)(this.rc)).EndInit();
         this.ResumeLayout(false);
         this.PerformLayout();
      }
   }
}
