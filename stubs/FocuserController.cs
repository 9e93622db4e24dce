// Stand-in for the USB focuser controllers (vendor 0x20E1), which can't be had here: a
// HidSharp.DeviceList holding a b-SGR (product 0x0001) and an ActiveFocus (product 0x0002)
// controller. Each answers the controller's protocol from its own state: it acknowledges each
// command but RESET ([0x01, code, status]), then reports its status ([0x02, int32 position,
// int16 Temp, int16 Temp2, flags]), and moves about 100 steps every 20 ms, reporting each tick.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using HidSharp;

namespace Stubs
{
    public class FocuserControllers : DeviceList
    {
        public readonly FocuserController BSGR = new FocuserController(0x0001);
        public readonly FocuserController ActiveFocus = new FocuserController(0x0002);

        public override IEnumerable<Device> GetAllDevices()
        {
            foreach (FocuserController controller in new[] { BSGR, ActiveFocus })
                if (controller.Plugged) yield return controller;
        }

        /// <summary>
        /// A fixed false in this stub, whereas HidSharp's local device list asks the operating
        /// system whether a driver install is pending.
        /// </summary>
        public override bool AreDriversBeingInstalled { get { return false; } }
    }

    public class FocuserController : HidDevice
    {
        public const int ReportLength = 65;
        public const int End = 65535;

        public int Position;
        // Temperatures in 0.1 °C.
        public short Temp = 200, Temp2 = 150;
        public bool Moving, Origin, Auto, Fan, Plugged = true;
        // A test's setting: the controller takes commands and answers none.
        public bool Silent;
        public int Releases;

        private readonly int productID;
        private readonly List<FocuserStream> streams = new List<FocuserStream>();
        private readonly Timer timer;
        private int target;

        public FocuserController(int productID)
        {
            this.productID = productID;
            timer = new Timer(Tick, null, 20, 20);
        }

        public override int VendorID { get { return 0x20E1; } }
        public override int ProductID { get { return productID; } }
        public override int ReleaseNumberBcd { get { return 0x0100; } }
        public override string DevicePath { get { return "stub/focuser/" + productID; } }
        public override string GetFileSystemName() { return DevicePath; }
        public override int GetMaxInputReportLength() { return ReportLength; }
        public override int GetMaxOutputReportLength() { return ReportLength; }
        public override int GetMaxFeatureReportLength() { return 0; }

        protected override DeviceStream OpenDeviceDirectly(OpenConfiguration openConfig)
        {
            FocuserStream stream = new FocuserStream(this);
            lock (this) streams.Add(stream);
            return stream;
        }

        // Pulls the cable: the device leaves the list and its open streams fail.
        public void Unplug()
        {
            lock (this)
            {
                Plugged = false;
                foreach (FocuserStream stream in streams) stream.Reports.CompleteAdding();
                streams.Clear();
            }
        }

        internal void Close(FocuserStream stream)
        {
            lock (this) streams.Remove(stream);
            stream.Reports.CompleteAdding();
        }

        internal void Command(byte[] p)
        {
            lock (this)
            {
                if (Silent) return;
                byte asked = p.Length > 0 ? p[0] : (byte)0, code = asked, status = 0;
                bool flagCommand = code == 0x02 || code == 0x03 || code == 0x07 || code == 0x09;
                bool on = p.Length > 1 && p[1] == 1;
                if (flagCommand && (p.Length != 2 || p[1] > 1) || code == 0x01 && p.Length != 5)
                    code = 0;
                switch (code)
                {
                    case 0x01:
                        int to = BitConverter.ToInt32(p, 1);
                        status = to < 0 || to > End ? (byte)2 : Go(to);
                        break;
                    case 0x02: status = on ? Go(End) : Go(Math.Min(Position + 1, End)); break;
                    case 0x03: status = on ? Go(0) : Go(Math.Max(Position - 1, 0)); break;
                    case 0x04: Moving = false; break;
                    case 0x05:
                        status = Go(0);
                        Origin |= status == 0;
                        break;
                    case 0x06: Origin = false; break;
                    case 0x07: Auto = on; break;
                    case 0x08:
                        Moving = Auto = Fan = Origin = false;
                        SendStatus();
                        return;
                    case 0x09: Fan = on; break;
                    case 0x0A: Releases++; break;
                    case 0x81: break;
                    default: status = 2; break;
                }
                Send(0x01, asked, status);
                SendStatus();
            }
        }

        // Starts a move, or answers busy while one is running.
        private byte Go(int to)
        {
            if (Moving) return 1;
            target = to;
            Moving = Position != to;
            return 0;
        }

        private void Tick(object state)
        {
            lock (this)
            {
                if (!Moving) return;
                Position += Math.Max(-100, Math.Min(100, target - Position));
                Moving = Position != target;
                SendStatus();
            }
        }

        private void SendStatus()
        {
            byte[] status = new byte[10];
            status[0] = 0x02;
            BitConverter.GetBytes(Position).CopyTo(status, 1);
            BitConverter.GetBytes(Temp).CopyTo(status, 5);
            BitConverter.GetBytes(Temp2).CopyTo(status, 7);
            status[9] = (byte)((Moving ? 1 : 0) | (Origin ? 2 : 0) | (Auto ? 4 : 0) | (Fan ? 8 : 0));
            Send(status);
        }

        private void Send(params byte[] payload)
        {
            byte[] report = new byte[ReportLength];
            report[1] = (byte)payload.Length;
            payload.CopyTo(report, 2);
            foreach (FocuserStream stream in streams) stream.Reports.Add(report);
        }
    }

    internal class FocuserStream : HidStream
    {
        internal readonly BlockingCollection<byte[]> Reports = new BlockingCollection<byte[]>();
        private readonly FocuserController controller;

        internal FocuserStream(FocuserController controller) : base(controller)
        {
            this.controller = controller;
            ReadTimeout = 3000;
        }

        public override int ReadTimeout { get; set; }
        public override int WriteTimeout { get; set; }

        public override int Read(byte[] buffer, int offset, int count)
        {
            byte[] report;
            if (!Reports.TryTake(out report, ReadTimeout))
                throw Reports.IsAddingCompleted ? (Exception)new IOException("The device is closed or gone") : new TimeoutException();
            count = Math.Min(count, report.Length);
            Array.Copy(report, 0, buffer, offset, count);
            return count;
        }

        // Takes an output report [0, n, payload...].
        public override void Write(byte[] buffer, int offset, int count)
        {
            byte[] payload = new byte[Math.Min(buffer[offset + 1], count - 2)];
            Array.Copy(buffer, offset + 2, payload, 0, payload.Length);
            controller.Command(payload);
        }

        /// <summary>
        /// Feature reports throw NotSupportedException in this stub, whereas HidSharp's HidStream
        /// passes them on to the device.
        /// </summary>
        public override void GetFeature(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        public override void SetFeature(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }

        protected override void Dispose(bool disposing)
        {
            controller.Close(this);
            base.Dispose(disposing);
        }
    }
}
