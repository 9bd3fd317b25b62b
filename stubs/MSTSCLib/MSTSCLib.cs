// Stand-in for the Remote Desktop ActiveX control (MSTSCLib, AxMSTSCLib), a Windows component that can't run here.
// It holds only the members that Welvibex uses. A session is a TCP connection to Server on AdvancedSettings8.RDPPort
// that sends the user name and password, one line each, and reads "OK" or "ERR"; ServerStartProgram sends the
// program's command line and each "DISPLAYED" line read back is OnRemoteProgramDisplayed. The events are queued on
// the window's thread, so they arrive after the call that caused them has returned, as the real control raises them.
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

namespace MSTSCLib
{
    public interface IMsRdpExtendedSettings
    {
        void set_Property(string bstrPropertyName, ref object pValue);
    }

    public interface IMsTscNonScriptable
    {
        string ClearTextPassword { set; }
    }

    public interface IMsRdpClientNonScriptable5 : IMsTscNonScriptable
    {
        bool UseMultimon { get; set; }
    }

    public interface IMsRdpClientNonScriptable7 : IMsRdpClientNonScriptable5
    {
        ICameraRedirConfigCollection CameraRedirConfigCollection { get; }
    }

    public interface ICameraRedirConfigCollection
    {
        bool RedirectByDefault { get; set; }
        void Rescan();
    }

    public interface IMsRdpClientRemoteProgram2
    {
        bool RemoteProgramMode { get; set; }
        void ServerStartProgram(string bstrExecutablePath, string bstrFilePath, string bstrWorkingDirectory,
            bool vbExpandEnvVarInWorkingDirectoryOnServer, string bstrArguments, bool vbExpandEnvVarInArgumentsOnServer);
    }

    public class AdvancedSettings
    {
        public bool RedirectDrives { get; set; }
        public bool RedirectDevices { get; set; }
        public bool RedirectPOSDevices { get; set; }
        public bool RedirectPrinters { get; set; }
        public bool RedirectClipboard { get; set; }
        public bool RedirectSmartCards { get; set; }
        public string PluginDlls { get; set; }
        public bool RelativeMouseMode { get; set; }
        public bool AudioCaptureRedirectionMode { get; set; }
        public int BitmapPeristence { get; set; }
        public int Compress { get; set; }
        public bool GrabFocusOnConnect { get; set; }
        public bool EnableCredSspSupport { get; set; }
        public int RDPPort { get; set; }
        public int singleConnectionTimeout { get; set; }
        public int ContainerHandledFullScreen { get; set; }
    }
}

namespace AxMSTSCLib
{
    public class IMsTscAxEvents_OnDisconnectedEvent { public int discReason; }
    public class IMsTscAxEvents_OnLogonErrorEvent { public int lError; }
    public class IMsTscAxEvents_OnRemoteProgramDisplayedEvent { public bool vbDisplayed; }
    public class IMsTscAxEvents_OnChannelReceivedDataEvent { public string data; }
    public class IMsTscAxEvents_OnFatalErrorEvent { public int errorCode; }
    public class IMsTscAxEvents_OnWarningEvent { public int warningCode; }
    public class IMsTscAxEvents_OnUserNameAcquiredEvent { public string bstrUserName; }
    public class IMsTscAxEvents_OnServiceMessageReceivedEvent { public string serviceMessage; }
    public class IMsTscAxEvents_OnNetworkStatusChangedEvent { public int qualityLevel; }

    public delegate void IMsTscAxEvents_OnDisconnectedEventHandler(object sender, IMsTscAxEvents_OnDisconnectedEvent e);
    public delegate void IMsTscAxEvents_OnLogonErrorEventHandler(object sender, IMsTscAxEvents_OnLogonErrorEvent e);
    public delegate void IMsTscAxEvents_OnRemoteProgramDisplayedEventHandler(object sender, IMsTscAxEvents_OnRemoteProgramDisplayedEvent e);
    public delegate void IMsTscAxEvents_OnChannelReceivedDataEventHandler(object sender, IMsTscAxEvents_OnChannelReceivedDataEvent e);
    public delegate void IMsTscAxEvents_OnFatalErrorEventHandler(object sender, IMsTscAxEvents_OnFatalErrorEvent e);
    public delegate void IMsTscAxEvents_OnWarningEventHandler(object sender, IMsTscAxEvents_OnWarningEvent e);
    public delegate void IMsTscAxEvents_OnUserNameAcquiredEventHandler(object sender, IMsTscAxEvents_OnUserNameAcquiredEvent e);
    public delegate void IMsTscAxEvents_OnServiceMessageReceivedEventHandler(object sender, IMsTscAxEvents_OnServiceMessageReceivedEvent e);
    public delegate void IMsTscAxEvents_OnNetworkStatusChangedEventHandler(object sender, IMsTscAxEvents_OnNetworkStatusChangedEvent e);

    public class AxMsRdpClient7NotSafeForScripting : Control, System.ComponentModel.ISupportInitialize,
        MSTSCLib.IMsRdpExtendedSettings, MSTSCLib.IMsRdpClientNonScriptable7, MSTSCLib.IMsRdpClientRemoteProgram2,
        MSTSCLib.ICameraRedirConfigCollection
    {
        private readonly MSTSCLib.AdvancedSettings advancedSettings = new MSTSCLib.AdvancedSettings();
        private Control events;
        private TcpClient session;
        private string password;

        public event EventHandler OnConnecting;
        public event EventHandler OnConnected;
        public event EventHandler OnLoginComplete;
        public event IMsTscAxEvents_OnDisconnectedEventHandler OnDisconnected;
        public event IMsTscAxEvents_OnChannelReceivedDataEventHandler OnChannelReceivedData;
        public event IMsTscAxEvents_OnFatalErrorEventHandler OnFatalError;
        public event IMsTscAxEvents_OnWarningEventHandler OnWarning;
        public event IMsTscAxEvents_OnRemoteProgramDisplayedEventHandler OnRemoteProgramDisplayed;
        public event IMsTscAxEvents_OnLogonErrorEventHandler OnLogonError;
        public event IMsTscAxEvents_OnUserNameAcquiredEventHandler OnUserNameAcquired;
        public event IMsTscAxEvents_OnServiceMessageReceivedEventHandler OnServiceMessageReceived;
        public event EventHandler OnConnectionBarPullDown;
        public event IMsTscAxEvents_OnNetworkStatusChangedEventHandler OnNetworkStatusChanged;
        public event EventHandler OnAutoReconnected;

        public AxHost.State OcxState { get; set; }
        public MSTSCLib.AdvancedSettings AdvancedSettings { get { return advancedSettings; } }
        public MSTSCLib.AdvancedSettings AdvancedSettings2 { get { return advancedSettings; } }
        public MSTSCLib.AdvancedSettings AdvancedSettings8 { get { return advancedSettings; } }
        public MSTSCLib.IMsRdpClientRemoteProgram2 RemoteProgram { get { return this; } }
        public MSTSCLib.IMsRdpClientRemoteProgram2 RemoteProgram2 { get { return this; } }
        public bool FullScreen { get; set; }
        public int ColorDepth { get; set; }
        public int DesktopWidth { get; set; }
        public int DesktopHeight { get; set; }
        public string Server { get; set; }
        public string UserName { get; set; }
        public short Connected { get; private set; }
        public bool UseMultimon { get; set; }
        public bool RedirectByDefault { get; set; }
        public bool RemoteProgramMode { get; set; }
        public string ClearTextPassword { set { password = value; } }
        public MSTSCLib.ICameraRedirConfigCollection CameraRedirConfigCollection { get { return this; } }

        public void BeginInit() { }
        public void EndInit() { }
        /// <summary>
        /// Does nothing in this stub, while the real collection looks again for the cameras
        /// attached to the client.
        /// </summary>
        public void Rescan() { }
        /// <summary>
        /// Ignores every property name and value, unlike the real control, which applies the
        /// extended setting that is named.
        /// </summary>
        public void set_Property(string bstrPropertyName, ref object pValue) { }

        /// <summary>
        /// Returns the control itself, whereas AxHost.GetOcx returns the underlying ActiveX object.
        /// </summary>
        public object GetOcx()
        {
            return this;
        }

        public void Connect()
        {
            events = TopLevelControl;
            session = new TcpClient();
            Raise(() => OnConnecting?.Invoke(this, EventArgs.Empty));
            var client = session;
            new Thread(() => Run(client, Server, AdvancedSettings8.RDPPort, UserName, password)) { IsBackground = true }.Start();
        }

        public void Disconnect()
        {
            if (session == null)
                throw new InvalidOperationException("Not connected");
            session.Close();
        }

        /// <summary>
        /// Only the executable path and the arguments are sent. The file path, working directory
        /// and both expansion flags are ignored, unlike the real control, which passes them to the
        /// server.
        /// </summary>
        public void ServerStartProgram(string bstrExecutablePath, string bstrFilePath, string bstrWorkingDirectory,
            bool vbExpandEnvVarInWorkingDirectoryOnServer, string bstrArguments, bool vbExpandEnvVarInArgumentsOnServer)
        {
            var writer = new StreamWriter(session.GetStream());
            writer.WriteLine(bstrExecutablePath + " " + bstrArguments);
            writer.Flush();
        }

        private void Run(TcpClient client, string server, int port, string userName, string password)
        {
            try
            {
                client.Connect(server, port);
                Connected = 1;
                Raise(() => OnConnected?.Invoke(this, EventArgs.Empty));
                var reader = new StreamReader(client.GetStream());
                var writer = new StreamWriter(client.GetStream());
                writer.WriteLine(userName);
                writer.WriteLine(password);
                writer.Flush();
                var answer = reader.ReadLine();
                if (answer == "OK")
                    Raise(() => OnLoginComplete?.Invoke(this, EventArgs.Empty));
                else if (answer == "ERR")
                    Raise(() => OnLogonError?.Invoke(this, new IMsTscAxEvents_OnLogonErrorEvent { lError = -5 }));
                while (reader.ReadLine() == "DISPLAYED")
                    Raise(() => OnRemoteProgramDisplayed?.Invoke(this, new IMsTscAxEvents_OnRemoteProgramDisplayedEvent { vbDisplayed = true }));
            }
            catch (Exception)
            {
            }
            client.Close();
            Raise(() =>
            {
                Connected = 0;
                session = null;
                OnDisconnected?.Invoke(this, new IMsTscAxEvents_OnDisconnectedEvent { discReason = 1 });
            });
        }

        private void Raise(Action raise)
        {
            try
            {
                events.BeginInvoke(raise);
            }
            catch (InvalidOperationException)
            {
                // The window is gone: nobody is left to tell.
            }
        }
    }
}
