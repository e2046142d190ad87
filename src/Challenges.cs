/*
 * Tracks two daily challenges: slot 0 is drawn from the first part of a fixed catalog and slot 1
 * from the rest. Both are stored as JSON in PlayerPrefs under one deadline 24 hours ahead.
 * Initialize regenerates them when that deadline has passed or lies more than a day ahead, then
 * Load reads them into memory and draws their bars and labels. Game code reports events through
 * MakeProgress, which advances matching slots and pays XP and the completed-challenge count. When
 * both slots are done it also pays coins, gems and more XP. A once-per-second coroutine shows the
 * countdown and credits minutes played.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.UI;

public class Challenges : MonoBehaviour
{
    /// <summary>
    /// Serializable so JsonUtility can write and read its public fields when the active challenges
    /// are kept in PlayerPrefs.
    /// </summary>
    [Serializable]
    public class Challenge
    {
        public enum Type
        {
            WinXOnlineRaces,
            CompleteXOnlineRaces,
            CompleteXQuickRaces,
            WinXRacesWithYCar,
            UnlockXCars,
            PlayGameForXMinutes,
            InstallXUpgrades,
            XPerfectShifts,
            InstallXYUpgrades
        }

        public Type ChallengeType;
        public int RequiredCount;
        /// <summary>
        /// Car id or upgrade type name the challenge is limited to. It is null for challenges
        /// without a target, and MakeProgress treats null and empty the same.
        /// </summary>
        public string Target;
        public int Progress;

        /// <summary>
        /// Progress always starts at zero, so a catalog entry serialized by Generate is a fresh
        /// challenge.
        /// </summary>
        public Challenge(Type type,int X,string Y = null)
        {
            ChallengeType = type;
            RequiredCount = X;
            Target = Y;
            Progress = 0;
        }
    }

    /// <summary>
    /// Display templates: GetName replaces %1 with RequiredCount and %2 with the upper-cased
    /// Target.
    /// </summary>
    Dictionary<Challenge.Type, string> ChallengeNames = new Dictionary<Challenge.Type, string>()
    {
        { Challenge.Type.WinXOnlineRaces,"WIN %1 ONLINE RACES"},
        { Challenge.Type.CompleteXOnlineRaces,"COMPLETE %1 ONLINE RACES"},
        { Challenge.Type.CompleteXQuickRaces,"COMPLETE %1 QUICK RACES"},
        { Challenge.Type.WinXRacesWithYCar,"WIN %1 RACES WITH %2"},
        { Challenge.Type.UnlockXCars,"UNLOCK %1 CARS"},
        { Challenge.Type.PlayGameForXMinutes,"PLAY GAME FOR %1 MINUTES"},
        { Challenge.Type.InstallXUpgrades,"INSTALL %1 UPGRADES"},
        { Challenge.Type.XPerfectShifts,"%1 PERFECT SHIFTS"},
        { Challenge.Type.InstallXYUpgrades,"INSTALL %1 %2 UPGRADES"},
    };

    /// <summary>
    /// Catalog of 30 entries read by index in Generate. Indices 0 to 15 hold the online, quick-race
    /// and per-car win challenges, and 16 onward hold the unlock, play-time, upgrade and shift
    /// ones. Reordering entries changes which slot can draw them.
    /// </summary>
    static List<Challenge> ChallengeList = new List<Challenge>()
    {
        new Challenge(Challenge.Type.WinXOnlineRaces,5),
        new Challenge(Challenge.Type.WinXOnlineRaces,10),

        new Challenge(Challenge.Type.CompleteXOnlineRaces,5),
        new Challenge(Challenge.Type.CompleteXOnlineRaces,10),
        new Challenge(Challenge.Type.CompleteXOnlineRaces,15),
        new Challenge(Challenge.Type.CompleteXOnlineRaces,20),

        new Challenge(Challenge.Type.CompleteXQuickRaces,5),
        new Challenge(Challenge.Type.CompleteXQuickRaces,10),
        new Challenge(Challenge.Type.CompleteXQuickRaces,15),
        new Challenge(Challenge.Type.CompleteXQuickRaces,20),

        new Challenge(Challenge.Type.WinXRacesWithYCar,5,"D1.5 A/T"),
        new Challenge(Challenge.Type.WinXRacesWithYCar,5,"B1.6 E/F"),
        new Challenge(Challenge.Type.WinXRacesWithYCar,5,"J4.0 U/A"),
        new Challenge(Challenge.Type.WinXRacesWithYCar,5,"B1.8 E/F"),
        new Challenge(Challenge.Type.WinXRacesWithYCar,5,"J3.5 E/K"),
        new Challenge(Challenge.Type.WinXRacesWithYCar,5,"N3.7 N/A"),

        new Challenge(Challenge.Type.UnlockXCars,2),

        new Challenge(Challenge.Type.PlayGameForXMinutes,5),
        new Challenge(Challenge.Type.PlayGameForXMinutes,10),
        new Challenge(Challenge.Type.PlayGameForXMinutes,15),

        new Challenge(Challenge.Type.InstallXUpgrades,5),
        new Challenge(Challenge.Type.InstallXUpgrades,10),

        new Challenge(Challenge.Type.XPerfectShifts,10),
        new Challenge(Challenge.Type.XPerfectShifts,20),

        new Challenge(Challenge.Type.InstallXYUpgrades,5,UserData.Car.Item.ItemType.Turbo.ToString()),
        new Challenge(Challenge.Type.InstallXYUpgrades,5,UserData.Car.Item.ItemType.Engine.ToString()),
        new Challenge(Challenge.Type.InstallXYUpgrades,5,UserData.Car.Item.ItemType.Exhaust.ToString()),
        new Challenge(Challenge.Type.InstallXYUpgrades,5,UserData.Car.Item.ItemType.Ignition.ToString()),
        new Challenge(Challenge.Type.InstallXYUpgrades,5,UserData.Car.Item.ItemType.Intake.ToString()),
        new Challenge(Challenge.Type.InstallXYUpgrades,5,UserData.Car.Item.ItemType.Tires.ToString()),
    };

    /// <summary>
    /// Boundary index in the catalog: slot 0 draws from [0, 16) and slot 1 from [16, Count).
    /// </summary>
    const int split = 16;

    public Text ChallengesCompleted;

    /// <summary>
    /// Counts coroutine ticks toward the next minute of play and resets at 60.
    /// </summary>
    private int secondsPlayed;

    /// <summary>
    /// The two active challenges in memory. Slot order matches the Progress, ProgressText and
    /// ChallengeText arrays, which need at least two entries each.
    /// </summary>
    private Challenge[] _generated = new Challenge[2];

    public void UpdateCompleted()
    {
        ChallengesCompleted.text = UserData.User.Currencies.Find(x => x.Type == UserData.CurrencyTypes.Challenge).Amount.ToString();
    }

    public void Initialize()
    {
        // Time left until the stored deadline. With no saved date the default is the current time,
        // so the difference is at most zero and a first run generates challenges.
        TimeSpan timeLeft = DateTime.Parse(PlayerPrefs.GetString("lastdate",DateTime.Now.ToString())) - DateTime.Now;
        // Generate sets exactly 24 hours ahead, so a deadline further out than that also
        // regenerates. Only an expired deadline counts one more DaysAfter.
        if (timeLeft.TotalHours >= 24 || timeLeft.TotalSeconds <= 0)
        {
            Generate();
            if(timeLeft.TotalSeconds <= 0)
                UserData.User.AddCurrency(UserData.CurrencyTypes.DaysAfter, 1);
        }
        Load();

        StartCoroutine(Counter());
    }

    

    private void Generate()
    {
        PlayerPrefs.SetString("test", "test");
        var time = DateTime.Now;
        time = time.AddHours(24);
        // Deadline shared by both slots; Initialize and Counter parse it back with DateTime.Parse.
        PlayerPrefs.SetString("lastdate", time.ToString());

        for (int i = 0; i < 2; i++)
        {
            // The int overload of Random.Range excludes its upper bound, so i = 0 picks an index
            // from 0 to 15 and i = 1 picks one from 16 to 29.
            PlayerPrefs.SetString("challenge" + i, JsonUtility.ToJson(ChallengeList[UnityEngine.Random.Range(i == 0 ? 0 : (split), i == 0 ? split : ChallengeList.Count)]));
            PlayerPrefs.Save();
        }
    }

    private void SaveChallenges()
    {
        for (int i = 0; i < 2; i++)
        {
            // Writes the in-memory slots back so their Progress survives across sessions.
            PlayerPrefs.SetString("challenge" + i, JsonUtility.ToJson(_generated[i]));
            PlayerPrefs.Save();
        }
    }

    public Image[] Progress;

    public Text[] ProgressText;

    public Text[] ChallengeText;

    [SerializeField]
    private Text CounterText;

    private string deadline = "";

    /// <summary>
    /// With DontLoad true, the stored JSON is skipped and only the UI is redrawn from _generated,
    /// as MakeProgress does after changing it.
    /// </summary>
    public void Load(bool DontLoad = false)
    {
        for (int i = 0; i < 2; i++)
        {
            if (!DontLoad)
            {
                // If either slot is missing, both slots are regenerated and loaded by the nested
                // call. The break stops this pass from carrying on with the old loop state.
                if (String.IsNullOrEmpty(PlayerPrefs.GetString("challenge" + i)))
                {
                    Generate();
                    Load();
                    break;
                }
                _generated[i] = JsonUtility.FromJson<Challenge>(PlayerPrefs.GetString("challenge" + i));
            }
            // Fraction done: e.g. Progress 3 of RequiredCount 5 gives 0.6 and the label "%60".
            Progress[i].fillAmount = (float)_generated[i].Progress / _generated[i].RequiredCount;
            ProgressText[i].text = "%" + Mathf.RoundToInt(Progress[i].fillAmount * 100);
            ChallengeText[i].text = GetName(_generated[i]);
            int gold, diamond;
            // The shown reward depends only on the Level currency amount, the same lookup
            // MakeProgress uses when paying out.
            ChallengeCost.GetCost(UserData.User.Currencies.Find(x => x.Type == UserData.CurrencyTypes.Level).Amount, out gold, out diamond);
            ScreenManager.Instance.ChallengeCoinReward.text = gold.ToString();
            ScreenManager.Instance.ChallengeGemReward.text = diamond.ToString();
        }
    }

    string GetName(Challenge challenge)
    {
        // E.g. InstallXYUpgrades with count 5 and target Turbo gives "INSTALL 5 TURBO UPGRADES".
        string EndText = ChallengeNames[challenge.ChallengeType].Replace("%1", challenge.RequiredCount.ToString());
        if (challenge.Target != null)
        {
            EndText = EndText.Replace("%2", challenge.Target.ToString().ToUpper());
        }
        return EndText;
    }

    private IEnumerator Counter()
    {
        while (true)
        {
            yield return new WaitForSeconds(1);
            // The deadline is read once and cached for the rest of the coroutine's life.
            if (String.IsNullOrEmpty(deadline))
                deadline = PlayerPrefs.GetString("lastdate", DateTime.Now.ToString());
            TimeSpan timeLeft = DateTime.Parse(deadline) - DateTime.Now;
            if (CounterText.isActiveAndEnabled)
                CounterText.text = timeLeft.Hours + ":" + timeLeft.Minutes + "." + timeLeft.Seconds;

            // Counts only while this coroutine runs; every 60 ticks credits one minute to
            // PlayGameForXMinutes.
            secondsPlayed++;
            if (secondsPlayed == 60)
            {
                secondsPlayed = 0;
                MakeProgress(Challenge.Type.PlayGameForXMinutes, 1);
            }
        }
    }

    /// <summary>
    /// Each call advances every matching, unfinished slot by exactly one. A null target skips
    /// progress and only redraws.
    /// </summary>
    public void MakeProgress(Challenge.Type type, int count,string target = "")
    {
        if (target != null)
        {
            for (int i = 0; i < 2; i++)
            {
                if (_generated[i].RequiredCount > _generated[i].Progress && _generated[i].ChallengeType == type)
                {
                    // A slot without a target accepts any reported target; otherwise the two must
                    // be equal. E.g. an Engine report advances "INSTALL 5 ENGINE UPGRADES" but not
                    // the Turbo one.
                    if (String.IsNullOrEmpty(_generated[i].Target) || target == _generated[i].Target)
                    {
                        _generated[i].Progress++;
                        if (_generated[i].RequiredCount <= _generated[i].Progress)
                        {
                            UserData.User.AddCurrency(UserData.CurrencyTypes.XP, 50);
                            // Clamped so the bar stops at 100% and the finished slot no longer
                            // matches later calls.
                            _generated[i].Progress = _generated[i].RequiredCount;
                            UserData.User.Currencies.Find(x => x.Type == UserData.CurrencyTypes.Challenge).Amount++;
                            UpdateCompleted();
                            // The bonus is paid only when the other slot is also complete, so it
                            // comes from whichever slot finishes second.
                            if (_generated[i == 0 ? 1 : 0].RequiredCount <= _generated[i == 0 ? 1 : 0].Progress)
                            {
                                int gold, diamond;
                                ChallengeCost.GetCost(UserData.User.Currencies.Find(x => x.Type == UserData.CurrencyTypes.Level).Amount, out gold, out diamond);
                                UserData.User.AddCurrency(UserData.CurrencyTypes.Gold, gold);
                                UserData.User.AddCurrency(UserData.CurrencyTypes.Diamond, diamond);
                                UserData.User.AddCurrency(UserData.CurrencyTypes.XP, 100);
                                ScreenManager.Instance.OnNotifOk = null;
                                ScreenManager.Instance.ShowNotification("A GREAT JOB", "You have completed challenge \"" + GetName(_generated[i]) + "\". You have earned " + gold + " Coins & " + diamond + " Gems.");
                            }
                        }
                        // User currencies and challenge progress are both saved after any change
                        // to a slot.
                        Manager.Instance._UserData.Save();
                        SaveChallenges();
                    }
                }
            }
        }

        // Redraws from memory without reading PlayerPrefs.
        Load(true);
    }
}
