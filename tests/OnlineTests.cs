/*
 * Runs online matches against a relay server that RelayServer starts once. The xunit collection
 * fixture shares that server across the "relay" collection, so these tests run one at a time on
 * its port. Find is a format string taking the username; Fast and Slow are the race scripts of the
 * winner and the loser.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Xunit;
using static UserData;

/// <summary>Starts the relay server stand-in for the online tests, which share its port.</summary>
public class RelayServer : IDisposable
{
    readonly Process server = Host.Start("stubs/RelayServer", "RelayServer.dll", "");

    public RelayServer()
    {
        server.StandardInput.Close();
        // Blocks until the server prints its first line, before any test uses it.
        server.StandardOutput.ReadLine();
    }

    public void Dispose()
    {
        server.Kill();
    }
}

[CollectionDefinition("relay")]
public class RelayCollection : ICollectionFixture<RelayServer> { }

[Collection("relay")]
public class OnlineTests
{
    const string Find = @"
        wait 4
        type UsernameInput {0}
        click FindMatch
        wait 9";

    /// <summary>The winner shifts near each red line; the loser, in the slowest car, every two seconds.</summary>
    const string Fast = @"
        swipe up
        wait 3.5
        swipe up
        wait 1.3
        swipe up
        wait 1.35
        swipe up
        wait 2
        swipe up
        wait 2
        show OpponentCar
        show OnlineUsername
        wait 12";
    /// <summary>
    /// The loser shifts four times, two seconds apart.
    /// </summary>
    const string Slow = @"
        swipe up
        wait 2
        swipe up
        wait 2
        swipe up
        wait 2
        swipe up
        show OpponentCar
        show OnlineUsername
        wait 15";

    [Fact]
    public void TwoPlayersArePairedRaceAndAgreeOnTheWinner()
    {
        // Alice has the fastest car and bob the default 25 gems. Each pays one gem to enter and
        // the winner collects 5, hence 25 − 1 + 5 and 25 − 1.
        string alice = Host.FastCar(), bob = Host.Save(u => { });
        var fb = new Dictionary<string, string> { { "FB_USER_ID", "1001" }, { "FB_USER_NAME", "Alice" } };
        // The first player logs in with Facebook at 3.5 seconds, so Alice replaces the typed name.
        // "wait 4" becomes "wait 0.5" so FindMatch is still clicked at about 4 seconds.
        var first = Host.Begin(alice, "wait 3.5\nclick facebookLogin\n" + string.Format(Find, "ignored").Replace("wait 4", "wait 0.5") + Fast + "\nshow PanelRaceFinished\nclick Collect\nwait 1\nshow OnlineRecord", fb);
        // The pause lets the first game reach FindMatch before the second starts.
        System.Threading.Thread.Sleep(500);
        string second = Host.Run(bob, string.Format(Find, "bob") + Slow + "\nshow PanelRaceFinished\nclick Collect\nwait 1\nshow OnlineRecord");
        string winner = first();

        // The second player sees the first by its FB_USER_ID, 1001, and by its account name.
        Assert.Contains("OnPlayerConnected () 1001", second);
        Assert.Contains("[car J4.0 U/A gear=", Host.Line(second, "OpponentCar"));
        Assert.Equal("Name \"Alice\"", Host.Line(second, "Name"));
        Assert.Contains("[car D1.5 A/T gear=", Host.Line(winner, "OpponentCar"));
        Assert.Equal("Name \"bob\"", Host.Line(winner, "Name"));
        Assert.Equal("MatchResultWin", Host.Line(winner, "MatchResultWin"));
        Assert.Equal("MatchResultLose", Host.Line(second, "MatchResultLose"));
        Assert.Equal("Payout \"5 GEMS\"", Host.Line(winner, "Payout"));
        Assert.Equal("OnlineRecord \"1 (W) - 0 (L)\"", Host.Line(winner, "OnlineRecord"));
        Assert.Equal("OnlineRecord \"0 (W) - 1 (L)\"", Host.Line(second, "OnlineRecord"));
        Assert.Equal(25 - 1 + 5, Host.Load(alice).Amount(CurrencyTypes.Diamond));
        Assert.Equal(25 - 1, Host.Load(bob).Amount(CurrencyTypes.Diamond));
    }

    [Fact]
    public void AfterTheRaceARematchRequestIsShownAndAnsweredWithANewRace()
    {
        string alice = Host.FastCar(), bob = Host.Save(u => { });
        // Bob's script clicks rematch about 21 seconds after matching, before alice's does at
        // about 24. So alice sees bob's request, and each process must print StartGame( twice.
        var first = Host.Begin(alice, string.Format(Find, "alice") + Fast + @"
        wait 2
        show OpponentRematch
        click UserRematch
        wait 8");
        System.Threading.Thread.Sleep(500);
        string second = Host.Run(bob, string.Format(Find, "bob") + Slow + @"
        click UserRematch
        wait 0.5
        show WaitingBox
        wait 10");
        string winner = first();
        Assert.Equal("OpponentRematch \"bob wants to rematch.\"", Host.Line(winner, "OpponentRematch"));
        Assert.Equal("OpponentWaiting \"Waiting response from alice\"", Host.Line(second, "OpponentWaiting"));
        Assert.Equal(2, Host.Count(winner, "StartGame("));
        Assert.Equal(2, Host.Count(second, "StartGame("));
    }

    [Fact]
    public void WithNoOpponentIn15SecondsABotIsRacedUnderOnlineRules()
    {
        string prefs = Host.FastCar(u => { }, new Dictionary<string, object> { { "achievements", "{\"saved\":[{\"type\":0,\"count\":1},{\"type\":18,\"count\":4}]}" } });
        // 2 + 16.5 seconds after FindMatch passes the 15 seconds with no opponent, so a bot race
        // starts.
        string output = Host.Run(prefs, string.Format(Find, "solo").Replace("wait 9", "wait 2\nshow PanelWaiting\nwait 16.5") + @"
        show OnlineUsername
        wait 3" + Fast + "\nshow PanelRaceFinished");
        Assert.Contains("Gauge [rotation", Host.Line(output, "Gauge"));
        Assert.Contains("Need to fake match now.", output);
        Assert.Contains("StartGame(): FakeOnline", output);
        // The shown opponent name must be one of CarData.BotList.
        Assert.Contains(Host.Line(output, "Name").Split('"')[1], CarData.BotList);
        Assert.Equal("MatchResultWin", Host.Line(output, "MatchResultWin"));
        Assert.Equal("Payout \"5 GEMS\"", Host.Line(output, "Payout"));
        Assert.Contains("Achievement reported: ACHIEVEMENT_ID_J40UA_ONLINE_RACES_X_5 100%", output);
        Assert.Contains("Achievement reported: ACHIEVEMENT_ID_WIN_1ST_RACE 100%", output);
        UserData saved = Host.Load(prefs);
        Assert.Equal(1, saved._Records.WonOnline);
        // Collect is never clicked here, so the shown 5 gems are not added: 25 − 1 = 24.
        Assert.Equal(24, saved.Amount(CurrencyTypes.Diamond));
    }

    [Fact]
    public void WithNoUsernameOrNoGemsNothingStarts()
    {
        // With no username only the placeholder prompt shows. With a name but zero gems the
        // waiting panel never appears, and in both cases no RequestInternet is printed.
        string output = Host.Run(Host.Save(u => { }), @"
        wait 4
        click FindMatch
        wait 0.2
        show UsernameInput");
        Assert.Equal("Placeholder \"Enter a username.\"", Host.Line(output, "Placeholder"));
        Assert.DoesNotContain("RequestInternet", output);

        output = Host.Run(Host.Save(u => u.Currencies.Find(x => x.Type == CurrencyTypes.Diamond).Amount = 0), @"
        wait 4
        type UsernameInput nogems
        click FindMatch
        wait 1
        show PanelWaiting");
        Assert.DoesNotContain("RequestInternet", output);
        Assert.Null(Host.Line(output, "PanelWaiting"));
    }
}
