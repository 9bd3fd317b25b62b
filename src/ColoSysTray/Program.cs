/*
 * Downloads the file at the URL given as the first argument, then prints what UnzipOVPNCert
 * returns for the downloaded file.
 */
using System;
using ColoSysTray.Utils.FileUtils;

namespace ColoSysTray
{
    class Program
    {
        static void Main(string[] args)
        {
            string fileName = FileUtil.DownloadFile(args[0]);
            Console.WriteLine(FileUtil.UnzipOVPNCert(fileName));
        }
    }
}
