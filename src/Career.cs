/*
 * Drives a fixed ladder of career races, where each step names a car and a reward. Initialize
 * clones a template row, which stays at child 0, once per step, so race i sits at child i + 1; it
 * also refreshes the rows every time the career panel opens. The player's progress is the saved
 * UserData Career counter. Starting a race records CurrentLevel, which GetReward reads, and only
 * the frontier race registers AchieveCareer as the win callback. That callback advances the
 * counter, saves it and clears itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Career
{
    /// <summary>
    /// True only while the race started last was unlocked.
    /// </summary>
    public static bool Active = false;

    /// <summary>
    /// Set by StartCareerRace even for a locked race.
    /// </summary>
    private static int CurrentLevel = 0;

    /// <summary>
    /// The scroll target is written by SnapToCurrent and read by SmoothSnap.
    /// </summary>
    private static Vector2 anchoredPos;

    /// <summary>
    /// Array order is race order, and each reward is paid in Gold or Diamond.
    /// </summary>
    private static Step[] CarList = new Step[]
    {
        new Step("D1.5 A/T", RaceCosts.Cost.CostType.Diamond, 5),
        new Step("L1.5 G/K", RaceCosts.Cost.CostType.Gold, 410),
        new Step("L1.5 Z/F", RaceCosts.Cost.CostType.Gold, 425),
        new Step("L1.5 Z/E", RaceCosts.Cost.CostType.Gold, 450),
        new Step("D1.6 E/F", RaceCosts.Cost.CostType.Gold, 475),
        new Step("D1.6 E/G", RaceCosts.Cost.CostType.Gold, 500),
        new Step("D1.6 A/T", RaceCosts.Cost.CostType.Gold, 505),
        new Step("B1.6 E/F", RaceCosts.Cost.CostType.Diamond, 8),
        new Step("B1.6 E/G", RaceCosts.Cost.CostType.Gold, 520),
        new Step("B1.6 E/K", RaceCosts.Cost.CostType.Gold, 525),
        new Step("B1.7 D/A", RaceCosts.Cost.CostType.Gold, 530),
        new Step("R1.8 F/N", RaceCosts.Cost.CostType.Gold, 540),
        new Step("B1.8 D/C", RaceCosts.Cost.CostType.Gold, 545),
        new Step("B1.8 E/F", RaceCosts.Cost.CostType.Gold, 555),
        new Step("B1.8 E/G", RaceCosts.Cost.CostType.Gold, 565),
        new Step("B1.8 E/K", RaceCosts.Cost.CostType.Diamond, 10),
        new Step("B2.0 D/C", RaceCosts.Cost.CostType.Gold, 585),
        new Step("R2.0 G/K", RaceCosts.Cost.CostType.Gold, 590),
        new Step("K2.0 D/C", RaceCosts.Cost.CostType.Gold, 600),
        new Step("K2.0 E/F", RaceCosts.Cost.CostType.Gold, 605),
        new Step("K2.0 E/G", RaceCosts.Cost.CostType.Gold, 610),
        new Step("K2.0 E/P", RaceCosts.Cost.CostType.Gold, 620),
        new Step("K2.0 F/D", RaceCosts.Cost.CostType.Gold, 625),
        new Step("K2.0 F/K", RaceCosts.Cost.CostType.Gold, 635),
        new Step("F2.0 A/P", RaceCosts.Cost.CostType.Gold, 640),
        new Step("F2.2 A/P", RaceCosts.Cost.CostType.Gold, 645),
        new Step("H2.2 B/B", RaceCosts.Cost.CostType.Gold, 650),
        new Step("H2.2 E/J", RaceCosts.Cost.CostType.Gold, 665),
        new Step("F2.3 C/G", RaceCosts.Cost.CostType.Gold, 670),
        new Step("H2.3 B/B", RaceCosts.Cost.CostType.Gold, 675),
        new Step("H2.3 E/K", RaceCosts.Cost.CostType.Diamond, 15),
        new Step("K2.3 F/K", RaceCosts.Cost.CostType.Gold, 695),
        new Step("K2.3 E/P", RaceCosts.Cost.CostType.Gold, 700),
        new Step("K2.4 D/C", RaceCosts.Cost.CostType.Gold, 705),
        new Step("K2.4 C/L", RaceCosts.Cost.CostType.Gold, 715),
        new Step("K2.4 E/G", RaceCosts.Cost.CostType.Gold, 725),
        new Step("K2.4 E/K", RaceCosts.Cost.CostType.Gold, 735),
        new Step("K2.4 E/P", RaceCosts.Cost.CostType.Diamond, 20),
        new Step("K2.4 C/M", RaceCosts.Cost.CostType.Gold, 750),
        new Step("K2.4 F/K", RaceCosts.Cost.CostType.Gold, 755),
        new Step("K2.7 D/C", RaceCosts.Cost.CostType.Gold, 760),
        new Step("J3.0 C/M", RaceCosts.Cost.CostType.Gold, 765),
        new Step("C3.0 N/A", RaceCosts.Cost.CostType.Gold, 775),
        new Step("J3.2 E/G", RaceCosts.Cost.CostType.Gold, 780),
        new Step("J3.2 Y/A", RaceCosts.Cost.CostType.Gold, 785),
        new Step("C3.2 N/A", RaceCosts.Cost.CostType.Gold, 800),
        new Step("C3.5 N/A", RaceCosts.Cost.CostType.Diamond, 25),
        new Step("J3.5 E/K", RaceCosts.Cost.CostType.Gold, 810),
        new Step("J3.5 U/A", RaceCosts.Cost.CostType.Gold, 815),
        new Step("N3.5 N/A", RaceCosts.Cost.CostType.Gold, 825),
        new Step("J3.7 C/G", RaceCosts.Cost.CostType.Gold, 830),
        new Step("J3.7 U/A", RaceCosts.Cost.CostType.Gold, 835),
        new Step("N3.7 N/A", RaceCosts.Cost.CostType.Diamond, 30),
        new Step("J4.0 U/A", RaceCosts.Cost.CostType.Gold, 850),
    };
    public struct Step
    {
        public string Id;
        public RaceCosts.Cost.CostType Type;
        public int Reward;
        public Step(string _Id, RaceCosts.Cost.CostType _Type, int _Reward)
        {
            this.Id = _Id;
            this.Type = _Type;
            this.Reward = _Reward;
        }
    }

    public static void Initialize()
    {
        // The template stays as child 0, which offsets every race row by one.
        Transform template = ScreenManager.Instance.careerHolder.GetChild(0);

        int i = 0;
        foreach(Step s in CarList)
        {
            Transform t = GameObject.Instantiate(template, ScreenManager.Instance.careerHolder);
            t.GetComponentInChildren<Text>().text = "Race " + (i + 1);
            t.gameObject.SetActive(true);

            // A copy is taken so that each listener keeps its own index rather than the shared
            // counter.
            int index = i;

            t.GetComponentInChildren<Button>().onClick.AddListener(() => { StartCareerRace(s.Id, index); });

            i++;
        }

        // Refreshes the locks and the scroll position each time the panel opens, so progress made
        // in a race shows on return.
        ScreenManager.Instance.careerPanel.onOpening.AddListener(() => { Update();}) ;
    }

    private static void Update()
    {
        bool unlocked;
        for(int i = 0;i < CarList.Length;i++)
        {
            // The +1 skips the template row.
            Transform race = ScreenManager.Instance.careerHolder.GetChild(i + 1);

            // Races up to Career can be played, and races before it are shown as achieved.
            unlocked = i <= UserData.User._Records.Career;
            race.Find("unlocked").gameObject.SetActive(unlocked);
            race.Find("locked").gameObject.SetActive(!unlocked);
            // For example, with Career 3, races 0–3 are unlocked, races 0–2 show as achieved and
            // race 4 onward is locked.
            race.Find("achieved").gameObject.SetActive(i < UserData.User._Records.Career);
        }

        SnapToCurrent();
    }

    private static void SnapToCurrent()
    {
        // With the template at child 0, child Career is the row labelled "Race Career".
        RectTransform current = ScreenManager.Instance.careerHolder.GetChild(UserData.User._Records.Career).GetComponent<RectTransform>();
        // Forces layout so that the row positions read next are current.
        Canvas.ForceUpdateCanvases();

        // The offset between the holder's origin and the row, taken in the view's local space.
        // Moving the holder by it brings the row to the view's origin.
        anchoredPos = (Vector2)ScreenManager.Instance.carrerView.transform.InverseTransformPoint(ScreenManager.Instance.careerHolder.position)
            - (Vector2)ScreenManager.Instance.carrerView.transform.InverseTransformPoint(current.position);
        // Keeps x unchanged, so the snap only scrolls vertically. The row then sits 70 units
        // lower.
        anchoredPos.x = ScreenManager.Instance.careerHolder.anchoredPosition.x;
        anchoredPos += new Vector2(0, -70);

        Manager.Instance.StartCoroutine(SmoothSnap());
    }

    private static IEnumerator SmoothSnap()
    {
        // The counter drops by half a fixed step each tick, which caps the animation at about two
        // seconds. With a fixed step of 0.02, that is 100 ticks.
        float counter = 1;
        while(counter > 0)
        {
            yield return new WaitForFixedUpdate();
            counter -= Time.fixedDeltaTime / 2;
            if (Vector2.Distance(ScreenManager.Instance.careerHolder.anchoredPosition, anchoredPos) > 200)
            {
                // Each tick closes 10·dt of the gap, a fifth at dt 0.02. For example, a gap of
                // 1000 goes to 800, 640 and 512, and falls under 200 after about eight ticks.
                ScreenManager.Instance.careerHolder.anchoredPosition = Vector3.Lerp(ScreenManager.Instance.careerHolder.anchoredPosition, anchoredPos, Time.fixedDeltaTime * 10);
            }
            else
            {
                // Within 200 units it jumps straight to the target and ends.
                ScreenManager.Instance.careerHolder.anchoredPosition = anchoredPos;
                counter = 0;
            }
        }
    }

    private static void AchieveCareer()
    {
        // Advance, redraw, save, then clear the callback so one win counts only once.
        UserData.User._Records.Career++;
        Update();
        UserData.User.Save();
        Manager.Instance.UserWin = null;
    }

    /// <summary>
    /// Reports the reward of the race chosen last by StartCareerRace, so it is only meaningful
    /// after a race has started.
    /// </summary>
    public static int GetReward(out RaceCosts.Cost.CostType Type)
    {
        Type = CarList[CurrentLevel].Type;
        return CarList[CurrentLevel].Reward;
    }
    /// <summary>
    /// For example, with Career 3: level 2 starts a replay that cannot advance, level 3 starts and
    /// a win moves Career to 4, and level 5 starts nothing and clears Active.
    /// </summary>
    private static void StartCareerRace(string Id, int Level)
    {
        Active = Level <= UserData.User._Records.Career;
        CurrentLevel = Level;

        if (Level <= UserData.User._Records.Career)
            Manager.Instance.StartGame(true, Id);

        if(Level == UserData.User._Records.Career)
            Manager.Instance.UserWin = AchieveCareer;
    }
}
