/*
 * Builds the dealer screen with one card per catalog car, cloned from the holder's first child,
 * and wires unlock and select buttons to closures over that car. Update then shows each card's
 * locked or unlocked look and its cost. Unlocking spends gold or diamonds, treats other currencies
 * as thresholds, or counts rewarded video views through VideoWatched. A successful unlock adds the
 * car to the user's list, refreshes the cards and saves user data.
 */
using System;
using UnityEngine;

public class Dealer
{
    static string LastInteractedItem;

	public static void Initialize()
    {
        // Returns without building any cards once UserData.IsLoaded is set.
        if (UserData.IsLoaded)
            return;
        for (var i = 0; i < Manager.Instance._CarData.CData.CarList.Count; ++i)
        {
            // car and gameCar are declared inside the loop, so each button closure keeps its own
            // car rather than the last one.
            var car = Manager.Instance._CarData.CData.CarList[i];
            // Child 0 is the template card. Clones are appended after it, so it stays at index 0
            // on every pass until it is destroyed after the loop.
            Transform gameCarT = ScreenManager.Instance.DealerHolder.GetChild(0);

            gameCarT = UnityEngine.Object.Instantiate(gameCarT, ScreenManager.Instance.DealerHolder);

            gameCarT.gameObject.SetActive(true);
            gameCarT.name = car.Id;
            GameCar gameCar = gameCarT.GetComponent<GameCar>();
            // Disabled so Unity does not run the component's per-frame methods on this display
            // card.
            gameCar.enabled = false;
            // The slash-free name is the key Update uses to Find this card again.
            gameCarT.name = car.Id.Replace("/", "");
            gameCarT.GetComponentInChildren<UnityEngine.UI.Text>().text = car.Id;

            Manager.Instance._CarData.LoadCar(ref gameCar, car.Id, false, 100, false);
            gameCarT.Find("unlock").GetComponent<UnityEngine.UI.Button>().onClick.AddListener(delegate
            {
                // Video unlocks store the car id in a static field, because VideoWatched runs
                // later as the ad callback and takes no arguments.
                if (car.ToUnlock.Type == UserData.CurrencyTypes.Videos)
                {
                    LastInteractedItem = car.Id;
                    Advertisements.OnVideoWatched = VideoWatched;
                    Advertisements.Instance.ShowRewardedAd();
                }
                else
                {
                    var amount = UserData.User.Currencies.Find(x => x.Type == car.ToUnlock.Type);
                    // The currency is compared as a threshold. Only Gold and Diamond are
                    // subtracted below, so Level, Challenge and XP requirements are checked but
                    // not spent.
                    if (amount.Amount >= car.ToUnlock.Amount)
                    {
                        Manager.Instance._Challenges.MakeProgress(Challenges.Challenge.Type.UnlockXCars, 1);
                        switch (car.ToUnlock.Type)
                        {
                            case UserData.CurrencyTypes.Gold:
                            case UserData.CurrencyTypes.Diamond:
                                UserData.User.AddCurrency(amount.Type, -car.ToUnlock.Amount);
                                break;
                            case UserData.CurrencyTypes.Challenge:
                                break;
                            case UserData.CurrencyTypes.Level:
                                break;
                            case UserData.CurrencyTypes.XP:
                                break;
                        }
                        UserData.User.CarList.Add(new UserData.Car(car.Id));
                        Manager.Instance.StartCoroutine(CarData.LoadEngineSound(gameCar, Manager.Instance._CarData.CData.CarList.Find(x => x.Id == car.Id), true));
                        Dealer.Update();
                        Manager.Instance._UserData.Save();
                        SocialInterface.IncreaseMultipleAchievement(new [] {"Unlock", "Cars" }, "", 0);
                        // The recorded value is the owned count minus one: e.g. 4 owned cars
                        // records 3.
                        SocialInterface.AddRecord(SocialInterface.LeaderboardTypes.CarsUnlocked, UserData.User.CarList.Count - 1);
                    }
                    else
                    {
                        // When the user is short of the price, gold and diamond open the matching
                        // shop tab; other currencies do nothing.
                        switch (car.ToUnlock.Type)
                        {
                            case UserData.CurrencyTypes.Gold:
                                ScreenManager.Instance.OpenShop("coins");
                                break;
                            case UserData.CurrencyTypes.Diamond:
                                ScreenManager.Instance.OpenShop("gems");
                                break;
                        }
                    }
                }
            });
            gameCarT.Find("select").GetComponent<UnityEngine.UI.Button>().onClick.AddListener(delegate
            {
                // Index into the user's own car list, not the catalog. The select button is shown
                // only for owned cars, so the id is present.
                UserData.User.CurrentCar = UserData.User.CarList.FindIndex(x => x.CarId == car.Id);
                Manager.Instance._UserData.UpdateUserCar();
                Manager.Instance._Upgrades.UpdateProgress();
                Manager.Instance._UserData.Save();
            });
        }
        // Removes the template so only the built cards remain; Unity's Destroy takes effect at the
        // end of the frame.
        UnityEngine.Object.Destroy(ScreenManager.Instance.DealerHolder.GetChild(0).gameObject);
        Update();
    }

    static void VideoWatched()
    {
        // Creates the car's view counter on its first watched video.
        var videoObject = UserData.User.videoObjects.Find(v => v.Id == LastInteractedItem);
        if (videoObject == null)
        {
            videoObject = new UserData.VideoObject() { Id = LastInteractedItem };
            UserData.User.videoObjects.Add(videoObject);
        }

        videoObject.Value++;
        // E.g. a car needing 3 videos unlocks on the third view; earlier views only raise the
        // counter that Update displays.
        if (videoObject.Value >= Manager.Instance._CarData.CData.CarList.Find(f=>f.Id == LastInteractedItem).ToUnlock.Amount)
        {
            UserData.User.CarList.Add(new UserData.Car(LastInteractedItem));
            SocialInterface.IncreaseMultipleAchievement(new[] { "Unlock", "Cars" }, "", 0);
            SocialInterface.AddRecord(SocialInterface.LeaderboardTypes.CarsUnlocked, UserData.User.CarList.Count - 1);
        }

        Update();
        Manager.Instance._UserData.Save();
    }

	public static void Update()
	{
        // Half-transparent black tint that marks locked cars.
        var lockcol = new Color(0, 0, 0, 0.5f);
        foreach (var car in Manager.Instance._CarData.CData.CarList)
        {
            GameCar gameCar = ScreenManager.Instance.DealerHolder.Find(car.Id.Replace("/","")).GetComponent<GameCar>();
            bool unlocked = UserData.User.CarList.Find(x => x.CarId == car.Id) != null;
            gameCar.ImageBack.enabled = unlocked;
            gameCar.ImageFireFront.color = unlocked ? Color.white : lockcol;
            gameCar.ImageTireBack.color = unlocked ? Color.white : lockcol;
            gameCar.ImageBody.color = unlocked ? Color.white : lockcol;
            gameCar.ImageBack.SetNativeSize();
            gameCar.ImageFireFront.SetNativeSize();
            gameCar.ImageTireBack.SetNativeSize();
            gameCar.ImageBody.SetNativeSize();
            // A locked card shows one cost view: either the holder with a gold or diamond icon, or
            // the video panel. An unlocked card shows only select.
            gameCar.transform.Find("holder").Find("gold").gameObject.SetActive(!unlocked && car.ToUnlock.Type == UserData.CurrencyTypes.Gold);
            gameCar.transform.Find("holder").Find("diamond").gameObject.SetActive(!unlocked && car.ToUnlock.Type == UserData.CurrencyTypes.Diamond);
            gameCar.transform.Find("unlock").gameObject.SetActive(!unlocked);
            gameCar.transform.Find("select").gameObject.SetActive(unlocked);
            gameCar.transform.Find("video").gameObject.SetActive(!unlocked && car.ToUnlock.Type == UserData.CurrencyTypes.Videos);
            gameCar.transform.Find("holder").gameObject.SetActive(!unlocked && car.ToUnlock.Type != UserData.CurrencyTypes.Videos);

            switch (car.ToUnlock.Type)
            {
                case UserData.CurrencyTypes.Gold:
                case UserData.CurrencyTypes.Diamond:
                    // Level costs are labelled with "XP ="; a type without a case here leaves the
                    // label unchanged.
                    gameCar.transform.Find("holder").Find("cost").GetComponent<UnityEngine.UI.Text>().text = "X" + car.ToUnlock.Amount;
                    break;
                case UserData.CurrencyTypes.Level:
                    gameCar.transform.Find("holder").Find("cost").GetComponent<UnityEngine.UI.Text>().text = "XP = " + car.ToUnlock.Amount;
                    break;
                case UserData.CurrencyTypes.Challenge:
                    gameCar.transform.Find("holder").Find("cost").GetComponent<UnityEngine.UI.Text>().text = car.ToUnlock.Amount + "\r\nCHALLENGES";
                    break;
                case UserData.CurrencyTypes.DaysAfter:
                    gameCar.transform.Find("holder").Find("cost").GetComponent<UnityEngine.UI.Text>().text = car.ToUnlock.Amount + "\r\nDAY PLAYING";
                    break;
                case UserData.CurrencyTypes.Videos:
                    var video = gameCar.transform.Find("video");
                    var vo = UserData.User.videoObjects.Find(x => x.Id == car.Id);
                    int value = vo != null ? vo.Value : 0;
                    // Remaining views and progress: e.g. 5 required with 2 watched shows 3 and
                    // fills 0.4.
                    video.Find("cost").GetComponent<UnityEngine.UI.Text>().text = (car.ToUnlock.Amount - value).ToString();
                    video.Find("fill").GetComponent<Filler>().fillAmount = (float)value / car.ToUnlock.Amount;
                    break;
            }
        }
    }
}
