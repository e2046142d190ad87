// Stand-in for the ad service (UnityEngine.Advertisements, UnityEngine.Monetization): ads are
// always ready, a rewarded video "plays" and reports Finished, and the banner only records
// whether it is shown.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        static bool initialized;
        public static void Initialize(string gameId, bool testMode) { initialized = true; }
        public static bool IsReady(string placementId) { return initialized; }

        public static void Show(string placementId, ShowOptions options)
        {
            Debug.Log("Video played: " + placementId);
            options?.resultCallback?.Invoke(ShowResult.Finished);
        }

        public static class Banner
        {
            public static bool isShown { get; private set; }
            public static void Show(string placementId) { isShown = true; Debug.Log("Banner shown: " + placementId); }
            public static void Hide(bool destroy = false) { isShown = false; Debug.Log("Banner hidden"); }
        }
    }
}

namespace UnityEngine.Monetization
{
    public static class Monetization
    {
        public static void Initialize(string gameId, bool testMode) { }
    }
}
