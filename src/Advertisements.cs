using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Monetization;

public class Advertisements : MonoBehaviour
{
    private const string gameId = "YOUR_UNITY_GAME_ID";

    public string bannerPlacement = "P2R_Banners";

    public static Advertisements Instance;

    public static Action OnVideoWatched;

    bool show;

    void Start()
    { 
        // Instance is set only in Start, so it is null until this object has started.
        Instance = this;
        Monetization.Initialize(gameId, false);
        Advertisement.Initialize(gameId, false);
    }

    public void Updater()
    {
        if(UserData.User.HasPurchasedTheGame == false)
        {
            StartCoroutine(ShowBannerWhenReady());
        }

        if (UserData.User.HasPurchasedTheGame )
        {
            Advertisement.Banner.Hide(true);
        }

        // NoAdCoins is visible exactly when the ad-free version has been bought.
        ScreenManager.Instance.NoAdCoins.SetActive(UserData.User.HasPurchasedTheGame);
    }

    IEnumerator ShowBannerWhenReady()
    {
        yield return new WaitForEndOfFrame();
        while (!Advertisement.IsReady(bannerPlacement))
        {
            // Check to see if the Banner Ad is ready every half a second
            yield return new WaitForSeconds(0.5f);
        }
        // If the Banner Ad is ready, then show it
        show = true;
        Advertisement.Banner.Show(bannerPlacement);
    }
    public void ShowRewardedAd()
    {
        if (Advertisement.IsReady("rewardedVideo"))
        {
            var options = new ShowOptions { resultCallback = HandleShowResult };
            Advertisement.Show("rewardedVideo", options);
        }
        else
            OnVideoWatched = null;
    }

    private void HandleShowResult(ShowResult result)
    {
        switch (result)
        {
            case ShowResult.Finished:
                OnVideoWatched?.Invoke();
                break;
            case ShowResult.Skipped:
                break;
            case ShowResult.Failed:
                break;
        }
        // Cleared after every result, and when no video is ready, so a handler added for one video
        // runs at most once, and a skipped, failed or unshown video drops it without paying out.
        OnVideoWatched = null;
    }

    public void ShowVideoForReward()
    {
        OnVideoWatched += GetReward;
        ShowRewardedAd();
    }

    private void GetReward()
    {
        // A finished video pays 100 gold and 2 diamonds.
        UserData.User.AddCurrency(UserData.CurrencyTypes.Gold, 100);
        UserData.User.AddCurrency(UserData.CurrencyTypes.Diamond, 2);
    }
}
