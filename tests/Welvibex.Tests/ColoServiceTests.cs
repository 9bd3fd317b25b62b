using System.IO;
using ColoService.Utils.PipeUtils;
using Xunit;

namespace Welvibex.Tests
{
    public class ColoServiceTests
    {
        [Fact]
        public void MessageSentWithPipeClientReachesTheServiceCallback()
        {
            // As root the server's administrator branch can't run under Mono: the service runs as an unprivileged user.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "coloservice-test")).FullName;
            File.Copy(Helpers.Output("ColoService.exe"), Path.Combine(folder, "ColoService.exe"), true);
            var service = Helpers.Run("runuser", "-u nobody -- mono " + Path.Combine(folder, "ColoService.exe"));
            try
            {
                Assert.Equal("Waiting for client connect...", service.StandardOutput.ReadLine());
                new PipeClient().startClient("Disconnect", "coloServicePipe");
                string line;
                while ((line = service.StandardOutput.ReadLine()) != null && line != "Disconnect")
                {
                }
                Assert.Equal("Disconnect", line);
            }
            finally
            {
                service.Kill();
            }
        }

        [Fact]
        public void PipeClientWithoutServerEndsInTimeout()
        {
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
