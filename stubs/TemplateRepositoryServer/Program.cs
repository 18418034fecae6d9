// Stand-in for the public template repository server: starts RepositoryServer from the command
// line and serves until Enter is pressed or the process ends.
using System;
using System.Linq;
using System.Threading;

namespace TemplateRepositoryServer
{
    public static class Program
    {
        /// <summary>
        /// TemplateRepositoryServer.exe [port] [data folder] [other repository URL ...]
        /// </summary>
        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            string data = args.Length > 1 ? args[1] : "repository-data";
            using (var server = new RepositoryServer(port, data, args.Skip(2)))
            {
                server.Start();
                Console.WriteLine("Serving templates at " + server.BaseUrl + " from " + data);
                if (Console.IsInputRedirected)
                {
                    Thread.Sleep(Timeout.Infinite);
                }
                Console.ReadLine();
            }
            return 0;
        }
    }
}
