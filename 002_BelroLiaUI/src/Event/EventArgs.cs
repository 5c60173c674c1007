/*
 * Payload classes carried by the Prism events declared next to them. Each is a plain set of
 * settable properties with no logic. They carry the requesting view model's tag, a serial port, a
 * screen to open, or progress and result flags.
 */
using BelroLia.Model.Users;
using BelroLia.UI.Views.Services;

namespace BelroLia.UI.Event
{
    /// <summary>
    /// ViewModel is the tag the requester passed (its type name). Status: 0 not yet, 1 done,
    /// anything else failed. AfterWrite marks the read-back that follows a write.
    /// </summary>
    public class ReadDoneEventArgs
    {
        /// <summary>
        /// Listeners such as A2LViewModel compare this with their own GetType().Name, so only the
        /// screen that asked for the read reacts.
        /// </summary>
        public string ViewModel { get; set; }
        /// <summary>
        /// A2LViewModel ignores read-backs that follow a write, so its polling timer restarts only
        /// after its own plain reads.
        /// </summary>
        public bool AfterWrite { get; set; }
        public int Status { get; set; }
    }

    /// <summary>
    /// Status as for ReadDoneEventArgs.
    /// </summary>
    public class WriteDoneArgs
    {
        public string ViewModel { get; set; }
        public int Status { get; set; }
    }

    public class PingDoneEventArgs
    {
        public string ViewModel { get; set; }
    }

    public class ConnectEventArgs
    {
        /// <summary>
        /// The port number is the key used for the connected and response flags in the serial comms
        /// service.
        /// </summary>
        public string PortNumber { get; set; }
    }

    public class ConnectBootLoadEventArgs
    {
        public string PortNumber { get; set; }
    }

    public class DeviceVerifiedEventArgs
    {
        /// <summary>
        /// A2LViewModel checks IsConnected for this port, not its own PortNumber, before starting a
        /// read.
        /// </summary>
        public string PortNumber { get; set; }
    }

    /// <summary>
    /// PortNumber is null when no port is selected.
    /// </summary>
    public class PortSelectedEventArgs
    {
        /// <summary>
        /// A2LViewModel takes this value, including null, as its current port. While it is null,
        /// that screen's timer ticks start no read.
        /// </summary>
        public string PortNumber { get; set; }
    }

    public class OpenViewEventArgs
    {
        public string ViewModelName { get; set; }
        public string DeviceType { get; set; }
    }

    public class ChangeUnitViewArgs
    {
        public string ViewModelName { get; set; }
        public string DeviceType { get; set; }
    }

    public class ChangeToolsViewArgs
    {
        /// <summary>
        /// Carries an enum member's name. A2LViewModel's back command sends
        /// ToolMenu.Home.ToString().
        /// </summary>
        public string ViewModelName { get; set; }
    }

    public class ChangeScheduleViewArgs
    {
        public string ViewModelName { get; set; }
    }

    public class CfgSaveRestoreArgs
    {
        /// <summary>
        /// InProgress and Complete are two separate flags, so a subscriber reads each one on its
        /// own.
        /// </summary>
        public bool InProgress { get; set; }
        public bool Complete { get; set; }
    }

    public class DownloadingEventArgs
    {
        public bool InProgress { get; set; }
        public bool Complete { get; set; }
    }

    public class ShowShutdownMsgArgs
    {
        public bool saveConfig { get; set; }
    }

    public class ShutdownMsgResultArgs
    {
        /// <summary>
        /// The user's answer from the message dialog, as a MessageDialogResult.
        /// </summary>
        public MessageDialogResult result { get; set; }
    }

    public class ShutdownEventArgs
    {
        public bool EStop { get; set; }
    }

    public class ConfigHasChangesEventArgs
    {
        public bool HasChanges { get; set; }
    }

    public class ManualOverrideEventArgs
    {
        public bool IsInManualOverrideMode { get; set; }
    }

    public class NewLoginEventArgs
    {
        public User newUser { get; set; }
    }
}
