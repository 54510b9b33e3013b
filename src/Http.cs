/*
 * Performs the one HTTP GET behind every data file, records the result in Cache, and writes
 * successful downloads to a folder under the user's application data directory. Host and port come
 * from environment variables with fixed defaults and are read once in the static constructor. Get
 * has to run before SaveFile, GetFile or GetBytes, because those only read what Get and WriteFile
 * stored.
 */
using System;
using System.Runtime.Remoting.Messaging;
using System.Text;
using System.Net.Http;
using System.Net;
using System.IO;

namespace UpdateManager
{
    public enum HttpResultCode
    {
        NETWORK_ERROR = -1,
        SUCCESS = 0
    }

    public class Http
    {
        public const string defaultURL = "www.elnovex.example";
        public const short defaultPort = 443;
        private static readonly HttpClient httpc;
        static string URL { get; set; }
        static int Port { get; set; }

        static Http()
        {
            // This sets the allowed protocols for the whole process, not only for this client.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            URL = Environment.GetEnvironmentVariable("UPDATEMANAGER_URL") ?? defaultURL;
            // If UPDATEMANAGER_PORT is not numeric, int.Parse throws here. The error surfaces as a
            // TypeInitializationException the first time Http is used.
            Port = int.Parse(Environment.GetEnvironmentVariable("UPDATEMANAGER_PORT") ?? defaultPort.ToString());

            httpc = new HttpClient();
            // Each request is capped at five seconds. After that the request fails and takes the
            // network-error path.
            httpc.Timeout = TimeSpan.FromSeconds(5);
        }

        public static HttpResultCode Get(string filename)
        {
            return Fetch(filename);
        }

        private static HttpResultCode Fetch(string filename)
        {
            HttpResultCode result = HttpResultCode.SUCCESS;
            try
            {
                var uri = new UriBuilder("https", URL, Port, "/documents/20142/0/" + filename).Uri;
                // Blocks on the async calls. EnsureSuccessStatusCode throws on any non-success
                // status, so an HTTP 404 is reported the same way as a dropped connection.
                var response = httpc.GetAsync(uri).Result;
                response.EnsureSuccessStatusCode();
                var data = response.Content.ReadAsByteArrayAsync().Result;

                Cache.AddBytes(filename, data);
            }
            catch(Exception)
            {
                result = HttpResultCode.NETWORK_ERROR;
                // On any failure, records where the saved copy would be and stores empty bytes.
                // DataObject then parses nothing from memory and reads that path instead.
                string pathString = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Elnovex");
                Directory.CreateDirectory(pathString);
                var file = Path.Combine(pathString, filename);
                Cache.Add(filename, file);
                Cache.AddBytes(filename, new byte[0]);
            }

            return result;
        }

        private static bool WriteFile(string filename, byte[] data)
        {
            string pathString = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Elnovex");
            Directory.CreateDirectory(pathString);
            var file = Path.Combine(pathString, filename);

            try
            {
                using (FileStream stream = new FileStream(file, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None))
                {
                    stream.Write(data, 0, data.Length);
                    // OpenOrCreate keeps the old content, so the file must be truncated. Writing
                    // 40 bytes over a 100-byte file would otherwise leave 60 stale bytes at the
                    // end.
                    stream.SetLength(data.Length);
                    // On this path the file's location is recorded only after the bytes have been
                    // written.
                    Cache.Add(filename, file);
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        

        public static void SaveFile(string filename)
        {
            // The write result is ignored, so a failed write only means no fresh local copy
            // exists.
            WriteFile(filename, Cache.GetBytes(filename));
        }

        public static string GetFile(string filename)
        {
            return Cache.Get(filename);
        }

        public static byte[] GetBytes(string filename)
        {
            return Cache.GetBytes(filename);
        }
    }
}
