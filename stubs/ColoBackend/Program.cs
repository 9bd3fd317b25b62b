// Starts the stand-in back end (see Backend.cs) on the web-service URLs given as arguments.
using System;
using System.IO;
using System.Threading;

namespace ColoBackend
{
    class Program
    {
        static void Main(string[] args)
        {
            new Backend(File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "backend.txt"))).Start(args);
            Console.WriteLine("Back end serving " + string.Join(" ", args));
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
