// Stand-in for the servers the scene's scripts call: the camera site (images, live feed, graph renderer), the image
// archive, the weather history stream, the weather API and the sensor API, all on 127.0.0.1, serving stubs/data.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using StbImageWriteSharp;
using WebSocketSharp;
using WebSocketSharp.Server;

public class StandInServers
{
    static readonly string[] Hosts = { "wetland-lab.example", "archive-lab.example", "stream-server.example",
        "api.wunderground.com", "sensor-api.example", "sensor-graphs.example" };
    const string ImageSite = "http://wetland-lab.example/cam/images/cell3/";

    static string data;
    readonly List<HttpServer> servers = new List<HttpServer>();
    Timer watcher;
    string newestSent;

    public StandInServers(string dataFolder) { data = dataFolder; }

    // The project's root: the folder above this program that holds stubs/.
    public static string Root()
    {
        var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
        while (!Directory.Exists(Path.Combine(dir.FullName, "stubs", "data"))) dir = dir.Parent;
        return dir.FullName;
    }

    public static void Main(string[] args)
    {
        new StandInServers(args.Length > 0 ? args[0] : Path.Combine(Root(), "stubs", "data")).Start();
        Console.WriteLine("Stand-in servers listening on 127.0.0.1 ports 80, 443 and 8888; Ctrl+C stops them.");
        Thread.Sleep(Timeout.Infinite);
    }

    public void Start()
    {
        AddHosts();
        var http = new HttpServer(IPAddress.Loopback, 80, false);
        var https = new HttpServer(IPAddress.Loopback, 443, true);
        https.SslConfiguration.ServerCertificate = new X509Certificate2(Path.Combine(Root(), "stubs", "Servers", "cert.pfx"), "standin");
        https.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12;
        http.OnGet += OnGet;
        https.OnGet += OnGet;
        https.AddWebSocketService<LiveCamera>("/cam/ws");
        var sockets = new HttpServer(IPAddress.Loopback, 8888, false);
        sockets.AddWebSocketService<ArchiveOrStream>("/");
        servers.AddRange(new[] { http, https, sockets });
        foreach (var server in servers) server.Start();

        // The live feed: whenever a newer image file appears, every viewer is sent its URL.
        newestSent = Newest();
        watcher = new Timer(_ =>
        {
            var newest = Newest();
            if (newest == newestSent) return;
            newestSent = newest;
            https.WebSocketServices["/cam/ws"].Sessions.Broadcast(newest);
        }, null, 1000, 1000);
    }

    public void Stop()
    {
        watcher?.Dispose();
        foreach (var server in servers) server.Stop();
        servers.Clear();
    }

    static void AddHosts()
    {
        var lines = File.ReadAllLines("/etc/hosts").Select(l => l.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)).ToList();
        var missing = Hosts.Where(h => !lines.Any(l => l.Length > 1 && l[0] == "127.0.0.1" && l.Skip(1).Contains(h)));
        File.AppendAllLines("/etc/hosts", missing.Select(h => "127.0.0.1 " + h));
    }

    static void OnGet(object sender, HttpRequestEventArgs e)
    {
        var path = e.Request.Url.AbsolutePath;
        byte[] body;
        if (path == "/graphite/render") body = Graph(e.Request.QueryString["target"], int.Parse(e.Request.QueryString["width"]), int.Parse(e.Request.QueryString["height"]));
        else
        {
            var file = Path.Combine(data, e.Request.Url.Host, Uri.UnescapeDataString(path).TrimStart('/'));
            if (!File.Exists(file))
            {
                e.Response.StatusCode = 404;
                e.Response.Close();
                return;
            }
            body = File.ReadAllBytes(file);
        }
        e.Response.ContentLength64 = body.Length;
        e.Response.OutputStream.Write(body, 0, body.Length);
        e.Response.Close();
    }

    // The graph renderer: black where a node in the target's {…} list has the metric in series.txt, white where none has.
    static byte[] Graph(string target, int width, int height)
    {
        int open = target.IndexOf('{'), close = target.IndexOf('}'), from = target.LastIndexOf('(', open) + 1;
        var prefix = target.Substring(from, open - from);
        var metric = new string(target.Substring(close + 2).TakeWhile(c => c != ',' && c != ')').ToArray());
        var series = File.ReadAllLines(Path.Combine(data, "graphite", "series.txt")).Select(l => l.Trim());
        var shade = target.Substring(open + 1, close - open - 1).Split(',').Any(n => series.Contains(prefix + n + "." + metric)) ? (byte)0 : (byte)255;
        var pixels = Enumerable.Repeat(shade, width * height * 3).ToArray();
        var png = new MemoryStream();
        new ImageWriter().WritePng(pixels, width, height, ColorComponents.RedGreenBlue, png);
        return png.ToArray();
    }

    // Every camera image: its unix time and its URL.
    static Dictionary<long, string> Images()
    {
        var folder = Path.Combine(data, "wetland-lab.example", "cam", "images", "cell3");
        return Directory.GetFiles(folder, "*.jpg", SearchOption.AllDirectories).ToDictionary(
            f => long.Parse(Path.GetFileNameWithoutExtension(f)),
            f => ImageSite + f.Substring(folder.Length + 1).Replace(Path.DirectorySeparatorChar, '/'));
    }

    static string Newest() => "{\"url\": \"" + Images().OrderBy(i => i.Key).Last().Value + "\"}";

    class LiveCamera : WebSocketBehavior
    {
        protected override void OnOpen() => Send(Newest());
    }

    // archive-lab.example and stream-server.example share port 8888; the Host header tells them apart.
    class ArchiveOrStream : WebSocketBehavior
    {
        protected override void OnMessage(MessageEventArgs e)
        {
            if (!long.TryParse(e.Data.Trim(), out var time)) Send("[]");
            else if (Context.Host.StartsWith("archive-lab.example")) Send(NearestImage(time));
            else Send(NearestWeather(time));
        }

        static string NearestImage(long time)
        {
            var images = Images();
            return images.Count == 0 ? "[]" : "[\"" + images.OrderBy(i => Math.Abs(i.Key - time)).First().Value + "\"]";
        }

        static string NearestWeather(long time)
        {
            var rows = File.ReadAllLines(Path.Combine(data, "stream-server.example", "observations.csv")).Skip(1)
                .Select(l => l.Split(',')).Where(r => r.Length == 7).ToList();
            if (rows.Count == 0) return "[]";
            var row = rows.OrderBy(r => Math.Abs(long.Parse(r[0]) - time)).First();
            return string.Format(CultureInfo.InvariantCulture,
                "[{{\"weather\": {{\"conds\": \"{0}\", \"temp\": {1}, \"visi\": {2}, \"winspeed\": {3}, \"windir\": {4}, \"snow\": {5}}}}}]",
                row[1], row[2], row[3], row[4], row[5], row[6]);
        }
    }
}
