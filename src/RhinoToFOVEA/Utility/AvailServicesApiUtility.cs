using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace RhinoToFOVEA
{
    /// <summary>
    /// Calls the FOVEA web API: a presigned upload URL, then the upload itself. The command waits
    /// for these tasks on the UI thread, so none of them resumes on the UI context.
    /// </summary>
    public static class AvailServicesApiUtility
    {
        private const string SettingKey = @"Software\FOVEA";
        private const string SettingName = "ApiUrl";

        // A package may take longer than HttpClient's default 100 s to upload.
        private static readonly HttpClient Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        /// <summary>The API's address, a setting of this machine; throws when it is not set.</summary>
        private static string ApiUrl
        {
            get
            {
                string url = RegUtil.GetRegistryPathValueAnyView(SettingKey, SettingName);
                if (string.IsNullOrEmpty(url))
                    throw new InvalidOperationException($@"The FOVEA API address is not set: HKEY_CURRENT_USER\{SettingKey} {SettingName} is empty.");
                return url.TrimEnd('/');
            }
        }

        /// <summary>Asks the API for a presigned URL to PUT a package for that convertor to.</summary>
        public static async Task<string> GetPutUrlAsync(string convertorType)
        {
            string requestUrl = ApiUrl + "/putUrl?convertorType=" + Uri.EscapeDataString(convertorType);
            using (HttpResponseMessage response = await Client.GetAsync(requestUrl).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
                string json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                return (string)JObject.Parse(json)["url"];
            }
        }

        /// <summary>
        /// PUTs the file to <paramref name="url"/> as the request body, streamed, reporting the
        /// bytes sent so far; true when the status is a success.
        /// </summary>
        public static async Task<bool> PutRequestAsync(string url, string filePath, IProgress<long> progress)
        {
            using (FileStream file = File.OpenRead(filePath))
            using (var content = new ProgressStreamContent(file, progress))
            using (HttpResponseMessage response = await Client.PutAsync(url, content).ConfigureAwait(false))
            {
                return response.IsSuccessStatusCode;
            }
        }

        /// <summary>A request body read from a stream, reporting the running byte count.</summary>
        private sealed class ProgressStreamContent : HttpContent
        {
            private readonly Stream _source;
            private readonly IProgress<long> _progress;

            public ProgressStreamContent(Stream source, IProgress<long> progress)
            {
                _source = source;
                _progress = progress;
            }

            protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
            {
                var chunk = new byte[81920];
                long sent = 0;
                int read;
                while ((read = await _source.ReadAsync(chunk, 0, chunk.Length).ConfigureAwait(false)) > 0)
                {
                    await stream.WriteAsync(chunk, 0, read).ConfigureAwait(false);
                    sent += read;
                    _progress?.Report(sent);
                }
            }

            protected override bool TryComputeLength(out long length)
            {
                length = _source.Length;
                return true;
            }
        }
    }
}
