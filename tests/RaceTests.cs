/*
 * Drives whole quick races through Host.Run with a command script and saved prefs, then checks the
 * printed screen lines and the UserData that Host.Load reads back from the same prefs.
 * Host.Race(Host.FastShifts) gives a winning race script, which tests extend by string replacement
 * or by appending commands. The output is cut at echoed commands such as "> show PanelGame" so a
 * test can check what was shown before and after a step.
 */
using Xunit;
using static Challenges.Challenge;

public class RaceTests
{
    [Fact]
    public void QuickRaceWonByShiftingAtTheRedLinePays500()
    {
        var prefsData = Host.Pair(new Challenges.Challenge(Type.CompleteXQuickRaces, 5), new Challenges.Challenge(Type.XPerfectShifts, 10));
        // Seeds a saved achievement count of 4 before the race, and the test expects both the
        // first-win and the five-win achievements reported at 100% after this one win.
        prefsData["achievements"] = "{\"saved\":[{\"type\":1,\"count\":4}]}";
        string prefs = Host.FastCar(u => { }, prefsData);
        // Replace changes every match, so a PowerShift show goes before each "wait 1.28", and
        // "wait 11.5" becomes 5 + 6.5 seconds: the same span, with a firework show in between.
        string output = Host.Run(prefs, Host.Race(Host.FastShifts).Replace("wait 1.28", "show PowerShift\nwait 1.28").Replace("wait 11.5", "wait 5\nshow FireworkColorful\nwait 6.5") + @"
        show PanelRaceFinished
        click Collect
        wait 2
        show PanelMenu");
        Assert.Equal("PowerShift", Host.Line(output, "PowerShift"));
        Assert.Equal("MatchResultWin", Host.Line(output, "MatchResultWin"));
        Assert.Null(Host.Line(output, "MatchResultLose"));
        Assert.EndsWith("#43B759", Host.Line(output, "FinishTimeUser"));
        Assert.Equal("Payout \"500 COINS\"", Host.Line(output, "Payout"));
        Assert.Equal("GoldText \"1500\"", Host.Line(output, "GoldText"));
        // One race of the five-race challenge is 20%; the shift challenge may land anywhere from
        // 10% to 40% of its 10 shifts.
        Assert.Equal("ProgressText0 \"%20\"", Host.Line(output, "ProgressText0"));
        Assert.Matches("^ProgressText1 \"%[1-4]0\"$", Host.Line(output, "ProgressText1"));
        Assert.Contains("Achievement reported: ACHIEVEMENT_ID_WIN_1ST_RACE 100%", output);
        Assert.Contains("Achievement reported: ACHIEVEMENT_ID_WIN_5_RACES 100%", output);
        Assert.StartsWith("FireworkColorful", Host.Line(output, "FireworkColorful"));
        UserData saved = Host.Load(prefs);
        Assert.Equal(25, saved.Amount(UserData.CurrencyTypes.XP));
        Assert.Equal(1, saved._Records.Won);
        Assert.Equal(1, saved._Records.CompletedAll);
    }

    [Fact]
    public void QuickRaceLostInFirstGearPays25AndASwipeDownInNeutralDoesNothing()
    {
        string prefs = Host.Save(u => { });
        string output = Host.Run(prefs, @"
        wait 4
        click QuickGame
        wait 3.2
        swipe down
        wait 0.2
        show CurrentGear
        swipe up
        wait 4
        show PanelGame
        wait 26
        show PanelRaceFinished
        click Collect
        wait 1");
        // Part 0 is the countdown, where the swipe down in neutral leaves the gear at N; part 1
        // comes after the swipe up into first gear.
        string[] hud = output.Split("> show PanelGame");
        Assert.Equal("CurrentGear \"N\"", Host.Line(hud[0], "CurrentGear"));
        Assert.Equal("CurrentGear \"1\"", Host.Line(hud[1], "CurrentGear"));
        Assert.Equal("RPMPointer [rotation -90]", Host.Line(hud[1], "RPMPointer"));
        Assert.Equal("ShiftBand [image high]", Host.Line(hud[1], "ShiftBand"));
        Assert.Equal("MatchResultLose", Host.Line(output, "MatchResultLose"));
        Assert.EndsWith("#FF0000", Host.Line(output, "FinishTimeUser"));
        Assert.Equal("Payout \"25 COINS\"", Host.Line(output, "Payout"));
        // A lost race offers no payout boost button, and its 25 coins land on the starting 1000.
        Assert.Null(Host.Line(output, "PayoutButton"));
        UserData saved = Host.Load(prefs);
        Assert.Equal(1025, saved.Amount(UserData.CurrencyTypes.Gold));
        Assert.Equal(1, saved._Records.Lose);
    }

    [Fact]
    public void BoostRaisesThePayoutBeforeCollect()
    {
        string prefs = Host.FastCar();
        string output = Host.Run(prefs, Host.Race(Host.FastShifts) + @"
        click PayoutButton
        wait 1
        show Payout
        click Collect
        wait 1");
        // The boost turns the 500-coin win payout into 625, which is 1.25 times as much, before
        // Collect adds it to the starting 1000.
        Assert.Contains("Boost payout 625", output);
        Assert.Equal("Payout \"625 COINS\"", Host.Line(output, "Payout"));
        Assert.Equal(1625, Host.Load(prefs).Amount(UserData.CurrencyTypes.Gold));
    }

    [Fact]
    public void XPPastTheNextLevelLevelsUp()
    {
        // 90 XP plus the 25 a win adds passes level 1; the saved XP is 0 afterwards, so none of
        // the surplus carries over.
        string prefs = Host.FastCar(u => u.Currencies.Find(x => x.Type == UserData.CurrencyTypes.XP).Amount = 90);
        string output = Host.Run(prefs, Host.Race(Host.FastShifts) + @"
        show PanelNotification
        show XPText
        show ChallengeCoinReward");
        Assert.Equal("NotificationHeaderText \"LEVEL UP\"", Host.Line(output, "NotificationHeaderText"));
        Assert.Equal("XPText \"2\"", Host.Line(output, "XPText"));
        Assert.Equal("ChallengeCoinReward \"210\"", Host.Line(output, "ChallengeCoinReward"));
        UserData saved = Host.Load(prefs);
        Assert.Equal(2, saved.Amount(UserData.CurrencyTypes.Level));
        Assert.Equal(0, saved.Amount(UserData.CurrencyTypes.XP));
    }
}
