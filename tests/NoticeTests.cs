/*
 * Finishes a challenge preset at 5 of 5 by unlocking a car, then checks that the notice's close
 * button hides it and that no "Store:" line is printed.
 */
using Xunit;
using static Challenges.Challenge;

public class NoticeTests
{
    [Fact]
    public void CloseHidesTheNoticeWithoutItsOkAction()
    {
        var done = new Challenges.Challenge(Type.InstallXUpgrades, 5) { Progress = 5 };
        string prefs = Host.Save(u => { }, Host.Pair(done, new Challenges.Challenge(Type.UnlockXCars, 1)));
        string output = Host.Run(prefs, @"
        wait 4
        click L1.5 GK/unlock
        wait 0.2
        show NotificationHeaderText
        click NotifClose
        wait 0.2
        show PanelNotification");
        Assert.Equal("NotificationHeaderText \"A GREAT JOB\"", Host.Line(output, "NotificationHeaderText"));
        Assert.Null(Host.Line(output.Split("> click NotifClose")[1], "PanelNotification"));
        Assert.DoesNotContain("Store:", output);
    }
}
