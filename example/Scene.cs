/*
 * Builds the whole scene in code before the first frame. It creates the managers and their cross
 * references, a race track with two sprite cars, a main canvas with the menu, race, results,
 * waiting, loading, notice and shop panels, and a second canvas with a snap list. Small helpers
 * create objects under a parent with given components, and Set writes fields by reflection,
 * non-public ones included. Each button gets its listeners when it is created, run in the order
 * given. Object names matter, because the command host finds objects by these names and paths.
 * Canvas layout is forced at the end.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The host's part of the scene: creates the scene's objects and components, fills their
/// serialized fields (private ones by reflection, as the engine's loader does) and wires each
/// scene button to its method.
/// </summary>
public static class Scene
{
    /// <summary>
    /// A null parent leaves the object at the scene root. The given types are added as components
    /// when the object is created.
    /// </summary>
    static GameObject Make(string name, Transform parent, params Type[] types)
    {
        var go = new GameObject(name, types);
        go.transform.SetParent(parent);
        return go;
    }

    /// <summary>
    /// Deactivated right after creation. It serves for templates and state markers, which the
    /// hierarchy printout skips and which Find ranks after active namesakes.
    /// </summary>
    static GameObject Hidden(string name, Transform parent, params Type[] types)
    {
        GameObject go = Make(name, parent, types);
        go.SetActive(false);
        return go;
    }

    /// <summary>
    /// Looks the field up on the object's runtime type, public or not. With these flags GetField
    /// does not see private fields declared on base classes, so the name must be reachable that
    /// way.
    /// </summary>
    static void Set(object target, string field, object value)
    {
        FieldInfo f = target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        f.SetValue(target, value);
    }

    static Text Label(string name, Transform parent, string text = "")
    {
        // The Text sits on a new child object, so each label is addressed by its own name.
        Text t = Make(name, parent).AddComponent<Text>();
        t.text = text;
        return t;
    }

    static Image Picture(string name, Transform parent)
    {
        return Make(name, parent).AddComponent<Image>();
    }

    static Filler Bar(string name, Transform parent)
    {
        // The Image is added before Filler, which reads and writes it through GetComponent. Its
        // fill starts at 0, so the bar begins empty.
        GameObject go = Make(name, parent, typeof(Image));
        go.GetComponent<Image>().fillAmount = 0;
        return go.AddComponent<Filler>();
    }

    static Button Press(string name, Transform parent, params Action[] onClick)
    {
        Button b = Make(name, parent).AddComponent<Button>();
        // Listeners are added in the order given, so a click runs the actions in that order.
        foreach (Action a in onClick)
            b.onClick.AddListener(() => a());
        return b;
    }

    static Visibility Panel(string name, Transform parent, bool open = false)
    {
        GameObject go = Make(name, parent);
        // Panels start closed unless open is passed. Activity is set before Visibility is added.
        go.SetActive(open);
        return go.AddComponent<Visibility>();
    }

    static DynamicIntText Counting(string name, Transform parent, bool resetOnEnable = false)
    {
        GameObject go = Make(name, parent);
        // The Text is added and then written into the DynamicIntText's field named _text.
        Set(go.AddComponent<DynamicIntText>(), "_text", go.AddComponent<Text>());
        go.GetComponent<Text>().text = "0";
        go.GetComponent<DynamicIntText>().ResetOnEnable = resetOnEnable;
        return go.GetComponent<DynamicIntText>();
    }

    static AudioClip Clip(string name, float seconds)
    {
        // A mono clip at 1000 samples per second, not streamed: Clip("Music1", 8) holds 8000
        // samples.
        return AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false);
    }

    static RectTransform List(string name, Transform parent, Vector2 cell, GridLayoutGroup.Constraint constraint)
    {
        GameObject go = Make(name, parent, typeof(GridLayoutGroup), typeof(ContentSizeFitter));
        var grid = go.GetComponent<GridLayoutGroup>();
        grid.cellSize = cell;
        grid.spacing = new Vector2(20, 20);
        // With a constraint count of 1, FixedRowCount gives a single horizontal row and
        // FixedColumnCount a single vertical column. Cells are spaced 20 units apart.
        grid.constraint = constraint;
        grid.constraintCount = 1;
        var rt = (RectTransform)go.transform;
        // A top-left pivot makes the content grow right and down from its anchored corner.
        rt.pivot = new Vector2(0, 1);
        return rt;
    }

    static ScrollRect View(string name, Transform parent, RectTransform content, Vector2 size)
    {
        GameObject go = Make(name, parent);
        ((RectTransform)go.transform).sizeDelta = size;
        var view = go.AddComponent<ScrollRect>();
        view.content = content;
        // The content is moved under the view, so the holder becomes the view's child.
        content.SetParent(go.transform);
        // Puts the content's top-left pivot at the view's top-left corner under the default
        // centred anchors: a 1600×440 view places it at (-800, 220).
        content.anchoredPosition = new Vector2(-size.x / 2, size.y / 2);
        return view;
    }

    /// <summary>A car shown with UI images (menu car, dealer card) or sprites (race car).</summary>
    static GameCar Car(string name, Transform parent, bool onTrack)
    {
        GameObject go = Make(name, parent);
        GameCar car = go.AddComponent<GameCar>();
        if (onTrack)
        {
            car.RendererBack = Make("Back", go.transform).AddComponent<SpriteRenderer>();
            car.RendererBody = Make("Body", go.transform).AddComponent<SpriteRenderer>();
            car.RendererTireBack = Make("TireBack", go.transform).AddComponent<SpriteRenderer>();
            car.RendererTireFront = Make("TireFront", go.transform).AddComponent<SpriteRenderer>();
            // Wheels are listed rear first, then front, as GameCar documents.
            car.Wheels = new[] { car.RendererTireBack.transform, car.RendererTireFront.transform };
            // The smoke emitter is added to GasParticle, so EnableGas starts and stops it.
            GameObject smoke = Make("Smoke", go.transform, typeof(ParticleSystem), typeof(FollowTransform));
            car.GasParticle.Add(smoke.GetComponent<ParticleSystem>());
            car.keepContinue = go.AddComponent<KeepContinue>();
            // Stays off until GameCar turns it on as the car crosses the finish line.
            car.keepContinue.enabled = false;
        }
        else
        {
            car.ImageBack = Picture("Back", go.transform);
            car.ImageBody = Picture("Body", go.transform);
            car.ImageTireBack = Picture("TireBack", go.transform);
            car.ImageFireFront = Picture("TireFront", go.transform);
            car.Wheels = new[] { car.ImageTireBack.transform, car.ImageFireFront.transform };
        }
        // A disabled component gets no Update or FixedUpdate calls, and ChangeGear returns early
        // while enabled is false, so the car stays inert until something enables it.
        car.enabled = false;
        return car;
    }

    public static void Build()
    {
        Make("Main Camera", null, typeof(Camera)).transform.position = new Vector3(0.040f, 0.44f, -10);
        // An inactive root for prefabs. Its children exist but are inactive in the hierarchy, so
        // they neither run nor show.
        GameObject prefabs = Hidden("Prefabs", null);

        // Managers.
        GameObject managers = Make("Managers", null);
        Manager manager = Make("Manager", managers.transform).AddComponent<Manager>();
        CarData carData = Make("_CarData", managers.transform).AddComponent<CarData>();
        Challenges challenges = Make("_Challenges", managers.transform).AddComponent<Challenges>();
        Upgrades upgrades = Make("_Upgrades", managers.transform).AddComponent<Upgrades>();
        MobileInput mobileInput = Make("_MobileInput", managers.transform).AddComponent<MobileInput>();
        SoundManager sound = Make("SoundManager", managers.transform, typeof(AudioSource)).AddComponent<SoundManager>();
        Advertisements ads = Make("Advertisements", managers.transform).AddComponent<Advertisements>();
        SocialInterface social = Make("SocialInterface", managers.transform).AddComponent<SocialInterface>();
        Make("FacebookLogin", managers.transform).AddComponent<FacebookLogin>();
        ScreenManager screen = Make("ScreenManager", managers.transform).AddComponent<ScreenManager>();
        // The manager reaches these components through its fields, so they are wired before any
        // frame runs.
        manager._CarData = carData;
        manager._Challenges = challenges;
        manager._Upgrades = upgrades;
        manager._MobileInput = mobileInput;

        // The track: two race cars and the finish line.
        Transform track = Make("Track", null).transform;
        Transform finish = Make("FinishLine", track).transform;
        // A GameCar finishes when its x plus its car's StartOffset reaches this x of 402.
        finish.localPosition = new Vector3(402, 0, 0);
        // The opponent is Cars[0] and the player is Cars[1]; both cars share the one finish line.
        manager.Cars = new[] { Car("OpponentCar", track, true), Car("PlayerCar", track, true) };
        foreach (GameCar car in manager.Cars)
            car.FinishLine = finish;
        // The player's car sits 3 units below the opponent's lane.
        manager.Cars[1].transform.localPosition = new Vector3(0, -3, 0);

        // The main canvas.
        GameObject canvas = Make("Canvas", null, typeof(Canvas));
        ((RectTransform)canvas.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
        // Centring the screen-sized canvas on the screen makes it cover the screen exactly.
        canvas.transform.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
        Transform root = canvas.transform;
        Set(manager, "MainCanvas", canvas.GetComponent<Canvas>());

        screen.UserCar = Car("UserCar", root, false);

        // Menu.
        screen.PanelMenu = Panel("PanelMenu", root, true);
        Transform menu = screen.PanelMenu.transform;
        screen.QuickGame = Press("QuickGame", menu);
        Button findMatch = Press("FindMatch", menu, manager.FindMatch);
        screen.disableWhilePlaying = new[] { screen.QuickGame.gameObject, findMatch.gameObject };
        // The screen takes arrays of counters; each array here holds one element.
        Set(screen, "GoldText", new[] { Counting("GoldText", menu) });
        Set(screen, "DiamondText", new[] { Counting("DiamondText", menu) });
        Set(screen, "XPText", Label("XPText", menu));
        Set(screen, "XPFiller", Bar("XPFiller", menu));
        screen.OnlineRecord = Label("OnlineRecord", menu);
        screen.UsernameInput = Make("UsernameInput", menu).AddComponent<InputField>();
        // The placeholder is a child label of the input field.
        Label("Placeholder", screen.UsernameInput.transform, "Username");
        screen.facebookLogin = Press("facebookLogin", menu);
        screen.facebookLogout = Press("facebookLogout", menu);
        // Logout starts hidden, so at first only the login button shows.
        screen.facebookLogout.gameObject.SetActive(false);
        screen.NoAdCoins = Make("NoAdCoins", menu);
        screen.RemoveAdsAnimator = Make("RemoveAdsAnimator", menu).AddComponent<Animator>();
        screen.Gesture_Coins = Hidden("Gesture_Coins", menu);
        screen.Gesture_Gems = Hidden("Gesture_Gems", menu);
        Press("WatchVideo", menu, ads.ShowVideoForReward);
        Press("ShopCoins", menu, () => screen.OpenShop("coins"));
        Press("ShopGems", menu, () => screen.OpenShop("gems"));
        // These two buttons get no listeners here; they are handed to fields of SocialInterface.
        Set(social, "button_achievements", Press("Achievements", menu));
        Set(social, "button_leaderboards", Press("Leaderboards", menu));
        Toggle soundToggle = Make("SoundToggle", menu).AddComponent<Toggle>();
        Toggle musicToggle = Make("MusicToggle", menu).AddComponent<Toggle>();

        // Daily challenges.
        Transform challengeBox = Make("Challenges", menu).transform;
        challenges.ChallengesCompleted = Label("ChallengesCompleted", challengeBox, "0");
        challenges.ChallengeText = new[] { Label("Challenge0", challengeBox), Label("Challenge1", challengeBox) };
        challenges.Progress = new[] { Picture("Progress0", challengeBox), Picture("Progress1", challengeBox) };
        challenges.ProgressText = new[] { Label("ProgressText0", challengeBox), Label("ProgressText1", challengeBox) };
        Set(challenges, "CounterText", Label("CounterText", challengeBox));
        screen.ChallengeCoinReward = Label("ChallengeCoinReward", challengeBox);
        screen.ChallengeGemReward = Label("ChallengeGemReward", challengeBox);

        // Dealer: one card a car, cloned from the template.
        screen.DealerHolder = List("DealerHolder", menu, new Vector2(500, 400), GridLayoutGroup.Constraint.FixedRowCount);
        ScrollRect dealerView = View("DealerView", menu, screen.DealerHolder, new Vector2(1600, 440));
        dealerView.transform.localPosition = new Vector3(0, 200, 0);
        Set(screen, "DealerScrollView", dealerView);
        var hide = screen.DealerHolder.gameObject.AddComponent<UIContentHide>();
        Set(hide, "content", screen.DealerHolder);
        // Stays off until the SnapToCurrentCar button's second listener turns it on.
        hide.enabled = false;
        GameObject swipeHint = Label("SwipeHint", dealerView.transform, "SWIPE TO SEE MORE CARS").gameObject;
        // The hint hides itself the first time the holder reports a position change, so any scroll
        // of the dealer list dismisses it.
        screen.DealerHolder.gameObject.AddComponent<OnPositionChange>().onPosChange.AddListener(() => swipeHint.SetActive(false));
        GameCar card = Car("Card", screen.DealerHolder, false);
        // The card template is inactive, so Find prefers an active card of the same name and Show
        // leaves the template out.
        card.gameObject.SetActive(false);
        Label("Label", card.transform);
        Press("unlock", card.transform);
        Press("select", card.transform);
        // Both holder and video hold a label named cost; a path tells them apart, as in
        // Card/holder/cost and Card/video/cost.
        Transform price = Make("holder", card.transform).transform;
        Make("gold", price);
        Make("diamond", price);
        Label("cost", price);
        Transform video = Make("video", card.transform).transform;
        Label("cost", video);
        Bar("fill", video);
        // The snap runs first, then the hide component is enabled.
        Press("SnapToCurrentCar", menu, screen.SnapToCurrentCar, () => hide.enabled = true);

        // Upgrades: one item a part, cloned from the template.
        var upgradeHolder = List("UpgradeHolder", menu, new Vector2(400, 300), GridLayoutGroup.Constraint.FixedRowCount);
        ScrollRect upgradeView = View("UpgradeView", menu, upgradeHolder, new Vector2(400, 340));
        upgradeView.transform.localPosition = new Vector3(0, -250, 0);
        upgrades.Holder = upgradeHolder;
        // The same holder fills both Holder and scrollContent, and one ScrollSnap fills both snap
        // fields.
        upgrades.scrollContent = upgradeHolder;
        upgrades.snap = upgrades.scrollSnap = upgradeView.gameObject.AddComponent<ScrollSnap>();
        var drag = upgradeView.gameObject.AddComponent<DragListener>();
        drag.OnDragBegin.AddListener(() => Debug.Log("Drag begin: UpgradeView"));
        drag.OnDragEnd.AddListener(() => Debug.Log("Drag end: UpgradeView"));
        // The item template is hidden inside the holder.
        Transform item = Hidden("Item", upgradeHolder).transform;
        Picture("Icon", item);
        Label("Info", item);
        Make("gem", item);
        Make("coin", item);
        Picture("Fill", item);
        Label("cost", item);
        Press("Upgrade", menu, upgrades.UpgradeItem);
        Press("ShowUpgrades", menu, upgrades.ScrollEffect);

        // Career ladder: one button a race, cloned from the template.
        screen.careerPanel = Panel("careerPanel", menu, true);
        // A single column of 600×120 race buttons, shown in a 640×800 view.
        screen.careerHolder = List("careerHolder", screen.careerPanel.transform, new Vector2(600, 120), GridLayoutGroup.Constraint.FixedColumnCount);
        screen.carrerView = View("carrerView", screen.careerPanel.transform, screen.careerHolder, new Vector2(640, 800));
        Button race = Press("Race", screen.careerHolder);
        Label("Label", race.transform);
        foreach (string state in new[] { "unlocked", "locked", "achieved" })
            Hidden(state, race.transform);
        Press("OpenCareer", menu, () => screen.careerPanel.Open(true));

        // Stats.
        var stats = Panel("PanelStats", root);
        Set(screen, "RacesWon", Label("RacesWon", stats.transform));
        Set(screen, "CarsUnlocked", Label("CarsUnlocked", stats.transform));
        Set(screen, "DaysPlayed", Label("DaysPlayed", stats.transform));
        // The stats panel opens before SetResults runs.
        Press("Stats", menu, () => stats.Open(true), screen.SetResults);
        Press("CloseStats", stats.transform, stats.Close);

        // The race.
        screen.PanelGame = Panel("PanelGame", root);
        Transform game = screen.PanelGame.transform;
        // Starts at N, matching what GameCar shows for gear 0.
        screen.CurrentGear = Label("CurrentGear", game, "N");
        screen.RPMPointer = (RectTransform)Make("RPMPointer", game).transform;
        RPMAlert alert = Make("RPMAlert", game).AddComponent<RPMAlert>();
        // Four sprites that carry only names, in the order low, good, best, high.
        alert.points = new[] { new Sprite { name = "low" }, new Sprite { name = "good" }, new Sprite { name = "best" }, new Sprite { name = "high" } };
        Set(alert, "pointImage", Picture("ShiftBand", alert.transform));
        // The counter object carries a Visibility from Make's types as well as the Counter. Its
        // animator and horn are added to the same object.
        screen.GameCounter = Make("GameCounter", game, typeof(Visibility)).AddComponent<Counter>();
        screen.GameCounter.counterText = Label("counterText", screen.GameCounter.transform);
        screen.GameCounter.animator = screen.GameCounter.gameObject.AddComponent<Animator>();
        screen.GameCounter.horn = screen.GameCounter.gameObject.AddComponent<AudioSource>();
        screen.PowerShift = Panel("PowerShift", game);
        screen.GearUpTutorial = Panel("GearUpTutorial", game);
        screen.OnlineUsername = Make("OnlineUsername", game);
        Label("Name", screen.OnlineUsername.transform);
        Picture("icon", screen.OnlineUsername.transform);
        screen.FireworkColorful = Make("FireworkColorful", root, typeof(ParticleSystem), typeof(AudioSource)).AddComponent<Visibility>();
        screen.FireworkColorful.gameObject.SetActive(false);

        // Results.
        screen.PanelRaceFinished = Panel("PanelRaceFinished", root);
        Transform results = screen.PanelRaceFinished.transform;
        screen.MatchResultWin = Make("MatchResultWin", results);
        screen.MatchResultLose = Make("MatchResultLose", results);
        screen.FinishTimeUser = Label("FinishTimeUser", results);
        screen.FinishTimeOpponent = Label("FinishTimeOpponent", results);
        // Passing true makes the payout counter reset each time it is enabled.
        screen.Payout = Counting("Payout", results, true);
        screen.PayoutCoin = Make("PayoutCoin", results);
        screen.PayoutDiamond = Make("PayoutDiamond", results);
        screen.PayoutButton = Press("PayoutButton", results, () => Advertisements.Instance.ShowRewardedAd()).gameObject;
        // Collect runs GetReward before going back to the menu.
        Press("Collect", results, manager.GetReward, manager.BackToMenu);
        Press("BackToMenu", results, manager.BackToMenu);
        screen.UserRematch = Press("UserRematch", results);
        screen.OpponentRematch = Label("OpponentRematch", results);
        screen.OpponentWaiting = Label("OpponentWaiting", Make("WaitingBox", results).transform);

        // Online matchmaking and loading.
        screen.PanelWaiting = Panel("PanelWaiting", root);
        screen.PanelMatchFound = Panel("PanelMatchFound", root);
        // Both panels hold an object named Gauge, so a bare Find takes the first active one;
        // PanelWaiting/Gauge and PanelMatchFound/Gauge each name one exactly.
        screen.waitingGauge = new[] { (RectTransform)Make("Gauge", screen.PanelWaiting.transform).transform, (RectTransform)Make("Gauge", screen.PanelMatchFound.transform).transform };
        Press("CancelWaiting", screen.PanelWaiting.transform, manager.BackToMenu);
        screen.PanelLoading = Panel("PanelLoading", root);
        screen.LoadingInfo = Make("LoadingInfo", screen.PanelLoading.transform).AddComponent<TextThreeDot>();
        screen.LoadingInfo.text = screen.LoadingInfo.gameObject.AddComponent<Text>();
        screen.LoadingInfo.Message = "LOADING";

        // Notices and shop.
        screen.PanelNotification = Panel("PanelNotification", root);
        screen.NotificationHeaderText = Label("NotificationHeaderText", screen.PanelNotification.transform);
        screen.NotificationText = Label("NotificationText", screen.PanelNotification.transform);
        Press("NotifOk", screen.PanelNotification.transform, screen.NotifOk);
        Press("NotifClose", screen.PanelNotification.transform, screen.NotifClose);
        screen.PanelShop = Panel("PanelShop", root);
        screen.ShopHeader = Label("ShopHeader", screen.PanelShop.transform);
        screen.ShopHolder = Make("ShopHolder", screen.PanelShop.transform).transform;
        foreach (string product in new[] { "p2r16000coins", "p2r125gems" })
            Press(product, screen.ShopHolder, () => InAppPurchase.BuyProductID(product));
        Press("CloseShop", screen.PanelShop.transform, screen.PanelShop.Close);

        // Loading, over everything.
        GameObject assetLoad = Make("PanelAssetLoad", root);
        screen.PanelAssetLoad = assetLoad;
        screen.AssetLoadFill = Bar("AssetLoadFill", assetLoad.transform);
        TextThreeDot loadingText = Make("LoadingText", assetLoad.transform).AddComponent<TextThreeDot>();
        loadingText.text = loadingText.gameObject.AddComponent<Text>();
        loadingText.Message = "LOADING";

        // Sound.
        sound.MusicPlayer = sound.GetComponent<AudioSource>();
        sound.Musics = new[] { Clip("Music1", 8), Clip("Music2", 8), Clip("Music3", 8) };
        sound.OpeningSound = Clip("Opening", 1);
        sound.InstallPart = new[] { Clip("Install1", 1), Clip("Install2", 1), Clip("Install3", 1) };
        // The horn and firework sources are handed to the sound manager as its Sources.
        sound.Sources = new List<AudioSource> { screen.GameCounter.horn, screen.FireworkColorful.GetComponent<AudioSource>() };
        // The two toggles are written into the fields named SoundSlider and MusicSlider.
        Set(sound, "SoundSlider", soundToggle);
        Set(sound, "MusicSlider", musicToggle);

        // A second canvas: a snap list with add and remove buttons.
        GameObject snapCanvas = Make("SnapCanvas", null, typeof(Canvas));
        var snapContent = List("SnapContent", snapCanvas.transform, new Vector2(300, 200), GridLayoutGroup.Constraint.FixedRowCount);
        ScrollRect snapView = View("SnapView", snapCanvas.transform, snapContent, new Vector2(300, 240));
        snapView.gameObject.AddComponent<ScrollSnap>();
        // The element prefab lives under the inactive Prefabs root, so it stays out of the live
        // list, which starts with three elements.
        GameObject element = Make("Element", prefabs.transform, typeof(LayoutElement));
        for (int i = 0; i < 3; i++)
            Make("Element", snapContent, typeof(LayoutElement));
        // Both buttons are given the same prefab and get no listeners of their own here.
        Set(Press("AddElement", snapCanvas.transform).gameObject.AddComponent<AddElement>(), "layoutElementPrefab", element.GetComponent<LayoutElement>());
        Set(Press("RemoveElement", snapCanvas.transform).gameObject.AddComponent<RemoveElement>(), "layoutElementPrefab", element.GetComponent<LayoutElement>());

        // Forces a canvas update so the grids and size fitters have set their sizes before the
        // first frame.
        Canvas.ForceUpdateCanvases();
    }
}
