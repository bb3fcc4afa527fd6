// Stand-in for the Unity engine: web requests. A form post goes through .NET's HttpClient; isDone
// turns true no sooner than the frame after the answer came.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }

        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text { get; internal set; }
    }

    public class UnityWebRequest
    {
        private static readonly HttpClient client = new HttpClient();
        private static readonly List<UnityWebRequest> pending = new List<UnityWebRequest>();

        private readonly string url;
        private readonly WWWForm form;
        private readonly CancellationTokenSource cancel = new CancellationTokenSource();
        private Task<HttpResponseMessage> task;
        private int arrivedFrame = -1;
        private bool aborted;
        private long status;

        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        private UnityWebRequest(string url, WWWForm form)
        {
            this.url = url;
            this.form = form;
        }

        public static UnityWebRequest Post(string uri, WWWForm formData) { return new UnityWebRequest(uri, formData); }

        /// <summary>
        /// Returns nothing, unlike Unity's Send, which returns an AsyncOperation to yield on.
        /// </summary>
        public void Send()
        {
            task = client.PostAsync(url, new FormUrlEncodedContent(form.fields), cancel.Token);
            pending.Add(this);
        }

        public bool isDone { get { return aborted || (arrivedFrame >= 0 && Host.frameCount > arrivedFrame); } }

        public bool isNetworkError { get { return isDone && error != null && status == 0; } }

        public bool isHttpError { get { return isDone && status >= 400; } }

        public void Abort()
        {
            if (isDone) return;
            aborted = true;
            error = "Request aborted";
            cancel.Cancel();
            pending.Remove(this);
        }

        internal static void reset()
        {
            foreach (UnityWebRequest r in pending.ToArray()) r.Abort();
        }

        // Called at the start of each frame: an answer that has come is taken in.
        internal static void poll()
        {
            foreach (UnityWebRequest r in pending.ToArray())
            {
                if (!r.task.IsCompleted) continue;
                pending.Remove(r);
                r.arrivedFrame = Host.frameCount;
                if (r.task.IsCompletedSuccessfully)
                {
                    HttpResponseMessage res = r.task.Result;
                    r.status = (long)res.StatusCode;
                    r.downloadHandler.text = res.Content.ReadAsStringAsync().Result;
                    if (r.status >= 400) r.error = "HTTP/1.1 " + r.status + " " + res.ReasonPhrase;
                }
                else
                {
                    r.error = r.task.Exception?.GetBaseException().Message ?? "Cannot connect to destination host";
                }
            }
        }
    }
}
