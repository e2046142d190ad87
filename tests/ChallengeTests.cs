
/*
 * Checks the daily challenge pair that Host.Pair writes into the save, whose deadline is 20 hours
 * ahead. The tests cover its names, its percent progress and payout notice, when a new pair is
 * drawn, and that minutes of play count. Made gives a challenge a preset Progress, so a test can
 * start one already finished or partway.
 */
using System.Collections.Generic;
using Xunit;
using static Challenges.Challenge;
using static UserData;

public class ChallengeTests
{
    static Challenges.Challenge Made(Type type, int count, int progress, string target = null)
    {
        return new Challenges.Challenge(type, count, target) { Progress = progress };
    }

    [Fact]
    public void ThePairShowsNamesAndProgressAndFinishingBothPaysWithANotice()
    {
        // The first challenge is already at 5 of 5, so unlocking two cars (800 and 1000 coins)
        // finishes the pair and pays 200 coins and 20 gems: 25 + 20 = 45 gems.
        string prefs = Host.Save(u => u.Currencies.Find(x => x.Type == CurrencyTypes.Gold).Amount = 3000, Host.Pair(Made(Type.WinXRacesWithYCar, 5, 5, "D1.5 A/T"), Made(Type.UnlockXCars, 2, 0)));
        string output = Host.Run(prefs, @"
        wait 4
        show Challenges
        click L1.5 GK/unlock
        wait 0.3
        show Challenges/ProgressText1
        click L1.5 ZE/unlock
        wait 0.5
        show Challenges
        show PanelNotification");
        Assert.Contains("Challenge0 \"WIN 5 RACES WITH D1.5 A/T\"", output);
        Assert.Contains("Challenge1 \"UNLOCK 2 CARS\"", output);
        Assert.Contains("ProgressText0 \"%100\"", output);
        Assert.Contains("ProgressText1 \"%50\"", output);
        // Only the leading 19 or 20 is checked, because the 20-hour deadline from Host.Pair has
        // shrunk a little by the time it is shown.
        Assert.Matches("^CounterText \"(19|20):", Host.Line(output, "CounterText"));
        Assert.Equal("ChallengesCompleted \"1\"", Host.Line(output, "ChallengesCompleted"));
        Assert.Equal("NotificationHeaderText \"A GREAT JOB\"", Host.Line(output, "NotificationHeaderText"));
        Assert.Contains("You have earned 200 Coins & 20 Gems.", output);
        UserData saved = Host.Load(prefs);
        Assert.Equal(3000 - 800 - 1000 + 200, saved.Amount(CurrencyTypes.Gold));
        Assert.Equal(45, saved.Amount(CurrencyTypes.Diamond));
        Assert.Equal(2, saved.Amount(CurrencyTypes.Level));
        Assert.Equal(1, saved.Amount(CurrencyTypes.Challenge));
    }

    /// <summary>
    /// A deadline one minute past must count one day after, and one 48 hours ahead must count none.
    /// In both cases each challenge restarts at %0 and the new deadline lies more than 23 hours
    /// ahead.
    /// </summary>
    [Theory]
    [InlineData(-1, 1)]
    [InlineData(48 * 60, 0)]
    public void ANewDayOrADeadlineMoreThanADayAheadDrawsANewPair(int minutesLeft, int days)
    {
        Dictionary<string, object> pair = Host.Pair(Made(Type.CompleteXQuickRaces, 5, 3), Made(Type.UnlockXCars, 2, 1));
        pair["lastdate"] = System.DateTime.Now.AddMinutes(minutesLeft).ToString(System.Globalization.CultureInfo.InvariantCulture);
        string prefs = Host.Save(u => { }, pair);
        string output = Host.Run(prefs, @"
        wait 4
        show Challenges");
        Assert.Equal("ProgressText0 \"%0\"", Host.Line(output, "ProgressText0"));
        Assert.Equal("ProgressText1 \"%0\"", Host.Line(output, "ProgressText1"));
        Assert.Matches("^Challenge0 \"(WIN|COMPLETE) ", Host.Line(output, "Challenge0"));
        Assert.Equal(days, Host.Load(prefs).Amount(CurrencyTypes.DaysAfter));
        Assert.True(System.DateTime.Parse(Host.Pref(prefs, "lastdate"), System.Globalization.CultureInfo.InvariantCulture) > System.DateTime.Now.AddHours(23));
    }

    [Fact]
    public void AMinuteOfPlayCountsTowardThePlayChallenge()
    {
        // 63 seconds covers the usual 4-second start plus a full minute; 1 of 5 minutes shows as
        // %20.
        string output = Host.Run(Host.Save(u => { }, Host.Pair(Made(Type.CompleteXQuickRaces, 5, 0), Made(Type.PlayGameForXMinutes, 5, 0))), @"
        wait 63
        show ProgressText1");
        Assert.Equal("ProgressText1 \"%20\"", Host.Line(output, "ProgressText1"));
    }
}
