/*
 * Holds the player's saved profile as one serializable object reached through the static User:
 * owned cars with per-part levels, currency balances, race records and offer state. Load reads it
 * from PlayerPrefs as JSON and replaces data saved below ReqVersion. It seeds a first car and
 * starting balances for an empty profile, then hooks currency changes to the screen and starts
 * challenges, ads and career. AddCurrency changes a balance, notifies listeners, handles level-ups
 * from XP and saves. CheckTenMatch waits for the menu, then may show a remove-ads prompt and a
 * rotating ten-race offer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class UserData
{
    /// <summary>
    /// These race counters are saved with the profile; CheckTenMatch reads CompletedAll for its
    /// remove-ads and ten-race checks.
    /// </summary>
    [Serializable]
    public class Records
    {
        public int CompletedAll;
        public int CompletedOnline;
        public int Won;
        public int Lose;
        public int LoseOnline;
        public int WonOnline;
        public int Career;
    }

    /// <summary>
    /// Count equals the number of real types; Load loops up to it so that every type gets a balance
    /// entry.
    /// </summary>
    public enum CurrencyTypes
    {
        Gold,
        Diamond,
        Challenge,
        Level,
        XP,
        DaysAfter,
        Videos,
        Count
    }

    [Serializable]
    public class Currency
    {
        public CurrencyTypes Type;
        public int Amount;

        public Currency(CurrencyTypes _type, int _amount)
        {
            Type = _type;
            Amount = _amount;
        }
    }

    [Serializable]
    public class VideoObject
    {
        public string Id;
        public int Value;
    }

    /// <summary>
    /// Each XP gain is multiplied by this and rounded; at 1 the amount is unchanged.
    /// </summary>
    public const float XPMod = 1f;
    /// <summary>
    /// Load replaces a saved profile whose Version is below this. A missing save parses from an
    /// empty object with Version 0, so it also starts fresh.
    /// </summary>
    public const int ReqVersion = 2;
    public int Version;

    [Serializable]
    public class Car
    {
        public string CarId;

        [Serializable]
        public class Item
        {
            public ItemType Type;
            /// <summary>
            /// Levels run from 1 to 7, and Progress turns them into a fill fraction; for example,
            /// level 3 gives 3/7 ≈ 0.43.
            /// </summary>
            public int Level = 1;

            public enum ItemType
            {
                Intake,
                Engine,
                Exhaust,
                Turbo,
                Tires,
                Ignition,
                Last
            }

            public float Progress => Level / 7f;

            /// <summary>
            /// At level 6 or below this adds one, saves and returns true. At level 7 it changes
            /// nothing and returns false, which UpgradeItem relies on to skip charging.
            /// </summary>
            public bool IncreaseLevel()
            {
                if (Level <= 6)
                {
                    ++Level;
                    Level = Mathf.Clamp(Level, 1, 7);
                    UserData.User.Save();
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// There is one item per part, in the order Upgrades uses for its price table and rows;
        /// ItemType.Last has no item.
        /// </summary>
        public Item[] Items = new Item[]
        {
            new Item(){Type = Item.ItemType.Intake},
            new Item(){Type = Item.ItemType.Ignition},
            new Item(){Type = Item.ItemType.Exhaust},
            new Item(){Type = Item.ItemType.Turbo},
            new Item(){Type = Item.ItemType.Tires},
            new Item(){Type = Item.ItemType.Engine}
        };

        public Car(string Id)
        {
            CarId = Id;
        }

        /// <summary>
        /// Returns the level of the first item with the given type, or 1 when the car has no item
        /// of that type.
        /// </summary>
        public int GetLevel(Item.ItemType type)
        {
            foreach (Item item in Items)
            {
                if (item.Type == type)
                {
                    return item.Level;
                }
            }
            return 1;
        }

        public int TotalUpgrade()
        {
            int num = 0;
            foreach (Item item in Items)
            {
                // Counts the levels gained above 1, with Turbo levels worth double; for example,
                // Intake at 3 and Turbo at 2 give 2 + 2 = 4.
                num += (item.Level - 1) * (item.Type == Item.ItemType.Turbo ? 2 : 1);
            }
            return num;
        }
    }

    public List<Car> CarList = new List<Car>();

    /// <summary>
    /// This is the offer type shown on a tenth completed race; it is saved with the profile and
    /// CheckTenMatch rotates it.
    /// </summary>
    [Serializable]
    public enum TenMatchType
    {
        Coin,
        Gem,
        VideoAd,
        Count
    }

    public int CurrentCar;
    public Records _Records = new Records();
    public List<VideoObject> videoObjects = new List<VideoObject>();
    /// <summary>
    /// Level starts at 1, so NextLevel begins at 100. Types not listed, such as Videos, get an
    /// entry the first time AddCurrency touches them.
    /// </summary>
    public List<Currency> Currencies = new List<Currency>(7)
                                 {
                                    new Currency(CurrencyTypes.Diamond, 0),
                                    new Currency(CurrencyTypes.Gold, 0),
                                    new Currency(CurrencyTypes.Challenge, 0),
                                    new Currency(CurrencyTypes.XP, 0),
                                    new Currency(CurrencyTypes.Level, 1),
                                    new Currency(CurrencyTypes.DaysAfter, 0),
                                 };
    public bool HasPurchasedTheGame;

    /// <summary>
    /// Save serializes this static instance, whichever instance it is called on.
    /// </summary>
    public static UserData User;

    public static int[] Blocker = new int[2];
    public static int CurrentRaces;

    /// <summary>
    /// NonSerialized keeps the listener out of the JSON; Load attaches the screen's handler after
    /// the profile is read.
    /// </summary>
    [NonSerialized] public Action<CurrencyTypes, int> OnCurrencyUpdate;

    public static bool IsTutorial;
    public static bool IsLoaded = false;

    public static bool firstStart = false;

    public TenMatchType _TenMatchType;
    /// <summary>
    /// Creates a zero entry if the type is missing, then adds the amount, scaled for XP, and
    /// reports the new balance to any listener. Negative amounts are how costs are charged.
    /// </summary>
    public void AddCurrency(CurrencyTypes type, int amount)
    {
        if (Currencies.Find(x => x.Type == type) == null)
            Currencies.Add(new Currency(type, 0));
        if (type == CurrencyTypes.XP)
            amount = Mathf.RoundToInt(amount * XPMod);
        Currencies.Find(x => x.Type == type).Amount += amount;
        if (OnCurrencyUpdate != null)
            OnCurrencyUpdate(type, Currencies.Find(x => x.Type == type).Amount);
        // Levels up when XP goes strictly above NextLevel. For example, at level 1 the threshold
        // is 100, so reaching 101 XP raises the level to 2, and the XP is reset to 0 rather than
        // carried over.
        if (type == CurrencyTypes.XP && Currencies.Find(x => x.Type == type).Amount > NextLevel)
        {
            AddCurrency(CurrencyTypes.Level, 1);
            // Car 0's AI skill drops by 500 per player level down to a floor of 320: level 2 gives
            // 320 + 500 = 820, and level 3 and above give 320.
            Manager.Instance.Cars[0].AISkill = 320 + Mathf.Max(1500 - Currencies.Find(x => x.Type == CurrencyTypes.Level).Amount * 500, 0);
            ScreenManager.Instance.OnNotifOk = null;
            ScreenManager.Instance.ShowNotification("LEVEL UP", "You have leveled up. Your Payouts have increased. Keep up the good work.");
            Currencies.Find(x => x.Type == type).Amount = 0;
            // Adding zero XP after the reset pushes the new 0 balance to listeners and saves; 0
            // cannot pass the threshold, so this does not recurse further.
            AddCurrency(CurrencyTypes.XP, 0);
            Manager.Instance._Challenges.Load(true);
        }
        User.Save();
    }

    /// <summary>
    /// Computes Level^1.5 × 100, so level 1 needs 100 XP and level 4 needs 800.
    /// </summary>
    public float NextLevel => Mathf.Pow(Currencies.Find(x => x.Type == CurrencyTypes.Level).Amount, 1.5f) * 100f;

    public void Load()
    {
        AudioSource.PlayClipAtPoint(SoundManager.Instance.OpeningSound, Camera.main.transform.position, SoundManager.CurrentSoundVolume);
        // With no saved string, an empty JSON object is parsed instead.
        User = JsonUtility.FromJson<UserData>(PlayerPrefs.GetString("uData", "{}"));
        if (User.Version < ReqVersion)
        {
            User = new UserData();
            User.Version = ReqVersion;
        }

        // An empty car list marks a new profile, which gets the first car, 1000 gold and 25
        // diamonds. No listener is attached yet, so these calls only change balances and save.
        if (User.CarList.Count == 0)
        {
            User.CarList.Add(new Car("D1.5 A/T"));
            User.AddCurrency(CurrencyTypes.Gold, 1000);
            User.AddCurrency(CurrencyTypes.Diamond, 25);
            firstStart = true;
        }
        // Keeps the completed-race count at load time; CheckTenMatch measures the races since this
        // point.
        CurrentRaces = User._Records.CompletedAll;
        UpdateUserCar();
        Manager.Instance._Challenges.Initialize();
        Manager.Instance._Challenges.UpdateCompleted();
        User.OnCurrencyUpdate += ScreenManager.Instance.OnCurrencyUpdate;
        // Once the screen is listening, adding zero to every type up to Count creates any missing
        // entries and pushes each balance to the screen. An XP balance already over the threshold
        // levels up here.
        for (int index = 0; index < (int)CurrencyTypes.Count; ++index)
        {
            User.AddCurrency((CurrencyTypes)index, 0);
        }
        Advertisements.Instance.Updater();
        ScreenManager.Instance.UpdateOnlineRecord();
        Career.Initialize();
    }

    /// <summary>
    /// Loads the current car's id into the screen's UserCar through a ref parameter.
    /// </summary>
    public void UpdateUserCar()
    {
        Manager.Instance._CarData.LoadCar(ref ScreenManager.Instance.UserCar, User.CarList[User.CurrentCar].CarId);
    }

    public void Save()
    {
        Debug.Log("Save ()");
        PlayerPrefs.SetString("uData", JsonUtility.ToJson(User));
    }

    /// <summary>
    /// Polls at each end of frame until the menu panel is active. The IsTutorial parameter hides
    /// the static field of the same name.
    /// </summary>
    public IEnumerator CheckTenMatch(bool IsTutorial)
    {
        while (!ScreenManager.Instance.PanelMenu.activeSelf)
        {
            yield return new WaitForEndOfFrame();
        }

        if (IsTutorial)
        {
            ScreenManager.Instance.OnNotifOk = null;
            ScreenManager.Instance.ShowNotification("WELCOME", "Welcome to P2R Power Rev Racing. Here is your first car.");
        }

        // If the game has not been bought, the remove-ads prompt appears whenever the races since
        // load are a multiple of 3, zero included, and hides 8 seconds later.
        if (!User.HasPurchasedTheGame && (_Records.CompletedAll - CurrentRaces) % 3 == 0)
        {
            ScreenManager.Instance.RemoveAdsAnimator.SetTrigger("Appear");
            // UserData is not a MonoBehaviour, so the hide timer runs as a coroutine on the
            // Manager instance.
            Manager.Instance.StartCoroutine(HideRemoveAds());
        }
        // A CompletedAll of 0 also passes this check. The offer of the current type is shown, and
        // OnNotifOk is set to the handler that runs when the player confirms.
        if (_Records.CompletedAll % 10 == 0)
        {
            switch (_TenMatchType)
            {
                case TenMatchType.Coin:
                    ScreenManager.Instance.OnNotifOk = Get_TenMatchCoin;
                    ScreenManager.Instance.ShowNotification("COIN SPECIAL", "A special just for you. 16,000 Coins for only $3.99.");
                    break;
                case TenMatchType.Gem:
                    ScreenManager.Instance.OnNotifOk = Get_TenMatchGem;
                    ScreenManager.Instance.ShowNotification("GEM SPECIAL", "Wow! Only $0.99 for 125 Gems. You earned this deal.");
                    break;
                case TenMatchType.VideoAd:
                    ScreenManager.Instance.OnNotifOk = Get_TenMatchVideo;
                    ScreenManager.Instance.ShowNotification("VIDEO DEAL", "Oh Yeah! This video will earn you 250 Coins & 2 Gems.");
                    break;
            }

            // Rotates the offer for the next time: Coin to Gem, Gem to VideoAd, and VideoAd back
            // to Coin.
            if (_TenMatchType == TenMatchType.VideoAd)
            {
                _TenMatchType = TenMatchType.Coin;
            }
            else
            {
                _TenMatchType += 1;
            }
        }
    }
    IEnumerator HideRemoveAds()
    {
        yield return new WaitForSeconds(8);
        ScreenManager.Instance.RemoveAdsAnimator.SetTrigger("Disappear");
    }

    private void Get_TenMatchCoin()
    {
        InAppPurchase.BuyProductID("p2r16000coins");
    }
    private void Get_TenMatchGem()
    {
        InAppPurchase.BuyProductID("p2r125gems");
    }
    private void Get_TenMatchVideo()
    {
        // The callback is assigned before the ad is shown, so it is in place when the video is
        // watched.
        Advertisements.OnVideoWatched = VideoReward10Match;
        Advertisements.Instance.ShowRewardedAd();
    }
    /// <summary>
    /// The reward is 250 gold and 2 diamonds, each added, reported and saved separately.
    /// </summary>
    private void VideoReward10Match()
    {
        User.AddCurrency(CurrencyTypes.Gold, 250);
        User.AddCurrency(CurrencyTypes.Diamond, 2);
    }
}
