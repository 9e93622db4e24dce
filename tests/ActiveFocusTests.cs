/*
 * Exercises the ActiveFocus driver end to end against the ActiveFocus controller in the shared
 * devices list. Each test builds its own Focuser and links it through Linked. The controller
 * answers on its own timer and the replies come back on the HID receive thread, so results are
 * polled with WaitUntil rather than read once. Several tests also check the controller's own
 * fields, to show that a command really arrived.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ASCOM.ActiveFocus;
using Xunit;

public class ActiveFocusTests : FocuserTest
{
    private readonly Focuser focuser = new Focuser();

    /// <summary>
    /// The controller with product ID 0x0002.
    /// </summary>
    private Stubs.FocuserController device { get { return devices.ActiveFocus; } }

    private Focuser Linked()
    {
        focuser.Link = true;
        return focuser;
    }

    [Fact]
    public void RegisterThenUnregisterAddsThenRemovesTheProfileLine()
    {
        Focuser.RegisterASCOM(typeof(Focuser));
        // The profile keeps one "driver ID=description" line per registration.
        Assert.Contains("ASCOM.ActiveFocus.Focuser=GARVILOR ActiveFocus", ProfileLines());
        Focuser.UnregisterASCOM(typeof(Focuser));
        Assert.DoesNotContain(ProfileLines(), line => line.StartsWith("ASCOM.ActiveFocus.Focuser="));
    }

    [Fact]
    public void LinkConnectsAndDisconnects()
    {
        Assert.True(Linked().Link);
        // A fresh Focuser is expected to report linked too, so the connection outlives the
        // instance that made it.
        Assert.True(new Focuser().Link);
        focuser.Link = false;
        Assert.False(focuser.Link);
        Assert.Equal("No focuser connected", Assert.Throws<ApplicationException>(() => focuser.Position).Message);
    }

    [Fact]
    public void MoveRunsToItsTargetAndAMoveToThePositionSendsNothing()
    {
        // The controller moves at most 100 steps per 20 ms tick, so 3000 takes about 30 ticks.
        Linked().Move(3000);
        Assert.True(focuser.IsMoving);
        WaitUntil(() => !focuser.IsMoving);
        Assert.Equal(3000, focuser.Position);
        // A silent controller answers nothing, so if Move had sent a command, send_move's moving =
        // true would never be cleared; IsMoving staying false shows that nothing was sent.
        device.Silent = true;
        focuser.Move(3000);
        Assert.False(focuser.IsMoving);
    }

    [Fact]
    public void HaltStopsALongMoveShortOfIt()
    {
        // At 100 steps per 20 ms, 60000 would take about 12 s. Halting after 200 ms stops near
        // 1000, well inside the range, which excludes both the start and the target.
        Linked().Move(60000);
        Thread.Sleep(200);
        focuser.Halt();
        WaitUntil(() => !focuser.IsMoving);
        Assert.InRange(focuser.Position, 1, 59999);
    }

    [Fact]
    public void MaxStepMaxIncrementAndStepSize()
    {
        Linked().Move(300);
        WaitUntil(() => !focuser.IsMoving);
        // The expected values equal the default span of 10000, that span less the 300 reached, and
        // the default immpp of 5000 over 1000.
        Assert.Equal(10000, focuser.MaxStep);
        Assert.Equal(9700, focuser.MaxIncrement);
        Assert.Equal(5.0, focuser.StepSize);
    }

    [Fact]
    public void TemperatureIsTemp2AndWhatsUpBringsItsChange()
    {
        // Temp2 starts at 150 tenths, so 15.0; Temp would give 20.0.
        Assert.Equal(15.0, Linked().Temperature);
        device.Temp2 = 231;
        // The new Temp2 is not seen until a status report goes out; WhatsUp's 0x81 makes the
        // controller send one.
        focuser.WhatsUp();
        WaitUntil(() => focuser.Temperature == 23.1);
    }

    [Fact]
    public void HasOriginIsSetAndCleared()
    {
        Linked().HasOrigin = true;
        WaitUntil(() => focuser.HasOrigin);
        focuser.HasOrigin = false;
        // Waits for both the driver's flag and the controller's own Origin, so the unhold command
        // has to have reached the device.
        WaitUntil(() => !focuser.HasOrigin && !device.Origin);
    }

    [Fact]
    public void AutoAndFanONAreSetAndCleared()
    {
        Linked().Auto = true;
        focuser.FanON = true;
        WaitUntil(() => focuser.Auto && focuser.FanON);
        focuser.Auto = false;
        focuser.FanON = false;
        WaitUntil(() => !focuser.Auto && !focuser.FanON && !device.Auto && !device.Fan);
    }

    [Fact]
    public void PlusThenMinusStepOneEachWay()
    {
        // A false flag moves a single step, from 0 to 1 here.
        Linked().Plus(false);
        WaitUntil(() => focuser.Position == 1);
        focuser.Minus(false);
        WaitUntil(() => focuser.Position == 0);
    }

    [Fact]
    public void ResetClearsTheFlags()
    {
        Linked().HasOrigin = true;
        focuser.Auto = true;
        focuser.FanON = true;
        WaitUntil(() => focuser.HasOrigin && focuser.Auto && focuser.FanON);
        // The controller answers reset with a status report only, with no 0x01 reply.
        focuser.Reset();
        WaitUntil(() => !focuser.HasOrigin && !focuser.Auto && !focuser.FanON);
    }

    [Fact]
    public void SetupDialogShowsThePanelInEnglishAndReturnsWhenClosed()
    {
        string[] texts = null;
        // SetupDialog blocks in a modal loop. This Windows Forms timer fires inside that loop
        // after 200 ms, reads the newest form's button texts and closes the form, so SetupDialog
        // can return.
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
        timer.Tick += delegate
        {
            timer.Stop();
            Form panel = Application.OpenForms.Cast<Form>().Last();
            texts = panel.Controls.OfType<Button>().Select(b => b.Text).ToArray();
            panel.Close();
        };
        timer.Start();
        focuser.SetupDialog();
        // The buttons come in the order the panel creates them, with their Japanese texts replaced
        // from Language.txt.
        Assert.Equal(new[] { "Connect", "Stop", "Origin", "Unhold", "Fan", "Exposure" }, texts);
    }
}
