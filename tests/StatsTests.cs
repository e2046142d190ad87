/*
 * Seeds records, two extra cars and a days counter, opens the stats panel, and checks each label
 * against the seeded value.
 */
using Xunit;
using static Challenges.Challenge;

public class StatsTests
{
    [Fact]
    public void TheStatsPanelShowsRacesCarsAndDays()
    {
        string prefs = Host.Save(u =>
        {
            u._Records = new UserData.Records { CompletedAll = 7, WonOnline = 3, LoseOnline = 2 };
            u.CarList.Add(new UserData.Car("L1.5 G/K"));
            u.CarList.Add(new UserData.Car("L1.5 Z/F"));
            u.Currencies.Find(x => x.Type == UserData.CurrencyTypes.DaysAfter).Amount = 4;
        }, Host.Pair(new Challenges.Challenge(Type.CompleteXQuickRaces, 5), new Challenges.Challenge(Type.InstallXUpgrades, 5)));
        string output = Host.Run(prefs, @"
        wait 4
        click Stats
        show PanelStats
        show OnlineRecord");
        // RacesWon shows the seeded CompletedAll of 7, and OnlineRecord joins WonOnline and
        // LoseOnline.
        Assert.Equal("RacesWon \"7\"", Host.Line(output, "RacesWon"));
        Assert.Equal("CarsUnlocked \"2\"", Host.Line(output, "CarsUnlocked"));
        // DaysPlayed reads the DaysAfter currency.
        Assert.Equal("DaysPlayed \"4\"", Host.Line(output, "DaysPlayed"));
        Assert.Equal("OnlineRecord \"3 (W) - 2 (L)\"", Host.Line(output, "OnlineRecord"));
    }
}
