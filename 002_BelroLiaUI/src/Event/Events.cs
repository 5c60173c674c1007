/*
 * Declares the Prism events through which comms code and view models exchange messages without
 * holding references to each other. A publisher gets an event from the IEventAggregator by its
 * type and publishes its args, and each subscriber to that type receives them. Events without a
 * type argument carry no payload.
 */
using Prism.Events;

namespace BelroLia.UI.Event
{
    // Events the serial comms publish.
    public class ReadDone : PubSubEvent<ReadDoneEventArgs> { }
    public class WriteDone : PubSubEvent<WriteDoneArgs> { }
    public class PingDone : PubSubEvent<PingDoneEventArgs> { }
    public class AfterConnection : PubSubEvent<ConnectEventArgs> { }
    public class AfterConnectionBootLoad : PubSubEvent<ConnectBootLoadEventArgs> { }
    /// <summary>
    /// DisconnectOnError and AlarmTableReadEvent carry no args, so subscribers learn only that the
    /// event happened.
    /// </summary>
    public class DisconnectOnError : PubSubEvent { }
    public class AlarmTableReadEvent : PubSubEvent { }

    // Events the view models publish.
    public class ConnectingEvent : PubSubEvent { }
    /// <summary>
    /// A2LViewModel stops its polling timer when this is published.
    /// </summary>
    public class DisconnectEvent : PubSubEvent { }
    public class SignOutEvent : PubSubEvent { }
    /// <summary>
    /// A2LViewModel answers this with an immediate read, which restarts its polling loop.
    /// </summary>
    public class DeviceVerified : PubSubEvent<DeviceVerifiedEventArgs> { }
    /// <summary>
    /// The port number may be null when nothing is selected.
    /// </summary>
    public class PortSelectedEvent : PubSubEvent<PortSelectedEventArgs> { }
    public class OpenViewEvent : PubSubEvent<OpenViewEventArgs> { }
    public class ChangeUnitView : PubSubEvent<ChangeUnitViewArgs> { }
    /// <summary>
    /// Published with a ToolMenu member name, for example by the A2L screen's back command.
    /// </summary>
    public class ChangeToolsView : PubSubEvent<ChangeToolsViewArgs> { }
    public class ChangeScheduleView : PubSubEvent<ChangeScheduleViewArgs> { }
    public class CfgSaveRestore : PubSubEvent<CfgSaveRestoreArgs> { }
    public class Downloading : PubSubEvent<DownloadingEventArgs> { }
    public class ShowShutdownMsg : PubSubEvent<ShowShutdownMsgArgs> { }
    public class ShutdownMsgResult : PubSubEvent<ShutdownMsgResultArgs> { }
    public class ConfigHasChangesEvent : PubSubEvent<ConfigHasChangesEventArgs> { }
    public class ManualOverrideEvent : PubSubEvent<ManualOverrideEventArgs> { }
    public class NewLogin : PubSubEvent<NewLoginEventArgs> { }
}
