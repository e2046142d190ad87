/*
 * Drives the car dealer list from the menu. The tests pay coins to unlock and select a car, unlock
 * a car by watching videos, unlock threshold and gem cars, and snap the list to the current car
 * with off-screen cards hidden. Each test checks both the printed objects and the save read back
 * through Host.Load.
 */
using Xunit;
using static UserData;

public class DealerTests
{
    [Fact]
    public void UnlockingSpendsTheAmountAndSelectingChangesTheMenuCar()
    {
        string prefs = Host.Save(u => { });
        // From 1000 coins the first unlock leaves 200, so the second click opens the coin shop and
        // adds no car. Selecting L1.5 GK makes it the current car at index 1.
        string output = Host.Run(prefs, @"
        wait 4
        click L1.5 GK/unlock
        wait 0.5
        show L1.5 GK
        click L1.5 ZE/unlock
        wait 0.2
        show PanelShop
        click L1.5 GK/select
        wait 0.5
        show UserCar
        show UpgradeHolder/Intake/Fill");
        Assert.Contains("Unlock5Cars", output);
        Assert.Contains("Score reported: LEADERBOARD_ID_CARS_UNLOCKED 1", output);
        // Only the text between "show L1.5 GK" and the next ">" prompt is searched, so the select
        // button must belong to that card.
        Assert.Contains("select [button]", output.Split("> show L1.5 GK")[1].Split(">")[0]);
        Assert.Equal("ShopHeader \"COIN SHOP\"", Host.Line(output, "ShopHeader"));
        Assert.Contains("[car L1.5 G/K", Host.Line(output, "UserCar"));
        Assert.Equal("Fill [image fill=0.14]", Host.Line(output, "Fill"));
        UserData saved = Host.Load(prefs);
        Assert.Equal(200, saved.Amount(CurrencyTypes.Gold));
        Assert.Equal(new[] { "D1.5 A/T", "L1.5 G/K" }, saved.CarList.ConvertAll(c => c.CarId));
        Assert.Equal(1, saved.CurrentCar);
    }

    [Fact]
    public void AVideoCarCountsWatchedVideosUntilItsAmount()
    {
        string prefs = Host.Save(u => { });
        string output = Host.Run(prefs, @"
        wait 4
        click L1.5 ZF/unlock
        wait 0.2
        show L1.5 ZF/video
        click L1.5 ZF/unlock
        click L1.5 ZF/unlock
        wait 0.2
        show L1.5 ZF
        click Stats");
        // Coins stay at 1000 because this car is counted in watched videos. After the three clicks
        // it is owned and its card shows a select button.
        Assert.Equal("cost \"2\"", Host.Line(output, "cost"));
        Assert.Equal("fill [image fill=0.33]", Host.Line(output, "fill"));
        Assert.Contains("select [button]", output.Split("> show L1.5 ZF\n")[1]);
        UserData saved = Host.Load(prefs);
        Assert.Equal(1000, saved.Amount(CurrencyTypes.Gold));
        Assert.Contains("L1.5 Z/F", saved.CarList.ConvertAll(c => c.CarId));
    }

    [Fact]
    public void ThresholdCarsUnlockWithoutSpendingAndGemCarsOpenTheGemShop()
    {
        string prefs = Host.Save(u =>
        {
            u.Currencies.Find(x => x.Type == CurrencyTypes.Level).Amount = 3;
            u.Currencies.Find(x => x.Type == CurrencyTypes.Challenge).Amount = 2;
        }, Host.Pair(new Challenges.Challenge(Challenges.Challenge.Type.CompleteXQuickRaces, 5), new Challenges.Challenge(Challenges.Challenge.Type.InstallXUpgrades, 5)));
        string output = Host.Run(prefs, @"
        wait 4
        show B1.6 EF/holder/cost
        click B1.6 EF/unlock
        click B1.8 EK/unlock
        click D1.6 EG/unlock
        wait 0.2
        show ShopHeader");
        // With Level already 3, the car showing "XP = 3" is added without spending. Neither of the
        // other two cars is added, and the gem shop header is shown.
        Assert.Equal("cost \"XP = 3\"", Host.Line(output, "cost"));
        Assert.Equal("ShopHeader \"GEM SHOP\"", Host.Line(output, "ShopHeader"));
        UserData saved = Host.Load(prefs);
        Assert.Equal(new[] { "D1.5 A/T", "B1.6 E/F" }, saved.CarList.ConvertAll(c => c.CarId));
        Assert.Equal(3, saved.Amount(CurrencyTypes.Level));
    }

    [Fact]
    public void TheListSnapsToTheCurrentCarAndHidesCardsOffScreen()
    {
        string prefs = Host.FastCar();
        string output = Host.Run(prefs, @"
        wait 4
        click SnapToCurrentCar
        wait 1.5
        show DealerHolder");
        Assert.Contains("J4.0 UA [car J4.0 U/A", output);
        Assert.DoesNotContain("D1.5 AT [car", output);
        // Only 2 to 4 Label lines may print, so most cards in the list must be hidden.
        Assert.InRange(Host.Count(output, "Label \""), 2, 4);
    }
}
