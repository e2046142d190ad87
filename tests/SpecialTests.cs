/*
 * Checks the offers after the tenth completed race. Prefs start a few races short, each scripted
 * race ends with Collect, and the tests read the notification header, the remove-ads animator, the
 * saved balances and the offer type.
 */
using Xunit;
using static UserData;

public class SpecialTests
{
    static string Collect = "\nclick Collect\nwait 1\n";

    [Fact]
    public void TheTenthRaceOffersTheCoinSpecialWhichUnpaidGrantsNothingAndEveryThirdRaceShowsRemoveAds()
    {
        // Seven completed races plus the three run here make ten.
        string prefs = Host.FastCar(u => u._Records.CompletedAll = 7);
        string race = Host.Race(Host.FastShifts) + Collect;
        string output = Host.Run(prefs, race + race + race + @"
        show PanelNotification
        show RemoveAdsAnimator
        click NotifOk
        wait 8
        show RemoveAdsAnimator");
        // Only one notification appears across the three races, and it is the coin special.
        Assert.Equal(1, Host.Count(output, "NotificationHeaderText"));
        Assert.Equal("NotificationHeaderText \"COIN SPECIAL\"", Host.Line(output, "NotificationHeaderText"));
        string[] prompts = output.Split("> show RemoveAdsAnimator");
        Assert.Equal("RemoveAdsAnimator [animator Appear]", Host.Line(prompts[1], "RemoveAdsAnimator"));
        Assert.Equal("RemoveAdsAnimator [animator Disappear]", Host.Line(prompts[2], "RemoveAdsAnimator"));
        Assert.Contains("Store: purchase p2r16000coins unpaid", output);
        UserData saved = Host.Load(prefs);
        // The unpaid special adds nothing, which leaves the starting 1000 plus three 500-coin
        // wins.
        Assert.Equal(1000 + 3 * 500, saved.Amount(CurrencyTypes.Gold));
    }

    [Fact]
    public void TheVideoDealsOkPlaysAVideoFor250CoinsAnd2Gems()
    {
        string prefs = Host.FastCar(u =>
        {
            // One more race makes ten, and the VideoAd type picks the video deal.
            u._Records.CompletedAll = 9;
            u._TenMatchType = TenMatchType.VideoAd;
        });
        string output = Host.Run(prefs, Host.Race(Host.FastShifts) + Collect + @"
        show NotificationHeaderText
        click NotifOk
        wait 1
        show PanelNotification");
        Assert.Equal("NotificationHeaderText \"VIDEO DEAL\"", Host.Line(output, "NotificationHeaderText"));
        Assert.Null(Host.Line(output.Split("> click NotifOk")[1], "PanelNotification"));
        UserData saved = Host.Load(prefs);
        Assert.Equal(1000 + 500 + 250, saved.Amount(CurrencyTypes.Gold));
        Assert.Equal(27, saved.Amount(CurrencyTypes.Diamond));
        // After the video, the saved offer type moves on to Coin; the balances are 1000 + 500 +
        // 250 coins and 25 + 2 gems.
        Assert.Equal(TenMatchType.Coin, saved._TenMatchType);
    }
}
