/*
 * Exposes a USB focuser to ASCOM clients as a COM-registered IFocuserV2 driver by forwarding every
 * call to one static Controller shared by all instances. Connection state comes from
 * ctrl.getdevice, and focuser values are read from the Controller's settings object ctrl.setval.
 * Most members check the connection first and throw when no device is attached. Action adds named
 * commands for origin, auto, expose, step, reset and P0. The Chooser entry is written to or
 * removed from the ASCOM profile when the class is registered or unregistered for COM.
 */
using ASCOM.DeviceInterface;
using ASCOM.Utilities;
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace ASCOM.b_SGR
{
    //
    // Your driver's DeviceID is ASCOM.b_SGR.Focuser
    //
    // The Guid attribute sets the CLSID for ASCOM.b_SGR.Focuser
    // The ClassInterface/None attribute prevents an empty interface called
    // _b_SGR from being created and used as the [default] interface
    //
    [Guid("45f54a2f-219d-4aac-b1f6-631b0a8267ab")]
    [ClassInterface(ClassInterfaceType.None)]
    public class Focuser : IFocuserV2
    {
        #region Constants
        /// <summary>
        /// Hex-digit strings passed to sreach_target when Link is set to true, with P_ID as the
        /// first argument and V_ID as the second.
        /// </summary>
        public const string V_ID = "20E1";
        public const string P_ID = "0001";
        #endregion
        #region main object

        /// <summary>
        /// ASCOM Com device ID
        /// </summary>
        private const string s_csDriverID = "ASCOM.b_SGR.Focuser";

        /// <summary>
        /// Driver description that displays in the ASCOM Chooser.
        /// </summary>
        private const string s_csDriverDescription = "garrilia b-SGR";

        private const string driverDescription = "ASCOM Focuser Driver for b-SGR";
        private const string myname = "ASCOM b-SGR";

        private const string driverInfo = "ASCOM Focuser Driver for b-SGR  Soltatro co.,Ltd.";

        /// <summary>
        /// controllor object.
        /// </summary>
        static Controller ctrl;

        /// <summary>
        /// Each instance keeps these exception objects and rethrows the same ones every time, so
        /// their stack traces are replaced on each throw.
        /// </summary>
        private readonly System.ApplicationException not_connected = new System.ApplicationException("No focuser connected");
        private readonly System.ApplicationException busy = new System.ApplicationException("Focuser busy");
        private readonly System.ApplicationException not_implemented = new System.ApplicationException("Not implemented");
        #endregion

        /// <summary>
        /// ASCOM actions
        /// </summary>
        private const string hasO = "Origin";
        private const string auto = "Auto";
        private const string expo = "Expose";
        private const string plus = "Plus";
        private const string minu = "Minus";
        private const string rest = "Reset";
        private const string what = "Whatsup";
        private const string P0 = "P0";

        /// <summary>
        /// Initializes a new instance of the <see cref="Focuser"/> class.
        /// Must be public to be registered by COM.
        /// </summary>
        public Focuser()
        {
            // ctrl is static: every Focuser shares the controller that the first one made, until
            // Dispose disposes it.
            if (ctrl == null || ctrl.IsDisposed)
                ctrl = new Controller();
        }

        /// <summary>
        /// Read-only shortcut to the shared Controller's settings; values set through ctrl.setval
        /// or Save_Settings show up here.
        /// </summary>
        settings ctrl_setval{
            get { return ctrl.setval; }
        }

        /// <summary>
        /// ASCOM Registration
        /// </summary>
        private static void RegUnregASCOM(bool bRegister)
        {
            // The profile entry is keyed by s_csDriverID and shows s_csDriverDescription in the
            // Chooser, not driverDescription.
            using (var P = new ASCOM.Utilities.Profile())
            {
                P.DeviceType = "Focuser";					//  Requires Helper 5.0 or later
                if (bRegister)
                {
                    P.Register(s_csDriverID, s_csDriverDescription);
                }
                else
                {
                    P.Unregister(s_csDriverID);
                }
            }
        }

        /// <summary>
        /// This function registers the driver with the ASCOM Chooser and
        /// is called automatically whenever this class is registered for COM Interop.
        /// </summary>
        /// <param name="t">Type of the class being registered, not used.</param>
        [ComRegisterFunction]
        public static void RegisterASCOM(System.Type t)
        {
            RegUnregASCOM(true);
        }

        /// <summary>
        /// This function unregisters the driver from the ASCOM Chooser and
        /// is called automatically whenever this class is unregistered from COM Interop.
        /// </summary>
        /// <param name="t">Type of the class being registered, not used.</param>
        [ComUnregisterFunction]
        public static void UnregisterASCOM(System.Type t)
        {
            RegUnregASCOM(false);
        }
        /// <summary>
        /// The Controller's getdevice flag is the only source of connection state for Connected,
        /// Link and every connection guard.
        /// </summary>
        private bool IsConnected
        {
            get { return ctrl.getdevice; }
        }
        private void CheckConnected(string message)
        {
            if (!IsConnected)
            {
                throw new ASCOM.NotConnectedException(message);
            }
        }
        #region IFocuser Members
        public ArrayList SupportedActions
        {
            // Lists all eight action-name constants; these are the exact strings Action matches.
            get { return new ArrayList { hasO, auto, expo, plus, minu, rest, what, P0 }; }
        }

        /// <summary>
        /// The switch is an exact, case-sensitive string match. actionParameters must not be null,
        /// because the query branches call Trim on it. bool.Parse accepts only "true" or "false" in
        /// any letter case and throws FormatException on anything else.
        /// </summary>
        public string Action(string actionName, string actionParameters)
        {
            switch (actionName)
            {
                case hasO:
                    // An empty parameter turns Origin into a query that returns "True" or "False",
                    // and it returns "False" when disconnected instead of throwing.
                    if (actionParameters.Trim() == "")
                        return (IsConnected ? ctrl_setval.is_org : false).ToString();

                    if (!IsConnected)
                        throw not_connected;

                    bool flag = bool.Parse(actionParameters);
                    // The origin command is sent only when the requested state differs from
                    // is_org. For example, sending "true" when is_org is already true does
                    // nothing.
                    if (ctrl_setval.is_org != flag)
                    {
                        if (flag)
                            ctrl.Origin_Click(this, new EventArgs());
                        else
                            ctrl.unHold_Click(IsConnected, new EventArgs());
                    }

                    return "";

                case auto:
                    if (actionParameters.Trim() == "")
                        return (IsConnected ? ctrl.AUTO : false).ToString();

                    if (!IsConnected)
                        throw not_connected;

                    flag = bool.Parse(actionParameters);
                    // Unlike Origin, Auto refuses to start while the focuser is moving.
                    if (ctrl.moving)
                        throw busy;
                    ctrl.send_auto(flag);
                    return "";

                case expo:
                    if (!IsConnected)
                        throw not_connected;

                    if (ctrl.moving)
                        throw busy;

                    ctrl.Release_Click(this, new EventArgs());
                    return "";

                case plus:
                    if (!IsConnected)
                        throw not_connected;
                    if (ctrl.moving)
                        throw busy;
                    flag = bool.Parse(actionParameters);
                    ctrl.Plus(flag);
                    return "";

                case minu:
                    if (!IsConnected)
                        throw not_connected;
                    if (ctrl.moving)
                        throw busy;
                    flag = bool.Parse(actionParameters);
                    ctrl.Minus(flag);
                    return "";

                case rest:
                    if (!IsConnected)
                        throw not_connected;
                    ctrl.Reset();
                    return "";

                case what:
                    if (!IsConnected)
                        throw not_connected;
                    ctrl.WhatsUp();
                    return "";

                case P0:
                    if (!IsConnected)
                        throw not_connected;

                    // With an empty parameter the stored P0 value is returned. Otherwise the
                    // parameter is parsed as an int, and int.Parse throws on non-numeric text.
                    if (actionParameters.Trim() == "")
                        return Properties.mySettings.Default.P0.ToString();

                    Properties.mySettings.Default.P0 = int.Parse(actionParameters);
                    return "";

                default:
                    throw new ASCOM.MethodNotImplementedException("Action " + actionName);
            }
        }

        public void CommandBlind(string command, bool raw)
        {
            CheckConnected("CommandBlind");
            throw new ASCOM.MethodNotImplementedException("CommandBlind");
        }

        public bool CommandBool(string command, bool raw)
        {
            CheckConnected("CommandBool");
            throw new ASCOM.MethodNotImplementedException("CommandBool");
        }

        public string CommandString(string command, bool raw)
        {
            CheckConnected("CommandString");
            throw new ASCOM.MethodNotImplementedException("CommandString");
        }

        /// <summary>
        /// Because ctrl is static, this closes and disposes the controller for every Focuser
        /// instance. A later constructor call creates a new one.
        /// </summary>
        public void Dispose()
        {
            if (ctrl != null)
            {
                ctrl.Controller_FormClosed(this,new FormClosedEventArgs(CloseReason.None));
                ctrl.Dispose();
            }
        }

        public bool Connected
        {
            get { return IsConnected; }
            // Connecting and disconnecting both go through Link, so the two properties always
            // behave the same.
            set { Link = value; }
        }

        public string Description
        {
            get { return driverDescription; }
        }

        public string DriverInfo
        {
            get { return driverInfo; }
        }

        public string DriverVersion
        {
            get
            {
                Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                return String.Format(CultureInfo.InvariantCulture, "{0}.{1}", version.Major, version.Minor);
            }
        }

        public short InterfaceVersion
        {
            get { return 2; }
        }

        public string Name
        {
            get { return myname; }
        }

        /// <summary>
        /// Despite the name, this serializes the current controller settings to an XML string.
        /// Save_Settings takes that same string back.
        /// </summary>
        public string Load_Settings()
        {
            StringWriter s = new StringWriter();
            XmlSerializer x = new XmlSerializer(ctrl_setval.GetType());
            x.Serialize(s, ctrl.setval);
            return s.ToString();
        }

        /// <summary>
        /// The XML is deserialized into a new settings object that replaces ctrl.setval. Malformed
        /// XML throws and leaves the old settings in place.
        /// </summary>
        public void Save_Settings(string set)
        {
            StringReader s = new StringReader(set);
            XmlSerializer x = new XmlSerializer(ctrl_setval.GetType());
            ctrl.setval = (settings)x.Deserialize(s);
        }

        #endregion

        #region IFocuserV2 Members

        public bool Absolute
        {
            get { return true; }
        }

        public void Halt()
        {
            if (ctrl.getdevice)
                ctrl.Stop_Click(this, new EventArgs());
            else
                throw not_connected;
        }

        /// <summary>
        /// Only checks the connection and throws when disconnected; it sends nothing to the
        /// controller.
        /// </summary>
        public void Release()
        {
            if (!ctrl.getdevice)
                throw not_connected;
        }

        public bool IsMoving
        {
            // A disconnected focuser reports true here rather than throwing.
            get { return !ctrl.getdevice || ctrl.moving; }
        }

        public bool Link
        {
            get { return ctrl.getdevice; }
            set
            {
                // true searches for the device by the two ID strings. false runs the same close
                // handler that Dispose uses, but leaves the Controller undisposed.
                if (value)
                    ctrl.sreach_target(P_ID, V_ID);
                else
                    ctrl.Controller_FormClosed(this, new FormClosedEventArgs(CloseReason.None));
            }
        }

        public int MaxIncrement
        {
            get
            {
                // Remaining travel from the current position to the end of the span. For example,
                // span 10000 and position 2500 give 7500.
                if (ctrl.getdevice)
                    return ctrl_setval.span - ctrl_setval.current_position;
                throw not_connected;
            }
        }

        public int MaxStep
        {
            get
            {
                if (ctrl.getdevice)
                    return ctrl_setval.span;

                throw not_connected;
            }
        }

        public void Move(int val)
        {
            if (ctrl.getdevice)
            {
                // Waits up to 20 × 100 ms, about 2 seconds, for a running move to finish. If the
                // focuser is still moving after that, Move throws busy instead of queuing the
                // move.
                for (int i = 20; (ctrl.moving && i > 0); i--)
                {
                    Thread.Sleep(100);
                }

                if (!ctrl.moving)
                    ctrl.send_move(val);
                else
                    throw busy;
            }
            else
                throw not_connected;
        }

        public int Position
        {
            get
            {
                if (ctrl.getdevice)
                    return ctrl_setval.current_position;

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
                // immpp is divided by 1000. For example, immpp 500 gives a StepSize of 0.5.
                if (ctrl.getdevice)
                    return ctrl_setval.immpp / 1000.0;

                throw not_connected;
            }
        }

        public bool TempComp
        {
            // Both accessors throw, which matches TempCompAvailable returning false.
            get
            {
                throw not_implemented;
            }
            set
            {
                throw not_implemented;
            }
        }

        public bool TempCompAvailable
        {
            get { return false; }
        }

        public double Temperature
        {
            get
            {
                if (ctrl.getdevice)
                    return ctrl_setval.Temp;

                throw not_connected;
            }
        }
        #endregion
    }
}
