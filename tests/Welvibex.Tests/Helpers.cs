using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Welvibex;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Welvibex.Tests
{
    static class Helpers
    {
        public const string RalretroKey = "HKEY_CURRENT_USER\\SOFTWARE\\Ralretro";

        // The text of each message box that AnswerMessageBoxes closed, and the answer it gives them.
        public static readonly List<string> Messages = new List<string>();
        public static DialogResult Answer = DialogResult.OK;
        [ThreadStatic]
        private static System.Windows.Forms.Timer closer;

        // The program's window reads its entry assembly (getVersion): the tests' own empty entry point stands in for it.
        // As in the program's Main, no synchronization context is installed.
        static Helpers()
        {
            AppDomain.CurrentDomain.ExecuteAssembly(typeof(Helpers).Assembly.Location);
            WindowsFormsSynchronizationContext.AutoInstall = false;
        }

        // Closes each message box that the code on this thread shows, as a user would.
        public static void AnswerMessageBoxes()
        {
            Messages.Clear();
            Answer = DialogResult.OK;
            if (closer != null)
                return;
            closer = new System.Windows.Forms.Timer { Interval = 100 };
            closer.Tick += (s, e) =>
            {
                var boxes = new List<Form>();
                foreach (Form form in Application.OpenForms)
                    if (form.GetType().Name == "MessageBoxForm")
                        boxes.Add(form);
                foreach (var box in boxes)
                {
                    Messages.Add((string)Field(box, "msgbox_text"));
                    box.DialogResult = Answer;
                }
            };
            closer.Start();
        }

        // Opens the login window as the program does; it then starts as the window is activated.
        public static FormLogin OpenLogin()
        {
            AnswerMessageBoxes();
            var form = new FormLogin();
            form.Show();
            Call(form, "OnActivated", EventArgs.Empty);
            return form;
        }

        public static bool Pump(Func<bool> until, int seconds = 15)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!until() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return until();
        }

        public static object Field(object o, string name)
        {
            return o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
        }

        public static object Call(object o, string name, params object[] args)
        {
            for (var t = o.GetType(); t != null; t = t.BaseType)
            {
                var m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (m != null)
                    return m.Invoke(o, args);
            }
            throw new MissingMethodException(name);
        }

        // Serves one file's bytes on 127.0.0.1 at each request, until disposed.
        public static HttpListener Serve(string prefix, Func<string, byte[]> content)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var context = listener.GetContext();
                        var body = content(context.Request.Url.AbsolutePath);
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        public static Process Run(string file, string arguments)
        {
            return Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true });
        }

        public static string Output(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
        }

        // Copies a program of the build, and the files it needs, into a folder of its own under the temp folder, where any
        // user may run it.
        public static string CopyToTemp(string program, params string[] files)
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(program) + "-test")).FullName;
            File.Copy(Output(program), Path.Combine(folder, program), true);
            foreach (var file in files)
                File.Copy(Output(file), Path.Combine(folder, file), true);
            return folder;
        }
    }

    static class Program
    {
        // Given a pipe name, starts ColoService's pipe server on it and stops it again (see ColoServiceTests).
        // It calls through reflection, not Helpers.Call: Helpers' static constructor needs a display.
        static void Main(string[] args)
        {
            if (args.Length == 0)
                return;
            var type = Type.GetType("ColoService.Utils.PipeUtils.PipeServer, ColoService");
            var server = Activator.CreateInstance(type, true);
            type.GetMethod("StartServer").Invoke(server, new object[] { (Action<string>)Console.WriteLine, args[0] });
            Thread.Sleep(1000);
            type.GetMethod("StopServer").Invoke(server, null);
        }
    }
}
