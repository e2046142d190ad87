/*
 * Plays the career ladder from a save whose current car is the fastest one. One test wins the
 * first career race and checks the unlock marks, the opponent, the 5-gem payout and the saved
 * career record. The other clicks a locked race and checks that only the quick race starts and
 * pays.
 */
using Xunit;

public class CareerTests
{
    [Fact]
    public void WinningTheCurrentRaceAdvancesTheLadderAndPaysItsReward()
    {
        string prefs = Host.FastCar();
        // The shifts after clicking Race[1] follow Host.Race(Host.FastShifts): 4.57 − 0.05 = 4.52,
        // then 5.9 − 4.62 = 1.28, 7.25 − 5.95 = 1.3 and 9.27 − 7.3 = 1.97.
        string output = Host.Run(prefs, @"
        wait 4
        click OpenCareer
        wait 0.3
        show careerHolder/Race[1]
        show careerHolder/Race[2]
        click careerHolder/Race[2]
        wait 0.5
        show PanelGame
        click careerHolder/Race[1]
        swipe up
        wait 4.52
        swipe up
        wait 1.28
        swipe up
        wait 1.3
        swipe up
        wait 1.97
        swipe up
        wait 11.5
        show OpponentCar
        show Payout
        click Collect
        wait 1
        click OpenCareer
        wait 0.3
        show careerHolder/Race[1]
        show careerHolder/Race[2]");
        // Splitting at the Collect click separates the career list shown before the race from the
        // one shown after reopening it.
        string[] parts = output.Split("> click Collect");
        Assert.Contains("Race 1\"\n  unlocked\n", parts[0].Replace("\r", ""));
        Assert.Contains("Race 2\"\n  locked\n", parts[0].Replace("\r", ""));
        Assert.Null(Host.Line(parts[0].Split("> click careerHolder/Race[1]")[0], "PanelGame"));
        Assert.Contains("[car D1.5 A/T", Host.Line(output, "OpponentCar"));
        Assert.Equal("Payout \"5 GEMS\"", Host.Line(output, "Payout"));
        Assert.Contains("Race 1\"\n  unlocked\n  achieved\n", parts[1].Replace("\r", ""));
        Assert.Contains("Race 2\"\n  unlocked\n", parts[1].Replace("\r", ""));
        UserData saved = Host.Load(prefs);
        Assert.Equal(1, saved._Records.Career);
        // 25 starting gems plus the 5-gem payout.
        Assert.Equal(30, saved.Amount(UserData.CurrencyTypes.Diamond));
    }

    [Fact]
    public void ALockedRaceStartsNothingAndLeavesTheNextQuickRacesPayout()
    {
        string prefs = Host.FastCar();
        // The Replace puts a click on the locked third race before QuickGame, so exactly one
        // StartGame( line may appear.
        string output = Host.Run(prefs, Host.Race(Host.FastShifts).Replace("wait 4\n", "wait 4\nclick careerHolder/Race[3]\nwait 0.5\n") + "show Payout");
        Assert.Equal(1, Host.Count(output, "StartGame("));
        Assert.Equal("Payout \"500 COINS\"", Host.Line(output, "Payout"));
        Assert.Equal(0, Host.Load(prefs)._Records.Career);
    }
}
