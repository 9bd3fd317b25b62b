// Stand-in for the company's back end, which can't be had here: the SOAP web service that Welvibex asks
// (verifyUserCredentials, getTSServers) and the terminal servers that the stand-in Remote Desktop control in
// stubs/MSTSCLib connects to. Users and servers come from the lines of backend.txt.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using Welvibex.ColoWebService;

namespace ColoBackend
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class Backend : WebServiceSoap
    {
        private readonly Dictionary<string, string[]> users = new Dictionary<string, string[]>();
        private readonly List<BestServerEntry> servers = new List<BestServerEntry>();

        public Backend(string[] lines)
        {
            foreach (var line in lines)
            {
                var fields = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length == 4 && fields[0] == "user")
                    users[fields[1]] = fields;
                else if (fields.Length == 5 && fields[0] == "server")
                    servers.Add(new BestServerEntry { name = fields[1], index = int.Parse(fields[2]), serverName = fields[3], numberOfUsers = int.Parse(fields[4]) });
            }
        }

        // Serves the web service on each URL and the terminal servers whose host is this machine, until the process ends,
        // which closes every session.
        public void Start(IEnumerable<string> urls)
        {
            foreach (var url in urls)
            {
                var host = new ServiceHost(this, new Uri(url));
                host.AddServiceEndpoint(typeof(WebServiceSoap), new BasicHttpBinding { HostNameComparisonMode = HostNameComparisonMode.Exact }, "");
                host.Open();
                // Under Mono the first requests wait seconds while the host finishes starting: this one takes that wait.
                new ChannelFactory<WebServiceSoap>(new BasicHttpBinding(), url).CreateChannel().getTSServers();
            }
            foreach (var server in servers.Where(s => s.name == "127.0.0.1" || s.name == "localhost"))
            {
                var listener = new TcpListener(IPAddress.Loopback, server.index);
                listener.Start();
                new Thread(() => Accept(listener)) { IsBackground = true }.Start();
            }
        }

        public Response verifyUserCredentials(string userName, string password)
        {
            var response = new Response { Errors = new List<string>() };
            string[] user;
            if (users.TryGetValue(userName, out user) && user[2] == password)
            {
                response.Sucsess = true;
                response.AllowMultiSession = user[3] == "yes";
            }
            else
                response.Errors.Add("Unknown user or wrong password: " + userName);
            return response;
        }

        public List<BestServerEntry> getTSServers()
        {
            return servers;
        }

        private void Accept(TcpListener listener)
        {
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => Session(client)) { IsBackground = true }.Start();
            }
        }

        // A terminal-server session: the user name (company.user@domain) and the password, then a program to start a line.
        private void Session(TcpClient client)
        {
            try
            {
                var reader = new StreamReader(client.GetStream());
                var writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
                var userName = reader.ReadLine().Split('@')[0];
                var accepted = verifyUserCredentials(userName, reader.ReadLine()).Sucsess;
                writer.WriteLine(accepted ? "OK" : "ERR");
                Console.WriteLine("{0} {1}", userName, accepted ? "logged on" : "refused");
                string program;
                while ((program = reader.ReadLine()) != null && accepted)
                {
                    Console.WriteLine("{0} started {1}", userName, program);
                    writer.WriteLine("DISPLAYED");
                }
            }
            catch (Exception)
            {
            }
            client.Close();
        }
    }
}
