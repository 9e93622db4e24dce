/*
 * Exercises the b-SGR driver through its ASCOM surface against the b-SGR controller in the shared
 * devices list. Each test uses its own Focuser, connected through Connected. Most extra features
 * go through Action with string names and arguments, and flags come back as "True" or "False".
 * Because status arrives asynchronously from the controller's timer, changes are polled with
 * WaitUntil.
 */
using System;
using System.Threading;
using ASCOM;
using ASCOM.b_SGR;
using Xunit;

public class BSgrTests : FocuserTest
{
    private readonly Focuser focuser = new Focuser();

    /// <summary>
    /// The controller with product ID 0x0001.
    /// </summary>
    private Stubs.FocuserController device { get { return devices.BSGR; } }

    private Focuser Connected()
    {
        focuser.Connected = true;
        return focuser;
    }

    [Fact]
    public void RegisterThenUnregisterAddsThenRemovesTheProfileLine()
    {
        Focuser.RegisterASCOM(typeof(Focuser));
        Assert.Contains("ASCOM.b_SGR.Focuser=garrilia b-SGR", ProfileLines());
        Focuser.UnregisterASCOM(typeof(Focuser));
        Assert.DoesNotContain(ProfileLines(), line => line.StartsWith("ASCOM.b_SGR.Focuser="));
    }

    [Fact]
    public void ConnectedConnectsAndDisconnects()
    {
        // Connected and Link are expected to show the same connection.
        Assert.True(Connected().Link);
        Assert.True(new Focuser().Connected);
        focuser.Connected = false;
        Assert.False(focuser.Connected);
        Assert.Throws<ApplicationException>(() => focuser.Position);
    }

    [Fact]
    public void MoveThenPositionAndTemperatureIsTemp()
    {
        Connected().Move(1200);
        Assert.True(focuser.IsMoving);
        WaitUntil(() => !focuser.IsMoving);
        Assert.Equal(1200, focuser.Position);
        // This driver reports Temp, 200 tenths, as 20.0, where ActiveFocus reports Temp2.
        Assert.Equal(20.0, focuser.Temperature);
    }

    [Fact]
    public void HaltStopsALongMoveShortOfIt()
    {
        // At 100 steps per 20 ms, halting after 200 ms leaves the position far short of 60000 and
        // above 0.
        Connected().Move(60000);
        Thread.Sleep(200);
        focuser.Halt();
        WaitUntil(() => !focuser.IsMoving);
        Assert.InRange(focuser.Position, 1, 59999);
    }

    [Fact]
    public void OriginIsQueriedSetAndCleared()
    {
        // An empty argument queries the flag; "true" or "false" sets it.
        Assert.Equal("False", Connected().Action("Origin", ""));
        focuser.Action("Origin", "true");
        WaitUntil(() => focuser.Action("Origin", "") == "True");
        focuser.Action("Origin", "false");
        WaitUntil(() => focuser.Action("Origin", "") == "False" && !device.Origin);
    }

    [Fact]
    public void AutoExposeResetAndWhatsupReachTheController()
    {
        Connected().Action("Auto", "true");
        WaitUntil(() => focuser.Action("Auto", "") == "True");
        // Checked with no WaitUntil: the controller counts the release within the stream's Write
        // call.
        focuser.Action("Expose", "");
        Assert.Equal(1, device.Releases);
        // Reset clears the controller's flags, so Auto reads "False" again once the next status
        // report arrives.
        focuser.Action("Reset", "");
        WaitUntil(() => focuser.Action("Auto", "") == "False");
        // Temp 123 tenths reads as 12.3 after Whatsup asks for a fresh status report.
        device.Temp = 123;
        focuser.Action("Whatsup", "");
        WaitUntil(() => focuser.Temperature == 12.3);
    }

    [Fact]
    public void PlusThenMinusStepOneEachWay()
    {
        Connected().Action("Plus", "false");
        WaitUntil(() => focuser.Position == 1);
        focuser.Action("Minus", "false");
        WaitUntil(() => focuser.Position == 0);
    }

    [Fact]
    public void P0IsSetThenRead()
    {
        // A value passed to P0 is read back as the same string.
        Connected().Action("P0", "7");
        Assert.Equal("7", focuser.Action("P0", ""));
    }

    [Fact]
    public void UnknownActionsAndCommandsAreNotImplemented()
    {
        // The list is compared in order, not as a set.
        Assert.Equal(new object[] { "Origin", "Auto", "Expose", "Plus", "Minus", "Reset", "Whatsup", "P0" }, focuser.SupportedActions.ToArray());
        Assert.Throws<MethodNotImplementedException>(() => focuser.Action("Nope", ""));
        // Before connecting, the Command calls fail on the connection check; after connecting,
        // they fail as not implemented, so the check comes first.
        Assert.Throws<NotConnectedException>(() => focuser.CommandBlind("x", false));
        Assert.Throws<NotConnectedException>(() => focuser.CommandBool("x", false));
        Assert.Throws<NotConnectedException>(() => focuser.CommandString("x", false));
        Connected();
        Assert.Throws<MethodNotImplementedException>(() => focuser.CommandBlind("x", false));
        Assert.Throws<MethodNotImplementedException>(() => focuser.CommandBool("x", false));
        Assert.Throws<MethodNotImplementedException>(() => focuser.CommandString("x", false));
    }

    [Fact]
    public void SaveSettingsWithAnotherSpanChangesMaxStep()
    {
        string settings = Connected().Load_Settings();
        Assert.Contains("<span>10000</span>", settings);
        // Load_Settings gives XML text; saving it with a span of 20000 makes MaxStep follow the
        // new span.
        focuser.Save_Settings(settings.Replace("<span>10000</span>", "<span>20000</span>"));
        Assert.Equal(20000, focuser.MaxStep);
    }

    [Fact]
    public void DisposeLeavesItDisconnected()
    {
        Connected().Dispose();
        Assert.False(focuser.Connected);
        // Builds a new Focuser after Dispose, and then expects the panel's LCD to be found.
        new Focuser();
        Assert.NotNull(LCD(typeof(Focuser)));
    }
}
