using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ASCOM.ActiveFocus;
using UsbLibrary;
using Xunit;

public class SendthreadTests : FocuserTest
{
    [Fact]
    public void RefusedBusyAndUnansweredCommandsShowTheirMessages()
    {
        ASCOM.b_SGR.Focuser focuser = new ASCOM.b_SGR.Focuser();
        focuser.Connected = true;
        Control lcd = LCD(typeof(ASCOM.b_SGR.Focuser));
        // A negative target is refused, and the panel shows the command-error message.
        focuser.Move(-5);
        Assert.Equal("*  COMMAND   *     ERROR", lcd.Text);
        // The long move keeps the controller busy, so the Origin request that follows gets the
        // busy message; Halt then ends the move before the silent part.
        focuser.Move(60000);
        focuser.Action("Origin", "true");
        Assert.Equal("* CONTROLOR  *     BUSY", lcd.Text);
        focuser.Halt();
        // With the controller silent, Reset and Whatsup leave the cleared LCD untouched, and only
        // Origin reports that the controller does not respond.
        devices.BSGR.Silent = true;
        lcd.Text = "";
        focuser.Action("Reset", "");
        focuser.Action("Whatsup", "");
        Assert.Equal("", lcd.Text);
        focuser.Action("Origin", "true");
        Assert.Equal("* CONTROLOR  *   NOT RESPOND", lcd.Text);
    }

    [Fact]
    public void MessagesStayJapaneseUnderJaJP()
    {
        // Set after the base constructor's en-US, so this culture is the one in force when the
        // Focuser is built.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("ja-JP");
        Focuser focuser = new Focuser();
        focuser.Link = true;
        focuser.Move(-5);
        Assert.Equal("*  コマンド  *     エラー", LCD(typeof(Focuser)).Text);
    }
}

public class LanguageTests
{
    private static Language Load(string lang, params string[] lines)
    {
        string path = Path.GetTempFileName();
        File.WriteAllLines(path, lines);
        Language LC = new Language();
        LC.current_language = lang;
        LC.load_massage(path);
        return LC;
    }

    [Fact]
    public void LoadPicksTheLanguagesColumnElseTheFirstAndSkipsCommentsAndShortLines()
    {
        // The header is the first line that is neither a comment nor blank. "de" takes the third
        // column and so skips "原点;Origin", which is too short for it, giving 1 entry. "fr" is not
        // in the header, so it falls back to the first translation column, giving 2 entries. "接続"
        // is skipped by both.
        string[] file = { "# pairs", "", "ja;en;de", "停止;Stop;Halt", "# 原点;x;y", "原点;Origin", "接続" };
        Language de = Load("de", file), fr = Load("fr", file);
        Assert.Equal("Halt", de.get_massage("停止"));
        Assert.Equal(1, de.contentsOfTable);
        Assert.Equal("Stop", fr.get_massage("停止"));
        Assert.Equal("Origin", fr.get_massage("原点"));
        Assert.Equal(2, fr.contentsOfTable);
    }

    [Fact]
    public void LoadThrowsOnAFileWithNoHeader()
    {
        Assert.Throws<Exception>(() => Load("en", "# no header", ""));
    }

    [Fact]
    public void GetMassageTranslatesBothWaysAndExpandsLineBreaks()
    {
        // "%r%n" becomes CR LF, an unknown key comes back unchanged, and switching to Language.key
        // turns the lookup around.
        Language LC = Load("en", "ja;en", "停止;Stop", "二行;two%r%nlines");
        Assert.Equal("Stop", LC.get_massage("停止"));
        Assert.Equal("two\r\nlines", LC.get_massage("二行"));
        Assert.Equal("未知", LC.get_massage("未知"));
        LC.current_language = Language.key;
        Assert.Equal("停止", LC.get_massage("Stop"));
    }

    [Fact]
    public void GetStringMapsItsOwnTextsOutsideJapanese()
    {
        // get_string depends on the thread culture: outside Japanese it maps only its own texts
        // and returns "" for others.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
        Assert.Equal("Exposure", Language.get_string("レリーズ"));
        Assert.Equal("", Language.get_string("停止"));
        Thread.CurrentThread.CurrentCulture = new CultureInfo("ja-JP");
        Assert.Equal("停止", Language.get_string("停止"));
    }
}

public class UsbLibraryTests : FocuserTest
{
    [Fact]
    public void ReportsAreFramedByTheirLengthByte()
    {
        SpecifiedDevice device = SpecifiedDevice.FindSpecifiedDevice(0x20E1, 0x0002);
        SpecifiedOutputReport output = new SpecifiedOutputReport(device);
        // Byte 0 is the report id and byte 1 the length, followed by the data, padded to 65 bytes.
        // A 70-byte payload does not fit, so SendData returns false, yet the length byte still
        // records 70.
        Assert.True(output.SendData(new byte[] { 7, 8 }));
        Assert.Equal(new byte[] { 0, 2, 7, 8 }.Concat(new byte[61]), output.Buffer);
        Assert.False(output.SendData(new byte[70]));
        Assert.Equal(65, output.Buffer.Length);
        Assert.Equal(70, output.Buffer[1]);
        SpecifiedInputReport input = new SpecifiedInputReport(device);
        // The first two bytes are dropped, and the length byte limits the data: {0,2,9,8,7} gives
        // {9,8}.
        input.SetData(new byte[] { 0, 2, 9, 8, 7 });
        Assert.Equal(new byte[] { 9, 8 }, input.Data);
    }

    [Fact]
    public void PortHandsOnTheControllersAnswersUntilItIsClosedOrGone()
    {
        // Reports arrive on the port's reading thread, so a blocking queue with 2000 ms takes
        // hands them to the test.
        BlockingCollection<byte[]> got = new BlockingCollection<byte[]>();
        UsbHidPort port = new UsbHidPort { VendorId = 0x20E1, ProductId = 0x0002 };
        port.OnDataRecieved += (sender, args) => got.Add(args.data);
        port.CheckDevicePresent();
        // Command 0x81 yields an ack echoing it, then a status report.
        port.SpecifiedDevice.SendData(new byte[] { 0x81 });
        byte[] ack, status;
        Assert.True(got.TryTake(out ack, 2000));
        Assert.Equal(new byte[] { 0x01, 0x81, 0x00 }, ack);
        Assert.True(got.TryTake(out status, 2000));
        Assert.Equal(new byte[] { 0x02, 0, 0, 0, 0, 200, 0, 150, 0, 0 }, status);
        port.SpecifiedDevice.Dispose();
        Assert.Null(port.SpecifiedDevice);
        port.CheckDevicePresent();
        Assert.NotNull(port.SpecifiedDevice);
        // Unplugging is noticed asynchronously, so the test polls for up to 5 s (250 × 20 ms).
        devices.ActiveFocus.Unplug();
        WaitUntil(() => port.SpecifiedDevice == null);
        port.CheckDevicePresent();
        Assert.Null(port.SpecifiedDevice);
    }
}
