/*
 * Backs a device configuration screen. It binds a fixed set of device points, reads them over a
 * USB serial link, tracks the user's edits and writes them back on save. The constructor resolves
 * point names to GIDs, binds each point to a property and subscribes to shared bus events.
 * ReadDone messages tagged with this view's type name count down _readCount, then mark the view
 * loaded and start a one-second DispatcherTimer that re-reads the read-only points. Saving checks
 * the unit state first; a running unit is shut down and waited on for up to 600 seconds before the
 * write, and WriteDone then triggers ResetSysCommand. Static fields _readCount, _count and
 * _updateValues are shared by every instance, and Dispose undoes the constructor's subscriptions.
 */
using BelroLia.Model.DataObjects;
using BelroLia.UI.DataServices;
using BelroLia.UI.Event;
using BelroLia.UI.UtilityFunctions;
using BelroLia.UI.Views.Services;
using Autofac;
using Prism.Commands;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using Timer = System.Windows.Threading.DispatcherTimer;

namespace BelroLia.UI.ViewModels
{
    /// <summary>
    /// Disposable because it holds bus subscriptions, a polling timer and a child Dashboard view
    /// model, all released in Dispose.
    /// </summary>
    public class DW_ConfigurationViewModel : BaseViewModel, IDisposable
    {

        /// <summary>
        /// Injected serial link used for every read and write here; the same instance is handed to
        /// the Dashboard view model.
        /// </summary>
        private Communications.Serial.UsbSerial.UsbSerialComms _usbSerialComms;

        /// <summary>
        /// GIDs resolved from _writePoints in the constructor. These editable points are read on
        /// connect and refresh, and written as one batch on save.
        /// </summary>
        private readonly List<int> _gidPointsToWrite;
        /// <summary>
        /// GIDs resolved from _readPoints. Only these are re-read on each polling tick.
        /// </summary>
        private readonly List<int> _gidPointsToRead;
        /// <summary>
        /// Stays false until the first counted ReadDone finishes the load. While false, the
        /// HasChanges setter ignores new values, so values arriving from the device do not count as
        /// user edits. OnDisconnected and Dispose reset it so the next read is treated as a fresh
        /// load.
        /// </summary>
        private bool _viewLoaded = false;
        /// <summary>
        /// Number of ReadDone events for this view to skip before the load counts as finished. The
        /// constructor sets 1 when it starts two reads, so the first ReadDone only decrements it
        /// and the second completes the load. It is static, so all instances share one counter.
        /// </summary>
        private static int _readCount = 0;

        /// <summary>
        /// UI-thread timer that acts as a one-shot: each tick stops it, and OnReadDone starts it
        /// again once the poll's read has returned.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer pollingTimer;

        /// <summary>
        /// Seconds elapsed in ShutdownUnit's wait loop, reset to 0 at the start of each shutdown
        /// and capped at 600.
        /// </summary>
        private static int _count = 0;
        /// <summary>
        /// State indexes found by text in the constructor. IndexOf gives -1 when a label is
        /// missing, and -1 then matches no real present value.
        /// </summary>
        private int _offStateIndex;
        private int _offCmdIndex;
        private int _alarmOffIdx;
        private int _cmdAutoIdx;

        private bool _isBusy;
        private string _busyText;

        /// <summary>
        /// Set by SaveParameters just before its write, and consumed by the next WriteDone for this
        /// view, so ResetSysCommand runs once per save.
        /// </summary>
        private static bool _updateValues = false;
        /// <summary>
        /// True only after ShutdownUnit has written the keypad Off command during this save.
        /// OnSaveExecute clears it, and ResetSysCommand clears it after restoring the command.
        /// </summary>
        private bool _cmdShutdown = false;

        #region Commands

        /// <summary>
        /// Enablement comes from OnSaveCanExecute. It is re-queried whenever HasChanges is set and
        /// on port change, connect and disconnect.
        /// </summary>
        public ICommand SaveCommand { get; private set; }
        public ICommand RefreshCommand { get; private set; }

        #endregion

        #region Binding Properties

        /// <summary>
        /// Each bound point property holds either the data service's live object for that point or
        /// a hidden placeholder built in LoadData, so bindings never meet a missing object.
        /// </summary>
        public MultistateObj UnitSize { get; set; }
        public MultistateObj Preheat { get; set; }
        public MultistateObj LoopType { get; set; }
        public MultistateObj TrendRate { get; set; }
        public MultistateObj ClgMeth { get; set; }
        public AnalogObj ACFM { get; set; }
        public AnalogObj StaticPress { get; set; }
        public AnalogObj FanExtend { get; set; }
        public AnalogObj Elevation { get; set; }
        /// <summary>
        /// FanMtrType and BlwrType come from _readPoints. LoadData does not add them to the object
        /// lists, so they take no part in the read/write filter, change tracking or save
        /// validation.
        /// </summary>
        public MultistateObj FanMtrType { get; set; }
        public MultistateObj BlwrType { get; set; }
        public MultistateObj FanMethod { get; set; }
        public MultistateObj FanConfig { get; set; }
        public MultistateObj AI4cfg { get; set; }
        public MultistateObj AI14cfg { get; set; }
        public MultistateObj AI16cfg { get; set; }
        public AnalogObj MinPreheatVolts { get; set; }
        public AnalogObj MaxPreheatVolts { get; set; }
        public MultistateObj Bi4_Polarity { get; set; }
        public MultistateObj BO3cfg { get; set; }
        public MultistateObj BO5cfg { get; set; }
        public MultistateObj BO13cfg { get; set; }
        public MultistateObj BO14cfg { get; set; }
        public MultistateObj BO4ReversingConfig { get; set; }
        public MultistateObj BO5ReversingConfig { get; set; }
        public MultistateObj BO6ReversingConfig { get; set; }
        public MultistateObj BO7ReversingConfig { get; set; }
        public MultistateObj BO13ReversingConfig { get; set; }
        public MultistateObj BO14ReversingConfig { get; set; }
        public MultistateObj DATTmpSens { get; set; }
        public MultistateObj DRTTmpSens { get; set; }
        public MultistateObj OATTmpSens { get; set; }
        public MultistateObj EWTTmpSens { get; set; }
        public MultistateObj LCTTmpSens { get; set; }
        public MultistateObj SRTTmpSens { get; set; }
        public MultistateObj CondOFSens { get; set; }
        public MultistateObj CO2RstSens { get; set; }
        public MultistateObj OutHumSens { get; set; }
        public MultistateObj InHumSens { get; set; }
        public MultistateObj PTSSens { get; set; }
        public MultistateObj PTDSens { get; set; }
        public MultistateObj SpcTmpSens { get; set; }
        public MultistateObj LWTSens { get; set; }
        public MultistateObj FrzStatSens { get; set; }
        public MultistateObj OAFlowSens { get; set; }
        public MultistateObj EnergyRecoveryConfig { get; set; }
        public MultistateObj DAT_ResetSensor { get; set; }
        /// <summary>
        /// Assignments are stored only once the view has loaded. A stored change raises
        /// PropertyChanged and publishes ConfigHasChangesEvent with the new value. Save enablement
        /// is re-queried on every assignment, even an ignored one.
        /// </summary>
        public override bool HasChanges
        {
            get => _hasChanges;
            set
            {

                // For example, HasChanges = true during the initial read leaves _hasChanges false
                // and publishes nothing.
                if (_hasChanges != value && _viewLoaded == true)
                {
                    _hasChanges = value;
                    OnPropertyChanged(nameof(HasChanges));
                    _eventAggregator.GetEvent<ConfigHasChangesEvent>()
                                    .Publish(new ConfigHasChangesEventArgs()
                                    {
                                        HasChanges = _hasChanges
                                    });
                }
                //Stops nullreference warning
                ((DelegateCommand)SaveCommand)?.RaiseCanExecuteChanged();
            }
        }
        public bool SaveToEEPROM { get; set; }
        /// <summary>
        /// Null until a port is known. Every connection check in this class tests for null before
        /// calling IsConnected.
        /// </summary>
        public string PortNumber { get; set; }
        /// <summary>
        /// Child status view model built in the constructor from the same services, port and serial
        /// link. It is disposed in Dispose.
        /// </summary>
        public IDW_StatusViewModel Dashboard { get; }

        /// <summary>
        /// Raised only for the duration of ShutdownSelected, so the view can block input while the
        /// unit is shut down and saved.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }
        /// <summary>
        /// Rewritten once per second by ShutdownUnit with the unit state, any substate text and,
        /// when not using the override, the remaining wait time.
        /// </summary>
        public string BusyText
        {
            get => _busyText;
            set
            {
                _busyText = value;
                OnPropertyChanged(nameof(BusyText));
            }
        }

        /// <summary>
        /// Controls the state of Expander1 in DW_Configurationview and persits
        /// the values of updates.
        /// </summary>
        private bool _isExpanded1;
        /// <summary>
        /// The setter writes to the expander service only when the value changes. The constructor
        /// restores the state into the backing field directly, so restoring does not write it back.
        /// </summary>
        public bool isExpander1
        {
            get => _isExpanded1;
            set
            {
                if (_isExpanded1 != value)
                {
                    _isExpanded1 = value;
                    // The view name and expander key must match the ones the constructor reads, or
                    // the saved state will not be found.
                    App.ExpanderStateService.SetState("DW_Configuration", "Expander1", value);
                    OnPropertyChanged(nameof(isExpander1));
                }
            }
        }

        /// <summary>
        /// Controls the state of Expander2 in DW_Configurationview and persits
        /// the values of updates.
        /// </summary>
        private bool _isExpanded2;
        public bool isExpander2
        {
            get => _isExpanded2;
            set
            {
                if (_isExpanded2 != value)
                {
                    _isExpanded2 = value;
                    App.ExpanderStateService.SetState("DW_Configuration", "Expander2", value);
                    OnPropertyChanged(nameof(isExpander2));
                }
            }
        }

        /// <summary>
        /// Controls the state of Expander3 in DW_Configurationview and persits
        /// the values of updates.
        /// </summary>
        private bool _isExpanded3;
        public bool isExpander3
        {
            get => _isExpanded3;
            set
            {
                if (_isExpanded3 != value)
                {
                    _isExpanded3 = value;
                    App.ExpanderStateService.SetState("DW_Configuration", "Expander3", value);
                    OnPropertyChanged(nameof(isExpander3));
                }
            }
        }

        /// <summary>
        /// Controls the state of Expander4 in DW_Configurationview and persits
        /// the values of updates.
        /// </summary>
        private bool _isExpanded4;
        public bool isExpander4
        {
            get => _isExpanded4;
            set
            {
                if (_isExpanded4 != value)
                {
                    _isExpanded4 = value;
                    App.ExpanderStateService.SetState("DW_Configuration", "Expander4", value);
                    OnPropertyChanged(nameof(isExpander4));
                }
            }
        }

        /// <summary>
        /// Controls the state of Expander5 in DW_Configurationview and persits
        /// the values of updates.
        /// </summary>
        private bool _isExpanded5;
        public bool isExpander5
        {
            get => _isExpanded5;
            set
            {
                if (_isExpanded5 != value)
                {
                    _isExpanded5 = value;
                    App.ExpanderStateService.SetState("DW_Configuration", "Expander5", value);
                    OnPropertyChanged(nameof(isExpander5));
                }
            }
        }

        /// <summary>
        /// Controls the state of Expander6 in DW_Configurationview and persits
        /// the values of updates.
        /// </summary>
        private bool _isExpanded6;
        public bool isExpander6
        {
            get => _isExpanded6;
            set
            {
                if (_isExpanded6 != value)
                {
                    _isExpanded6 = value;
                    App.ExpanderStateService.SetState("DW_Configuration", "Expander6", value);
                    OnPropertyChanged(nameof(isExpander6));
                }
            }
        }
        #endregion
        /// <summary>
        /// Read-only points, resolved to GIDs and polled every second by OnTimerTick.
        /// </summary>
        private List<string> _readPoints = new List<string> { "BLOWERTYPE", "FANMOTORTYPE" };
        /// <summary>
        /// Editable points. The resolved GIDs keep this order and are written as one array in
        /// SaveParameters. LoadData checks each name in _activePoints, so a name with no entry
        /// there gets a hidden placeholder.
        /// </summary>
        private List<string> _writePoints = new List<string> {
            "UNITTYPE",
            "PREHEATTYPE",
            "WATERLOOPTYPESP",
            "TRENDRATE",
            "ACFMVALUE",
            "STATICPRESSURE",
            "ELEVATION",
            "COOLINGMETHOD",
            "INDOORFANCONTROLMETHOD",
            "FANTYPE",
            "FANEXTEND",
            "ANALOGIN4_CONFIG",
            "ANALOGIN14_CONFIG",
            "ANALOGIN16_CONFIG",
            "BO3_CONFIG",
            "BO13_CONFIG",
            "BO14_CONFIG",
            "ALARMOUTCONFIG",
            "BO4_DIRECTIONSP",
            "BO5_DIRECTIONSP",
            "BO6_DIRECTIONSP",
            "BO7_DIRECTIONSP",
            "BO13_DIRECTIONSP",
            "BO14_DIRECTIONSP",
            "DATSENSOR",
            "DRTSENSOR",
            "OATSENSOR",
            "EWTSENSOR",
            "LCTSENSOR",
            "SRTSENSOR",
            "CONDENSATEOVERFLOWSENSOR",
            "BI4_DIRECTIONSP",
            "FANRESETSENSOR",
            "OAHSENSOR",
            "IAHSENSOR",
            "PTSSENSOR",
            "PTDSENSOR",
            "SPACETEMPSENSOR",
            "LWTSENSOR",
            "FREEZESTATSENSOR",
            "OAFLOWSENSOR",
            "ENERGYRECOVERYCONFIG",
            "PREHEATLIMIT2VOLTS",
            "PREHEATLIMIT1VOLTS",
            "DATRESETSENSOR"
        };
        /// <summary>
        /// Points used by the shutdown and restore logic. They are only registered in _activePoints
        /// and are never bulk-read or bulk-written.
        /// </summary>
        private List<string> _shutdownList = new List<string> { "UNITSTATE", "SUBSTATE", "KEYPADUNITCMD", "SHUTDOWNOVRD", "SAVEPARAMETERS" };

        public DW_ConfigurationViewModel(
            IDeviceDataService deviceDataService,
            ISerialCommsDataService serialCommsDataService,
            IMessageDialogService messageDialogService,
            IEventAggregator eventAggregator,
            Communications.Serial.UsbSerial.UsbSerialComms serialPort,
            string portNumber)
            : base(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator)
        {
            _usbSerialComms = serialPort;
            PortNumber = portNumber;

            // The type name set here is the same tag passed with every read and write, and it is
            // compared against ReadDone and WriteDone to pick out this view's results.
            Utilities.CurrentScreen = this.GetType().Name;

            var viewModelName = "DW_Configuration";

            //Rehydrate the expander state for the configview
            _isExpanded1 = App.ExpanderStateService.GetState(viewModelName, "Expander1");
            _isExpanded2 = App.ExpanderStateService.GetState(viewModelName, "Expander2");
            _isExpanded3 = App.ExpanderStateService.GetState(viewModelName, "Expander3");
            _isExpanded4 = App.ExpanderStateService.GetState(viewModelName, "Expander4");
            _isExpanded5 = App.ExpanderStateService.GetState(viewModelName, "Expander5");
            _isExpanded6 = App.ExpanderStateService.GetState(viewModelName, "Expander6");

            // Each subscription made here has a matching Unsubscribe in Dispose; adding one here
            // needs the same there.
            _eventAggregator.GetEvent<DeviceVerified>().Subscribe(OnConnected);
            _eventAggregator.GetEvent<PortSelectedEvent>().Subscribe(OnSelectedPortChanged);
            _eventAggregator.GetEvent<ReadDone>().Subscribe(OnReadDone);
            _eventAggregator.GetEvent<DisconnectEvent>().Subscribe(OnDisconnected);
            _eventAggregator.GetEvent<WriteDone>().Subscribe(OnWriteDone);
            _eventAggregator.GetEvent<ShutdownMsgResult>().Subscribe(OnShutdownMsgResult);

            // CreatePointList takes _activePoints by ref, so all three calls fill one shared map.
            // They must run before LoadData, which looks names up in that map.
            _gidPointsToRead = CreatePointList(_readPoints, ref _activePoints);
            _gidPointsToWrite = CreatePointList(_writePoints, ref _activePoints);
            // The returned GID list is discarded; only the map entries are needed here.
            CreatePointList(_shutdownList, ref _activePoints);

            // Commands are created after the backing state exists. The null-conditional calls
            // elsewhere cover any HasChanges set before this line.
            SaveCommand = new DelegateCommand(OnSaveExecute, OnSaveCanExecute);
            RefreshCommand = new DelegateCommand(OnRefreshExecute, OnRefreshCanExecute);

            // LoadData fills _analogObjList and _multistateObjList, which the visibility filter on
            // the next call needs.
            LoadData();

            //Sets Read/Write filter
            SetObjectReadWriteVisibility(CurrentUser, _analogObjList, _multistateObjList, null);

            //Check if client has read the device
            InitialLoadCheck("Configuration");

            // These use GidData directly rather than _activePoints. Each index is the position of
            // the label in that point's States list, -1 if absent.
            _offStateIndex = _deviceDataService.GetMultistateObj(GidData.GetGid("UNITSTATE").ToString()).States.IndexOf("Off");
            _offCmdIndex = _deviceDataService.GetMultistateObj(GidData.GetGid("KEYPADUNITCMD").ToString()).States.IndexOf("Off");
            // The "Off Alarm" state also counts as off, both in CheckUnitState and in
            // ShutdownUnit's wait loop.
            _alarmOffIdx = _deviceDataService.GetMultistateObj(GidData.GetGid("UNITSTATE").ToString()).States.IndexOf("Off Alarm");
            _cmdAutoIdx = _deviceDataService.GetMultistateObj(GidData.GetGid("KEYPADUNITCMD").ToString()).States.IndexOf("Auto");


            // One-second DispatcherTimer. It is not started here; OnReadDone starts it after the
            // first completed load.
            pollingTimer = new Timer
            {
                Interval = TimeSpan.FromMilliseconds(1000)
            };
            pollingTimer.Tick += OnTimerTick;
            Dashboard = new DW_StatusViewModel(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator, serialPort, portNumber);
            // When the device is already connected and in the Application state, both lists are
            // read now instead of waiting for DeviceVerified. _readCount is 1 so that the first of
            // the two ReadDone events is skipped and the second completes the load.
            if (PortNumber != null && _commsDataService.IsConnected(PortNumber) && _deviceDataService.GetDeviceState() == DeviceState.Application)
            {
                _readCount = 1;
                // Task.Run keeps the constructor from awaiting. Results come back only through
                // ReadDone, and the two reads may finish in either order.
                Task.Run(() => _usbSerialComms.ReadNumericValueAsync(_gidPointsToWrite.ToArray(), false, this.GetType().Name));
                Task.Run(() => _usbSerialComms.ReadNumericValueAsync(_gidPointsToRead.ToArray(), false, this.GetType().Name));
            }
        }

        /// <summary>
        /// For each point, binds the data service's object when its name is in _activePoints,
        /// otherwise a placeholder with PresentValue "0" and Visibility false. Real objects join
        /// the analog or multistate list used for filtering, change subscription and save
        /// validation. If a lookup throws, the error is shown and the properties after it keep
        /// their previous values.
        /// </summary>
        private void LoadData()
        {
            try
            {
                // Example: with UNITTYPE registered, UnitSize is the service object and joins the
                // list. Without it, UnitSize shows a single "---" state and stays hidden.
                UnitSize = _activePoints.ContainsKey("UNITTYPE") ? _deviceDataService.GetMultistateObj(_activePoints["UNITTYPE"].ToString()) : new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("UNITTYPE")) _multistateObjList.Add(UnitSize);

                Preheat = _activePoints.ContainsKey("PREHEATTYPE") ? _deviceDataService.GetMultistateObj(_activePoints["PREHEATTYPE"].ToString()) : new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("PREHEATTYPE")) _multistateObjList.Add(Preheat);

                LoopType = _activePoints.ContainsKey("WATERLOOPTYPESP") ? _deviceDataService.GetMultistateObj(_activePoints["WATERLOOPTYPESP"].ToString()) : new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("WATERLOOPTYPESP")) _multistateObjList.Add(LoopType);

                TrendRate = _activePoints.ContainsKey("TRENDRATE") ? _deviceDataService.GetMultistateObj(_activePoints["TRENDRATE"].ToString()) : new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("TRENDRATE")) _multistateObjList.Add(TrendRate);

                ClgMeth = _activePoints.ContainsKey("COOLINGMETHOD") ? _deviceDataService.GetMultistateObj(_activePoints["COOLINGMETHOD"].ToString()) : new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("COOLINGMETHOD")) _multistateObjList.Add(ClgMeth);

                // Analog placeholders use an empty EnglishUnits string in place of the States
                // list.
                ACFM = _activePoints.ContainsKey("ACFMVALUE") ? _deviceDataService.GetAnalogObj(_activePoints["ACFMVALUE"].ToString()) : new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                if (_activePoints.ContainsKey("ACFMVALUE")) _analogObjList.Add(ACFM);

                StaticPress = _activePoints.ContainsKey("STATICPRESSURE") ? _deviceDataService.GetAnalogObj(_activePoints["STATICPRESSURE"].ToString()) : new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                if (_activePoints.ContainsKey("STATICPRESSURE")) _analogObjList.Add(StaticPress);

                FanExtend = _activePoints.ContainsKey("FANEXTEND") ? _deviceDataService.GetAnalogObj(_activePoints["FANEXTEND"].ToString()) : new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                if (_activePoints.ContainsKey("FANEXTEND")) _analogObjList.Add(FanExtend);

                Elevation = _activePoints.ContainsKey("ELEVATION") ? _deviceDataService.GetAnalogObj(_activePoints["ELEVATION"].ToString()) : new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                if (_activePoints.ContainsKey("ELEVATION")) _analogObjList.Add(Elevation);

                // PREHEATLIMIT1VOLTS binds to the minimum and PREHEATLIMIT2VOLTS to the maximum
                // preheat voltage.
                MinPreheatVolts = _activePoints.ContainsKey("PREHEATLIMIT1VOLTS") ? _deviceDataService.GetAnalogObj(_activePoints["PREHEATLIMIT1VOLTS"].ToString()) : new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                if (_activePoints.ContainsKey("PREHEATLIMIT1VOLTS")) _analogObjList.Add(MinPreheatVolts);

                MaxPreheatVolts = _activePoints.ContainsKey("PREHEATLIMIT2VOLTS") ? _deviceDataService.GetAnalogObj(_activePoints["PREHEATLIMIT2VOLTS"].ToString()) : new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                if (_activePoints.ContainsKey("PREHEATLIMIT2VOLTS")) _analogObjList.Add(MaxPreheatVolts);

                FanConfig = _activePoints.ContainsKey("FANTYPE") ? _deviceDataService.GetMultistateObj(_activePoints["FANTYPE"].ToString()) : new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("FANTYPE")) _multistateObjList.Add(FanConfig);

                FanMtrType = _activePoints.ContainsKey("FANMOTORTYPE") ? _deviceDataService.GetMultistateObj(_activePoints["FANMOTORTYPE"].ToString()) : new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                BlwrType = _activePoints.ContainsKey("BLOWERTYPE") ? _deviceDataService.GetMultistateObj(_activePoints["BLOWERTYPE"].ToString()) : new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };

                FanMethod = _activePoints.ContainsKey("INDOORFANCONTROLMETHOD") ? _deviceDataService.GetMultistateObj(_activePoints["INDOORFANCONTROLMETHOD"].ToString()) : new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("INDOORFANCONTROLMETHOD")) _multistateObjList.Add(FanMethod);

                AI4cfg = _activePoints.ContainsKey("ANALOGIN4_CONFIG") ? _deviceDataService.GetMultistateObj(_activePoints["ANALOGIN4_CONFIG"].ToString()) : new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("ANALOGIN4_CONFIG")) _multistateObjList.Add(AI4cfg);

                AI14cfg = _activePoints.ContainsKey("ANALOGIN14_CONFIG") ? _deviceDataService.GetMultistateObj(_activePoints["ANALOGIN14_CONFIG"].ToString()) : new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("ANALOGIN14_CONFIG")) _multistateObjList.Add(AI14cfg);

                AI16cfg = _activePoints.ContainsKey("ANALOGIN16_CONFIG") ? _deviceDataService.GetMultistateObj(_activePoints["ANALOGIN16_CONFIG"].ToString()) : new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("ANALOGIN16_CONFIG")) _multistateObjList.Add(AI16cfg);

                BO3cfg = _activePoints.ContainsKey("BO3_CONFIG") ? _deviceDataService.GetMultistateObj(_activePoints["BO3_CONFIG"].ToString()) : new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("BO3_CONFIG")) _multistateObjList.Add(BO3cfg);

                // The ALARMOUTCONFIG point is bound to BO5cfg.
                BO5cfg = _activePoints.ContainsKey("ALARMOUTCONFIG") ? _deviceDataService.GetMultistateObj(_activePoints["ALARMOUTCONFIG"].ToString()) : new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("ALARMOUTCONFIG")) _multistateObjList.Add(BO5cfg);

                BO13cfg = _activePoints.ContainsKey("BO13_CONFIG") ? _deviceDataService.GetMultistateObj(_activePoints["BO13_CONFIG"].ToString()) : new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("BO13_CONFIG")) _multistateObjList.Add(BO13cfg);

                BO14cfg = _activePoints.ContainsKey("BO14_CONFIG") ? _deviceDataService.GetMultistateObj(_activePoints["BO14_CONFIG"].ToString()) : new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("BO14_CONFIG")) _multistateObjList.Add(BO14cfg);

                BO4ReversingConfig = _activePoints.ContainsKey("BO4_DIRECTIONSP") ? _deviceDataService.GetMultistateObj(_activePoints["BO4_DIRECTIONSP"].ToString()) : new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("BO4_DIRECTIONSP")) _multistateObjList.Add(BO4ReversingConfig);

                BO5ReversingConfig = _activePoints.ContainsKey("BO5_DIRECTIONSP") ? _deviceDataService.GetMultistateObj(_activePoints["BO5_DIRECTIONSP"].ToString()) : new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("BO5_DIRECTIONSP")) _multistateObjList.Add(BO5ReversingConfig);

                BO6ReversingConfig = _activePoints.ContainsKey("BO6_DIRECTIONSP") ? _deviceDataService.GetMultistateObj(_activePoints["BO6_DIRECTIONSP"].ToString()) : new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("BO6_DIRECTIONSP")) _multistateObjList.Add(BO6ReversingConfig);

                BO7ReversingConfig = _activePoints.ContainsKey("BO7_DIRECTIONSP") ? _deviceDataService.GetMultistateObj(_activePoints["BO7_DIRECTIONSP"].ToString()) : new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("BO7_DIRECTIONSP")) _multistateObjList.Add(BO7ReversingConfig);

                BO13ReversingConfig = _activePoints.ContainsKey("BO13_DIRECTIONSP") ? _deviceDataService.GetMultistateObj(_activePoints["BO13_DIRECTIONSP"].ToString()) : new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("BO13_DIRECTIONSP")) _multistateObjList.Add(BO13ReversingConfig);

                BO14ReversingConfig = _activePoints.ContainsKey("BO14_DIRECTIONSP") ? _deviceDataService.GetMultistateObj(_activePoints["BO14_DIRECTIONSP"].ToString()) : new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("BO14_DIRECTIONSP")) _multistateObjList.Add(BO14ReversingConfig);

                DATTmpSens = _activePoints.ContainsKey("DATSENSOR") ? _deviceDataService.GetMultistateObj(_activePoints["DATSENSOR"].ToString()) : new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("DATSENSOR")) _multistateObjList.Add(DATTmpSens);

                DRTTmpSens = _activePoints.ContainsKey("DRTSENSOR") ? _deviceDataService.GetMultistateObj(_activePoints["DRTSENSOR"].ToString()) : new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("DRTSENSOR")) _multistateObjList.Add(DRTTmpSens);

                OATTmpSens = _activePoints.ContainsKey("OATSENSOR") ? _deviceDataService.GetMultistateObj(_activePoints["OATSENSOR"].ToString()) : new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("OATSENSOR")) _multistateObjList.Add(OATTmpSens);

                EWTTmpSens = _activePoints.ContainsKey("EWTSENSOR") ? _deviceDataService.GetMultistateObj(_activePoints["EWTSENSOR"].ToString()) : new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("EWTSENSOR")) _multistateObjList.Add(EWTTmpSens);

                LCTTmpSens = _activePoints.ContainsKey("LCTSENSOR") ? _deviceDataService.GetMultistateObj(_activePoints["LCTSENSOR"].ToString()) : new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("LCTSENSOR")) _multistateObjList.Add(LCTTmpSens);

                SRTTmpSens = _activePoints.ContainsKey("SRTSENSOR") ? _deviceDataService.GetMultistateObj(_activePoints["SRTSENSOR"].ToString()) : new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("SRTSENSOR")) _multistateObjList.Add(SRTTmpSens);

                CondOFSens = _activePoints.ContainsKey("CONDENSATEOVERFLOWSENSOR") ? _deviceDataService.GetMultistateObj(_activePoints["CONDENSATEOVERFLOWSENSOR"].ToString()) : new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("CONDENSATEOVERFLOWSENSOR")) _multistateObjList.Add(CondOFSens);

                // The FANRESETSENSOR point is bound to CO2RstSens.
                CO2RstSens = _activePoints.ContainsKey("FANRESETSENSOR") ? _deviceDataService.GetMultistateObj(_activePoints["FANRESETSENSOR"].ToString()) : new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("FANRESETSENSOR")) _multistateObjList.Add(CO2RstSens);

                OutHumSens = _activePoints.ContainsKey("OAHSENSOR") ? _deviceDataService.GetMultistateObj(_activePoints["OAHSENSOR"].ToString()) : new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("OAHSENSOR")) _multistateObjList.Add(OutHumSens);

                InHumSens = _activePoints.ContainsKey("IAHSENSOR") ? _deviceDataService.GetMultistateObj(_activePoints["IAHSENSOR"].ToString()) : new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("IAHSENSOR")) _multistateObjList.Add(InHumSens);

                OAFlowSens = _activePoints.ContainsKey("OAFLOWSENSOR") ? _deviceDataService.GetMultistateObj(_activePoints["OAFLOWSENSOR"].ToString()) : new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("OAFLOWSENSOR")) _multistateObjList.Add(OAFlowSens);

                PTSSens = _activePoints.ContainsKey("PTSSENSOR") ? _deviceDataService.GetMultistateObj(_activePoints["PTSSENSOR"].ToString()) : new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("PTSSENSOR")) _multistateObjList.Add(PTSSens);

                PTDSens = _activePoints.ContainsKey("PTDSENSOR") ? _deviceDataService.GetMultistateObj(_activePoints["PTDSENSOR"].ToString()) : new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("PTDSENSOR")) _multistateObjList.Add(PTDSens);

                SpcTmpSens = _activePoints.ContainsKey("SPACETEMPSENSOR") ? _deviceDataService.GetMultistateObj(_activePoints["SPACETEMPSENSOR"].ToString()) : new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("SPACETEMPSENSOR")) _multistateObjList.Add(SpcTmpSens);

                LWTSens = _activePoints.ContainsKey("LWTSENSOR") ? _deviceDataService.GetMultistateObj(_activePoints["LWTSENSOR"].ToString()) : new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("LWTSENSOR")) _multistateObjList.Add(LWTSens);

                FrzStatSens = _activePoints.ContainsKey("FREEZESTATSENSOR") ? _deviceDataService.GetMultistateObj(_activePoints["FREEZESTATSENSOR"].ToString()) : new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("FREEZESTATSENSOR")) _multistateObjList.Add(FrzStatSens);

                DAT_ResetSensor = _activePoints.ContainsKey("DATRESETSENSOR") ? _deviceDataService.GetMultistateObj(_activePoints["DATRESETSENSOR"].ToString()) : new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("DATRESETSENSOR")) _multistateObjList.Add(DAT_ResetSensor);

                Bi4_Polarity = _activePoints.ContainsKey("BI4_DIRECTIONSP") ? _deviceDataService.GetMultistateObj(_activePoints["BI4_DIRECTIONSP"].ToString()) : new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("BI4_DIRECTIONSP")) _multistateObjList.Add(Bi4_Polarity);

                EnergyRecoveryConfig = _activePoints.ContainsKey("ENERGYRECOVERYCONFIG") ? _deviceDataService.GetMultistateObj(_activePoints["ENERGYRECOVERYCONFIG"].ToString()) : new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("ENERGYRECOVERYCONFIG")) _multistateObjList.Add(EnergyRecoveryConfig);
            }
            catch (Exception ex)
            {
                ShowDataPointExceptionMessage(this.GetType().Name, ex);
            }
        }

        #region CanExecutes
        /// <summary>
        /// Refresh depends only on a known, connected port, not on pending changes or errors.
        /// </summary>
        private bool OnRefreshCanExecute()
        {
            return PortNumber != null && _commsDataService.IsConnected(PortNumber);
        }
        #endregion

        #region Commands
        /// <summary>
        /// Only Yes proceeds; No and Cancel return without any action. The read here passes true as
        /// its second argument, where the constructor and OnConnected pass false. The success alert
        /// appears after the awaited read returns.
        /// </summary>
        private async void OnRefreshExecute()
        {
            var dialogResult = System.Windows.Forms.MessageBox.Show(
                "Do you want to refresh the Configuration?. This action cannot be undone.",
                "Refresh",
                 System.Windows.Forms.MessageBoxButtons.YesNoCancel,
                 System.Windows.Forms.MessageBoxIcon.Question);

            if (dialogResult == System.Windows.Forms.DialogResult.Yes)
            {
                await _usbSerialComms.ReadNumericValueAsync(_gidPointsToWrite.ToArray(), true, this.GetType().Name);
                _messageDialogService.ShowAlertDialog("Configuration has been successfully refreshed!", "Success", MessageIcon.Information);
            }
        }
        /// <summary>
        /// Also recomputes HasErrors as a side effect, scanning analog objects only and stopping at
        /// the first one in error. Example: changes made, port connected, one analog in error gives
        /// false. Any exception is shown as an alert and the method returns false.
        /// </summary>
        private bool OnSaveCanExecute()
        {
            HasErrors = false;
            try
            {
                foreach (AnalogObj ao in _analogObjList)
                {
                    if (ao.HasError)
                    {
                        HasErrors = true;
                        break;
                    }
                }

                return PortNumber != null && HasErrors == false && HasChanges
                    && _commsDataService.IsConnected(PortNumber);
            }
            catch (Exception ex)
            {
                _messageDialogService.ShowAlertDialog(string.Format("{0}", ex), "DW_Configuration OnSaveCanExecute Error", MessageIcon.Error);
            }
            return false;
        }

        /// <summary>
        /// Yes clears _cmdShutdown so that ResetSysCommand only restores a keypad command this save
        /// changed, then hands off to CheckUnitState. No and Cancel do nothing.
        /// </summary>
        private async void OnSaveExecute()
        {
            var dialogResult = System.Windows.Forms.MessageBox.Show(
                "Changes have been made. Do you want to save the changes?",
                "Save Changes",
                 System.Windows.Forms.MessageBoxButtons.YesNoCancel,
                 System.Windows.Forms.MessageBoxIcon.Question);

            if (dialogResult == System.Windows.Forms.DialogResult.Yes)
            {
                _cmdShutdown = false;
                await CheckUnitState();
            }
        }

        #endregion
        #region Events

        /// <summary>
        /// Updates the port and re-queries both commands; no read is started here.
        /// </summary>
        private void OnSelectedPortChanged(PortSelectedEventArgs obj)
        {
            PortNumber = obj.PortNumber;
            //Stops nullreference warning
            ((DelegateCommand)SaveCommand)?.RaiseCanExecuteChanged();
            ((DelegateCommand)RefreshCommand)?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Checks the port from the event rather than PortNumber, and reads only the editable
        /// points. With _readCount at 0, the ReadDone from this read completes the load.
        /// </summary>
        private async void OnConnected(DeviceVerifiedEventArgs args)
        {
            if (_commsDataService.IsConnected(args.PortNumber))
            {
                await _usbSerialComms.ReadNumericValueAsync(_gidPointsToWrite.ToArray(), false, this.GetType().Name);
            }
            //Stops nullreference warning
            ((DelegateCommand)SaveCommand)?.RaiseCanExecuteChanged();
            ((DelegateCommand)RefreshCommand)?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// HasChanges is cleared before _viewLoaded is reset, because the setter ignores values
        /// once _viewLoaded is false. Unsubscribing value changes keeps the next load's device
        /// values from counting as edits.
        /// </summary>
        private void OnDisconnected()
        {
            HasChanges = false;
            _viewLoaded = false;
            UnsubscribeValueChanged(_analogObjList, _multistateObjList, null);

            //Stops nullreference warning
            ((DelegateCommand)SaveCommand)?.RaiseCanExecuteChanged();
            ((DelegateCommand)RefreshCommand)?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// ReadDone is shared by all views, so only events tagged with this type name are handled.
        /// Pending skips in _readCount are consumed first. After that, a first completion finishes
        /// the load, and later completions restart polling. Example: constructor path with count 1
        /// — the first event drops it to 0, and the second sets _viewLoaded and starts the timer.
        /// </summary>
        private void OnReadDone(ReadDoneEventArgs args)
        {

            if (args.ViewModel == this.GetType().Name)
            {
                // A read that follows a save means the bound values now match the device, so
                // pending changes are cleared.
                if (_viewLoaded == true && args.AfterWrite == true)
                {
                    HasChanges = false;
                }

                if (_readCount <= 0)
                {
                    // Polling restarts only after ordinary reads of a loaded view on a live port,
                    // not after reads following a write.
                    if (pollingTimer != null && _commsDataService.IsConnected(PortNumber) &&
                    pollingTimer.IsEnabled == false && args.AfterWrite == false && _viewLoaded == true)
                    {
                        pollingTimer.Start();
                    }

                    if (_viewLoaded == false)
                    {
                        _viewLoaded = true;
                        // Value-change handlers are attached only now, after the device values are
                        // in place, so loading them did not flag edits.
                        SubscribeValueChanged(_analogObjList, _multistateObjList, null);
                        // Runs after _viewLoaded is set, so this assignment takes effect instead
                        // of being ignored.
                        HasChanges = false;
                        if (pollingTimer != null && pollingTimer.IsEnabled == false)
                        {
                            pollingTimer.Start();
                        }
                    }
                }
                else
                {
                    _readCount--;
                }


            }

        }

        /// <summary>
        /// Acts only on this view's writes, and only when SaveParameters has armed _updateValues.
        /// The flag is cleared before awaiting, so any later WriteDone for this view, including
        /// ones from ResetSysCommand's own writes, skips the reset.
        /// </summary>
        private async void OnWriteDone(WriteDoneArgs args)
        {
            if (args.ViewModel == this.GetType().Name)
            {
                if (_updateValues == true)
                {
                    if (_updateValues == true)
                    {
                        _updateValues = false;
                        await ResetSysCommand();
                    }
                    await Task.Delay(1000);
                }
            }
        }

        /// <summary>
        /// Yes shuts down through the keypad command (estop false). No uses the shutdown override
        /// (estop true). Any other result cancels the save and reports it.
        /// </summary>
        private async void OnShutdownMsgResult(ShutdownMsgResultArgs args)
        {
            if (args.result == MessageDialogResult.Yes)
            {
                await ShutdownSelected(false);
            }
            else if (args.result == MessageDialogResult.No)
            {
                await ShutdownSelected(true);
            }
            else
            {
                //cancelled
                _messageDialogService.ShowAlertDialog("Save cancelled.", "Save Configuration", MessageIcon.Information);
            }
        }
        #endregion
        #region private methods

        /// <summary>
        /// Without a UNITSTATE point, it saves at once. Otherwise, a present value equal to the Off
        /// or Off Alarm index also saves at once. Any other state publishes ShowShutdownMsg, and
        /// the save then continues in OnShutdownMsgResult. Example: if the Off index is 0, a
        /// present value of "0" saves immediately.
        /// </summary>
        private async Task CheckUnitState()
        {
            if (_activePoints.ContainsKey("UNITSTATE"))
            {
                int unitState = int.Parse(_deviceDataService.GetMultistatePV(_activePoints["UNITSTATE"].ToString()));
                if (unitState != _offStateIndex && unitState != _alarmOffIdx)
                {
                    _eventAggregator.GetEvent<ShowShutdownMsg>().Publish(new ShowShutdownMsgArgs { saveConfig = true });
                }
                else
                {
                    await SaveParameters();
                }
            }
            else
            {
                await SaveParameters();
            }
        }
        /// <summary>
        /// Wraps the shutdown and save in IsBusy and a pair of Downloading events. If ShutdownUnit
        /// throws, it is logged. When it reports failure or timeout, nothing is written and IsBusy
        /// is still cleared.
        /// </summary>
        private async Task ShutdownSelected(bool estop)
        {
            _eventAggregator.GetEvent<Downloading>().Publish(new DownloadingEventArgs { InProgress = true, Complete = false });
            IsBusy = true;

            // These locals hold GIDs, not values; 0 stands for a point that is not registered.
            int subState = _activePoints.ContainsKey("SUBSTATE") ? _activePoints["SUBSTATE"] : 0;
            int unitState = _activePoints.ContainsKey("UNITSTATE") ? _activePoints["UNITSTATE"] : 0;
            int command = _activePoints.ContainsKey("KEYPADUNITCMD") ? _activePoints["KEYPADUNITCMD"] : 0;
            int shutdownovrd = _activePoints.ContainsKey("SHUTDOWNOVRD") ? _activePoints["SHUTDOWNOVRD"] : 0;
            // Example: No was chosen (estop true) but SHUTDOWNOVRD is not registered, so
            // shutdownovrd is 0 and the keypad-command path is used instead.
            estop = shutdownovrd == 0 ? false : estop;

            // A shutdown is attempted only when both the unit state and keypad command points
            // exist; otherwise the save goes ahead without one.
            if (unitState != 0 && command != 0)
            {
                bool check;
                try
                {
                    check = await ShutdownUnit(_offStateIndex, unitState, command, _offCmdIndex, _alarmOffIdx, estop, shutdownovrd, subState);
                }
                catch (Exception ex)
                {
                    Utilities.AddLogMessage("ShutdownUnit failed: " + ex.Message, MessageIcon.Error);
                    check = false;
                }
                if (check == true)
                {
                    await SaveParameters();
                }
            }
            else
            {
                await SaveParameters();
            }
            IsBusy = false;
            _eventAggregator.GetEvent<Downloading>().Publish(new DownloadingEventArgs { InProgress = false, Complete = false });
        }

        /// <summary>
        /// Sends one shutdown request, either override value 2 on estopGID or the Off index on
        /// sysCmdGID. It then checks once a second until the state reaches offState or
        /// alarmOffState, the port is lost, or 600 seconds pass. It returns true only if the loop
        /// ended with the counter under 600 and the port still connected.
        /// </summary>
        private async Task<bool> ShutdownUnit(int offState, int stateGID, int sysCmdGID, int offCmdIndex, int alarmOffState, bool eStop, int estopGID, int subStateGID)
        {
            // The loop rereads PresentValue from this same object on each pass, so it sees
            // progress only if that object is updated while waiting.
            MultistateObj currentState = _deviceDataService.GetMultistateObj(stateGID.ToString());
            _count = 0;
            // The state label is found by using the parsed present value as an index into the
            // point's States list.
            BusyText = "Waiting for unit to shutdown." + Environment.NewLine + "Current State: " + _deviceDataService.GetMultistateObj(stateGID.ToString()).States[int.Parse(_deviceDataService.GetMultistatePV(stateGID.ToString()))];
            if (eStop)
            {
                if (subStateGID != 0)
                {
                    // In override mode, a nonzero substate adds its label and no countdown is
                    // shown.
                    BusyText = int.Parse(_deviceDataService.GetMultistatePV(subStateGID.ToString())) != 0 ? $"{BusyText } - {_deviceDataService.GetMultistateObj(subStateGID.ToString()).States[int.Parse(_deviceDataService.GetMultistatePV(subStateGID.ToString()))]}" : BusyText;
                }
            }
            else
            {
                if (subStateGID != 0)
                {
                    // Without the override, a nonzero substate adds its label, otherwise the
                    // remaining time is shown. Example: _count 75 leaves 525 seconds, formatted as
                    // "8m 45s"; _count 0 shows "10m 00s".
                    BusyText = int.Parse(_deviceDataService.GetMultistatePV(subStateGID.ToString())) != 0 ? $"{BusyText } - {_deviceDataService.GetMultistateObj(subStateGID.ToString()).States[int.Parse(_deviceDataService.GetMultistatePV(subStateGID.ToString()))]}" : BusyText + Environment.NewLine + "Time Remaining: " + TimeSpan.FromSeconds(600 - _count).ToString(@"m\m\ ss\s");
                }
                else
                {
                    BusyText = BusyText + Environment.NewLine + "Time Remaining: " + TimeSpan.FromSeconds(600 - _count).ToString(@"m\m\ ss\s");
                }
            }
            if (eStop)
            {
                // The override is updated as an analog value and written alone. ResetSysCommand
                // returns it to 0 after the save.
                _deviceDataService.UpdateValue(estopGID.ToString(), "2", ObjectType.Analog);
                await _usbSerialComms.WriteNumericValueAsync(new int[] { estopGID }, this.GetType().Name, false);
            }
            else
            {
                // Keeps the current keypad command in Utilities.SavedState and sets _cmdShutdown,
                // so that ResetSysCommand can put the command back once the save is written.
                Utilities.SavedState = int.Parse(_deviceDataService.GetMultistatePV(sysCmdGID.ToString()));
                _cmdShutdown = true;
                _deviceDataService.UpdateValue(sysCmdGID.ToString(), offCmdIndex.ToString(), ObjectType.Multistate);
                await _usbSerialComms.WriteNumericValueAsync(new int[] { sysCmdGID }, this.GetType().Name, false);
            }

            // Each condition ends the wait: unit off, unit in alarm-off, port gone or
            // disconnected, or 600 one-second passes.
            while (int.Parse(currentState.PresentValue) != offState && int.Parse(currentState.PresentValue) != alarmOffState && PortNumber != null && _commsDataService.IsConnected(PortNumber) && _count < 600)
            {
                await Task.Delay(1000);
                _count++;
                BusyText = "Waiting for unit to shutdown." + Environment.NewLine + "Current State: " + _deviceDataService.GetMultistateObj(stateGID.ToString()).States[int.Parse(_deviceDataService.GetMultistatePV(stateGID.ToString()))];
                if (eStop)
                {
                    if (subStateGID != 0)
                    {
                        BusyText = int.Parse(_deviceDataService.GetMultistatePV(subStateGID.ToString())) != 0 ? $"{BusyText } - {_deviceDataService.GetMultistateObj(subStateGID.ToString()).States[int.Parse(_deviceDataService.GetMultistatePV(subStateGID.ToString()))]}" : BusyText;
                    }
                }
                else
                {
                    if (subStateGID != 0)
                    {
                        BusyText = int.Parse(_deviceDataService.GetMultistatePV(subStateGID.ToString())) != 0 ? $"{BusyText } - {_deviceDataService.GetMultistateObj(subStateGID.ToString()).States[int.Parse(_deviceDataService.GetMultistatePV(subStateGID.ToString()))]}" : BusyText + Environment.NewLine + "Time Remaining: " + TimeSpan.FromSeconds(600 - _count).ToString(@"m\m\ ss\s");
                    }
                    else
                    {
                        BusyText = BusyText + Environment.NewLine + "Time Remaining: " + TimeSpan.FromSeconds(600 - _count).ToString(@"m\m\ ss\s");
                    }
                }
            }
            return !(_count >= 600 || PortNumber == null || !_commsDataService.IsConnected(PortNumber));
        }

        /// <summary>
        /// Arms _updateValues before writing, so the WriteDone for this write runs ResetSysCommand.
        /// When a SAVEPARAMETERS point exists, its GID goes with the batch and the third argument
        /// is true; otherwise the batch is written without it. Saved changes are reported and
        /// cleared only after the write returns.
        /// </summary>
        private async Task SaveParameters()
        {
            _updateValues = true;
            if (_activePoints.ContainsKey("SAVEPARAMETERS"))
            {
                await _usbSerialComms.WriteNumericValueAsync(_gidPointsToWrite.ToArray(), this.GetType().Name, true, _activePoints["SAVEPARAMETERS"]);
            }
            else
            {
                await _usbSerialComms.WriteNumericValueAsync(_gidPointsToWrite.ToArray(), this.GetType().Name, false, null, false);
            }
            ShowChangesSaved();
            HasChanges = false;
        }

        private async Task ResetSysCommand()
        {
            // If this save shut the unit down by keypad command and it is still Off, it is restored
            // to the command saved before shutdown. When none was saved (-1), it falls back to Auto.
            // Only one restore write is sent, so the override below is left as is in that case.
            if (_activePoints.ContainsKey("KEYPADUNITCMD"))
            {
                if (_cmdShutdown && int.Parse(_deviceDataService.GetMultistatePV(_activePoints["KEYPADUNITCMD"].ToString())) == _offCmdIndex)
                {
                    _cmdShutdown = false;
                    if (Utilities.SavedState != -1)
                    {
                        _deviceDataService.UpdateValue(_activePoints["KEYPADUNITCMD"].ToString(), Utilities.SavedState.ToString(), ObjectType.Multistate);
                    }
                    else
                    {
                        _deviceDataService.UpdateValue(_activePoints["KEYPADUNITCMD"].ToString(), _cmdAutoIdx.ToString(), ObjectType.Multistate);
                    }
                    await _usbSerialComms.WriteNumericValueAsync(new int[] { _activePoints["KEYPADUNITCMD"] }, this.GetType().Name, false, null, true);
                    return;
                }
            }
            // Reached when no keypad restore was written. A nonzero override, such as the 2
            // written by ShutdownUnit, is set back to 0 and written.
            if (_activePoints.ContainsKey("SHUTDOWNOVRD"))
            {
                if (int.Parse(_deviceDataService.GetAnalogPV(_activePoints["SHUTDOWNOVRD"].ToString())) != 0)
                {
                    _deviceDataService.UpdateValue(_activePoints["SHUTDOWNOVRD"].ToString(), "0", ObjectType.Analog);
                    await _usbSerialComms.WriteNumericValueAsync(new int[] { _activePoints["SHUTDOWNOVRD"] }, this.GetType().Name, false, null, true);
                }
            }
        }

        /// <summary>
        /// The timer is stopped first so that ticks do not pile up while the read is pending.
        /// _readCount is zeroed so that the ReadDone from this poll is not skipped and restarts the
        /// timer, giving one poll per second plus read time.
        /// </summary>
        private async void OnTimerTick(object sender, EventArgs e)
        {
            if (sender != null)
            {
                pollingTimer.Stop();
                _readCount = 0;
                await _usbSerialComms.ReadNumericValueAsync(_gidPointsToRead.ToArray(), false, this.GetType().Name);
            }
        }
        #endregion

        #region IDisposable

        /// <summary>
        /// Stops polling, removes every bus subscription made in the constructor, and clears
        /// HasChanges while _viewLoaded is still true so that the clear takes effect. It then
        /// detaches value-change handlers and disposes the Dashboard.
        /// </summary>
        public void Dispose()
        {
            pollingTimer.Stop();
            _eventAggregator.GetEvent<DeviceVerified>().Unsubscribe(OnConnected);
            _eventAggregator.GetEvent<PortSelectedEvent>().Unsubscribe(OnSelectedPortChanged);
            _eventAggregator.GetEvent<ReadDone>().Unsubscribe(OnReadDone);
            _eventAggregator.GetEvent<DisconnectEvent>().Unsubscribe(OnDisconnected);
            _eventAggregator.GetEvent<WriteDone>().Unsubscribe(OnWriteDone);
            _eventAggregator.GetEvent<ShutdownMsgResult>().Unsubscribe(OnShutdownMsgResult);

            HasChanges = false;
            _viewLoaded = false;
            UnsubscribeValueChanged(_analogObjList, _multistateObjList, null);
            Dashboard.Dispose();
        }

        #endregion
    }
}
