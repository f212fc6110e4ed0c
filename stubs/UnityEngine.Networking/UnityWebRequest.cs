// Stand-in for UnityEngine.Networking.UnityWebRequest: a form post done for real with HttpClient.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// The client gives up on every request after 30 seconds and then reports "Request
        /// timeout". Unity's default timeout is 0, which means no limit.
        /// </summary>
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        private UnityWebRequestAsyncOperation operation;

        public string url { get; private set; }
        public string method { get; private set; }
        public UploadHandler uploadHandler { get; private set; }
        public DownloadHandler downloadHandler { get; private set; } = new DownloadHandler();
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }

        /// <summary>
        /// A POST whose body is the fields, application/x-www-form-urlencoded.
        /// </summary>
        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            var body = new StringBuilder();
            foreach (var field in formFields)
            {
                if (body.Length > 0)
                {
                    body.Append('&');
                }
                body.Append(WebUtility.UrlEncode(field.Key)).Append('=').Append(WebUtility.UrlEncode(field.Value ?? ""));
            }
            return new UnityWebRequest
            {
                url = uri,
                method = "POST",
                uploadHandler = new UploadHandler(Encoding.UTF8.GetBytes(body.ToString()), "application/x-www-form-urlencoded"),
            };
        }

        /// <summary>
        /// Starts the request; the operation is done when the response (or the failure) is in.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // A second call returns the first operation here. Unity throws
            // InvalidOperationException for a request that was already sent.
            if (operation == null)
            {
                operation = new UnityWebRequestAsyncOperation(Task.Run(Send));
            }
            return operation;
        }

        /// <summary>
        /// Unity frees the request's native memory here; this one holds managed memory only.
        /// </summary>
        public void Dispose()
        {
        }

        private async Task Send()
        {
            try
            {
                using (var request = new HttpRequestMessage(new HttpMethod(method), url))
                {
                    if (uploadHandler != null)
                    {
                        request.Content = new ByteArrayContent(uploadHandler.data);
                        request.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
                    }
                    using (HttpResponseMessage response = await client.SendAsync(request).ConfigureAwait(false))
                    {
                        byte[] bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        downloadHandler = new DownloadHandler(bytes);
                        responseCode = (long)response.StatusCode;
                        if (responseCode >= 400)
                        {
                            isHttpError = true;
                            error = $"HTTP/{response.Version} {responseCode} {response.ReasonPhrase}";
                        }
                    }
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is InvalidOperationException || e is UriFormatException)
            {
                // No response: refused connection, unknown host, timeout or a malformed URL.
                isNetworkError = true;
                responseCode = 0;
                error = e is TaskCanceledException ? "Request timeout" : e.Message;
            }
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        private readonly Task task;

        internal UnityWebRequestAsyncOperation(Task task)
        {
            this.task = task;
        }

        public override bool isDone => task.IsCompleted;
    }

    public class UploadHandler
    {
        internal UploadHandler(byte[] data, string contentType)
        {
            this.data = data;
            this.contentType = contentType;
        }

        public byte[] data { get; }
        public string contentType { get; }
    }

    public class DownloadHandler
    {
        internal DownloadHandler(byte[] data = null)
        {
            this.data = data ?? new byte[0];
        }

        public byte[] data { get; }
        public string text => Encoding.UTF8.GetString(data);
    }
}
