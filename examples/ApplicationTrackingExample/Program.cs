using System;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.ApplicationTracking;

// Sends telemetry to the ingestion endpoint named by the setting TrackerConnectionString (App.config)
// and prints what a local listener at that endpoint receives. With a web proxy address as argument,
// telemetry goes to the local relay instead, which sends it on through that proxy.
class Program
{
    static void Main(string[] args)
    {
        var configuration = new TrackerConfiguration(ConfigurationManager.AppSettings["TrackerConnectionString"]);
        var listener = new HttpListener();
        listener.Prefixes.Add((string)configuration["IngestionEndpoint"]);
        listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                var context = listener.GetContext();
                var body = new StreamReader(new GZipStream(context.Request.InputStream, CompressionMode.Decompress)).ReadToEnd();
                foreach (var line in body.Split('\n'))
                    Console.WriteLine("received {0}: {1}", Regex.Match(line, "\"baseType\":\"(\\w+)\"").Groups[1].Value,
                        Regex.Match(line, "\"(name|message)\":\"((Example|Task)[^\"]*|crash)\"").Groups[2].Value);
                context.Response.Close();
            }
        }) { IsBackground = true }.Start();

        TrackerFactory.Init(configuration, "Example", "user-1", null, args.Length > 0 ? new WebProxy(args[0]) : null);
        TrackerFactory.DeveloperMode = true;
        var tracker = TrackerFactory.Instance;
        tracker.TrackEvent("Started");
        TrackerFactory.Enabled = false;
        tracker.TrackEvent("Not sent while disabled");
        TrackerFactory.Enabled = true;
        tracker.TrackError("Upload failed", new IOException("disk full"));
        Task.Run(() => throw new TimeoutException("camera did not answer")).Track(tracker, "Camera poll");
        try
        {
            tracker.TrackException(new InvalidOperationException("crash"));
        }
        catch (TrackingException)
        {
            Console.WriteLine("TrackException rethrew as TrackingException");
        }
        Thread.Sleep(2000);
    }
}
