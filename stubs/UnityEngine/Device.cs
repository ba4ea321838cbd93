// Stand-in for UnityEngine's Input.location (a location device whose state the host sets) and for
// UnityEngine.Networking's UnityWebRequest, which does real HTTP through HttpClient.
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public enum LocationServiceStatus
    {
        Stopped,
        Initializing,
        Running,
        Failed
    }

    public struct LocationInfo
    {
        public float latitude { get; internal set; }
        public float longitude { get; internal set; }
        public float altitude { get; internal set; }
        public float horizontalAccuracy { get; internal set; }
        public double timestamp { get; internal set; }
    }

    public class LocationService
    {
        bool enabledByUser, fails, running;
        float startSeconds, startedAt;
        LocationInfo position;

        /// <summary>
        /// The host's part: the device. Once started it initializes for startSeconds, then runs at
        /// that position, or fails.
        /// </summary>
        public void SetDevice(bool enabledByUser, float startSeconds, bool fails, float latitude, float longitude)
        {
            this.enabledByUser = enabledByUser;
            this.startSeconds = startSeconds;
            this.fails = fails;
            // Here altitude stays 0 and horizontalAccuracy is fixed at 10, whatever a real device
            // would report.
            position = new LocationInfo { latitude = latitude, longitude = longitude, horizontalAccuracy = 10 };
        }

        public bool isEnabledByUser
        {
            get { return enabledByUser; }
        }

        public LocationServiceStatus status
        {
            get
            {
                if (!running)
                {
                    return LocationServiceStatus.Stopped;
                }
                if (Time.time - startedAt < startSeconds)
                {
                    return LocationServiceStatus.Initializing;
                }
                return fails ? LocationServiceStatus.Failed : LocationServiceStatus.Running;
            }
        }

        public LocationInfo lastData
        {
            get
            {
                var data = status == LocationServiceStatus.Running ? position : default(LocationInfo);
                // Here the timestamp is the moment of reading, even when the service is not
                // running; Unity gives the time of the last location update.
                data.timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0;
                return data;
            }
        }

        public void Start()
        {
            if (enabledByUser && !running)
            {
                running = true;
                startedAt = Time.time;
            }
        }

        public void Stop()
        {
            running = false;
        }
    }

    public static class Input
    {
        public static LocationService location { get; internal set; } = new LocationService();
    }

    /// <summary>
    /// Done in a frame of the main thread, where completed is raised.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> onCompleted;

        public bool isDone { get; private set; }

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone)
                {
                    value(this);
                }
                else
                {
                    onCompleted += value;
                }
            }
            remove { onCompleted -= value; }
        }

        internal void Finish()
        {
            isDone = true;
            onCompleted?.Invoke(this);
        }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; }

        public string text
        {
            get { return data == null ? null : System.Text.Encoding.UTF8.GetString(data); }
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient client = new HttpClient();

        public string url { get; set; }
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest { url = uri };
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation();
            var mainThread = SynchronizationContext.Current;
            Fetch().ContinueWith(_ =>
            {
                // Without a context, the operation finishes on the thread-pool thread that ran the
                // fetch; in Unity, completion is always raised on the main thread.
                if (mainThread == null)
                {
                    operation.Finish();
                }
                else
                {
                    mainThread.Post(o => operation.Finish(), null);
                }
            });
            return operation;
        }

        async Task Fetch()
        {
            try
            {
                var uri = new Uri(url);
                if (uri.IsFile)
                {
                    downloadHandler.data = await File.ReadAllBytesAsync(uri.LocalPath);
                    responseCode = 200;
                    return;
                }
                using (var response = await client.GetAsync(uri))
                {
                    responseCode = (long)response.StatusCode;
                    downloadHandler.data = await response.Content.ReadAsByteArrayAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        isHttpError = true;
                        error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                isNetworkError = true;
                error = e.Message;
            }
        }

        public void Dispose()
        {
            downloadHandler = null;
        }
    }
}
