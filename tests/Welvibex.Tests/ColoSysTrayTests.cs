/*
 * Checks that ColoSysTray downloads a zip from a local HTTP listener, prints client.ovpn and
 * unpacks the entries under the common application data folder's Ralretro folder. The archive's
 * folders are kept, including keys/, which has no entry of its own, while the entry that climbs
 * out with ../ is not written.
 */
using System;
using System.IO;
using System.IO.Compression;
using Xunit;

namespace Welvibex.Tests
{
    public class ColoSysTrayTests
    {
        [Fact]
        public void CertificateZipIsDownloadedAndUnpackedIntoItsFolder()
        {
            var zip = new MemoryStream();
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            {
                archive.CreateEntry("certs/");
                // keys/ has no entry of its own, as is common
                foreach (var name in new[] { "certs/ca.crt", "keys/client.key", "client.ovpn", "../outside.txt" })
                    using (var writer = new StreamWriter(archive.CreateEntry(name).Open()))
                        writer.Write(name);
            }
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Ralretro\\");
            var outside = Path.GetFullPath(Path.Combine(folder, "../outside.txt"));
            // Deleting the file first makes the final assertion mean that this run did not write
            // it.
            File.Delete(outside);

            using (Helpers.Serve("http://127.0.0.1:8735/", path => zip.ToArray()))
            {
                var tray = Helpers.Run("mono", Helpers.Output("ColoSysTray.exe") + " http://127.0.0.1:8735/vpn/cert.zip");
                Assert.Equal("client.ovpn", tray.StandardOutput.ReadToEnd().Trim());
                // ReadToEnd returns once the program closes its output, and WaitForExit then lets
                // it finish before the files are checked.
                tray.WaitForExit();
            }

            Assert.Equal("client.ovpn", File.ReadAllText(Path.Combine(folder, "client.ovpn")));
            Assert.Equal("certs/ca.crt", File.ReadAllText(Path.Combine(folder, "certs", "ca.crt")));
            Assert.Equal("keys/client.key", File.ReadAllText(Path.Combine(folder, "keys", "client.key")));
            Assert.False(File.Exists(outside));
        }
    }
}
