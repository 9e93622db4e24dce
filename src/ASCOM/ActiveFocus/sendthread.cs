/*
 * Sends one command packet to the controller over the USB HID port and waits for the controller's
 * acknowledgement. It looks for that acknowledgement in the shared ctrl.resarray under the
 * ctrl.resarrayusing lock. Sending is retried up to three times. The answer byte then picks a
 * message, which is raised through the setLCD event if it is not empty.
 */
namespace ASCOM.ActiveFocus
{
    using System;
    using Microsoft.VisualBasic;
    using System.Threading;
    using System.Windows.Forms;

    internal class sendthread
    {
        private byte[] data;
        private UsbLibrary.UsbHidPort usb;
        private Controller ctrl;
        /// <summary>
        /// 255 marks that no acknowledgement has been matched yet; any other value ends the
        /// retries.
        /// </summary>
        private byte ans = 255;
        /// <summary>
        /// Number of send attempts before giving up.
        /// </summary>
        private int errors = 3;

        internal event SetText setLCD;

        internal sendthread(Controller ctrl, UsbLibrary.UsbHidPort usb, byte[] data)
        {
            this.ctrl = ctrl;
            this.usb = usb;
            this.data = data;
        }

        /// <summary>
        /// コントローラにデータを送信するメソッド
        /// </summary>
        internal void send()
        {
            if (usb.SpecifiedDevice != null)
            {
                for (int i = 0; i < errors; i++)
                {
                    int tick = Environment.TickCount;
                    // The device can be detached between attempts; in that case the method returns
                    // without raising any message.
                    if (usb.SpecifiedDevice != null)
                        usb.SpecifiedDevice.SendData(data);
                    else return;
                    // Each attempt polls about every 50 ms until 100 ms have passed since sending,
                    // and processes pending window messages between polls.
                    while (Environment.TickCount - tick < 100)
                    {
                        Thread.Sleep(50);
                        Application.DoEvents();
                        try
                        {
                            lock (ctrl.resarrayusing)
                            {
                                for (int j = 0; j < ctrl.resarray.Count; j++)
                                {
                                    response res = (response)ctrl.resarray[j];
                                    // An entry matches only if it has the acknowledgement header,
                                    // echoes this command's first byte and arrived no earlier than
                                    // this send, so replies to older commands are skipped. The
                                    // match is removed so that it is consumed only once.
                                    if (res.header == 0x01 && res.body[0] == data[0] && res.tick >= tick)
                                    {
                                        ans = res.body[1];
                                        ctrl.resarray.RemoveAt(j);
                                        break;
                                    }
                                }
                            }
                        }
                        catch { }
                        if (ans != 255) break;
                    }
                    if (ans != 255) break;
                }
                string massage = "";
                switch (ans)
                {
                    // An answer of 0x00 leaves the message empty, because massage is still empty
                    // when tested, so a successful command raises no LCD text.
                    case 0x00:
                        if (massage.Trim() != "")
                            massage = " ";
                        else massage = "";
                        break;
                    case 0x01: ///コントローラ作業中
                        massage = ctrl.LC.get_massage("*コントローラ*     作業中");
                        break;
                    case 0x02:///コマンドエラー
                        massage = ctrl.LC.get_massage("*  コマンド  *     エラー");
                        break;
                    default:
                        // Also reached for answer codes not listed above. For example, data[0] =
                        // 0x85 has the top bit set and produces no message, while 0x05 does.
                        if ((data[0] & 0x80) == 0 && data[0] != 0x08)//命令応答の要求以外で応答なし
                            massage = ctrl.LC.get_massage("*コントローラ*     無応答");
                        break;
                }
                // Nothing is raised if no handler is attached.
                if (massage != "" && setLCD != null)
                    setLCD(massage);
            }
        }
    }
}
