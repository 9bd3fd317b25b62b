/*
 * Sends one message to a local named-pipe server. It connects within five seconds and reads the
 * server's greeting. It writes the message only if the greeting matches the expected string, then
 * prints the greeting and closes the pipe.
 */
using System;
using System.IO.Pipes;
using System.Security.Principal;

namespace ColoService.Utils.PipeUtils
{
    class PipeClient
    {
        public void startClient(string msg, string pipeName)
        {
            // The Impersonation level lets the server act under this client's identity.
            NamedPipeClientStream pipeClient =
                new NamedPipeClientStream(".", pipeName,
                    PipeDirection.InOut, PipeOptions.None,
                    TokenImpersonationLevel.Impersonation);

            Console.WriteLine("Connecting to server...\n");
            try
            {
                // This waits at most 5000 ms; on timeout the handler prints the exception and the
                // pipe is still closed below.
                pipeClient.Connect(5000);

                var ss = new StreamString(pipeClient);
                // Validate the server's signature string
                string ssSrvMsg = ss.ReadString();

                if (ssSrvMsg.Equals("Ralretro"))
                {
                    // The client security token is sent with the first write.
                    ss.WriteString(msg);
                }

                Console.WriteLine(ssSrvMsg);
            }
            catch (TimeoutException e)
            {
                Console.WriteLine(e.ToString());
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            pipeClient.Close();
        }
    }
}
