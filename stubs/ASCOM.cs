// Stand-in for the ASCOM Platform, which can't be had here: the interfaces that the two Focusers
// implement, the profile that they register in and the exceptions that they throw, with only the
// members that they use. The profile keeps each registration in a text file per device type under
// the user's application-data folder (ASCOM/Profile), one "driver ID=description" a line.
using System;
using System.Collections;
using System.IO;
using System.Linq;

namespace ASCOM.Interface
{
    public interface IFocuser
    {
        bool Absolute { get; }
        void Halt();
        bool IsMoving { get; }
        bool Link { get; set; }
        int MaxIncrement { get; }
        int MaxStep { get; }
        void Move(int val);
        int Position { get; }
        void SetupDialog();
        double StepSize { get; }
        bool TempComp { get; set; }
        bool TempCompAvailable { get; }
        double Temperature { get; }
    }
}

namespace ASCOM.DeviceInterface
{
    public interface IFocuserV2
    {
        ArrayList SupportedActions { get; }
        string Action(string actionName, string actionParameters);
        void CommandBlind(string command, bool raw);
        bool CommandBool(string command, bool raw);
        string CommandString(string command, bool raw);
        void Dispose();
        bool Connected { get; set; }
        string Description { get; }
        string DriverInfo { get; }
        string DriverVersion { get; }
        short InterfaceVersion { get; }
        string Name { get; }
        void SetupDialog();
        bool Absolute { get; }
        void Halt();
        bool IsMoving { get; }
        bool Link { get; set; }
        int MaxIncrement { get; }
        int MaxStep { get; }
        void Move(int val);
        int Position { get; }
        double StepSize { get; }
        bool TempComp { get; set; }
        bool TempCompAvailable { get; }
        double Temperature { get; }
    }
}

namespace ASCOM.Utilities
{
    public class Profile : IDisposable
    {
        public string DeviceType { get; set; }

        public string FileName
        {
            get
            {
                string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ASCOM", "Profile");
                Directory.CreateDirectory(dir);
                return Path.Combine(dir, DeviceType + ".txt");
            }
        }

        public void Register(string DriverID, string DescriptiveName)
        {
            File.WriteAllLines(FileName, Others(DriverID).Concat(new[] { DriverID + "=" + DescriptiveName }));
        }

        public void Unregister(string DriverID)
        {
            File.WriteAllLines(FileName, Others(DriverID));
        }

        // The registrations of every driver but this one.
        private string[] Others(string DriverID)
        {
            if (!File.Exists(FileName)) return new string[0];
            return File.ReadAllLines(FileName).Where(line => !line.StartsWith(DriverID + "=")).ToArray();
        }

        public void Dispose() { }
    }
}

namespace ASCOM.Helper
{
    public interface _Profile
    {
        string DeviceTypeV { get; set; }
        void Register(string DriverID, string DescriptiveName);
        void Unregister(string DriverID);
    }

    public interface Profile : _Profile { }

    // Hands each call on to ASCOM.Utilities.Profile.
    public class ProfileClass : Profile
    {
        private readonly ASCOM.Utilities.Profile profile = new ASCOM.Utilities.Profile();

        public string DeviceTypeV
        {
            get { return profile.DeviceType; }
            set { profile.DeviceType = value; }
        }

        public void Register(string DriverID, string DescriptiveName) { profile.Register(DriverID, DescriptiveName); }

        public void Unregister(string DriverID) { profile.Unregister(DriverID); }
    }
}

namespace ASCOM
{
    /// <summary>
    /// This and MethodNotImplementedException derive straight from Exception in this stub, with no
    /// error number, unlike the ASCOM Platform, where they derive from DriverException and carry an
    /// ASCOM error code.
    /// </summary>
    public class NotConnectedException : Exception
    {
        public NotConnectedException(string message) : base(message) { }
    }

    public class MethodNotImplementedException : Exception
    {
        public MethodNotImplementedException(string method) : base(method + " is not implemented") { }
    }
}
