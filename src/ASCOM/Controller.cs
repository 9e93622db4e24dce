/*
 * Serves as the panel and USB link shared by the focuser drivers. Their calls and the buttons
 * become short command packets sent through send, each starting with a command code. Reports from
 * the controller arrive on the HID receive thread in usb_OnDataRecieved. Header 0x01 replies go
 * into resarray under the resarrayusing lock, for the sendthread that waits for them. Header 0x02
 * status reports overwrite setval, moving and AUTO. sreach_target opens the port from hex vendor
 * and product IDs and then asks for a status report, Controller_FormClosed closes it, and
 * getdevice tells which state holds.
 */
namespace ASCOM
{
    using System;
    using System.Collections;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    using ASCOM.ActiveFocus;
    using UsbLibrary;

    /// <summary>
    /// 設定値: span と immpp はドライバの設定、他はコントローラの状態報告の写し
    /// </summary>
    public class settings
    {
        public int span = 10000;
        public int current_position;
        public int immpp = 5000;
        /// <summary>
        /// Degrees: usb_OnDataRecieved divides the controller's tenths by 10, so a raw 231 becomes
        /// 23.1.
        /// </summary>
        public double Temp;
        public double Temp2;
        public bool is_org;
        public bool is_FANon;
    }

    /// <summary>
    /// コントローラからの応答
    /// </summary>
    public class response
    {
        public byte header;
        public byte[] body;
        /// <summary>
        /// 受信した時の Environment.TickCount
        /// </summary>
        public int tick;
    }

    /// <summary>
    /// コントローラ画面: USBポートを持ち、両ドライバの命令をコントローラに送る
    /// </summary>
    public class Controller : Form
    {
        /// <summary>
        /// Written by usb_OnDataRecieved on the receive thread and read by the drivers on their own
        /// threads, with no lock.
        /// </summary>
        public settings setval = new settings();
        /// <summary>
        /// Set true by send_move before the command leaves, so a driver reads true at once; the
        /// next status report then overwrites it with the controller's bit.
        /// </summary>
        public bool moving;
        public bool AUTO;
        /// <summary>
        /// sendthread が待つ応答 (header 0x01)
        /// </summary>
        public ArrayList resarray = new ArrayList();
        /// <summary>
        /// The lock for resarray; usb_OnDataRecieved adds replies under it.
        /// </summary>
        public object resarrayusing = new object();
        public Language LC = new Language();

        private UsbHidPort usb = new UsbHidPort();
        private Label LCD = new Label();
        /// <summary>
        /// Hexadecimal strings, kept so connect_Click can reconnect with the same IDs.
        /// </summary>
        private string vid;
        private string pid;

        public Controller() : this(null, null)
        {
        }

        public Controller(string vid, string pid)
        {
            this.vid = vid;
            this.pid = pid;
            Text = "Focuser";
            ClientSize = new Size(360, 150);
            LCD.Name = "LCD";
            LCD.BorderStyle = BorderStyle.Fixed3D;
            LCD.SetBounds(10, 10, 225, 40);
            Controls.Add(LCD);
            PictureBox logo = new PictureBox();
            logo.Image = ASCOM.b_SGR.Properties.Resources.ASCOM;
            logo.SizeMode = PictureBoxSizeMode.Zoom;
            logo.SetBounds(245, 10, 105, 40);
            Controls.Add(logo);
            string[] texts = { "接続", "停止", "原点", "原点解除", "ファン", "レリーズ" };
            EventHandler[] clicks = { connect_Click, Stop_Click, Origin_Click, unHold_Click, FAN_Click, Release_Click };
            for (int i = 0; i < texts.Length; i++)
            {
                Button b = new Button();
                b.Text = texts[i];
                // Three buttons a row: the column i % 3 steps 115 pixels and the row i / 3 steps
                // 40, so i = 4 (ファン) sits at (125, 100).
                b.SetBounds(10 + i % 3 * 115, 60 + i / 3 * 40, 110, 30);
                b.Click += clicks[i];
                Controls.Add(b);
            }
            // Subscribed once here; UsbHidPort forwards this event from each device it opens, so
            // reconnecting needs no new subscription.
            usb.OnDataRecieved += usb_OnDataRecieved;
            // Language.txt is read from the assembly's folder, then applied to the controls and to
            // the form.
            LC.load_massage(Path.Combine(Path.GetDirectoryName(typeof(Controller).Assembly.Location), "Language.txt"));
            LC.convert(Controls, null);
            LC.do_it_form(this);
        }

        /// <summary>
        /// コントローラに接続しているか
        /// </summary>
        public bool getdevice
        {
            get { return usb.SpecifiedDevice != null; }
        }

        /// <summary>
        /// 指定のコントローラを探して接続し、状態を問い合わせる
        /// </summary>
        public void sreach_target(string pid, string vid)
        {
            // Takes pid before vid; both are kept for connect_Click.
            this.pid = pid;
            this.vid = vid;
            // Convert.ToInt32 with base 16 gives 0 for a null string and throws FormatException
            // for text that is not hex.
            usb.VendorId = Convert.ToInt32(vid, 16);
            usb.ProductId = Convert.ToInt32(pid, 16);
            // Does nothing when a device is already open.
            usb.CheckDevicePresent();
            // Asking for status right after opening fills setval, moving and AUTO before a driver
            // reads them.
            if (getdevice)
                WhatsUp();
        }

        public void connect_Click(object sender, EventArgs e)
        {
            // Closes an open connection, or otherwise searches again with the stored IDs.
            if (getdevice)
                Controller_FormClosed(sender, null);
            else
                sreach_target(pid, vid);
        }

        /// <summary>
        /// コントローラとの接続を閉じる
        /// </summary>
        public void Controller_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Dispose marks the device closed at once, so getdevice turns false without waiting
            // for the receive thread.
            if (getdevice)
                usb.SpecifiedDevice.Dispose();
        }

        /// <summary>
        /// コントローラからの受信: 応答は resarray に、状態報告は setval, moving, AUTO に
        /// </summary>
        private void usb_OnDataRecieved(object sender, DataRecievedEventArgs args)
        {
            // Runs on the HID receive thread. An exception here ends that thread's read loop, and
            // the device then counts as closed.
            response res = new response();
            res.header = args.data[0];
            res.body = new byte[args.data.Length - 1];
            Array.Copy(args.data, 1, res.body, 0, res.body.Length);
            res.tick = Environment.TickCount;
            // Reports with any header other than 0x01 or 0x02 are dropped.
            if (res.header == 0x01)
            {
                lock (resarrayusing)
                    resarray.Add(res);
            }
            else if (res.header == 0x02)
            {
                // The body holds an int32 position at 0, Temp and Temp2 as int16 tenths at 4 and
                // 6, and flag bits at 8 (1 moving, 2 origin, 4 auto, 8 fan), read in the machine's
                // byte order. A body under 9 bytes throws. For example, flags 0x05 give moving and
                // AUTO true, and origin and fan false.
                setval.current_position = BitConverter.ToInt32(res.body, 0);
                setval.Temp = BitConverter.ToInt16(res.body, 4) / 10.0;
                setval.Temp2 = BitConverter.ToInt16(res.body, 6) / 10.0;
                moving = (res.body[8] & 1) != 0;
                setval.is_org = (res.body[8] & 2) != 0;
                AUTO = (res.body[8] & 4) != 0;
                setval.is_FANon = (res.body[8] & 8) != 0;
            }
        }

        /// <summary>
        /// 命令を送り、応答の知らせを LCD に表示する
        /// </summary>
        private void send(params byte[] data)
        {
            // Each command gets its own sendthread, whose setLCD messages are written straight to
            // the LCD label.
            sendthread st = new sendthread(this, usb, data);
            st.setLCD += delegate(string Text) { LCD.Text = Text; };
            st.send();
        }

        private static byte flag(bool on)
        {
            return (byte)(on ? 1 : 0);
        }

        public void send_move(int val)
        {
            moving = true;
            // Code 0x01, then the target as four bytes in BitConverter's order; on a little-endian
            // machine 3000 goes out as 01 B8 0B 00 00.
            byte[] data = new byte[5];
            data[0] = 0x01;
            BitConverter.GetBytes(val).CopyTo(data, 1);
            send(data);
        }

        public void send_auto(bool on)
        {
            send(0x07, flag(on));
        }

        public void Plus(bool keep)
        {
            send(0x02, flag(keep));
        }

        public void Minus(bool keep)
        {
            send(0x03, flag(keep));
        }

        public void Reset()
        {
            send(0x08);
        }

        public void WhatsUp()
        {
            send(0x81);
        }

        public void Stop_Click(object sender = null, EventArgs e = null)
        {
            send(0x04);
        }

        /// <summary>
        /// 原点: 保持していれば解除、でなければ原点に戻して保持する
        /// </summary>
        public void Origin_Click(object sender = null, EventArgs e = null)
        {
            // is_org is the origin bit of the last status report, so a click hands the choice to
            // whatever the controller last reported.
            if (setval.is_org)
                unHold_Click(sender, e);
            else
                send(0x05);
        }

        public void unHold_Click(object sender, EventArgs e)
        {
            send(0x06);
        }

        public void FAN_Click(object sender, EventArgs e)
        {
            // Asks for the opposite of the last reported fan bit; a click before any status report
            // turns the fan on.
            send(0x09, flag(!setval.is_FANon));
        }

        public void Release_Click(object sender, EventArgs e)
        {
            send(0x0A);
        }

        public void Dialog()
        {
            // ShowDialog blocks the caller until the panel closes.
            ShowDialog();
        }
    }
}
