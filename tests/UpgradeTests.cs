/*
 * Checks buying part upgrades in the upgrade view. Drags on UpgradeView pick a part, and Upgrade
 * charges coins or gems and counts toward challenges. When the balance is too low, the matching
 * shop opens instead.
 */
using Xunit;
using static Challenges.Challenge;
using static UserData;

public class UpgradeTests
{
    [Fact]
    public void UpgradingTheSnappedPartChargesAndCountsAndAMaxedPartCostsNothing()
    {
        string prefs = Host.Save(u =>
        {
            u.Currencies.Find(x => x.Type == CurrencyTypes.Gold).Amount = 10000;
            u.Currencies.Find(x => x.Type == CurrencyTypes.Diamond).Amount = 200;
            // Items[5] at level 7 is the maxed part that the last click reaches.
            u.CarList[0].Items[5].Level = 7;
        }, Host.Pair(new Challenges.Challenge(Type.InstallXUpgrades, 5), new Challenges.Challenge(Type.InstallXYUpgrades, 5, "Turbo")));
        // Drags add up at 420 per part: -420 picks part 1, a further -840 picks part 3, and
        // another -840 picks part 5, which matches the saved levels.
        string output = Host.Run(prefs, @"
        wait 4
        drag UpgradeView -420
        wait 0.3
        click Upgrade
        wait 0.5
        show UpgradeHolder/Ignition
        drag UpgradeView -840
        wait 0.3
        click Upgrade
        drag UpgradeView -840
        wait 0.3
        click Upgrade
        wait 0.5
        show Challenges");
        // Level 2 of the 7 levels the maxed part holds gives 2 / 7 = 0.286, shown as 0.29.
        Assert.Equal("Fill [image fill=0.29]", Host.Line(output, "Fill"));
        Assert.Equal("cost \"x2750\"", Host.Line(output, "cost"));
        // 40% is 2 of 5 upgrades, so the click on the maxed part was not counted.
        Assert.Equal("ProgressText0 \"%40\"", Host.Line(output, "ProgressText0"));
        Assert.Equal("ProgressText1 \"%20\"", Host.Line(output, "ProgressText1"));
        UserData saved = Host.Load(prefs);
        Assert.Equal(new[] { 1, 2, 1, 2, 1, 7 }, System.Array.ConvertAll(saved.CarList[0].Items, i => i.Level));
        // The two charged upgrades took 2500 coins and 150 gems, and the maxed part charged
        // nothing.
        Assert.Equal(7500, saved.Amount(CurrencyTypes.Gold));
        Assert.Equal(50, saved.Amount(CurrencyTypes.Diamond));
        Assert.Equal(20, saved.Amount(CurrencyTypes.XP));
    }

    [Fact]
    public void TooLittleMoneyOpensThatShop()
    {
        string prefs = Host.Save(u => { });
        string output = Host.Run(prefs, @"
        wait 4
        click Upgrade
        wait 0.2
        show ShopHeader
        click CloseShop
        drag UpgradeView -1260
        wait 0.3
        click Upgrade
        wait 0.2
        show ShopHeader");
        string[] shops = output.Split("> show ShopHeader");
        // Part 0 with the default 1000 coins opens the coin shop; part 3, reached at -1260, opens
        // the gem shop.
        Assert.Equal("ShopHeader \"COIN SHOP\"", Host.Line(shops[1], "ShopHeader"));
        Assert.Equal("ShopHeader \"GEM SHOP\"", Host.Line(shops[2], "ShopHeader"));
        Assert.All(Host.Load(prefs).CarList[0].Items, i => Assert.Equal(1, i.Level));
    }
}
