/*
 * Checks that one watched rewarded video turns the default 1000 coins and 25 gems into 1100 coins
 * and 27 gems with the banner shown, and that a save marked as purchased prints the banner as
 * hidden.
 */
using Xunit;
using static UserData;

public class AdTests
{
    [Fact]
    public void AWatchedVideoPays100CoinsAnd2GemsAndTheBannerShows()
    {
        string prefs = Host.Save(u => { });
        string output = Host.Run(prefs, @"
        wait 4
        click WatchVideo
        wait 1
        show");
        Assert.Contains("Video played: rewardedVideo", output);
        Assert.Contains("Banner: shown", output);
        Assert.Equal("GoldText \"1100\"", Host.Line(output, "GoldText"));
        UserData saved = Host.Load(prefs);
        Assert.Equal(1100, saved.Amount(CurrencyTypes.Gold));
        Assert.Equal(27, saved.Amount(CurrencyTypes.Diamond));
    }

    [Fact]
    public void APurchasedGameShowsNoBanner()
    {
        string output = Host.Run(Host.Save(u => u.HasPurchasedTheGame = true), @"
        wait 4
        show");
        Assert.Contains("Banner: hidden", output);
        Assert.Equal("NoAdCoins", Host.Line(output, "NoAdCoins"));
    }
}
