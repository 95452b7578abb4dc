// Stands in for the game's server: a small HTTP server on 127.0.0.1 with one route for each call that the
// app's API class (Assets.Scripts.Network.API) makes. Its data lives in memory, seeded from a JSON file
// (seed.json beside it; "{base}" in the seed becomes this server's URL). Any GET that no route takes is
// served from the folder "files" beside the seed (images, bundle manifests, bundles). Errors answer
// {"message": "..."}. Runs in-process (new Server().Start(seedPath)) or as a program:
//   dotnet run --project stubs/SeekServer -- <seed> <port>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SeekServer
{
    public partial class Server
    {
        /// <summary>The data as seeded and then changed by the routes. Lock on it to read while requests run.</summary>
        public JObject Data { get; private set; }

        /// <summary>Uploaded images by file name, served at media/{name}.</summary>
        public Dictionary<string, byte[]> Uploads { get; } = new Dictionary<string, byte[]>();

        /// <summary>http://127.0.0.1:{port}/</summary>
        public string BaseUrl { get; private set; }

        private HttpListener _listener;
        private Thread _thread;
        private string _filesPath;

        public void Start(string seedPath, int port = 0)
        {
            for (var attempt = 0; ; attempt++)
            {
                var chosen = port != 0 ? port : FreePort();
                var listener = new HttpListener();
                listener.Prefixes.Add($"http://127.0.0.1:{chosen}/");
                try
                {
                    listener.Start();
                }
                catch (HttpListenerException) when (port == 0 && attempt < 5)
                {
                    continue;
                }
                _listener = listener;
                BaseUrl = $"http://127.0.0.1:{chosen}/";
                break;
            }
            var seed = Path.GetFullPath(seedPath);
            _filesPath = Path.Combine(Path.GetDirectoryName(seed), "files");
            Data = JObject.Parse(File.ReadAllText(seed).Replace("{base}", BaseUrl));
            _thread = new Thread(Serve) { IsBackground = true, Name = "SeekServer" };
            _thread.Start();
        }

        public void Stop()
        {
            _listener?.Close();
            _thread?.Join(2000);
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                Reply(context);
            }
        }

        private void Reply(HttpListenerContext context)
        {
            var request = context.Request;
            var status = 200;
            var type = "application/json";
            byte[] body;
            try
            {
                var path = Uri.UnescapeDataString(request.Url.AbsolutePath).Trim('/');
                var parts = path.Split('/');
                var input = new MemoryStream();
                request.InputStream.CopyTo(input);
                if (parts[0] == "media" && request.HttpMethod == "GET")
                {
                    lock (Data)
                    {
                        body = Uploads.TryGetValue(parts.Last(), out var image) ? image : throw new ApiError(404, "No such image.");
                    }
                    type = ImageType(body);
                }
                else if (ApiRoots.Contains(parts[0]))
                {
                    JToken answer;
                    lock (Data)
                    {
                        answer = Api(request, parts, input.ToArray());
                    }
                    body = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
                }
                else if (request.HttpMethod == "GET" || request.HttpMethod == "HEAD")
                {
                    body = ServeFile(path, out type);
                }
                else
                {
                    throw new ApiError(404, "Not found.");
                }
            }
            catch (Exception e)
            {
                status = e is ApiError error ? error.Status : e is JsonException || e is FormatException ? 400 : 500;
                type = "application/json";
                body = Encoding.UTF8.GetBytes(new JObject { ["message"] = e.Message }.ToString(Formatting.None));
            }
            try
            {
                var response = context.Response;
                response.StatusCode = status;
                response.ContentType = type;
                response.ContentLength64 = body.Length;
                if (request.HttpMethod != "HEAD")
                {
                    response.OutputStream.Write(body, 0, body.Length);
                }
                response.Close();
            }
            catch (Exception)
            {
                // The client left, or the listener already answered (411 and the like).
            }
        }

        private byte[] ServeFile(string path, out string type)
        {
            var full = Path.GetFullPath(Path.Combine(_filesPath, path));
            if (!full.StartsWith(_filesPath + Path.DirectorySeparatorChar) || !File.Exists(full))
            {
                throw new ApiError(404, "No such file: " + path);
            }
            switch (Path.GetExtension(full).ToLowerInvariant())
            {
                case ".png": type = "image/png"; break;
                case ".gif": type = "image/gif"; break;
                case ".jpg": case ".jpeg": type = "image/jpeg"; break;
                case ".wav": type = "audio/wav"; break;
                case ".json": case ".manifest": type = "application/json"; break;
                default: type = "application/octet-stream"; break;
            }
            return File.ReadAllBytes(full);
        }

        private static string ImageType(byte[] image) =>
            image.Length > 3 && image[0] == 0x89 && image[1] == (byte)'P' ? "image/png" : "image/jpeg";

        private class ApiError : Exception
        {
            public readonly int Status;

            public ApiError(int status, string message) : base(message)
            {
                Status = status;
            }
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            var seed = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "seed.json");
            var port = args.Length > 1 ? int.Parse(args[1]) : 0;
            var server = new Server();
            server.Start(seed, port);
            Console.WriteLine("Seek game server stand-in listening at " + server.BaseUrl + " (Ctrl+C stops it)");
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            stop.Wait();
            server.Stop();
        }
    }
}
