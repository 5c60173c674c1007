/*
 * Shows and edits sensor input offsets on a device linked over USB serial, next to the live
 * readings they correct. The constructor turns three name lists into point ids and builds the
 * bound objects from the device data service. When the port is connected and the device is in the
 * application state, it also starts three reads. Each completed read arrives as a ReadDone event,
 * and the static _count skips all but the last expected one. That last event marks the view
 * loaded, maps the configured analog inputs, starts change tracking and starts a one-second
 * polling loop. Save writes the offset list back, Refresh rereads it, and disconnect or Dispose
 * stop polling and reset the shared state.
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
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;

namespace BelroLia.UI.ViewModels
{
    /// <summary>
    /// Fields and members used below but not declared here, such as _activePoints, _analogObjList,
    /// _hasChanges, HasErrors, CurrentUser and the injected services, come from BaseViewModel.
    /// </summary>
    public class DW_InputOffsetsViewModel : BaseViewModel, IDisposable
    {
        #region fields
        /// <summary>
        /// Serial link used for every read and write in this class; it is handed in by the caller
        /// and is not disposed here.
        /// </summary>
        private UsbSerialComms _usbSerialComms;
        /// <summary>
        /// Names of the offset points. The ids built from them are read at construction and on
        /// connect, written by Save and reread by Refresh. LoadData looks each name up in
        /// _activePoints, and a name missing there yields a hidden placeholder instead of a device
        /// object.
        /// </summary>
        private readonly List<string> _setpoints = new List<string>
        {
            "DAT_OFFSET",
            "DRT_OFFSET",
            "OAT_OFFSET",
            "EWT_OFFSET",
            "LCT_OFFSET",
            "SRT_OFFSET",
            "CONDENSATEOVERFLOWOFFSET",
            "ANALOGIN14_OFFSET",
            "OAH_OFFSET",
            "ANALOGIN16_OFFSET",
            "PTS_OFFSET",
            "PTD_OFFSET",
            "SETPOINTADJUSTOFFSET",
            "ROOMSENSORSYSTEMMODEOFFSET",
            "ROOMSENSORFANSPDOFFSET",
            "ANALOGIN4_OFFSET",
            "LINEVOLTAGEOFFSET"
        };
        /// <summary>
        /// Names of the three input configuration points plus SAVEPARAMETERS, read once from the
        /// constructor. The three config values later decide which polled reading
        /// UpdateConfiguredAnalogInputs binds to AnaIn4, AnaIn14 and AnaIn16.
        /// </summary>
        private readonly List<string> _configPoints = new List<string>
        {
            "ANALOGIN14_CONFIG",
            "ANALOGIN16_CONFIG",
            "ANALOGIN4_CONFIG",
            "SAVEPARAMETERS"
        };
        /// <summary>
        /// Names of the live readings; the ids built from them are read on connect and then again
        /// on each polling tick.
        /// </summary>
        private readonly List<string> _pollingPoints = new List<string>
        {
            "DAT",
            "DRT",
            "OAT",
            "EWT",
            "LCT",
            "SRT",
            "CONDENSATEOVERFLOWCOUNTS",
            "DSP",
            "OAH",
            "BSP",
            "CO2",
            "AIRESET",
            "IAH",
            "OAFLOW",
            "PTS",
            "PTD",
            "SETPOINTADJUST",
            "ROOMSENSORSYSTEMMODECOUNTS",
            "ROOMSENSORFANSPDCOUNTS",
            "SPACETEMPTENANTOVRD",
            "LINEVOLTAGE",
            "LWT",
            "DATRESET"
        };
        /// <summary>
        /// Ids built from _setpoints in the constructor; this same list is used for reads, Refresh,
        /// Save and the save prompt in Dispose.
        /// </summary>
        private readonly List<int> _gidPointsToWrite;
        /// <summary>
        /// Ids built from _pollingPoints, reread each time the timer fires.
        /// </summary>
        private readonly List<int> _gidPointsToPoll;
        /// <summary>
        /// Ids built from _configPoints, read only from the constructor.
        /// </summary>
        private readonly List<int> _gidPointsToRead;
        /// <summary>
        /// Number of matching ReadDone events still to skip before OnReadDone acts. It is static,
        /// so every instance of this view model shares one counter. Example: the constructor sets 2
        /// and starts three reads, so the first two ReadDone events drop it to 1 and then 0, and
        /// the third runs the load logic.
        /// </summary>
        private static int _count;
        /// <summary>
        /// False until the first full read completes. While false, the HasChanges setter drops new
        /// values, so values arriving during the load are not counted as pending edits.
        /// </summary>
        private bool _viewLoaded = false;
        /// <summary>
        /// One-second timer that drives polling one read at a time: each tick stops it, and
        /// OnReadDone starts it again once that read's ReadDone arrives.
        /// </summary>
        private DispatcherTimer pollingTimer;
        #endregion fields

        #region Commands

        /// <summary>
        /// Publishes a ChangeToolsView request naming ToolMenu.Home.
        /// </summary>
        public ICommand BackToHome { get; private set; }
        public ICommand SaveCommand { get; private set; }
        public ICommand RefreshCommand { get; private set; }

        #endregion Commands

        #region Properties
        /// <summary>
        /// Offset objects, one per name in _setpoints. Those found in _activePoints are also added
        /// to _analogObjList, which feeds the error scan in OnSaveCanExecute and the value-changed
        /// subscriptions.
        /// </summary>
        public AnalogObj OfSptAdj { get; set; }
        public AnalogObj OfRSSysMode { get; set; }
        public AnalogObj OfRSFanSpd { get; set; }
        public AnalogObj Ofai4 { get; set; }
        public AnalogObj OfPTS { get; set; }
        public AnalogObj OfPTD { get; set; }
        public AnalogObj OfDAT { get; set; }
        public AnalogObj OfDRT { get; set; }
        public AnalogObj OfOAT { get; set; }
        public AnalogObj OfEWT { get; set; }
        public AnalogObj OfLCT { get; set; }
        public AnalogObj OfSRT { get; set; }
        public AnalogObj OfCondOFlw { get; set; }
        public AnalogObj Ofai14 { get; set; }
        public AnalogObj OfHumOut { get; set; }
        public AnalogObj Ofai16 { get; set; }
        public AnalogObj OfLnVlt { get; set; }
        /// <summary>
        /// Live readings shown beside their offsets. They are never added to _analogObjList, so
        /// they stay out of the error scan and the value-changed subscriptions.
        /// </summary>
        public AnalogObj SptAdj { get; set; }
        public AnalogObj aiRSSysMode { get; set; }
        public AnalogObj aiRSFanSpd { get; set; }

        /// <summary>
        /// Backing field for the reading shown for analog input 4; it stays null unless CfgAnIn4
        /// selects a point.
        /// </summary>
        private AnalogObj _anaIn4;

        /// <summary>
        /// Raises PropertyChanged because it is assigned after the view has loaded, unlike the
        /// auto-properties, which are set only in LoadData during construction.
        /// </summary>
        public AnalogObj AnaIn4
        {
            get { return _anaIn4; }
            set
            {
                _anaIn4 = value;
                OnPropertyChanged("AnaIn4");
            }
        }

        public AnalogObj PTS { get; set; }
        public AnalogObj PTD { get; set; }
        public AnalogObj DAT { get; set; }
        public AnalogObj DRT { get; set; }
        public AnalogObj OAT { get; set; }
        public AnalogObj EWT { get; set; }
        public AnalogObj LCT { get; set; }
        public AnalogObj SRT { get; set; }
        public AnalogObj CondOvFlw { get; set; }
        private AnalogObj _anaIn14;

        /// <summary>
        /// Same pattern as AnaIn4, chosen from five polled points by CfgAnIn14.
        /// </summary>
        public AnalogObj AnaIn14
        {
            get { return _anaIn14; }
            set
            {
                _anaIn14 = value;
                OnPropertyChanged("AnaIn14");
            }
        }

        public AnalogObj HumOut { get; set; }
        private AnalogObj _anaIn16;

        /// <summary>
        /// Same pattern as AnaIn4, chosen from three polled points by CfgAnIn16.
        /// </summary>
        public AnalogObj AnaIn16
        {
            get { return _anaIn16; }
            set
            {
                _anaIn16 = value;
                OnPropertyChanged("AnaIn16");
            }
        }

        public AnalogObj LnVlt { get; set; }
        /// <summary>
        /// Multistate configuration objects whose PresentValue, parsed as an integer, picks the
        /// reading for AnaIn4, AnaIn14 and AnaIn16 and shows or hides the matching offset; a value
        /// of 0 hides it.
        /// </summary>
        public MultistateObj CfgAnIn4 { get; set; }
        public MultistateObj CfgAnIn14 { get; set; }
        public MultistateObj CfgAnIn16 { get; set; }

        /// <summary>
        /// Accepts a new value only once _viewLoaded is true; before that the assignment is
        /// dropped. Either way SaveCommand re-evaluates. Code that resets state must therefore
        /// clear HasChanges before clearing _viewLoaded, as OnDisconnected and Dispose do.
        /// </summary>
        public override bool HasChanges
        {
            get { return _hasChanges; }
            set
            {
                if (_hasChanges != value)
                {
                    if (_viewLoaded)
                    {
                        _hasChanges = value;
                        OnPropertyChanged("HasChanges");
                    }
                }

                ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
            }
        }

        public bool SaveToEEPROM { get; set; }

        /// <summary>
        /// Port this view talks to. Null means no port is chosen, which keeps Save and Refresh
        /// disabled; PortSelectedEvent updates it.
        /// </summary>
        public string PortNumber { get; set; }

        /// <summary>
        /// Gets the dashboard
        /// </summary>
        /// <value>The status-bar.</value>
        public IDW_StatusViewModel Dashboard { get; }

        #endregion Properties

        #region ctor

        /// <summary>
        /// Order matters here. The id lists are built, with _activePoints passed by reference,
        /// before LoadData looks names up in it. The commands exist before anything raises
        /// CanExecuteChanged, and the subscriptions are made before any read starts so no ReadDone
        /// is missed.
        /// </summary>
        public DW_InputOffsetsViewModel(IDeviceDataService deviceDataService,
            ISerialCommsDataService serialCommsDataService,
            IMessageDialogService messageDialogService,
            IEventAggregator eventAggregator,
            UsbSerialComms serialPort, string portNumber)
            : base(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator)
        {
            BackToHome = new DelegateCommand(ExecuteBackToHome);
            _usbSerialComms = serialPort;
            Utilities.CurrentScreen = GetType().Name;
            PortNumber = portNumber;
            // Each call turns one name list into ids; the same _activePoints dictionary is passed
            // by reference to all three.
            _gidPointsToWrite = CreatePointList(_setpoints, ref _activePoints);
            _gidPointsToPoll = CreatePointList(_pollingPoints, ref _activePoints);
            _gidPointsToRead = CreatePointList(_configPoints, ref _activePoints);

            // A new DispatcherTimer starts disabled; the first Start comes from OnReadDone after
            // the initial reads finish.
            pollingTimer = new DispatcherTimer();
            pollingTimer.Interval = TimeSpan.FromMilliseconds(1000);
            pollingTimer.Tick += OnTimerTick;

            // These four subscriptions are undone in Dispose; any subscription added here needs a
            // matching Unsubscribe there.
            _eventAggregator.GetEvent<DeviceVerified>().Subscribe(OnConnected);
            _eventAggregator.GetEvent<PortSelectedEvent>().Subscribe(OnSelectedPortChanged);
            _eventAggregator.GetEvent<ReadDone>().Subscribe(OnReadDone);
            _eventAggregator.GetEvent<DisconnectEvent>().Subscribe(OnDisconnected);
            SaveCommand = new DelegateCommand(OnSaveExecute, OnSaveCanExecute);
            RefreshCommand = new DelegateCommand(OnRefreshExecute, OnRefreshCanExecute);

            // LoadData must run before the two visibility calls, which read _analogObjList and the
            // CfgAnIn objects that it fills.
            LoadData();
            // Sets read/write visibility of the offsets collected by LoadData for CurrentUser.
            SetObjectReadWriteVisibility(CurrentUser, _analogObjList);
            SetConfigurationVisibility();
            InitialLoadCheck("Input Offsets");
            // The status panel shares the services, serial link and port; it is disposed at the
            // end of Dispose.
            Dashboard = new DW_StatusViewModel(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator, serialPort, portNumber);
            // Initial reads happen only with a connected port and the device in its application
            // state; otherwise loading waits for a DeviceVerified event.
            if (PortNumber != null && _commsDataService.IsConnected(PortNumber))
            {
                if (_deviceDataService.GetDeviceState() == DeviceState.Application)
                {
                    // Three reads start below, so two ReadDone events are skipped and the third
                    // finishes the load. The reads run on pool threads without being awaited, so
                    // their completions may arrive in any order; only their number matters.
                    _count = 2;
                    Task.Run(() =>
                   _usbSerialComms.ReadNumericValueAsync(_gidPointsToWrite.ToArray(), false, GetType().Name));
                    Task.Run(() =>
                    _usbSerialComms.ReadNumericValueAsync(_gidPointsToRead.ToArray(), false, GetType().Name));
                    Task.Run(() =>
                    _usbSerialComms.ReadNumericValueAsync(_gidPointsToPoll.ToArray(), false, GetType().Name));
                }
            }
        }

        #endregion ctor

        #region funcs

        /// <summary>
        /// Load data from the database
        /// </summary>
        private void LoadData()
        {
            // Each block either fetches the device object for the id stored under a name in
            // _activePoints, or, when the name is absent, makes a hidden placeholder with value 0,
            // so each property ends up holding an object. Only the seventeen offset objects go
            // into _analogObjList. If a lookup throws, the catch reports it and every property
            // after that point stays null, since this runs only from the constructor.
            try
            {
                if (_activePoints.ContainsKey("SETPOINTADJUSTOFFSET"))
                {
                    OfSptAdj = _deviceDataService.GetAnalogObj(_activePoints["SETPOINTADJUSTOFFSET"].ToString());
                    _analogObjList.Add(OfSptAdj);
                }
                else
                {
                    OfSptAdj = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("ROOMSENSORSYSTEMMODEOFFSET"))
                {
                    OfRSSysMode = _deviceDataService.GetAnalogObj(_activePoints["ROOMSENSORSYSTEMMODEOFFSET"].ToString());
                    _analogObjList.Add(OfRSSysMode);
                }
                else
                {
                    OfRSSysMode = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("ROOMSENSORFANSPDOFFSET"))
                {
                    OfRSFanSpd = _deviceDataService.GetAnalogObj(_activePoints["ROOMSENSORFANSPDOFFSET"].ToString());
                    _analogObjList.Add(OfRSFanSpd);
                }
                else
                {
                    OfRSFanSpd = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("ANALOGIN4_OFFSET"))
                {
                    Ofai4 = _deviceDataService.GetAnalogObj(_activePoints["ANALOGIN4_OFFSET"].ToString());
                    _analogObjList.Add(Ofai4);
                }
                else
                {
                    Ofai4 = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("PTS_OFFSET"))
                {
                    OfPTS = _deviceDataService.GetAnalogObj(_activePoints["PTS_OFFSET"].ToString());
                    _analogObjList.Add(OfPTS);
                }
                else
                {
                    OfPTS = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("PTD_OFFSET"))
                {
                    OfPTD = _deviceDataService.GetAnalogObj(_activePoints["PTD_OFFSET"].ToString());
                    _analogObjList.Add(OfPTD);
                }
                else
                {
                    OfPTD = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("DAT_OFFSET"))
                {
                    OfDAT = _deviceDataService.GetAnalogObj(_activePoints["DAT_OFFSET"].ToString());
                    _analogObjList.Add(OfDAT);
                }
                else
                {
                    OfDAT = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("DRT_OFFSET"))
                {
                    OfDRT = _deviceDataService.GetAnalogObj(_activePoints["DRT_OFFSET"].ToString());
                    _analogObjList.Add(OfDRT);
                }
                else
                {
                    OfDRT = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("OAT_OFFSET"))
                {
                    OfOAT = _deviceDataService.GetAnalogObj(_activePoints["OAT_OFFSET"].ToString());
                    _analogObjList.Add(OfOAT);
                }
                else
                {
                    OfOAT = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("EWT_OFFSET"))
                {
                    OfEWT = _deviceDataService.GetAnalogObj(_activePoints["EWT_OFFSET"].ToString());
                    _analogObjList.Add(OfEWT);
                }
                else
                {
                    OfEWT = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("LCT_OFFSET"))
                {
                    OfLCT = _deviceDataService.GetAnalogObj(_activePoints["LCT_OFFSET"].ToString());
                    _analogObjList.Add(OfLCT);
                }
                else
                {
                    OfLCT = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("SRT_OFFSET"))
                {
                    OfSRT = _deviceDataService.GetAnalogObj(_activePoints["SRT_OFFSET"].ToString());
                    _analogObjList.Add(OfSRT);
                }
                else
                {
                    OfSRT = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("CONDENSATEOVERFLOWOFFSET"))
                {
                    OfCondOFlw = _deviceDataService.GetAnalogObj(_activePoints["CONDENSATEOVERFLOWOFFSET"].ToString());
                    _analogObjList.Add(OfCondOFlw);
                }
                else
                {
                    OfCondOFlw = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("ANALOGIN14_OFFSET"))
                {
                    Ofai14 = _deviceDataService.GetAnalogObj(_activePoints["ANALOGIN14_OFFSET"].ToString());
                    _analogObjList.Add(Ofai14);
                }
                else
                {
                    Ofai14 = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("OAH_OFFSET"))
                {
                    OfHumOut = _deviceDataService.GetAnalogObj(_activePoints["OAH_OFFSET"].ToString());
                    _analogObjList.Add(OfHumOut);
                }
                else
                {
                    OfHumOut = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("ANALOGIN16_OFFSET"))
                {
                    Ofai16 = _deviceDataService.GetAnalogObj(_activePoints["ANALOGIN16_OFFSET"].ToString());
                    _analogObjList.Add(Ofai16);
                }
                else
                {
                    Ofai16 = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("LINEVOLTAGEOFFSET"))
                {
                    OfLnVlt = _deviceDataService.GetAnalogObj(_activePoints["LINEVOLTAGEOFFSET"].ToString());
                    _analogObjList.Add(OfLnVlt);
                }
                else
                {
                    OfLnVlt = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                // From here on the names come from _pollingPoints and _configPoints rather than
                // _setpoints.
                if (_activePoints.ContainsKey("SETPOINTADJUST"))
                {
                    SptAdj = _deviceDataService.GetAnalogObj(_activePoints["SETPOINTADJUST"].ToString());
                }
                else
                {
                    SptAdj = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("ROOMSENSORSYSTEMMODECOUNTS"))
                {
                    aiRSSysMode = _deviceDataService.GetAnalogObj(_activePoints["ROOMSENSORSYSTEMMODECOUNTS"].ToString());
                }
                else
                {
                    aiRSSysMode = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("ROOMSENSORFANSPDCOUNTS"))
                {
                    aiRSFanSpd = _deviceDataService.GetAnalogObj(_activePoints["ROOMSENSORFANSPDCOUNTS"].ToString());
                }
                else
                {
                    aiRSFanSpd = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("PTS"))
                {
                    PTS = _deviceDataService.GetAnalogObj(_activePoints["PTS"].ToString());
                }
                else
                {
                    PTS = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("PTD"))
                {
                    PTD = _deviceDataService.GetAnalogObj(_activePoints["PTD"].ToString());
                }
                else
                {
                    PTD = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("DAT"))
                {
                    DAT = _deviceDataService.GetAnalogObj(_activePoints["DAT"].ToString());
                }
                else
                {
                    DAT = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("DRT"))
                {
                    DRT = _deviceDataService.GetAnalogObj(_activePoints["DRT"].ToString());
                }
                else
                {
                    DRT = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("OAT"))
                {
                    OAT = _deviceDataService.GetAnalogObj(_activePoints["OAT"].ToString());
                }
                else
                {
                    OAT = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("EWT"))
                {
                    EWT = _deviceDataService.GetAnalogObj(_activePoints["EWT"].ToString());
                }
                else
                {
                    EWT = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("LCT"))
                {
                    LCT = _deviceDataService.GetAnalogObj(_activePoints["LCT"].ToString());
                }
                else
                {
                    LCT = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("SRT"))
                {
                    SRT = _deviceDataService.GetAnalogObj(_activePoints["SRT"].ToString());
                }
                else
                {
                    SRT = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("CONDENSATEOVERFLOWCOUNTS"))
                {
                    CondOvFlw = _deviceDataService.GetAnalogObj(_activePoints["CONDENSATEOVERFLOWCOUNTS"].ToString());
                }
                else
                {
                    CondOvFlw = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("OAH"))
                {
                    HumOut = _deviceDataService.GetAnalogObj(_activePoints["OAH"].ToString());
                }
                else
                {
                    HumOut = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("LINEVOLTAGE"))
                {
                    LnVlt = _deviceDataService.GetAnalogObj(_activePoints["LINEVOLTAGE"].ToString());
                }
                else
                {
                    LnVlt = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                // Config placeholders hold value 0 with a single "---" state.
                // SetConfigurationVisibility reads that as unconfigured and hides the matching
                // offset, and UpdateConfiguredAnalogInputs maps nothing for it.
                if (_activePoints.ContainsKey("ANALOGIN4_CONFIG"))
                {
                    CfgAnIn4 = _deviceDataService.GetMultistateObj(_activePoints["ANALOGIN4_CONFIG"].ToString());
                }
                else
                {
                    CfgAnIn4 = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("ANALOGIN14_CONFIG"))
                {
                    CfgAnIn14 = _deviceDataService.GetMultistateObj(_activePoints["ANALOGIN14_CONFIG"].ToString());
                }
                else
                {
                    CfgAnIn14 = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("ANALOGIN16_CONFIG"))
                {
                    CfgAnIn16 = _deviceDataService.GetMultistateObj(_activePoints["ANALOGIN16_CONFIG"].ToString());
                }
                else
                {
                    CfgAnIn16 = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                }
            }
            catch (Exception e)
            {
                // Reports the failure under this screen's name; the constructor carries on
                // afterwards.
                ShowDataPointExceptionMessage(GetType().Name, e);
            }
        }

        private void ExecuteBackToHome()
        {
            _eventAggregator.GetEvent<ChangeToolsView>().Publish(new ChangeToolsViewArgs { ViewModelName = ToolMenu.Home.ToString() });
        }

        #region save commands

        /// <summary>
        /// Enabled only with a selected port that the comms service reports as connected.
        /// </summary>
        private bool OnRefreshCanExecute()
        {
            if (PortNumber != null)
                if (_commsDataService.IsConnected(PortNumber))
                {
                    return true;
                }
            return false;
        }

        /// <summary>
        /// Asks first; only Yes rereads, while No and Cancel do nothing. The reread covers the
        /// offset points only, and the success alert appears once the awaited read returns.
        /// </summary>
        private async void OnRefreshExecute()
        {
            var result = System.Windows.Forms.MessageBox.Show("Do you want to refresh the Inputs (Offsets)? This action cannot be undone.",
                "Refresh",
                System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Question);
            if (result == System.Windows.Forms.DialogResult.Yes)
            {
                await _usbSerialComms.ReadNumericValueAsync(_gidPointsToWrite.ToArray(), true, GetType().Name);
                _messageDialogService.ShowAlertDialog("Inputs(Offsets) has been successfully refreshed!", "Success", MessageIcon.Information);
            }
        }

        /// <summary>
        /// Rescans every offset in _analogObjList and stores the result in HasErrors before
        /// deciding. Returns true only with no errors, pending changes, a selected port and a live
        /// connection. Example: a connected port with HasChanges true but one offset in error gives
        /// false. An exception is shown in a dialog, and the method returns false.
        /// </summary>
        private bool OnSaveCanExecute()
        {
            HasErrors = false;
            try
            {
                foreach (AnalogObj aobj in _analogObjList)
                {
                    if (aobj.HasError)
                    {
                        HasErrors = true;
                        break;
                    }
                }
                if (PortNumber != null)
                {

                    return !HasErrors && HasChanges && _commsDataService.IsConnected(PortNumber);
                }

            }
            catch (Exception ex)
            {
                _messageDialogService.ShowAlertDialog($"{ex}", "DW_InputOffsets OnSaveCanExecute Error", MessageIcon.Error);
            }
            return false;
        }

        /// <summary>
        /// Same three-button confirmation as Refresh, where only Yes continues. When _activePoints
        /// holds SAVEPARAMETERS, its id goes with the write and the third argument is true;
        /// otherwise null and false are passed. ShowChangesSaved runs after the awaited write
        /// returns.
        /// </summary>
        private async void OnSaveExecute()
        {
            var result = System.Windows.Forms.MessageBox.Show("Changes have been made. Do you want to save the changes?",
                "Save Changes",
                System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Question);
            if (result == System.Windows.Forms.DialogResult.Yes)
            {
                if (_activePoints.ContainsKey("SAVEPARAMETERS"))
                {
                    await _usbSerialComms.WriteNumericValueAsync(_gidPointsToWrite.ToArray(), GetType().Name, true, _activePoints["SAVEPARAMETERS"], true);
                }
                else
                {
                    await _usbSerialComms.WriteNumericValueAsync(_gidPointsToWrite.ToArray(), GetType().Name, false, null, true);
                }
                ShowChangesSaved();
            }
        }

        #endregion save commands

        #region events

        /// <summary>
        /// Only records the new port and re-evaluates both commands; it starts no reads.
        /// </summary>
        private void OnSelectedPortChanged(PortSelectedEventArgs obj)
        {
            PortNumber = obj.PortNumber;
            ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)RefreshCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Skips one ReadDone, so the second of the two reads below completes the load. Only
        /// offsets and live readings are read here, not _configPoints. If the port is not
        /// connected, polling stops instead.
        /// </summary>
        private async void OnConnected(DeviceVerifiedEventArgs args)
        {
            _count = 1;
            if (_commsDataService.IsConnected(args.PortNumber))
            {
                // Awaited in sequence: offsets first, then live readings.
                await _usbSerialComms.ReadNumericValueAsync(_gidPointsToWrite.ToArray(), false, GetType().Name);
                await _usbSerialComms.ReadNumericValueAsync(_gidPointsToPoll.ToArray(), false, GetType().Name);
            }
            else
            {
                pollingTimer?.Stop();
            }
            ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)RefreshCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Returns the view to its pre-load state so the next completed read reloads it. HasChanges
        /// is cleared while _viewLoaded is still true so the reset is accepted, and offsets stop
        /// reporting value changes. _count 0 lets the next matching ReadDone act at once.
        /// </summary>
        private void OnDisconnected()
        {
            pollingTimer?.Stop();
            HasChanges = false;
            _viewLoaded = false;
            UnsubscribeValueChanged(_analogObjList);
            ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)RefreshCommand).RaiseCanExecuteChanged();
            _count = 0;

        }

        #endregion events

        /// <summary>
        /// ReadDone is shared by all screens, so only events tagged with this type's name count
        /// here. Once _count is used up, each event may clear pending changes, finish the first
        /// load, restart polling and refresh offset visibility.
        /// </summary>
        private void OnReadDone(ReadDoneEventArgs args)
        {
            if (args.ViewModel == GetType().Name)
            {
                if (_count <= 0)
                {

                    // A read tagged as following a write clears pending changes, which disables
                    // Save again; this happens only once the view is loaded.
                    if (_viewLoaded && args.AfterWrite)
                    {
                        HasChanges = false;
                    }

                    // First-load steps run once per load. _viewLoaded is set first so the
                    // HasChanges reset below is accepted; then inputs are mapped and offsets start
                    // reporting value changes.
                    if (!_viewLoaded)
                    {
                        _viewLoaded = true;
                        UpdateConfiguredAnalogInputs();
                        SubscribeValueChanged(_analogObjList);
                        HasChanges = false;
                    }
                    // Restarts polling after OnTimerTick stopped it, but only while the port is
                    // connected; the IsEnabled check leaves a running timer alone.
                    if (pollingTimer != null)
                        if (_commsDataService.IsConnected(PortNumber))
                            if (!pollingTimer.IsEnabled)
                                pollingTimer.Start();
                    // Runs on every processed ReadDone, not only the first.
                    SetConfigurationVisibility();
                }
                else
                {
                    _count--;
                }
            }
        }

        /// <summary>
        /// Picks which polled point each configurable input shows from the integer in its config
        /// object. Example: a CfgAnIn14 value of 3 binds AnaIn14 to CO2, and a CfgAnIn16 value of 3
        /// binds AnaIn16 to DATRESET. Values not listed, including 0, leave the property unchanged.
        /// This is called only on the first load, so later config values are not remapped until the
        /// view loads again.
        /// </summary>
        private void UpdateConfiguredAnalogInputs()
        {
            if (int.Parse(CfgAnIn4.PresentValue) == 1)
            {
                AnaIn4 = _deviceDataService.GetAnalogObj(_activePoints["SPACETEMPTENANTOVRD"].ToString());
            }
            else if (int.Parse(CfgAnIn4.PresentValue) == 2)
            {
                AnaIn4 = _deviceDataService.GetAnalogObj(_activePoints["LWT"].ToString());
            }

            if (int.Parse(CfgAnIn14.PresentValue) == 1)
            {
                AnaIn14 = _deviceDataService.GetAnalogObj(_activePoints["DSP"].ToString());
            }
            else if (int.Parse(CfgAnIn14.PresentValue) == 2)
            {
                AnaIn14 = _deviceDataService.GetAnalogObj(_activePoints["BSP"].ToString());
            }
            else if (int.Parse(CfgAnIn14.PresentValue) == 3)
            {
                AnaIn14 = _deviceDataService.GetAnalogObj(_activePoints["CO2"].ToString());
            }
            else if (int.Parse(CfgAnIn14.PresentValue) == 4)
            {
                AnaIn14 = _deviceDataService.GetAnalogObj(_activePoints["AIRESET"].ToString());
            }
            else if (int.Parse(CfgAnIn14.PresentValue) == 5)
            {
                AnaIn14 = _deviceDataService.GetAnalogObj(_activePoints["DATRESET"].ToString());
            }

            if (int.Parse(CfgAnIn16.PresentValue) == 1)
            {
                AnaIn16 = _deviceDataService.GetAnalogObj(_activePoints["IAH"].ToString());
            }
            else if (int.Parse(CfgAnIn16.PresentValue) == 2)
            {
                AnaIn16 = _deviceDataService.GetAnalogObj(_activePoints["OAFLOW"].ToString());
            }
            else if (int.Parse(CfgAnIn16.PresentValue) == 3)
            {
                AnaIn16 = _deviceDataService.GetAnalogObj(_activePoints["DATRESET"].ToString());
            }
        }

        /// <summary>
        /// Stops the timer before reading so no further tick fires while the read is in flight;
        /// OnReadDone restarts it. If no matching ReadDone arrives, polling stays stopped.
        /// </summary>
        private async void OnTimerTick(object sender, EventArgs e)
        {
            if (sender != null)
            {
                pollingTimer.Stop();
                await _usbSerialComms.ReadNumericValueAsync(_gidPointsToPoll.ToArray(), false, GetType().Name);
            }
        }

        /// <summary>
        /// An offset is shown only when its input is configured, meaning its config value parses to
        /// a non-zero integer; a null config hides it. Example: CfgAnIn16 value "2" shows Ofai16,
        /// and "0" hides it. A parse failure or null offset is swallowed, and the assignments after
        /// the failing one are skipped.
        /// </summary>
        private void SetConfigurationVisibility()
        {
            try
            {
                Ofai4.Visibility = (CfgAnIn4 != null && int.Parse(CfgAnIn4.PresentValue) != 0);
                Ofai14.Visibility = (CfgAnIn14 != null && int.Parse(CfgAnIn14.PresentValue) != 0);
                Ofai16.Visibility = (CfgAnIn16 != null && int.Parse(CfgAnIn16.PresentValue) != 0);
            }
            catch
            {
            }
        }

        #endregion funcs
        #region IDisposable Support
        /// <summary>
        /// Stops polling and drops the four subscriptions first, so later ReadDone events and ticks
        /// no longer reach this instance. Pending changes bring up a Yes/No prompt; on Yes the
        /// write runs in the background and is not awaited, so Dispose returns before it finishes.
        /// State is then reset, with HasChanges cleared before _viewLoaded, and the dashboard is
        /// disposed.
        /// </summary>
        public void Dispose()
        {
            pollingTimer?.Stop();
            _eventAggregator.GetEvent<DeviceVerified>().Unsubscribe(OnConnected);
            _eventAggregator.GetEvent<PortSelectedEvent>().Unsubscribe(OnSelectedPortChanged);
            _eventAggregator.GetEvent<ReadDone>().Unsubscribe(OnReadDone);
            _eventAggregator.GetEvent<DisconnectEvent>().Unsubscribe(OnDisconnected);
            if (HasChanges)
            {
                if (_messageDialogService.ShowYesNoDialog("Changes have been made.  Do you wish to save the changes?" + Environment.NewLine, "Save Changes", MessageIcon.Question) == MessageDialogResult.Yes)
                {
                    // Writes the offset points, passing the SAVEPARAMETERS id when _activePoints
                    // has one and null otherwise.
                    Task.Run(() =>
                 _usbSerialComms.WriteNumericValueAsync(_gidPointsToWrite.ToArray(), GetType().Name, true, _activePoints.ContainsKey("SAVEPARAMETERS") ? _activePoints["SAVEPARAMETERS"] : null, true));
                }
            }
            // _count is static, so this reset also affects any other instance of this view model.
            _count = 0;
            HasChanges = false;
            _viewLoaded = false;
            UnsubscribeValueChanged(_analogObjList);
            Dashboard.Dispose();
        }
        #endregion
    }
}
