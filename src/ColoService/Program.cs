/*
 * Starts the pipe server on the pipe named coloServicePipe and writes each message its callback
 * receives to the console.
 */
using System;
using ColoService.Utils.PipeUtils;

namespace ColoService
{
    class Program
    {
        static void Main(string[] args)
        {
            new PipeServer().StartServer(message => Console.WriteLine(message), "coloServicePipe");
        }
    }
}
