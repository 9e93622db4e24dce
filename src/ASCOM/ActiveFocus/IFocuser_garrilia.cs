using System;
using System.Linq;
using System.Runtime.InteropServices;


using UsbLibrary;

namespace ASCOM.ActiveFocus
{
    /// <summary>
    /// This fixed GUID identifies the interface to COM clients, so changing it breaks existing
    /// registrations.
    /// </summary>
    [Guid("C77F8207-E657-4ff3-BAF1-D0F6A7AB1E9E")]
    public interface IFocuser_garrilia : ASCOM.Interface.IFocuser
    {
        // Common properties and methods.
        string Name { get; }
        bool HasOrigin { get; set; }
        bool Auto { get; set; }
        bool FanON { get; set; }

        /// <summary>
        /// The keep flag is passed to each implementation; this interface sets no meaning for it.
        /// </summary>
        void Plus(bool keep);
        void Minus(bool keep);
        void Reset();
        void WhatsUp();
    }

    /// <summary>
    /// Callback that receives a single text string.
    /// </summary>
    public delegate void SetText(String Text);
}

namespace UsbLibrary
{
    //
    // recieve data delegate to handle response of asynchronous read from usb
    //
    /// <summary>
    /// recieve data delegate to handle response of asynchronous read from usb
    /// </summary>
    public delegate void DataRecievedEventHandler(object sender,
               DataRecievedEventArgs args);

    //
    // send data delegate to handle response of asynchronous write to usb
    //
    /// <summary>
    /// send data delegate to handle response of asynchronous write to usb
    /// </summary>
    public delegate void DataSendEventHandler(object sender,
              DataSendEventArgs args);
}
