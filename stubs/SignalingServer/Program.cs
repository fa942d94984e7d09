// Stand-in for the body-worn system's signaling server: its program.
using System;
using System.IO;
using System.Linq;

namespace SignalingServerStandIn
{
    /// <summary>
    /// SignalingServer.exe [--port N] [--user U] [--password P] [--folder DIR] [--devices ID,ID]
    /// [--events FILE]: serves on 127.0.0.1 (port 0 = any free one), makes its certificate in DIR
    /// and prints its port and public key; then runs the commands of FILE (after the first event
    /// subscription; "wait MS" pauses) and of standard input, one a line (see SignalingServer.Run), until "quit" or
    /// the end of input.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string Option(string name, string fallback)
            {
                var i = Array.IndexOf(args, "--" + name);
                return i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
            }

            var folder = Option("folder", Path.Combine(Path.GetTempPath(), "signaling-server"));
            using (var server = new SignalingServer(int.Parse(Option("port", "0")), Option("user", "operator"), Option("password", "secret"), folder))
            {
                server.Log += line => Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + line);
                foreach (var device in Option("devices", string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    server.AddDevice(device);
                }

                Console.WriteLine($"Signaling server on https://127.0.0.1:{server.Port}/ (certificate {server.CertificateFile})");
                Console.WriteLine("Public key " + server.PublicKey);
                var events = Option("events", null);
                if (events != null)
                {
                    System.Threading.Tasks.Task.Run(() =>
                    {
                        while (server.Subscribers == 0)
                        {
                            System.Threading.Thread.Sleep(200);
                        }

                        foreach (var line in File.ReadAllLines(events).Where(l => l.Trim().Length > 0 && !l.StartsWith("#")))
                        {
                            var words = line.Split(' ');
                            if (words[0] == "wait")
                            {
                                System.Threading.Thread.Sleep(int.Parse(words[1]));
                            }
                            else if (!server.Run(line))
                            {
                                Console.WriteLine("Unknown command: " + line);
                            }
                        }
                    });
                }

                for (var line = Console.ReadLine(); line != null && line.Trim() != "quit"; line = Console.ReadLine())
                {
                    if (line.Trim().Length > 0 && !server.Run(line))
                    {
                        Console.WriteLine("Unknown command: " + line);
                    }
                }
            }

            return 0;
        }
    }
}
