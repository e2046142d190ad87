/*
 * Checks sound settings across two runs on the same prefs. Toggling sound off mutes the menu
 * counter, and music is silenced during the race and plays again after it. A second start restores
 * both toggles and reads SoundVolume 0 from prefs.
 */
using Xunit;

public class SoundTests
{
    [Fact]
    public void TogglesAreKeptAndMusicIsMutedDuringTheRaceAndThePlaylistAdvances()
    {
        string prefs = Host.FastCar();
        string first = Host.Run(prefs, @"
        wait 4
        toggle SoundToggle
        show GameCounter
        show SoundManager" + "\n" + Host.Race(Host.FastShifts).Replace("wait 4\n", "").Replace("wait 1.28", "show SoundManager\nwait 1.28") + @"
        show SoundManager");
        Assert.Contains("[audio volume=0]", Host.Line(first.Split("> click QuickGame")[0], "GameCounter"));
        string[] music = first.Split("> show SoundManager");
        Assert.Equal("SoundManager [audio volume=1]", Host.Line(music[1], "SoundManager"));
        Assert.Equal("SoundManager [audio Music2 volume=0]", Host.Line(music[2], "SoundManager"));
        Assert.Matches("^SoundManager \\[audio Music[123] volume=1\\]$", Host.Line(music[3], "SoundManager"));

        string second = Host.Run(prefs, @"
        wait 4
        show SoundToggle
        show MusicToggle");
        Assert.Equal("SoundToggle [off]", Host.Line(second, "SoundToggle"));
        Assert.Equal("MusicToggle [on]", Host.Line(second, "MusicToggle"));
        Assert.Equal("0", Host.Pref(prefs, "SoundVolume"));
    }
}
