/*
 * Runs a first start on empty prefs, where swipes drive the tutorial race and a welcome notice
 * follows Collect. It then starts again on the same prefs and checks that the menu loads without
 * the tutorial.
 */
using Xunit;

public class StartTests
{
    [Fact]
    public void FirstStartRunsTheTutorialThenASecondStartGoesToTheMenu()
    {
        string prefs = Host.Save();
        string first = Host.Run(prefs, @"
        wait 4
        swipe up
        wait 2
        show PlayerCar
        show GoldText
        show DiamondText
        show AssetLoadFill
        wait 1.5
        swipe up
        wait 1.4
        swipe up
        wait 1.4
        swipe up
        wait 2
        swipe up
        wait 14
        click Collect
        wait 1
        show NotificationHeaderText");
        Assert.Contains("LoginResult (): True", first);
        Assert.Contains("StartGame(): AI", first);
        Assert.Contains("[car J3.2 E/G", Host.Line(first, "PlayerCar"));
        Assert.Equal("NotificationHeaderText \"WELCOME\"", Host.Line(first, "NotificationHeaderText"));
        Assert.Matches(@"^AssetLoadFill \[image( fill=1)?\]$", Host.Line(first, "AssetLoadFill"));

        string second = Host.Run(prefs, @"
        wait 5
        show PanelMenu
        show UserCar");
        Assert.DoesNotContain("StartGame", second);
        Assert.DoesNotContain("Exception", second);
        // The first run's coin and gem labels come from before the tutorial payout; the second run
        // shows 1500 coins.
        Assert.Equal("GoldText \"1000\"", Host.Line(first, "GoldText"));
        Assert.Equal("DiamondText \"25\"", Host.Line(first, "DiamondText"));
        Assert.Equal("GoldText \"1500\"", Host.Line(second, "GoldText"));
        // XPText shows 1 here, and 2 after the level-up in RaceTests.
        Assert.Equal("XPText \"1\"", Host.Line(second, "XPText"));
        Assert.Contains("[car D1.5 A/T", Host.Line(second, "UserCar"));
        // Each of the 54 race rows has either an unlock or a select button, plus a "Race" label.
        Assert.Equal(54, Host.Count(second, "unlock [button]") + Host.Count(second, "select [button]"));
        Assert.Equal(6, Host.Count(second, "Info \""));
        Assert.Equal(54, Host.Count(second, "Label \"Race "));
        Assert.Equal(2, Host.Count(second, "ProgressText"));
    }
}
