// Stand-in for the FOVEA web service, which can't be had here: it hands out one-time upload URLs
// and stores what is PUT to them, on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Microsoft.Win32;

namespace FoveaServer
{
    public sealed class FoveaApiServer : IDisposable
    {
        private const int DefaultPort = 8765;

        private readonly HttpListener _listener = new HttpListener();
        private readonly HashSet<string> _issuedIds = new HashSet<string>();

        public FoveaApiServer(int port, string uploadFolder)
        {
            ApiUrl = "http://127.0.0.1:" + port;
            UploadFolder = uploadFolder;
            _listener.Prefixes.Add(ApiUrl + "/");
        }

        public string ApiUrl { get; }
        public string UploadFolder { get; }

        /// <summary>
        /// Starts listening and records the address in HKCU\Software\FOVEA ApiUrl, where the
        /// plug-in reads it.
        /// </summary>
        public void Start()
        {
            Directory.CreateDirectory(UploadFolder);
            _listener.Start();
            Registry.SetValue(@"HKEY_CURRENT_USER\Software\FOVEA", "ApiUrl", ApiUrl);
            _listener.BeginGetContext(OnRequest, null);
        }

        public void Dispose() => _listener.Close();

        private void OnRequest(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = _listener.EndGetContext(result);
                _listener.BeginGetContext(OnRequest, null);
            }
            catch (Exception) when (!_listener.IsListening)
            {
                return;  // closed
            }

            using (HttpListenerResponse response = context.Response)
            {
                try
                {
                    Handle(context.Request, response);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Request failed: " + ex.Message);
                    response.StatusCode = 500;
                }
            }
        }

        private void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = request.Url.AbsolutePath;
            if (request.HttpMethod == "GET" && path == "/putUrl")
            {
                if (string.IsNullOrEmpty(request.QueryString["convertorType"]))
                {
                    response.StatusCode = 400;
                    return;
                }

                string id = Guid.NewGuid().ToString("N");
                lock (_issuedIds)
                    _issuedIds.Add(id);
                byte[] body = Encoding.UTF8.GetBytes("{\"url\": \"" + ApiUrl + "/upload/" + id + "\"}");
                response.ContentType = "application/json";
                response.OutputStream.Write(body, 0, body.Length);
                return;
            }

            string uploadId = path.StartsWith("/upload/") ? path.Substring("/upload/".Length) : null;
            bool issued;
            // An upload URL serves once.
            lock (_issuedIds)
                issued = request.HttpMethod == "PUT" && uploadId != null && _issuedIds.Remove(uploadId);
            if (!issued)
            {
                response.StatusCode = 404;
                return;
            }

            string file = Path.Combine(UploadFolder, uploadId + ".zip");
            using (FileStream stored = File.Create(file))
                request.InputStream.CopyTo(stored);
            Console.WriteLine($"Stored {Path.GetFileName(file)} ({new FileInfo(file).Length} bytes)");
        }

        /// <summary>Serves on the port given as the first argument until Ctrl+C or the end of input.</summary>
        private static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : DefaultPort;
            using (var server = new FoveaApiServer(port, Path.Combine(Path.GetTempPath(), "FoveaServer")))
            {
                server.Start();
                Console.WriteLine("FOVEA stand-in on " + server.ApiUrl + ", storing uploads in " + server.UploadFolder);
                while (Console.ReadLine() != null)
                {
                }
            }
        }
    }
}
