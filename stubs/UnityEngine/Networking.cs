// Stands in for the Unity engine's UnityEngine.Networking web requests: there is no network here, so a
// request is done at once with an error (a plain stand-in that lets the scripts run off the engine).
using System;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public UnityWebRequest(string url) { this.url = url; downloadHandler = new DownloadHandler(); }

        public string url { get; private set; }
        public DownloadHandler downloadHandler { get; protected set; }
        public bool isDone { get { return true; } }
        public bool isNetworkError { get { return true; } }
        public string error { get { return "Cannot resolve destination host"; } }

        public AsyncOperation Send() { return new AsyncOperation(); }

        public void Dispose() { }
    }

    public class DownloadHandler
    {
        public string text { get { return ""; } }
    }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        public static AssetBundle GetContent(UnityWebRequest www) { return null; }
    }

    public static class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri, uint crc) { return new UnityWebRequest(uri); }

        public static UnityWebRequest GetAssetBundle(string uri, Hash128 hash, uint crc) { return new UnityWebRequest(uri); }
    }
}
