using System;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Stubs;
using UsbLibrary;
using Xunit;

// Each test gets a new pair of stand-in controllers under an English culture, and leaves no panel
// behind: the next test's first Focuser makes a new one.
public abstract class FocuserTest : IDisposable
{
    protected readonly FocuserControllers devices = new FocuserControllers();

    protected FocuserTest()
    {
        Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
        UsbHidPort.Devices = devices;
    }

    public void Dispose()
    {
        foreach (Type focuser in new[] { typeof(ASCOM.ActiveFocus.Focuser), typeof(ASCOM.b_SGR.Focuser) })
            focuser.GetField("ctrl", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }

    protected static void WaitUntil(Func<bool> condition)
    {
        for (int i = 0; i < 250 && !condition(); i++) Thread.Sleep(20);
        Assert.True(condition());
    }

    // The LCD label of the panel that a Focuser class keeps.
    protected static Control LCD(Type focuser)
    {
        Form panel = (Form)focuser.GetField("ctrl", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        return panel.Controls["LCD"];
    }

    protected static string[] ProfileLines()
    {
        return System.IO.File.ReadAllLines(new ASCOM.Utilities.Profile { DeviceType = "Focuser" }.FileName);
    }
}
