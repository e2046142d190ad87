/*
 * Counts achievement progress locally, saving it as JSON in PlayerPrefs, and reports completed
 * achievements and leaderboard scores through Unity's Social API with Google Play Games as the
 * active platform. Start waits for user data, loads the saved counts, wires the two buttons and
 * signs in; LoginResult then hides the asset-loading panel and, on success, registers the ids.
 * Callers raise counts with IncreaseAchievement or IncreaseMultipleAchievement, which report once
 * a count reaches the number in the type's name, and submit scores with AddRecord. Report results
 * are appended to the static message text.
 */
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;
using System.Text.RegularExpressions;

public class SocialInterface : MonoBehaviour
{
    /// <summary>
    /// Null until Start has loaded it; IncreaseAchievement called before then throws.
    /// </summary>
    static UserAchievements userAchievements;

    public enum AchievementTypes
    {
        Win1stRace,
        Win5Races,
        Win10Races,
        Win1stOnlineRace,
        Win5OnlineRaces,
        Win10OnlineRaces,
        Unlock5Cars,
        Unlock10Cars,
        Unlock20Cars,
        B16EFOnlineWinsx5,
        B17DAOnlineWinsx5,
        B18EGOnlineWinsx5,
        C35NAOnlineWinsx5,
        D16EGOnlineRacesx5,
        F22APRaceWinsx5,
        H22EJRaceWinsx5,
        J35UAWinsx5,
        J37CGWinsx5,
        J40UAOnlineRacesx5,
        K20EFOnlineRacesx5,
        K23FKOnlineRacesx5,
        K24EPOnlineWinsx5,
        K24FKRaceWinsx5,
        L15ZFOnlineRacesx5,
        N37NAOnlineRacesx5,

        /// <summary>
        /// Must stay last: its value is the number of achievement types and bounds the loop in
        /// IncreaseMultipleAchievement.
        /// </summary>
        Count
    }

    /// <summary>
    /// LoginResult walks this map by casting 0..Count-1 to the enum, so keys must be contiguous
    /// from the first type; ProgressAchievement needs an entry for any type it reports.
    /// </summary>
    public static Dictionary<AchievementTypes, string> Achievements = new Dictionary<AchievementTypes, string>()
    {
        { AchievementTypes.Win1stRace, "ACHIEVEMENT_ID_WIN_1ST_RACE" },
        { AchievementTypes.Win5Races, "ACHIEVEMENT_ID_WIN_5_RACES" },
        { AchievementTypes.Win10Races, "ACHIEVEMENT_ID_WIN_10_RACES" },
        { AchievementTypes.Win1stOnlineRace, "ACHIEVEMENT_ID_WIN_1ST_ONLINE_RACE" },
        { AchievementTypes.Win5OnlineRaces, "ACHIEVEMENT_ID_WIN_5_ONLINE_RACES" },
        { AchievementTypes.Win10OnlineRaces, "ACHIEVEMENT_ID_WIN_10_ONLINE_RACES" },
        { AchievementTypes.Unlock5Cars, "ACHIEVEMENT_ID_UNLOCK_5_CARS" },
        { AchievementTypes.Unlock10Cars, "ACHIEVEMENT_ID_UNLOCK_10_CARS" },
        { AchievementTypes.Unlock20Cars, "ACHIEVEMENT_ID_UNLOCK_20_CARS" },
        { AchievementTypes.B16EFOnlineWinsx5, "ACHIEVEMENT_ID_B16EF_ONLINE_WINS_X_5" },
        { AchievementTypes.B17DAOnlineWinsx5, "ACHIEVEMENT_ID_B17DA_ONLINE_WINS_X_5" },
        { AchievementTypes.B18EGOnlineWinsx5, "ACHIEVEMENT_ID_B18EG_ONLINE_WINS_X_5" },
        { AchievementTypes.C35NAOnlineWinsx5, "ACHIEVEMENT_ID_C35NA_ONLINE_WINS_X_5" },
        { AchievementTypes.D16EGOnlineRacesx5, "ACHIEVEMENT_ID_D16EG_ONLINE_RACES_X_5" },
        { AchievementTypes.F22APRaceWinsx5, "ACHIEVEMENT_ID_F22AP_RACE_WINS_X_5" },
        { AchievementTypes.H22EJRaceWinsx5, "ACHIEVEMENT_ID_H22EJ_RACE_WINS_X_5" },
        { AchievementTypes.J35UAWinsx5, "ACHIEVEMENT_ID_J35UA_WINS_X_5" },
        { AchievementTypes.J37CGWinsx5, "ACHIEVEMENT_ID_J37CG_WINS_X_5" },
        { AchievementTypes.J40UAOnlineRacesx5, "ACHIEVEMENT_ID_J40UA_ONLINE_RACES_X_5" },
        { AchievementTypes.K20EFOnlineRacesx5, "ACHIEVEMENT_ID_K20EF_ONLINE_RACES_X_5" },
        { AchievementTypes.K23FKOnlineRacesx5, "ACHIEVEMENT_ID_K23FK_ONLINE_RACES_X_5" },
        { AchievementTypes.K24EPOnlineWinsx5, "ACHIEVEMENT_ID_K24EP_ONLINE_WINS_X_5" },
        { AchievementTypes.K24FKRaceWinsx5, "ACHIEVEMENT_ID_K24FK_RACE_WINS_X_5" },
        { AchievementTypes.L15ZFOnlineRacesx5, "ACHIEVEMENT_ID_L15ZF_ONLINE_RACES_X_5" },
        { AchievementTypes.N37NAOnlineRacesx5, "ACHIEVEMENT_ID_N37NA_ONLINE_RACES_X_5" },
    };

    /// <summary>
    /// Same contiguous-key rule as Achievements, walked in LoginResult.
    /// </summary>
    public static Dictionary<LeaderboardTypes, string> Leaderboards = new Dictionary<LeaderboardTypes, string>()
    {
        { LeaderboardTypes.RacesWon, "LEADERBOARD_ID_RACES_WON" },
        { LeaderboardTypes.OnlineRacesWon, "LEADERBOARD_ID_ONLINE_RACES_WON" },
        { LeaderboardTypes.CarsUnlocked, "LEADERBOARD_ID_CARS_UNLOCKED" }
    };

    [SerializeField]
    private Button button_achievements;
    [SerializeField]
    private Button button_leaderboards;

    /// <summary>
    /// Text log of login and report results, only ever appended to in this class.
    /// </summary>
    static string message = "";

    #region Achi

    [System.Serializable]
    public class UserAchievements
    {
        public List<Achievement> saved = new List<Achievement>();
    }

    [System.Serializable]
    public class Achievement
    {
        public AchievementTypes type;
        public int count;
    }

    /// <summary>
    /// Increases every achievement whose name contains all the given parts, skipping names
    /// longer than maxLength when it is nonzero and names containing notInclude.
    /// </summary>
    public static void IncreaseMultipleAchievement(string[] parts, string notInclude = "", int maxLength = 0)
    {
        // With parts {"Win"}, notInclude "" and maxLength 10, only Win1stRace, Win5Races and
        // Win10Races pass, since every other name containing Win is longer than 10.
        for (int i = 0; i < (int)AchievementTypes.Count; i++)
        {
            // An empty parts array filters nothing, so every type is a candidate.
            if (parts.Length > 0)
            {
                bool isToSkip = false;
                // Contains is ordinal and case-sensitive; {"Online", "Wins"} matches only the five
                // OnlineWinsx5 types, because "Win5OnlineRaces" lacks "Wins".
                foreach (string part in parts)
                {
                    if (!((AchievementTypes)i).ToString().Contains(part))
                    {
                        isToSkip = true;
                    }
                }
                if (isToSkip)
                {
                    continue;
                }
            }
            
            if (maxLength != 0)
            {
                if (((AchievementTypes)i).ToString().Length > maxLength)
                {
                    continue;
                }
            }

            if (!string.IsNullOrEmpty(notInclude))
            {
                if (((AchievementTypes)i).ToString().Contains(notInclude))
                {
                    continue;
                }
            }
            IncreaseAchievement((AchievementTypes)i);
        }
    }

    public static void IncreaseAchievement(AchievementTypes _type)
    {
        Debug.Log("" + _type);
        // A type seen for the first time gets a new entry starting at 0, so its first call leaves
        // count 1.
        Achievement target = userAchievements.saved.Find(x => x.type == _type);
        if(target == null)
        {
            target = new Achievement() { type = _type };
            userAchievements.saved.Add(target);
        }
        target.count++;

        // The goal is the last number in the enum name: Win10Races reaches 10, B16EFOnlineWinsx5
        // reaches 5. The name must contain digits or int.Parse throws. The report is sent again on
        // each count past the goal, so one that failed is retried.
        if(int.Parse(Regex.Match(target.type.ToString(), @"\d+", RegexOptions.RightToLeft).Value) <= target.count)
        {
            ProgressAchievement(target.type);
        }
        // Every call rewrites the whole list under "achievements", the key Start reads back.
        PlayerPrefs.SetString("achievements", JsonUtility.ToJson(userAchievements));
    }

    #endregion

    IEnumerator Start()
    {
        while(!UserData.IsLoaded)
        {
            // Polls every 0.5 s until user data has loaded.
            yield return new WaitForSeconds(0.5f);
        }

        // With nothing saved, the "{}" default is parsed, so no counts carry over.
        userAchievements = JsonUtility.FromJson<UserAchievements>(PlayerPrefs.GetString("achievements", "{}"));

        button_achievements.onClick.AddListener(() => { Social.ShowAchievementsUI(); });
        button_leaderboards.onClick.AddListener(() => { Social.ShowLeaderboardUI(); });

        // Activate makes Play Games the platform behind Social.Active, which Authenticate and the
        // Social calls below go through.
        PlayGamesPlatform.Activate();
        PlayGamesPlatform.InitializeInstance(new PlayGamesClientConfiguration.Builder().EnableSavedGames().Build());

        while (!UserData.IsLoaded)
        {
            yield return new WaitForSeconds(0.5f);
        }

        message += "LoggingIn";
        // The outcome arrives in LoginResult, which runs whether sign-in succeeds or fails.
        Social.Active.Authenticate(Social.localUser, LoginResult);
    }

    private void LoginResult(bool result)
    {
        Debug.Log("LoginResult (): " + result);
        ScreenManager.Instance.PanelAssetLoad.SetActive(false);
        // First-start handling and hiding the loading panel happen before the result check, so a
        // failed sign-in still lets the game begin.
        if (UserData.firstStart)
        {
            UserData.IsTutorial = true;
            Manager.Instance.StartGame(true);
        }

        if (!result)
        {
            return;
        }

        // Only after a successful sign-in are achievement and leaderboard objects created for each
        // id and the achievement list loaded.
        for ( int i = 0; i < Achievements.Count; i ++ )
        {
            Social.CreateAchievement().id = Achievements[(AchievementTypes)i];
        }
        for (int i = 0; i < Leaderboards.Count; i++)
        {
            Social.CreateLeaderboard().id = Leaderboards[(LeaderboardTypes)i];
        }
        Social.LoadAchievements(GetAchi);
    }

    private void GetAchi(IAchievement[] achievements)
    {

    }

    public static void ProgressAchievement(AchievementTypes type)
    {
        // Progress 100.0 marks the achievement fully complete; AchiResult logs whether the report
        // succeeded.
        message += "Open achievement: " + Achievements[type] + " with " + 100 + "\r\n";
        Social.ReportProgress(Achievements[type], 100.0, AchiResult);
    }

    private static void AchiResult(bool value)
    {
        message += "Achievement result: " + value + "\r\n";
    }

    public static void AddRecord(LeaderboardTypes type, long val)
    {
        // Zero or negative scores are dropped without contacting the leaderboard.
        if (val <= 0)
            return;

        message += "Adding score to " + type + " " + Leaderboards[type] + "\r\n";
        // BoardResult appends the success flag to message.
        Social.ReportScore(val, Leaderboards[type], BoardResult);
    }

    public enum LeaderboardTypes { RacesWon, OnlineRacesWon, CarsUnlocked }

    private static void BoardResult(bool value)
    {
        message += "Leaderboard result: " + value + "\r\n";
    }

    [SerializeField]
    private GUISkin skin;
}
