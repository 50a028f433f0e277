/*
 * Sends form posts, JSON posts and JSON gets through one shared HttpClient, and turns every
 * failure into a response object instead of an exception. Each of these calls reports busy state
 * through the optional isLoading callback and applies requestTimeout. Each one deserializes the
 * body whatever the status code and falls back to buildFailure, which marks IApiResponse types as
 * unsuccessful. Only get retries, and only once. downloadFile streams a body into a .part file
 * through saveDownloadResponse, which reports progress via calculateDownloadProgress and then
 * moves the finished file into place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MireLio.Model;
using DalveRix.Model.http;
using Newtonsoft.Json;

namespace MireLio.Util
{
    public static class NetworkClient
    {
        /// <summary>
        /// post, postJson and get apply this per call through a CancellationTokenSource;
        /// downloadFile does not use it.
        /// </summary>
        internal static TimeSpan requestTimeout = TimeSpan.FromSeconds(30);

        // Reuse one client across requests and downloads.
        internal static HttpClient client = buildClient();

        /// <summary>
        /// The Accept header set here goes with every request on the shared client, downloads
        /// included.
        /// </summary>
        private static HttpClient buildClient() {
            return new HttpClient {
                DefaultRequestHeaders =
                {
                    Accept = { new MediaTypeWithQualityHeaderValue("application/json") }
                }
            };
        }

        public static async Task<T> post<T>(string url, List<KeyValuePair<string, string>> parameters, Action<bool> isLoading = null) where T : new()
        {
            // This isLoading(true) is paired with isLoading(false) in finally, which runs on
            // success, failure and timeout alike.
            isLoading?.Invoke(true);
            try
            {
                // A null parameter list is sent as an empty form body.
                FormUrlEncodedContent content = new FormUrlEncodedContent(parameters ?? new List<KeyValuePair<string, string>>());
                using (var timeout = new CancellationTokenSource(requestTimeout))
                {
                    HttpResponseMessage response = await client.PostAsync(url, content, timeout.Token);
                    // The body is read even for error statuses, so an error reply in the expected
                    // JSON shape comes back as a normal result.
                    string json = await response.Content.ReadAsStringAsync();
                    // An empty body deserializes to null, which becomes a failure object with
                    // "Empty response".
                    return JsonConvert.DeserializeObject<T>(json) ?? buildFailure<T>("Empty response");
                }
            }
            catch (Exception ex)
            {
                Helpers.log("NetworkClient.post() error: " + ex.Message, false);
                // A timeout arrives here as a cancellation exception, so the caller gets a failure
                // object carrying the exception text.
                return buildFailure<T>(ex.Message);
            }
            finally
            {
                isLoading?.Invoke(false);
            }
        }

        public static async Task<T> postJson<T>(string url, object body, Action<bool> isLoading = null) where T : new()
        {
            isLoading?.Invoke(true);
            try
            {
                // Works like post, except the body is serialized to UTF-8 JSON instead of form
                // fields.
                string payload = JsonConvert.SerializeObject(body);
                StringContent content = new StringContent(payload, Encoding.UTF8, "application/json");
                using (var timeout = new CancellationTokenSource(requestTimeout))
                {
                    HttpResponseMessage response = await client.PostAsync(url, content, timeout.Token);
                    string json = await response.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<T>(json) ?? buildFailure<T>("Empty response");
                }
            }
            catch (Exception ex)
            {
                Helpers.log("NetworkClient.postJson() error: " + ex.Message, false);
                return buildFailure<T>(ex.Message);
            }
            finally
            {
                isLoading?.Invoke(false);
            }
        }

        public static async Task<T> get<T>(string url, Action<bool> isLoading = null) where T : new()
        {
            isLoading?.Invoke(true);
            try
            {
                // The first try is retried after a 400 ms pause on a transient status or on a
                // cancellation or request exception. Whatever the second try returns is
                // deserialized as it is. Each try gets its own timeout, so a call can take up to
                // twice requestTimeout plus the pause.
                const int attempts = 2;
                for (int attempt = 1; attempt <= attempts; attempt++) {
                    try {
                        using (var timeout = new CancellationTokenSource(requestTimeout))
                        {
                            HttpResponseMessage response = await client.GetAsync(url, timeout.Token);
                            if (attempt == 1 && isTransientStatus(response.StatusCode)) {
                                // The unread first response is disposed before the retry.
                                response.Dispose();
                                await Task.Delay(400);
                                continue;
                            }
                            using (response) {
                                string json = await response.Content.ReadAsStringAsync();
                                return JsonConvert.DeserializeObject<T>(json) ?? buildFailure<T>("Empty response");
                            }
                        }
                    }
                    catch (Exception ex) when (attempt == 1 && (ex is TaskCanceledException || ex is HttpRequestException)) {
                        Helpers.log("NetworkClient.get() transient failure; retrying: " + ex.Message, false);
                        await Task.Delay(400);
                    }
                }
                return buildFailure<T>("The server could not complete this request.");
            }
            catch (Exception ex)
            {
                Helpers.log("NetworkClient.get() error: " + ex.Message, false);
                return buildFailure<T>(ex.Message);
            }
            finally
            {
                isLoading?.Invoke(false);
            }
        }

        /// <summary>
        /// Converts HTTP content progress into a bounded percentage. A known response length wins;
        /// otherwise the expected total is used. The value is capped below 100 so only the
        /// completed file marks success.
        /// </summary>
        public static int? calculateDownloadProgress(long receivedBytes, long responseTotalBytes, long expectedTotalBytes = -1) {
            // Example: 500 bytes read with no Content-Length and an expected total of 2000 gives
            // 500 * 100 / 2000 = 25. Integer division rounds down, so 1999 of 2000 gives 99.
            long total = responseTotalBytes > 0 ? responseTotalBytes : expectedTotalBytes;
            if (total <= 0) return null; // unknown. No exact or server-declared denominator exists.

            return (int)Math.Min(99, receivedBytes * 100 / total);
        }

        public static async Task<bool> downloadFile(string url, string destinationPath, Action<int> onProgress = null, long expectedTotalBytes = -1) {
            try {
                // ResponseHeadersRead returns as soon as the headers arrive, so the body is
                // streamed to disk instead of buffered in memory. No cancellation token is passed
                // here.
                using (HttpResponseMessage response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
                    return await saveDownloadResponse(response, destinationPath, onProgress, expectedTotalBytes);
            }
            catch (Exception ex) {
                Helpers.log("NetworkClient.downloadFile() error: " + ex.Message, false);
            }
            return false;
        }

        /// <summary>Persist an already successful response in an atomic manner.</summary>
        public static async Task<bool> saveDownloadResponse(HttpResponseMessage response, string destinationPath, Action<int> onProgress = null, long expectedTotalBytes = -1) {
            // Data is written to a sibling .part file first, so destinationPath holds either the
            // complete earlier file or the complete new one.
            string partialPath = destinationPath + ".part";
            try {
                // A null or non-success response returns false before any file is touched.
                if (response == null || !response.IsSuccessStatusCode) return false;
                string directory = Path.GetDirectoryName(Path.GetFullPath(destinationPath));
                if (!Directory.Exists(directory)) Directory.CreateDirectory(directory);
                // A .part file left by an earlier run must be removed, because CreateNew below
                // would otherwise throw.
                if (File.Exists(partialPath)) File.Delete(partialPath);

                using (Stream contentStream = await response.Content.ReadAsStreamAsync())
                using (FileStream fileStream = new FileStream(partialPath, FileMode.CreateNew, FileAccess.Write, FileShare.None)) {
                    byte[] buffer = new byte[81920];
                    long totalRead = 0;
                    int read;
                    while ((read = await contentStream.ReadAsync(buffer, 0, buffer.Length)) > 0) {
                        await fileStream.WriteAsync(buffer, 0, read);
                        totalRead += read;
                        // Content-Length is read from the headers on every chunk. When it is
                        // missing, -1 lets the expected total take over, and with neither known no
                        // progress is reported.
                        int? progress = calculateDownloadProgress(totalRead, response.Content.Headers.ContentLength ?? -1, expectedTotalBytes);
                        if (progress != null) onProgress?.Invoke(progress.Value);
                    }
                }
                // File.Move fails when the target exists, so an existing target is swapped with
                // File.Replace instead.
                if (File.Exists(destinationPath)) File.Replace(partialPath, destinationPath, null);
                else File.Move(partialPath, destinationPath);
                // 100 is reported only once the file is in place, since calculateDownloadProgress
                // stops at 99.
                onProgress?.Invoke(100);
                return true;
            }
            catch (Exception ex) {
                Helpers.log("NetworkClient.saveDownloadResponse() error: " + ex.Message, false);
                return false;
            }
            finally {
                // After success the .part file has already been renamed away, so this only removes
                // what a failed write left behind. A failed delete is ignored so it cannot change
                // the returned result.
                if (File.Exists(partialPath)) {
                    try { File.Delete(partialPath); } catch { }
                }
            }
        }

        /// <summary>
        /// Request timeout, too many requests, and the server and gateway errors 500, 502, 503 and
        /// 504 earn one retry in get; any other status is taken as the final answer.
        /// </summary>
        private static bool isTransientStatus(System.Net.HttpStatusCode statusCode) {
            int code = (int)statusCode;
            return code == 408 || code == 429 || code == 500 || code == 502 || code == 503 || code == 504;
        }

        /// <summary>
        /// The message gets an "Error: " prefix, so "Empty response" becomes "Error: Empty
        /// response". For types without IApiResponse, the result is just a new default instance.
        /// </summary>
        private static T buildFailure<T>(string errorMessage) where T : new()
        {
            T obj = new T();
            if (obj is IApiResponse api)
            {
                api.isSuccessful = false;
                api.message = "Error: " + errorMessage;
            }
            return obj;
        }
    }
}
