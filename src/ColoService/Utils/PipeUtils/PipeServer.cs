/*
 * Runs a pool of named-pipe listeners. Each listener accepts one client, sends a greeting string,
 * reads one reply and passes it to a callback. StartServer launches a watchdog thread that starts
 * four listeners and replaces any that finish, so every served connection is followed by a fresh
 * listener. StopServer aborts the watchdog, then connects to any waiting listeners to unblock
 * them, using the pipe name that StartServer stored.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Security.Principal;
using System.Security.AccessControl;

namespace ColoService.Utils.PipeUtils
{
    class PipeServer
    {
        public void StartServer(Action<String> callback, String pipeName)
        {
            this.callback = callback;
            this.pipeName = pipeName;
            // The watchdog runs StartThread's endless loop, which ends only through the Abort in
            // StopServer.
            serverWD = new Thread(() => StartThread(callback, pipeName));
            serverWD.Start();
        }

        public void StopServer()
        {
            // StartServer must have run first, or serverWD and pipeName are null. Aborting the
            // watchdog first keeps it from replacing listeners that finish during the loop below.
            serverWD.Abort();
            serverWD.Join();
            // Connect to each server thread still waiting for a client, so that it closes its pipe and ends.
            for (int i = 0; i < numThreads; i++)
            {
                using (var client = new NamedPipeClientStream(".", pipeName))
                {
                    try
                    {
                        // Each attempt waits up to 250 ms, so with four listeners stopping takes
                        // about one second at most; a timeout just means no listener was waiting.
                        client.Connect(250);
                    }
                    catch (TimeoutException)
                    {
                    }
                }
            }
        }

        private static void StartThread(Action<String> callback, String pipeName)
        {
            int i;
            Thread[] servers = new Thread[numThreads];

            Console.WriteLine("Waiting for client connect...\n");
            for (i = 0; i < numThreads; i++)
            {
                // Start a new thread.
                servers[i] = new Thread(() => ServerThread(callback, pipeName));
                servers[i].Start();
            }

            Thread.Sleep(250);
            while (true)
            {
                Thread.Sleep(250);
                // Keep the server process alive. If a thread dies, start a new one.
                for (int si = 0; si < numThreads; si++)
                {
                    if (servers[si] != null)
                    {
                        // Join(250) returns true only once the thread has ended, so each live
                        // thread costs up to 250 ms; with four live threads a pass takes about
                        // 1.25 s including the sleep.
                        if (servers[si].Join(250))
                        {
                            Console.WriteLine("Server thread[{0}] finished.", servers[si].ManagedThreadId);
                            servers[si] = new Thread(() => ServerThread(callback, pipeName));
                            servers[si].Start();
                        }
                    }
                }
            }
        }
        
        public static bool IsAdministrator()
        {
            var identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
        private static void ServerThread(Action<String> callback, String pipeName)
        {
            try
            {
                NamedPipeServerStream pipeServer;
                // Only an Administrator process gives the pipe an ACL, message mode and 4096-byte
                // buffers; otherwise default security and byte mode apply.
                if (IsAdministrator())
                {
                    // Allow built-in users to read and write
                    var pipeSecurity = new PipeSecurity();
                    var id = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
                    pipeSecurity.SetAccessRule(new PipeAccessRule(id, PipeAccessRights.ReadWrite, System.Security.AccessControl.AccessControlType.Allow));
                    // The instance cap is numThreads * 4 = 16 pipes of this name at once.
                    pipeServer = new NamedPipeServerStream(pipeName, PipeDirection.InOut, numThreads * 4, PipeTransmissionMode.Message, PipeOptions.None, 4096, 4096, pipeSecurity);
                }
                else
                {
                    pipeServer = new NamedPipeServerStream(pipeName, PipeDirection.InOut, numThreads * 4);
                }
                
                int threadId = Thread.CurrentThread.ManagedThreadId;

                // Wait for a client to connect
                pipeServer.WaitForConnection();

                Console.WriteLine("Client connected on thread[{0}].", threadId);
                try
                {
                    var ss = new StreamString(pipeServer);
                    // The client writes its message only if this greeting matches its own literal,
                    // so the two strings must stay equal.
                    ss.WriteString("Ralretro");
                    String ssResponse = ss.ReadString();

                    // Pass the client's message to the callback
                    callback.Invoke(ssResponse);
                }
                // Catch the IOException that is raised if the pipe is broken
                // or disconnected.
                catch (IOException e)
                {
                    Console.WriteLine("ERROR: {0}", e.Message);
                }
                finally
                {
                    // Each listener serves exactly one client and then ends, and the watchdog
                    // starts its replacement.
                    pipeServer.Close();
                }
            }
            catch (Exception e)
            {
                // Failures while creating the pipe or waiting for a client end the thread here,
                // and the watchdog starts another.
                Console.WriteLine("ERROR: {0}", e.Message);
            }
        }

        private Action<String> callback;
        private Thread serverWD;
        private String pipeName;
        /// <summary>
        /// The number of listeners also scales the instance cap and how many connects StopServer
        /// makes.
        /// </summary>
        private static int numThreads = 4;
    }
}
