// Stand-in for the games service (UnityEngine.Social, UnityEngine.SocialPlatforms): sign-in
// succeeds for a local player; reported achievements and scores are kept in memory and listed
// when their UI is asked for.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Social
    {
        public static ISocialPlatform Active { get; set; } = new Local();
        public static ILocalUser localUser { get { return Active.localUser; } }
        public static void ShowAchievementsUI() { Active.ShowAchievementsUI(); }
        public static void ShowLeaderboardUI() { Active.ShowLeaderboardUI(); }
        public static IAchievement CreateAchievement() { return Active.CreateAchievement(); }
        public static ILeaderboard CreateLeaderboard() { return Active.CreateLeaderboard(); }
        public static void LoadAchievements(Action<IAchievement[]> callback) { Active.LoadAchievements(callback); }
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { Active.ReportProgress(achievementID, progress, callback); }
        public static void ReportScore(long score, string board, Action<bool> callback) { Active.ReportScore(score, board, callback); }
    }
}

namespace UnityEngine.SocialPlatforms
{
    /// <summary>
    /// Empty here; Unity's ILocalUser has authenticated, Authenticate, userName and more, so
    /// sign-in in this stub goes through ISocialPlatform.Authenticate.
    /// </summary>
    public interface ILocalUser { }
    public interface IAchievement { string id { get; set; } double percentCompleted { get; set; } }
    public interface ILeaderboard { string id { get; set; } }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void Authenticate(ILocalUser user, Action<bool> callback);
        void ShowAchievementsUI();
        void ShowLeaderboardUI();
        IAchievement CreateAchievement();
        ILeaderboard CreateLeaderboard();
        void LoadAchievements(Action<IAchievement[]> callback);
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void ReportScore(long score, string board, Action<bool> callback);
    }

    public class Local : ISocialPlatform
    {
        class User : ILocalUser { public bool authenticated; }
        class Achievement : IAchievement { public string id { get; set; } public double percentCompleted { get; set; } }
        class Leaderboard : ILeaderboard { public string id { get; set; } }

        readonly User user = new User();
        static readonly Dictionary<string, double> achievements = new Dictionary<string, double>();
        static readonly Dictionary<string, long> scores = new Dictionary<string, long>();

        public ILocalUser localUser { get { return user; } }
        /// <summary>
        /// The user passed in is ignored and sign-in always succeeds; the real services can fail.
        /// </summary>
        public void Authenticate(ILocalUser who, Action<bool> callback) { user.authenticated = true; callback?.Invoke(true); }
        public IAchievement CreateAchievement() { return new Achievement(); }
        public ILeaderboard CreateLeaderboard() { return new Leaderboard(); }

        public void LoadAchievements(Action<IAchievement[]> callback)
        {
            callback?.Invoke(achievements.Select(a => (IAchievement)new Achievement { id = a.Key, percentCompleted = a.Value }).ToArray());
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            achievements[achievementID] = progress;
            Debug.Log("Achievement reported: " + achievementID + " " + progress + "%");
            callback?.Invoke(user.authenticated);
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            scores[board] = score;
            Debug.Log("Score reported: " + board + " " + score);
            callback?.Invoke(user.authenticated);
        }

        public void ShowAchievementsUI()
        {
            Debug.Log("Achievements: " + string.Join(", ", achievements.Select(a => a.Key + " " + a.Value + "%")));
        }

        public void ShowLeaderboardUI()
        {
            Debug.Log("Leaderboards: " + string.Join(", ", scores.Select(s => s.Key + " " + s.Value)));
        }
    }
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
    /// <summary>
    /// Adds nothing to Local, so no Game Center connection is made and reports stay in memory.
    /// </summary>
    public class GameCenterPlatform : Local { }
}
