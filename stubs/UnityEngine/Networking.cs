// Stand-in for the game engine's web requests (UnityEngine.Networking): a path or file:// URL
// is read from disk; there is no network, so http(s) answers with an error.
using System.IO;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text { get; internal set; } = "";
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        /// <summary>
        /// Gives a blank 32 by 32 texture named after the url, without reading the file; Unity
        /// decodes the downloaded image.
        /// </summary>
        public static Texture2D GetContent(UnityWebRequest www) { return new Texture2D(32, 32) { name = www.url }; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : System.IDisposable
    {
        public string url { get; private set; }
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; private set; }

        public void Dispose() { }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest { url = uri, downloadHandler = new DownloadHandler() }; }

        /// <summary>
        /// Reads the file at once; Unity's request completes on later frames.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            string path = url.StartsWith("file://") ? url.Substring(7) : url;
            if (url.StartsWith("http://") || url.StartsWith("https://")) error = "Cannot resolve destination host";
            else if (!File.Exists(path)) error = "HTTP/1.1 404 Not Found";
            else downloadHandler.text = File.ReadAllText(path);
            return new UnityWebRequestAsyncOperation();
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri)
        {
            UnityWebRequest www = UnityWebRequest.Get(uri);
            return www;
        }
    }
}
