/*
 * Checks the Facebook login button against an account given by the FB_USER_ID and FB_USER_NAME
 * variables, which Host.Start always clears first. With an account, the username becomes the
 * locked account name until logout; without one, nothing changes.
 */
using System.Collections.Generic;
using Xunit;

public class FacebookTests
{
    [Fact]
    public void LoginLocksTheUsernameToTheAccountNameAndLogoutUnlocksIt()
    {
        string output = Host.Run(Host.Save(u => { }), @"
        wait 4
        click facebookLogin
        wait 0.2
        show PanelMenu
        click facebookLogout
        wait 0.2
        show UsernameInput
        show facebookLogin", new Dictionary<string, string> { { "FB_USER_ID", "1001" }, { "FB_USER_NAME", "Alice" } });
        // Splitting at the logout click lets the logged-in and logged-out states be checked
        // separately.
        string[] parts = output.Split("> click facebookLogout");
        Assert.Equal("UsernameInput [input \"Alice\" locked]", Host.Line(parts[0], "UsernameInput"));
        Assert.Equal("facebookLogout [button]", Host.Line(parts[0], "facebookLogout"));
        Assert.Null(Host.Line(parts[0], "facebookLogin"));
        Assert.Equal("UsernameInput [input \"Alice\"]", Host.Line(parts[1], "UsernameInput"));
        Assert.Equal("facebookLogin [button]", Host.Line(parts[1], "facebookLogin"));
    }

    [Fact]
    public void WithNoAccountTheLoginIsCancelledAndNothingChanges()
    {
        // No variables are passed, so there is no account and the typed name must stay.
        string output = Host.Run(Host.Save(u => { }), @"
        wait 4
        type UsernameInput bob
        click facebookLogin
        wait 0.2
        show PanelMenu");
        Assert.Equal("UsernameInput [input \"bob\"]", Host.Line(output, "UsernameInput"));
        Assert.Equal("facebookLogin [button]", Host.Line(output, "facebookLogin"));
        Assert.Null(Host.Line(output, "facebookLogout"));
    }
}
