/*
 * Downloads a file into a fixed folder under the common application data directory and unpacks a
 * zip from that folder in place. DownloadFile returns the saved file name, which UnzipOVPNCert
 * takes as its argument. The unzip returns the name of an ovpn entry.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Windows.Forms;

namespace ColoSysTray.Utils.FileUtils
{
    class FileUtil
    {
        public static String DownloadFile (String url)
        {
            Uri uri = new Uri(url);

            string filename = Path.GetFileName(uri.LocalPath);
            WebClient webClient = new WebClient();

            // The folder is created first because WebClient.DownloadFile does not create missing
            // directories.
            Directory.CreateDirectory(Path.Combine(System.Environment.GetFolderPath(
                        System.Environment.SpecialFolder.CommonApplicationData), "Ralretro\\"));
            webClient.DownloadFile(uri, Path.Combine(System.Environment.GetFolderPath(
                        System.Environment.SpecialFolder.CommonApplicationData), "Ralretro\\" + filename));

            return filename;
        }

        public static String UnzipOVPNCert(String fileName)
        {
            string installDir = Path.Combine(System.Environment.GetFolderPath(
                        System.Environment.SpecialFolder.CommonApplicationData), "Ralretro\\");
            string installRoot = Path.GetFullPath(installDir);
            // The trailing separator stops the prefix check below from accepting a sibling folder
            // whose name only begins with the same text.
            if (!installRoot.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                installRoot += Path.DirectorySeparatorChar;
            }
            String ovpnFile = null;
            using (ZipArchive archive = ZipFile.Open(Path.Combine(System.Environment.GetFolderPath(
                        System.Environment.SpecialFolder.CommonApplicationData), "Ralretro\\" + fileName), ZipArchiveMode.Read))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string destFile = Path.GetFullPath(Path.Combine(installDir, entry.FullName));
                    // Entries that resolve outside the folder, such as ones with ".." segments,
                    // are skipped.
                    if (!destFile.StartsWith(installRoot, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(destFile));
                    // An entry with an empty Name ends in a separator, so only its directory is
                    // created.
                    if (entry.Name == "")
                    {
                        //Assuming Empty for Directory
                        continue;
                    }
                    entry.ExtractToFile(destFile, true);
                }

                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string fname = entry.FullName;
                    // When several entries match, the last one in archive order wins; the result
                    // is null if none match.
                    if (fname.EndsWith("ovpn"))
                    {
                        ovpnFile = Path.GetFileName(fname);
                    }
                }
            }

            return ovpnFile;
        }
    }
}
