/*
 * Central UI hub reached through the static Instance set in Awake. Other code calls it to push
 * currency, record and result values into bound texts, switch between menu and race views, show
 * notifications whose buttons fire caller-set callbacks, filter the shop by item name, and scroll
 * the dealer list to the player's current car, which SnapToCurrentCar computes and SmoothSnap
 * animates.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ScreenManager : MonoBehaviour
{
    public static ScreenManager Instance;

    [SerializeField]
    private DynamicIntText[] DiamondText;
    [SerializeField]
    private DynamicIntText[] GoldText;

    #region XP

    [SerializeField]
    private Text XPText;
    [SerializeField]
    private Filler XPFiller;
    #endregion
    public GameObject PanelAssetLoad;
    public Filler AssetLoadFill;
    public GameCar UserCar;
    public Button QuickGame;
    public Visibility PanelMenu;

    #region Dealer

    public RectTransform DealerHolder;
    private Vector2 anchoredPos;
    [SerializeField]
    private ScrollRect DealerScrollView;

    #endregion

    public Visibility PanelGame;

    public Visibility PanelLoading;
    public TextThreeDot LoadingInfo;
    public Visibility PanelWaiting;
    public Visibility PanelMatchFound;
    public GameObject ObjectRaceAgainWithAI;
    public GameObject ObjectRaceAgainOnline;
    public Text OpponentRematch;
    public Text OpponentWaiting;
    public Button UserRematch;
    public Visibility PanelRaceFinished;
    public Text FinishTimeOpponent;
    public GameObject PayoutCoin;
    public GameObject PayoutDiamond;
    public Text FinishTimeUser;
    public GameObject MatchResultWin;
    public GameObject MatchResultLose;
    public Text OpponentName;
    public Text Username;
    public DynamicIntText Payout;
    public GameObject PayoutButton;
    public Text CurrentGear;
    public Visibility PanelNotification;
    public Text NotificationHeaderText;
    public Text NotificationText;
    public GameObject NoAdCoins;

    #region Challenge

    public Text ChallengeCoinReward;
    public Text ChallengeGemReward;

    #endregion

    #region Online

    public GameObject OnlineUsername;
    public Text OnlineRecord;
    public InputField UsernameInput;
    public Button facebookLogin;
    public Button facebookLogout;

    #endregion

    #region InGameEffect

    public Visibility PowerShift;
    public Visibility FireworkColorful;
    public Visibility GearUpTutorial;


    #endregion

    public Animator RemoveAdsAnimator;

    public GameObject RestorePurchases;
    public RectTransform careerHolder;
    public ScrollRect carrerView;
    public Visibility careerPanel;

    public RectTransform[] waitingGauge;

    public GameObject Gesture_Coins;
    public GameObject Gesture_Gems;

    #region Achievements and Leaderboards

    [SerializeField]
    private Text RacesWon;
    [SerializeField]
    private Text CarsUnlocked;
    [SerializeField]
    private Text DaysPlayed;

    #endregion

    /// <summary>
    /// Not cleared after firing, so a handler stays attached for later notifications until the
    /// caller replaces it.
    /// </summary>
    public System.Action OnNotifOk;
    public System.Action OnNotifClose;

    void Awake()
    {
        Instance = this;

        QuickGame.onClick.AddListener(() => {
            Manager.Instance.StartGame(true);
        });
    }

    public void OnCurrencyUpdate(UserData.CurrencyTypes type, int amount)
    {
        switch (type)
        {
            case UserData.CurrencyTypes.XP:
                XPFiller.fillAmount = amount / UserData.User.NextLevel;
                break;
            case UserData.CurrencyTypes.Level:
                XPText.text = amount.ToString();
                break;
            case UserData.CurrencyTypes.Gold:
                // Every bound gold display gets the same amount.
                foreach(DynamicIntText a in GoldText)
                {
                    a.text = amount;
                }
                break;
            case UserData.CurrencyTypes.Diamond:
                foreach (DynamicIntText a in DiamondText)
                {
                    a.text = amount;
                }
                break;
            case UserData.CurrencyTypes.Challenge:
                break;
        }
    }

    public void UpdateOnlineRecord()
    {
        // Renders 12 wins and 3 losses as "12 (W) - 3 (L)".
        OnlineRecord.text = UserData.User._Records.WonOnline + " (W) - " + UserData.User._Records.LoseOnline + " (L)";
    }

    public void ShowNotification(string header, string text)
    {
        // Both texts are replaced on each call, so a newer notification overwrites an open one.
        PanelNotification.Open(true);
        NotificationHeaderText.text = header;
        NotificationText.text = text;
    }

    public void NotifOk()
    {
        // The panel closes before the callback runs, so a callback may open a new notification.
        PanelNotification.Open(false);
        OnNotifOk?.Invoke();
    }
    public void NotifClose()
    {
        PanelNotification.Open(false);
        OnNotifClose?.Invoke();
    }



    public Visibility PanelShop;
    public Transform ShopHolder;
    public Text ShopHeader;

    public void OpenShop(string idPrefix)
    {
        foreach (Transform a in ShopHolder)
        {
            // Ordinal, case-sensitive match: a child stays active only if its name contains
            // idPrefix.
            a.gameObject.SetActive(a.name.Contains(idPrefix));
        }
        ShopHeader.text = (idPrefix.Contains("coins") ? "COIN SHOP" : "GEM SHOP");
        PanelShop.Open(true);
    }

    public void Game(bool Value = true)
    {
        Debug.Log("Game()");
        // Value true shows the race panel and hides the menu and showroom car; false reverses
        // that. The results and loading panels close either way.
        PanelGame.Open(Value);
        PanelMenu.Open(!Value);
        PanelRaceFinished.Open(false);
        UserCar.gameObject.SetActive(!Value);

        PanelLoading.Close();

        if(!Value)
        {
            // Returning to the menu puts the camera back at its fixed menu position.
            Camera.main.transform.position = new Vector3(0.040f, 0.44f, -10);
        }
    }

    public void SnapToCurrentCar()
    {
        // Dealer children are named after car ids with slashes removed; Find returns null if none
        // matches, and GetComponent then throws.
        string currCarId = UserData.User.CarList[UserData.User.CurrentCar].CarId.Replace("/", "");
        RectTransform target = DealerHolder.transform.Find(currCarId).GetComponent<RectTransform>();
        // Forces layout so target and holder positions are current before they are measured.
        Canvas.ForceUpdateCanvases();

        // Holder minus target, both in the scroll view's local space, becomes the holder's new x;
        // y keeps its current value, so only horizontal scrolling happens.
        anchoredPos = (Vector2)DealerScrollView.transform.InverseTransformPoint(DealerHolder.position)
             - (Vector2)DealerScrollView.transform.InverseTransformPoint(target.position);
        anchoredPos.y = DealerHolder.anchoredPosition.y;

        anchoredPos += new Vector2(287f, 0);
        // Each call starts another SmoothSnap; concurrent runs all steer toward the shared
        // anchoredPos.
        StartCoroutine(SmoothSnap());
    }

    /// <summary>
    /// Runs for at most 1 s of fixed steps. With fixedDeltaTime 0.02 each step closes 20% of the
    /// gap, e.g. 1000 to 800 to 640; within 200 units it jumps exactly to anchoredPos and stops,
    /// otherwise it halts short when time runs out.
    /// </summary>
    IEnumerator SmoothSnap()
    {
        float counter = 1f;
        while (counter > 0)
        {
            yield return new WaitForFixedUpdate();
            counter -= Time.fixedDeltaTime;
            if (Vector2.Distance(DealerHolder.anchoredPosition, anchoredPos) > 200)
            {
                DealerHolder.anchoredPosition = Vector3.Lerp(DealerHolder.anchoredPosition, anchoredPos, Time.fixedDeltaTime * 10);
            }
            else
            {
                DealerHolder.anchoredPosition = anchoredPos;
                counter = 0;
            }
        }
    }

    public void SetResults()
    {
        RacesWon.text = UserData.User._Records.CompletedAll.ToString();
        // Shows the car list size minus one: six cars display 5.
        CarsUnlocked.text = (UserData.User.CarList.Count - 1).ToString();
        // Needs a DaysAfter entry in Currencies; Find returns null otherwise and reading Amount
        // throws.
        DaysPlayed.text = UserData.User.Currencies.Find(x => x.Type == UserData.CurrencyTypes.DaysAfter).Amount.ToString();
    }

    public RectTransform RPMPointer;

    public Counter GameCounter;

    public GameObject[] disableWhilePlaying;
}
