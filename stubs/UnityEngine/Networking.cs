// Stand-in for the Unity engine (UnityEngine.Networking): a web request that downloads over HTTP.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Fetches the URL with a shared HttpClient on a thread-pool task, so isDone can turn true at
    /// any moment between frames, whereas Unity updates a request's state on the main thread.
    /// </summary>
    public class DownloadHandler
    {
        public byte[] data;
    }

    public class UnityWebRequest : IDisposable
    {
        static HttpClient client = new HttpClient();
        System.Threading.CancellationTokenSource cancel = new System.Threading.CancellationTokenSource();
        public string url;
        public string error;
        public DownloadHandler downloadHandler = new DownloadHandler();
        Task task;

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest { url = uri };
        }

        public bool isDone
        {
            get { return task != null && task.IsCompleted; }
        }

        /// <summary>Done when the download has ended; error is set when it failed.</summary>
        public WebRequestOperation SendWebRequest()
        {
            task = Task.Run(async () =>
            {
                try
                {
                    HttpResponseMessage res = await client.GetAsync(url, cancel.Token);
                    if (!res.IsSuccessStatusCode)
                        error = "HTTP/1.1 " + (int)res.StatusCode + " " + res.ReasonPhrase;
                    else
                        downloadHandler.data = await res.Content.ReadAsByteArrayAsync();
                }
                catch (Exception e)
                {
                    error = e.Message;
                }
            });
            return new WebRequestOperation { request = this };
        }

        /// <summary>Aborts the download if it is still running.</summary>
        public void Dispose()
        {
            cancel.Cancel();
        }
    }

    public class WebRequestOperation : AsyncOperation
    {
        internal UnityWebRequest request;

        public override bool isDone
        {
            get { return request.isDone; }
        }
    }
}
