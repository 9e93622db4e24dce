/*
 * Exposes the focuser to ASCOM clients as a COM class and turns each interface call into calls on
 * one shared Controller. Nearly every member first checks ctrl.getdevice and throws the stored "No
 * focuser connected" exception when no device is attached. Settings are read through ctrl.setval,
 * and commands go through Controller methods such as send_move, send_auto, Plus and Minus.
 * Commands that start motion are refused with the "Focuser busy" exception while ctrl.moving is
 * set. Static helpers add or remove the driver in the ASCOM profile when the assembly is
 * registered or unregistered for COM.
 */
namespace ASCOM.ActiveFocus
{
    using System;
    using System.Runtime.InteropServices;
    using ASCOM.Interface;
    using System.Windows.Forms;
    using System.Runtime.CompilerServices;

    [Guid("A8A964B0-FC77-4b8b-9A03-E154B7ED1914"), ClassInterface(ClassInterfaceType.None)]
    public class Focuser : IFocuser_garrilia
    {
        /// <summary>
        /// Passed, together with P_ID, to the Controller constructor; only the first Focuser's
        /// construction uses them.
        /// </summary>
        public const string V_ID="20E1";
        public const string P_ID="0002";
        /// <summary>
        /// Static, so every Focuser instance shares the one Controller that the first one made.
        /// </summary>
        private static Controller ctrl;        
        /// <summary>
        /// Exception objects built once per instance and thrown as they are by every member that
        /// finds no device or a move in progress.
        /// </summary>
        private System.ApplicationException not_connected = new System.ApplicationException("No focuser connected"),busy = new System.ApplicationException("Focuser busy");

        public Focuser()
        {
            // Only the first construction creates the controller; later instances reuse it, so
            // connection state is shared by all Focuser objects in the process.
            if (ctrl == null)
                ctrl = new Controller(V_ID, P_ID);
        }
        
        private static void RegUnregASCOM(bool bRegister)
        {
            // The device type is set before Register or Unregister so that the driver ID is filed
            // under the focuser category of the ASCOM profile.
            ASCOM.Helper.Profile P = new ASCOM.Helper.ProfileClass();
            P.DeviceTypeV = "Focuser";
            if (bRegister)
                P.Register(s_csDriverID, s_csDriverDescription);
            else
                P.Unregister(s_csDriverID);
            // The COM reference is released explicitly, and any failure to release is ignored
            // because the profile change has already been made.
            try {
                Marshal.ReleaseComObject(P);
            }
            catch (Exception) { }
            P = null;
        }
        
        /// <summary>
        /// Runs when the assembly is registered for COM; the Type argument is unused.
        /// </summary>
        [ComRegisterFunction()]
        public static void RegisterASCOM(Type t)
        {
            RegUnregASCOM(true);
        }

        [ComUnregisterFunction()]
        public static void UnregisterASCOM(Type t)
        {
            RegUnregASCOM(false);
        }

        /// <summary>
        /// 設定値を返すメソッド
        /// </summary>
        /// <returns></returns>
        private settings ctrl_setval()
        {
            return ctrl.setval;
        }
        
        public bool Absolute
        {
            // Always absolute: Move takes a target position, not an offset.
            get { return true; }
        }

        public void Halt()
        {
            if (ctrl.getdevice)
                ctrl.Stop_Click();
            else throw not_connected;
        }

        public bool IsMoving
        {
            // Also reports true when no device is connected, not only while a move runs.
            get { return !ctrl.getdevice || ctrl.moving; }
        }

        public bool Link
        {
            get
            {
                return ctrl.getdevice;
            }
            set
            {
                // connect_Click is called only when the requested state differs from the current
                // one, so setting Link to its present value does nothing.
                if (value != ctrl.getdevice)
                    ctrl.connect_Click(this,new EventArgs());
            }
        }
        
        public int MaxIncrement
        {
            get
            {
                // Remaining travel from the current position to the end of the span; for example,
                // span 10000 at position 3000 gives 7000.
                if (ctrl.getdevice)
                    return ctrl_setval().span-ctrl_setval().current_position;
                throw not_connected;

            }
        }

        public int MaxStep
        {
            get
            {
                if (ctrl.getdevice)
                    return ctrl_setval().span;
                throw not_connected;

            }
        }

        public void Move(int val)
        {
            if (ctrl.getdevice)
            {
                // A move to the current position returns at once without contacting the
                // controller.
                if (val == ctrl_setval().current_position) return;
                // Waits for a running move to finish, checking every 100 ms at most 20 times
                // (about 2 seconds), and then throws busy if it is still moving.
                for (int c = 20; ctrl.moving&&c > 0; c--)
                    System.Threading.Thread.Sleep(100);
                if (!ctrl.moving)
                    ctrl.send_move(val);
                else throw busy;
            }
            else throw not_connected;
            
        }

        public int Position
        {
            get
            {
                if (ctrl.getdevice)
                    return ctrl_setval().current_position;
                throw not_connected;
            }
        }

        public void SetupDialog()
        {
            ctrl.Dialog();
        }

        public double StepSize
        {
            get
            {
                // immpp is divided by 1000, so a setting of 5000 reports a step size of 5.0.
                if (ctrl.getdevice)
                    return ctrl_setval().immpp / 1000.0;
                throw not_connected;
            }
        }

        /// <summary>
        /// Temperature compensation is not supported: both get and set throw, in line with
        /// TempCompAvailable returning false.
        /// </summary>
        public bool TempComp
        {
            get
            {
                throw not_implemented;
            }
            set
            {
                throw not_implemented;
            }
        }

        private ApplicationException not_implemented = new System.ApplicationException("TempComp was not implemented");
        public bool TempCompAvailable
        {
            get { return false; }
        }

        public double Temperature
        {
            get
            {
                if (ctrl.getdevice)
                    return ctrl_setval().Temp2;
                throw not_connected;
            }
        }

        public string Name
        {
            get { return s_csDriverDescription; }
        }

        public bool HasOrigin
        {
            get {
                // Reads false rather than throwing when disconnected, unlike the setter.
                return (ctrl.getdevice && ctrl_setval().is_org);
            }
            set {
                if (ctrl.getdevice)
                {
                    // Origin_Click is called only when the requested state differs from the stored
                    // is_org flag.
                    if (ctrl_setval().is_org != value)
                        ctrl.Origin_Click();
                }
                else throw not_connected;
            }
        }

        public bool Auto
        {
            get { return (ctrl.getdevice && ctrl.AUTO); }
            set
            {
                if (ctrl.getdevice){
                    // Switching auto mode is skipped when already in the requested state and
                    // refused while a move runs.
                    if (ctrl.AUTO != value)
                        if (!ctrl.moving)
                            ctrl.send_auto(value);
                        else throw busy;
                }
                else throw not_connected;

            }
        }

        public bool FanON
        {
            get { return (ctrl.getdevice && ctrl_setval().is_FANon); }
            set
            {
                if (ctrl.getdevice)
                {
                    // FAN_Click is called only when the requested fan state differs from is_FANon.
                    if (ctrl_setval().is_FANon != value)
                        ctrl.FAN_Click(this, new EventArgs());
                }
                else throw not_connected;
            }
        }

        public void Plus(bool keep)
        {
            // Unlike Move, Plus and Minus do not wait for a running move; they throw busy
            // immediately.
            if (ctrl.getdevice)
                if (!ctrl.moving)
                    ctrl.Plus(keep);
                else throw busy;
            else throw not_connected;
        }

        public void Minus(bool keep)
        {
            if (ctrl.getdevice)
                if (!ctrl.moving)
                    ctrl.Minus(keep);
                else throw busy;
            else throw not_connected;
        }

        public void Reset()
        {
            // Reset and WhatsUp only require a connection and do not check ctrl.moving.
            if (ctrl.getdevice)
                ctrl.Reset();
            else throw not_connected;
        }

        public void WhatsUp()
        {
            if (ctrl.getdevice)
                ctrl.WhatsUp();
            else throw not_connected;
        }

        /// <summary>
        /// Driver ID used as the ASCOM profile key on register and unregister; the description is
        /// registered with it and returned by Name.
        /// </summary>
        private static string s_csDriverID = "ASCOM.ActiveFocus.Focuser";
        private static string s_csDriverDescription = "GARVILOR ActiveFocus";
    }

}
