/*
 * Checks menu widgets through scripted runs on a default save: the snap list's add and remove
 * buttons, the Q key toggling the main canvas, the animated loading label, the coin label, and
 * drags on the dealer and upgrade scroll views.
 */
using System.Linq;
using Xunit;

public class ScreenTests
{
    [Fact]
    public void TheAddAndRemoveButtonsPushAndPopAnElementOfTheSnapList()
    {
        string output = Host.Run(Host.Save(u => { }), @"
        wait 1
        click AddElement
        wait 0.2
        show SnapContent
        click RemoveElement
        click RemoveElement
        wait 0.2
        show SnapContent");
        string[] lists = output.Split("> show SnapContent");
        // The counts imply three elements at start: one add gives 4, and two removes give 2.
        Assert.Equal(4, Host.Count(lists[1], "Element"));
        Assert.Equal(2, Host.Count(lists[2], "Element"));
    }

    [Fact]
    public void QHidesAndShowsTheMainCanvas()
    {
        string output = Host.Run(Host.Save(u => { }), @"
        wait 1
        key Q
        show Canvas
        key Q
        show Canvas");
        string[] shows = output.Split("> show Canvas");
        // While the canvas is hidden, the first show prints nothing before the next "> key Q"
        // echo.
        Assert.Equal("", shows[1].Split("> key Q")[0].Trim());
        Assert.StartsWith("Canvas", shows[2].Trim());
    }

    [Fact]
    public void TheScreenHelpersWorkWhereTheScenePlacesThem()
    {
        string output = Host.Run(Host.Save(u => { }), @"
        wait 0.1
        show LoadingText
        wait 0.3
        show LoadingText
        wait 0.3
        show LoadingText
        wait 4
        show GoldText
        drag DealerView 0
        click SnapToCurrentCar
        wait 0.3
        show SwipeHint
        drag DealerView -600
        wait 0.3
        show SwipeHint
        drag UpgradeView -420");
        var loading = output.Split('\n').Where(l => l.StartsWith("LoadingText")).Distinct().ToList();
        // Three samples 0.3 s apart must catch at least two different dot counts, each with zero
        // to three dots.
        Assert.True(loading.Count >= 2);
        Assert.All(loading, l => Assert.Matches("^LoadingText \"LOADING\\.{0,3}\"$", l));
        Assert.Equal("GoldText \"1000\"", Host.Line(output, "GoldText"));
        Assert.Equal(1, Host.Count(output, "SwipeHint"));
        // Carriage returns are dropped so the begin and end log lines match on either line ending.
        Assert.Contains("Drag begin: UpgradeView\nDrag end: UpgradeView", output.Replace("\r", ""));
    }
}
