/*
 * Checks the coin and gem shop panels and the purchase path. In the scripted run, clicked products
 * go unpaid and leave the default 1000 coins and 25 gems alone. The direct test sets
 * Store.Billing.AnswerPaid so that InAppPurchase.BuyProductID grants the product.
 */
using System.IO;
using UnityEngine;
using Xunit;
using static UserData;

public class ShopTests
{
    [Fact]
    public void TheShopShowsOneKindOfItemAndAnUnpaidPurchaseGrantsNothing()
    {
        string prefs = Host.Save(u => { });
        string output = Host.Run(prefs, @"
        wait 4
        click ShopCoins
        show PanelShop
        click p2r16000coins
        click ShopGems
        show PanelShop
        click p2r125gems
        wait 0.5");
        string[] shops = output.Split("> show PanelShop");
        Assert.Contains("ShopHeader \"COIN SHOP\"", shops[1]);
        Assert.Contains("p2r16000coins [button]", shops[1]);
        Assert.DoesNotContain("p2r125gems", shops[1]);
        Assert.Contains("ShopHeader \"GEM SHOP\"", shops[2]);
        Assert.Contains("p2r125gems [button]", shops[2]);
        // Only the panel dump before the next ">" is searched for the coin product.
        Assert.DoesNotContain("p2r16000coins", shops[2].Split(">")[0]);
        Assert.Contains("Store: purchase p2r16000coins unpaid", output);
        Assert.Contains("Store: purchase p2r125gems unpaid", output);
        UserData saved = Host.Load(prefs);
        Assert.Equal(1000, saved.Amount(CurrencyTypes.Gold));
        Assert.Equal(25, saved.Amount(CurrencyTypes.Diamond));
    }

    [Fact]
    public void APaidAnswerGrantsWhatTheProductNames()
    {
        // Uses a temp prefs file and a new UserData; the asserts expect 0 gems after the coin buy,
        // unlike the 25 gems that Host.Save starts with.
        PlayerPrefs.Path = Path.GetTempFileName();
        UserData.User = new UserData();
        Store.Billing.AnswerPaid = true;
        try
        {
            InAppPurchase.BuyProductID("p2r16000coins");
        }
        finally
        {
            // Reset in finally so later tests get unpaid answers again, even if the buy throws.
            Store.Billing.AnswerPaid = false;
        }
        Assert.Equal(16000, UserData.User.Amount(CurrencyTypes.Gold));
        Assert.Equal(0, UserData.User.Amount(CurrencyTypes.Diamond));
    }
}
