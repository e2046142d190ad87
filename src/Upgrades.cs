/*
 * Drives the car upgrade screen. InitializeUI clones a template row for each price entry and fills
 * in its icon, label and currency badge, and UpdateProgress then writes each row's fill bar and
 * price from the current car's part levels. UpgradeItem prices the part at the snapped index and
 * opens the matching shop when the balance is short. Otherwise it raises the level, charges the
 * price, advances challenges, grants XP, refreshes the rows, saves and plays a sound. Rows, this
 * table and Car.Items are matched by position, so their orders must agree.
 */
using UnityEngine;
using UnityEngine.UI;

public class Upgrades : MonoBehaviour
{
    public class Upgrade
    {
        public UserData.CurrencyTypes currency;
        public UserData.Car.Item.ItemType type;
        public int[] Cost;

        public Upgrade(UserData.Car.Item.ItemType _type, int[] _cost, UserData.CurrencyTypes _currency)
        {
            type = _type;
            Cost = _cost;
            currency = _currency;
        }
    }

    /// <summary>
    /// Each part has one entry, in the same order as Car.Items. Cost[Level - 1] is the price at the
    /// current level, so seven prices cover levels 1 to 7; for example, Intake at level 3 costs
    /// 2750 gold.
    /// </summary>
    private Upgrade[] List = new Upgrade[]
        {
            new Upgrade(UserData.Car.Item.ItemType.Intake, new int[]{1500, 2500, 2750, 3250, 3500, 3700, 3850}, UserData.CurrencyTypes.Gold),
            new Upgrade(UserData.Car.Item.ItemType.Ignition, new int[]{2500, 2750, 3500, 4000, 4100, 3700, 3850}, UserData.CurrencyTypes.Gold),
            new Upgrade(UserData.Car.Item.ItemType.Exhaust, new int[]{2500, 2750, 2850, 2900, 3000, 3700, 3850}, UserData.CurrencyTypes.Gold),
            new Upgrade(UserData.Car.Item.ItemType.Turbo, new int[]{150, 175, 250, 275, 350, 375, 400}, UserData.CurrencyTypes.Diamond),
            new Upgrade(UserData.Car.Item.ItemType.Tires, new int[]{2500, 2500, 2700, 2750, 2850, 3100, 3550}, UserData.CurrencyTypes.Gold),
            new Upgrade(UserData.Car.Item.ItemType.Engine, new int[]{2500, 2500, 2700, 2750, 2850, 3100, 3550}, UserData.CurrencyTypes.Gold)
        };
    public Transform Holder;
    public ScrollSnap snap;
    public ScrollSnap scrollSnap;
    public RectTransform scrollContent;

    public void InitializeUI()
    {
        // Rows are built only while UserData.IsLoaded is false; when it is true the method returns
        // without building rows, refreshing them or initializing the snap.
        if (UserData.IsLoaded)
        {
            return;
        }
        for (int index = 0; index < List.Length; ++index)
        {
            // Child 0 is the template row and keeps its place, so the row for List[i] ends up at
            // child index i + 1.
            Transform child = Instantiate(Holder.GetChild(0), Holder);
            child.gameObject.SetActive(true);
            string type = List[index].type.ToString();
            child.name = type;
            
            // The sprite comes from a Resources asset named after the enum value, for example
            // Icons/Turbo.
            child.Find("Icon").GetComponent<Image>().sprite = Resources.Load<Sprite>("Icons/" + type);
            child.Find("Info").GetComponent<Text>().text = type;
            // Exactly one of the gem and coin badges is shown, matching the entry's currency.
            child.Find("gem").gameObject.SetActive(List[index].currency == UserData.CurrencyTypes.Diamond);
            child.Find("coin").gameObject.SetActive(List[index].currency == UserData.CurrencyTypes.Gold);

        }
        UpdateProgress();
        snap.Initialize();
    }

    public void UpdateProgress()
    {
        // The loop starts at 1 to skip the template. Child i shows List[i - 1] and Items[i - 1],
        // so Intake at level 3 gets a fill of 3/7 ≈ 0.43 and the text x2750.
        for (int index = 1; index < Holder.childCount; ++index)
        {
            Holder.GetChild(index).Find("Fill").GetComponent<Image>().fillAmount = UserData.User.CarList[UserData.User.CurrentCar].Items[index - 1].Progress;
            Holder.GetChild(index).Find("cost").GetComponent<Text>().text = "x" + List[index - 1].Cost[UserData.User.CarList[UserData.User.CurrentCar].Items[index - 1].Level - 1];
        }
    }

    public void UpgradeItem()
    {
        // snap.CurrentIndex indexes both List and the car's Items directly, so the snapped items
        // must follow that same order.
        var item = List[snap.CurrentIndex];
        int amount = item.Cost[UserData.User.CarList[UserData.User.CurrentCar].Items[snap.CurrentIndex].Level - 1];
        // The shop opens only when the price exceeds the balance and the part is below level 7. A
        // part at level 7 falls through to IncreaseLevel, which refuses it, so nothing is charged.
        // For example, Intake at level 1 costs 1500 against 1000 gold, so the coin shop opens.
        if (amount > UserData.User.Currencies.Find(x => x.Type == item.currency).Amount && UserData.User.CarList[UserData.User.CurrentCar].Items[snap.CurrentIndex].Level < 7)
        {
            if (item.currency == UserData.CurrencyTypes.Diamond)
            {
                ScreenManager.Instance.OpenShop("gems");
            }
            else if (item.currency == UserData.CurrencyTypes.Gold)
            {
                ScreenManager.Instance.OpenShop("coins");
            }
        }
        else
        {
            Debug.Log(snap.CurrentIndex);
            // The price was read before the level rises, so the player pays the cost of the level
            // being left; IncreaseLevel saves, and each AddCurrency saves again.
            if (UserData.User.CarList[UserData.User.CurrentCar].Items[snap.CurrentIndex].IncreaseLevel())
            {
                UserData.User.AddCurrency(item.currency, -amount);
                // Both challenge counters advance by one per installed part; the second is keyed
                // by the part type's name.
                Manager.Instance._Challenges.MakeProgress(Challenges.Challenge.Type.InstallXUpgrades, 1, "");
                Manager.Instance._Challenges.MakeProgress(Challenges.Challenge.Type.InstallXYUpgrades, 1, UserData.User.CarList[UserData.User.CurrentCar].Items[snap.CurrentIndex].Type.ToString());
                UserData.User.AddCurrency(UserData.CurrencyTypes.XP, 10);
                UpdateProgress();
                Manager.Instance._UserData.Save();
                // Random.Range with int bounds excludes 3, so one of the first three InstallPart
                // clips plays at the camera position.
                AudioSource.PlayClipAtPoint(SoundManager.Instance.InstallPart[Random.Range(0, 3)], Camera.main.transform.position, SoundManager.CurrentSoundVolume);
            }
        }
    }

    public void ScrollEffect()
    {
        // The content is shifted 1000 units along x before snapping to index 0, so the snap starts
        // from that offset.
        scrollContent.anchoredPosition = new Vector2(1000f, 0.0f);
        scrollSnap.SnapToIndex(0);
    }
}
