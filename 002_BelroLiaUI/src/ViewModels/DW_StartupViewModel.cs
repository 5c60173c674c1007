/*
 * Runs a manual test screen that overrides a controller's outputs over a USB serial link. The
 * constructor turns three point-name lists into gids and binds cached point objects to properties.
 * When a device is connected it then reads the one-time configuration points, followed by the
 * status points. The first ReadDone tagged for this screen maps each binary output's configuration
 * to an override gid and writes an initial override set in one batch. Later replies restart a
 * one-second timer whose tick issues the next status read, and refresh the bound override states
 * and switchable analog inputs. Commands toggle single overrides or write slider values, and
 * Dispose writes the resets.
 */
using BelroLia.Model.DataObjects;
using BelroLia.UI.Communications.Serial.UsbSerial;
using BelroLia.UI.DataServices;
using BelroLia.UI.Event;
using BelroLia.UI.UtilityFunctions;
using BelroLia.UI.Views.Services;
using NLog;
using Prism.Commands;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;

namespace BelroLia.UI.ViewModels
{
    /// <summary>
    /// Implements IDisposable so the owning view can undo the screen's overrides when it closes.
    /// The constructor makes four event subscriptions, and Dispose removes each of them.
    /// </summary>
    public class DW_StartupViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        /// Serial link used for every read and write in this class. Each request passes this class
        /// name, and OnReadDone compares that name with the event to pick out replies meant for
        /// this screen.
        /// </summary>
        private readonly UsbSerialComms _usbSerialComms;
        /// <summary>
        /// Override point names kept in a fixed order. LoadOverrideData picks an override gid by a
        /// binary output's configuration value minus one, so position matters. A configuration
        /// value of 1 selects index 0 of the list built from these names, so reordering or
        /// inserting entries changes which override each output drives.
        /// </summary>
        private readonly List<string> _boConfigOvrd = new List<string>()
        {
            "FANOUTOVRD",
            "COMP1HEATOVRD",
            "BO3_OVRD",
            "REVERSINGVALVEOVRD",
            "FAULTOUTOVRD",
            "ENERGYRECOVERYOVRD",
            "OAD_OVRD",
            "PUMPOVRD",
            "COMP1LOW",
            "COMP1HIGH",
            "COMP2LOW",
            "COMP2HIGH",
            "PREHEATSTAGEOVRD",
            "ECMENABLEOVRD",
            "BO14_OVRD"
        };
        /// <summary>
        /// Gids built from _boConfigOvrd. LoadOverrideData only indexes into this list; it is never
        /// sent as a batch read.
        /// </summary>
        private List<int> _boConfigToOvrdGid;
        /// <summary>
        /// Points read once, when the screen opens connected or when a device is verified. They are
        /// the network application mode, the fourteen binary output configurations and three analog
        /// input configurations. Their values decide which overrides are mapped and which source
        /// point feeds AnalogInput4, 14 and 16.
        /// </summary>
        private readonly List<string> _gidListToRead = new List<string>()
        {
            "NETWORKAPPLICATIONMODE",
            "BO1_CONFIG",
            "BO2_CONFIG",
            "BO3_CONFIG",
            "BO4_CONFIG",
            "BO5_CONFIG",
            "BO6_CONFIG",
            "BO7_CONFIG",
            "BO8_CONFIG",
            "BO9_CONFIG",
            "BO10_CONFIG",
            "BO11_CONFIG",
            "BO12_CONFIG",
            "BO13_CONFIG",
            "BO14_CONFIG",
            "ANALOGIN14_CONFIG",
            "ANALOGIN16_CONFIG",
            "ANALOGIN4_CONFIG"
        };
        /// <summary>
        /// Gid array for the one-time read. The constructor and OnConnected each send it as a
        /// single request.
        /// </summary>
        private List<int> _gidPointsToReadOnce;
        /// <summary>
        /// Points included in every polled read. The list holds every source that
        /// UpdateConfiguredAnalogInputs can switch AnalogInput4, 14 and 16 to, the three slider
        /// overrides, and KEYPADUNITCMD, which ResetSysCommand inspects on close. None of the names
        /// in _boConfigOvrd appear here.
        /// </summary>
        private readonly List<string> _statusPoints = new List<string>()
        {
            "DAT",
            "DRT",
            "OAT",
            "EWT",
            "SPACETEMPTENANTOVRD",
            "LCT",
            "SRT",
            "CONDENSATEOVERFLOWCOUNTS",
            "OAH",
            "PTS",
            "PTD",
            "SETPOINTADJUST",
            "ROOMSENSORSYSTEMMODECOUNTS",
            "ROOMSENSORFANSPDCOUNTS",
            "ANALOGIN4",
            "ANALOGIN14",
            "CO2",
            "DSP",
            "BSP",
            "OAFLOW",
            "ANALOGIN16",
            "LINEVOLTAGE",
            "AIRESET",
            "DATRESET",
            "LWT",
            "EEV",
            "IAH",
            "BO1",
            "BO2",
            "BO3",
            "BO4",
            "BO5",
            "BO6",
            "BO7",
            "BO8",
            "BO9",
            "BO10",
            "BO11",
            "BO12",
            "BO13",
            "BO14",
            "ECMSUPPLYFANOVRD",
            "PREHEATOVRD",
            "HGR_OVRD",
            "KEYPADUNITCMD"
        };
        /// <summary>
        /// Gid array for the polled read. It is sent by the constructor, by OnConnected on first
        /// load and by every timer tick.
        /// </summary>
        private List<int> _statusGids;
        /// <summary>
        /// Set by the first ReadDone tagged for this screen and cleared in Dispose. While it is
        /// false, OnReadDone neither restarts polling nor refreshes the overrides, and runs the
        /// one-time setup instead.
        /// </summary>
        private bool _viewLoaded;
        /// <summary>
        /// Network application mode captured once on first load, before SetOverrideAtStart replaces
        /// it, so that ResetOverrides can write it back. It stays null if the screen never
        /// completes a first load.
        /// </summary>
        private string _netApplicationMode;
        /// <summary>
        /// One-second timer whose only job is to start a status read. OnTimerTick stops it before
        /// each read, and only OnReadDone starts it again. The interval therefore counts from the
        /// end of one reply to the next read, not at a fixed rate.
        /// </summary>
        private DispatcherTimer pollingTimer;
        /// <summary>
        /// Public field rather than a property, so replacing it raises no change notification.
        /// LoadObjectData assigns it. Its PresentValue is set to 4 by SetOverrideAtStart and to the
        /// captured mode by ResetOverrides.
        /// </summary>
        public MultistateObj NetApplMode;
        private int _stageNumber;
        /// <summary>
        /// Nine entries, Off followed by Stage 1 to Stage 8, filled in the constructor. The
        /// StageNumber setter below raises PropertyChanged on every assignment, including one that
        /// repeats the current value.
        /// </summary>
        public ObservableCollection<string> StageNumberList { get; set; }
        /// <summary>
        /// Get and Set StageNumber value
        /// </summary>
        public int StageNumber
        {
            get { return _stageNumber; }
            set
            {
                _stageNumber = value;
                OnPropertyChanged(nameof(StageNumber));
            }
        }
        /// <summary>
        /// Override gid for each commandable binary output. Indices 0 to 7 belong to BO1 to BO8,
        /// index 8 to BO13 and index 9 to BO14. An entry of 0 means no override is mapped; the
        /// start and reset writes skip it and so does the refresh. LoadOverrideData fills the array
        /// on first load.
        /// </summary>
        int[] _overrideGids = new int[10];

        /// <summary>
        /// Last override values copied from the cache by UpdateOverrideStates, one for each entry
        /// of _overrideGids in the same order. They start at 0 until the first refresh after load.
        /// </summary>
        private int _bo1_Override;
        private int _bo2_Override;
        private int _bo3_Override;
        private int _bo4_Override;
        private int _bo5_Override;
        private int _bo6_Override;
        private int _bo7_Override;
        private int _bo8_Override;
        private int _bo13_Override;
        private int _bo14_Override;

        /// <summary>
        /// Bound override state of BO1. Like the other nine, its setter only stores the value and
        /// notifies; nothing is written to the device from here. Writes go through the BO commands.
        /// </summary>
        public int BO1_Override
        {
            get { return _bo1_Override; }
            set
            {
                _bo1_Override = value;
                OnPropertyChanged(nameof(BO1_Override));
            }
        }

        public int BO2_Override
        {
            get { return _bo2_Override; }
            set
            {
                _bo2_Override = value;
                OnPropertyChanged(nameof(BO2_Override));
            }
        }
        public int BO3_Override
        {
            get { return _bo3_Override; }
            set
            {
                _bo3_Override = value;
                OnPropertyChanged(nameof(BO3_Override));
            }
        }
        public int BO4_Override
        {
            get { return _bo4_Override; }
            set
            {
                _bo4_Override = value;
                OnPropertyChanged(nameof(BO4_Override));
            }
        }
        public int BO5_Override
        {
            get { return _bo5_Override; }
            set
            {
                _bo5_Override = value;
                OnPropertyChanged(nameof(BO5_Override));
            }
        }
        public int BO6_Override
        {
            get { return _bo6_Override; }
            set
            {
                _bo6_Override = value;
                OnPropertyChanged(nameof(BO6_Override));
            }
        }
        public int BO7_Override
        {
            get { return _bo7_Override; }
            set
            {
                _bo7_Override = value;
                OnPropertyChanged(nameof(BO7_Override));
            }
        }
        public int BO8_Override
        {
            get { return _bo8_Override; }
            set
            {
                _bo8_Override = value;
                OnPropertyChanged(nameof(BO8_Override));
            }
        }
        public int BO13_Override
        {
            get { return _bo13_Override; }
            set
            {
                _bo13_Override = value;
                OnPropertyChanged(nameof(BO13_Override));
            }
        }
        public int BO14_Override
        {
            get { return _bo14_Override; }
            set
            {
                _bo14_Override = value;
                OnPropertyChanged(nameof(BO14_Override));
            }
        }

        /// <summary>
        /// Binary output states, followed by their configuration objects. LoadObjectData sets each
        /// one to the object GetMultistateObj returns for its point. If the point is absent, it
        /// gets a fallback with value "0", a single "---" state and Visibility false.
        /// </summary>
        public MultistateObj BinaryOutput1 { get; set; }
        public MultistateObj BinaryOutput2 { get; set; }
        public MultistateObj BinaryOutput3 { get; set; }
        public MultistateObj BinaryOutput4 { get; set; }
        public MultistateObj BinaryOutput5 { get; set; }
        public MultistateObj BinaryOutput6 { get; set; }
        public MultistateObj BinaryOutput7 { get; set; }
        public MultistateObj BinaryOutput8 { get; set; }
        public MultistateObj BinaryOutput9 { get; set; }
        public MultistateObj BinaryOutput10 { get; set; }
        public MultistateObj BinaryOutput11 { get; set; }
        public MultistateObj BinaryOutput12 { get; set; }
        public MultistateObj BinaryOutput13 { get; set; }
        public MultistateObj BinaryOutput14 { get; set; }
        /// <summary>
        /// The BO command CanExecute methods read these PresentValues, and "0" disables the
        /// matching command. A fallback configuration therefore always leaves its output's toggle
        /// disabled.
        /// </summary>
        public MultistateObj BO1_Config { get; set; }
        public MultistateObj BO2_Config { get; set; }
        public MultistateObj BO3_Config { get; set; }
        public MultistateObj BO4_Config { get; set; }
        public MultistateObj BO5_Config { get; set; }
        public MultistateObj BO6_Config { get; set; }
        public MultistateObj BO7_Config { get; set; }
        public MultistateObj BO8_Config { get; set; }
        public MultistateObj BO9_Config { get; set; }
        public MultistateObj BO10_Config { get; set; }
        public MultistateObj BO11_Config { get; set; }
        public MultistateObj BO12_Config { get; set; }
        public MultistateObj BO13_Config { get; set; }
        public MultistateObj BO14_Config { get; set; }

        /// <summary>
        /// Analog points assigned once in LoadObjectData. These are auto-properties without change
        /// notification. AnalogInput4, 14 and 16 are the only analog inputs assigned anywhere else.
        /// </summary>
        public AnalogObj AnalogInput1 { get; set; }
        public AnalogObj AnalogInput2 { get; set; }
        public AnalogObj AnalogInput3 { get; set; }
        /// <summary>
        /// Backing field for AnalogInput4. AnalogInput4, AnalogInput14 and AnalogInput16 have
        /// notifying setters because UpdateConfiguredAnalogInputs replaces their objects after
        /// every refresh.
        /// </summary>
        private AnalogObj _analogInput4;
        public AnalogObj AnalogInput10 { get; set; }
        public AnalogObj AnalogInput5 { get; set; }
        public AnalogObj AnalogInput6 { get; set; }
        public AnalogObj AnalogInput7 { get; set; }
        public AnalogObj AnalogInput8 { get; set; }
        public AnalogObj AnalogInput9 { get; set; }
        public AnalogObj AnalogInput17 { get; set; }
        public AnalogObj AnalogOutput1 { get; set; }
        public AnalogObj AnalogInput4
        {
            get { return _analogInput4; }
            set
            {
                _analogInput4 = value;
                OnPropertyChanged(nameof(AnalogInput4));
            }
        }
        public AnalogObj AnalogInput11 { get; set; }
        public AnalogObj AnalogInput12 { get; set; }
        public AnalogObj AnalogInput15 { get; set; }
        private AnalogObj _analogInput16;
        public AnalogObj AnalogInput13 { get; set; }
        private AnalogObj _analogInput14;
        public AnalogObj AnalogInput16
        {
            get { return _analogInput16; }
            set
            {
                _analogInput16 = value;
                OnPropertyChanged(nameof(AnalogInput16));
            }
        }

        public AnalogObj AnalogInput14
        {
            get { return _analogInput14; }
            set
            {
                _analogInput14 = value;
                OnPropertyChanged(nameof(AnalogInput14));
            }
        }

        /// <summary>
        /// Configuration objects whose PresentValue is compared with indices into their own States
        /// lists. The match chooses which point backs AnalogInput4, 16 and 14.
        /// </summary>
        public MultistateObj AI4_Config { get; set; }
        public MultistateObj AI16_Config { get; set; }
        public MultistateObj AI14_Config { get; set; }
        /// <summary>
        /// Analog override points driven by the sliders. SetOverrideAtStart writes 0 to each and
        /// ResetOverrides writes 32767. An object whose Address is null is left out of both batched
        /// writes.
        /// </summary>
        public AnalogObj AO2_Override { get; set; }
        public AnalogObj AO4_Override { get; set; }
        public AnalogObj PWM1_Override { get; set; }
        /// <summary>
        /// The CanExecute methods of both compressor commands return false, so a bound control
        /// stays disabled.
        /// </summary>
        public ICommand TestCompressors { get; private set; }
        public ICommand StartCompTest { get; private set; }
        public ICommand BO1_Command { get; private set; }
        public ICommand BO2_Command { get; private set; }
        public ICommand BO3_Command { get; private set; }
        public ICommand BO4_Command { get; private set; }
        public ICommand BO5_Command { get; private set; }
        public ICommand BO6_Command { get; private set; }
        public ICommand BO7_Command { get; private set; }
        public ICommand BO8_Command { get; private set; }
        public ICommand BO13_Command { get; private set; }
        public ICommand BO14_Command { get; private set; }
        public ICommand AO2_SliderChanged { get; private set; }
        public ICommand AO3_SliderChanged { get; private set; }
        public ICommand AO4_SliderChanged { get; private set; }
        public ICommand PWM1_SliderChanged { get; private set; }
        /// <summary>
        /// Status view model chosen by device name in the constructor. It receives the same
        /// services, serial link and port as this view model.
        /// </summary>
        public BaseViewModel Dashboard { get; }
        /// <summary>
        /// Port used for the connection checks in OnReadDone and Dispose. It is set at construction
        /// and replaced on each PortSelectedEvent.
        /// </summary>
        public string PortNumber { get; set; }

        /// <summary>
        /// Order matters here. The point lists are built before LoadObjectData looks names up in
        /// _activePoints. LoadObjectData fills the object lists before SetObjectReadWriteVisibility
        /// uses them. The timer is created before the constructor's own read can produce a
        /// ReadDone.
        /// </summary>
        public DW_StartupViewModel(IDeviceDataService deviceDataService, ISerialCommsDataService serialCommsDataService, IMessageDialogService messageDialogService, IEventAggregator eventAggregator, UsbSerialComms serialPort, string portNumber)
            : base(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator)
        {
            _usbSerialComms = serialPort;
            PortNumber = portNumber;
            // Records this class name as the current screen in the shared Utilities state.
            Utilities.CurrentScreen = GetType().Name;
            

            // The device name decides which status view model backs Dashboard. DOAS_WSHP gets
            // DW_StatusViewModel, and every other name gets UV_StatusViewModel.
            if (_deviceDataService.GetDeviceName() == DeviceName.DOAS_WSHP)
            {
                Dashboard = new DW_StatusViewModel(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator, serialPort, portNumber);
            }
            else
            {
                Dashboard = new UV_StatusViewModel(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator, serialPort, portNumber);
            }
            StageNumberList = new ObservableCollection<string>()
            {
                "Off",
                "Stage 1",
                "Stage 2",
                "Stage 3",
                "Stage 4",
                "Stage 5",
                "Stage 6",
                "Stage 7",
                "Stage 8",
            };

            // Initiate subscription to events
            _eventAggregator.GetEvent<DeviceVerified>().Subscribe(OnConnected);
            // Handlers are attached before any read is requested, so the reply to the
            // constructor's read cannot be missed. OnReadDone tests pollingTimer for null because
            // a tagged ReadDone can arrive before the timer below exists.
            _eventAggregator.GetEvent<PortSelectedEvent>().Subscribe(OnSelectedPortChanged);
            _eventAggregator.GetEvent<ReadDone>().Subscribe(OnReadDone);
            _eventAggregator.GetEvent<DisconnectEvent>().Subscribe(OnDisconnected);

            // Each BO command toggles one entry of _overrideGids. Its CanExecute reads the
            // matching configuration object, so RaiseOverrideCanExecuteChanged has to run after
            // that value is loaded for the button state to follow it.
            BO1_Command = new DelegateCommand(ExecuteBO1_Override, CanExecuteBO1_Override);
            BO2_Command = new DelegateCommand(ExecuteBO2_Override, CanExecuteBO2_Override);
            BO3_Command = new DelegateCommand(ExecuteBO3_Override, CanExecuteBO3_Override);
            BO4_Command = new DelegateCommand(ExecuteBO4_Override, CanExecuteBO4_Override);
            BO5_Command = new DelegateCommand(ExecuteBO5_Override, CanExecuteBO5_Override);
            BO6_Command = new DelegateCommand(ExecuteBO6_Override, CanExecuteBO6_Override);
            BO7_Command = new DelegateCommand(ExecuteBO7_Override, CanExecuteBO7_Override);
            BO8_Command = new DelegateCommand(ExecuteBO8_Override, CanExecuteBO8_Override);
            BO13_Command = new DelegateCommand(ExecuteBO13_Override, CanExecuteBO13_Override);
            BO14_Command = new DelegateCommand(ExecuteBO14_Override, CanExecuteBO14_Override);
            // Both compressor commands are wired to handlers that only await a one-millisecond
            // delay.
            TestCompressors = new DelegateCommand(ExecuteCompStageOverride, CanExecuteCompStageOverride);
            StartCompTest = new DelegateCommand(ExecuteCompTest, CanExecuteCompTest);
            // Each slider command receives the slider value as an object and writes it to one
            // analog override.
            AO2_SliderChanged = new DelegateCommand<object>(OnAnalogOut2Changed);
            AO4_SliderChanged = new DelegateCommand<object>(OnAnalogOut4Changed);
            PWM1_SliderChanged = new DelegateCommand<object>(OnPwm1Changed);

            //Create the list of the gids of points to read once
            _boConfigToOvrdGid = CreatePointList(_boConfigOvrd, ref _activePoints);
            // All three calls receive the same _activePoints by reference. The rest of the class
            // looks points up there by name, and a name missing from it gets a fallback object
            // instead of a device point.
            _gidPointsToReadOnce = CreatePointList(_gidListToRead, ref _activePoints);
            _statusGids = CreatePointList(_statusPoints, ref _activePoints);
            
            // Binds the properties before any read is requested, so the view shows whatever the
            // cache objects hold until the first reply arrives.
            LoadObjectData();

            // Only objects found in _activePoints were added to _analogObjList and
            // _multistateObjList, so the fallback objects keep the Visibility false they were
            // built with.
            SetObjectReadWriteVisibility(CurrentUser, _analogObjList, _multistateObjList, null);

            // Set ManualOverrideMode to true so the Service Tool values will not be overwritten by BACnet
            _eventAggregator.GetEvent<ManualOverrideEvent>().Publish(new ManualOverrideEventArgs() { IsInManualOverrideMode = true });

            // Create the data polling timer objects but does not start polling yet
            pollingTimer = new DispatcherTimer()
            {
                Interval = TimeSpan.FromMilliseconds(1000)
            };
            // The tick handler only requests a status read. The timer is started later, from
            // OnReadDone, never here.
            pollingTimer.Tick += OnTimerTick;
            // If connected at screen load, do the initial read
            if (PortNumber != null && _commsDataService.IsConnected(PortNumber) && _deviceDataService.GetDeviceState() == DeviceState.Application)
            {
                // These two reads run one after the other on a pool thread and report back through
                // ReadDone tagged with this screen's name. That is how OnReadDone knows to finish
                // loading. If no device is connected or it is not in application state, no read
                // happens here, and loading waits for DeviceVerified.
                Task.Run(async () =>
                {
                    await _usbSerialComms.ReadNumericValueAsync(_gidPointsToReadOnce.ToArray(), false, GetType().Name);
                    await _usbSerialComms.ReadNumericValueAsync(_statusGids.ToArray(), false, GetType().Name);
                });
            }
        }
        /// <summary>
        /// Stores the slider value on the override object first, then writes that object's gid. The
        /// write is handed only the gid, so the value has to be in place before it.
        /// </summary>
        private async void OnAnalogOut2Changed(Object value)
        {
            // ToString uses the current culture, so a slider value of 42.5 becomes "42,5" under a
            // culture that uses a decimal comma.
            AO2_Override.PresentValue = value.ToString();
            // Address is parsed to get the gid, so the override object must carry a numeric
            // Address for this write.
            await _usbSerialComms.WriteNumericValueAsync(new int[] { int.Parse(AO2_Override.Address) }, GetType().Name, false, null, true);
        }
        private async void OnAnalogOut4Changed(Object value)
        {
            AO4_Override.PresentValue = value.ToString();
            await _usbSerialComms.WriteNumericValueAsync(new int[] { int.Parse(AO4_Override.Address) }, GetType().Name, false, null, true);
        }
        private async void OnPwm1Changed(Object value)
        {
            PWM1_Override.PresentValue = value.ToString();
            await _usbSerialComms.WriteNumericValueAsync(new int[] { int.Parse(PWM1_Override.Address) }, GetType().Name, false, null, true);
        }

        /// <summary>
        /// BO1 is enabled only when BO1_Config.PresentValue parses to a nonzero number. A fallback
        /// configuration holds "0", which keeps it disabled.
        /// </summary>
        private bool CanExecuteBO1_Override()
        {
            return int.Parse(BO1_Config.PresentValue) != 0;
        }
        /// <summary>
        /// Toggles BO1's cached override between 1 and 2 and writes it. Example: a cached 1 becomes
        /// 2, while a cached 2, or the 0 left by ResetOverrides, becomes 1. UpdateValue runs before
        /// the write because the write is given only the gid.
        /// </summary>
        private async void ExecuteBO1_Override()
        {
            // The current state is read from the device data cache, not from BO1_Override, so the
            // toggle follows the latest cached value even between refreshes.
            if (int.Parse(_deviceDataService.GetMultistatePV(_overrideGids[0].ToString())) == 1)
            {
                _deviceDataService.UpdateValue(_overrideGids[0].ToString(), "2", ObjectType.Multistate);
                await _usbSerialComms.WriteNumericValueAsync(new int[] { _overrideGids[0] }, GetType().Name, false, null, true);
            }
            else
            {
                _deviceDataService.UpdateValue(_overrideGids[0].ToString(), "1", ObjectType.Multistate);
                await _usbSerialComms.WriteNumericValueAsync(new int[] { _overrideGids[0] }, GetType().Name, false, null, true);
            }
        }

        /// <summary>
        /// Same rule as BO1, applied to BO2_Config.
        /// </summary>
        private bool CanExecuteBO2_Override()
        {
            return int.Parse(BO2_Config.PresentValue) != 0;
        }
        /// <summary>
        /// Same toggle on _overrideGids[1]: a cached 1 becomes 2, and any other value becomes 1,
        /// before the single-gid write.
        /// </summary>
        private async void ExecuteBO2_Override()
        {
            if (int.Parse(_deviceDataService.GetMultistatePV(_overrideGids[1].ToString())) == 1)
            {
                _deviceDataService.UpdateValue(_overrideGids[1].ToString(), "2", ObjectType.Multistate);
                await _usbSerialComms.WriteNumericValueAsync(new int[] { _overrideGids[1] }, GetType().Name, false, null, true);
            }
            else
            {
                _deviceDataService.UpdateValue(_overrideGids[1].ToString(), "1", ObjectType.Multistate);
                await _usbSerialComms.WriteNumericValueAsync(new int[] { _overrideGids[1] }, GetType().Name, false, null, true);
            }
        }

        /// <summary>
        /// Same rule as BO1, applied to BO3_Config.
        /// </summary>
        private bool CanExecuteBO3_Override()
        {
            return int.Parse(BO3_Config.PresentValue) != 0;
        }
        /// <summary>
        /// Same toggle on _overrideGids[2]. The cache is updated first so the write carries the new
        /// state.
        /// </summary>
        private async void ExecuteBO3_Override()
        {
            if (int.Parse(_deviceDataService.GetMultistatePV(_overrideGids[2].ToString())) == 1)
            {
                _deviceDataService.UpdateValue(_overrideGids[2].ToString(), "2", ObjectType.Multistate);
                await _usbSerialComms.WriteNumericValueAsync(new int[] { _overrideGids[2] }, GetType().Name, false, null, true);
            }
            else
            {
                _deviceDataService.UpdateValue(_overrideGids[2].ToString(), "1", ObjectType.Multistate);
                await _usbSerialComms.WriteNumericValueAsync(new int[] { _overrideGids[2] }, GetType().Name, false, null, true);
            }
        }

        /// <summary>
        /// Same rule as BO1, applied to BO4_Config.
        /// </summary>
        private bool CanExecuteBO4_Override()
        {
            return int.Parse(BO4_Config.PresentValue) != 0;
        }
        /// <summary>
        /// Same toggle on _overrideGids[3]: 1 becomes 2, and anything else becomes 1.
        /// </summary>
        private async void ExecuteBO4_Override()
        {
            if (int.Parse(_deviceDataService.GetMultistatePV(_overrideGids[3].ToString())) == 1)
            {
                _deviceDataService.UpdateValue(_overrideGids[3].ToString(), "2", ObjectType.Multistate);
                await _usbSerialComms.WriteNumericValueAsync(new int[] { _overrideGids[3] }, GetType().Name, false, null, true);
            }
            else
            {
                _deviceDataService.UpdateValue(_overrideGids[3].ToString(), "1", ObjectType.Multistate);
                await _usbSerialComms.WriteNumericValueAsync(new int[] { _overrideGids[3] }, GetType().Name, false, null, true);
            }
        }

        /// <summary>
        /// Same rule as BO1, applied to BO5_Config.
        /// </summary>
        private bool CanExecuteBO5_Override()
        {
            return int.Parse(BO5_Config.PresentValue) != 0;
        }
        /// <summary>
        /// Same toggle on _overrideGids[4]. Each press sends exactly one gid to the device.
        /// </summary>
        private async void ExecuteBO5_Override()
        {
            if (int.Parse(_deviceDataService.GetMultistatePV(_overrideGids[4].ToString())) == 1)
            {
                _deviceDataService.UpdateValue(_overrideGids[4].ToString(), "2", ObjectType.Multistate);
                await _usbSerialComms.WriteNumericValueAsync(new int[] { _overrideGids[4] }, GetType().Name, false, null, true);
            }
            else
            {
                _deviceDataService.UpdateValue(_overrideGids[4].ToString(), "1", ObjectType.Multistate);
                await _usbSerialComms.WriteNumericValueAsync(new int[] { _overrideGids[4] }, GetType().Name, false, null, true);
            }
        }

        /// <summary>
        /// Same rule as BO1, applied to BO6_Config.
        /// </summary>
        private bool CanExecuteBO6_Override()
        {
            return int.Parse(BO6_Config.PresentValue) != 0;
        }
        /// <summary>
        /// Same toggle on _overrideGids[5]: a cached 2 becomes 1, and a cached 1 becomes 2.
        /// </summary>
        private async void ExecuteBO6_Override()
        {
            if (int.Parse(_deviceDataService.GetMultistatePV(_overrideGids[5].ToString())) == 1)
            {
                _deviceDataService.UpdateValue(_overrideGids[5].ToString(), "2", ObjectType.Multistate);
                await _usbSerialComms.WriteNumericValueAsync(new int[] { _overrideGids[5] }, GetType().Name, false, null, true);
            }
            else
            {
                _deviceDataService.UpdateValue(_overrideGids[5].ToString(), "1", ObjectType.Multistate);
                await _usbSerialComms.WriteNumericValueAsync(new int[] { _overrideGids[5] }, GetType().Name, false, null, true);
            }
        }

        /// <summary>
        /// Same rule as BO1, applied to BO7_Config.
        /// </summary>
        private bool CanExecuteBO7_Override()
        {
            return int.Parse(BO7_Config.PresentValue) != 0;
        }
        /// <summary>
        /// Same toggle on _overrideGids[6]. The cache is updated before the write.
        /// </summary>
        private async void ExecuteBO7_Override()
        {
            if (int.Parse(_deviceDataService.GetMultistatePV(_overrideGids[6].ToString())) == 1)
            {
                _deviceDataService.UpdateValue(_overrideGids[6].ToString(), "2", ObjectType.Multistate);
                await _usbSerialComms.WriteNumericValueAsync(new int[] { _overrideGids[6] }, GetType().Name, false, null, true);
            }
            else
            {
                _deviceDataService.UpdateValue(_overrideGids[6].ToString(), "1", ObjectType.Multistate);
                await _usbSerialComms.WriteNumericValueAsync(new int[] { _overrideGids[6] }, GetType().Name, false, null, true);
            }
        }

        /// <summary>
        /// Same rule as BO1, applied to BO8_Config.
        /// </summary>
        private bool CanExecuteBO8_Override()
        {
            return int.Parse(BO8_Config.PresentValue) != 0;
        }
        /// <summary>
        /// Same toggle on _overrideGids[7]: 1 becomes 2, and anything else becomes 1.
        /// </summary>
        private async void ExecuteBO8_Override()
        {
            if (int.Parse(_deviceDataService.GetMultistatePV(_overrideGids[7].ToString())) == 1)
            {
                _deviceDataService.UpdateValue(_overrideGids[7].ToString(), "2", ObjectType.Multistate);
                await _usbSerialComms.WriteNumericValueAsync(new int[] { _overrideGids[7] }, GetType().Name, false, null, true);
            }
            else
            {
                _deviceDataService.UpdateValue(_overrideGids[7].ToString(), "1", ObjectType.Multistate);
                await _usbSerialComms.WriteNumericValueAsync(new int[] { _overrideGids[7] }, GetType().Name, false, null, true);
            }
        }

        /// <summary>
        /// Tests BO13_Config the same way, although LoadOverrideData maps BO13 to a fixed entry
        /// rather than by this value.
        /// </summary>
        private bool CanExecuteBO13_Override()
        {
            return int.Parse(BO13_Config.PresentValue) != 0;
        }
        /// <summary>
        /// Same toggle on _overrideGids[8], the BO13 slot.
        /// </summary>
        private async void ExecuteBO13_Override()
        {
            if (int.Parse(_deviceDataService.GetMultistatePV(_overrideGids[8].ToString())) == 1)
            {
                _deviceDataService.UpdateValue(_overrideGids[8].ToString(), "2", ObjectType.Multistate);
                await _usbSerialComms.WriteNumericValueAsync(new int[] { _overrideGids[8] }, GetType().Name, false, null, true);
            }
            else
            {
                _deviceDataService.UpdateValue(_overrideGids[8].ToString(), "1", ObjectType.Multistate);
                await _usbSerialComms.WriteNumericValueAsync(new int[] { _overrideGids[8] }, GetType().Name, false, null, true);
            }
        }

        /// <summary>
        /// Same rule as BO1, applied to BO14_Config.
        /// </summary>
        private bool CanExecuteBO14_Override()
        {
            return int.Parse(BO14_Config.PresentValue) != 0;
        }
        /// <summary>
        /// Same toggle on _overrideGids[9], the BO14 slot and the last entry of the array.
        /// </summary>
        private async void ExecuteBO14_Override()
        {
            if (int.Parse(_deviceDataService.GetMultistatePV(_overrideGids[9].ToString())) == 1)
            {
                _deviceDataService.UpdateValue(_overrideGids[9].ToString(), "2", ObjectType.Multistate);
                await _usbSerialComms.WriteNumericValueAsync(new int[] { _overrideGids[9] }, GetType().Name, false, null, true);
            }
            else
            {
                _deviceDataService.UpdateValue(_overrideGids[9].ToString(), "1", ObjectType.Multistate);
                await _usbSerialComms.WriteNumericValueAsync(new int[] { _overrideGids[9] }, GetType().Name, false, null, true);
            }
        }
        /// <summary>
        /// Returns false, so TestCompressors is reported as not executable to any bound control.
        /// </summary>
        private bool CanExecuteCompStageOverride()
        {
            return false;
        }
        private async void ExecuteCompStageOverride()
        {
            await Task.Delay(1);
        }

        private bool CanExecuteCompTest()
        {
            return false;
        }
        private async void ExecuteCompTest()
        {
            await Task.Delay(1);
        }

        /// <summary>
        /// Keeps PortNumber in step with the selected port, so the connection checks in OnReadDone
        /// and Dispose test that port.
        /// </summary>
        private void OnSelectedPortChanged(PortSelectedEventArgs obj)
        {
            PortNumber = obj.PortNumber;
        }
        /// <summary>
        /// Re-reads the one-time config points after a device is verified. Its ReadDone then
        /// completes loading if this screen has not loaded yet, and on that first load the status
        /// read follows so that polling starts.
        /// </summary>
        private async void OnConnected(DeviceVerifiedEventArgs args)
        {
            // Nothing is read unless the port named in the event reports connected.
            if (_commsDataService.IsConnected(args.PortNumber))
            {
                // Captured before the first await because the ReadDone for the one-time read can
                // set _viewLoaded during that await. Testing it afterwards would skip the status
                // read that starts polling.
                bool firstLoad = !_viewLoaded;
                await _usbSerialComms.ReadNumericValueAsync(_gidPointsToReadOnce.ToArray(), false, GetType().Name);
                if (firstLoad)
                {
                    await _usbSerialComms.ReadNumericValueAsync(_statusGids.ToArray(), false, GetType().Name);
                }
            }
        }
        private void OnDisconnected()
        {

        }
        /// <summary>
        /// Handles every ReadDone and ignores those tagged with another screen's name. The first
        /// tagged reply only performs setup; later replies may restart polling and refresh the
        /// bindings. Example at startup: the one-time read's reply sets _viewLoaded and writes the
        /// initial overrides, then the status read's reply starts the timer and refreshes the
        /// overrides and analog inputs.
        /// </summary>
        private void OnReadDone(ReadDoneEventArgs args)
        {
            // If the read event is for current screen
            if (args.ViewModel == GetType().Name)
            {
                // The timer restarts only when it exists, the port is connected, it is stopped,
                // args.AfterWrite is false and setup is done. OnTimerTick stops the timer before
                // reading, so this is what keeps polling going. If the port is not connected when
                // a reply arrives, polling pauses until another tagged read completes, such as the
                // one OnConnected starts.
                if (pollingTimer != null && _commsDataService.IsConnected(PortNumber) && !pollingTimer.IsEnabled && !args.AfterWrite && _viewLoaded)
                {
                    pollingTimer.Start();
                }
                // Runs before the first-load block, so the reply that performs setup does not also
                // refresh. Refreshing begins with the next tagged reply.
                if (_viewLoaded)
                {
                    UpdateOverrideStates();
                    UpdateConfiguredAnalogInputs();
                }
                if (!_viewLoaded)
                {
                    _viewLoaded = true;
                    // Must come before LoadOverrideData, whose SetOverrideAtStart sets
                    // NetApplMode.PresentValue to 4. If the value were captured afterwards,
                    // ResetOverrides would write 4 back instead of the mode that was read.
                    _netApplicationMode = NetApplMode.PresentValue;
                    // Returns only after the initial override write, because LoadOverrideData
                    // waits on SetOverrideAtStart.
                    LoadOverrideData();
                    // The configuration values are now loaded, so the BO buttons re-query
                    // CanExecute. Without this they keep the enabled state computed from the
                    // values bound before any read.
                    RaiseOverrideCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Uses a conditional cast because the properties are typed ICommand. All ten are assigned
        /// DelegateCommand instances in the constructor, so each one raises CanExecuteChanged.
        /// </summary>
        private void RaiseOverrideCanExecuteChanged()
        {
            foreach (var command in new[] { BO1_Command, BO2_Command, BO3_Command, BO4_Command, BO5_Command, BO6_Command, BO7_Command, BO8_Command, BO13_Command, BO14_Command })
            {
                (command as DelegateCommand)?.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// For each named point present in _activePoints, binds the data service's object and adds
        /// it to _analogObjList or _multistateObjList so the visibility rules cover it. A point
        /// that is absent gets a fallback with Visibility false and is kept out of the lists.
        /// Analog fallbacks hold 32767.0 with empty units; multistate fallbacks hold 0 with a
        /// single "---" state.
        /// </summary>
        private void LoadObjectData()
        {
            try
            {
                if (_activePoints.ContainsKey("SETPOINTADJUST"))
                {
                    AnalogInput1 = _deviceDataService.GetAnalogObj(_activePoints["SETPOINTADJUST"].ToString());
                    _analogObjList.Add(AnalogInput1);
                }
                else
                {
                    AnalogInput1 = new AnalogObj()
                    {
                        PresentValue = "32767.0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("ROOMSENSORSYSTEMMODECOUNTS"))
                {
                    AnalogInput2 = _deviceDataService.GetAnalogObj(_activePoints["ROOMSENSORSYSTEMMODECOUNTS"].ToString());
                    _analogObjList.Add(AnalogInput2);
                }
                else
                {
                    AnalogInput2 = new AnalogObj()
                    {
                        PresentValue = "32767.0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("ROOMSENSORFANSPDCOUNTS"))
                {
                    AnalogInput3 = _deviceDataService.GetAnalogObj(_activePoints["ROOMSENSORFANSPDCOUNTS"].ToString());
                    _analogObjList.Add(AnalogInput3);
                }
                else
                {
                    AnalogInput3 = new AnalogObj()
                    {
                        PresentValue = "32767.0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }
                // AnalogInput4 starts on ANALOGIN4. After load, UpdateConfiguredAnalogInputs may
                // switch it to SPACETEMPTENANTOVRD or LWT, or to a fallback, according to
                // AI4_Config.
                if (_activePoints.ContainsKey("ANALOGIN4"))
                {
                    AnalogInput4 = _deviceDataService.GetAnalogObj(_activePoints["ANALOGIN4"].ToString());
                    _analogObjList.Add(AnalogInput4);
                }
                else
                {
                    AnalogInput4 = new AnalogObj()
                    {
                        PresentValue = "32767.0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("PTS"))
                {
                    AnalogInput5 = _deviceDataService.GetAnalogObj(_activePoints["PTS"].ToString());
                    _analogObjList.Add(AnalogInput5);
                }
                else
                {
                    AnalogInput5 = new AnalogObj()
                    {
                        PresentValue = "32767.0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("PTD"))
                {
                    AnalogInput6 = _deviceDataService.GetAnalogObj(_activePoints["PTD"].ToString());
                    _analogObjList.Add(AnalogInput6);
                }
                else
                {
                    AnalogInput6 = new AnalogObj()
                    {
                        PresentValue = "32767.0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("DAT"))
                {
                    AnalogInput7 = _deviceDataService.GetAnalogObj(_activePoints["DAT"].ToString());
                    _analogObjList.Add(AnalogInput7);
                }
                else
                {
                    AnalogInput7 = new AnalogObj()
                    {
                        PresentValue = "32767.0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("DRT"))
                {
                    AnalogInput8 = _deviceDataService.GetAnalogObj(_activePoints["DRT"].ToString());
                    _analogObjList.Add(AnalogInput8);
                }
                else
                {
                    AnalogInput8 = new AnalogObj()
                    {
                        PresentValue = "32767.0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("OAT"))
                {
                    AnalogInput9 = _deviceDataService.GetAnalogObj(_activePoints["OAT"].ToString());
                    _analogObjList.Add(AnalogInput9);
                }
                else
                {
                    AnalogInput9 = new AnalogObj()
                    {
                        PresentValue = "32767.0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("EWT"))
                {
                    AnalogInput10 = _deviceDataService.GetAnalogObj(_activePoints["EWT"].ToString());
                    _analogObjList.Add(AnalogInput10);
                }
                else
                {
                    AnalogInput10 = new AnalogObj()
                    {
                        PresentValue = "32767.0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("LCT"))
                {
                    AnalogInput11 = _deviceDataService.GetAnalogObj(_activePoints["LCT"].ToString());
                    _analogObjList.Add(AnalogInput11);
                }
                else
                {
                    AnalogInput11 = new AnalogObj()
                    {
                        PresentValue = "32767.0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("SRT"))
                {
                    AnalogInput12 = _deviceDataService.GetAnalogObj(_activePoints["SRT"].ToString());
                    _analogObjList.Add(AnalogInput12);
                }
                else
                {
                    AnalogInput12 = new AnalogObj()
                    {
                        PresentValue = "32767.0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("CONDENSATEOVERFLOWCOUNTS"))
                {
                    AnalogInput13 = _deviceDataService.GetAnalogObj(_activePoints["CONDENSATEOVERFLOWCOUNTS"].ToString());
                    _analogObjList.Add(AnalogInput13);
                }
                else
                {
                    AnalogInput13 = new AnalogObj()
                    {
                        PresentValue = "32767.0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }
                // AnalogInput14 starts on ANALOGIN14. After load, AI14_Config can switch it to
                // DSP, BSP, CO2, AIRESET, DATRESET or a fallback.
                if (_activePoints.ContainsKey("ANALOGIN14"))
                {
                    AnalogInput14 = _deviceDataService.GetAnalogObj(_activePoints["ANALOGIN14"].ToString());
                    _analogObjList.Add(AnalogInput14);
                }
                else
                {
                    AnalogInput14 = new AnalogObj()
                    {
                        PresentValue = "32767.0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("OAH"))
                {
                    AnalogInput15 = _deviceDataService.GetAnalogObj(_activePoints["OAH"].ToString());
                    _analogObjList.Add(AnalogInput15);
                }
                else
                {
                    AnalogInput15 = new AnalogObj()
                    {
                        PresentValue = "32767.0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }
                // AnalogInput16 starts on ANALOGIN16. After load, AI16_Config can switch it to
                // IAH, OAFLOW, DATRESET or a fallback.
                if (_activePoints.ContainsKey("ANALOGIN16"))
                {
                    AnalogInput16 = _deviceDataService.GetAnalogObj(_activePoints["ANALOGIN16"].ToString());
                    _analogObjList.Add(AnalogInput16);
                }
                else
                {
                    AnalogInput16 = new AnalogObj()
                    {
                        PresentValue = "32767.0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("LINEVOLTAGE"))
                {
                    AnalogInput17 = _deviceDataService.GetAnalogObj(_activePoints["LINEVOLTAGE"].ToString());
                    _analogObjList.Add(AnalogInput17);
                }
                else
                {
                    AnalogInput17 = new AnalogObj()
                    {
                        PresentValue = "32767.0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("EEV"))
                {
                    AnalogOutput1 = _deviceDataService.GetAnalogObj(_activePoints["EEV"].ToString());
                    _analogObjList.Add(AnalogOutput1);
                }
                else
                {
                    AnalogOutput1 = new AnalogObj()
                    {
                        PresentValue = "32767.0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }
                // UpdateConfiguredAnalogInputs reads AI4_Config only when ANALOGIN4_CONFIG is in
                // _activePoints, so this fallback's single "---" state is never searched.
                if (_activePoints.ContainsKey("ANALOGIN4_CONFIG"))
                {
                    AI4_Config = _deviceDataService.GetMultistateObj(_activePoints["ANALOGIN4_CONFIG"].ToString());
                    _multistateObjList.Add(AI4_Config);
                }
                else
                {
                    AI4_Config = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("ANALOGIN14_CONFIG"))
                {
                    AI14_Config = _deviceDataService.GetMultistateObj(_activePoints["ANALOGIN14_CONFIG"].ToString());
                    _multistateObjList.Add(AI14_Config);
                }
                else
                {
                    AI14_Config = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("ANALOGIN16_CONFIG"))
                {
                    AI16_Config = _deviceDataService.GetMultistateObj(_activePoints["ANALOGIN16_CONFIG"].ToString());
                    _multistateObjList.Add(AI16_Config);
                }
                else
                {
                    AI16_Config = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }
                // OnReadDone reads NetApplMode.PresentValue on first load, and both batched
                // override writes parse NetApplMode.Address.
                if (_activePoints.ContainsKey("NETWORKAPPLICATIONMODE"))
                {
                    NetApplMode = _deviceDataService.GetMultistateObj(_activePoints["NETWORKAPPLICATIONMODE"].ToString());
                    _multistateObjList.Add(NetApplMode);
                }
                else
                {
                    NetApplMode = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }
                // The BO configuration objects feed both the BO commands' CanExecute methods and
                // the override mapping in LoadOverrideData.
                if (_activePoints.ContainsKey("BO1_CONFIG"))
                {
                    BO1_Config = _deviceDataService.GetMultistateObj(_activePoints["BO1_CONFIG"].ToString());
                    _multistateObjList.Add(BO1_Config);
                }
                else
                {
                    BO1_Config = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("BO2_CONFIG"))
                {
                    BO2_Config = _deviceDataService.GetMultistateObj(_activePoints["BO2_CONFIG"].ToString());
                    _multistateObjList.Add(BO2_Config);
                }
                else
                {
                    BO2_Config = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("BO3_CONFIG"))
                {
                    BO3_Config = _deviceDataService.GetMultistateObj(_activePoints["BO3_CONFIG"].ToString());
                    _multistateObjList.Add(BO3_Config);
                }
                else
                {
                    BO3_Config = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("BO4_CONFIG"))
                {
                    BO4_Config = _deviceDataService.GetMultistateObj(_activePoints["BO4_CONFIG"].ToString());
                    _multistateObjList.Add(BO4_Config);
                }
                else
                {
                    BO4_Config = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("BO5_CONFIG"))
                {
                    BO5_Config = _deviceDataService.GetMultistateObj(_activePoints["BO5_CONFIG"].ToString());
                    _multistateObjList.Add(BO5_Config);
                }
                else
                {
                    BO5_Config = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("BO6_CONFIG"))
                {
                    BO6_Config = _deviceDataService.GetMultistateObj(_activePoints["BO6_CONFIG"].ToString());
                    _multistateObjList.Add(BO6_Config);
                }
                else
                {
                    BO6_Config = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("BO7_CONFIG"))
                {
                    BO7_Config = _deviceDataService.GetMultistateObj(_activePoints["BO7_CONFIG"].ToString());
                    _multistateObjList.Add(BO7_Config);
                }
                else
                {
                    BO7_Config = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("BO8_CONFIG"))
                {
                    BO8_Config = _deviceDataService.GetMultistateObj(_activePoints["BO8_CONFIG"].ToString());
                    _multistateObjList.Add(BO8_Config);
                }
                else
                {
                    BO8_Config = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("BO9_CONFIG"))
                {
                    BO9_Config = _deviceDataService.GetMultistateObj(_activePoints["BO9_CONFIG"].ToString());
                    _multistateObjList.Add(BO9_Config);
                }
                else
                {
                    BO9_Config = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("BO10_CONFIG"))
                {
                    BO10_Config = _deviceDataService.GetMultistateObj(_activePoints["BO10_CONFIG"].ToString());
                    _multistateObjList.Add(BO10_Config);
                }
                else
                {
                    BO10_Config = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("BO11_CONFIG"))
                {
                    BO11_Config = _deviceDataService.GetMultistateObj(_activePoints["BO11_CONFIG"].ToString());
                    _multistateObjList.Add(BO11_Config);
                }
                else
                {
                    BO11_Config = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("BO12_CONFIG"))
                {
                    BO12_Config = _deviceDataService.GetMultistateObj(_activePoints["BO12_CONFIG"].ToString());
                    _multistateObjList.Add(BO12_Config);
                }
                else
                {
                    BO12_Config = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("BO13_CONFIG"))
                {
                    BO13_Config = _deviceDataService.GetMultistateObj(_activePoints["BO13_CONFIG"].ToString());
                    _multistateObjList.Add(BO13_Config);
                }
                else
                {
                    BO13_Config = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("BO14_CONFIG"))
                {
                    BO14_Config = _deviceDataService.GetMultistateObj(_activePoints["BO14_CONFIG"].ToString());
                    _multistateObjList.Add(BO14_Config);
                }
                else
                {
                    BO14_Config = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }
                // The BinaryOutput objects only show output states. The toggle commands act on the
                // override gids, not on these objects.
                if (_activePoints.ContainsKey("BO1"))
                {
                    BinaryOutput1 = _deviceDataService.GetMultistateObj(_activePoints["BO1"].ToString());
                    _multistateObjList.Add(BinaryOutput1);
                }
                else
                {
                    BinaryOutput1 = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("BO2"))
                {
                    BinaryOutput2 = _deviceDataService.GetMultistateObj(_activePoints["BO2"].ToString());
                    _multistateObjList.Add(BinaryOutput2);
                }
                else
                {
                    BinaryOutput2 = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("BO3"))
                {
                    BinaryOutput3 = _deviceDataService.GetMultistateObj(_activePoints["BO3"].ToString());
                    _multistateObjList.Add(BinaryOutput3);
                }
                else
                {
                    BinaryOutput3 = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("BO4"))
                {
                    BinaryOutput4 = _deviceDataService.GetMultistateObj(_activePoints["BO4"].ToString());
                    _multistateObjList.Add(BinaryOutput4);
                }
                else
                {
                    BinaryOutput4 = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("BO5"))
                {
                    BinaryOutput5 = _deviceDataService.GetMultistateObj(_activePoints["BO5"].ToString());
                    _multistateObjList.Add(BinaryOutput5);
                }
                else
                {
                    BinaryOutput5 = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("BO6"))
                {
                    BinaryOutput6 = _deviceDataService.GetMultistateObj(_activePoints["BO6"].ToString());
                    _multistateObjList.Add(BinaryOutput6);
                }
                else
                {
                    BinaryOutput6 = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("BO7"))
                {
                    BinaryOutput7 = _deviceDataService.GetMultistateObj(_activePoints["BO7"].ToString());
                    _multistateObjList.Add(BinaryOutput7);
                }
                else
                {
                    BinaryOutput7 = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("BO8"))
                {
                    BinaryOutput8 = _deviceDataService.GetMultistateObj(_activePoints["BO8"].ToString());
                    _multistateObjList.Add(BinaryOutput8);
                }
                else
                {
                    BinaryOutput8 = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("BO9"))
                {
                    BinaryOutput9 = _deviceDataService.GetMultistateObj(_activePoints["BO9"].ToString());
                    _multistateObjList.Add(BinaryOutput9);
                }
                else
                {
                    BinaryOutput9 = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("BO10"))
                {
                    BinaryOutput10 = _deviceDataService.GetMultistateObj(_activePoints["BO10"].ToString());
                    _multistateObjList.Add(BinaryOutput10);
                }
                else
                {
                    BinaryOutput10 = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("BO11"))
                {
                    BinaryOutput11 = _deviceDataService.GetMultistateObj(_activePoints["BO11"].ToString());
                    _multistateObjList.Add(BinaryOutput11);
                }
                else
                {
                    BinaryOutput11 = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("BO12"))
                {
                    BinaryOutput12 = _deviceDataService.GetMultistateObj(_activePoints["BO12"].ToString());
                    _multistateObjList.Add(BinaryOutput12);
                }
                else
                {
                    BinaryOutput12 = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("BO13"))
                {
                    BinaryOutput13 = _deviceDataService.GetMultistateObj(_activePoints["BO13"].ToString());
                    _multistateObjList.Add(BinaryOutput13);
                }
                else
                {
                    BinaryOutput13 = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("BO14"))
                {
                    BinaryOutput14 = _deviceDataService.GetMultistateObj(_activePoints["BO14"].ToString());
                    _multistateObjList.Add(BinaryOutput14);
                }
                else
                {
                    BinaryOutput14 = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }
                // The three slider override objects are also part of every polled read, and the
                // start and reset batches write them.
                if (_activePoints.ContainsKey("HGR_OVRD"))
                {
                    AO2_Override = _deviceDataService.GetAnalogObj(_activePoints["HGR_OVRD"].ToString());
                    _analogObjList.Add(AO2_Override);
                }
                else
                {
                    AO2_Override = new AnalogObj()
                    {
                        PresentValue = "32767.0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("PREHEATOVRD"))
                {
                    AO4_Override = _deviceDataService.GetAnalogObj(_activePoints["PREHEATOVRD"].ToString());
                    _analogObjList.Add(AO4_Override);
                }
                else
                {
                    AO4_Override = new AnalogObj()
                    {
                        PresentValue = "32767.0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("ECMSUPPLYFANOVRD"))
                {
                    PWM1_Override = _deviceDataService.GetAnalogObj(_activePoints["ECMSUPPLYFANOVRD"].ToString());
                    _analogObjList.Add(PWM1_Override);
                }
                else
                {
                    PWM1_Override = new AnalogObj()
                    {
                        PresentValue = "32767.0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }
            }
            catch (Exception e)
            {
                // Show error messages on screen
                ShowDataPointExceptionMessage(GetType().Name, e);
                // If any lookup throws, the message is shown and the assignments after it in this
                // sequence do not run, so those properties stay null.
                return;
            }
        }
        /// <summary>
        /// Turns each BO configuration into an override gid. A configuration in _activePoints whose
        /// cached value is 0 gives 0, and a nonzero value n picks _boConfigToOvrdGid[n - 1].
        /// Example: BO5 configured as 4 stores index 3 of that list in _overrideGids[4].
        /// Configurations missing from _activePoints leave their entry unchanged, which is 0 on a
        /// new screen.
        /// </summary>
        private void LoadOverrideData()
        {
            try
            {
                if (_activePoints.ContainsKey("BO1_CONFIG"))
                {
                    // The zero test reads the cached value through BO1_Config.Address, while the
                    // index below uses BO1_Config.PresentValue.
                    if (int.Parse(_deviceDataService.GetMultistatePV(BO1_Config.Address)) != 0)
                    {
                        // Converts the one-based configuration value to a zero-based index, so 1
                        // maps to index 0. A value past the list's last index throws
                        // ArgumentOutOfRangeException. The catch below reports it, and the outputs
                        // after this one are not mapped.
                        _overrideGids[0] = _boConfigToOvrdGid[int.Parse(BO1_Config.PresentValue) - 1];
                    }
                    else
                    {
                        _overrideGids[0] = 0;
                    }
                }
                if (_activePoints.ContainsKey("BO2_CONFIG"))
                {
                    if (int.Parse(_deviceDataService.GetMultistatePV(BO2_Config.Address)) != 0)
                    {
                        _overrideGids[1] = _boConfigToOvrdGid[int.Parse(BO2_Config.PresentValue) - 1];
                    }
                    else
                    {
                        _overrideGids[1] = 0;
                    }
                }
                if (_activePoints.ContainsKey("BO3_CONFIG"))
                {
                    if (int.Parse(_deviceDataService.GetMultistatePV(BO3_Config.Address)) != 0)
                    {
                        _overrideGids[2] = _boConfigToOvrdGid[int.Parse(BO3_Config.PresentValue) - 1];
                    }
                    else
                    {
                        _overrideGids[2] = 0;
                    }
                }
                if (_activePoints.ContainsKey("BO4_CONFIG"))
                {
                    if (int.Parse(_deviceDataService.GetMultistatePV(BO4_Config.Address)) != 0)
                    {
                        _overrideGids[3] = _boConfigToOvrdGid[int.Parse(BO4_Config.PresentValue) - 1];
                    }
                    else
                    {
                        _overrideGids[3] = 0;
                    }
                }
                if (_activePoints.ContainsKey("BO5_CONFIG"))
                {
                    if (int.Parse(_deviceDataService.GetMultistatePV(BO5_Config.Address)) != 0)
                    {
                        _overrideGids[4] = _boConfigToOvrdGid[int.Parse(BO5_Config.PresentValue) - 1];
                    }
                    else
                    {
                        _overrideGids[4] = 0;
                    }
                }
                if (_activePoints.ContainsKey("BO6_CONFIG"))
                {
                    if (int.Parse(_deviceDataService.GetMultistatePV(BO6_Config.Address)) != 0)
                    {
                        _overrideGids[5] = _boConfigToOvrdGid[int.Parse(BO6_Config.PresentValue) - 1];
                    }
                    else
                    {
                        _overrideGids[5] = 0;
                    }
                }
                if (_activePoints.ContainsKey("BO7_CONFIG"))
                {
                    if (int.Parse(_deviceDataService.GetMultistatePV(BO7_Config.Address)) != 0)
                    {
                        _overrideGids[6] = _boConfigToOvrdGid[int.Parse(BO7_Config.PresentValue) - 1];
                    }
                    else
                    {
                        _overrideGids[6] = 0;
                    }
                }
                if (_activePoints.ContainsKey("BO8_CONFIG"))
                {
                    if (int.Parse(_deviceDataService.GetMultistatePV(BO8_Config.Address)) != 0)
                    {
                        _overrideGids[7] = _boConfigToOvrdGid[int.Parse(BO8_Config.PresentValue) - 1];
                    }
                    else
                    {
                        _overrideGids[7] = 0;
                    }
                }
                // BO13 is handled differently. Any nonzero configuration value maps to the same
                // entry, index 12 (13 - 1), instead of serving as the index.
                if (_activePoints.ContainsKey("BO13_CONFIG"))
                {
                    if (int.Parse(_deviceDataService.GetMultistatePV(BO13_Config.Address)) != 0)
                    {
                        if (int.Parse(BO13_Config.PresentValue) != 0)
                        {
                            _overrideGids[8] = _boConfigToOvrdGid[13 - 1];
                        }
                        else
                        {
                            _overrideGids[8] = 0;
                        }
                    }
                    else
                    {
                        _overrideGids[8] = 0;
                    }
                }
                if (_activePoints.ContainsKey("BO14_CONFIG"))
                {
                    if (int.Parse(_deviceDataService.GetMultistatePV(BO14_Config.Address)) != 0)
                    {
                        _overrideGids[9] = _boConfigToOvrdGid[int.Parse(BO14_Config.PresentValue) - 1];
                    }
                    else
                    {
                        _overrideGids[9] = 0;
                    }
                }
                // Reached only if every mapping above succeeded, so an exception skips the initial
                // write. Wait holds the caller until the write task completes.
                SetOverrideAtStart().Wait();
            }
            catch (Exception e)
            {
                // Show error messages on screen
                ShowDataPointExceptionMessage(GetType().Name, e);
                return;
            }
        }

        /// <summary>
        /// Puts the controller into test mode with one batched write. The mode is set to 4, every
        /// mapped output override is set to 1, and each analog override the unit has is set to 0.
        /// Values are set locally first because the write sends the cached values for the listed
        /// gids.
        /// </summary>
        private async Task SetOverrideAtStart()
        {
            // Example: with override gids mapped for BO1 and BO2 only, and all three analog
            // overrides having addresses, the batch holds six gids in order. They are the mode,
            // the two outputs, AO2, AO4 and PWM1.
            List<int> gidsToWrite = new List<int>();
            try
            {
                // The mode is always the first gid in the batch.
                NetApplMode.PresentValue = "4";
                gidsToWrite.Add(int.Parse(NetApplMode.Address));
                // Zero entries are unmapped outputs, so they are neither cached nor written.
                for (int i = 0; i < _overrideGids.Length; i++)
                {
                    if (_overrideGids[i] != 0)
                    {
                        _deviceDataService.UpdateValue(_overrideGids[i].ToString(), "1", ObjectType.Multistate);
                        gidsToWrite.Add(_overrideGids[i]);
                    }
                }
                // Each analog value is set even when its Address is null; only adding the gid to
                // the batch depends on the address.
                AO2_Override.PresentValue = "0";
                if (AO2_Override.Address != null)
                    gidsToWrite.Add(int.Parse(AO2_Override.Address));
                AO4_Override.PresentValue = "0";
                if (AO4_Override.Address != null)
                    gidsToWrite.Add(int.Parse(AO4_Override.Address));
                PWM1_Override.PresentValue = "0";
                if (PWM1_Override.Address != null)
                    gidsToWrite.Add(int.Parse(PWM1_Override.Address));
                // The whole set goes out as one request tagged with this class name.
                await _usbSerialComms.WriteNumericValueAsync(gidsToWrite.ToArray(), GetType().Name, false, null, true);
            }
            catch (Exception e)
            {
                // A failure is shown in a dialog and not rethrown, so the Wait in LoadOverrideData
                // returns normally.
                _messageDialogService.ShowAlertDialog(e.Message, this.GetType().Name + " - SetOverrideAtStart Method", MessageIcon.Error);
                return;
            }
        }
        /// <summary>
        /// Undoes SetOverrideAtStart with one batched write. It sends the mode captured on first
        /// load, 0 for every mapped output override, and 32767 for each analog override that has an
        /// address. Example: with the same mapping as the start example it sends the same six gids,
        /// carrying the saved mode, 0, 0, 32767, 32767 and 32767.
        /// </summary>
        private async Task ResetOverrides()
        {
            List<int> gidsToWrite = new List<int>();
            try
            {
                // If the screen closes before the first read, _netApplicationMode is still null
                // and the mode is not written.
                if (_netApplicationMode != null)
                {
                    NetApplMode.PresentValue = _netApplicationMode;
                    gidsToWrite.Add(int.Parse(NetApplMode.Address));
                }
                // Uses _overrideGids as LoadOverrideData left it. If the screen never loaded,
                // every entry is 0 and only the analog overrides can be written.
                for (int i = 0; i < _overrideGids.Length; i++)
                {
                    if (_overrideGids[i] != 0)
                    {
                        _deviceDataService.UpdateValue(_overrideGids[i].ToString(), "0", ObjectType.Multistate);
                        gidsToWrite.Add(_overrideGids[i]);
                    }
                }
                // Restored as "32767", the same number the analog fallbacks hold as "32767.0".
                AO2_Override.PresentValue = "32767";
                if (AO2_Override.Address != null)
                    gidsToWrite.Add(int.Parse(AO2_Override.Address));
                AO4_Override.PresentValue = "32767";
                if (AO4_Override.Address != null)
                    gidsToWrite.Add(int.Parse(AO4_Override.Address));
                PWM1_Override.PresentValue = "32767";
                if (PWM1_Override.Address != null)
                    gidsToWrite.Add(int.Parse(PWM1_Override.Address));
                // Called from Dispose on a pool thread, which does not await the returned task.
                await _usbSerialComms.WriteNumericValueAsync(gidsToWrite.ToArray(), GetType().Name, false, null, true);
            }
            catch (Exception e)
            {
                _messageDialogService.ShowAlertDialog(e.Message, this.GetType().Name + " - ResetOverride Method", MessageIcon.Error);
                return;
            }
        }
        /// <summary>
        /// Copies the cached value of each mapped override into its bound property after every
        /// tagged reply once loaded. Unmapped outputs keep their previous value, 0 unless it was
        /// set earlier.
        /// </summary>
        private void UpdateOverrideStates()
        {
            if (_overrideGids[0] != 0)
            {
                BO1_Override = int.Parse(_deviceDataService.GetMultistatePV(_overrideGids[0].ToString()));
            }
            if (_overrideGids[1] != 0)
            {
                BO2_Override = int.Parse(_deviceDataService.GetMultistatePV(_overrideGids[1].ToString()));
            }
            if (_overrideGids[2] != 0)
            {
                BO3_Override = int.Parse(_deviceDataService.GetMultistatePV(_overrideGids[2].ToString()));
            }
            if (_overrideGids[3] != 0)
            {
                BO4_Override = int.Parse(_deviceDataService.GetMultistatePV(_overrideGids[3].ToString()));
            }
            if (_overrideGids[4] != 0)
            {
                BO5_Override = int.Parse(_deviceDataService.GetMultistatePV(_overrideGids[4].ToString()));
            }
            if (_overrideGids[5] != 0)
            {
                BO6_Override = int.Parse(_deviceDataService.GetMultistatePV(_overrideGids[5].ToString()));
            }
            if (_overrideGids[6] != 0)
            {
                BO7_Override = int.Parse(_deviceDataService.GetMultistatePV(_overrideGids[6].ToString()));
            }
            if (_overrideGids[7] != 0)
            {
                BO8_Override = int.Parse(_deviceDataService.GetMultistatePV(_overrideGids[7].ToString()));
            }
            if (_overrideGids[8] != 0)
            {
                BO13_Override = int.Parse(_deviceDataService.GetMultistatePV(_overrideGids[8].ToString()));
            }
            if (_overrideGids[9] != 0)
            {
                BO14_Override = int.Parse(_deviceDataService.GetMultistatePV(_overrideGids[9].ToString()));
            }
        }
        /// <summary>
        /// Chooses the object behind AnalogInput4, 14 and 16 from the state name at each
        /// configuration's current index. Example: if AI14_Config.States has "CO2" at index 3 and
        /// its PresentValue is "3", AnalogInput14 becomes the CO2 point. If no listed name matches,
        /// or its source point is absent, a hidden fallback is bound. Each assignment raises
        /// PropertyChanged, even when the same object is assigned again.
        /// </summary>
        private void UpdateConfiguredAnalogInputs()
        {
            if (_activePoints.ContainsKey("ANALOGIN4_CONFIG"))
            {
                // IndexOf gives -1 for a state name missing from the list, so that branch can
                // match only a PresentValue of "-1".
                if (int.Parse(AI4_Config.PresentValue) == AI4_Config.States.IndexOf("Space Temp") && _activePoints.ContainsKey("SPACETEMPTENANTOVRD"))
                {
                    AnalogInput4 = _deviceDataService.GetAnalogObj(_activePoints["SPACETEMPTENANTOVRD"].ToString());
                }
                else if (int.Parse(AI4_Config.PresentValue) == AI4_Config.States.IndexOf("LWT") && _activePoints.ContainsKey("LWT"))
                {
                    AnalogInput4 = _deviceDataService.GetAnalogObj(_activePoints["LWT"].ToString());
                }
                else
                {
                    // A new fallback is created on every refresh with no match, and it is not
                    // added to _analogObjList.
                    AnalogInput4 = new AnalogObj()
                    {
                        PresentValue = "32767.0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }
            }
            // Branches are tested in order, and the first state name that matches with its point
            // present wins.
            if (_activePoints.ContainsKey("ANALOGIN14_CONFIG"))
            {
                if (int.Parse(AI14_Config.PresentValue) == AI14_Config.States.IndexOf("Duct Static Press") && _activePoints.ContainsKey("DSP"))
                {
                    AnalogInput14 = _deviceDataService.GetAnalogObj(_activePoints["DSP"].ToString());
                }
                else if (int.Parse(AI14_Config.PresentValue) == AI14_Config.States.IndexOf("Building Static Press") && _activePoints.ContainsKey("BSP"))
                {
                    AnalogInput14 = _deviceDataService.GetAnalogObj(_activePoints["BSP"].ToString());
                }
                else if (int.Parse(AI14_Config.PresentValue) == AI14_Config.States.IndexOf("CO2") && _activePoints.ContainsKey("CO2"))
                {
                    AnalogInput14 = _deviceDataService.GetAnalogObj(_activePoints["CO2"].ToString());
                }
                else if (int.Parse(AI14_Config.PresentValue) == AI14_Config.States.IndexOf("Fan Reset") && _activePoints.ContainsKey("AIRESET"))
                {
                    AnalogInput14 = _deviceDataService.GetAnalogObj(_activePoints["AIRESET"].ToString());
                }
                else if (int.Parse(AI14_Config.PresentValue) == AI14_Config.States.IndexOf("DAT Reset") && _activePoints.ContainsKey("DATRESET"))
                {
                    AnalogInput14 = _deviceDataService.GetAnalogObj(_activePoints["DATRESET"].ToString());
                }
                else
                {
                    AnalogInput14 = new AnalogObj()
                    {
                        PresentValue = "32767.0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }
            }
            if (_activePoints.ContainsKey("ANALOGIN16_CONFIG"))
            {
                // These returns end the method, and because this is the last block they have the
                // same effect as falling through.
                if (int.Parse(AI16_Config.PresentValue) == AI16_Config.States.IndexOf("Indoor Humidity") && _activePoints.ContainsKey("IAH"))
                {
                    AnalogInput16 = _deviceDataService.GetAnalogObj(_activePoints["IAH"].ToString());
                    return;
                }
                else if (int.Parse(AI16_Config.PresentValue) == AI16_Config.States.IndexOf("Outside Air Flow") && _activePoints.ContainsKey("OAFLOW"))
                {
                    AnalogInput16 = _deviceDataService.GetAnalogObj(_activePoints["OAFLOW"].ToString());
                    return;
                }
                else if (int.Parse(AI16_Config.PresentValue) == AI16_Config.States.IndexOf("DAT Reset") && _activePoints.ContainsKey("DATRESET"))
                {
                    AnalogInput16 = _deviceDataService.GetAnalogObj(_activePoints["DATRESET"].ToString());
                    return;
                }
                else
                {
                    AnalogInput16 = new AnalogObj()
                    {
                        PresentValue = "32767.0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }
            }
        }

        /// <summary>
        /// Stops the timer before reading so a slow reply cannot let ticks pile up. OnReadDone
        /// starts the timer again when this read's reply arrives, unless the port is disconnected
        /// or the screen has closed.
        /// </summary>
        private async void OnTimerTick(object sender, EventArgs e)
        {
            if (sender != null)
            {
                pollingTimer.Stop();
                await _usbSerialComms.ReadNumericValueAsync(_statusGids.ToArray(), false, GetType().Name);
            }
        }

        /// <summary>
        /// On close, if the keypad unit command is cached as Off, sets it back to
        /// Utilities.SavedState and writes it. When SavedState is -1, Auto is used instead.
        /// Example: with SavedState -1 and "Auto" at index 2 of the state list, 2 is written. Any
        /// other current value leaves the command untouched.
        /// </summary>
        private async Task ResetSysCommand()
        {
            // Both ordinals come from the object found through GidData.GetGid, before
            // _activePoints is checked. IndexOf returns -1 for a state name the list lacks.
            int sysCommandOffOrdinal = _deviceDataService.GetMultistateObj(GidData.GetGid("KEYPADUNITCMD").ToString()).States.IndexOf("Off");
            int sysCommandAutoOrdinal = _deviceDataService.GetMultistateObj(GidData.GetGid("KEYPADUNITCMD").ToString()).States.IndexOf("Auto");
            if (_activePoints.ContainsKey("KEYPADUNITCMD"))
            {
                if (int.Parse(_deviceDataService.GetMultistatePV(_activePoints["KEYPADUNITCMD"].ToString())) == sysCommandOffOrdinal)
                {
                    var savedVal = 0;
                    // A SavedState of -1 counts as nothing saved.
                    if (Utilities.SavedState != -1)
                    {
                        savedVal = Utilities.SavedState;
                    }
                    else
                    {
                        savedVal = sysCommandAutoOrdinal;
                    }
                    // The cache is updated first, then that single gid is written.
                    _deviceDataService.UpdateValue(_activePoints["KEYPADUNITCMD"].ToString(), savedVal.ToString(), ObjectType.Multistate);
                    await _usbSerialComms.WriteNumericValueAsync(new int[] { _activePoints["KEYPADUNITCMD"] }, GetType().Name, false, null, true);
                }
            }
        }
        /// <summary>
        /// Dispose can be called by parent view when view is closed. Sets ManualOverrideMode to false which will allow BACnet
        /// to overwrite the Service Tool values
        /// </summary>
        public void Dispose()
        {
            // Cleared before the unsubscribes, so OnReadDone, if it still runs, neither restarts
            // polling nor refreshes.
            _viewLoaded = false;
            // Removing this handler keeps replies to the reset writes, and to any read still in
            // flight, from reaching OnReadDone after close.
            _eventAggregator.GetEvent<ReadDone>().Unsubscribe(OnReadDone);
            _eventAggregator.GetEvent<DeviceVerified>().Unsubscribe(OnConnected);
            _eventAggregator.GetEvent<PortSelectedEvent>().Unsubscribe(OnSelectedPortChanged);
            _eventAggregator.GetEvent<DisconnectEvent>().Unsubscribe(OnDisconnected);

            // Stops any pending tick. A read already sent still completes, but its reply is no
            // longer handled here.
            if (pollingTimer != null)
            {
                pollingTimer.Stop();
            }
            // The resets are sent only when PortNumber reports connected; otherwise no reset write
            // is attempted.
            if (_commsDataService.IsConnected(PortNumber))
            {
                // Both resets run on pool threads and are not awaited here.
                Task.Run(() => ResetOverrides());
                Task.Run(() => ResetSysCommand());
                // Blocks the calling thread for 500 ms before ManualOverrideEvent is published
                // with false. It does not wait on the two tasks themselves.
                Thread.Sleep(500);
            }
            // Resets variable in DataManager so Device Status screen will read in changed overridden values when switched into after this view is closed
            _eventAggregator.GetEvent<ManualOverrideEvent>().Publish(new ManualOverrideEventArgs() { IsInManualOverrideMode = false });
        }
    }
}
