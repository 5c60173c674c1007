/*
 * Drives a diagnostics screen that shows and edits controller setpoints and counters over a USB
 * serial link. The constructor maps point names to ids with CreatePointList and builds one
 * AnalogObj or MultistateObj per name in LoadData. If the device is already connected in
 * application state, the constructor also starts the first reads. Each ReadDone event tagged with
 * this view model's type name counts _readCount down; once it is spent, the view is marked loaded,
 * edit tracking starts and a one-second DispatcherTimer begins a chained poll of the read points.
 * Edits set HasChanges, which gates SaveCommand. Save, Refresh and Dispose write or re-read the
 * writable batch through the same UsbSerialComms instance.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using BelroLia.Model.DataObjects;
using BelroLia.UI.Communications.Serial.UsbSerial;
using BelroLia.UI.DataServices;
using BelroLia.UI.Event;
using BelroLia.UI.UtilityFunctions;
using BelroLia.UI.Views.Services;
using NLog;
using Prism.Commands;
using Prism.Events;
using ListViewItem = System.Windows.Controls.ListViewItem;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;

namespace BelroLia.UI.ViewModels
{
    /// <summary>
    /// The owner must call Dispose when leaving the screen: it stops polling, unsubscribes from the
    /// device, port, read, disconnect and sign-out events, and can offer to save pending edits.
    /// </summary>
    public class UV_DiagnosticViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        /// Serial link supplied by the caller. Every read and write on this screen goes through it,
        /// whether started from the constructor, a command, the timer or Dispose.
        /// </summary>
        private UsbSerialComms _usbSerialComms;

        /// <summary>
        /// Numeric ids for the names in _writeDataPoints, filled once by CreatePointList in the
        /// constructor. The whole list is sent as one batch for startup reads, Refresh, Save and
        /// the save offered by Dispose.
        /// </summary>
        private readonly List<int> _gidPointsToWrite;
        /// <summary>
        /// Ids for the names in _readDataPoints. This batch is re-read on every polling tick and
        /// after a connect.
        /// </summary>
        private readonly List<int> _gidPointsToRead;

        /// <summary>
        /// Stays false until the startup reads have all reported back. While it is false, the
        /// HasChanges setter ignores assignments, so values arriving during the load never mark the
        /// screen as edited.
        /// </summary>
        private bool _viewLoaded;

        /// <summary>
        /// Number of matching ReadDone events still to be counted before the initial load is
        /// treated as complete. It is static, so it is held for the type, not per instance.
        /// </summary>
        private static int _readCount;

        /// <summary>
        /// Drives polling. Each tick stops the timer and issues one read, and OnReadDone restarts
        /// it after the reply, so timer reads never overlap and are spaced at least one interval
        /// apart.
        /// </summary>
        private DispatcherTimer pollingTimer;


        /// <summary>
        /// Gates SaveCommand together with error, port and connection checks in OnSaveCanExecute.
        /// </summary>
        public override bool HasChanges
        {
            get => _hasChanges;
            set
            {
                // An assignment takes effect only when the value differs and the view is loaded.
                // Code that clears the flag must therefore do so before setting _viewLoaded to
                // false, or the clear is lost.
                if (_hasChanges != value && _viewLoaded)
                {
                    _hasChanges = value;

                    // SaveCommand is re-queried after every assignment, including ignored ones, so
                    // a value change that only alters error state still refreshes the button.
                    OnPropertyChanged("HasChanges");
                }

                ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Status panel view model built with the same services, port and serial link; Dispose
        /// disposes it at the end.
        /// </summary>
        public IUV_StatusViewModel Dashboard { get; }

        /// <summary>
        /// Null until a port is known. The CanExecute checks and the constructor's startup test
        /// check for null first, so a null port keeps Save and Refresh disabled and skips the
        /// startup reads.
        /// </summary>
        public string PortNumber { get; set; }

        /// <summary>
        /// Analog points bound by the view. LoadData sets each one either to the device data
        /// service's object for its point or, when the point is absent from _activePoints, to a
        /// hidden placeholder holding "0".
        /// </summary>
        public AnalogObj FanChangesPerHour { get; set; }
        public AnalogObj DAEconLowLimit { get; set; }
        public AnalogObj DAMechLowLimit { get; set; }
        public AnalogObj DATLowLimitAlmTime { get; set; }
        public AnalogObj ReheatLowLimitStateTime { get; set; }
        public AnalogObj DATHighLimit { get; set; }
        public AnalogObj CompMtrValveTime { get; set; }
        public AnalogObj DehumLowTemp { get; set; }
        public AnalogObj DehumStageDown { get; set; }
        public AnalogObj PassiveDehumFBDMax { get; set; }
        public AnalogObj FanOffDelay { get; set; }
        public AnalogObj CompMinOnTime { get; set; }
        public AnalogObj CompMinOffTime { get; set; }
        public AnalogObj CompClgOATLock { get; set; }
        public AnalogObj CompHtgOATLock { get; set; }
        public AnalogObj EwtFBDAlarmDelay { get; set; }
        public AnalogObj FBDMinPos { get; set; }
        public AnalogObj SourceTempDiff { get; set; }
        public AnalogObj OADMinPosExhIntrlck { get; set; }
        public AnalogObj EOCLowOAT { get; set; }
        public AnalogObj OccDiff { get; set; }
        public AnalogObj UnoccDiff { get; set; }
        public AnalogObj EntWtrFlowTime { get; set; }
        public AnalogObj ClgStageDown { get; set; }
        public AnalogObj ClgStageTime { get; set; }
        public AnalogObj HtgStageTime { get; set; }
        public AnalogObj ElectHeatStageTime { get; set; }
        public AnalogObj MinStageTime { get; set; }
        public AnalogObj MinPumpOnTime { get; set; }
        public AnalogObj MinElectHeatFanOnTime { get; set; }
        public AnalogObj ReversingValveTime { get; set; }
        public AnalogObj RandomStart { get; set; }
        public AnalogObj CompStartupDelay { get; set; }
        public AnalogObj HighVoltage { get; set; }
        public AnalogObj BrownoutVoltage { get; set; }
        public AnalogObj LowSuctLineProtDiff { get; set; }
        public AnalogObj IndoorFanOffICT { get; set; }
        public AnalogObj DefrostOffOCT { get; set; }
        public AnalogObj DefrostTempDiff { get; set; }
        public AnalogObj DefrostCheckTimeSp { get; set; }
        public AnalogObj OADCloseDelay { get; set; }
        public AnalogObj InitDehumidFanSetpt { get; set; }
        public AnalogObj EWT_RetryTime { get; set; }
        public AnalogObj CompRunTime { get; set; }
        public AnalogObj FanRunTime { get; set; }

        /// <summary>
        /// Multistate points. A missing point is replaced by a hidden placeholder whose only state
        /// is "---".
        /// </summary>
        public MultistateObj CompRunTimeReset { get; set; }
        public MultistateObj FanRunTimeReset { get; set; }
        public MultistateObj IndoorFanControlMethod { get; set; }


        /// <summary>
        /// Every analog object found for this screen, including the read-only counters. It is
        /// passed to SetObjectReadWriteVisibility so that visibility follows the user's access
        /// level. Unlike the base _analogObjList, it is not used for edit tracking or save
        /// validation.
        /// </summary>
        private List<AnalogObj> _userLevelAnalogObjList = new List<AnalogObj>();

        /// <summary>
        /// Multistate counterpart of _userLevelAnalogObjList. It is used only for access-level
        /// visibility.
        /// </summary>
        private List<MultistateObj> _userLevelMultistateObjList = new List<MultistateObj>();


        /// <summary>
        /// Names read on connect and polled by the timer. They are not part of the write batch.
        /// </summary>
        private readonly List<string> _readDataPoints = new List<string>
        {
            "RANDOMSTARTTIME",
            "COMPRUNTIME",
            "FANRUNTIME",
            "SAVEPARAMETERS"
        };

        /// <summary>
        /// Names written by Save and Dispose and re-read by Refresh. LoadData looks up
        /// _activePoints by these exact strings, so a renamed point must change here and in
        /// LoadData together.
        /// </summary>
        private readonly List<string> _writeDataPoints = new List<string>
        {
            "FANCHANGESPERHOUR",
            "ECONOMIZERDATLOWLIMIT",
            "EWT_RETRYTIMESP",
            "DATMECHANICALLOWLIMIT",
            "DATLOWLIMITTIMESP",
            "REHEATLOWLIMITTIMESP",
            "DATHIGHLIMIT",
            "COMPMOTORVALVEDELAY",
            "DEHUMIDLOWTEMPSP",
            "DEHUMIDSTAGEDOWNTEMP",
            "PASSIVEDEHUMIDFBDAMPERMAXPOS",
            "FANOFFDELAY",
            "COMPMINONTIME",
            "COMPMINOFFTIME",
            "COOLINGOATLOCKOUTSP",
            "HEATINGOATLOCKOUTSP",
            "FBDAMPEREWTALARMDELAY",
            "FBDAMPERMINPOS",
            "SOURCETEMPDIFF",
            "EXHAUSTINTERLOCKOADMINPOS",
            "EOCVALVELOWOATSP",
            "OCCUPIEDDIFF",
            "UNOCCUPIEDDIFF",
            "ENTWATERFLOWTIMERSP",
            "COOLINGSTAGEDOWN",
            "COOLINGSTAGETIMERSP",
            "HEATINGSTAGETIMERSP",
            "ELECTRICALHEATINGSTAGETIMERSP",
            "MINSTAGETIMERSP",
            "MINPUMPONTIME",
            "MINELECTRICHEATFANONTIME",
            "REVERSINGVALVETIMER",
            "COMPSTARTDELAY",
            "HIGHVOLTAGEALARMSP",
            "BROWNOUTVOLTAGESP",
            "LOWSUCTLINEDIFFSP",
            "INDOORFANDEFROSTSP",
            "OACOILTEMPSP",
            "DEFROSTTEMPDIFF",
            "DEFROSTCHECKTIMESP",
            "OADAMPERCLOSEDELAY",
            "RESETCOMPTIME",
            "RESETFANTIME",
            "DEHUMIDFANSPDSP",
            "INDOORFANCONTROLMETHOD"
        };

        /// <summary>
        /// Status names registered in _activePoints but neither polled nor written. Only
        /// FACTORYCONFIGSTRING is used on this screen, for a single startup read.
        /// </summary>
        private readonly List<string> _statusPoints = new List<string>
        {
            "UNITSTATE",
            "KEYPADUNITCMD",
            "FACTORYCONFIGSTRING"
        };

        /// <summary>
        /// Commands bound by the view. Save and Refresh are DelegateCommands whose enabled state is
        /// re-evaluated through RaiseCanExecuteChanged on port, connection, disconnection and edit
        /// changes.
        /// </summary>
        public ICommand BackToHome { get; private set; }
        public ICommand SaveCommand { get; private set; }
        public ICommand RefreshCommand { get; private set; }

        private bool _isExpanded1;

        /// <summary>
        /// Open state of the first of nine expander sections. Each of the nine setters follows the
        /// same pattern.
        /// </summary>
        public bool isExpander1
        {
            get => _isExpanded1;
            // When the value differs, the setter stores it in App.ExpanderStateService under
            // "UV_DiagnosticView" so the layout is restored the next time the screen is built. An
            // unchanged value skips both the store and the notification.
            set
            {
                if (_isExpanded1 != value)
                {
                    _isExpanded1 = value;
                    App.ExpanderStateService.SetState("UV_DiagnosticView", "Expander1", value);
                    OnPropertyChanged(nameof(isExpander1));
                }
            }
        }

        private bool _isExpanded2;

        public bool isExpander2
        {
            get => _isExpanded2;
            set
            {
                if (_isExpanded2 != value)
                {
                    _isExpanded2 = value;
                    App.ExpanderStateService.SetState("UV_DiagnosticView", "Expander2", value);
                    OnPropertyChanged(nameof(isExpander2));
                }
            }
        }

        private bool _isExpanded3;

        public bool isExpander3
        {
            get => _isExpanded3;
            set
            {
                if (_isExpanded3 != value)
                {
                    _isExpanded3 = value;
                    App.ExpanderStateService.SetState("UV_DiagnosticView", "Expander3", value);
                    OnPropertyChanged(nameof(isExpander3));
                }
            }
        }

        private bool _isExpanded4;

        public bool isExpander4
        {
            get => _isExpanded4;
            set
            {
                if (_isExpanded4 != value)
                {
                    _isExpanded4 = value;
                    App.ExpanderStateService.SetState("UV_DiagnosticView", "Expander4", value);
                    OnPropertyChanged(nameof(isExpander4));
                }
            }
        }

        private bool _isExpanded5;

        public bool isExpander5
        {
            get => _isExpanded5;
            set
            {
                if (_isExpanded5 != value)
                {
                    _isExpanded5 = value;
                    App.ExpanderStateService.SetState("UV_DiagnosticView", "Expander5", value);
                    OnPropertyChanged(nameof(isExpander5));
                }
            }
        }

        private bool _isExpanded6;

        public bool isExpander6
        {
            get => _isExpanded6;
            set
            {
                if (_isExpanded6 != value)
                {
                    _isExpanded6 = value;
                    App.ExpanderStateService.SetState("UV_DiagnosticView", "Expander6", value);
                    OnPropertyChanged(nameof(isExpander6));
                }
            }
        }

        private bool _isExpanded7;

        public bool isExpander7
        {
            get => _isExpanded7;
            set
            {
                if (_isExpanded7 != value)
                {
                    _isExpanded7 = value;
                    App.ExpanderStateService.SetState("UV_DiagnosticView", "Expander7", value);
                    OnPropertyChanged(nameof(isExpander7));
                }
            }
        }

        private bool _isExpanded8;

        public bool isExpander8
        {
            get => _isExpanded8;
            set
            {
                if (_isExpanded8 != value)
                {
                    _isExpanded8 = value;
                    App.ExpanderStateService.SetState("UV_DiagnosticView", "Expander8", value);
                    OnPropertyChanged(nameof(isExpander8));
                }
            }
        }

        private bool _isExpanded9;

        public bool isExpander9
        {
            get => _isExpanded9;
            set
            {
                if (_isExpanded9 != value)
                {
                    _isExpanded9 = value;
                    App.ExpanderStateService.SetState("UV_DiagnosticView", "Expander9", value);
                    OnPropertyChanged(nameof(isExpander9));
                }
            }
        }

     


        /// <summary>
        /// Order matters here. Point ids must exist before LoadData reads _activePoints, objects
        /// must exist before visibility is applied, and the timer must exist before any read
        /// starts, because OnReadDone does not start a null timer.
        /// </summary>
        public UV_DiagnosticViewModel(IDeviceDataService deviceDataService,
            ISerialCommsDataService serialCommsDataService, IMessageDialogService messageDialogService,
            IEventAggregator eventAggregator, UsbSerialComms serialPort, string portNumber) : base(deviceDataService,
            serialCommsDataService, messageDialogService, eventAggregator)
        {
            _usbSerialComms = serialPort;

            PortNumber = portNumber;

            // The same type name tags every serial request below, so ReadDone events can be
            // matched back to this view model.
            Utilities.CurrentScreen = GetType().Name;

            const string viewKey = "UV_DiagnosticView";

            // The fields are assigned directly, not through the properties. Restoring saved state
            // therefore neither writes it back to the service nor raises PropertyChanged before
            // the view binds.
            _isExpanded1 = App.ExpanderStateService.GetState(viewKey, "Expander1");
            _isExpanded2 = App.ExpanderStateService.GetState(viewKey, "Expander2");
            _isExpanded3 = App.ExpanderStateService.GetState(viewKey, "Expander3");
            _isExpanded4 = App.ExpanderStateService.GetState(viewKey, "Expander4");
            _isExpanded5 = App.ExpanderStateService.GetState(viewKey, "Expander5");
            _isExpanded6 = App.ExpanderStateService.GetState(viewKey, "Expander6");
            _isExpanded7 = App.ExpanderStateService.GetState(viewKey, "Expander7");
            _isExpanded8 = App.ExpanderStateService.GetState(viewKey, "Expander8");
            _isExpanded9 = App.ExpanderStateService.GetState(viewKey, "Expander9");

            // Subscriptions are made before any read is started, so the ReadDone events from the
            // startup reads cannot be missed.
            _eventAggregator.GetEvent<DeviceVerified>().Subscribe(OnConnected);
            _eventAggregator.GetEvent<PortSelectedEvent>().Subscribe(OnSelectedPortChanged);
            _eventAggregator.GetEvent<ReadDone>().Subscribe(OnReadDone);
            _eventAggregator.GetEvent<DisconnectEvent>().Subscribe(OnDisconnected);
            _eventAggregator.GetEvent<SignOutEvent>().Subscribe(OnSignOut);
            _eventAggregator.GetEvent<WriteDone>().Subscribe(OnWriteDone);

            // Save and Refresh get CanExecute predicates; BackToHome has none and stays enabled.
            BackToHome = new DelegateCommand(ExecuteBackToHome);
            SaveCommand = new DelegateCommand(OnSaveExecute, OnSaveCanExecute);
            RefreshCommand = new DelegateCommand(OnRefreshExecute, OnRefreshCanExecute);

            // Each call passes _activePoints by reference, so afterwards names from all three
            // lists can be looked up there. LoadData, the startup read and the save path all rely
            // on that.
            _gidPointsToRead = CreatePointList(_readDataPoints, ref _activePoints);
            _gidPointsToWrite = CreatePointList(_writeDataPoints, ref _activePoints);

            // The returned list is discarded. The call is made for what it adds to _activePoints,
            // such as FACTORYCONFIGSTRING below.
            CreatePointList(_statusPoints, ref _activePoints);

            // Builds the bound objects from _activePoints, so it must run after the point lists
            // above.
            LoadData();

            InitialLoadCheck("Diagnostics");

            // Gets the same dependencies and port as this view model, so both panels share one
            // serial link.
            Dashboard = new UV_StatusViewModel(deviceDataService, serialCommsDataService, messageDialogService,
                eventAggregator, serialPort, portNumber);

            // Applies read/write visibility per CurrentUser to the objects LoadData found. No
            // string objects are passed here, unlike in OnSignOut.
            SetObjectReadWriteVisibility(CurrentUser, _userLevelAnalogObjList, _userLevelMultistateObjList, null);

            CheckMachineState();
            // The one-second timer is created stopped. It is started only from OnReadDone once the
            // initial load has finished.
            pollingTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(1000) };
            pollingTimer.Tick += OnTimerTick;

            // Startup reads run only when a port is set and connected and the device reports
            // application state. Otherwise the screen waits for a DeviceVerified event to run
            // OnConnected.
            if ((PortNumber != null) && _commsDataService.IsConnected(PortNumber) && _deviceDataService.GetDeviceState() == DeviceState.Application)
            {
                // Counter trace: with FACTORYCONFIGSTRING present, three requests go out and the
                // counter starts at 2. The first two matching ReadDone events bring it to 0, and
                // the third completes the load. Without that point the counter drops to 1 and two
                // requests go out, so the second event completes the load.
                _readCount = 2;

                if (_activePoints.ContainsKey("FACTORYCONFIGSTRING"))
                {
                    // Runs on the thread pool so the constructor does not block on the serial
                    // reply.
                    Task.Run(() => _usbSerialComms.GetGIDAsync(_activePoints["FACTORYCONFIGSTRING"], 0, GetType().Name));
                }
                else
                {
                    _readCount--;
                }
                // The read and write batches are started as separate fire-and-forget tasks. Their
                // completion is seen only through ReadDone events.
                Task.Run(() => _usbSerialComms.ReadNumericValueAsync(_gidPointsToRead.ToArray(), false, GetType().Name));

                Task.Run(() => _usbSerialComms.ReadNumericValueAsync(_gidPointsToWrite.ToArray(), false, GetType().Name));

            }
        }

        /// <summary>
        /// Resolves each named point to a shared data object, using the point's id text as the
        /// lookup key. A found point joins the user-level list and, for editable points, the base
        /// list that drives edit tracking and save validation. An absent point gets a hidden
        /// placeholder, so the view always has an object to bind.
        /// </summary>
        private void LoadData()
        {
            try
            {
                // The first four objects are added only to the user-level lists. They get
                // access-level visibility but are neither watched for edits nor checked for errors
                // before saving.
                if (_activePoints.ContainsKey("RANDOMSTARTTIME"))
                {
                    RandomStart = _deviceDataService.GetAnalogObj(_activePoints["RANDOMSTARTTIME"].ToString());
                    _userLevelAnalogObjList.Add(RandomStart);
                }
                else
                {
                    // Placeholder with value "0", no units and Visibility false, so the view can
                    // hide the row instead of showing a meaningless value.
                    RandomStart = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("COMPRUNTIME"))
                {
                    CompRunTime = _deviceDataService.GetAnalogObj(_activePoints["COMPRUNTIME"].ToString());
                    _userLevelAnalogObjList.Add(CompRunTime);
                }
                else
                {
                    CompRunTime = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }
                if (_activePoints.ContainsKey("FANRUNTIME"))
                {
                    FanRunTime = _deviceDataService.GetAnalogObj(_activePoints["FANRUNTIME"].ToString());
                    _userLevelAnalogObjList.Add(FanRunTime);
                }
                else
                {
                    FanRunTime = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }
                if (_activePoints.ContainsKey("INDOORFANCONTROLMETHOD"))
                {
                    IndoorFanControlMethod = _deviceDataService.GetMultistateObj(_activePoints["INDOORFANCONTROLMETHOD"].ToString());
                    _userLevelMultistateObjList.Add(IndoorFanControlMethod);
                }
                else
                {
                    // The multistate placeholder carries a single "---" state, so a bound selector
                    // still has an item to display.
                    IndoorFanControlMethod = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }
                // From here on, each found analog point also goes into _analogObjList.
                // SubscribeValueChanged watches that list to set HasChanges, and OnSaveCanExecute
                // scans it for HasError.
                if (_activePoints.ContainsKey("FANCHANGESPERHOUR"))
                {
                    FanChangesPerHour = _deviceDataService.GetAnalogObj(_activePoints["FANCHANGESPERHOUR"].ToString());
                    _analogObjList.Add(FanChangesPerHour);
                    _userLevelAnalogObjList.Add(FanChangesPerHour);
                }
                else
                {
                    FanChangesPerHour = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("ECONOMIZERDATLOWLIMIT"))
                {
                    DAEconLowLimit = _deviceDataService.GetAnalogObj(_activePoints["ECONOMIZERDATLOWLIMIT"].ToString());
                    _analogObjList.Add(DAEconLowLimit);
                    _userLevelAnalogObjList.Add(DAEconLowLimit);
                }
                else
                {
                    DAEconLowLimit = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("EWT_RETRYTIMESP"))
                {
                    EWT_RetryTime = _deviceDataService.GetAnalogObj(_activePoints["EWT_RETRYTIMESP"].ToString());
                    _analogObjList.Add(EWT_RetryTime);
                    _userLevelAnalogObjList.Add(EWT_RetryTime);
                }
                else
                {
                    EWT_RetryTime = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("DATMECHANICALLOWLIMIT"))
                {
                    DAMechLowLimit = _deviceDataService.GetAnalogObj(_activePoints["DATMECHANICALLOWLIMIT"].ToString());
                    _analogObjList.Add(DAMechLowLimit);
                    _userLevelAnalogObjList.Add(DAMechLowLimit);
                }
                else
                {
                    DAMechLowLimit = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("DATLOWLIMITTIMESP"))
                {
                    DATLowLimitAlmTime = _deviceDataService.GetAnalogObj(_activePoints["DATLOWLIMITTIMESP"].ToString());
                    _analogObjList.Add(DATLowLimitAlmTime);
                    _userLevelAnalogObjList.Add(DATLowLimitAlmTime);
                }
                else
                {
                    DATLowLimitAlmTime = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("REHEATLOWLIMITTIMESP"))
                {
                    ReheatLowLimitStateTime = _deviceDataService.GetAnalogObj(_activePoints["REHEATLOWLIMITTIMESP"].ToString());
                    _analogObjList.Add(ReheatLowLimitStateTime);
                    _userLevelAnalogObjList.Add(ReheatLowLimitStateTime);
                }
                else
                {
                    ReheatLowLimitStateTime = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("DATHIGHLIMIT"))
                {
                    DATHighLimit = _deviceDataService.GetAnalogObj(_activePoints["DATHIGHLIMIT"].ToString());
                    _analogObjList.Add(DATHighLimit);
                    _userLevelAnalogObjList.Add(DATHighLimit);
                }
                else
                {
                    DATHighLimit = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("COMPMOTORVALVEDELAY"))
                {
                    CompMtrValveTime = _deviceDataService.GetAnalogObj(_activePoints["COMPMOTORVALVEDELAY"].ToString());
                    _analogObjList.Add(CompMtrValveTime);
                    _userLevelAnalogObjList.Add(CompMtrValveTime);
                }
                else
                {
                    CompMtrValveTime = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("DEHUMIDLOWTEMPSP"))
                {
                    DehumLowTemp = _deviceDataService.GetAnalogObj(_activePoints["DEHUMIDLOWTEMPSP"].ToString());
                    _analogObjList.Add(DehumLowTemp);
                    _userLevelAnalogObjList.Add(DehumLowTemp);
                }
                else
                {
                    DehumLowTemp = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("DEHUMIDSTAGEDOWNTEMP"))
                {
                    DehumStageDown = _deviceDataService.GetAnalogObj(_activePoints["DEHUMIDSTAGEDOWNTEMP"].ToString());
                    _analogObjList.Add(DehumStageDown);
                    _userLevelAnalogObjList.Add(DehumStageDown);
                }
                else
                {
                    DehumStageDown = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("PASSIVEDEHUMIDFBDAMPERMAXPOS"))
                {
                    PassiveDehumFBDMax = _deviceDataService.GetAnalogObj(_activePoints["PASSIVEDEHUMIDFBDAMPERMAXPOS"].ToString());
                    _analogObjList.Add(PassiveDehumFBDMax);
                    _userLevelAnalogObjList.Add(PassiveDehumFBDMax);
                }
                else
                {
                    PassiveDehumFBDMax = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("FANOFFDELAY"))
                {
                    FanOffDelay = _deviceDataService.GetAnalogObj(_activePoints["FANOFFDELAY"].ToString());
                    _analogObjList.Add(FanOffDelay);
                    _userLevelAnalogObjList.Add(FanOffDelay);
                }
                else
                {
                    FanOffDelay = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("COMPMINONTIME"))
                {
                    CompMinOnTime = _deviceDataService.GetAnalogObj(_activePoints["COMPMINONTIME"].ToString());
                    _analogObjList.Add(CompMinOnTime);
                    _userLevelAnalogObjList.Add(CompMinOnTime);
                }
                else
                {
                    CompMinOnTime = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("COMPMINOFFTIME"))
                {
                    CompMinOffTime = _deviceDataService.GetAnalogObj(_activePoints["COMPMINOFFTIME"].ToString());
                    _analogObjList.Add(CompMinOffTime);
                    _userLevelAnalogObjList.Add(CompMinOffTime);
                }
                else
                {
                    CompMinOffTime = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("COOLINGOATLOCKOUTSP"))
                {
                    CompClgOATLock = _deviceDataService.GetAnalogObj(_activePoints["COOLINGOATLOCKOUTSP"].ToString());
                    _analogObjList.Add(CompClgOATLock);
                    _userLevelAnalogObjList.Add(CompClgOATLock);
                }
                else
                {
                    CompClgOATLock = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("HEATINGOATLOCKOUTSP"))
                {
                    CompHtgOATLock = _deviceDataService.GetAnalogObj(_activePoints["HEATINGOATLOCKOUTSP"].ToString());
                    _analogObjList.Add(CompHtgOATLock);
                    _userLevelAnalogObjList.Add(CompHtgOATLock);
                }
                else
                {
                    CompHtgOATLock = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("FBDAMPEREWTALARMDELAY"))
                {
                    EwtFBDAlarmDelay = _deviceDataService.GetAnalogObj(_activePoints["FBDAMPEREWTALARMDELAY"].ToString());
                    _analogObjList.Add(EwtFBDAlarmDelay);
                    _userLevelAnalogObjList.Add(EwtFBDAlarmDelay);
                }
                else
                {
                    EwtFBDAlarmDelay = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("FBDAMPERMINPOS"))
                {
                    FBDMinPos = _deviceDataService.GetAnalogObj(_activePoints["FBDAMPERMINPOS"].ToString());
                    _analogObjList.Add(FBDMinPos);
                    _userLevelAnalogObjList.Add(FBDMinPos);
                }
                else
                {
                    FBDMinPos = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("SOURCETEMPDIFF"))
                {
                    SourceTempDiff = _deviceDataService.GetAnalogObj(_activePoints["SOURCETEMPDIFF"].ToString());
                    _analogObjList.Add(SourceTempDiff);
                    _userLevelAnalogObjList.Add(SourceTempDiff);
                }
                else
                {
                    SourceTempDiff = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("EXHAUSTINTERLOCKOADMINPOS"))
                {
                    OADMinPosExhIntrlck = _deviceDataService.GetAnalogObj(_activePoints["EXHAUSTINTERLOCKOADMINPOS"].ToString());
                    _analogObjList.Add(OADMinPosExhIntrlck);
                    _userLevelAnalogObjList.Add(OADMinPosExhIntrlck);
                }
                else
                {
                    OADMinPosExhIntrlck = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("EOCVALVELOWOATSP"))
                {
                    EOCLowOAT = _deviceDataService.GetAnalogObj(_activePoints["EOCVALVELOWOATSP"].ToString());
                    _analogObjList.Add(EOCLowOAT);
                    _userLevelAnalogObjList.Add(EOCLowOAT);
                }
                else
                {
                    EOCLowOAT = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("OCCUPIEDDIFF"))
                {
                    OccDiff = _deviceDataService.GetAnalogObj(_activePoints["OCCUPIEDDIFF"].ToString());
                    _analogObjList.Add(OccDiff);
                    _userLevelAnalogObjList.Add(OccDiff);
                }
                else
                {
                    OccDiff = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("UNOCCUPIEDDIFF"))
                {
                    UnoccDiff = _deviceDataService.GetAnalogObj(_activePoints["UNOCCUPIEDDIFF"].ToString());
                    _analogObjList.Add(UnoccDiff);
                    _userLevelAnalogObjList.Add(UnoccDiff);
                }
                else
                {
                    UnoccDiff = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("ENTWATERFLOWTIMERSP"))
                {
                    EntWtrFlowTime = _deviceDataService.GetAnalogObj(_activePoints["ENTWATERFLOWTIMERSP"].ToString());
                    _analogObjList.Add(EntWtrFlowTime);
                    _userLevelAnalogObjList.Add(EntWtrFlowTime);
                }
                else
                {
                    EntWtrFlowTime = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("COOLINGSTAGEDOWN"))
                {
                    ClgStageDown = _deviceDataService.GetAnalogObj(_activePoints["COOLINGSTAGEDOWN"].ToString());
                    _analogObjList.Add(ClgStageDown);
                    _userLevelAnalogObjList.Add(ClgStageDown);
                }
                else
                {
                    ClgStageDown = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("COOLINGSTAGETIMERSP"))
                {
                    ClgStageTime = _deviceDataService.GetAnalogObj(_activePoints["COOLINGSTAGETIMERSP"].ToString());
                    _analogObjList.Add(ClgStageTime);
                    _userLevelAnalogObjList.Add(ClgStageTime);
                }
                else
                {
                    ClgStageTime = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("HEATINGSTAGETIMERSP"))
                {
                    HtgStageTime = _deviceDataService.GetAnalogObj(_activePoints["HEATINGSTAGETIMERSP"].ToString());
                    _analogObjList.Add(HtgStageTime);
                    _userLevelAnalogObjList.Add(HtgStageTime);
                }
                else
                {
                    HtgStageTime = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("ELECTRICALHEATINGSTAGETIMERSP"))
                {
                    ElectHeatStageTime =
                        _deviceDataService.GetAnalogObj(_activePoints["ELECTRICALHEATINGSTAGETIMERSP"].ToString());
                    _analogObjList.Add(ElectHeatStageTime);
                    _userLevelAnalogObjList.Add(ElectHeatStageTime);
                }
                else
                {
                    ElectHeatStageTime = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("MINSTAGETIMERSP"))
                {
                    MinStageTime = _deviceDataService.GetAnalogObj(_activePoints["MINSTAGETIMERSP"].ToString());
                    _analogObjList.Add(MinStageTime);
                    _userLevelAnalogObjList.Add(MinStageTime);
                }
                else
                {
                    MinStageTime = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("MINPUMPONTIME"))
                {
                    MinPumpOnTime = _deviceDataService.GetAnalogObj(_activePoints["MINPUMPONTIME"].ToString());
                    _analogObjList.Add(MinPumpOnTime);
                    _userLevelAnalogObjList.Add(MinPumpOnTime);
                }
                else
                {
                    MinPumpOnTime = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("MINELECTRICHEATFANONTIME"))
                {
                    MinElectHeatFanOnTime =
                        _deviceDataService.GetAnalogObj(_activePoints["MINELECTRICHEATFANONTIME"].ToString());
                    _analogObjList.Add(MinElectHeatFanOnTime);
                    _userLevelAnalogObjList.Add(MinElectHeatFanOnTime);
                }
                else
                {
                    MinElectHeatFanOnTime = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("REVERSINGVALVETIMER"))
                {
                    ReversingValveTime =
                        _deviceDataService.GetAnalogObj(_activePoints["REVERSINGVALVETIMER"].ToString());
                    _analogObjList.Add(ReversingValveTime);
                    _userLevelAnalogObjList.Add(ReversingValveTime);
                }
                else
                {
                    ReversingValveTime = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("COMPSTARTDELAY"))
                {
                    CompStartupDelay =
                        _deviceDataService.GetAnalogObj(_activePoints["COMPSTARTDELAY"].ToString());
                    _analogObjList.Add(CompStartupDelay);
                    _userLevelAnalogObjList.Add(CompStartupDelay);
                }
                else
                {
                    CompStartupDelay = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("HIGHVOLTAGEALARMSP"))
                {
                    HighVoltage =
                        _deviceDataService.GetAnalogObj(_activePoints["HIGHVOLTAGEALARMSP"].ToString());
                    _analogObjList.Add(HighVoltage);
                    _userLevelAnalogObjList.Add(HighVoltage);
                }
                else
                {
                    HighVoltage = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("BROWNOUTVOLTAGESP"))
                {
                    BrownoutVoltage = _deviceDataService.GetAnalogObj(_activePoints["BROWNOUTVOLTAGESP"].ToString());
                    _analogObjList.Add(BrownoutVoltage);
                    _userLevelAnalogObjList.Add(BrownoutVoltage);
                }
                else
                {
                    BrownoutVoltage = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("LOWSUCTLINEDIFFSP"))
                {
                    LowSuctLineProtDiff =
                        _deviceDataService.GetAnalogObj(_activePoints["LOWSUCTLINEDIFFSP"].ToString());
                    _analogObjList.Add(LowSuctLineProtDiff);
                    _userLevelAnalogObjList.Add(LowSuctLineProtDiff);
                }
                else
                {
                    LowSuctLineProtDiff = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("INDOORFANDEFROSTSP"))
                {
                    IndoorFanOffICT =
                        _deviceDataService.GetAnalogObj(_activePoints["INDOORFANDEFROSTSP"].ToString());
                    _analogObjList.Add(IndoorFanOffICT);
                    _userLevelAnalogObjList.Add(IndoorFanOffICT);
                }
                else
                {
                    IndoorFanOffICT = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                // The device point name differs from the property the view binds to. Keep the key
                // string and the property assignment paired when editing.
                if (_activePoints.ContainsKey("OACOILTEMPSP"))
                {
                    DefrostOffOCT =
                        _deviceDataService.GetAnalogObj(
                            _activePoints["OACOILTEMPSP"].ToString());
                    _analogObjList.Add(DefrostOffOCT);
                    _userLevelAnalogObjList.Add(DefrostOffOCT);
                }
                else
                {
                    DefrostOffOCT = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("DEFROSTTEMPDIFF"))
                {
                    DefrostTempDiff =
                        _deviceDataService.GetAnalogObj(_activePoints["DEFROSTTEMPDIFF"].ToString());
                    _analogObjList.Add(DefrostTempDiff);
                    _userLevelAnalogObjList.Add(DefrostTempDiff);
                }
                else
                {
                    DefrostTempDiff = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("DEFROSTCHECKTIMESP"))
                {
                    DefrostCheckTimeSp =
                        _deviceDataService.GetAnalogObj(_activePoints["DEFROSTCHECKTIMESP"].ToString());
                    _analogObjList.Add(DefrostCheckTimeSp);
                    _userLevelAnalogObjList.Add(DefrostCheckTimeSp);
                }
                else
                {
                    DefrostCheckTimeSp = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("OADAMPERCLOSEDELAY"))
                {
                    OADCloseDelay = _deviceDataService.GetAnalogObj(_activePoints["OADAMPERCLOSEDELAY"].ToString());
                    _analogObjList.Add(OADCloseDelay);
                    _userLevelAnalogObjList.Add(OADCloseDelay);
                }
                else
                {
                    OADCloseDelay = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("DEHUMIDFANSPDSP"))
                {
                    InitDehumidFanSetpt = _deviceDataService.GetAnalogObj(_activePoints["DEHUMIDFANSPDSP"].ToString());
                    _analogObjList.Add(InitDehumidFanSetpt);
                    _userLevelAnalogObjList.Add(InitDehumidFanSetpt);
                }
                else
                {
                    InitDehumidFanSetpt = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                // The reset points go into _multistateObjList, so changing either one marks the
                // screen as edited, like any setpoint.
                if (_activePoints.ContainsKey("RESETCOMPTIME"))
                {
                    CompRunTimeReset = _deviceDataService.GetMultistateObj(_activePoints["RESETCOMPTIME"].ToString());
                    _multistateObjList.Add(CompRunTimeReset);
                    _userLevelMultistateObjList.Add(CompRunTimeReset);
                }
                else
                {
                    CompRunTimeReset = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }
                if (_activePoints.ContainsKey("RESETFANTIME"))
                {
                    FanRunTimeReset = _deviceDataService.GetMultistateObj(_activePoints["RESETFANTIME"].ToString());
                    _multistateObjList.Add(FanRunTimeReset);
                    _userLevelMultistateObjList.Add(FanRunTimeReset);
                }
                else
                {
                    FanRunTimeReset = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }
            }
            catch (Exception ex)
            {
                // An exception stops the remaining lookups, so properties after the failing point
                // keep their previous value, which is null on the first load. The error is
                // reported to the user instead of rethrown, so construction continues.
                ShowDataPointExceptionMessage(GetType().Name, ex);
            }
        }

        
        /// <summary>
        /// Enabled only while a port is selected and connected. The null test short-circuits before
        /// IsConnected is called.
        /// </summary>
        private bool OnRefreshCanExecute()
        {
            return (PortNumber != null) && _commsDataService.IsConnected(PortNumber);
        }

        /// <summary>
        /// Asks for confirmation before re-reading. Only Yes proceeds; No and Cancel both leave the
        /// screen untouched.
        /// </summary>
        private async void OnRefreshExecute()
        {
            if (MessageBox.Show("Do you want to refresh the Diagnostic? This action cannot be undone.",
                    "Refresh",
                    MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question)
                ==
                System.Windows.Forms.DialogResult.Yes)
            {
                // Re-reads the whole writable batch with the second argument true, where the
                // startup, connect and polling reads pass false.
                await _usbSerialComms.ReadNumericValueAsync(_gidPointsToWrite.ToArray(), true, GetType().Name);

                // Shown after the awaited read returns. Any exception from the read skips the
                // dialog and escapes this async void handler.
                _messageDialogService.ShowAlertDialog("Diagnostic has been successfully refreshed!", "Success",
                    MessageIcon.Information);
            }
        }

        /// <summary>
        /// Recomputes HasErrors on every query by scanning _analogObjList and stopping at the first
        /// object with HasError. Multistate and user-level-only objects are not checked. Example:
        /// if only DATHighLimit reports an error, HasErrors becomes true and Save stays disabled
        /// even with edits pending.
        /// </summary>
        private bool OnSaveCanExecute()
        {
            HasErrors = false;

            foreach (var analogObj in _analogObjList)
            {
                if (analogObj.HasError)
                {
                    HasErrors = true;
                    break;
                }
            }

            // All four conditions must hold. The port null test comes first, so IsConnected is
            // never called with a null port.
            return (PortNumber != null) && !HasErrors && HasChanges && _commsDataService.IsConnected(PortNumber);
        }

        /// <summary>
        /// Only a Yes answer writes. No and Cancel keep the edits and leave HasChanges set, so Save
        /// stays enabled.
        /// </summary>
        private async void OnSaveExecute()
        {
            if (MessageBox.Show("Changes have been made. Do you want to save the changes?", "Save Changes",
                    MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question)
                == System.Windows.Forms.DialogResult.Yes)
            {
                // When SAVEPARAMETERS exists, its id is passed with the write and the last flag is
                // false. Otherwise no id is passed and the two flags are swapped. What the flags
                // do is decided inside UsbSerialComms.
                if (_activePoints.ContainsKey("SAVEPARAMETERS"))
                {
                    await _usbSerialComms.WriteNumericValueAsync(_gidPointsToWrite.ToArray(), GetType().Name, true,
                        _activePoints["SAVEPARAMETERS"], false);
                }
                else
                {
                    await _usbSerialComms.WriteNumericValueAsync(_gidPointsToWrite.ToArray(), GetType().Name, false,
                        null, true);
                }

                // HasChanges is not cleared here. OnReadDone clears it when a ReadDone for this
                // screen arrives flagged AfterWrite.
                ShowChangesSaved();
            }
        }

        /// <summary>
        /// Switches the tools area back to the home view by publishing the Home menu entry's name.
        /// </summary>
        private void ExecuteBackToHome()
        {
            _eventAggregator.GetEvent<ChangeToolsView>().Publish(new ChangeToolsViewArgs
            {
                ViewModelName = ToolMenu.Home.ToString()
            });
        }

        //called when communications port is changed.This is used to enable or disable save button
        private void OnSelectedPortChanged(PortSelectedEventArgs obj)
        {
            // The new port is stored even if it is not connected yet. The CanExecute checks then
            // decide whether Save and Refresh are usable.
            PortNumber = obj.PortNumber;
            ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)RefreshCommand).RaiseCanExecuteChanged();
        }

        //called when USB device is connected.
        private async void OnConnected(DeviceVerifiedEventArgs args)
        {
            // Reads are issued only when the event's port is connected. The command states are
            // refreshed afterwards in every case.
            if (_commsDataService.IsConnected(args.PortNumber))
            {
                // Set to 1 for the two reads below: the first matching ReadDone drops it to 0, and
                // the second finishes loading. The reads are awaited in turn, writable points
                // first.
                _readCount = 1;
                await _usbSerialComms.ReadNumericValueAsync(_gidPointsToWrite.ToArray(), false, GetType().Name);
                await _usbSerialComms.ReadNumericValueAsync(_gidPointsToRead.ToArray(), false, GetType().Name);
            }

            ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)RefreshCommand).RaiseCanExecuteChanged();
        }

        //called when usb device is disconnected
        private void OnDisconnected()
        {
            // HasChanges is cleared while _viewLoaded is still true, because the setter ignores
            // assignments once the view is unloaded. Swapping these two lines would leave the flag
            // set.
            HasChanges = false;

            // Marks the screen unloaded, so after a reconnect the next completed read sequence
            // re-subscribes edit tracking and starts polling again.
            _viewLoaded = false;

            // Stops edit tracking, so values that change while disconnected do not mark the screen
            // as edited.
            UnsubscribeValueChanged(_analogObjList, _multistateObjList, null);

            ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)RefreshCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Receives every ReadDone in the application but acts only on those tagged with this
        /// type's name. It counts down the startup reads, completes the first load, clears edits
        /// after a write and keeps the polling chain going.
        /// </summary>
        private void OnReadDone(ReadDoneEventArgs args)
        {
            if (args.ViewModel == GetType().Name)
            {
                // A read flagged AfterWrite clears pending changes, but only once the view is
                // loaded, since the setter would ignore it otherwise.
                if (_viewLoaded && args.AfterWrite)
                {
                    HasChanges = false;
                }

                // While the counter is positive, the event is only counted. Example: from 1, the
                // first event sets it to 0 and does nothing else, and the second reaches this
                // branch.
                if (_readCount <= 0)
                {
                    // Restarts polling for a loaded view after a reply, because the tick handler
                    // stopped the timer. It is skipped when the read followed a write, the port is
                    // disconnected or the timer is already running.
                    if ((pollingTimer != null) && _commsDataService.IsConnected(PortNumber) &&
                        !pollingTimer.IsEnabled && !args.AfterWrite && _viewLoaded)
                    {
                        pollingTimer.Start();
                    }

                    // Handles the first completed load, or the first after a reconnect.
                    // _viewLoaded is set before HasChanges is cleared, so the setter accepts the
                    // clear, and subscribing first lets later value changes mark edits.
                    if (!_viewLoaded)
                    {
                        _viewLoaded = true;
                        SubscribeValueChanged(_analogObjList, _multistateObjList, null);
                        HasChanges = false;

                        // Starts the polling that the check above skipped, because _viewLoaded was
                        // still false when that check ran.
                        if ((pollingTimer != null) && (pollingTimer.IsEnabled == false))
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
        /// After the base sign-out handling, visibility is re-applied for the current user, this
        /// time including the base string-object list.
        /// </summary>
        protected override void OnSignOut()
        {
            base.OnSignOut();
            SetObjectReadWriteVisibility(CurrentUser, _userLevelAnalogObjList, _userLevelMultistateObjList, _stringObjList);
        }

        private async void OnWriteDone(WriteDoneArgs args)
        {
            if (args.ViewModel == GetType().Name)
            {
                await Task.Delay(1000);
            }
        }

        private bool CheckMachineState()
        {
            return false;
        }

        /// <summary>
        /// Does nothing when called with a null sender.
        /// </summary>
        private async void OnTimerTick(object sender, EventArgs e)
        {
            if (sender != null)
            {
                // Stopped before the read so no second tick can fire while the reply is awaited.
                // OnReadDone restarts the timer, which chains one read per interval.
                pollingTimer.Stop();
                // Only the read points are polled. Setpoints are not refreshed by the timer, so
                // pending edits are not replaced between saves.
                await _usbSerialComms.ReadNumericValueAsync(_gidPointsToRead.ToArray(), false, GetType().Name);
            }
        }

        #region IDisposable Support

        /// <summary>
        /// Stops polling first so no tick starts a read during teardown.
        /// </summary>
        public void Dispose()
        {
            if (pollingTimer != null)
            {
                pollingTimer.Stop();
            }

            // Unsubscribes so events raised after teardown no longer reach this instance.
            _eventAggregator.GetEvent<DeviceVerified>().Unsubscribe(OnConnected);
            _eventAggregator.GetEvent<PortSelectedEvent>().Unsubscribe(OnSelectedPortChanged);
            _eventAggregator.GetEvent<ReadDone>().Unsubscribe(OnReadDone);
            _eventAggregator.GetEvent<DisconnectEvent>().Unsubscribe(OnDisconnected);
            _eventAggregator.GetEvent<SignOutEvent>().Unsubscribe(OnSignOut);

            // Pending edits trigger a Yes/No prompt. On Yes, the write batch is sent with the
            // SAVEPARAMETERS id when that point exists and null otherwise, with both flags true.
            if (HasChanges && _messageDialogService.ShowYesNoDialog(
                    "Changes have been made.  Do you wish to save the changes?" + Environment.NewLine,
                    "Save Changes", MessageIcon.Question) == MessageDialogResult.Yes)
            {
                // Fire-and-forget: Dispose does not wait for the write to finish and does not
                // observe its result.
                Task.Run(() => _usbSerialComms.WriteNumericValueAsync(_gidPointsToWrite.ToArray(), GetType().Name, true,
                    _activePoints.ContainsKey("SAVEPARAMETERS") ? _activePoints["SAVEPARAMETERS"] : null, true));
            }

            // Cleared before _viewLoaded is reset, for the same setter reason as in
            // OnDisconnected.
            HasChanges = false;
            _viewLoaded = false;
            // Stops edit tracking on the shared objects, so later changes do not reach this
            // disposed instance.
            UnsubscribeValueChanged(_analogObjList, _multistateObjList, null);

            // The status dashboard created in the constructor is disposed last.
            Dashboard.Dispose();
        }

        #endregion
    }
}
