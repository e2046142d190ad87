/*
 * Checks that car unlocks count toward achievements across two runs that share one save file. The
 * first run starts from 5000 coins and a saved achievement entry, unlocks one car, and must report
 * nothing. The second run unlocks another car and must report the unlock achievement and a
 * leaderboard score of 2.
 */
using System.Collections.Generic;
using Xunit;

public class AchievementTests
{
    [Fact]
    public void UnlocksCountAcrossRestartsAndAreReportedAtTheirNumber()
    {
        var prefsData = new Dictionary<string, object> { { "achievements", "{\"saved\":[{\"type\":6,\"count\":3}]}" } };
        // Both Host.Run calls pass this same prefs path, so the second run starts from what the
        // first run saved.
        string prefs = Host.Save(u => u.Currencies.Find(x => x.Type == UserData.CurrencyTypes.Gold).Amount = 5000, prefsData);
        string first = Host.Run(prefs, @"
        wait 4
        click L1.5 GK/unlock");
        Assert.DoesNotContain("Achievement reported", first);
        string second = Host.Run(prefs, @"
        wait 4
        click L1.5 ZE/unlock
        click Achievements
        click Leaderboards");
        Assert.Contains("Achievement reported: ACHIEVEMENT_ID_UNLOCK_5_CARS 100%", second);
        Assert.Contains("Achievements: ACHIEVEMENT_ID_UNLOCK_5_CARS 100%", second);
        Assert.Contains("Leaderboards: LEADERBOARD_ID_CARS_UNLOCKED 2", second);
        Assert.Contains("{\"type\":7,\"count\":2}", Host.Pref(prefs, "achievements"));
    }
}
