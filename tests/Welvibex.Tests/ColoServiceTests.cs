/*
 * Tests ColoService's pipe server and PipeClient across processes: a message sent by the client
 * reaches the server's console callback, a stopped server lets its process exit, and a client with
 * no server reports a TimeoutException on the console instead of throwing.
 */
using System.IO;
using System.Threading.Tasks;
using ColoService.Utils.PipeUtils;
using Xunit;

namespace Welvibex.Tests
{
    public class ColoServiceTests
    {
        // As root the server's administrator branch can't run under Mono: the server runs as an unprivileged user.
        private const string MonoAsNobody = "--reuid=nobody --regid=nogroup --clear-groups mono ";

        [Fact]
        public void MessageSentWithPipeClientReachesTheServiceCallback()
        {
            var folder = Helpers.CopyToTemp("ColoService.exe");
            var service = Helpers.Run("setpriv", MonoAsNobody + Path.Combine(folder, "ColoService.exe"));
            try
            {
                // The server's first output line shows it is waiting, so the client is started
                // only after the pipe exists.
                Assert.Equal("Waiting for client connect...", service.StandardOutput.ReadLine());
                // Reading starts before the client sends and skips any other lines, so the task
                // ends on the Disconnect line or at the end of output, giving null.
                var received = Task.Run(() =>
                {
                    string line;
                    while ((line = service.StandardOutput.ReadLine()) != null && line != "Disconnect")
                    {
                    }
                    return line;
                });
                new PipeClient().startClient("Disconnect", "coloServicePipe");
                // The wait is bounded at ten seconds, so a server that never prints fails the test
                // instead of hanging it.
                Assert.True(received.Wait(10000));
                Assert.Equal("Disconnect", received.Result);
            }
            finally
            {
                // Kill ends the server process whether the assertions passed or not.
                service.Kill();
            }
        }

        [Fact]
        public void StoppedPipeServerLetsItsProcessEnd()
        {
            // The tests' own entry point starts a pipe server and stops it.
            var folder = Helpers.CopyToTemp("Welvibex.Tests.exe", "ColoService.exe");
            // The argument after the program is the pipe name that the tests' own Main starts and
            // stops the server on.
            var process = Helpers.Run("setpriv", MonoAsNobody + Path.Combine(folder, "Welvibex.Tests.exe") + " stopPipe");
            try
            {
                Assert.True(process.WaitForExit(10000));
                Assert.Equal(0, process.ExitCode);
            }
            finally
            {
                if (!process.HasExited)
                    process.Kill();
            }
        }

        [Fact]
        public void PipeClientWithoutServerEndsInTimeout()
        {
            // The client reports the failure on the console, so Console.Out is captured and
            // restored in finally even if the call throws.
            var output = new StringWriter();
            var console = System.Console.Out;
            System.Console.SetOut(output);
            try
            {
                new PipeClient().startClient("Disconnect", "noSuchPipe");
            }
            finally
            {
                System.Console.SetOut(console);
            }
            Assert.Contains("TimeoutException", output.ToString());
        }
    }
}
