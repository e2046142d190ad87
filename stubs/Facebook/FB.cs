// Stand-in for the Facebook SDK (Facebook.Unity): login signs in the local account named by
// FB_USER_ID and FB_USER_NAME in the environment; with none set the login is cancelled. The
// graph call "/me?fields=id,name" answers that account's id and name.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        string Error { get; }
        string RawResult { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }
    public interface ILoginResult : IResult { }
    public interface IGraphResult : IResult { }

    class Result : ILoginResult, IGraphResult
    {
        public string Error { get; set; }
        public string RawResult { get; set; } = "";
        public IDictionary<string, object> ResultDictionary { get; set; } = new Dictionary<string, object>();
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }
        public string UserId { get; internal set; }
        public string Name { get; internal set; }
        public IEnumerable<string> Permissions { get; internal set; }
    }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            string id = Environment.GetEnvironmentVariable("FB_USER_ID"), name = Environment.GetEnvironmentVariable("FB_USER_NAME");
            var result = new Result();
            if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(name))
                AccessToken.CurrentAccessToken = new AccessToken { UserId = id, Name = name, Permissions = new List<string>(permissions) };
            callback?.Invoke(result);
        }

        public static void LogOut() { AccessToken.CurrentAccessToken = null; }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            var result = new Result();
            AccessToken token = AccessToken.CurrentAccessToken;
            // Unlike the SDK, which sends the query to the Graph API, any query starting with /me
            // is answered here from the stored token, whatever fields it asks for, and every other
            // query fails.
            if (token == null || !query.StartsWith("/me"))
                result.Error = "Graph request failed: " + query;
            else
            {
                result.ResultDictionary["id"] = token.UserId;
                result.ResultDictionary["name"] = token.Name;
                result.RawResult = "{\"id\":\"" + token.UserId + "\",\"name\":\"" + token.Name + "\"}";
            }
            callback?.Invoke(result);
        }

        /// <summary>
        /// Does nothing here, whereas the SDK logs an app-activation event.
        /// </summary>
        public static void ActivateApp() { }
    }
}
