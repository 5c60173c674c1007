/*
 * Backs a screen with twenty slots. Each slot pairs a GID typed by the user with the data object
 * that the device data service returns for it, and the screen keeps those objects refreshed over
 * the USB serial link. Pressing Add in a slot looks the GID up as analog, multistate or string,
 * files it in _numericPoints or _stringPoints and in the static Utilities.GIDforTester list, and
 * may send a first read. Pressing Write checks the typed value, stores it through the data service
 * and sends it to the device. A DispatcherTimer drives polling: each tick stops the timer, fetches
 * every string point one call at a time and the numeric points as one batch, and OnReadDone
 * restarts the timer once _readCount shows the round's last reply has come. The constructor
 * refills the slots from Utilities.GIDforTester, Clear, Import and Export work on the same lists,
 * and Dispose stops the timer and removes the five event subscriptions.
 */
using BelroLia.Model.DataObjects;
using BelroLia.UI.Communications.Serial.UsbSerial;
using BelroLia.UI.DataServices;
using BelroLia.UI.Event;
using BelroLia.UI.UtilityFunctions;
using BelroLia.UI.Views.Services;
using Prism.Commands;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Forms;

#pragma warning disable CA1416
namespace BelroLia.UI.ViewModels
{
    /// <summary>
    /// Dispose is where the five event handlers subscribed in the constructor are removed and the
    /// timer is stopped. Until it is called, the aggregator can keep delivering events to this
    /// instance.
    /// </summary>
    public class GID_TesterViewModel : BaseViewModel, IDisposable
    {
        #region Private Members
        /// <summary>
        /// Replies still expected in the current polling round, minus one. It is set to (1 if any
        /// numeric point is held, else 0) plus the string point count minus 1. OnReadDone lowers it
        /// for each reply and restarts the timer when the count is at or below zero. OnDisconnect
        /// resets it to 0.
        /// </summary>
        private int _readCount;
        /// <summary>
        /// Serial link passed in by the caller and also handed to Dashboard. Every request made
        /// here carries GetType().Name, and OnReadDone and OnWriteDone accept events only when that
        /// name comes back.
        /// </summary>
        private readonly UsbSerialComms _usbSerialComms;
        /// <summary>
        /// GIDs of slots that resolved to analog or multistate objects. They are polled together in
        /// one ReadNumericValueAsync call. Add checks Contains first, so a GID is held at most
        /// once, even when two slots show it.
        /// </summary>
        private List<int> _numericPoints;
        /// <summary>
        /// GIDs of slots that resolved to string objects. Each one is polled with its own
        /// GetGIDAsync call. Add checks Contains first, so each GID is held at most once.
        /// </summary>
        private List<int> _stringPoints;
        /// <summary>
        /// GID whose analog present value is read, as an int, whenever the _actvAlarmsGID string
        /// point is requested. A value above zero sends flag 1, otherwise flag 0.
        /// </summary>
        private readonly int _alarmGID;
        /// <summary>
        /// The one string GID that gets a computed flag in GetGIDAsync. Every other string point is
        /// always requested with 0.
        /// </summary>
        private readonly int _actvAlarmsGID;
        /// <summary>
        /// _prevGidN is the GID last run through Add in slot N, or 0 for an empty slot. Add uses it
        /// to put a new GID at the old one's index in Utilities.GIDforTester and to drop the old
        /// GID from the local lists. Setting GID_N to 0 resets it.
        /// </summary>
        private int _prevGid1, _prevGid2, _prevGid3, _prevGid4, _prevGid5, _prevGid6, _prevGid7, _prevGid8, _prevGid9,
            _prevGid10, _prevGid11, _prevGid12, _prevGid13, _prevGid14, _prevGid15, _prevGid16, _prevGid17, _prevGid18,
            _prevGid19, _prevGid20;
        #endregion

        #region Constructor
        /// <summary>
        /// portNumber seeds PortNumber, which PortSelectedEvent can replace later. The services,
        /// serialPort and portNumber are passed on unchanged to the Dashboard view model built
        /// below.
        /// </summary>
        public GID_TesterViewModel(IDeviceDataService deviceDataService,
                                    ISerialCommsDataService serialCommsDataService,
                                    IMessageDialogService messageDialogService,
                                    IEventAggregator eventAggregator, UsbSerialComms serialPort, string portNumber)

            : base(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator)
        {
            // Stored, not created here. The same instance is shared with Dashboard.
            _usbSerialComms = serialPort;
            _numericPoints = new List<int>();
            _stringPoints = new List<int>();
            PortNumber = portNumber;

            // Puts this screen's type name in a shared static. The same name tags each serial
            // request sent from this class.
            Utilities.CurrentScreen = GetType().Name;

            //Subscribe to events
            _eventAggregator.GetEvent<ReadDone>().Subscribe(OnReadDone);
            // OnConnected sends a numeric read, and the reply then starts polling through
            // OnReadDone.
            _eventAggregator.GetEvent<DeviceVerified>().Subscribe(OnConnected);
            // A disconnect stops polling and zeroes _readCount.
            _eventAggregator.GetEvent<DisconnectEvent>().Subscribe(OnDisconnect);
            // Keeps PortNumber in step with the port picked elsewhere. OnReadDone checks the
            // connection on this port before restarting the timer.
            _eventAggregator.GetEvent<PortSelectedEvent>().Subscribe(OnSelectedPortChanged);
            // A finished write restarts polling after a 2 s pause, when the event carries this
            // view model's name.
            _eventAggregator.GetEvent<WriteDone>().Subscribe(OnWriteDone);

            //Create dashboard viewmodel based on device
            if (_deviceDataService.GetDeviceName() == DeviceName.DOAS_WSHP)
            {
                // The device name, read once at construction, picks the status view model. Both
                // kinds get the same services, serial link and port as this instance.
                Dashboard = new DW_StatusViewModel(deviceDataService, serialCommsDataService, messageDialogService,
                    eventAggregator, serialPort, portNumber);
            }
            else
            {
                // Every device name other than DOAS_WSHP gets this status view model.
                Dashboard = new UV_StatusViewModel(deviceDataService, serialCommsDataService, messageDialogService,
                   eventAggregator, serialPort, portNumber);
            }

            //Add button commands
            AddPoint_1 = new DelegateCommand(ExecuteAddPoint_1);
            // Add commands have no CanExecute, so Add stays enabled even for an empty or zero GID.
            // With GID 0, Add only nulls the slot's value.
            AddPoint_2 = new DelegateCommand(ExecuteAddPoint_2);
            AddPoint_3 = new DelegateCommand(ExecuteAddPoint_3);
            AddPoint_4 = new DelegateCommand(ExecuteAddPoint_4);
            AddPoint_5 = new DelegateCommand(ExecuteAddPoint_5);
            AddPoint_6 = new DelegateCommand(ExecuteAddPoint_6);
            AddPoint_7 = new DelegateCommand(ExecuteAddPoint_7);
            AddPoint_8 = new DelegateCommand(ExecuteAddPoint_8);
            AddPoint_9 = new DelegateCommand(ExecuteAddPoint_9);
            AddPoint_10 = new DelegateCommand(ExecuteAddPoint_10);
            AddPoint_11 = new DelegateCommand(ExecuteAddPoint_11);
            AddPoint_12 = new DelegateCommand(ExecuteAddPoint_12);
            AddPoint_13 = new DelegateCommand(ExecuteAddPoint_13);
            AddPoint_14 = new DelegateCommand(ExecuteAddPoint_14);
            AddPoint_15 = new DelegateCommand(ExecuteAddPoint_15);
            AddPoint_16 = new DelegateCommand(ExecuteAddPoint_16);
            AddPoint_17 = new DelegateCommand(ExecuteAddPoint_17);
            AddPoint_18 = new DelegateCommand(ExecuteAddPoint_18);
            AddPoint_19 = new DelegateCommand(ExecuteAddPoint_19);
            AddPoint_20 = new DelegateCommand(ExecuteAddPoint_20);

            //Write button commands
            WritePoint_1 = new DelegateCommand(ExecuteWritePoint_1, CanExecuteWritePoint_1);
            // Write is enabled only while the slot's GID is above zero. Prism re-queries that only
            // when RaiseCanExecuteChanged is called, which happens after a successful lookup in
            // Add and when the slot is set to 0. The commands must exist before the restore loop
            // below, because Add casts them to DelegateCommand and calls RaiseCanExecuteChanged on
            // them.
            WritePoint_2 = new DelegateCommand(ExecuteWritePoint_2, CanExecuteWritePoint_2);
            WritePoint_3 = new DelegateCommand(ExecuteWritePoint_3, CanExecuteWritePoint_3);
            WritePoint_4 = new DelegateCommand(ExecuteWritePoint_4, CanExecuteWritePoint_4);
            WritePoint_5 = new DelegateCommand(ExecuteWritePoint_5, CanExecuteWritePoint_5);
            WritePoint_6 = new DelegateCommand(ExecuteWritePoint_6, CanExecuteWritePoint_6);
            WritePoint_7 = new DelegateCommand(ExecuteWritePoint_7, CanExecuteWritePoint_7);
            WritePoint_8 = new DelegateCommand(ExecuteWritePoint_8, CanExecuteWritePoint_8);
            WritePoint_9 = new DelegateCommand(ExecuteWritePoint_9, CanExecuteWritePoint_9);
            WritePoint_10 = new DelegateCommand(ExecuteWritePoint_10, CanExecuteWritePoint_10);
            WritePoint_11 = new DelegateCommand(ExecuteWritePoint_11, CanExecuteWritePoint_11);
            WritePoint_12 = new DelegateCommand(ExecuteWritePoint_12, CanExecuteWritePoint_12);
            WritePoint_13 = new DelegateCommand(ExecuteWritePoint_13, CanExecuteWritePoint_13);
            WritePoint_14 = new DelegateCommand(ExecuteWritePoint_14, CanExecuteWritePoint_14);
            WritePoint_15 = new DelegateCommand(ExecuteWritePoint_15, CanExecuteWritePoint_15);
            WritePoint_16 = new DelegateCommand(ExecuteWritePoint_16, CanExecuteWritePoint_16);
            WritePoint_17 = new DelegateCommand(ExecuteWritePoint_17, CanExecuteWritePoint_17);
            WritePoint_18 = new DelegateCommand(ExecuteWritePoint_18, CanExecuteWritePoint_18);
            WritePoint_19 = new DelegateCommand(ExecuteWritePoint_19, CanExecuteWritePoint_19);
            WritePoint_20 = new DelegateCommand(ExecuteWritePoint_20, CanExecuteWritePoint_20);

            //Utility buttons
            ClearAddresses = new DelegateCommand(ExecuteClearAddresses, CanExecuteClearAddresses);
            // Export and Clear are enabled only while at least one numeric or string point is
            // held. Add and the zero branch of each GID setter refresh both.
            ExportAddresses = new DelegateCommand(ExecuteExportAddresses, CanExecuteExportAddresses);
            // Import has no CanExecute, so it works on an empty tester too.
            ImportAddresses = new DelegateCommand(ExecuteImportAddresses);

            //Timer for periodic read
            pollingTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(1000),
            };
            // Each tick runs one polling round and stops the timer first. OnReadDone, OnWriteDone
            // and the write commands start it again, so the 1000 ms is the pause after each
            // restart, not a fixed rate.
            pollingTimer.Tick += OnTimerTick;

            // Both device names get the same value here. These two fields must be set before the
            // restore loop, because Add compares against them when it sends a first string read.
            _alarmGID = (_deviceDataService.GetDeviceName() == DeviceName.DOAS_WSHP) ? 45 : 45;
            _actvAlarmsGID = (_deviceDataService.GetDeviceName() == DeviceName.DOAS_WSHP) ? 9 : 9;

            //Check if there are any stored GIDs and add them
            if (Utilities.GIDforTester.Count >0)
            {
                //If internal list is not empty, determine the number of points
                //necessary and add them:
                for (int i = 0; i < Utilities.GIDforTester.Count; i++)
                {
                    // Entry i of the stored list goes to slot i+1. Entries past the twentieth fall
                    // to default and get no slot. The list is re-read on each pass, so its count
                    // is taken fresh each time.
                    switch (i)
                    {
                        case 0:
                            // A nonzero GID skips the setter's clearing branch, so nothing is
                            // removed from any list here.
                            GID_1 = Utilities.GIDforTester[0];
                            // Add is not awaited. It runs up to its first serial request and then
                            // the loop moves on. The GID is already in the stored list, so Add
                            // leaves that list unchanged and the restored order is kept. With the
                            // timer not yet started, each restored slot sends its own first read.
                            ExecuteAddPoint_1();
                            break;

                        case 1:
                            GID_2 = Utilities.GIDforTester[1];
                            ExecuteAddPoint_2();
                            break;

                        case 2:
                            GID_3 = Utilities.GIDforTester[2];
                            ExecuteAddPoint_3();
                            break;

                        case 3:
                            GID_4 = Utilities.GIDforTester[3];
                            ExecuteAddPoint_4();
                            break;

                        case 4:
                            GID_5 = Utilities.GIDforTester[4];
                            ExecuteAddPoint_5();
                            break;

                        case 5:
                            GID_6 = Utilities.GIDforTester[5];
                            ExecuteAddPoint_6();
                            break;

                        case 6:
                            GID_7 = Utilities.GIDforTester[6];
                            ExecuteAddPoint_7();
                            break;

                        case 7:
                            GID_8 = Utilities.GIDforTester[7];
                            ExecuteAddPoint_8();
                            break;

                        case 8:
                            GID_9 = Utilities.GIDforTester[8];
                            ExecuteAddPoint_9();
                            break;

                        case 9:
                            GID_10 = Utilities.GIDforTester[9];
                            ExecuteAddPoint_10();
                            break;

                        case 10:
                            GID_11 = Utilities.GIDforTester[10];
                            ExecuteAddPoint_11();
                            break;

                        case 11:
                            GID_12 = Utilities.GIDforTester[11];
                            ExecuteAddPoint_12();
                            break;

                        case 12:
                            GID_13 = Utilities.GIDforTester[12];
                            ExecuteAddPoint_13();
                            break;

                        case 13:
                            GID_14 = Utilities.GIDforTester[13];
                            ExecuteAddPoint_14();
                            break;

                        case 14:
                            GID_15 = Utilities.GIDforTester[14];
                            ExecuteAddPoint_15();
                            break;

                        case 15:
                            GID_16 = Utilities.GIDforTester[15];
                            ExecuteAddPoint_16();
                            break;

                        case 16:
                            GID_17 = Utilities.GIDforTester[16];
                            ExecuteAddPoint_17();
                            break;

                        case 17:
                            GID_18 = Utilities.GIDforTester[17];
                            ExecuteAddPoint_18();
                            break;

                        case 18:
                            GID_19 = Utilities.GIDforTester[18];
                            ExecuteAddPoint_19();
                            break;

                        case 19:
                            GID_20 = Utilities.GIDforTester[19];
                            ExecuteAddPoint_20();
                            break;

                        // Only 20 slots exist, so any stored GIDs beyond them stay in the list but
                        // are not shown.
                        default:
                            break;
                    }
                }
            }            
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// A nonzero value is only stored; the slot is not looked up until Add runs. A zero value
        /// clears the slot first, while _gid1 still holds the old GID, so the getter returns the
        /// GID to remove. Example: GID_1 holds 120, found in _numericPoints. Setting 0 removes 120
        /// from _numericPoints and the shared list, nulls Value1, empties WriteValue1 and resets
        /// _prevGid1, and only then stores 0.
        /// </summary>
        public int GID_1
        {
            get { return _gid1; }
            set
            {
                // Only zero triggers the cleanup. A negative value is stored as is and leaves the
                // old GID in the lists until Add runs.
                if (value == 0)
                {
                    WriteValue1 = "";
                    // The old GID is removed from whichever local list holds it, numeric checked
                    // first, and then from the shared list. A GID that no list holds, such as one
                    // typed but never added, changes nothing.
                    if (_numericPoints.Contains(GID_1))
                    {
                        _numericPoints.Remove(GID_1);
                        Utilities.GIDforTester.Remove(GID_1);
                    }
                    else if (_stringPoints.Contains(GID_1))
                    {
                        _stringPoints.Remove(GID_1);
                        Utilities.GIDforTester.Remove(GID_1);
                    }

                    // ExecuteWritePoint checks Value1, so nulling it stops a later write from
                    // using the old object.
                    Value1 = null;
                    // With _prevGid1 at 0, the next Add in this slot appends its GID to the shared
                    // list instead of taking the old GID's index.
                    _prevGid1 = 0;
                    ((DelegateCommand)WritePoint_1).RaiseCanExecuteChanged();
                    ((DelegateCommand)ClearAddresses).RaiseCanExecuteChanged();
                    ((DelegateCommand)ExportAddresses).RaiseCanExecuteChanged();
                }

                // Stored after the cleanup so the cleanup could still read the old GID through the
                // getter.
                _gid1 = value;
                OnPropertyChanged(nameof(GID_1));
            }
        }

        /// <summary>
        /// Slot 2 follows GID_1's rule. A zero value removes the current GID from the local list
        /// holding it and from the shared list, nulls Value2, empties WriteValue2 and resets
        /// _prevGid2. Any other value is only stored until AddPoint_2 runs.
        /// </summary>
        public int GID_2
        {
            get { return _gid2; }
            set
            {
                if (value == 0)
                {
                    WriteValue2 = "";
                    // GID_2 still returns the old GID here, because _gid2 is assigned at the end.
                    if (_numericPoints.Contains(GID_2))
                    {
                        _numericPoints.Remove(GID_2);
                        Utilities.GIDforTester.Remove(GID_2);
                    }
                    else if (_stringPoints.Contains(GID_2))
                    {
                        _stringPoints.Remove(GID_2);
                        Utilities.GIDforTester.Remove(GID_2);
                    }

                    // Nulling the value makes ExecuteWritePoint ask for Add before writing
                    // anything for this slot.
                    Value2 = null;
                    _prevGid2 = 0;
                    ((DelegateCommand)WritePoint_2).RaiseCanExecuteChanged();
                    ((DelegateCommand)ClearAddresses).RaiseCanExecuteChanged();
                    ((DelegateCommand)ExportAddresses).RaiseCanExecuteChanged();
                }

                // Assigned last so the removal above could read the previous GID.
                _gid2 = value;
                OnPropertyChanged(nameof(GID_2));
            }
        }

        /// <summary>
        /// Slot 3 setter. Zero clears the old GID from the lists, the value and the write text, and
        /// refreshes Write, Clear and Export. Any other value waits for AddPoint_3.
        /// </summary>
        public int GID_3
        {
            get { return _gid3; }
            set
            {
                if (value == 0)
                {
                    WriteValue3 = "";
                    // Example: GID_3 holds 77, found in _stringPoints. The numeric test fails, the
                    // string branch removes 77 from _stringPoints and then from the shared list.
                    if (_numericPoints.Contains(GID_3))
                    {
                        _numericPoints.Remove(GID_3);
                        Utilities.GIDforTester.Remove(GID_3);
                    }
                    else if (_stringPoints.Contains(GID_3))
                    {
                        _stringPoints.Remove(GID_3);
                        Utilities.GIDforTester.Remove(GID_3);
                    }

                    Value3 = null;
                    // Resetting the previous GID makes the next Add append to the shared list
                    // rather than replace at an index.
                    _prevGid3 = 0;
                    ((DelegateCommand)WritePoint_3).RaiseCanExecuteChanged();
                    ((DelegateCommand)ClearAddresses).RaiseCanExecuteChanged();
                    ((DelegateCommand)ExportAddresses).RaiseCanExecuteChanged();
                }

                // Written after the cleanup so the old GID was still readable above.
                _gid3 = value;
                OnPropertyChanged(nameof(GID_3));
            }
        }

        /// <summary>
        /// Slot 4 setter. It works like GID_1: zero clears slot 4's old GID, value and write text
        /// before storing 0, and other values are stored without lookup.
        /// </summary>
        public int GID_4
        {
            get { return _gid4; }
            set
            {
                if (value == 0)
                {
                    WriteValue4 = "";
                    // Reads the not-yet-replaced GID through the getter; numeric list first, then
                    // string list.
                    if (_numericPoints.Contains(GID_4))
                    {
                        _numericPoints.Remove(GID_4);
                        Utilities.GIDforTester.Remove(GID_4);
                    }
                    else if (_stringPoints.Contains(GID_4))
                    {
                        _stringPoints.Remove(GID_4);
                        Utilities.GIDforTester.Remove(GID_4);
                    }

                    // Value4 null keeps ExecuteWritePoint from writing through the old object.
                    Value4 = null;
                    _prevGid4 = 0;
                    ((DelegateCommand)WritePoint_4).RaiseCanExecuteChanged();
                    ((DelegateCommand)ClearAddresses).RaiseCanExecuteChanged();
                    ((DelegateCommand)ExportAddresses).RaiseCanExecuteChanged();
                }

                // The new value lands only after the cleanup has run on the old one.
                _gid4 = value;
                OnPropertyChanged(nameof(GID_4));
            }
        }

        /// <summary>
        /// Slot 5 setter. Zero removes the old GID from both lists and the shared list and resets
        /// Value5, WriteValue5 and _prevGid5. Nonzero values are only stored.
        /// </summary>
        public int GID_5
        {
            get { return _gid5; }
            set
            {
                if (value == 0)
                {
                    WriteValue5 = "";
                    // Before assignment the getter still yields the old GID, which is what must be
                    // removed.
                    if (_numericPoints.Contains(GID_5))
                    {
                        _numericPoints.Remove(GID_5);
                        Utilities.GIDforTester.Remove(GID_5);
                    }
                    else if (_stringPoints.Contains(GID_5))
                    {
                        _stringPoints.Remove(GID_5);
                        Utilities.GIDforTester.Remove(GID_5);
                    }

                    // Cleared value means any write for this slot is turned away until Add runs
                    // again.
                    Value5 = null;
                    _prevGid5 = 0;
                    ((DelegateCommand)WritePoint_5).RaiseCanExecuteChanged();
                    ((DelegateCommand)ClearAddresses).RaiseCanExecuteChanged();
                    ((DelegateCommand)ExportAddresses).RaiseCanExecuteChanged();
                }

                // Order matters: cleanup first, assignment second.
                _gid5 = value;
                OnPropertyChanged(nameof(GID_5));
            }
        }

        /// <summary>
        /// Slot 6 setter, same rule as GID_1. Zero clears, anything else waits for AddPoint_6.
        /// </summary>
        public int GID_6
        {
            get { return _gid6; }
            set
            {
                if (value == 0)
                {
                    WriteValue6 = "";
                    // A GID that was typed but never added is in neither list, so both branches
                    // are skipped.
                    if (_numericPoints.Contains(GID_6))
                    {
                        _numericPoints.Remove(GID_6);
                        Utilities.GIDforTester.Remove(GID_6);
                    }
                    else if (_stringPoints.Contains(GID_6))
                    {
                        _stringPoints.Remove(GID_6);
                        Utilities.GIDforTester.Remove(GID_6);
                    }

                    // With Value6 null, ExecuteWritePoint shows the "click the add button" alert
                    // instead of writing.
                    Value6 = null;
                    _prevGid6 = 0;
                    ((DelegateCommand)WritePoint_6).RaiseCanExecuteChanged();
                    ((DelegateCommand)ClearAddresses).RaiseCanExecuteChanged();
                    ((DelegateCommand)ExportAddresses).RaiseCanExecuteChanged();
                }

                // Stored after cleanup so the removals above used the old GID.
                _gid6 = value;
                OnPropertyChanged(nameof(GID_6));
            }
        }

        /// <summary>
        /// Slot 7 setter. A zero value removes slot 7's old GID from the local and shared lists and
        /// clears its value, write text and previous GID before storing 0.
        /// </summary>
        public int GID_7
        {
            get { return _gid7; }
            set
            {
                if (value == 0)
                {
                    WriteValue7 = "";
                    // The old GID comes from the getter, since _gid7 is not yet overwritten.
                    if (_numericPoints.Contains(GID_7))
                    {
                        _numericPoints.Remove(GID_7);
                        Utilities.GIDforTester.Remove(GID_7);
                    }
                    else if (_stringPoints.Contains(GID_7))
                    {
                        _stringPoints.Remove(GID_7);
                        Utilities.GIDforTester.Remove(GID_7);
                    }

                    // Nulling Value7 stops a write through the stale object.
                    Value7 = null;
                    _prevGid7 = 0;
                    ((DelegateCommand)WritePoint_7).RaiseCanExecuteChanged();
                    ((DelegateCommand)ClearAddresses).RaiseCanExecuteChanged();
                    ((DelegateCommand)ExportAddresses).RaiseCanExecuteChanged();
                }

                // Assigned last, after the old GID has been cleaned up.
                _gid7 = value;
                OnPropertyChanged(nameof(GID_7));
            }
        }

        /// <summary>
        /// Slot 8 setter. Zero clears the slot's old GID and state; a nonzero value is stored and
        /// looked up only when AddPoint_8 runs.
        /// </summary>
        public int GID_8
        {
            get { return _gid8; }
            set
            {
                if (value == 0)
                {
                    WriteValue8 = "";
                    // Numeric list checked before the string list; only the list that holds the
                    // GID changes.
                    if (_numericPoints.Contains(GID_8))
                    {
                        _numericPoints.Remove(GID_8);
                        Utilities.GIDforTester.Remove(GID_8);
                    }
                    else if (_stringPoints.Contains(GID_8))
                    {
                        _stringPoints.Remove(GID_8);
                        Utilities.GIDforTester.Remove(GID_8);
                    }

                    // The value is nulled so ExecuteWritePoint refuses a write until the slot is
                    // added again.
                    Value8 = null;
                    _prevGid8 = 0;
                    ((DelegateCommand)WritePoint_8).RaiseCanExecuteChanged();
                    ((DelegateCommand)ClearAddresses).RaiseCanExecuteChanged();
                    ((DelegateCommand)ExportAddresses).RaiseCanExecuteChanged();
                }

                // Written after the cleanup so the getter above still gave the old GID.
                _gid8 = value;
                OnPropertyChanged(nameof(GID_8));
            }
        }

        /// <summary>
        /// Slot 9 setter. Zero removes the old GID from its local list and from the shared list,
        /// then resets Value9, WriteValue9 and _prevGid9. Other values are only stored.
        /// </summary>
        public int GID_9
        {
            get { return _gid9; }
            set
            {
                if (value == 0)
                {
                    WriteValue9 = "";
                    // Example: GID_9 holds 15 in _numericPoints. Setting 0 removes 15 from
                    // _numericPoints and the shared list.
                    if (_numericPoints.Contains(GID_9))
                    {
                        _numericPoints.Remove(GID_9);
                        Utilities.GIDforTester.Remove(GID_9);
                    }
                    else if (_stringPoints.Contains(GID_9))
                    {
                        _stringPoints.Remove(GID_9);
                        Utilities.GIDforTester.Remove(GID_9);
                    }

                    // With Value9 null, a write for this slot only raises the Add alert.
                    Value9 = null;
                    _prevGid9 = 0;
                    ((DelegateCommand)WritePoint_9).RaiseCanExecuteChanged();
                    ((DelegateCommand)ClearAddresses).RaiseCanExecuteChanged();
                    ((DelegateCommand)ExportAddresses).RaiseCanExecuteChanged();
                }

                // Stored after cleanup; the removals needed the previous GID.
                _gid9 = value;
                OnPropertyChanged(nameof(GID_9));
            }
        }

        /// <summary>
        /// Slot 10 setter. Zero clears the old GID from the local and shared lists and empties the
        /// slot; other values are stored for a later Add.
        /// </summary>
        public int GID_10
        {
            get { return _gid10; }
            set
            {
                if (value == 0)
                {
                    WriteValue10 = "";
                    // The getter still returns the old GID, because _gid10 is assigned below.
                    if (_numericPoints.Contains(GID_10))
                    {
                        _numericPoints.Remove(GID_10);
                        Utilities.GIDforTester.Remove(GID_10);
                    }
                    else if (_stringPoints.Contains(GID_10))
                    {
                        _stringPoints.Remove(GID_10);
                        Utilities.GIDforTester.Remove(GID_10);
                    }

                    // The nulled value blocks writes through the old object.
                    Value10 = null;
                    _prevGid10 = 0;
                    ((DelegateCommand)WritePoint_10).RaiseCanExecuteChanged();
                    ((DelegateCommand)ClearAddresses).RaiseCanExecuteChanged();
                    ((DelegateCommand)ExportAddresses).RaiseCanExecuteChanged();
                }

                // The assignment comes after the cleanup on purpose, so the cleanup saw the old
                // GID.
                _gid10 = value;
                OnPropertyChanged(nameof(GID_10));
            }
        }

        /// <summary>
        /// Slot 11 setter, same rule as GID_1. Zero clears slot 11 and refreshes Write, Clear and
        /// Export; nonzero waits for AddPoint_11.
        /// </summary>
        public int GID_11
        {
            get { return _gid11; }
            set
            {
                if (value == 0)
                {
                    WriteValue11 = "";
                    // Removal uses the old GID read before assignment, numeric list first.
                    if (_numericPoints.Contains(GID_11))
                    {
                        _numericPoints.Remove(GID_11);
                        Utilities.GIDforTester.Remove(GID_11);
                    }
                    else if (_stringPoints.Contains(GID_11))
                    {
                        _stringPoints.Remove(GID_11);
                        Utilities.GIDforTester.Remove(GID_11);
                    }

                    // Null here makes ExecuteWritePoint ask for Add instead of writing.
                    Value11 = null;
                    _prevGid11 = 0;
                    ((DelegateCommand)WritePoint_11).RaiseCanExecuteChanged();
                    ((DelegateCommand)ClearAddresses).RaiseCanExecuteChanged();
                    ((DelegateCommand)ExportAddresses).RaiseCanExecuteChanged();
                }

                // Assigned after cleanup so the old GID was available above.
                _gid11 = value;
                OnPropertyChanged(nameof(GID_11));
            }
        }

        /// <summary>
        /// Slot 12 setter. Zero drops the old GID from the lists and resets Value12, WriteValue12
        /// and _prevGid12. Any other value is stored without lookup.
        /// </summary>
        public int GID_12
        {
            get { return _gid12; }
            set
            {
                if (value == 0)
                {
                    WriteValue12 = "";
                    // A GID held by neither local list leaves the shared list unchanged too, since
                    // both removals sit inside these branches.
                    if (_numericPoints.Contains(GID_12))
                    {
                        _numericPoints.Remove(GID_12);
                        Utilities.GIDforTester.Remove(GID_12);
                    }
                    else if (_stringPoints.Contains(GID_12))
                    {
                        _stringPoints.Remove(GID_12);
                        Utilities.GIDforTester.Remove(GID_12);
                    }

                    // Value12 null keeps a later write from reaching the device through the stale
                    // object.
                    Value12 = null;
                    _prevGid12= 0;
                    ((DelegateCommand)WritePoint_12).RaiseCanExecuteChanged();
                    ((DelegateCommand)ClearAddresses).RaiseCanExecuteChanged();
                    ((DelegateCommand)ExportAddresses).RaiseCanExecuteChanged();
                }

                // Stored last, after the old GID has been removed.
                _gid12 = value;
                OnPropertyChanged(nameof(GID_12));
            }
        }

        /// <summary>
        /// Slot 13 setter. Zero clears the slot's old GID and state before storing 0; other values
        /// wait for AddPoint_13.
        /// </summary>
        public int GID_13
        {
            get { return _gid13; }
            set
            {
                if (value == 0)
                {
                    WriteValue13 = "";
                    // Before assignment the getter still yields the GID being cleared.
                    if (_numericPoints.Contains(GID_13))
                    {
                        _numericPoints.Remove(GID_13);
                        Utilities.GIDforTester.Remove(GID_13);
                    }
                    else if (_stringPoints.Contains(GID_13))
                    {
                        _stringPoints.Remove(GID_13);
                        Utilities.GIDforTester.Remove(GID_13);
                    }

                    // The nulled value makes ExecuteWritePoint show the Add alert for this slot.
                    Value13 = null;
                    _prevGid13 = 0;
                    ((DelegateCommand)WritePoint_13).RaiseCanExecuteChanged();
                    ((DelegateCommand)ClearAddresses).RaiseCanExecuteChanged();
                    ((DelegateCommand)ExportAddresses).RaiseCanExecuteChanged();
                }

                // Cleanup first, assignment second, so the old GID was readable.
                _gid13 = value;
                OnPropertyChanged(nameof(GID_13));
            }
        }

        /// <summary>
        /// Slot 14 setter. Zero removes the old GID from the local list holding it and from the
        /// shared list and empties the slot; nonzero is only stored.
        /// </summary>
        public int GID_14
        {
            get { return _gid14; }
            set
            {
                if (value == 0)
                {
                    WriteValue14 = "";
                    // Example: GID_14 holds 200 in _stringPoints. The string branch removes 200
                    // from _stringPoints and the shared list.
                    if (_numericPoints.Contains(GID_14))
                    {
                        _numericPoints.Remove(GID_14);
                        Utilities.GIDforTester.Remove(GID_14);
                    }
                    else if (_stringPoints.Contains(GID_14))
                    {
                        _stringPoints.Remove(GID_14);
                        Utilities.GIDforTester.Remove(GID_14);
                    }

                    // Clearing the value means no write can use the old object.
                    Value14 = null;
                    _prevGid14 = 0;
                    ((DelegateCommand)WritePoint_14).RaiseCanExecuteChanged();
                    ((DelegateCommand)ClearAddresses).RaiseCanExecuteChanged();
                    ((DelegateCommand)ExportAddresses).RaiseCanExecuteChanged();
                }

                // Stored after cleanup so the removal worked on the old GID.
                _gid14 = value;
                OnPropertyChanged(nameof(GID_14));
            }
        }

        /// <summary>
        /// Slot 15 setter, same rule as GID_1. Zero clears and refreshes the three commands;
        /// anything else waits for AddPoint_15.
        /// </summary>
        public int GID_15
        {
            get { return _gid15; }
            set
            {
                if (value == 0)
                {
                    WriteValue15 = "";
                    // The old GID is read through the getter because _gid15 is not yet replaced.
                    if (_numericPoints.Contains(GID_15))
                    {
                        _numericPoints.Remove(GID_15);
                        Utilities.GIDforTester.Remove(GID_15);
                    }
                    else if (_stringPoints.Contains(GID_15))
                    {
                        _stringPoints.Remove(GID_15);
                        Utilities.GIDforTester.Remove(GID_15);
                    }

                    // With Value15 null, a write shows the Add alert and sends nothing.
                    Value15 = null;
                    _prevGid15 = 0;
                    ((DelegateCommand)WritePoint_15).RaiseCanExecuteChanged();
                    ((DelegateCommand)ClearAddresses).RaiseCanExecuteChanged();
                    ((DelegateCommand)ExportAddresses).RaiseCanExecuteChanged();
                }

                // Assigned after the cleanup on purpose.
                _gid15 = value;
                OnPropertyChanged(nameof(GID_15));
            }
        }

        /// <summary>
        /// Slot 16 setter. Zero clears the old GID from the local and shared lists and resets the
        /// slot's value, write text and previous GID.
        /// </summary>
        public int GID_16
        {
            get { return _gid16; }
            set
            {
                if (value == 0)
                {
                    WriteValue16 = "";
                    // Numeric list first, then string list; a GID in neither leaves every list
                    // untouched.
                    if (_numericPoints.Contains(GID_16))
                    {
                        _numericPoints.Remove(GID_16);
                        Utilities.GIDforTester.Remove(GID_16);
                    }
                    else if (_stringPoints.Contains(GID_16))
                    {
                        _stringPoints.Remove(GID_16);
                        Utilities.GIDforTester.Remove(GID_16);
                    }

                    // Nulling the value blocks writes through the old object.
                    Value16 = null;
                    _prevGid16 = 0;
                    ((DelegateCommand)WritePoint_16).RaiseCanExecuteChanged();
                    ((DelegateCommand)ClearAddresses).RaiseCanExecuteChanged();
                    ((DelegateCommand)ExportAddresses).RaiseCanExecuteChanged();
                }

                // Written last so the cleanup above used the previous GID.
                _gid16 = value;
                OnPropertyChanged(nameof(GID_16));
            }
        }

        /// <summary>
        /// Slot 17 setter. A zero value removes the slot's old GID and clears its state; a nonzero
        /// value is stored and looked up only by AddPoint_17.
        /// </summary>
        public int GID_17
        {
            get { return _gid17; }
            set
            {
                if (value == 0)
                {
                    WriteValue17 = "";
                    // The getter still returns the old GID here.
                    if (_numericPoints.Contains(GID_17))
                    {
                        _numericPoints.Remove(GID_17);
                        Utilities.GIDforTester.Remove(GID_17);
                    }
                    else if (_stringPoints.Contains(GID_17))
                    {
                        _stringPoints.Remove(GID_17);
                        Utilities.GIDforTester.Remove(GID_17);
                    }

                    // With Value17 null, ExecuteWritePoint asks for Add instead of writing.
                    Value17 = null;
                    _prevGid17 = 0;
                    ((DelegateCommand)WritePoint_17).RaiseCanExecuteChanged();
                    ((DelegateCommand)ClearAddresses).RaiseCanExecuteChanged();
                    ((DelegateCommand)ExportAddresses).RaiseCanExecuteChanged();
                }

                // Stored after the cleanup so the removal saw the old GID.
                _gid17 = value;
                OnPropertyChanged(nameof(GID_17));
            }
        }

        /// <summary>
        /// Slot 18 setter, same rule as GID_1. Zero clears, other values wait for AddPoint_18.
        /// </summary>
        public int GID_18
        {
            get { return _gid18; }
            set
            {
                if (value == 0)
                {
                    WriteValue18 = "";
                    // Example: GID_18 holds 42 in _numericPoints. Setting 0 removes 42 there and
                    // from the shared list.
                    if (_numericPoints.Contains(GID_18))
                    {
                        _numericPoints.Remove(GID_18);
                        Utilities.GIDforTester.Remove(GID_18);
                    }
                    else if (_stringPoints.Contains(GID_18))
                    {
                        _stringPoints.Remove(GID_18);
                        Utilities.GIDforTester.Remove(GID_18);
                    }

                    // The nulled value keeps a write from using the stale object.
                    Value18 = null;
                    _prevGid18 = 0;
                    ((DelegateCommand)WritePoint_18).RaiseCanExecuteChanged();
                    ((DelegateCommand)ClearAddresses).RaiseCanExecuteChanged();
                    ((DelegateCommand)ExportAddresses).RaiseCanExecuteChanged();
                }

                // Assigned after the cleanup on purpose.
                _gid18 = value;
                OnPropertyChanged(nameof(GID_18));
            }
        }

        /// <summary>
        /// Slot 19 setter. Zero removes the old GID from the local list holding it and from the
        /// shared list and resets Value19, WriteValue19 and _prevGid19.
        /// </summary>
        public int GID_19
        {
            get { return _gid19; }
            set
            {
                if (value == 0)
                {
                    WriteValue19 = "";
                    // Reads the old GID before _gid19 is overwritten.
                    if (_numericPoints.Contains(GID_19))
                    {
                        _numericPoints.Remove(GID_19);
                        Utilities.GIDforTester.Remove(GID_19);
                    }
                    else if (_stringPoints.Contains(GID_19))
                    {
                        _stringPoints.Remove(GID_19);
                        Utilities.GIDforTester.Remove(GID_19);
                    }

                    // With Value19 null, writes for this slot only raise the Add alert.
                    Value19 = null;
                    _prevGid19 = 0;
                    ((DelegateCommand)WritePoint_19).RaiseCanExecuteChanged();
                    ((DelegateCommand)ClearAddresses).RaiseCanExecuteChanged();
                    ((DelegateCommand)ExportAddresses).RaiseCanExecuteChanged();
                }

                // Stored last so the cleanup used the previous GID.
                _gid19 = value;
                OnPropertyChanged(nameof(GID_19));
            }
        }

        /// <summary>
        /// Slot 20 setter. Zero clears slot 20's old GID and state before storing 0; any other
        /// value waits for AddPoint_20. ExecuteClearAddresses starts with this slot.
        /// </summary>
        public int GID_20
        {
            get { return _gid20; }
            set
            {
                if (value == 0)
                {
                    WriteValue20 = "";
                    // The getter still gives the old GID; numeric list checked first.
                    if (_numericPoints.Contains(GID_20))
                    {
                        _numericPoints.Remove(GID_20);
                        Utilities.GIDforTester.Remove(GID_20);
                    }
                    else if (_stringPoints.Contains(GID_20))
                    {
                        _stringPoints.Remove(GID_20);
                        Utilities.GIDforTester.Remove(GID_20);
                    }

                    // The nulled value makes ExecuteWritePoint refuse to write for this slot.
                    Value20 = null;
                    _prevGid20 = 0;
                    ((DelegateCommand)WritePoint_20).RaiseCanExecuteChanged();
                    ((DelegateCommand)ClearAddresses).RaiseCanExecuteChanged();
                    ((DelegateCommand)ExportAddresses).RaiseCanExecuteChanged();
                }

                // Assigned after the cleanup so the old GID was available to remove.
                _gid20 = value;
                OnPropertyChanged(nameof(GID_20));
            }
        }

        //Value Properties
        public object Value1
        {
            // Holds the AnalogObj, MultistateObj or StringObj found for GID_1 by Add, or null.
            // ExecuteWritePoint checks its Address against the current GID and picks its parse
            // rules from its runtime type name.
            get { return _value1; }
            set
            {
                _value1 = value;
                OnPropertyChanged(nameof(Value1));
            }
        }

        public object Value2
        {
            // Slot 2's looked-up data object, or null after a failed lookup, a zero GID or a
            // cleared slot.
            get { return _value2; }
            set
            {
                _value2 = value;
                OnPropertyChanged(nameof(Value2));
            }
        }

        public object Value3
        {
            // Slot 3's data object. Add sets it, and the setter and Add null it when the slot is
            // cleared.
            get { return _value3; }
            set
            {
                _value3 = value;
                OnPropertyChanged(nameof(Value3));
            }
        }

        public object Value4
        {
            // Slot 4's data object, or null when nothing has been found for the current GID.
            get { return _value4; }
            set
            {
                _value4 = value;
                OnPropertyChanged(nameof(Value4));
            }
        }

        public object Value5
        {
            // Slot 5's data object. Writes compare its Address with GID_5 before sending anything.
            get { return _value5; }
            set
            {
                _value5 = value;
                OnPropertyChanged(nameof(Value5));
            }
        }

        public object Value6
        {
            // Slot 6's data object, or null.
            get { return _value6; }
            set
            {
                _value6 = value;
                OnPropertyChanged(nameof(Value6));
            }
        }

        public object Value7
        {
            // Slot 7's data object; its runtime type picks the write branch.
            get { return _value7; }
            set
            {
                _value7 = value;
                OnPropertyChanged(nameof(Value7));
            }
        }

        public object Value8
        {
            // Slot 8's data object, or null after a failed lookup.
            get { return _value8; }
            set
            {
                _value8 = value;
                OnPropertyChanged(nameof(Value8));
            }
        }

        public object Value9
        {
            // Slot 9's data object.
            get { return _value9; }
            set
            {
                _value9 = value;
                OnPropertyChanged(nameof(Value9));
            }
        }

        public object Value10
        {
            // Slot 10's data object, or null.
            get { return _value10; }
            set
            {
                _value10 = value;
                OnPropertyChanged(nameof(Value10));
            }
        }

        public object Value11
        {
            // Slot 11's data object.
            get { return _value11; }
            set
            {
                _value11 = value;
                OnPropertyChanged(nameof(Value11));
            }
        }

        public object Value12
        {
            // Slot 12's data object, or null when the slot is empty.
            get { return _value12; }
            set
            {
                _value12 = value;
                OnPropertyChanged(nameof(Value12));
            }
        }

        public object Value13
        {
            // Slot 13's data object.
            get { return _value13; }
            set
            {
                _value13 = value;
                OnPropertyChanged(nameof(Value13));
            }
        }

        public object Value14
        {
            // Slot 14's data object, or null.
            get { return _value14; }
            set
            {
                _value14 = value;
                OnPropertyChanged(nameof(Value14));
            }
        }

        public object Value15
        {
            // Slot 15's data object.
            get { return _value15; }
            set
            {
                _value15 = value;
                OnPropertyChanged(nameof(Value15));
            }
        }

        public object Value16
        {
            // Slot 16's data object, or null.
            get { return _value16; }
            set
            {
                _value16 = value;
                OnPropertyChanged(nameof(Value16));
            }
        }

        public object Value17
        {
            // Slot 17's data object.
            get { return _value17; }
            set
            {
                _value17 = value;
                OnPropertyChanged(nameof(Value17));
            }
        }

        public object Value18
        {
            // Slot 18's data object, or null.
            get { return _value18; }
            set
            {
                _value18 = value;
                OnPropertyChanged(nameof(Value18));
            }
        }

        public object Value19
        {
            // Slot 19's data object.
            get { return _value19; }
            set
            {
                _value19 = value;
                OnPropertyChanged(nameof(Value19));
            }
        }

        public object Value20
        {
            // Slot 20's data object, or null.
            get { return _value20; }
            set
            {
                _value20 = value;
                OnPropertyChanged(nameof(Value20));
            }
        }

        public string WriteValue1
        {
            // Text typed for slot 1's write. ExecuteWritePoint parses it by the data object's
            // type. Clearing the slot sets it to an empty string, which fails every numeric parse.
            get { return _writeValue1; }
            set
            {
                _writeValue1 = value;
                OnPropertyChanged(nameof(WriteValue1));
            }
        }

        public string WriteValue2
        {
            // Slot 2's write text, passed unparsed to ExecuteWritePoint.
            get { return _writeValue2; }
            set
            {
                _writeValue2 = value;
                OnPropertyChanged(nameof(WriteValue2));
            }
        }

        public string WriteValue3
        {
            // Slot 3's write text; emptied when the slot's GID is set to 0.
            get { return _writeValue3; }
            set
            {
                _writeValue3 = value;
                OnPropertyChanged(nameof(WriteValue3));
            }
        }

        public string WriteValue4
        {
            // Slot 4's write text.
            get { return _writeValue4; }
            set
            {
                _writeValue4 = value;
                OnPropertyChanged(nameof(WriteValue4));
            }
        }

        public string WriteValue5
        {
            // Slot 5's write text.
            get { return _writeValue5; }
            set
            {
                _writeValue5 = value;
                OnPropertyChanged(nameof(WriteValue5));
            }
        }

        public string WriteValue6
        {
            // Slot 6's write text.
            get { return _writeValue6; }
            set
            {
                _writeValue6 = value;
                OnPropertyChanged(nameof(WriteValue6));
            }
        }

        public string WriteValue7
        {
            // Slot 7's write text.
            get { return _writeValue7; }
            set
            {
                _writeValue7 = value;
                OnPropertyChanged(nameof(WriteValue7));
            }
        }

        public string WriteValue8
        {
            // Slot 8's write text.
            get { return _writeValue8; }
            set
            {
                _writeValue8 = value;
                OnPropertyChanged(nameof(WriteValue8));
            }
        }

        public string WriteValue9
        {
            // Slot 9's write text.
            get { return _writeValue9; }
            set
            {
                _writeValue9 = value;
                OnPropertyChanged(nameof(WriteValue9));
            }
        }

        public string WriteValue10
        {
            // Slot 10's write text.
            get { return _writeValue10; }
            set
            {
                _writeValue10 = value;
                OnPropertyChanged(nameof(WriteValue10));
            }
        }

        public string WriteValue11
        {
            // Slot 11's write text.
            get { return _writeValue11; }
            set
            {
                _writeValue11 = value;
                OnPropertyChanged(nameof(WriteValue11));
            }
        }

        public string WriteValue12
        {
            // Slot 12's write text.
            get { return _writeValue12; }
            set
            {
                _writeValue12 = value;
                OnPropertyChanged(nameof(WriteValue12));
            }
        }

        public string WriteValue13
        {
            // Slot 13's write text.
            get { return _writeValue13; }
            set
            {
                _writeValue13 = value;
                OnPropertyChanged(nameof(WriteValue13));
            }
        }

        public string WriteValue14
        {
            // Slot 14's write text.
            get { return _writeValue14; }
            set
            {
                _writeValue14 = value;
                OnPropertyChanged(nameof(WriteValue14));
            }
        }

        public string WriteValue15
        {
            // Slot 15's write text.
            get { return _writeValue15; }
            set
            {
                _writeValue15 = value;
                OnPropertyChanged(nameof(WriteValue15));
            }
        }

        public string WriteValue16
        {
            // Slot 16's write text.
            get { return _writeValue16; }
            set
            {
                _writeValue16 = value;
                OnPropertyChanged(nameof(WriteValue16));
            }
        }

        public string WriteValue17
        {
            // Slot 17's write text.
            get { return _writeValue17; }
            set
            {
                _writeValue17 = value;
                OnPropertyChanged(nameof(WriteValue17));
            }
        }

        public string WriteValue18
        {
            // Slot 18's write text.
            get { return _writeValue18; }
            set
            {
                _writeValue18 = value;
                OnPropertyChanged(nameof(WriteValue18));
            }
        }

        public string WriteValue19
        {
            // Slot 19's write text.
            get { return _writeValue19; }
            set
            {
                _writeValue19 = value;
                OnPropertyChanged(nameof(WriteValue19));
            }
        }

        public string WriteValue20
        {
            // Slot 20's write text.
            get { return _writeValue20; }
            set
            {
                _writeValue20 = value;
                OnPropertyChanged(nameof(WriteValue20));
            }
        }

        //Button commands
        public ICommand AddPoint_1 { get; private set; }
        public ICommand AddPoint_2 { get; private set; }
        public ICommand AddPoint_3 { get; private set; }
        public ICommand AddPoint_4 { get; private set; }
        public ICommand AddPoint_5 { get; private set; }
        public ICommand AddPoint_6 { get; private set; }
        public ICommand AddPoint_7 { get; private set; }
        public ICommand AddPoint_8 { get; private set; }
        public ICommand AddPoint_9 { get; private set; }
        public ICommand AddPoint_10 { get; private set; }
        public ICommand AddPoint_11 { get; private set; }
        public ICommand AddPoint_12 { get; private set; }
        public ICommand AddPoint_13 { get; private set; }
        public ICommand AddPoint_14 { get; private set; }
        public ICommand AddPoint_15 { get; private set; }
        public ICommand AddPoint_16 { get; private set; }
        public ICommand AddPoint_17 { get; private set; }
        public ICommand AddPoint_18 { get; private set; }
        public ICommand AddPoint_19 { get; private set; }
        public ICommand AddPoint_20 { get; private set; }
        /// <summary>
        /// Write commands are cast to DelegateCommand wherever their enabled state is refreshed, so
        /// each must stay a DelegateCommand instance.
        /// </summary>
        public ICommand WritePoint_1 { get; private set; }
        public ICommand WritePoint_2 { get; private set; }
        public ICommand WritePoint_3 { get; private set; }
        public ICommand WritePoint_4 { get; private set; }
        public ICommand WritePoint_5 { get; private set; }
        public ICommand WritePoint_6 { get; private set; }
        public ICommand WritePoint_7 { get; private set; }
        public ICommand WritePoint_8 { get; private set; }
        public ICommand WritePoint_9 { get; private set; }
        public ICommand WritePoint_10 { get; private set; }
        public ICommand WritePoint_11 { get; private set; }
        public ICommand WritePoint_12 { get; private set; }
        public ICommand WritePoint_13 { get; private set; }
        public ICommand WritePoint_14 { get; private set; }
        public ICommand WritePoint_15 { get; private set; }
        public ICommand WritePoint_16 { get; private set; }
        public ICommand WritePoint_17 { get; private set; }
        public ICommand WritePoint_18 { get; private set; }
        public ICommand WritePoint_19 { get; private set; }
        public ICommand WritePoint_20 { get; private set; }
        /// <summary>
        /// Also cast to DelegateCommand by Add, the GID setters and the Clear methods.
        /// </summary>
        public ICommand ClearAddresses { get; private set; }
        public ICommand ExportAddresses { get; private set; }

        /// <summary>
        /// Runs ExecuteImportAddresses, which awaits ImportFromFile.
        /// </summary>
        public ICommand ImportAddresses { get; private set; }
        /// <summary>
        /// Status view model chosen once in the constructor from the device name. It is get-only,
        /// so it never changes for this instance.
        /// </summary>
        public BaseViewModel Dashboard { get; }
        /// <summary>
        /// Port checked by OnReadDone before restarting polling; replaced by OnSelectedPortChanged.
        /// </summary>
        public string PortNumber { get; set; }
        #endregion
        /// <summary>
        /// An async void wrapper, so the command returns at the first await inside ImportFromFile.
        /// </summary>
        private async void ExecuteImportAddresses()
        {
            await ImportFromFile();
        }

        /// <summary>
        /// Same test as CanExecuteClearAddresses: enabled while any point is held.
        /// </summary>
        private bool CanExecuteExportAddresses()
        {
            if (_numericPoints.Count > 0 || _stringPoints.Count > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// ExportToFile is async void, so this returns once the save dialog closes and the writing
        /// begins.
        /// </summary>
        private void ExecuteExportAddresses()
        {
            ExportToFile();
        }

        #region Eventaggregator methods
        /// <summary>
        /// Counts down the replies of a polling round and restarts the timer on the last one.
        /// </summary>
        private void OnReadDone(ReadDoneEventArgs args)
        {
            // Replies tagged with another view model's name are ignored.
            if (args.ViewModel == GetType().Name)
            {
                // Example: with 2 string points and 3 numeric points, a tick sets _readCount to 1
                // + (2 - 1) = 2. The first two replies bring it to 1 and then 0. The third, the
                // round's last, finds 0 and starts the timer.
                if (_readCount <= 0 && (_numericPoints.Count > 0 || _stringPoints.Count > 0))
                {
                    if (pollingTimer is not null)
                    {
                        // Polling is not restarted while the port in PortNumber is disconnected,
                        // and a timer that is already running is left alone.
                        if (_commsDataService.IsConnected(PortNumber) && !pollingTimer.IsEnabled)
                        {
                            pollingTimer.Start();
                        }
                    }
                }
                else
                {
                    // With no points held, a reply also lands here, so the count can drop below
                    // zero. The next tick or string Add sets it afresh.
                    _readCount--;
                }

            }

        }

        /// <summary>
        /// After a write for this view model reports done, waits 2 s and starts polling. Neither
        /// the connection nor the point count is checked here.
        /// </summary>
        private async void OnWriteDone(WriteDoneArgs args)
        {
            if (args.ViewModel == GetType().Name)
            {
                if (pollingTimer is not null)
                {
                    await Task.Delay(2000);
                    pollingTimer.Start();
                }
            }
        }
        /// <summary>
        /// On a verified device in application state, reads all numeric points once. Its ReadDone
        /// passes through OnReadDone, which starts the timer when _readCount is at or below zero,
        /// as it is after OnDisconnect. Any other verification stops polling.
        /// </summary>
        private async void OnConnected(DeviceVerifiedEventArgs args)
        {
            if (_commsDataService.IsConnected(args.PortNumber) && _deviceDataService.GetDeviceState() == DeviceState.Application)
            {
                // Uses the port from the event, not PortNumber. String points are not requested
                // here; they are first read on the next tick.
                await _usbSerialComms.ReadNumericValueAsync(_numericPoints.ToArray(), false, GetType().Name);
            }
            else if (pollingTimer is not null)
            {
                pollingTimer.Stop();
            }

        }

        /// <summary>
        /// Zeroing _readCount lets the first reply after reconnecting restart the timer instead of
        /// being counted against the round that was cut off.
        /// </summary>
        private void OnDisconnect()
        {
            if (pollingTimer is not null)
            {
                pollingTimer.Stop();
            }
            _readCount = 0;
        }

        private void OnSelectedPortChanged(PortSelectedEventArgs obj)
        {
            // Only PortNumber changes; polling state and points are kept.
            this.PortNumber = obj.PortNumber;
        }

        #endregion

        #region Utility button commands

        /// <summary>
        /// Clear is enabled while either local list holds a GID.
        /// </summary>
        private bool CanExecuteClearAddresses()
        {
            if (_numericPoints.Count > 0 || _stringPoints.Count > 0)
            {
                return true;
            }
            return false;

        }

        /// <summary>
        /// Asks before clearing. Only Yes clears; No and Cancel leave every slot and list as it is.
        /// </summary>
        private void ExecuteClearAddresses()
        {
            var result = MessageBox.Show("Do you want to clear the GID Tester? This action cannot be undone.", "Clear GID Tester", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
            if (result == DialogResult.Yes)
            {
                // Slots are cleared from 20 down to 1, and only slots with a GID are touched. The
                // setter removes the slot's GID from the lists. The following Add, now with GID 0,
                // nulls the value, refreshes Clear and Export, and finds _prevGid equal to the
                // GID, so no list is touched again.
                if (GID_20 != 0)
                {
                    GID_20 = 0;
                    // With GID_20 at 0, this call only nulls Value20 and refreshes the Clear and
                    // Export buttons.
                    ExecuteAddPoint_20();
                }

                if (GID_19 != 0)
                {
                    // Same two steps for slot 19.
                    GID_19 = 0;
                    ExecuteAddPoint_19();
                }

                if (GID_18 != 0)
                {
                    GID_18 = 0;
                    ExecuteAddPoint_18();
                }

                if (GID_17 != 0)
                {
                    GID_17 = 0;
                    ExecuteAddPoint_17();
                }

                if (GID_16 != 0)
                {
                    GID_16 = 0;
                    ExecuteAddPoint_16();
                }

                if (GID_15 != 0)
                {
                    GID_15 = 0;
                    ExecuteAddPoint_15();
                }

                if (GID_14 != 0)
                {
                    GID_14 = 0;
                    ExecuteAddPoint_14();
                }

                if (GID_13 != 0)
                {
                    GID_13 = 0;
                    ExecuteAddPoint_13();
                }

                if (GID_12 != 0)
                {
                    GID_12 = 0;
                    ExecuteAddPoint_12();
                }

                if (GID_11 != 0)
                {
                    // Slot 11 cleared the same way; the order of slots has no effect on the
                    // result.
                    GID_11 = 0;
                    ExecuteAddPoint_11();
                }

                if (GID_10 != 0)
                {
                    GID_10 = 0;
                    ExecuteAddPoint_10();
                }

                if (GID_9 != 0)
                {
                    GID_9 = 0;
                    ExecuteAddPoint_9();
                }

                if (GID_8 != 0)
                {
                    GID_8 = 0;
                    ExecuteAddPoint_8();
                }

                if (GID_7 != 0)
                {
                    GID_7 = 0;
                    ExecuteAddPoint_7();
                }

                if (GID_6 != 0)
                {
                    GID_6 = 0;
                    ExecuteAddPoint_6();
                }

                if (GID_5 != 0)
                {
                    GID_5 = 0;
                    ExecuteAddPoint_5();
                }

                if (GID_4 != 0)
                {
                    GID_4 = 0;
                    ExecuteAddPoint_4();
                }

                if (GID_3 != 0)
                {
                    GID_3 = 0;
                    ExecuteAddPoint_3();
                }

                if (GID_2 != 0)
                {
                    GID_2 = 0;
                    ExecuteAddPoint_2();
                }

                if (GID_1 != 0)
                {
                    // Slot 1 last; after it every slot shows 0 and a null value.
                    GID_1 = 0;
                    ExecuteAddPoint_1();
                }

                // Clearing the local lists catches any GID still held after the slots are reset.
                // An example is a slot whose GID was retyped without Add: the setter then looks
                // for the new GID, not the old one still in the list.
                if (_numericPoints.Count > 0)
                {
                    _numericPoints.Clear();
                }

                if (_stringPoints.Count > 0)
                {
                    _stringPoints.Clear();
                }

                //Clear gid tester list
                if (Utilities.GIDforTester.Count > 0)
                {
                    // Also empties the static list, so a new instance of this screen starts with
                    // no slots.
                    Utilities.GIDforTester.Clear();
                }

                ((DelegateCommand)ClearAddresses).RaiseCanExecuteChanged();
                // The success alert is shown only on the Yes path.
                _messageDialogService.ShowAlertDialog("GID Tester has been successfully cleared the GIDs!!", "Success", MessageIcon.Information);
            }
        }

        /// <summary>
        /// Same test as the Clear command's.
        /// </summary>
        private bool CanExecuteClearAddressesImport()
        {
            if (_numericPoints.Count > 0 || _stringPoints.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same steps as ExecuteClearAddresses, without the confirmation box or success alert.
        /// ImportFromFile calls it so imported GIDs start from empty slots and an empty shared
        /// list.
        /// </summary>
        private void ExecuteClearAddressesImport()
        {
            // Highest slot first, as in the confirmed clear; each setter drops its GID and the Add
            // call nulls the value.
            if (GID_20 != 0)
            {
                GID_20 = 0;
                ExecuteAddPoint_20();
            }

            if (GID_19 != 0)
            {
                GID_19 = 0;
                ExecuteAddPoint_19();
            }

            if (GID_18 != 0)
            {
                GID_18 = 0;
                ExecuteAddPoint_18();
            }

            if (GID_17 != 0)
            {
                GID_17 = 0;
                ExecuteAddPoint_17();
            }

            if (GID_16 != 0)
            {
                GID_16 = 0;
                ExecuteAddPoint_16();
            }

            if (GID_15 != 0)
            {
                GID_15 = 0;
                ExecuteAddPoint_15();
            }

            if (GID_14 != 0)
            {
                GID_14 = 0;
                ExecuteAddPoint_14();
            }

            if (GID_13 != 0)
            {
                GID_13 = 0;
                ExecuteAddPoint_13();
            }

            if (GID_12 != 0)
            {
                GID_12 = 0;
                ExecuteAddPoint_12();
            }

            if (GID_11 != 0)
            {
                GID_11 = 0;
                // Slot 11, same pair of calls.
                ExecuteAddPoint_11();
            }

            if (GID_10 != 0)
            {
                GID_10 = 0;
                ExecuteAddPoint_10();
            }

            if (GID_9 != 0)
            {
                GID_9 = 0;
                ExecuteAddPoint_9();
            }

            if (GID_8 != 0)
            {
                GID_8 = 0;
                ExecuteAddPoint_8();
            }

            if (GID_7 != 0)
            {
                GID_7 = 0;
                ExecuteAddPoint_7();
            }

            if (GID_6 != 0)
            {
                GID_6 = 0;
                ExecuteAddPoint_6();
            }

            if (GID_5 != 0)
            {
                GID_5 = 0;
                ExecuteAddPoint_5();
            }

            if (GID_4 != 0)
            {
                GID_4 = 0;
                ExecuteAddPoint_4();
            }

            if (GID_3 != 0)
            {
                GID_3 = 0;
                ExecuteAddPoint_3();
            }

            if (GID_2 != 0)
            {
                GID_2 = 0;
                ExecuteAddPoint_2();
            }

            if (GID_1 != 0)
            {
                GID_1 = 0;
                // After slot 1 every _prevGid is 0, so imported GIDs are appended to the shared
                // list in file order.
                ExecuteAddPoint_1();
            }

            // Catches GIDs left in the lists by slots retyped without Add.
            if (_numericPoints.Count > 0)
            {
                _numericPoints.Clear();
            }

            if (_stringPoints.Count > 0)
            {
                _stringPoints.Clear();
            }

                //Clear gid tester list
                if (Utilities.GIDforTester.Count > 0)
                {
                    // The shared list is emptied even though the setters removed most entries
                    // already, so stale entries cannot survive into the import.
                    Utilities.GIDforTester.Clear();
                }

            ((DelegateCommand)ClearAddresses).RaiseCanExecuteChanged();
        }


        private void ShowGIDNotFoundAlert(int gid)
        {
            // Shown when a GID matches no analog, multistate or string object in the device data.
            _messageDialogService.ShowAlertDialog($"GID {gid} was not found", "GID Error", MessageIcon.Warning);
        }

        #endregion
        #region Add button commands

        //Adds point 1
        private async void ExecuteAddPoint_1()
        {
            // Resolves GID_1 against the device data in the order analog, multistate, string; the
            // first hit becomes Value1 and decides the list and read request. dataType stays None
            // when the GID is already in its list, as when Add is pressed twice or another slot
            // holds the same GID, and then no first read is sent.
            var dataType = ObjectType.None;

            // A GID of 0 or below skips the lookup and only nulls Value1.
            if (GID_1 > 0)
            {
                // Value1 is overwritten at each step, so a miss leaves it null for the next test.
                Value1 = _deviceDataService.GetAnalogObj(GID_1.ToString());
                if (Value1 == null)
                {
                    Value1 = _deviceDataService.GetMultistateObj(GID_1.ToString());
                    if (Value1 == null)
                    {
                        Value1 = _deviceDataService.GetStringObj(GID_1.ToString());
                        if (Value1 == null)
                        {
                            // Found nowhere: Value1 stays null and no list gains the GID. The
                            // slot's previous GID is still dropped at the end if it differs.
                            ShowGIDNotFoundAlert(GID_1);
                        }
                        else if (!_stringPoints.Contains(GID_1))
                        {
                            // Only the string branch sets ObjectType.String, which selects the
                            // single-GID string request below.
                            _stringPoints.Add(GID_1);
                            dataType = ObjectType.String;
                        }
                    }
                    else if (!_numericPoints.Contains(GID_1))
                    {
                        // Multistate points share _numericPoints with analog ones and are read in
                        // the same batch.
                        _numericPoints.Add(GID_1);
                        dataType = ObjectType.Multistate;
                    }
                }
                else if (!_numericPoints.Contains(GID_1))
                {
                    _numericPoints.Add(GID_1);
                    dataType = ObjectType.Analog;
                }

                // Reached with a non-null value even when dataType is None, so the shared list and
                // the Write button are still updated.
                if (Value1 is not null)
                {
                    
                    // Keeps the shared list in slot order. A GID that replaces this slot's
                    // previous one takes that index, so a restore refills the same slot. Example:
                    // shared list [30, 40], slot 1 had 30 and now holds 55. 30 is removed at index
                    // 0 and 55 inserted there, giving [55, 40].
                    if (!Utilities.GIDforTester.Contains(GID_1))
                    {
                        if(_prevGid1 != GID_1 && Utilities.GIDforTester.Contains(_prevGid1))
                        {
                            var listIndex = Utilities.GIDforTester.IndexOf(_prevGid1);
                            Utilities.GIDforTester.RemoveAt(listIndex);
                            Utilities.GIDforTester.Insert(listIndex, GID_1);
                        }
                        else
                        {
                            // Otherwise the GID goes to the end, as on the first Add into an empty
                            // slot.
                            Utilities.GIDforTester.Add(GID_1);
                        }                        
                    }
                        
                    if (pollingTimer is not null)
                    {
                        // A first read is sent only while polling is off. When the timer is
                        // running, the next tick picks the new GID up from the local lists.
                        if (!pollingTimer.IsEnabled)
                        {
                            if (dataType == ObjectType.String)
                            {
                                // The count includes the string point just added. Example: 1
                                // string point and 4 numeric points give _readCount = 1 + (1 - 1)
                                // = 1.
                                int numericCount = _numericPoints.Count == 0 ? 0 : 1;
                                _readCount = numericCount + (_stringPoints.Count-1);
                                // The flag sent with this string request depends on the analog
                                // value at _alarmGID. int.Parse throws if that value is not a
                                // whole-number string.
                                if (GID_1 == _actvAlarmsGID)
                                {
                                    int activeAlarmCount = int.Parse(_deviceDataService.GetAnalogPV(_alarmGID.ToString()));
                                    if (activeAlarmCount > 0)
                                    {
                                        await _usbSerialComms.GetGIDAsync(GID_1, 1, GetType().Name);
                                    }
                                    else
                                    {
                                        await _usbSerialComms.GetGIDAsync(GID_1, 0, GetType().Name);
                                    }
                                }
                                else
                                {
                                    await _usbSerialComms.GetGIDAsync(GID_1, 0, GetType().Name);
                                }
                            }
                            else if (dataType == ObjectType.Analog || dataType == ObjectType.Multistate)
                            {
                                // A single-element numeric read; _readCount is left as it stands.
                                await _usbSerialComms.ReadNumericValueAsync(new int[] { GID_1 }, false,
                                    GetType().Name);
                            }
                        }
                    }

                    
                    ((DelegateCommand)WritePoint_1).RaiseCanExecuteChanged();
                }
            }
            else
            {                
                // GID 0 or below: the slot shows nothing. The lists were already cleaned by the
                // setter when the GID became 0.
                Value1 = null;
            }
            ((DelegateCommand)ClearAddresses).RaiseCanExecuteChanged();
            ((DelegateCommand)ExportAddresses).RaiseCanExecuteChanged();
            // Runs after any awaited read above, so it uses GID_1 and _prevGid1 as they stand
            // then. When the slot's GID changed, the old one is dropped from its local list and
            // the shared list. After a replace at the shared list's index the old GID is no longer
            // there, so that Remove finds nothing.
            if (_prevGid1 != GID_1)
            {
                // A previous GID of 0 means the slot was empty, so there is nothing to drop.
                if(_prevGid1 > 0)
                {
                    if (_numericPoints.Contains(_prevGid1))
                    {
                        _numericPoints.Remove(_prevGid1 );
                        Utilities.GIDforTester.Remove(_prevGid1);
                        
                    }
                    else if (_stringPoints.Contains(_prevGid1))
                    {
                        _stringPoints.Remove(_prevGid1);
                        Utilities.GIDforTester.Remove(_prevGid1);
                    }
                }
                // Recorded even after a failed lookup, in which case the slot's old GID has just
                // been dropped and this GID is in no list.
                _prevGid1 = GID_1;  
            }
        }

        //Adds point 2
        private async void ExecuteAddPoint_2()
        {
            // Same lookup as slot 1 for GID_2. dataType stays None when GID_2 is already held, for
            // example because another slot added it, and then no first read is sent.
            var dataType = ObjectType.None;

            // Zero or negative GID_2: no lookup, Value2 becomes null.
            if (GID_2 > 0)
            {
                // Analog first; a null result falls through to multistate, then string.
                Value2 = _deviceDataService.GetAnalogObj(GID_2.ToString());
                if (Value2 == null)
                {
                    Value2 = _deviceDataService.GetMultistateObj(GID_2.ToString());
                    if (Value2 == null)
                    {
                        Value2 = _deviceDataService.GetStringObj(GID_2.ToString());
                        if (Value2 == null)
                        {
                            // No match: alert, Value2 null, lists unchanged apart from dropping
                            // the slot's old GID below.
                            ShowGIDNotFoundAlert(GID_2);

                        }
                        else if (!_stringPoints.Contains(GID_2))
                        {
                            // String points are requested one GID per call, so they get their own
                            // list.
                            _stringPoints.Add(GID_2);
                            dataType = ObjectType.String;
                        }
                    }
                    else if (!_numericPoints.Contains(GID_2))
                    {
                        // A multistate hit joins the numeric batch.
                        _numericPoints.Add(GID_2);
                        dataType = ObjectType.Multistate;
                    }
                }
                else if (!_numericPoints.Contains(GID_2))
                {
                    // An analog hit joins the numeric batch.
                    _numericPoints.Add(GID_2);
                    dataType = ObjectType.Analog;
                }
                
                // Any found object, newly listed or not, reaches the shared-list step.
                if (Value2 is not null)
                {
                    
                    // Example: shared list [30, 40, 50], slot 2 had 40 and now holds 66. 40 is
                    // removed at index 1 and 66 inserted there, giving [30, 66, 50].
                    if (!Utilities.GIDforTester.Contains(GID_2))
                    {
                        if (_prevGid2 != GID_2 && Utilities.GIDforTester.Contains(_prevGid2))
                        {
                            var listIndex = Utilities.GIDforTester.IndexOf(_prevGid2);
                            Utilities.GIDforTester.RemoveAt(listIndex);
                            Utilities.GIDforTester.Insert(listIndex, GID_2);
                        }
                        else
                        {
                            // No previous GID in the shared list: append.
                            Utilities.GIDforTester.Add(GID_2);
                        }
                    }
                        
                    // First read only while the timer is off; otherwise the next tick covers the
                    // new GID.
                    if (pollingTimer is not null)
                    {
                        if (!pollingTimer.IsEnabled)
                        {
                            if (dataType == ObjectType.String)
                            {
                                // Example: 2 string points, this one included, and no numeric
                                // points give _readCount = 0 + (2 - 1) = 1.
                                int numericCount = _numericPoints.Count == 0 ? 0 : 1;
                                _readCount = numericCount + (_stringPoints.Count-1);
                                // Only the _actvAlarmsGID string point gets a flag computed from
                                // the _alarmGID value.
                                if (GID_2 == _actvAlarmsGID)
                                {
                                    int activeAlarmCount = int.Parse(_deviceDataService.GetAnalogPV(_alarmGID.ToString()));
                                    if (activeAlarmCount > 0)
                                    {
                                        await _usbSerialComms.GetGIDAsync(GID_2, 1, GetType().Name);
                                    }
                                    else
                                    {
                                        await _usbSerialComms.GetGIDAsync(GID_2, 0, GetType().Name);
                                    }
                                }
                                else
                                {
                                    await _usbSerialComms.GetGIDAsync(GID_2, 0, GetType().Name);
                                }
                            }
                            else if (dataType == ObjectType.Analog || dataType == ObjectType.Multistate)
                            {
                                // Reads only GID_2, leaving _readCount unchanged.
                                await _usbSerialComms.ReadNumericValueAsync(new int[] { GID_2 }, false,
                                    GetType().Name);
                            }
                        }
                    }

                    
                    ((DelegateCommand)WritePoint_2).RaiseCanExecuteChanged();
                }
            }
            else
            {
                // Empty slot shows no value.
                Value2 = null;
            }
            ((DelegateCommand)ClearAddresses).RaiseCanExecuteChanged();
            ((DelegateCommand)ExportAddresses).RaiseCanExecuteChanged();
            // Evaluated after the awaits above, with whatever GID_2 holds then. A changed GID
            // drops the old one from its local list and from the shared list.
            if (_prevGid2 != GID_2)
            {
                if (_prevGid2 > 0)
                {
                    if (_numericPoints.Contains(_prevGid2))
                    {
                        _numericPoints.Remove(_prevGid2);
                        Utilities.GIDforTester.Remove(_prevGid2);
                    }
                    else if (_stringPoints.Contains(_prevGid2))
                    {
                        _stringPoints.Remove(_prevGid2);
                        Utilities.GIDforTester.Remove(_prevGid2);
                    }
                }
                // The slot now remembers GID_2 as its previous GID.
                _prevGid2 = GID_2;
            }
        }

        //Adds point 3
        private async void ExecuteAddPoint_3()
        {
            // Slot 3 Add: same lookup order and list rules as slot 1. No first read is sent when
            // the GID is already listed.
            var dataType = ObjectType.None;

            // Only positive GIDs are looked up.
            if (GID_3 > 0)
            {
                // A miss leaves Value3 null and falls through to the next object kind.
                Value3 = _deviceDataService.GetAnalogObj(GID_3.ToString());
                if (Value3 == null)
                {
                    Value3 = _deviceDataService.GetMultistateObj(GID_3.ToString());
                    if (Value3 == null)
                    {
                        Value3 = _deviceDataService.GetStringObj(GID_3.ToString());
                        if (Value3 == null)
                        {
                            // GID_3 matches nothing: alert only.
                            ShowGIDNotFoundAlert(GID_3);

                        }
                        else if (!_stringPoints.Contains(GID_3))
                        {
                            // New string GID, marked String so a single GetGIDAsync follows.
                            _stringPoints.Add(GID_3);
                            dataType = ObjectType.String;
                        }
                    }
                    else if (!_numericPoints.Contains(GID_3))
                    {
                        // Multistate, read with the numeric batch.
                        _numericPoints.Add(GID_3);
                        dataType = ObjectType.Multistate;
                    }
                }
                else if (!_numericPoints.Contains(GID_3))
                {
                    // Analog, read with the numeric batch.
                    _numericPoints.Add(GID_3);
                    dataType = ObjectType.Analog;
                }
               
                // A found object continues to the shared list and the Write button refresh.
                if (Value3 is not null)
                {
                    
                    // Adds GID_3 to the shared list if missing, at the previous GID's index when
                    // there was one.
                    if (!Utilities.GIDforTester.Contains(GID_3))
                    {
                        if (_prevGid3 != GID_3 && Utilities.GIDforTester.Contains(_prevGid3))
                        {
                            var listIndex = Utilities.GIDforTester.IndexOf(_prevGid3);
                            Utilities.GIDforTester.RemoveAt(listIndex);
                            Utilities.GIDforTester.Insert(listIndex, GID_3);
                        }
                        else
                        {
                            // Appended when the slot had no previous GID in the list.
                            Utilities.GIDforTester.Add(GID_3);
                        }
                    }
                      
                    // Skipped entirely while polling runs.
                    if (pollingTimer is not null)
                    {
                        if (!pollingTimer.IsEnabled)
                        {
                            if (dataType == ObjectType.String)
                            {
                                int numericCount = _numericPoints.Count == 0 ? 0 : 1;
                                // Example: 3 string points and 2 numeric points give _readCount =
                                // 1 + (3 - 1) = 3.
                                _readCount = numericCount + (_stringPoints.Count-1);
                                // Flag 1 only when the _alarmGID value parses above zero.
                                if (GID_3 == _actvAlarmsGID)
                                {
                                    int activeAlarmCount = int.Parse(_deviceDataService.GetAnalogPV(_alarmGID.ToString()));
                                    if (activeAlarmCount > 0)
                                    {
                                        await _usbSerialComms.GetGIDAsync(GID_3, 1, GetType().Name);
                                    }
                                    else
                                    {
                                        await _usbSerialComms.GetGIDAsync(GID_3, 0, GetType().Name);
                                    }
                                }
                                else
                                {
                                    await _usbSerialComms.GetGIDAsync(GID_3, 0, GetType().Name);
                                }
                            }
                            else if (dataType == ObjectType.Analog || dataType == ObjectType.Multistate)
                            {
                                // One-GID numeric read for slot 3.
                                await _usbSerialComms.ReadNumericValueAsync(new int[] { GID_3 }, false,
                                    GetType().Name);
                            }
                        }
                    }
                    
                    ((DelegateCommand)WritePoint_3).RaiseCanExecuteChanged();
                }
            }
            else
            {
                // No GID, no value shown.
                Value3 = null;
            }
            
            ((DelegateCommand)ClearAddresses).RaiseCanExecuteChanged();
            ((DelegateCommand)ExportAddresses).RaiseCanExecuteChanged();
            // After the awaits: a changed GID drops the old one from the local and shared lists.
            if (_prevGid3 != GID_3)
            {
                if (_prevGid3 > 0)
                {
                    if (_numericPoints.Contains(_prevGid3))
                    {
                        _numericPoints.Remove(_prevGid3);
                        Utilities.GIDforTester.Remove(_prevGid3);
                    }
                    else if (_stringPoints.Contains(_prevGid3))
                    {
                        _stringPoints.Remove(_prevGid3);
                        Utilities.GIDforTester.Remove(_prevGid3);
                    }
                }
                // Stores the current GID as the slot's previous one.
                _prevGid3 = GID_3;
            }
        }

        //Adds point 4
        private async void ExecuteAddPoint_4()
        {
            // Slot 4 Add, same rules as slot 1. dataType None, meaning already listed, sends no
            // read.
            var dataType = ObjectType.None;

            // Non-positive GID_4 only clears Value4.
            if (GID_4 > 0)
            {
                // Analog lookup first.
                Value4 = _deviceDataService.GetAnalogObj(GID_4.ToString());
                if (Value4 == null)
                {
                    Value4 = _deviceDataService.GetMultistateObj(GID_4.ToString());
                    if (Value4 == null)
                    {
                        Value4 = _deviceDataService.GetStringObj(GID_4.ToString());
                        if (Value4 == null)
                        {
                            // Not found: alert, nothing listed.
                            ShowGIDNotFoundAlert(GID_4);

                        }
                        else if (!_stringPoints.Contains(GID_4))
                        {
                            // String GID added once.
                            _stringPoints.Add(GID_4);
                            dataType = ObjectType.String;
                        }
                    }
                    else if (!_numericPoints.Contains(GID_4))
                    {
                        // Multistate GID added to the numeric list once.
                        _numericPoints.Add(GID_4);
                        dataType = ObjectType.Multistate;
                    }
                }
                else if (!_numericPoints.Contains(GID_4))
                {
                    // Analog GID added to the numeric list once.
                    _numericPoints.Add(GID_4);
                    dataType = ObjectType.Analog;
                }
                
                // Continue only when an object was found.
                if (Value4 is not null)
                {
                    
                    // Example: shared list [12], slot 4 had no GID: 88 is appended, giving [12,
                    // 88].
                    if (!Utilities.GIDforTester.Contains(GID_4))
                    {
                        if (_prevGid4 != GID_4 && Utilities.GIDforTester.Contains(_prevGid4))
                        {
                            var listIndex = Utilities.GIDforTester.IndexOf(_prevGid4);
                            Utilities.GIDforTester.RemoveAt(listIndex);
                            Utilities.GIDforTester.Insert(listIndex, GID_4);
                        }
                        else
                        {
                            // Appended at the end.
                            Utilities.GIDforTester.Add(GID_4);
                        }
                    }
                        
                    // Reads are sent only while polling is off.
                    if (pollingTimer is not null)
                    {
                        if (!pollingTimer.IsEnabled)
                        {
                            if (dataType == ObjectType.String)
                            {
                                int numericCount = _numericPoints.Count == 0 ? 0 : 1;
                                // Example: 1 string point and no numeric points give _readCount =
                                // 0 + (1 - 1) = 0.
                                _readCount = numericCount + (_stringPoints.Count-1);
                                // Alarm string point: the flag depends on the _alarmGID value.
                                if (GID_4 == _actvAlarmsGID)
                                {
                                    int activeAlarmCount = int.Parse(_deviceDataService.GetAnalogPV(_alarmGID.ToString()));
                                    if (activeAlarmCount > 0)
                                    {
                                        await _usbSerialComms.GetGIDAsync(GID_4, 1, GetType().Name);
                                    }
                                    else
                                    {
                                        await _usbSerialComms.GetGIDAsync(GID_4, 0, GetType().Name);
                                    }
                                }
                                else
                                {
                                    await _usbSerialComms.GetGIDAsync(GID_4, 0, GetType().Name);
                                }
                            }
                            else if (dataType == ObjectType.Analog || dataType == ObjectType.Multistate)
                            {
                                // Numeric read of GID_4 alone.
                                await _usbSerialComms.ReadNumericValueAsync(new int[] { GID_4 }, false,
                                    GetType().Name);
                            }
                        }
                    }
                    
                    ((DelegateCommand)WritePoint_4).RaiseCanExecuteChanged();
                }
            }
            else
            {
                // Empty slot 4.
                Value4 = null;
            }
            
            ((DelegateCommand)ClearAddresses).RaiseCanExecuteChanged();
            ((DelegateCommand)ExportAddresses).RaiseCanExecuteChanged();
            // Runs after the awaits; a changed GID drops the old one from both its local list and
            // the shared list.
            if (_prevGid4 != GID_4)
            {
                if (_prevGid4 > 0)
                {
                    if (_numericPoints.Contains(_prevGid4))
                    {
                        _numericPoints.Remove(_prevGid4);
                        Utilities.GIDforTester.Remove(_prevGid4);
                    }
                    else if (_stringPoints.Contains(_prevGid4))
                    {
                        _stringPoints.Remove(_prevGid4);
                        Utilities.GIDforTester.Remove(_prevGid4);
                    }
                }
                // Remember GID_4 for the next Add in this slot.
                _prevGid4 = GID_4;
            }
        }

        //Adds point 5
        private async void ExecuteAddPoint_5()
        {
            // Slot 5 Add, following slot 1. An already-listed GID gets no first read.
            var dataType = ObjectType.None;

            // Lookup only for positive GIDs.
            if (GID_5 > 0)
            {
                // Analog, then multistate, then string.
                Value5 = _deviceDataService.GetAnalogObj(GID_5.ToString());
                if (Value5 == null)
                {
                    Value5 = _deviceDataService.GetMultistateObj(GID_5.ToString());
                    if (Value5 == null)
                    {
                        Value5 = _deviceDataService.GetStringObj(GID_5.ToString());
                        if (Value5 == null)
                        {
                            // No object for GID_5: alert.
                            ShowGIDNotFoundAlert(GID_5);

                        }
                        else if (!_stringPoints.Contains(GID_5))
                        {
                            // String point, listed once.
                            _stringPoints.Add(GID_5);
                            dataType = ObjectType.String;
                        }
                    }
                    else if (!_numericPoints.Contains(GID_5))
                    {
                        // Multistate point in the numeric list.
                        _numericPoints.Add(GID_5);
                        dataType = ObjectType.Multistate;
                    }
                }
                else if (!_numericPoints.Contains(GID_5))
                {
                    // Analog point in the numeric list.
                    _numericPoints.Add(GID_5);
                    dataType = ObjectType.Analog;
                }
                
                // From here on only for a found object.
                if (Value5 is not null)
                {
                    
                    // GID_5 takes the old GID's shared index when there was one.
                    if (!Utilities.GIDforTester.Contains(GID_5))
                    {
                        if (_prevGid5 != GID_5 && Utilities.GIDforTester.Contains(_prevGid5))
                        {
                            var listIndex = Utilities.GIDforTester.IndexOf(_prevGid5);
                            Utilities.GIDforTester.RemoveAt(listIndex);
                            Utilities.GIDforTester.Insert(listIndex, GID_5);
                        }
                        else
                        {
                            // Otherwise appended.
                            Utilities.GIDforTester.Add(GID_5);
                        }
                    }
                      
                    // No first read while the timer is running.
                    if (pollingTimer is not null)
                    {
                        if (!pollingTimer.IsEnabled)
                        {
                            if (dataType == ObjectType.String)
                            {
                                int numericCount = _numericPoints.Count == 0 ? 0 : 1;
                                // Example: 4 string points and 1 numeric point give _readCount = 1
                                // + (4 - 1) = 4.
                                _readCount = numericCount + (_stringPoints.Count-1);
                                // _actvAlarmsGID gets its flag from the analog value at _alarmGID.
                                if (GID_5 == _actvAlarmsGID)
                                {
                                    int activeAlarmCount = int.Parse(_deviceDataService.GetAnalogPV(_alarmGID.ToString()));
                                    if (activeAlarmCount > 0)
                                    {
                                        await _usbSerialComms.GetGIDAsync(GID_5, 1, GetType().Name);
                                    }
                                    else
                                    {
                                        await _usbSerialComms.GetGIDAsync(GID_5, 0, GetType().Name);
                                    }
                                }
                                else
                                {
                                    await _usbSerialComms.GetGIDAsync(GID_5, 0, GetType().Name);
                                }
                            }
                            else if (dataType == ObjectType.Analog || dataType == ObjectType.Multistate)
                            {
                                // Numeric read of GID_5 only.
                                await _usbSerialComms.ReadNumericValueAsync(new int[] { GID_5 }, false,
                                    GetType().Name);
                            }
                        }
                    }

                    
                    ((DelegateCommand)WritePoint_5).RaiseCanExecuteChanged();
                }
            }
            else
            {
                // Slot 5 left empty.
                Value5 = null;
            }
            
            ((DelegateCommand)ClearAddresses).RaiseCanExecuteChanged();
            ((DelegateCommand)ExportAddresses).RaiseCanExecuteChanged();
            // After the awaits: the old GID leaves its local list and the shared list if it
            // differs.
            if (_prevGid5 != GID_5)
            {
                if (_prevGid5 > 0)
                {
                    if (_numericPoints.Contains(_prevGid5))
                    {
                        _numericPoints.Remove(_prevGid5);
                        Utilities.GIDforTester.Remove(_prevGid5);
                    }
                    else if (_stringPoints.Contains(_prevGid5))
                    {
                        _stringPoints.Remove(_prevGid5);
                        Utilities.GIDforTester.Remove(_prevGid5);
                    }
                }
                // Previous GID updated.
                _prevGid5 = GID_5;
            }
        }

        //Adds point 6
        private async void ExecuteAddPoint_6()
        {
            // Slot 6 Add, same flow as slot 1.
            var dataType = ObjectType.None;

            // Non-positive GID_6 nulls Value6.
            if (GID_6 > 0)
            {
                // Analog lookup, falling back on null.
                Value6 = _deviceDataService.GetAnalogObj(GID_6.ToString());
                if (Value6 == null)
                {
                    Value6 = _deviceDataService.GetMultistateObj(GID_6.ToString());
                    if (Value6 == null)
                    {
                        Value6 = _deviceDataService.GetStringObj(GID_6.ToString());
                        if (Value6 == null)
                        {
                            // Alert when GID_6 is unknown.
                            ShowGIDNotFoundAlert(GID_6);

                        }
                        else if (!_stringPoints.Contains(GID_6))
                        {
                            // New string point.
                            _stringPoints.Add(GID_6);
                            dataType = ObjectType.String;
                        }
                    }
                    else if (!_numericPoints.Contains(GID_6))
                    {
                        // New multistate point, numeric batch.
                        _numericPoints.Add(GID_6);
                        dataType = ObjectType.Multistate;
                    }
                }
                else if (!_numericPoints.Contains(GID_6))
                {
                    // New analog point, numeric batch.
                    _numericPoints.Add(GID_6);
                    dataType = ObjectType.Analog;
                }
                
                // Only a found object updates the shared list.
                if (Value6 is not null)
                {
                    
                    // Replace at the old index or append.
                    if (!Utilities.GIDforTester.Contains(GID_6))
                    {
                        if (_prevGid6 != GID_6 && Utilities.GIDforTester.Contains(_prevGid6))
                        {
                            var listIndex = Utilities.GIDforTester.IndexOf(_prevGid6);
                            Utilities.GIDforTester.RemoveAt(listIndex);
                            Utilities.GIDforTester.Insert(listIndex, GID_6);
                        }
                        else
                        {
                            // Append when there is no previous GID to replace.
                            Utilities.GIDforTester.Add(GID_6);
                        }
                    }
                       
                    // Reads happen here only when the timer is off.
                    if (pollingTimer is not null)
                    {
                        if (!pollingTimer.IsEnabled)
                        {
                            if (dataType == ObjectType.String)
                            {
                                int numericCount = _numericPoints.Count == 0 ? 0 : 1;
                                // Counts all replies of a round minus one, with the numeric batch
                                // counting as one.
                                _readCount = numericCount + (_stringPoints.Count-1);
                                // Alarm string point check.
                                if (GID_6 == _actvAlarmsGID)
                                {
                                    int activeAlarmCount = int.Parse(_deviceDataService.GetAnalogPV(_alarmGID.ToString()));
                                    if (activeAlarmCount > 0)
                                    {
                                        await _usbSerialComms.GetGIDAsync(GID_6, 1, GetType().Name);
                                    }
                                    else
                                    {
                                        await _usbSerialComms.GetGIDAsync(GID_6, 0, GetType().Name);
                                    }
                                }
                                else
                                {
                                    await _usbSerialComms.GetGIDAsync(GID_6, 0, GetType().Name);
                                }
                            }
                            else if (dataType == ObjectType.Analog || dataType == ObjectType.Multistate)
                            {
                                // Numeric read of GID_6.
                                await _usbSerialComms.ReadNumericValueAsync(new int[] { GID_6 }, false,
                                    GetType().Name);
                            }
                        }
                    }

                    
                    ((DelegateCommand)WritePoint_6).RaiseCanExecuteChanged();
                }
            }
            else
            {
                // Empty slot 6.
                Value6 = null;
            }
            
            ((DelegateCommand)ClearAddresses).RaiseCanExecuteChanged();
            ((DelegateCommand)ExportAddresses).RaiseCanExecuteChanged();
            // Old GID dropped from the local and shared lists after the awaits.
            if (_prevGid6 != GID_6)
            {
                if (_prevGid6 > 0)
                {
                    if (_numericPoints.Contains(_prevGid6))
                    {
                        _numericPoints.Remove(_prevGid6);
                        Utilities.GIDforTester.Remove(_prevGid6);
                    }
                    else if (_stringPoints.Contains(_prevGid6))
                    {
                        _stringPoints.Remove(_prevGid6);
                        Utilities.GIDforTester.Remove(_prevGid6);
                    }
                }
                // Slot remembers GID_6.
                _prevGid6 = GID_6;
            }
        }

        //Adds point 7
        private async void ExecuteAddPoint_7()
        {
            // Slot 7 Add, same flow as slot 1; no read for a GID that is already listed.
            var dataType = ObjectType.None;

            // Only positive GIDs.
            if (GID_7 > 0)
            {
                // Analog first.
                Value7 = _deviceDataService.GetAnalogObj(GID_7.ToString());
                if (Value7 == null)
                {
                    Value7 = _deviceDataService.GetMultistateObj(GID_7.ToString());
                    if (Value7 == null)
                    {
                        Value7 = _deviceDataService.GetStringObj(GID_7.ToString());
                        if (Value7 == null)
                        {
                            // Unknown GID: alert.
                            ShowGIDNotFoundAlert(GID_7);

                        }
                        else if (!_stringPoints.Contains(GID_7))
                        {
                            // String point added.
                            _stringPoints.Add(GID_7);
                            dataType = ObjectType.String;
                        }
                    }
                    else if (!_numericPoints.Contains(GID_7))
                    {
                        // Multistate point added to the numeric list.
                        _numericPoints.Add(GID_7);
                        dataType = ObjectType.Multistate;
                    }
                }
                else if (!_numericPoints.Contains(GID_7))
                {
                    // Analog point added to the numeric list.
                    _numericPoints.Add(GID_7);
                    dataType = ObjectType.Analog;
                }
                
                // Found objects only.
                if (Value7 is not null)
                {
                    
                    // Example: shared list [5, 6, 7], slot 7 had 6 and now holds 9: 6 at index 1
                    // becomes 9, giving [5, 9, 7].
                    if (!Utilities.GIDforTester.Contains(GID_7))
                    {
                        if (_prevGid7 != GID_7 && Utilities.GIDforTester.Contains(_prevGid7))
                        {
                            var listIndex = Utilities.GIDforTester.IndexOf(_prevGid7);
                            Utilities.GIDforTester.RemoveAt(listIndex);
                            Utilities.GIDforTester.Insert(listIndex, GID_7);
                        }
                        else
                        {
                            // Appended otherwise.
                            Utilities.GIDforTester.Add(GID_7);
                        }
                    }
                        
                    // Reads only while polling is off.
                    if (pollingTimer is not null)
                    {
                        if (!pollingTimer.IsEnabled)
                        {
                            if (dataType == ObjectType.String)
                            {
                                int numericCount = _numericPoints.Count == 0 ? 0 : 1;
                                // Example: 2 string points and 6 numeric points give _readCount =
                                // 1 + 1 = 2; the numeric batch counts once however many GIDs it
                                // holds.
                                _readCount = numericCount + (_stringPoints.Count-1);
                                // Alarm string point gets a computed flag.
                                if (GID_7 == _actvAlarmsGID)
                                {
                                    int activeAlarmCount = int.Parse(_deviceDataService.GetAnalogPV(_alarmGID.ToString()));
                                    if (activeAlarmCount > 0)
                                    {
                                        await _usbSerialComms.GetGIDAsync(GID_7, 1, GetType().Name);
                                    }
                                    else
                                    {
                                        await _usbSerialComms.GetGIDAsync(GID_7, 0, GetType().Name);
                                    }
                                }
                                else
                                {
                                    await _usbSerialComms.GetGIDAsync(GID_7, 0, GetType().Name);
                                }
                            }
                            else if (dataType == ObjectType.Analog || dataType == ObjectType.Multistate)
                            {
                                // Numeric read of GID_7.
                                await _usbSerialComms.ReadNumericValueAsync(new int[] { GID_7 }, false,
                                    GetType().Name);
                            }
                        }
                    }

                    
                    ((DelegateCommand)WritePoint_7).RaiseCanExecuteChanged();
                }
            }
            else
            {
                // Empty slot 7.
                Value7 = null;
            }
            
            ((DelegateCommand)ClearAddresses).RaiseCanExecuteChanged();
            ((DelegateCommand)ExportAddresses).RaiseCanExecuteChanged();
            // After the awaits the old GID leaves its local list and the shared list.
            if (_prevGid7 != GID_7)
            {
                if (_prevGid7 > 0)
                {
                    if (_numericPoints.Contains(_prevGid7))
                    {
                        _numericPoints.Remove(_prevGid7);
                        Utilities.GIDforTester.Remove(_prevGid7);
                    }
                    else if (_stringPoints.Contains(_prevGid7))
                    {
                        _stringPoints.Remove(_prevGid7);
                        Utilities.GIDforTester.Remove(_prevGid7);
                    }
                }
                // Previous GID updated for slot 7.
                _prevGid7 = GID_7;
            }
        }

        //Adds point 8
        private async void ExecuteAddPoint_8()
        {
            // Slot 8 Add, same flow as slot 1.
            var dataType = ObjectType.None;

            // Non-positive GID_8: clear only.
            if (GID_8 > 0)
            {
                // Analog lookup.
                Value8 = _deviceDataService.GetAnalogObj(GID_8.ToString());
                if (Value8 == null)
                {
                    Value8 = _deviceDataService.GetMultistateObj(GID_8.ToString());
                    if (Value8 == null)
                    {
                        Value8 = _deviceDataService.GetStringObj(GID_8.ToString());
                        if (Value8 == null)
                        {
                            // No object: alert.
                            ShowGIDNotFoundAlert(GID_8);

                        }
                        else if (!_stringPoints.Contains(GID_8))
                        {
                            // String point.
                            _stringPoints.Add(GID_8);
                            dataType = ObjectType.String;
                        }
                    }
                    else if (!_numericPoints.Contains(GID_8))
                    {
                        // Multistate point.
                        _numericPoints.Add(GID_8);
                        dataType = ObjectType.Multistate;
                    }
                }
                else if (!_numericPoints.Contains(GID_8))
                {
                    // Analog point.
                    _numericPoints.Add(GID_8);
                    dataType = ObjectType.Analog;
                }
                
                // Continue for a found object.
                if (Value8 is not null)
                {
                    
                    // Shared list gains GID_8 if missing, keeping slot order.
                    if (!Utilities.GIDforTester.Contains(GID_8))
                    {
                        if (_prevGid8 != GID_8 && Utilities.GIDforTester.Contains(_prevGid8))
                        {
                            var listIndex = Utilities.GIDforTester.IndexOf(_prevGid8);
                            Utilities.GIDforTester.RemoveAt(listIndex);
                            Utilities.GIDforTester.Insert(listIndex, GID_8);
                        }
                        else
                        {
                            // Append.
                            Utilities.GIDforTester.Add(GID_8);
                        }
                    }
                       
                    // No read while the timer runs.
                    if (pollingTimer is not null)
                    {
                        if (!pollingTimer.IsEnabled)
                        {
                            if (dataType == ObjectType.String)
                            {
                                int numericCount = _numericPoints.Count == 0 ? 0 : 1;
                                // Round size minus one, counted after GID_8 was added.
                                _readCount = numericCount + (_stringPoints.Count-1);
                                // Alarm string point check.
                                if (GID_8 == _actvAlarmsGID)
                                {
                                    int activeAlarmCount = int.Parse(_deviceDataService.GetAnalogPV(_alarmGID.ToString()));
                                    if (activeAlarmCount > 0)
                                    {
                                        await _usbSerialComms.GetGIDAsync(GID_8, 1, GetType().Name);
                                    }
                                    else
                                    {
                                        await _usbSerialComms.GetGIDAsync(GID_8, 0, GetType().Name);
                                    }
                                }
                                else
                                {
                                    await _usbSerialComms.GetGIDAsync(GID_8, 0, GetType().Name);
                                }
                            }
                            else if (dataType == ObjectType.Analog || dataType == ObjectType.Multistate)
                            {
                                // Numeric read of GID_8.
                                await _usbSerialComms.ReadNumericValueAsync(new int[] { GID_8 }, false,
                                    GetType().Name);
                            }
                        }
                    }
                    
                    ((DelegateCommand)WritePoint_8).RaiseCanExecuteChanged();
                }
            }
            else
            {
                // Empty slot 8.
                Value8 = null;
            }
            
            ((DelegateCommand)ClearAddresses).RaiseCanExecuteChanged();
            ((DelegateCommand)ExportAddresses).RaiseCanExecuteChanged();
            // Old GID dropped from the local and shared lists once the awaits finish.
            if (_prevGid8 != GID_8)
            {
                if (_prevGid8 > 0)
                {
                    if (_numericPoints.Contains(_prevGid8))
                    {
                        _numericPoints.Remove(_prevGid8);
                        Utilities.GIDforTester.Remove(_prevGid8);
                    }
                    else if (_stringPoints.Contains(_prevGid8))
                    {
                        _stringPoints.Remove(_prevGid8);
                        Utilities.GIDforTester.Remove(_prevGid8);
                    }
                }
                // Slot 8 remembers its GID.
                _prevGid8 = GID_8;
            }
        }

        //Adds point 9
        private async void ExecuteAddPoint_9()
        {
            // Slot 9 Add, same lookup and first-read rules as slot 1.
            var dataType = ObjectType.None;

            // Only positive GIDs are looked up.
            if (GID_9 > 0)
            {
                // Analog, then multistate, then string.
                Value9 = _deviceDataService.GetAnalogObj(GID_9.ToString());
                if (Value9 == null)
                {
                    Value9 = _deviceDataService.GetMultistateObj(GID_9.ToString());
                    if (Value9 == null)
                    {
                        Value9 = _deviceDataService.GetStringObj(GID_9.ToString());
                        if (Value9 == null)
                        {
                            // Unknown GID_9: alert.
                            ShowGIDNotFoundAlert(GID_9);

                        }
                        else if (!_stringPoints.Contains(GID_9))
                        {
                            // String point added once.
                            _stringPoints.Add(GID_9);
                            dataType = ObjectType.String;
                        }
                    }
                    else if (!_numericPoints.Contains(GID_9))
                    {
                        // Multistate point in the numeric list.
                        _numericPoints.Add(GID_9);
                        dataType = ObjectType.Multistate;
                    }
                }
                else if (!_numericPoints.Contains(GID_9))
                {
                    // Analog point in the numeric list.
                    _numericPoints.Add(GID_9);
                    dataType = ObjectType.Analog;
                }
                
                // Found objects go on to the shared list.
                if (Value9 is not null)
                {
                    
                    // Takes the old GID's shared index if there is one.
                    if (!Utilities.GIDforTester.Contains(GID_9))
                    {
                        if (_prevGid9 != GID_9 && Utilities.GIDforTester.Contains(_prevGid9))
                        {
                            var listIndex = Utilities.GIDforTester.IndexOf(_prevGid9);
                            Utilities.GIDforTester.RemoveAt(listIndex);
                            Utilities.GIDforTester.Insert(listIndex, GID_9);
                        }
                        else
                        {
                            // Otherwise appended.
                            Utilities.GIDforTester.Add(GID_9);
                        }
                    }
                       
                    // First read only while polling is off.
                    if (pollingTimer is not null)
                    {
                        if (!pollingTimer.IsEnabled)
                        {
                            if (dataType == ObjectType.String)
                            {
                                int numericCount = _numericPoints.Count == 0 ? 0 : 1;
                                // Example: 1 string point and 3 numeric points give _readCount =
                                // 1.
                                _readCount = numericCount + (_stringPoints.Count-1);
                                // Alarm string point: the flag comes from the _alarmGID value.
                                if (GID_9 == _actvAlarmsGID)
                                {
                                    int activeAlarmCount = int.Parse(_deviceDataService.GetAnalogPV(_alarmGID.ToString()));
                                    if (activeAlarmCount > 0)
                                    {
                                        await _usbSerialComms.GetGIDAsync(GID_9, 1, GetType().Name);
                                    }
                                    else
                                    {
                                        await _usbSerialComms.GetGIDAsync(GID_9, 0, GetType().Name);
                                    }
                                }
                                else
                                {
                                    await _usbSerialComms.GetGIDAsync(GID_9, 0, GetType().Name);
                                }
                            }
                            else if (dataType == ObjectType.Analog || dataType == ObjectType.Multistate)
                            {
                                // Numeric read of GID_9.
                                await _usbSerialComms.ReadNumericValueAsync(new int[] { GID_9 }, false,
                                    GetType().Name);
                            }
                        }
                    }
                    
                    ((DelegateCommand)WritePoint_9).RaiseCanExecuteChanged();
                }
            }
            else
            {
                // Empty slot 9.
                Value9 = null;
            }
            
            ((DelegateCommand)ClearAddresses).RaiseCanExecuteChanged();
            ((DelegateCommand)ExportAddresses).RaiseCanExecuteChanged();
            // Runs after the awaits. Here the old GID is removed from the local lists only; the
            // shared list changes only through the replace step above.
            if (_prevGid9 != GID_9)
            {
                // Skipped when the slot was empty before.
                if (_prevGid9 > 0)
                {
                    if (_numericPoints.Contains(_prevGid9))
                    {
                        // The numeric list loses the old GID.
                        _numericPoints.Remove(_prevGid9);
                    }
                    else if (_stringPoints.Contains(_prevGid9))
                    {
                        // Or the string list does.
                        _stringPoints.Remove(_prevGid9);
                    }
                }
                // Slot 9 remembers GID_9.
                _prevGid9 = GID_9;
            }
        }

        //Adds point 10
        private async void ExecuteAddPoint_10()
        {
            // Slot 10 Add, same flow as slot 1.
            var dataType = ObjectType.None;

            // Non-positive GID_10 nulls Value10.
            if (GID_10 > 0)
            {
                // Analog lookup first.
                Value10 = _deviceDataService.GetAnalogObj(GID_10.ToString());
                if (Value10 == null)
                {
                    Value10 = _deviceDataService.GetMultistateObj(GID_10.ToString());
                    if (Value10 == null)
                    {
                        Value10 = _deviceDataService.GetStringObj(GID_10.ToString());
                        if (Value10 == null)
                        {
                            // No match: alert.
                            ShowGIDNotFoundAlert(GID_10);

                        }
                        else if (!_stringPoints.Contains(GID_10))
                        {
                            // New string point.
                            _stringPoints.Add(GID_10);
                            dataType = ObjectType.String;
                        }
                    }
                    else if (!_numericPoints.Contains(GID_10))
                    {
                        // New multistate point.
                        _numericPoints.Add(GID_10);
                        dataType = ObjectType.Multistate;
                    }
                }
                else if (!_numericPoints.Contains(GID_10))
                {
                    // New analog point.
                    _numericPoints.Add(GID_10);
                    dataType = ObjectType.Analog;
                }
                
                // Found objects only.
                if (Value10 is not null)
                {
                    
                    // Replace at the previous GID's shared index, or append.
                    if (!Utilities.GIDforTester.Contains(GID_10))
                    {
                        if (_prevGid10 != GID_10 && Utilities.GIDforTester.Contains(_prevGid10))
                        {
                            var listIndex = Utilities.GIDforTester.IndexOf(_prevGid10);
                            Utilities.GIDforTester.RemoveAt(listIndex);
                            Utilities.GIDforTester.Insert(listIndex, GID_10);
                        }
                        else
                        {
                            // Append.
                            Utilities.GIDforTester.Add(GID_10);
                        }
                    }
                      
                    // Reads only when the timer is off.
                    if (pollingTimer is not null)
                    {
                        if (!pollingTimer.IsEnabled)
                        {
                            if (dataType == ObjectType.String)
                            {
                                int numericCount = _numericPoints.Count == 0 ? 0 : 1;
                                // Example: 5 string points and no numeric points give _readCount =
                                // 4.
                                _readCount = numericCount + (_stringPoints.Count-1);
                                // Alarm flag check.
                                if (GID_10 == _actvAlarmsGID)
                                {
                                    int activeAlarmCount = int.Parse(_deviceDataService.GetAnalogPV(_alarmGID.ToString()));
                                    if (activeAlarmCount > 0)
                                    {
                                        await _usbSerialComms.GetGIDAsync(GID_10, 1, GetType().Name);
                                    }
                                    else
                                    {
                                        await _usbSerialComms.GetGIDAsync(GID_10, 0, GetType().Name);
                                    }
                                }
                                else
                                {
                                    await _usbSerialComms.GetGIDAsync(GID_10, 0, GetType().Name);
                                }
                            }
                            else if (dataType == ObjectType.Analog || dataType == ObjectType.Multistate)
                            {
                                // Numeric read of GID_10.
                                await _usbSerialComms.ReadNumericValueAsync(new int[] { GID_10 }, false,
                                    GetType().Name);
                            }
                        }
                    }
                    
                    ((DelegateCommand)WritePoint_10).RaiseCanExecuteChanged();
                }
            }
            else
            {
                // Empty slot 10.
                Value10 = null;
            }
            
            ((DelegateCommand)ClearAddresses).RaiseCanExecuteChanged();
            ((DelegateCommand)ExportAddresses).RaiseCanExecuteChanged();
            // After the awaits. Here the old GID leaves the local lists only; the shared list is
            // changed only by the replace step above.
            if (_prevGid10 != GID_10)
            {
                // No previous GID, nothing to drop.
                if (_prevGid10 > 0)
                {
                    if (_numericPoints.Contains(_prevGid10))
                    {
                        // Dropped from the numeric list.
                        _numericPoints.Remove(_prevGid10);
                    }
                    else if (_stringPoints.Contains(_prevGid10))
                    {
                        // Dropped from the string list.
                        _stringPoints.Remove(_prevGid10);
                    }
                }
                // Previous GID updated.
                _prevGid10 = GID_10;
            }
        }

        //Adds point 11
        private async void ExecuteAddPoint_11()
        {
            // Slot 11 Add, same flow as slot 1.
            var dataType = ObjectType.None;

            // Only positive GIDs.
            if (GID_11 > 0)
            {
                // Analog, then multistate, then string.
                Value11 = _deviceDataService.GetAnalogObj(GID_11.ToString());
                if (Value11 == null)
                {
                    Value11 = _deviceDataService.GetMultistateObj(GID_11.ToString());
                    if (Value11 == null)
                    {
                        Value11 = _deviceDataService.GetStringObj(GID_11.ToString());
                        if (Value11 == null)
                        {
                            // Unknown GID_11: alert.
                            ShowGIDNotFoundAlert(GID_11);

                        }
                        else if (!_stringPoints.Contains(GID_11))
                        {
                            // String point.
                            _stringPoints.Add(GID_11);
                            dataType = ObjectType.String;
                        }
                    }
                    else if (!_numericPoints.Contains(GID_11))
                    {
                        // Multistate point.
                        _numericPoints.Add(GID_11);
                        dataType = ObjectType.Multistate;
                    }
                }
                else if (!_numericPoints.Contains(GID_11))
                {
                    // Analog point.
                    _numericPoints.Add(GID_11);
                    dataType = ObjectType.Analog;
                }
               
                // Found objects only.
                if (Value11 is not null)
                {
                    
                    // Keeps slot order in the shared list.
                    if (!Utilities.GIDforTester.Contains(GID_11))
                    {
                        if (_prevGid11 != GID_11 && Utilities.GIDforTester.Contains(_prevGid11))
                        {
                            var listIndex = Utilities.GIDforTester.IndexOf(_prevGid11);
                            Utilities.GIDforTester.RemoveAt(listIndex);
                            Utilities.GIDforTester.Insert(listIndex, GID_11);
                        }
                        else
                        {
                            // Append.
                            Utilities.GIDforTester.Add(GID_11);
                        }
                    }
                      
                    // No read while polling runs.
                    if (pollingTimer is not null)
                    {
                        if (!pollingTimer.IsEnabled)
                        {
                            if (dataType == ObjectType.String)
                            {
                                int numericCount = _numericPoints.Count == 0 ? 0 : 1;
                                // Round size minus one.
                                _readCount = numericCount + (_stringPoints.Count-1);
                                // Alarm string check.
                                if (GID_11 == _actvAlarmsGID)
                                {
                                    int activeAlarmCount = int.Parse(_deviceDataService.GetAnalogPV(_alarmGID.ToString()));
                                    if (activeAlarmCount > 0)
                                    {
                                        await _usbSerialComms.GetGIDAsync(GID_11, 1, GetType().Name);
                                    }
                                    else
                                    {
                                        await _usbSerialComms.GetGIDAsync(GID_11, 0, GetType().Name);
                                    }
                                }
                                else
                                {
                                    await _usbSerialComms.GetGIDAsync(GID_11, 0, GetType().Name);
                                }
                            }
                            else if (dataType == ObjectType.Analog || dataType == ObjectType.Multistate)
                            {
                                // Numeric read of GID_11.
                                await _usbSerialComms.ReadNumericValueAsync(new int[] { GID_11 }, false,
                                    GetType().Name);
                            }
                        }
                    }
                    
                    ((DelegateCommand)WritePoint_11).RaiseCanExecuteChanged();
                }
            }
            else
            {
                // Empty slot 11.
                Value11 = null;
            }
            
            ((DelegateCommand)ClearAddresses).RaiseCanExecuteChanged();
            ((DelegateCommand)ExportAddresses).RaiseCanExecuteChanged();
            // After the awaits the old GID leaves the local lists only; the shared list changes
            // only through the replace above.
            if (_prevGid11 != GID_11)
            {
                // Empty before: nothing to drop.
                if (_prevGid11 > 0)
                {
                    if (_numericPoints.Contains(_prevGid11))
                    {
                        // Removed from the numeric list.
                        _numericPoints.Remove(_prevGid11);
                    }
                    else if (_stringPoints.Contains(_prevGid11))
                    {
                        // Removed from the string list.
                        _stringPoints.Remove(_prevGid11);
                    }
                }
                // Slot 11 remembers GID_11.
                _prevGid11 = GID_11;
            }
        }

        //Adds point 12
        private async void ExecuteAddPoint_12()
        {
            // Slot 12 Add, same flow as slot 1.
            var dataType = ObjectType.None;

            // Non-positive GID_12 only clears.
            if (GID_12 > 0)
            {
                // Analog lookup first.
                Value12 = _deviceDataService.GetAnalogObj(GID_12.ToString());
                if (Value12 == null)
                {
                    Value12 = _deviceDataService.GetMultistateObj(GID_12.ToString());
                    if (Value12 == null)
                    {
                        Value12 = _deviceDataService.GetStringObj(GID_12.ToString());
                        if (Value12 == null)
                        {
                            // Unknown GID_12: alert.
                            ShowGIDNotFoundAlert(GID_12);

                        }
                        else if (!_stringPoints.Contains(GID_12))
                        {
                            // String point.
                            _stringPoints.Add(GID_12);
                            dataType = ObjectType.String;
                        }
                    }
                    else if (!_numericPoints.Contains(GID_12))
                    {
                        // Multistate point.
                        _numericPoints.Add(GID_12);
                        dataType = ObjectType.Multistate;
                    }
                }
                else if (!_numericPoints.Contains(GID_12))
                {
                    // Analog point.
                    _numericPoints.Add(GID_12);
                    dataType = ObjectType.Analog;
                }
                
                // Found objects only.
                if (Value12 is not null)
                {
                    
                    // Example: shared list [10, 20], slot 12 had 20 and now 25: giving [10, 25].
                    if (!Utilities.GIDforTester.Contains(GID_12))
                    {
                        if (_prevGid12 != GID_12 && Utilities.GIDforTester.Contains(_prevGid12))
                        {
                            var listIndex = Utilities.GIDforTester.IndexOf(_prevGid12);
                            Utilities.GIDforTester.RemoveAt(listIndex);
                            Utilities.GIDforTester.Insert(listIndex, GID_12);
                        }
                        else
                        {
                            // Append.
                            Utilities.GIDforTester.Add(GID_12);
                        }
                    }
                      
                    // Reads only while polling is off.
                    if (pollingTimer is not null)
                    {
                        if (!pollingTimer.IsEnabled)
                        {
                            if (dataType == ObjectType.String)
                            {
                                int numericCount = _numericPoints.Count == 0 ? 0 : 1;
                                // Round size minus one, including GID_12.
                                _readCount = numericCount + (_stringPoints.Count-1);
                                // Alarm string check.
                                if (GID_12 == _actvAlarmsGID)
                                {
                                    int activeAlarmCount = int.Parse(_deviceDataService.GetAnalogPV(_alarmGID.ToString()));
                                    if (activeAlarmCount > 0)
                                    {
                                        await _usbSerialComms.GetGIDAsync(GID_12, 1, GetType().Name);
                                    }
                                    else
                                    {
                                        await _usbSerialComms.GetGIDAsync(GID_12, 0, GetType().Name);
                                    }
                                }
                                else
                                {
                                    await _usbSerialComms.GetGIDAsync(GID_12, 0, GetType().Name);
                                }
                            }
                            else if (dataType == ObjectType.Analog || dataType == ObjectType.Multistate)
                            {
                                // Numeric read of GID_12.
                                await _usbSerialComms.ReadNumericValueAsync(new int[] { GID_12 }, false,
                                    GetType().Name);
                            }
                        }
                    }
                    
                    ((DelegateCommand)WritePoint_12).RaiseCanExecuteChanged();
                }
            }
            else
            {
                // Empty slot 12.
                Value12 = null;
            }
           
            ((DelegateCommand)ClearAddresses).RaiseCanExecuteChanged();
            ((DelegateCommand)ExportAddresses).RaiseCanExecuteChanged();
            // After the awaits the old GID leaves its local list and the shared list.
            if (_prevGid12 != GID_12)
            {
                if (_prevGid12 > 0)
                {
                    if (_numericPoints.Contains(_prevGid12))
                    {
                        _numericPoints.Remove(_prevGid12);
                        Utilities.GIDforTester.Remove(_prevGid12);
                    }
                    else if (_stringPoints.Contains(_prevGid12))
                    {
                        _stringPoints.Remove(_prevGid12);
                        Utilities.GIDforTester.Remove(_prevGid12);
                    }
                }
                // Previous GID updated.
                _prevGid12 = GID_12;
            }
        }

        //Adds point 13
        private async void ExecuteAddPoint_13()
        {
            // Slot 13 Add, same flow as slot 1.
            var dataType = ObjectType.None;

            // Only positive GIDs.
            if (GID_13 > 0)
            {
                // Analog, then multistate, then string.
                Value13 = _deviceDataService.GetAnalogObj(GID_13.ToString());
                if (Value13 == null)
                {
                    Value13 = _deviceDataService.GetMultistateObj(GID_13.ToString());
                    if (Value13 == null)
                    {
                        Value13 = _deviceDataService.GetStringObj(GID_13.ToString());
                        if (Value13 == null)
                        {
                            // Unknown GID_13: alert.
                            ShowGIDNotFoundAlert(GID_13);

                        }
                        else if (!_stringPoints.Contains(GID_13))
                        {
                            // String point.
                            _stringPoints.Add(GID_13);
                            dataType = ObjectType.String;
                        }
                    }
                    else if (!_numericPoints.Contains(GID_13))
                    {
                        // Multistate point.
                        _numericPoints.Add(GID_13);
                        dataType = ObjectType.Multistate;
                    }
                }
                else if (!_numericPoints.Contains(GID_13))
                {
                    // Analog point.
                    _numericPoints.Add(GID_13);
                    dataType = ObjectType.Analog;
                }
                
                // Found objects only.
                if (Value13 is not null)
                {
                    
                    // Shared list keeps slot order.
                    if (!Utilities.GIDforTester.Contains(GID_13))
                    {
                        if (_prevGid13 != GID_13 && Utilities.GIDforTester.Contains(_prevGid13))
                        {
                            var listIndex = Utilities.GIDforTester.IndexOf(_prevGid13);
                            Utilities.GIDforTester.RemoveAt(listIndex);
                            Utilities.GIDforTester.Insert(listIndex, GID_13);
                        }
                        else
                        {
                            // Append.
                            Utilities.GIDforTester.Add(GID_13);
                        }
                    }
                       
                    // Reads only while polling is off.
                    if (pollingTimer is not null)
                    {
                        if (!pollingTimer.IsEnabled)
                        {
                            if (dataType == ObjectType.String)
                            {
                                int numericCount = _numericPoints.Count == 0 ? 0 : 1;
                                // Example: 3 string points and no numeric points give _readCount =
                                // 2.
                                _readCount = numericCount + (_stringPoints.Count-1);
                                // Alarm string check.
                                if (GID_13 == _actvAlarmsGID)
                                {
                                    int activeAlarmCount = int.Parse(_deviceDataService.GetAnalogPV(_alarmGID.ToString()));
                                    if (activeAlarmCount > 0)
                                    {
                                        await _usbSerialComms.GetGIDAsync(GID_13, 1, GetType().Name);
                                    }
                                    else
                                    {
                                        await _usbSerialComms.GetGIDAsync(GID_13, 0, GetType().Name);
                                    }
                                }
                                else
                                {
                                    await _usbSerialComms.GetGIDAsync(GID_13, 0, GetType().Name);
                                }
                            }
                            else if (dataType == ObjectType.Analog || dataType == ObjectType.Multistate)
                            {
                                // Numeric read of GID_13.
                                await _usbSerialComms.ReadNumericValueAsync(new int[] { GID_13 }, false,
                                    GetType().Name);
                            }
                        }
                    }
                    
                    ((DelegateCommand)WritePoint_13).RaiseCanExecuteChanged();
                }
            }
            else
            {
                // Empty slot 13.
                Value13 = null;
            }
            
            ((DelegateCommand)ClearAddresses).RaiseCanExecuteChanged();
            ((DelegateCommand)ExportAddresses).RaiseCanExecuteChanged();
            // Old GID dropped from the local and shared lists after the awaits.
            if (_prevGid13 != GID_13)
            {
                if (_prevGid13 > 0)
                {
                    if (_numericPoints.Contains(_prevGid13))
                    {
                        _numericPoints.Remove(_prevGid13);
                        Utilities.GIDforTester.Remove(_prevGid13);
                    }
                    else if (_stringPoints.Contains(_prevGid13))
                    {
                        _stringPoints.Remove(_prevGid13);
                        Utilities.GIDforTester.Remove(_prevGid13);
                    }
                }
                // Slot 13 remembers GID_13.
                _prevGid13 = GID_13;
            }
        }

        //Adds point 14
        private async void ExecuteAddPoint_14()
        {
            // Slot 14 Add, same flow as slot 1.
            var dataType = ObjectType.None;

            // Non-positive GID_14 nulls Value14.
            if (GID_14 > 0)
            {
                // Analog lookup first.
                Value14 = _deviceDataService.GetAnalogObj(GID_14.ToString());
                if (Value14 == null)
                {
                    Value14 = _deviceDataService.GetMultistateObj(GID_14.ToString());
                    if (Value14 == null)
                    {
                        Value14 = _deviceDataService.GetStringObj(GID_14.ToString());
                        if (Value14 == null)
                        {
                            // Unknown GID_14: alert.
                            ShowGIDNotFoundAlert(GID_14);

                        }
                        else if (!_stringPoints.Contains(GID_14))
                        {
                            // String point.
                            _stringPoints.Add(GID_14);
                            dataType = ObjectType.String;
                        }
                    }
                    else if (!_numericPoints.Contains(GID_14))
                    {
                        // Multistate point.
                        _numericPoints.Add(GID_14);
                        dataType = ObjectType.Multistate;
                    }
                }
                else if (!_numericPoints.Contains(GID_14))
                {
                    // Analog point.
                    _numericPoints.Add(GID_14);
                    dataType = ObjectType.Analog;
                }
               
                // Found objects only.
                if (Value14 is not null)
                {
                    
                    // Replace at the old index or append.
                    if (!Utilities.GIDforTester.Contains(GID_14))
                    {
                        if (_prevGid14 != GID_14 && Utilities.GIDforTester.Contains(_prevGid14))
                        {
                            var listIndex = Utilities.GIDforTester.IndexOf(_prevGid14);
                            Utilities.GIDforTester.RemoveAt(listIndex);
                            Utilities.GIDforTester.Insert(listIndex, GID_14);
                        }
                        else
                        {
                            // Append.
                            Utilities.GIDforTester.Add(GID_14);
                        }
                    }
                       
                    // No read while polling runs.
                    if (pollingTimer is not null)
                    {
                        if (!pollingTimer.IsEnabled)
                        {
                            if (dataType == ObjectType.String)
                            {
                                int numericCount = _numericPoints.Count == 0 ? 0 : 1;
                                // Round size minus one.
                                _readCount = numericCount + (_stringPoints.Count-1);
                                // Alarm string check.
                                if (GID_14 == _actvAlarmsGID)
                                {
                                    int activeAlarmCount = int.Parse(_deviceDataService.GetAnalogPV(_alarmGID.ToString()));
                                    if (activeAlarmCount > 0)
                                    {
                                        await _usbSerialComms.GetGIDAsync(GID_14, 1, GetType().Name);
                                    }
                                    else
                                    {
                                        await _usbSerialComms.GetGIDAsync(GID_14, 0, GetType().Name);
                                    }
                                }
                                else
                                {
                                    await _usbSerialComms.GetGIDAsync(GID_14, 0, GetType().Name);
                                }
                            }
                            else if (dataType == ObjectType.Analog || dataType == ObjectType.Multistate)
                            {
                                // Numeric read of GID_14.
                                await _usbSerialComms.ReadNumericValueAsync(new int[] { GID_14 }, false,
                                    GetType().Name);
                            }
                        }
                    }
                    
                    ((DelegateCommand)WritePoint_14).RaiseCanExecuteChanged();
                }
            }
            else
            {
                // Empty slot 14.
                Value14 = null;
            }
            
            ((DelegateCommand)ClearAddresses).RaiseCanExecuteChanged();
            ((DelegateCommand)ExportAddresses).RaiseCanExecuteChanged();
            // Old GID dropped from the local and shared lists after the awaits.
            if (_prevGid14 != GID_14)
            {
                if (_prevGid14 > 0)
                {
                    if (_numericPoints.Contains(_prevGid14))
                    {
                        _numericPoints.Remove(_prevGid14);
                        Utilities.GIDforTester.Remove(_prevGid14);
                    }
                    else if (_stringPoints.Contains(_prevGid14))
                    {
                        _stringPoints.Remove(_prevGid14);
                        Utilities.GIDforTester.Remove(_prevGid14);
                    }
                }
                // Previous GID updated.
                _prevGid14 = GID_14;
            }
        }

        //Adds point 15
        private async void ExecuteAddPoint_15()
        {
            // Slot 15 Add, same flow as slot 1.
            var dataType = ObjectType.None;

            // Only positive GIDs.
            if (GID_15 > 0)
            {
                // Analog, then multistate, then string.
                Value15 = _deviceDataService.GetAnalogObj(GID_15.ToString());
                if (Value15 == null)
                {
                    Value15 = _deviceDataService.GetMultistateObj(GID_15.ToString());
                    if (Value15 == null)
                    {
                        Value15 = _deviceDataService.GetStringObj(GID_15.ToString());
                        if (Value15 == null)
                        {
                            // Unknown GID_15: alert.
                            ShowGIDNotFoundAlert(GID_15);

                        }
                        else if (!_stringPoints.Contains(GID_15))
                        {
                            // String point.
                            _stringPoints.Add(GID_15);
                            dataType = ObjectType.String;
                        }
                    }
                    else if (!_numericPoints.Contains(GID_15))
                    {
                        // Multistate point.
                        _numericPoints.Add(GID_15);
                        dataType = ObjectType.Multistate;
                    }
                }
                else if (!_numericPoints.Contains(GID_15))
                {
                    // Analog point.
                    _numericPoints.Add(GID_15);
                    dataType = ObjectType.Analog;
                    
                }
                
                // Found objects only.
                if (Value15 is not null)
                {
                    
                    // Shared list keeps slot order.
                    if (!Utilities.GIDforTester.Contains(GID_15))
                    {
                        if (_prevGid15 != GID_15 && Utilities.GIDforTester.Contains(_prevGid15))
                        {
                            var listIndex = Utilities.GIDforTester.IndexOf(_prevGid15);
                            Utilities.GIDforTester.RemoveAt(listIndex);
                            Utilities.GIDforTester.Insert(listIndex, GID_15);
                        }
                        else
                        {
                            // Append.
                            Utilities.GIDforTester.Add(GID_15);
                        }
                    }
                        
                    // Reads only while polling is off.
                    if (pollingTimer is not null)
                    {
                        if (!pollingTimer.IsEnabled)
                        {
                            if (dataType == ObjectType.String)
                            {
                                int numericCount = _numericPoints.Count == 0 ? 0 : 1;
                                // Example: 2 string points and 2 numeric points give _readCount =
                                // 2.
                                _readCount = numericCount + (_stringPoints.Count-1);
                                // Alarm string check.
                                if (GID_15 == _actvAlarmsGID)
                                {
                                    int activeAlarmCount = int.Parse(_deviceDataService.GetAnalogPV(_alarmGID.ToString()));
                                    if (activeAlarmCount > 0)
                                    {
                                        await _usbSerialComms.GetGIDAsync(GID_15, 1, GetType().Name);
                                    }
                                    else
                                    {
                                        await _usbSerialComms.GetGIDAsync(GID_15, 0, GetType().Name);
                                    }
                                }
                                else
                                {
                                    await _usbSerialComms.GetGIDAsync(GID_15, 0, GetType().Name);
                                }
                            }
                            else if (dataType == ObjectType.Analog || dataType == ObjectType.Multistate)
                            {
                                // Numeric read of GID_15.
                                await _usbSerialComms.ReadNumericValueAsync(new int[] { GID_15 }, false,
                                    GetType().Name);
                            }
                        }
                    }
                    
                    ((DelegateCommand)WritePoint_15).RaiseCanExecuteChanged();
                }
            }
            else
            {
                // Empty slot 15.
                Value15 = null;
            }
            
            ((DelegateCommand)ClearAddresses).RaiseCanExecuteChanged();
            ((DelegateCommand)ExportAddresses).RaiseCanExecuteChanged();
            // Old GID leaves the local and shared lists after the awaits.
            if (_prevGid15 != GID_15)
            {
                if (_prevGid15 > 0)
                {
                    if (_numericPoints.Contains(_prevGid15))
                    {
                        _numericPoints.Remove(_prevGid15);
                        Utilities.GIDforTester.Remove(_prevGid15);
                    }
                    else if (_stringPoints.Contains(_prevGid15))
                    {
                        _stringPoints.Remove(_prevGid15);
                        Utilities.GIDforTester.Remove(_prevGid15);
                    }
                }
                // Slot 15 remembers GID_15.
                _prevGid15 = GID_15;
            }
        }

        //Adds point 16
        private async void ExecuteAddPoint_16()
        {
            // Slot 16 Add, same flow as slot 1.
            var dataType = ObjectType.None;

            // Non-positive GID_16 only clears.
            if (GID_16 > 0)
            {
                // Analog lookup first.
                Value16 = _deviceDataService.GetAnalogObj(GID_16.ToString());
                if (Value16 == null)
                {
                    Value16 = _deviceDataService.GetMultistateObj(GID_16.ToString());
                    if (Value16 == null)
                    {
                        Value16 = _deviceDataService.GetStringObj(GID_16.ToString());
                        if (Value16 == null)
                        {
                            // Unknown GID_16: alert.
                            ShowGIDNotFoundAlert(GID_16);

                        }
                        else if (!_stringPoints.Contains(GID_16))
                        {
                            // String point.
                            _stringPoints.Add(GID_16);
                            dataType = ObjectType.String;
                        }
                    }
                    else if (!_numericPoints.Contains(GID_16))
                    {
                        // Multistate point.
                        _numericPoints.Add(GID_16);
                        dataType = ObjectType.Multistate;
                    }
                }
                else if (!_numericPoints.Contains(GID_16))
                {
                    // Analog point.
                    _numericPoints.Add(GID_16);
                    dataType = ObjectType.Analog;
                }
                
                // Found objects only.
                if (Value16 is not null)
                {
                    
                    // Replace at the old index or append.
                    if (!Utilities.GIDforTester.Contains(GID_16))
                    {
                        if (_prevGid16 != GID_16 && Utilities.GIDforTester.Contains(_prevGid16))
                        {
                            var listIndex = Utilities.GIDforTester.IndexOf(_prevGid16);
                            Utilities.GIDforTester.RemoveAt(listIndex);
                            Utilities.GIDforTester.Insert(listIndex, GID_16);
                        }
                        else
                        {
                            // Append.
                            Utilities.GIDforTester.Add(GID_16);
                        }
                    }
                        
                    // No read while polling runs.
                    if (pollingTimer is not null)
                    {
                        if (!pollingTimer.IsEnabled)
                        {
                            if (dataType == ObjectType.String)
                            {
                                int numericCount = _numericPoints.Count == 0 ? 0 : 1;
                                // Round size minus one.
                                _readCount = numericCount + (_stringPoints.Count-1);
                                // Alarm string check.
                                if (GID_16 == _actvAlarmsGID)
                                {
                                    int activeAlarmCount = int.Parse(_deviceDataService.GetAnalogPV(_alarmGID.ToString()));
                                    if (activeAlarmCount > 0)
                                    {
                                        await _usbSerialComms.GetGIDAsync(GID_16, 1, GetType().Name);
                                    }
                                    else
                                    {
                                        await _usbSerialComms.GetGIDAsync(GID_16, 0, GetType().Name);
                                    }
                                }
                                else
                                {
                                    await _usbSerialComms.GetGIDAsync(GID_16, 0, GetType().Name);
                                }
                            }
                            else if (dataType == ObjectType.Analog || dataType == ObjectType.Multistate)
                            {
                                // Numeric read of GID_16.
                                await _usbSerialComms.ReadNumericValueAsync(new int[] { GID_16 }, false,
                                    GetType().Name);
                            }
                        }
                    }
                    
                    ((DelegateCommand)WritePoint_16).RaiseCanExecuteChanged();
                }
            }
            else
            {
                // Empty slot 16.
                Value16 = null;
            }
            
            ((DelegateCommand)ClearAddresses).RaiseCanExecuteChanged();
            ((DelegateCommand)ExportAddresses).RaiseCanExecuteChanged();
            // Old GID dropped from the local and shared lists after the awaits.
            if (_prevGid16 != GID_16)
            {
                if (_prevGid16 > 0)
                {
                    if (_numericPoints.Contains(_prevGid16))
                    {
                        _numericPoints.Remove(_prevGid16);
                        Utilities.GIDforTester.Remove(_prevGid16);
                    }
                    else if (_stringPoints.Contains(_prevGid16))
                    {
                        _stringPoints.Remove(_prevGid16);
                        Utilities.GIDforTester.Remove(_prevGid16);
                    }
                }
                // Previous GID updated.
                _prevGid16 = GID_16;
            }
        }

        //Adds point 17
        private async void ExecuteAddPoint_17()
        {
            // Slot 17 Add, same flow as slot 1.
            var dataType = ObjectType.None;

            // Only positive GIDs.
            if (GID_17 > 0)
            {
                // Analog, then multistate, then string.
                Value17 = _deviceDataService.GetAnalogObj(GID_17.ToString());
                if (Value17 == null)
                {
                    Value17 = _deviceDataService.GetMultistateObj(GID_17.ToString());
                    if (Value17 == null)
                    {
                        Value17 = _deviceDataService.GetStringObj(GID_17.ToString());
                        if (Value17 == null)
                        {
                            // Unknown GID_17: alert.
                            ShowGIDNotFoundAlert(GID_17);

                        }
                        else if (!_stringPoints.Contains(GID_17))
                        {
                            // String point.
                            _stringPoints.Add(GID_17);
                            dataType = ObjectType.String;
                        }
                    }
                    else if (!_numericPoints.Contains(GID_17))
                    {
                        // Multistate point.
                        _numericPoints.Add(GID_17);
                        dataType = ObjectType.Multistate;
                    }
                }
                else if (!_numericPoints.Contains(GID_17))
                {
                    // Analog point.
                    _numericPoints.Add(GID_17);
                    dataType = ObjectType.Analog;
                }

                // Found objects only.
                if (Value17 is not null)
                {
                    
                    // Shared list keeps slot order.
                    if (!Utilities.GIDforTester.Contains(GID_17))
                    {
                        if (_prevGid17 != GID_17 && Utilities.GIDforTester.Contains(_prevGid17))
                        {
                            var listIndex = Utilities.GIDforTester.IndexOf(_prevGid17);
                            Utilities.GIDforTester.RemoveAt(listIndex);
                            Utilities.GIDforTester.Insert(listIndex, GID_17);
                        }
                        else
                        {
                            // Append.
                            Utilities.GIDforTester.Add(GID_17);
                        }
                    }
                        
                    // Reads only while polling is off.
                    if (pollingTimer is not null)
                    {
                        if (!pollingTimer.IsEnabled)
                        {
                            if (dataType == ObjectType.String)
                            {
                                int numericCount = _numericPoints.Count == 0 ? 0 : 1;
                                // Example: 6 string points and 1 numeric point give _readCount =
                                // 6.
                                _readCount = numericCount + (_stringPoints.Count-1);
                                // Alarm string check.
                                if (GID_17 == _actvAlarmsGID)
                                {
                                    int activeAlarmCount = int.Parse(_deviceDataService.GetAnalogPV(_alarmGID.ToString()));
                                    if (activeAlarmCount > 0)
                                    {
                                        await _usbSerialComms.GetGIDAsync(GID_17, 1, GetType().Name);
                                    }
                                    else
                                    {
                                        await _usbSerialComms.GetGIDAsync(GID_17, 0, GetType().Name);
                                    }
                                }
                                else
                                {
                                    await _usbSerialComms.GetGIDAsync(GID_17, 0, GetType().Name);
                                }
                            }
                            else if (dataType == ObjectType.Analog || dataType == ObjectType.Multistate)
                            {
                                // Numeric read of GID_17.
                                await _usbSerialComms.ReadNumericValueAsync(new int[] { GID_17 }, false,
                                    GetType().Name);
                            }
                        }
                    }

                    
                    ((DelegateCommand)WritePoint_17).RaiseCanExecuteChanged();
                }
            }
            else
            {
                // Empty slot 17.
                Value17 = null;
            }

            ((DelegateCommand)ClearAddresses).RaiseCanExecuteChanged();
            ((DelegateCommand)ExportAddresses).RaiseCanExecuteChanged();
            // Old GID dropped from the local and shared lists after the awaits.
            if (_prevGid17 != GID_17)
            {
                if (_prevGid17 > 0)
                {
                    if (_numericPoints.Contains(_prevGid17))
                    {
                        _numericPoints.Remove(_prevGid17);
                        Utilities.GIDforTester.Remove(_prevGid17);
                    }
                    else if (_stringPoints.Contains(_prevGid17))
                    {
                        _stringPoints.Remove(_prevGid17);
                        Utilities.GIDforTester.Remove(_prevGid17);
                    }
                }
                // Slot 17 remembers GID_17.
                _prevGid17 = GID_17;
            }
        }

        //Adds point 18
        private async void ExecuteAddPoint_18()
        {
            // Slot 18 Add, same flow as slot 1.
            var dataType = ObjectType.None;

            // Non-positive GID_18 nulls Value18.
            if (GID_18 > 0)
            {
                // Analog lookup first.
                Value18 = _deviceDataService.GetAnalogObj(GID_18.ToString());
                if (Value18 == null)
                {
                    Value18 = _deviceDataService.GetMultistateObj(GID_18.ToString());
                    if (Value18 == null)
                    {
                        Value18 = _deviceDataService.GetStringObj(GID_18.ToString());
                        if (Value18 == null)
                        {
                            // Unknown GID_18: alert.
                            ShowGIDNotFoundAlert(GID_18);

                        }
                        else if (!_stringPoints.Contains(GID_18))
                        {
                            // String point.
                            _stringPoints.Add(GID_18);
                            dataType = ObjectType.String;
                        }
                    }
                    else if (!_numericPoints.Contains(GID_18))
                    {
                        // Multistate point.
                        _numericPoints.Add(GID_18);
                        dataType = ObjectType.Multistate;
                    }
                }
                else if (!_numericPoints.Contains(GID_18))
                {
                    // Analog point.
                    _numericPoints.Add(GID_18);
                    dataType = ObjectType.Analog;
                }
                
                // Found objects only.
                if (Value18 is not null)
                {
                    
                    // Replace at the old index or append.
                    if (!Utilities.GIDforTester.Contains(GID_18))
                    {
                        if (_prevGid18 != GID_18 && Utilities.GIDforTester.Contains(_prevGid18))
                        {
                            var listIndex = Utilities.GIDforTester.IndexOf(_prevGid18);
                            Utilities.GIDforTester.RemoveAt(listIndex);
                            Utilities.GIDforTester.Insert(listIndex, GID_18);
                        }
                        else
                        {
                            // Append.
                            Utilities.GIDforTester.Add(GID_18);
                        }
                    }
                       
                    // No read while polling runs.
                    if (pollingTimer is not null)
                    {
                        if (!pollingTimer.IsEnabled)
                        {
                            if (dataType == ObjectType.String)
                            {
                                int numericCount = _numericPoints.Count == 0 ? 0 : 1;
                                // Round size minus one.
                                _readCount = numericCount + (_stringPoints.Count-1);
                                // Alarm string check.
                                if (GID_18 == _actvAlarmsGID)
                                {
                                    int activeAlarmCount = int.Parse(_deviceDataService.GetAnalogPV(_alarmGID.ToString()));
                                    if (activeAlarmCount > 0)
                                    {
                                        await _usbSerialComms.GetGIDAsync(GID_18, 1, GetType().Name);
                                    }
                                    else
                                    {
                                        await _usbSerialComms.GetGIDAsync(GID_18, 0, GetType().Name);
                                    }
                                }
                                else
                                {
                                    await _usbSerialComms.GetGIDAsync(GID_18, 0, GetType().Name);
                                }
                            }
                            else if (dataType == ObjectType.Analog || dataType == ObjectType.Multistate)
                            {
                                // Numeric read of GID_18.
                                await _usbSerialComms.ReadNumericValueAsync(new int[] { GID_18 }, false,
                                    GetType().Name);
                            }
                        }
                    }
                    
                    ((DelegateCommand)WritePoint_18).RaiseCanExecuteChanged();
                }
            }
            else
            {
                // Empty slot 18.
                Value18 = null;
            }
            
            ((DelegateCommand)ClearAddresses).RaiseCanExecuteChanged();
            ((DelegateCommand)ExportAddresses).RaiseCanExecuteChanged();
            // Old GID leaves the local and shared lists after the awaits.
            if (_prevGid18 != GID_18)
            {
                if (_prevGid18 > 0)
                {
                    if (_numericPoints.Contains(_prevGid18))
                    {
                        _numericPoints.Remove(_prevGid18);
                        Utilities.GIDforTester.Remove(_prevGid18);
                    }
                    else if (_stringPoints.Contains(_prevGid18))
                    {
                        _stringPoints.Remove(_prevGid18);
                        Utilities.GIDforTester.Remove(_prevGid18);
                    }
                }
                // Previous GID updated.
                _prevGid18 = GID_18;
            }
        }

        //Adds point 19
        private async void ExecuteAddPoint_19()
        {
            // Slot 19 Add, same flow as slot 1.
            var dataType = ObjectType.None;

            // Only positive GIDs.
            if (GID_19 > 0)
            {
                // Analog, then multistate, then string.
                Value19 = _deviceDataService.GetAnalogObj(GID_19.ToString());
                if (Value19 == null)
                {
                    Value19 = _deviceDataService.GetMultistateObj(GID_19.ToString());
                    if (Value19 == null)
                    {
                        Value19 = _deviceDataService.GetStringObj(GID_19.ToString());
                        if (Value19 == null)
                        {
                            // Unknown GID_19: alert.
                            ShowGIDNotFoundAlert(GID_19);

                        }
                        else if (!_stringPoints.Contains(GID_19))
                        {
                            // String point.
                            _stringPoints.Add(GID_19);
                            dataType = ObjectType.String;
                        }
                    }
                    else if (!_numericPoints.Contains(GID_19))
                    {
                        // Multistate point.
                        _numericPoints.Add(GID_19);
                        dataType = ObjectType.Multistate;
                    }
                }
                else if (!_numericPoints.Contains(GID_19))
                {
                    // Analog point.
                    _numericPoints.Add(GID_19);
                    dataType = ObjectType.Analog;
                }
                
                // Found objects only.
                if (Value19 is not null)
                {
                    
                    // Shared list keeps slot order.
                    if (!Utilities.GIDforTester.Contains(GID_19))
                    {
                        if (_prevGid19 != GID_19 && Utilities.GIDforTester.Contains(_prevGid19))
                        {
                            var listIndex = Utilities.GIDforTester.IndexOf(_prevGid19);
                            Utilities.GIDforTester.RemoveAt(listIndex);
                            Utilities.GIDforTester.Insert(listIndex, GID_19);
                        }
                        else
                        {
                            // Append.
                            Utilities.GIDforTester.Add(GID_19);
                        }
                    }
                       
                    // Reads only while polling is off.
                    if (pollingTimer is not null)
                    {
                        if (!pollingTimer.IsEnabled)
                        {
                            if (dataType == ObjectType.String)
                            {
                                int numericCount = _numericPoints.Count == 0 ? 0 : 1;
                                // Example: 1 string point and 1 numeric point give _readCount = 1.
                                _readCount = numericCount + (_stringPoints.Count-1);
                                // Alarm string check.
                                if (GID_19 == _actvAlarmsGID)
                                {
                                    int activeAlarmCount = int.Parse(_deviceDataService.GetAnalogPV(_alarmGID.ToString()));
                                    if (activeAlarmCount > 0)
                                    {
                                        await _usbSerialComms.GetGIDAsync(GID_19, 1, GetType().Name);
                                    }
                                    else
                                    {
                                        await _usbSerialComms.GetGIDAsync(GID_19, 0, GetType().Name);
                                    }
                                }
                                else
                                {
                                    await _usbSerialComms.GetGIDAsync(GID_19, 0, GetType().Name);
                                }
                            }
                            else if (dataType == ObjectType.Analog || dataType == ObjectType.Multistate)
                            {
                                // Numeric read of GID_19.
                                await _usbSerialComms.ReadNumericValueAsync(new int[] { GID_19 }, false,
                                    GetType().Name);
                            }
                        }
                    }

                    
                    ((DelegateCommand)WritePoint_19).RaiseCanExecuteChanged();
                }
            }
            else
            {
                // Empty slot 19.
                Value19 = null;
            }
            
            ((DelegateCommand)ClearAddresses).RaiseCanExecuteChanged();
            ((DelegateCommand)ExportAddresses).RaiseCanExecuteChanged();
            // After the awaits. Here the old GID leaves the local lists only; the shared list
            // changes only through the replace step above.
            if (_prevGid19 != GID_19)
            {
                // Nothing to drop for an empty slot.
                if (_prevGid19 > 0)
                {
                    if (_numericPoints.Contains(_prevGid19))
                    {
                        // Removed from the numeric list.
                        _numericPoints.Remove(_prevGid19);
                    }
                    else if (_stringPoints.Contains(_prevGid19))
                    {
                        // Removed from the string list.
                        _stringPoints.Remove(_prevGid19);
                    }
                }
                // Slot 19 remembers GID_19.
                _prevGid19 = GID_19;
            }
        }

        //Adds point 20
        private async void ExecuteAddPoint_20()
        {
            // Slot 20 Add, same flow as slot 1.
            var dataType = ObjectType.None;

            // Non-positive GID_20 only clears.
            if (GID_20 > 0)
            {
                // Analog lookup first.
                Value20 = _deviceDataService.GetAnalogObj(GID_20.ToString());
                if (Value20 == null)
                {
                    Value20 = _deviceDataService.GetMultistateObj(GID_20.ToString());
                    if (Value20 == null)
                    {
                        Value20 = _deviceDataService.GetStringObj(GID_20.ToString());
                        if (Value20 == null)
                        {
                            // Unknown GID_20: alert.
                            ShowGIDNotFoundAlert(GID_20);

                        }
                        else if (!_stringPoints.Contains(GID_20))
                        {
                            // String point.
                            _stringPoints.Add(GID_20);
                            dataType = ObjectType.String;
                        }
                    }
                    else if (!_numericPoints.Contains(GID_20))
                    {
                        // Multistate point.
                        _numericPoints.Add(GID_20);
                        dataType = ObjectType.Multistate;
                    }
                }
                else if (!_numericPoints.Contains(GID_20))
                {
                    // Analog point.
                    _numericPoints.Add(GID_20);
                    dataType = ObjectType.Analog;
                }

                
                // Found objects only.
                if (Value20 is not null)
                {
                    
                    // Replace at the old index or append.
                    if (!Utilities.GIDforTester.Contains(GID_20))
                    {
                        if (_prevGid20 != GID_20 && Utilities.GIDforTester.Contains(_prevGid20))
                        {
                            var listIndex = Utilities.GIDforTester.IndexOf(_prevGid20);
                            Utilities.GIDforTester.RemoveAt(listIndex);
                            Utilities.GIDforTester.Insert(listIndex, GID_20);
                        }
                        else
                        {
                            // Append.
                            Utilities.GIDforTester.Add(GID_20);
                        }
                    }
                        
                    // No read while polling runs.
                    if (pollingTimer is not null)
                    {
                        if (!pollingTimer.IsEnabled)
                        {
                            if (dataType == ObjectType.String)
                            {
                                int numericCount = _numericPoints.Count == 0 ? 0 : 1;
                                // Round size minus one.
                                _readCount = numericCount + (_stringPoints.Count-1);
                                // Alarm string check.
                                if (GID_20 == _actvAlarmsGID)
                                {
                                    int activeAlarmCount = int.Parse(_deviceDataService.GetAnalogPV(_alarmGID.ToString()));
                                    if (activeAlarmCount > 0)
                                    {
                                        await _usbSerialComms.GetGIDAsync(GID_20, 1, GetType().Name);
                                    }
                                    else
                                    {
                                        await _usbSerialComms.GetGIDAsync(GID_20, 0, GetType().Name);
                                    }
                                }
                                else
                                {
                                    await _usbSerialComms.GetGIDAsync(GID_20, 0, GetType().Name);
                                }
                            }
                            else if (dataType == ObjectType.Analog || dataType == ObjectType.Multistate)
                            {
                                // Numeric read of GID_20.
                                await _usbSerialComms.ReadNumericValueAsync(new int[] { GID_20 }, false,
                                    GetType().Name);
                            }
                        }
                    }
                    
                    ((DelegateCommand)WritePoint_20).RaiseCanExecuteChanged();
                }
            }
            else
            {
                // Empty slot 20.
                Value20 = null;
            }
            
            ((DelegateCommand)ClearAddresses).RaiseCanExecuteChanged();
            ((DelegateCommand)ExportAddresses).RaiseCanExecuteChanged();
            // After the awaits. Here the old GID leaves the local lists only; the shared list
            // changes only through the replace step above.
            if (_prevGid20 != GID_20)
            {
                // Empty before: nothing to drop.
                if (_prevGid20 > 0)
                {
                    if (_numericPoints.Contains(_prevGid20))
                    {
                        // Removed from the numeric list.
                        _numericPoints.Remove(_prevGid20);
                    }
                    else if (_stringPoints.Contains(_prevGid20))
                    {
                        // Removed from the string list.
                        _stringPoints.Remove(_prevGid20);
                    }
                }
                // Previous GID updated.
                _prevGid20 = GID_20;
            }
        }
        #endregion

        #region Write button commands
        /// <summary>
        /// Write is allowed for any positive GID, even one not yet added; ExecuteWritePoint then
        /// catches the missing or stale object.
        /// </summary>
        private bool CanExecuteWritePoint_1()
        {
            return GID_1 > 0;
        }
        /// <summary>
        /// Shared by all twenty write commands. It stops polling and never restarts it itself; the
        /// caller and OnWriteDone do that.
        /// </summary>
        private async void ExecuteWritePoint(object Value, int GID, string WriteValue) 
        {
            pollingTimer.Stop();
            await Task.Delay(500);

            // Direct cast: Value holds a DataObj subtype or null, and null passes the cast and is
            // caught just below.
            DataObj val = (DataObj)Value;
            
            string id = GID.ToString();
            // The Address must equal the current GID as text, which catches a slot whose GID was
            // retyped without Add. Example: Value1 was found for 120 and GID_1 now reads 121. The
            // alert asks for Add on 121 and nothing is written.
            if (val is null || val.Address != id)
            {
                _messageDialogService.ShowAlertDialog($"Please click the add button for GID {GID}", "GID Not Added", MessageIcon.Warning);
            }
            else
            {
                // The branch is chosen by the runtime type name. An object of any other type falls
                // through and writes nothing.
                if (Value.GetType().Name.Equals("StringObj"))
                {
                    // The new text is stored in the device data first, then SetGIDAsync is called
                    // for the GID as a string point; no length or content check is made.
                    _deviceDataService.UpdateValue(id, WriteValue, ObjectType.String);
                    await _usbSerialComms.SetGIDAsync(GID, ObjectType.String, GetType().Name);
                }
                else if (Value.GetType().Name is "AnalogObj")
                {
                    bool validValue = false;
                    bool outOfRange = false;
                    AnalogObj analogPoint = (AnalogObj)val;
                    // The number format comes from the device data for this GID, not from the
                    // object.
                    DataTypes dataType = _deviceDataService.GetAnalogDataType(id);
                    switch (dataType)
                    {
                        case DataTypes.Float:
                            // A failed parse leaves validValue false, and the invalid-value alert
                            // below is shown.
                            validValue = float.TryParse(WriteValue, out var floatValue);
                            if (validValue)
                            {
                                // A value outside MinValue to MaxValue is still accepted when it
                                // equals DefaultValue. Example: with Min 0, Max 100 and Default
                                // -1, 150 is rejected as out of range, while -1 and 100 are
                                // written.
                                if (float.Parse(WriteValue) > float.Parse(analogPoint.MaxValue) ||
                                    float.Parse(WriteValue) < float.Parse(analogPoint.MinValue))
                                {
                                    if (float.Parse(WriteValue) != float.Parse(analogPoint.DefaultValue))
                                    {
                                        outOfRange = true;
                                    }
                                }
                            }
                            if (validValue && !outOfRange)
                            {
                                // Stores floatValue.ToString(), the parsed value's own text, not
                                // the raw input. For example, " 2.50" is stored as "2.5" in a
                                // culture that uses a point as decimal separator.
                                _deviceDataService.UpdateValue(id, floatValue.ToString(), ObjectType.Analog);
                                await _usbSerialComms.WriteNumericValueAsync(new int[] { GID },
                                    GetType().Name, false);
                            }
                            break;

                        case DataTypes.Int:
                            // A decimal such as "2.5" fails int.TryParse and is reported invalid.
                            validValue = int.TryParse(WriteValue, out var intValue);
                            if (validValue)
                            {
                                if (int.Parse(WriteValue) > int.Parse(analogPoint.MaxValue) ||
                                    int.Parse(WriteValue) < int.Parse(analogPoint.MinValue))
                                {
                                    if (int.Parse(WriteValue) != int.Parse(analogPoint.DefaultValue))
                                    {
                                        outOfRange = true;
                                    }
                                }
                            }
                            if (validValue && !outOfRange)
                            {
                                // The re-formatted integer is stored, so input such as " 7"
                                // becomes "7".
                                _deviceDataService.UpdateValue(id, intValue.ToString(), ObjectType.Analog);
                                await _usbSerialComms.WriteNumericValueAsync(new int[] { GID },
                                    GetType().Name, false);
                            }
                            break;

                        case DataTypes.Uint:
                            // A minus sign fails uint.TryParse, so negative input is reported
                            // invalid, not out of range.
                            validValue = uint.TryParse(WriteValue, out var uintValue);
                            if (validValue)
                            {
                                if (uint.Parse(WriteValue) > uint.Parse(analogPoint.MaxValue) ||
                                    uint.Parse(WriteValue) < uint.Parse(analogPoint.MinValue))
                                {
                                    if (uint.Parse(WriteValue) != uint.Parse(analogPoint.DefaultValue))
                                    {
                                        outOfRange = true;
                                    }
                                }
                            }
                            if (validValue && !outOfRange)
                            {
                                _deviceDataService.UpdateValue(id, uintValue.ToString(), ObjectType.Analog);
                                await _usbSerialComms.WriteNumericValueAsync(new int[] { GID },
                                    GetType().Name, false);
                            }
                            break;

                        // Any other data type leaves validValue false, so the invalid-value alert
                        // is shown and nothing is written.
                        default:
                            break;
                    }
                    // At most one alert: invalid takes precedence over out of range.
                    if (!validValue)
                    {
                        _messageDialogService.ShowAlertDialog($"Write value entered for GID {GID} was invalid", "Invalid Value", MessageIcon.Warning);
                    }
                    else if (outOfRange) 
                    {
                        _messageDialogService.ShowAlertDialog($"Write value entered for GID {GID} was out of range", "Out of Range", MessageIcon.Warning);
                    }
                }
                else if (Value.GetType().Name is "MultistateObj")
                {
                    // Any value that parses as uint is accepted; multistate writes get no range
                    // check here.
                    if (uint.TryParse(WriteValue, out var newValue))
                    {
                        _deviceDataService.UpdateValue(id, newValue.ToString(), ObjectType.Multistate);
                        await _usbSerialComms.WriteNumericValueAsync(new int[] { GID },
                            GetType().Name, false);
                    }
                    else
                    {
                        _messageDialogService.ShowAlertDialog($"Write value entered for {GID} was invalid", "Invalid Value", MessageIcon.Warning);
                    }
                }
            }
        }
        /// <summary>
        /// ExecuteWritePoint is async void, so it returns at its own first await and Start runs
        /// while that write is still waiting. OnWriteDone starts the timer again after the device
        /// reports the write done.
        /// </summary>
        private async void ExecuteWritePoint_1()
        {
            pollingTimer.Stop();
            await Task.Delay(500);
            ExecuteWritePoint(Value1, GID_1, WriteValue1);            
            pollingTimer.Start();
        }

        /// <summary>
        /// Slot 2 write: enabled for any positive GID_2.
        /// </summary>
        private bool CanExecuteWritePoint_2()
        {
            return GID_2 > 0;
        }
        /// <summary>
        /// Same stop, wait and call sequence as slot 1, with slot 2's value, GID and text.
        /// </summary>
        private async void ExecuteWritePoint_2()
        {
            pollingTimer.Stop();
            await Task.Delay(500);
            ExecuteWritePoint(Value2, GID_2, WriteValue2);
            pollingTimer.Start();

        }

        private bool CanExecuteWritePoint_3()
        {
            // Slot 3 write gate.
            return GID_3 > 0;
        }
        private async void ExecuteWritePoint_3()
        {
            // Stops polling before the shared write method stops it again.
            pollingTimer.Stop();
            await Task.Delay(500);
            ExecuteWritePoint(Value3, GID_3, WriteValue3);
            pollingTimer.Start();
        }

        private bool CanExecuteWritePoint_4()
        {
            // Slot 4 write gate.
            return GID_4 > 0;
        }
        private async void ExecuteWritePoint_4()
        {
            pollingTimer.Stop();
            await Task.Delay(500);
            // The inner call is not awaited; the timer restarts below right after it yields.
            ExecuteWritePoint(Value4, GID_4, WriteValue4);
            pollingTimer.Start();
        }

        private bool CanExecuteWritePoint_5()
        {
            // Slot 5 write gate.
            return GID_5 > 0;
        }
        private async void ExecuteWritePoint_5()
        {
            pollingTimer.Stop();
            await Task.Delay(500);
            // Passes slot 5's current object, GID and text.
            ExecuteWritePoint(Value5, GID_5, WriteValue5);
            pollingTimer.Start();
        }

        private bool CanExecuteWritePoint_6()
        {
            // Slot 6 write gate.
            return GID_6 > 0;
        }
        private async void ExecuteWritePoint_6()
        {
            pollingTimer.Stop();
            await Task.Delay(500);
            // Same sequence as slot 1.
            ExecuteWritePoint(Value6, GID_6, WriteValue6);
            pollingTimer.Start();
        }

        private bool CanExecuteWritePoint_7()
        {
            // Slot 7 write gate.
            return GID_7 > 0;
        }
        private async void ExecuteWritePoint_7()
        {
            pollingTimer.Stop();
            await Task.Delay(500);
            // Passes slot 7's current object, GID and text.
            ExecuteWritePoint(Value7, GID_7, WriteValue7);
            pollingTimer.Start();
        }

        private bool CanExecuteWritePoint_8()
        {
            // Slot 8 write gate.
            return GID_8 > 0;
        }
        private async void ExecuteWritePoint_8()
        {
            pollingTimer.Stop();
            await Task.Delay(500);
            // Same sequence as slot 1.
            ExecuteWritePoint(Value8, GID_8, WriteValue8);
            pollingTimer.Start();
        }

        private bool CanExecuteWritePoint_9()
        {
            // Slot 9 write gate.
            return GID_9 > 0;
        }
        private async void ExecuteWritePoint_9()
        {
            pollingTimer.Stop();
            await Task.Delay(500);
            // Passes slot 9's current object, GID and text.
            ExecuteWritePoint(Value9, GID_9, WriteValue9);
            pollingTimer.Start();
        }

        private bool CanExecuteWritePoint_10()
        {
            // Slot 10 write gate.
            return GID_10 > 0;
        }
        private async void ExecuteWritePoint_10()
        {
            pollingTimer.Stop();
            await Task.Delay(500);
            // Same sequence as slot 1.
            ExecuteWritePoint(Value10, GID_10, WriteValue10);
            pollingTimer.Start();
        }

        private bool CanExecuteWritePoint_11()
        {
            // Slot 11 write gate.
            return GID_11 > 0;
        }
        private async void ExecuteWritePoint_11()
        {
            pollingTimer.Stop();
            await Task.Delay(500);
            // Passes slot 11's current object, GID and text.
            ExecuteWritePoint(Value11, GID_11, WriteValue11);
            pollingTimer.Start();
        }

        private bool CanExecuteWritePoint_12()
        {
            // Slot 12 write gate.
            return GID_12 > 0;
        }
        private async void ExecuteWritePoint_12()
        {
            pollingTimer.Stop();
            await Task.Delay(500);
            // Same sequence as slot 1.
            ExecuteWritePoint(Value12, GID_12, WriteValue12);
            pollingTimer.Start();
        }

        private bool CanExecuteWritePoint_13()
        {
            // Slot 13 write gate.
            return GID_13 > 0;
        }
        private async void ExecuteWritePoint_13()
        {
            pollingTimer.Stop();
            await Task.Delay(500);
            // Passes slot 13's current object, GID and text.
            ExecuteWritePoint(Value13, GID_13, WriteValue13);
            pollingTimer.Start();
        }

        private bool CanExecuteWritePoint_14()
        {
            // Slot 14 write gate.
            return GID_14 > 0;
        }
        private async void ExecuteWritePoint_14()
        {
            pollingTimer.Stop();
            await Task.Delay(500);
            // Same sequence as slot 1.
            ExecuteWritePoint(Value14, GID_14, WriteValue14);
            pollingTimer.Start();
        }

        private bool CanExecuteWritePoint_15()
        {
            // Slot 15 write gate.
            return GID_15 > 0;
        }
        private async void ExecuteWritePoint_15()
        {
            pollingTimer.Stop();
            await Task.Delay(500);
            // Passes slot 15's current object, GID and text.
            ExecuteWritePoint(Value15, GID_15, WriteValue15);
            pollingTimer.Start();
        }

        private bool CanExecuteWritePoint_16()
        {
            // Slot 16 write gate.
            return GID_16 > 0;
        }
        private async void ExecuteWritePoint_16()
        {
            pollingTimer.Stop();
            await Task.Delay(500);
            // Same sequence as slot 1.
            ExecuteWritePoint(Value16, GID_16, WriteValue16);
            pollingTimer.Start();
        }

        private bool CanExecuteWritePoint_17()
        {
            // Slot 17 write gate.
            return GID_17 > 0;
        }
        private async void ExecuteWritePoint_17()
        {
            pollingTimer.Stop();
            await Task.Delay(500);
            // Passes slot 17's current object, GID and text.
            ExecuteWritePoint(Value17, GID_17, WriteValue17);
            pollingTimer.Start();
        }

        private bool CanExecuteWritePoint_18()
        {
            // Slot 18 write gate.
            return GID_18 > 0;
        }
        private async void ExecuteWritePoint_18()
        {
            pollingTimer.Stop();
            await Task.Delay(500);
            // Same sequence as slot 1.
            ExecuteWritePoint(Value18, GID_18, WriteValue18);
            pollingTimer.Start();
        }

        private bool CanExecuteWritePoint_19()
        {
            // Slot 19 write gate.
            return GID_19 > 0;
        }
        private async void ExecuteWritePoint_19()
        {
            pollingTimer.Stop();
            await Task.Delay(500);
            // Passes slot 19's current object, GID and text.
            ExecuteWritePoint(Value19, GID_19, WriteValue19);
            pollingTimer.Start();
        }

        private bool CanExecuteWritePoint_20()
        {
            // Slot 20 write gate.
            return GID_20 > 0;
        }
        private async void ExecuteWritePoint_20()
        {
            pollingTimer.Stop();
            await Task.Delay(500);
            // Same sequence as slot 1.
            ExecuteWritePoint(Value20, GID_20, WriteValue20);
            pollingTimer.Start();
        }
        #endregion

        #region Exporting and importing
        private async void ExportToFile()
        {
            // An empty name from the save dialog skips the export.
            string fileName = _messageDialogService.ShowSaveFile("File to Save Configuration", "csv", "Text files (*.csv)|*.csv", "");

            if (fileName != "")
            {
                await ExportData(fileName);
            }
        }

        /// <summary>
        /// Writes one ID per line, all numeric points first, then all string points. On reload the
        /// slots follow this order, not the order they were added in.
        /// </summary>
        private async Task ExportData(string fileName)
        {
            // StreamWriter(path) overwrites an existing file rather than appending.
            using (StreamWriter sw = new(fileName))
            {
                // Empty lists write nothing, so a tester with no points would give an empty file;
                // the Export command is disabled then.
                if (_numericPoints.Count > 0)
                {
                    foreach (var point in _numericPoints)
                    {
                        await sw.WriteLineAsync(point.ToString());
                    }
                }

                if (_stringPoints.Count > 0)
                {
                    foreach (var point in _stringPoints)
                    {
                        await sw.WriteLineAsync(point.ToString());
                    }
                }

                sw.Close();
            }
        }

        private async Task ImportFromFile()
        {
            string fileName = _messageDialogService.ShowOpenFile("File to Import", "Text files (*.csv)|*.csv");
            int count = 0;
            // IsFileOpen is checked before anything is cleared, so a locked file leaves the
            // current slots intact.
            if (fileName != "" && !Utilities.IsFileOpen(fileName))
            {
                //Clear all points currently in GID tester
                ExecuteClearAddressesImport();
                
                // Slots and both local lists are already empty here, so each Add appends to the
                // shared list in file order.
                using (StreamReader sr = new(fileName))
                {
                    while (!sr.EndOfStream)
                    {
                        // Read line by line until the end of the stream, so a file of any length
                        // is read through.
                        string line = await sr.ReadLineAsync();
                        //Add each Gid to tester
                        // A blank or non-numeric line reads as 0 and, like a 0 line, leaves its
                        // slot empty.
                        int.TryParse(line, out int gid);

                        // count rises for every line, blank ones included, so slot positions stay
                        // aligned with line positions.
                        switch (count)
                        {
                            case 0:
                                GID_1 = gid;
                                // Add is not awaited; the next line may be read while this Add
                                // still waits on its serial request.
                                ExecuteAddPoint_1();
                                break;

                            case 1:
                                GID_2 = gid;
                                ExecuteAddPoint_2();
                                break;

                            case 2:
                                GID_3 = gid;
                                ExecuteAddPoint_3();
                                break;

                            case 3:
                                GID_4 = gid;
                                ExecuteAddPoint_4();
                                break;

                            case 4:
                                GID_5 = gid;
                                ExecuteAddPoint_5();
                                break;

                            case 5:
                                GID_6 = gid;
                                ExecuteAddPoint_6();
                                break;

                            case 6:
                                GID_7 = gid;
                                ExecuteAddPoint_7();
                                break;

                            case 7:
                                GID_8 = gid;
                                ExecuteAddPoint_8();
                                break;

                            case 8:
                                GID_9 = gid;
                                ExecuteAddPoint_9();
                                break;

                            case 9:
                                GID_10 = gid;
                                ExecuteAddPoint_10();
                                break;

                            case 10:
                                GID_11 = gid;
                                ExecuteAddPoint_11();
                                break;

                            case 11:
                                GID_12 = gid;
                                ExecuteAddPoint_12();
                                break;

                            case 12:
                                GID_13 = gid;
                                ExecuteAddPoint_13();
                                break;

                            case 13:
                                GID_14 = gid;
                                ExecuteAddPoint_14();
                                break;

                            case 14:
                                GID_15 = gid;
                                ExecuteAddPoint_15();
                                break;

                            case 15:
                                GID_16 = gid;
                                ExecuteAddPoint_16();
                                break;

                            case 16:
                                GID_17 = gid;
                                ExecuteAddPoint_17();
                                break;

                            case 17:
                                GID_18 = gid;
                                ExecuteAddPoint_18();
                                break;

                            case 18:
                                GID_19 = gid;
                                ExecuteAddPoint_19();
                                break;

                            case 19:
                                GID_20 = gid;
                                ExecuteAddPoint_20();
                                break;

                            // Lines after the twentieth are read but not placed.
                            default:
                                break;
                        }

                        count++;
                    }

                    sr.Close();
                }
            }
            else if (fileName != "")
            {
                // Shown only when a file was chosen but is in use.
                _messageDialogService.ShowAlertDialog($"Was unable to import GID because {fileName} is being accessed by another program.", "File Error", MessageIcon.Error);
            }
        }

        #endregion

        #region Private methods
        /// <summary>
        /// One polling round. The timer stops first, so a round never overlaps the next tick, and
        /// OnReadDone starts it again after the round's last reply. Example: 3 string points and 2
        /// numeric points set _readCount to 1 + (3 - 1) = 3. Four replies come back, three strings
        /// and one numeric batch, and the fourth finds the count at 0.
        /// </summary>
        private async void OnTimerTick(object sender, EventArgs e)
        {
            // A tick with no sender does nothing, not even stop the timer.
            if (sender is not null)
            {
                
                pollingTimer.Stop();
                int numericCount = _numericPoints.Count == 0 ? 0 : 1;
                // With no points at all, the count becomes -1, no request is sent and the timer
                // stays stopped until something restarts it.
                _readCount = numericCount + (_stringPoints.Count-1);
                if (_stringPoints.Count > 0)
                {
                    // String points are fetched one at a time and each call is awaited before the
                    // next. The numeric batch is sent after them. The loop runs over a copy, so an
                    // Add or Clear during the round changes the list only for the next tick.
                    foreach (var point in _stringPoints.ToArray())
                    {
                        if (point == _actvAlarmsGID)
                        {                                
                            // int.Parse throws if the stored value is not a whole-number string.
                            int activeAlarmCount = int.Parse(_deviceDataService.GetAnalogPV(_alarmGID.ToString()));
                            if (activeAlarmCount > 0)
                            {
                                await _usbSerialComms.GetGIDAsync(point, 1, GetType().Name);
                            }
                            else
                            {
                                await _usbSerialComms.GetGIDAsync(point, 0, GetType().Name);
                            }
                        }
                        else
                        {
                            await _usbSerialComms.GetGIDAsync(point, 0, GetType().Name);
                        }
                        
                    }
                }
                // Numeric points go as one batch after the strings. With none held, only string
                // replies count; for example, 2 strings give _readCount = 0 + 1 = 1 for two
                // replies.
                if (_numericPoints.Count > 0)
                {
                    
                    await _usbSerialComms.ReadNumericValueAsync(_numericPoints.ToArray(), false, GetType().Name);
                }

            }
        }

        /// <summary>
        /// Removes a GID by data object: objType must name an ObjectType member, or Enum.Parse
        /// throws. The object's Address text is parsed to an int and removed from _numericPoints
        /// and the shared list; _stringPoints is not touched, even for ObjectType.String.
        /// </summary>
        private void RemoveFromList(string objType, object obj)
        {
            var type = Enum.Parse(typeof(ObjectType), objType);
            int intAddr;
            if (type is ObjectType objectType)
            {
                switch (objectType)
                {
                    case ObjectType.Analog:
                        // The cast must match the named type, or it throws.
                        intAddr = int.Parse(((AnalogObj)obj).Address);
                        break;

                    case ObjectType.Multistate:
                        intAddr = int.Parse(((MultistateObj)obj).Address);
                        break;

                    case ObjectType.String:
                        intAddr = int.Parse(((StringObj)obj).Address);
                        break;

                    default:
                        // Any other member, such as None, is read as an AnalogObj.
                        intAddr = int.Parse(((AnalogObj)obj).Address);
                        break;
                }
            }
            else
            {
                intAddr = int.Parse(((AnalogObj)obj).Address);
            }
            // Remove is a no-op when the GID is absent.
            _numericPoints.Remove(intAddr);
            Utilities.GIDforTester.Remove(intAddr);
            
        }
        #endregion

        #region IDisposable
        /// <summary>
        /// Stops polling and removes all five subscriptions made in the constructor. The static GID
        /// list is kept, so the next instance restores the same slots.
        /// </summary>
        public void Dispose()
        {
            if (pollingTimer is not null)
            {
                pollingTimer.Stop();
            }

            // Each handler is removed from the same event it was subscribed to.
            _eventAggregator.GetEvent<ReadDone>().Unsubscribe(OnReadDone);
            _eventAggregator.GetEvent<DeviceVerified>().Unsubscribe(OnConnected);
            _eventAggregator.GetEvent<DisconnectEvent>().Unsubscribe(OnDisconnect);
            _eventAggregator.GetEvent<PortSelectedEvent>().Unsubscribe(OnSelectedPortChanged);
            _eventAggregator.GetEvent<WriteDone>().Unsubscribe(OnWriteDone);
        } 
        #endregion

        #region Private Members
        /// <summary>
        /// Backing fields for Value1 to Value20, each a looked-up data object or null.
        /// </summary>
        private object _value1;
        private object _value2;
        private object _value3;
        private object _value4;
        private object _value5;
        private object _value6;
        private object _value7;
        private object _value8;
        private object _value9;
        private object _value10;
        private object _value11;
        private object _value12;
        private object _value13;
        private object _value14;
        private object _value15;
        private object _value16;
        private object _value17;
        private object _value18;
        private object _value19;
        private object _value20;
        /// <summary>
        /// Backing fields for GID_1 to GID_20; 0 marks an empty slot.
        /// </summary>
        private int _gid1, _gid2, _gid3, _gid4, _gid5, _gid6, _gid7, _gid8, _gid9, _gid10;
        private int _gid11, _gid12, _gid13, _gid14, _gid15, _gid16, _gid17, _gid18, _gid19, _gid20;
        /// <summary>
        /// Backing fields for the write texts, null until first set and emptied when a slot is
        /// cleared.
        /// </summary>
        private string _writeValue1, _writeValue2, _writeValue3, _writeValue4, 
            _writeValue5, _writeValue6, _writeValue7, _writeValue8, _writeValue9, _writeValue10;
        private string _writeValue11, _writeValue12, _writeValue13, _writeValue14, _writeValue15,
            _writeValue16, _writeValue17, _writeValue18, _writeValue19, _writeValue20;

        /// <summary>
        /// Created once in the constructor, before the restore loop can use it; no code here
        /// assigns it again.
        /// </summary>
        private DispatcherTimer pollingTimer; 
        #endregion
    }
}
#pragma warning restore CA1416
