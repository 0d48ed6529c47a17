// Stand-in for the instrument's Windows services (Identity, Application, Hardware, CGS, System,
// Telemetry, ...), which cannot be had on this machine. One small HTTP service (HttpListener, run
// by Mono) that the sc.exe stand-in starts as each service's binPath:
//   mono InstrumentService.exe --name <ServiceName> --url http://127.0.0.1:PORT/ [--root DIR]
// (a 127.0.0.1 or localhost URL answers under both names, on 127.0.0.1 only)
// Paths are relative to --url:
//   GET health               -> 200 text "Healthy"
//   GET api/applicationstate -> 200 JSON {"state":"Idle"}
//   GET api/environment      -> 200 JSON {"environment":"Production"}
//   anything else            -> with --root, the file of that path under DIR (404 when missing);
//                               without it, 404.
// The state and environment come from $SMI_STUB_STATE/services/<ServiceName>.json
// ({"state":"Idle","environment":"Production"}; SMI_STUB_STATE defaults to /tmp/smi-stub-state;
// a missing file or field means Idle / Production), read on every request so a run can change it.
// It serves until it is killed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace InstrumentService
{
    public static class Program
    {
        private static string _name = "";
        private static string _basePath = "/";
        private static string? _root;
        private static readonly JavaScriptSerializer Json = new JavaScriptSerializer();

        public static int Main(string[] args)
        {
            string? url = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--name": _name = args[i + 1]; break;
                    case "--url": url = args[i + 1]; break;
                    case "--root": _root = Path.GetFullPath(args[i + 1]); break;
                }
            }
            if (string.IsNullOrEmpty(_name) || string.IsNullOrEmpty(url))
            {
                Console.Error.WriteLine("usage: InstrumentService.exe --name <ServiceName> --url http://127.0.0.1:PORT/ [--root DIR]");
                return 2;
            }
            if (!url!.EndsWith("/"))
            {
                url += "/";
            }
            var uri = new Uri(url);
            _basePath = uri.AbsolutePath;

            // Requests name the host as their URL does, so 127.0.0.1 and localhost are both taken.
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            if (uri.Host == "127.0.0.1" || uri.Host == "localhost")
            {
                listener.Prefixes.Add(new UriBuilder(uri) { Host = uri.Host == "localhost" ? "127.0.0.1" : "localhost" }.Uri.ToString());
            }
            listener.Start();
            Console.WriteLine($"{_name}: listening on {url}" + (_root != null ? $", serving {_root}" : ""));
            while (true)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                var path = Uri.UnescapeDataString(request.Url.AbsolutePath);
                path = path.StartsWith(_basePath, StringComparison.OrdinalIgnoreCase) ? path.Substring(_basePath.Length) : path.TrimStart('/');
                var lower = path.TrimEnd('/').ToLowerInvariant();
                int status;
                if (request.HttpMethod != "GET" && request.HttpMethod != "HEAD")
                {
                    status = Send(response, 405, "text/plain", "Method Not Allowed");
                }
                else if (lower == "health")
                {
                    status = Send(response, 200, "text/plain", "Healthy");
                }
                else if (lower == "api/applicationstate")
                {
                    var body = Json.Serialize(new Dictionary<string, object> { { "state", ReadState("state", "Idle") } });
                    status = Send(response, 200, "application/json", body);
                }
                else if (lower == "api/environment")
                {
                    var body = Json.Serialize(new Dictionary<string, object> { { "environment", ReadState("environment", "Production") } });
                    status = Send(response, 200, "application/json", body);
                }
                else
                {
                    status = SendFile(response, path);
                }
                Console.WriteLine($"{DateTime.Now:HH:mm:ss} {request.HttpMethod} {request.Url.AbsolutePath} {status}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"{DateTime.Now:HH:mm:ss} {request.HttpMethod} {request.Url.AbsolutePath} failed: {ex.Message}");
                try
                {
                    Send(response, 500, "text/plain", ex.Message);
                }
                catch (Exception)
                {
                    // the client has gone
                }
            }
        }

        private static string ReadState(string field, string fallback)
        {
            var folder = Environment.GetEnvironmentVariable("SMI_STUB_STATE");
            if (string.IsNullOrEmpty(folder))
            {
                folder = "/tmp/smi-stub-state";
            }
            var file = Path.Combine(Path.Combine(folder, "services"), _name + ".json");
            if (!File.Exists(file))
            {
                return fallback;
            }
            var values = Json.Deserialize<Dictionary<string, object>>(File.ReadAllText(file));
            foreach (var pair in values)
            {
                if (string.Equals(pair.Key, field, StringComparison.OrdinalIgnoreCase) && pair.Value != null)
                {
                    return pair.Value.ToString();
                }
            }
            return fallback;
        }

        private static int Send(HttpListenerResponse response, int status, string contentType, string body)
        {
            var bytes = Encoding.UTF8.GetBytes(body);
            response.StatusCode = status;
            response.ContentType = contentType + "; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
            return status;
        }

        private static int SendFile(HttpListenerResponse response, string path)
        {
            string? file = null;
            if (_root != null)
            {
                var full = Path.GetFullPath(Path.Combine(_root, path.Replace('\\', '/')));
                if (full.StartsWith(_root, StringComparison.Ordinal) && File.Exists(full))
                {
                    file = full;
                }
            }
            if (file == null)
            {
                return Send(response, 404, "text/plain", "Not Found");
            }
            response.StatusCode = 200;
            response.ContentType = ContentType(file);
            using (var stream = File.OpenRead(file))
            {
                response.ContentLength64 = stream.Length;
                stream.CopyTo(response.OutputStream);
            }
            response.Close();
            return 200;
        }

        private static string ContentType(string file)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".json": return "application/json";
                case ".zip": return "application/zip";
                case ".txt":
                case ".log": return "text/plain; charset=utf-8";
                case ".htm":
                case ".html": return "text/html; charset=utf-8";
                case ".xml": return "application/xml";
                default: return "application/octet-stream";
            }
        }
    }
}
