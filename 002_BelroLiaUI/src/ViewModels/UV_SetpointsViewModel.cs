/*
 * Backs the setpoints screen for a device on a USB serial link. It turns named device points into
 * analog and multistate objects for binding, reads their values from the device and writes them
 * back on save. The constructor converts the fixed GID name list into point ids and a
 * name-to-point map, loads each object or a hidden placeholder, and starts a background read if a
 * connection is already up. Assignments to HasChanges are dropped until the first ReadDone event
 * tagged with this class name sets _viewLoaded and subscribes to value changes. Connect, port,
 * disconnect and sign-out handlers keep command state and visibility current, and Dispose
 * unsubscribes, offers to save pending changes and disposes the dashboard view model.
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
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace BelroLia.UI.ViewModels
{
    public class UV_SetpointsViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        /// Serial link handed in by the caller. Every read and write of this screen's points goes
        /// through it, and the same instance is passed on to the dashboard view model.
        /// </summary>
        private UsbSerialComms _usbSerialComms;

        #region DelegateCommand Objects
        /// <summary>
        /// Bound Save action. It is enabled only while OnSaveCanExecute holds, and it is re-queried
        /// whenever HasChanges is assigned and whenever the port, connect or disconnect handlers
        /// run.
        /// </summary>
        public ICommand SaveCommand { get; private set; }
        /// <summary>
        /// Bound Refresh action. It is enabled only while a port is set and reported connected, and
        /// it is re-queried by the port, connect and disconnect handlers.
        /// </summary>
        public ICommand RefreshCommand { get; private set; }
        #endregion

        #region Properties
        /// <summary>
        /// Dirty flag that drives the Save command. Assignments made before the first matching
        /// ReadDone are dropped because _viewLoaded is still false, so nothing that happens during
        /// the initial read can leave the screen marked as changed.
        /// </summary>
        public override bool HasChanges
        {
            get { return _hasChanges; }
            // The setter re-queries Save after every assignment, including an ignored or unchanged
            // one, because OnSaveCanExecute reads this flag.
            set
            {
                if (_hasChanges != value)
                {
                    // Example: HasChanges = true while _viewLoaded is false leaves the field false
                    // and raises no PropertyChanged. The same assignment after OnReadDone has set
                    // _viewLoaded stores true and notifies the view.
                    if (_viewLoaded)
                    {
                        _hasChanges = value;
                        OnPropertyChanged(nameof(HasChanges));
                    }
                }

                ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
            }
        }
        /// <summary>
        /// Serial port identifier, which may be null until a port is selected. That is why both
        /// CanExecute checks and the constructor test it before asking the comms service whether it
        /// is connected.
        /// </summary>
        public string PortNumber { get; set; }
        public bool SaveToEEPROM {get; set; }
        /// <summary>
        /// Status view model built in the constructor with the same services, serial link and port
        /// number. It is disposed together with this one.
        /// </summary>
        public IUV_StatusViewModel Dashboard { get; }
        #region Analog Points - Setpoints
        /// <summary>
        /// Properties handled in LoadObjectData are set there to the object the device data service
        /// returns or to a hidden placeholder. As a result, once loading succeeds, those bindings
        /// see an object rather than null.
        /// </summary>
        public AnalogObj EffectSetpt { get; set; }
        public AnalogObj HtgSetpt { get; set; }
        public AnalogObj OccHtgSp { get; set; }
        public AnalogObj StandbyHtgSp { get; set; }
        public AnalogObj UnoccHtgSp { get; set; }
        public AnalogObj DATHtgSp { get; set; }
        public AnalogObj DATHtgDeadband { get; set; }
        public AnalogObj AuxHeatOffDiff { get; set; }
        public AnalogObj AuxHeatOnDiff { get; set; }
        public AnalogObj ClgSp { get; set; }
        public AnalogObj OccClgSp { get; set; }
        public AnalogObj StandbyClgSp { get; set; }
        public AnalogObj UnoccClgSp { get; set; }
        public AnalogObj DATClgSp { get; set; }
        public AnalogObj DATClgDeadband { get; set; }
        public AnalogObj OAMinPos { get; set; }
        public AnalogObj OAMinPosMedSpeed { get; set; }
        public AnalogObj OAMinPosLowSpeed { get; set; }
        public AnalogObj SpaceCO2Lim { get; set; }
        public AnalogObj EconDiffSetpt { get; set; }
        public AnalogObj EconDbDiff { get; set; }
        public AnalogObj EconEnthSetpt { get; set; }
        public AnalogObj EconEnthDiff { get; set; }
        public AnalogObj OAMaxPos { get; set; }
        public AnalogObj OATSP { get; set; }
        public AnalogObj OALockoutSetpt { get; set; }
        public AnalogObj FilterChangeHoursSp { get; set; }
        public AnalogObj SpaceRHSetpt { get; set; }
        public AnalogObj SpaceDewpointSetpoint { get; set; }
        public AnalogObj SpaceDewpointOffDf { get; set; }
        #endregion

        #region Analog Points - Reset Settings
        /// <summary>
        /// Min and max properties in this region are linked to each other by SetMinMaxReferences
        /// after loading, so each object holds a reference to its counterpart.
        /// </summary>
        public AnalogObj MinDATClgSp { get; set; }
        public AnalogObj MaxDATClgSp { get; set; }
        public AnalogObj MinDATClgCtrlSetpt { get; set; }
        public AnalogObj MaxDATClgCtrlSetpt { get; set; }
        public AnalogObj MinCoolingDiff { get; set; }
        public AnalogObj MaxCoolingDiff { get; set; }
        public AnalogObj MinDATHtgSp { get; set; }
        public AnalogObj MaxDATHtgSp { get; set; }
        public AnalogObj MinDATHtgCntlSp { get; set; }
        public AnalogObj MaxDATHtgCntlSp { get; set; }
        public AnalogObj MinHeatingDiff { get; set; }
        public AnalogObj MaxHeatingDiff { get; set; }
        public AnalogObj MinDATReheatSetpt { get; set; }
        public AnalogObj MaxDATReheatSetpt { get; set; }
        public AnalogObj MinDATReheatCtrlSetpt { get; set; }
        public AnalogObj MaxDATReheatCtrlSetpt { get; set; }
        public AnalogObj ResetMinFan { get; set; }
        public AnalogObj ResetMaxFan { get; set; }
        public AnalogObj ResetMinVolts { get; set; }
        public AnalogObj ResetMaxVolts { get; set; }
        public AnalogObj ResetMinUnits { get; set; }
        public AnalogObj ResetMaxUnits { get; set; }
        public AnalogObj DATReheatSetpt { get; set; }
        #endregion

        #region Analog Points - Configuration
        /// <summary>
        /// Loaded as an analog object from the KEYPADONOFF point, while the other keypad settings
        /// below are multistate objects.
        /// </summary>
        public AnalogObj KeyOnStopBtn { get; set; }
        #endregion

        #region Multistate Points - Configuration
        /// <summary>
        /// Multistate objects are added only to _multistateObjList; there is no user-level list for
        /// them. Both constructor visibility passes, the value-change calls and sign-out therefore
        /// receive them through that one list.
        /// </summary>
        public MultistateObj IndoorFanTypeSp { get; set; }
        public MultistateObj OALockoutEnable { get; set; }
        public MultistateObj InFanResetSelect { get; set; }
        public MultistateObj ClgDATResetSelect { get; set; }
        public MultistateObj HtgDATResetSelect { get; set; }
        public MultistateObj ReheatDATResetSelect { get; set; }
        public MultistateObj ResetVoltsSensInst { get; set; }
        public MultistateObj FilterChangeEnable { get; set; }
        public MultistateObj FilterAlarmClear { get; set; }
        public MultistateObj KeySysStatusCmd { get; set; }
        public MultistateObj KeyOccManCmd { get; set; }
        public MultistateObj KeySetpointOffsetSel { get; set; }
        public MultistateObj KeyDehumidEnable { get; set; }
        public MultistateObj KeyEnergyHoldOff { get; set; }
        public MultistateObj KeyLanguage { get; set; }
        public MultistateObj KeyEngUnits { get; set; }
        public MultistateObj IndoorFanManCmd { get; set; }
        public MultistateObj DehumSetpointSelect { get; set; }
        #endregion
        /// <summary>
        /// All seven expander flags follow the same pattern. The field is seeded from
        /// App.ExpanderStateService in the constructor. When the setter receives a changed value,
        /// it saves the value under the view key and its ExpanderN name, then notifies the view. An
        /// unchanged value is neither saved nor notified.
        /// </summary>
        private bool _isExpanded1;
        public bool isExpander1
        {
            get { return _isExpanded1; }
            set
            {
                if (_isExpanded1 != value)
                {
                    _isExpanded1 = value;
                    App.ExpanderStateService.SetState("UV_SetpointsView", "Expander1", value);
                    OnPropertyChanged(nameof(isExpander1));
                }
            }
        }
        private bool _isExpanded2;
        public bool isExpander2
        {
            get { return _isExpanded2; }
            set
            {
                if (_isExpanded2 != value)
                {
                    _isExpanded2 = value;
                    App.ExpanderStateService.SetState("UV_SetpointsView", "Expander2", value);
                    OnPropertyChanged(nameof(isExpander2));
                }
            }
        }
        private bool _isExpanded3;
        public bool isExpander3
        {
            get { return _isExpanded3; }
            set
            {
                if (_isExpanded3 != value)
                {
                    _isExpanded3 = value;
                    App.ExpanderStateService.SetState("UV_SetpointsView", "Expander3", value);
                    OnPropertyChanged(nameof(isExpander3));
                }
            }
        }
        private bool _isExpanded4;
        public bool isExpander4
        {
            get { return _isExpanded4; }
            set
            {
                if (_isExpanded4 != value)
                {
                    _isExpanded4 = value;
                    App.ExpanderStateService.SetState("UV_SetpointsView", "Expander4", value);
                    OnPropertyChanged(nameof(isExpander4));
                }
            }
        }
        private bool _isExpanded5;
        public bool isExpander5
        {
            get { return _isExpanded5; }
            set
            {
                if (_isExpanded5 != value)
                {
                    _isExpanded5 = value;
                    App.ExpanderStateService.SetState("UV_SetpointsView", "Expander5", value);
                    OnPropertyChanged(nameof(isExpander5));
                }
            }
        }

        private bool _isExpanded6;
        public bool isExpander6
        {
            get { return _isExpanded6; }
            set
            {
                if (_isExpanded6 != value)
                {
                    _isExpanded6 = value;
                    App.ExpanderStateService.SetState("UV_SetpointsView", "Expander6", value);
                    OnPropertyChanged(nameof(isExpander6));
                }
            }
        }

        private bool _isExpanded7;
        public bool isExpander7
        {
            get { return _isExpanded7; }
            set
            {
                if (_isExpanded7 != value)
                {
                    _isExpanded7 = value;
                    App.ExpanderStateService.SetState("UV_SetpointsView", "Expander7", value);
                    OnPropertyChanged(nameof(isExpander7));
                }
            }
        }

        #endregion

        #region GID Points   
        /// <summary>
        /// Point ids returned by CreatePointList for _gidList. The constructor read, OnConnected,
        /// Refresh, Save and the save offered in Dispose all send this full array, never a subset
        /// for edited points.
        /// </summary>
        private readonly List<int> _gidPointsToWrite;
        /// <summary>
        /// Receives exactly the analog objects added to _analogObjList in LoadObjectData, in the
        /// same order. It is the list given to the first visibility pass in the constructor.
        /// </summary>
        private List<AnalogObj> _userLevelAnalogObjList = new List<AnalogObj>();
        /// <summary>
        /// GID names of the points this screen reads and writes. CreatePointList turns them into
        /// ids, and they are also the keys LoadObjectData looks up in _activePoints. A name added
        /// here needs a matching block in LoadObjectData before it can appear on screen.
        /// </summary>
        private readonly List<string> _gidList = new List<string>()
        {
            "OCCHEATINGSP","STANDBYHEATINGSP","UNOCCHEATINGSP","DATHEATINGSP",
            "MINDATHEATINGSP","MAXDATHEATINGSP","MINDATHEATINGRESETSP","MAXDATHEATINGRESETSP",
            "DATHEATINGDEADBAND","AUXHEATOFFDIFF","AUXHEATONDIFF",
            "OCCCOOLINGSP","STANDBYCOOLINGSP","UNOCCCOOLINGSP","DATCOOLINGSP",
            "MINDATCOOLINGSP","MAXDATCOOLINGSP","MINDATCOOLINGRESETSP","MAXDATCOOLINGRESETSP",
            "DATCOOLINGDEADBAND","OADAMPERMINPOSSP","OADAMPERMINPOSATMEDSPD","OADAMPERMINPOSATLOWSPD",
            "SPACECO2LIMIT","ECONOMIZEROADAMPERDIFFSP","ECONOMIZERDEADBANDDIFFSP","ECONOMIZERENTHALPYSP",
            "ECONOMIZERENTHALPYDIFFSP","OADAMPERMAXPOS","ECONOMIZEROATSP","OADAMPERLOCKOUTSP","FILTERCHANGEHOURSSP","SPACERHSP",
            "RESETMINVOLTS","RESETMAXVOLTS","OADPOSRESETMINVOLTS","OADPOSRESETMAXVOLTS",
            "FANRESETMIN","FANRESETMAX","DATREHEATSP","MINDATREHEATRESETCALC","MAXDATREHEATRESETCALC","DATREHEATRESETMINSP",
            "DATREHEATRESETMAXSP", "DATCOOLINGRESETMINDIFF", "DATCOOLINGRESETMAXDIFF",
            "DATHEATINGRESETMINDIFF", "DATHEATINGRESETMAXDIFF", "KEYPADONOFF","OADAMPERLOCKOUTENABLE",
            "INDOORFANRESETSELECT","DATRESETCOOLINGSELECT","DATRESETHEATINGSELECT","RESETREHEATSELECT","FILTERCHANGEALARMENABLE","KEYPADRESETDIRTYFILTERALM",
            "KEYPADUNITCMD", "KEYPADOCCMANUALCMD", "KEYPADSETPOINTOFFSETSELECT", "KEYPADDEHUMIDENABLE", "KEYPADENERGYHOLDOFF", "LANGUAGE", "UNITS", "KEYPADINDOORFANOVRD", "DEHUMSETPOINTSELECT",
            "SPACEDEWPOINTSETPOINT", "SPACEDEWPOINTOFFDF"
        };
        #endregion

        /// <summary>
        /// False until the first ReadDone for this view model, and reset to false by disconnect and
        /// dispose. While it is false, HasChanges ignores assignments and the value-change
        /// subscriptions are not in place.
        /// </summary>
        private bool _viewLoaded = false;
        /// <summary>
        /// Builds the screen state in a fixed order: expander states, event subscriptions, point
        /// ids, point objects, visibility, commands, dashboard, then an optional background read.
        /// The point list must exist before LoadObjectData because that method reads _activePoints.
        /// The HasChanges setter calls SaveCommand, so HasChanges must not be assigned before the
        /// commands are created.
        /// </summary>
        public UV_SetpointsViewModel(IDeviceDataService deviceDataService, ISerialCommsDataService serialCommsDataService, IMessageDialogService messageDialogService, IEventAggregator eventAggregator, UsbSerialComms serialPort, string portNumber)
            : base(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator)
        {
            _usbSerialComms = serialPort;
            PortNumber = portNumber;
            // Records this class name as the current screen. The same name tags every read and
            // write request in this class and is matched against ReadDone events.
            Utilities.CurrentScreen = GetType().Name;

            // The backing fields are set directly here rather than through the isExpanderN
            // setters. Restoring state therefore neither writes it back to the service nor raises
            // PropertyChanged.
            const string viewKey = "UV_SetpointsView";
            _isExpanded1 = App.ExpanderStateService.GetState(viewKey, "Expander1");
            _isExpanded2 = App.ExpanderStateService.GetState(viewKey, "Expander2");
            _isExpanded3 = App.ExpanderStateService.GetState(viewKey, "Expander3");
            _isExpanded4 = App.ExpanderStateService.GetState(viewKey, "Expander4");
            _isExpanded5 = App.ExpanderStateService.GetState(viewKey, "Expander5");
            _isExpanded6 = App.ExpanderStateService.GetState(viewKey, "Expander6");
            _isExpanded7 = App.ExpanderStateService.GetState(viewKey, "Expander7");

            // Dispose removes each of these subscriptions. Together the handlers keep command
            // state, visibility and the load flag in step with the connection and the signed-in
            // user.
            _eventAggregator.GetEvent<DeviceVerified>().Subscribe(OnConnected);
            _eventAggregator.GetEvent<PortSelectedEvent>().Subscribe(OnSelectedPortChanged);
            _eventAggregator.GetEvent<ReadDone>().Subscribe(OnReadDone);            
            _eventAggregator.GetEvent<DisconnectEvent>().Subscribe(OnDisconnected);
            _eventAggregator.GetEvent<SignOutEvent>().Subscribe(OnSignOut);

            // CreatePointList fills _activePoints through the ref argument and returns the ids
            // used for every read and write. LoadObjectData then queries that map by name, so this
            // call must come first.
            _gidPointsToWrite = CreatePointList(_gidList, ref _activePoints);

            // Only names present in _activePoints are fetched from the device data service; every
            // other point gets a hidden placeholder. Min/max pairs are linked at the end of
            // loading.
            LoadObjectData();
            InitialLoadCheck("Setpoints");
            // First visibility pass, using the user-level analog list. The second pass, after the
            // dashboard is created, uses _analogObjList, which holds the same objects in this
            // class.
            SetObjectReadWriteVisibility(CurrentUser, _userLevelAnalogObjList, _multistateObjList, null);
            
            SaveCommand = new DelegateCommand(OnSaveExecute, OnSaveCanExecute);
            RefreshCommand = new DelegateCommand(OnRefreshExecute, OnRefreshCanExecute);
            Dashboard = new UV_StatusViewModel(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator, serialPort, portNumber);
            SetObjectReadWriteVisibility(CurrentUser, _analogObjList, _multistateObjList, null);

            // The initial read runs only when a port is set and the comms service reports it
            // connected. Otherwise the values arrive through OnConnected when a DeviceVerified
            // event comes in.
            if (PortNumber != null && _commsDataService.IsConnected(PortNumber))
            {
                // The device must also report the Application state. In any other state the
                // constructor reads nothing and relies on OnConnected for the first read.
                if (_deviceDataService.GetDeviceState() == DeviceState.Application)
                {
                    // The read starts on the thread pool and is not awaited, so the constructor
                    // returns at once. This class reacts to the read only through its ReadDone
                    // handler, never through this task.
                    Task.Run(() =>
                    {
                        return _usbSerialComms.ReadNumericValueAsync(_gidPointsToWrite.ToArray(), false, GetType().Name);
                    });
                }
            }
        }

        /// <summary>
        /// Links all eleven min/max pairs in both directions so that each object holds its partner.
        /// It runs after every pair member has been assigned, placeholders included, so no
        /// reference is null once loading completes without an exception.
        /// </summary>
        private void SetMinMaxReferences()
        {
            MinDATClgSp.MaxValueObject = MaxDATClgSp;
            MaxDATClgSp.MinValueObject = MinDATClgSp;
            MinDATClgCtrlSetpt.MaxValueObject = MaxDATClgCtrlSetpt;
            MaxDATClgCtrlSetpt.MinValueObject = MinDATClgCtrlSetpt;
            MinCoolingDiff.MaxValueObject = MaxCoolingDiff;
            MaxCoolingDiff.MinValueObject = MinCoolingDiff;
            MinDATHtgSp.MaxValueObject = MaxDATHtgSp;
            MaxDATHtgSp.MinValueObject = MinDATHtgSp;
            MinDATHtgCntlSp.MaxValueObject = MaxDATHtgCntlSp;
            MaxDATHtgCntlSp.MinValueObject = MinDATHtgCntlSp;
            MinHeatingDiff.MaxValueObject = MaxHeatingDiff;
            MaxHeatingDiff.MinValueObject = MinHeatingDiff;
            MinDATReheatSetpt.MaxValueObject = MaxDATReheatSetpt;
            MaxDATReheatSetpt.MinValueObject = MinDATReheatSetpt;
            MinDATReheatCtrlSetpt.MaxValueObject = MaxDATReheatCtrlSetpt;
            MaxDATReheatCtrlSetpt.MinValueObject = MinDATReheatCtrlSetpt;
            ResetMinFan.MaxValueObject = ResetMaxFan;
            ResetMaxFan.MinValueObject = ResetMinFan;
            ResetMinVolts.MaxValueObject = ResetMaxVolts;
            ResetMaxVolts.MinValueObject = ResetMinVolts;
            ResetMinUnits.MaxValueObject = ResetMaxUnits;
            ResetMaxUnits.MinValueObject = ResetMinUnits;
        }
        /// <summary>
        /// Resolves each GID name through _activePoints. A name that is present yields the device
        /// data service's object, which is added to the shared lists. A missing name yields a new
        /// hidden placeholder that goes into no list, so it is never passed to the visibility or
        /// value-change calls and never scanned by OnSaveCanExecute.
        /// </summary>
        private void LoadObjectData()
        {
            try
            {
                #region Analog Points
                if (_activePoints.ContainsKey("OCCHEATINGSP"))
                {
                    // The map entry is converted with ToString before the lookup, so the device
                    // data service is queried with the string form of that entry.
                    OccHtgSp = _deviceDataService.GetAnalogObj(_activePoints["OCCHEATINGSP"].ToString());
                    _analogObjList.Add(OccHtgSp);
                    _userLevelAnalogObjList.Add(OccHtgSp);
                }
                else OccHtgSp = new AnalogObj { PresentValue = "32767", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("STANDBYHEATINGSP"))
                {
                    StandbyHtgSp = _deviceDataService.GetAnalogObj(_activePoints["STANDBYHEATINGSP"].ToString());
                    _analogObjList.Add(StandbyHtgSp);
                    _userLevelAnalogObjList.Add(StandbyHtgSp);
                }
                else StandbyHtgSp = new AnalogObj { PresentValue = "32767", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("UNOCCHEATINGSP"))
                {
                    UnoccHtgSp = _deviceDataService.GetAnalogObj(_activePoints["UNOCCHEATINGSP"].ToString());
                    _analogObjList.Add(UnoccHtgSp);
                    _userLevelAnalogObjList.Add(UnoccHtgSp);
                }
                else UnoccHtgSp = new AnalogObj { PresentValue = "32767", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("DATHEATINGSP"))
                {
                    DATHtgSp = _deviceDataService.GetAnalogObj(_activePoints["DATHEATINGSP"].ToString());
                    _analogObjList.Add(DATHtgSp);
                    _userLevelAnalogObjList.Add(DATHtgSp);
                }
                else DATHtgSp = new AnalogObj { PresentValue = "32767", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("MINDATHEATINGSP"))
                {
                    MinDATHtgSp = _deviceDataService.GetAnalogObj(_activePoints["MINDATHEATINGSP"].ToString());
                    _analogObjList.Add(MinDATHtgSp);
                    _userLevelAnalogObjList.Add(MinDATHtgSp);
                }
                else MinDATHtgSp = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("MAXDATHEATINGSP"))
                {
                    MaxDATHtgSp = _deviceDataService.GetAnalogObj(_activePoints["MAXDATHEATINGSP"].ToString());
                    _analogObjList.Add(MaxDATHtgSp);
                    _userLevelAnalogObjList.Add(MaxDATHtgSp);
                }
                else MaxDATHtgSp = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("MINDATHEATINGRESETSP"))
                {
                    // Property names do not always follow GID names. MinDATHtgCntlSp and
                    // MaxDATHtgCntlSp are loaded from the MINDATHEATINGRESETSP and
                    // MAXDATHEATINGRESETSP points.
                    MinDATHtgCntlSp = _deviceDataService.GetAnalogObj(_activePoints["MINDATHEATINGRESETSP"].ToString());
                    _analogObjList.Add(MinDATHtgCntlSp);
                    _userLevelAnalogObjList.Add(MinDATHtgCntlSp);
                }
                else MinDATHtgCntlSp = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("MAXDATHEATINGRESETSP"))
                {
                    MaxDATHtgCntlSp = _deviceDataService.GetAnalogObj(_activePoints["MAXDATHEATINGRESETSP"].ToString());
                    _analogObjList.Add(MaxDATHtgCntlSp);
                    _userLevelAnalogObjList.Add(MaxDATHtgCntlSp);
                }
                else MaxDATHtgCntlSp = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("DATHEATINGDEADBAND"))
                {
                    DATHtgDeadband = _deviceDataService.GetAnalogObj(_activePoints["DATHEATINGDEADBAND"].ToString());
                    _analogObjList.Add(DATHtgDeadband);
                    _userLevelAnalogObjList.Add(DATHtgDeadband);
                }
                else DATHtgDeadband = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("AUXHEATOFFDIFF"))
                {
                    AuxHeatOffDiff = _deviceDataService.GetAnalogObj(_activePoints["AUXHEATOFFDIFF"].ToString());
                    _analogObjList.Add(AuxHeatOffDiff);
                    _userLevelAnalogObjList.Add(AuxHeatOffDiff);
                }
                else AuxHeatOffDiff = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("AUXHEATONDIFF"))
                {
                    AuxHeatOnDiff = _deviceDataService.GetAnalogObj(_activePoints["AUXHEATONDIFF"].ToString());
                    _analogObjList.Add(AuxHeatOnDiff);
                    _userLevelAnalogObjList.Add(AuxHeatOnDiff);
                }
                else AuxHeatOnDiff = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("OCCCOOLINGSP"))
                {
                    OccClgSp = _deviceDataService.GetAnalogObj(_activePoints["OCCCOOLINGSP"].ToString());
                    _analogObjList.Add(OccClgSp);
                    _userLevelAnalogObjList.Add(OccClgSp);
                }
                else OccClgSp = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("STANDBYCOOLINGSP"))
                {
                    StandbyClgSp = _deviceDataService.GetAnalogObj(_activePoints["STANDBYCOOLINGSP"].ToString());
                    _analogObjList.Add(StandbyClgSp);
                    _userLevelAnalogObjList.Add(StandbyClgSp);
                }
                else StandbyClgSp = new AnalogObj { PresentValue = "32767", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("UNOCCCOOLINGSP"))
                {
                    UnoccClgSp = _deviceDataService.GetAnalogObj(_activePoints["UNOCCCOOLINGSP"].ToString());
                    _analogObjList.Add(UnoccClgSp);
                    _userLevelAnalogObjList.Add(UnoccClgSp);
                }
                else UnoccClgSp = new AnalogObj { PresentValue = "32767", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("DATCOOLINGSP"))
                {
                    DATClgSp = _deviceDataService.GetAnalogObj(_activePoints["DATCOOLINGSP"].ToString());
                    _analogObjList.Add(DATClgSp);
                    _userLevelAnalogObjList.Add(DATClgSp);
                }
                else DATClgSp = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("MINDATCOOLINGSP"))
                {
                    MinDATClgSp = _deviceDataService.GetAnalogObj(_activePoints["MINDATCOOLINGSP"].ToString());
                    _analogObjList.Add(MinDATClgSp);
                    _userLevelAnalogObjList.Add(MinDATClgSp);
                }
                else MinDATClgSp = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("MAXDATCOOLINGSP"))
                {
                    MaxDATClgSp = _deviceDataService.GetAnalogObj(_activePoints["MAXDATCOOLINGSP"].ToString());
                    _analogObjList.Add(MaxDATClgSp);
                    _userLevelAnalogObjList.Add(MaxDATClgSp);
                }
                else MaxDATClgSp = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("MINDATCOOLINGRESETSP"))
                {
                    MinDATClgCtrlSetpt = _deviceDataService.GetAnalogObj(_activePoints["MINDATCOOLINGRESETSP"].ToString());
                    _analogObjList.Add(MinDATClgCtrlSetpt);
                    _userLevelAnalogObjList.Add(MinDATClgCtrlSetpt);
                }
                else MinDATClgCtrlSetpt = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("MAXDATCOOLINGRESETSP"))
                {
                    MaxDATClgCtrlSetpt = _deviceDataService.GetAnalogObj(_activePoints["MAXDATCOOLINGRESETSP"].ToString());
                    _analogObjList.Add(MaxDATClgCtrlSetpt);
                    _userLevelAnalogObjList.Add(MaxDATClgCtrlSetpt);
                }
                else MaxDATClgCtrlSetpt = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("DATCOOLINGDEADBAND"))
                {
                    DATClgDeadband = _deviceDataService.GetAnalogObj(_activePoints["DATCOOLINGDEADBAND"].ToString());
                    _analogObjList.Add(DATClgDeadband);
                    _userLevelAnalogObjList.Add(DATClgDeadband);
                }
                else DATClgDeadband = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("OADAMPERMINPOSSP"))
                {
                    OAMinPos = _deviceDataService.GetAnalogObj(_activePoints["OADAMPERMINPOSSP"].ToString());
                    _analogObjList.Add(OAMinPos);
                    _userLevelAnalogObjList.Add(OAMinPos);
                }
                else OAMinPos = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("OADAMPERMINPOSATMEDSPD"))
                {
                    OAMinPosMedSpeed = _deviceDataService.GetAnalogObj(_activePoints["OADAMPERMINPOSATMEDSPD"].ToString());
                    _analogObjList.Add(OAMinPosMedSpeed);
                    _userLevelAnalogObjList.Add(OAMinPosMedSpeed);
                }
                else OAMinPosMedSpeed = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("OADAMPERMINPOSATLOWSPD"))
                {
                    OAMinPosLowSpeed = _deviceDataService.GetAnalogObj(_activePoints["OADAMPERMINPOSATLOWSPD"].ToString());
                    _analogObjList.Add(OAMinPosLowSpeed);
                    _userLevelAnalogObjList.Add(OAMinPosLowSpeed);
                }
                else OAMinPosLowSpeed = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("SPACECO2LIMIT"))
                {
                    SpaceCO2Lim = _deviceDataService.GetAnalogObj(_activePoints["SPACECO2LIMIT"].ToString());
                    _analogObjList.Add(SpaceCO2Lim);
                    _userLevelAnalogObjList.Add(SpaceCO2Lim);
                }
                else SpaceCO2Lim = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("ECONOMIZEROADAMPERDIFFSP"))
                {
                    EconDiffSetpt = _deviceDataService.GetAnalogObj(_activePoints["ECONOMIZEROADAMPERDIFFSP"].ToString());
                    _analogObjList.Add(EconDiffSetpt);
                    _userLevelAnalogObjList.Add(EconDiffSetpt);
                }
                else EconDiffSetpt = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("ECONOMIZERDEADBANDDIFFSP"))
                {
                    EconDbDiff = _deviceDataService.GetAnalogObj(_activePoints["ECONOMIZERDEADBANDDIFFSP"].ToString());
                    _analogObjList.Add(EconDbDiff);
                    _userLevelAnalogObjList.Add(EconDbDiff);
                }
                else EconDbDiff = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("ECONOMIZERENTHALPYSP"))
                {
                    EconEnthSetpt = _deviceDataService.GetAnalogObj(_activePoints["ECONOMIZERENTHALPYSP"].ToString());
                    _analogObjList.Add(EconEnthSetpt);
                    _userLevelAnalogObjList.Add(EconEnthSetpt);
                }
                else EconEnthSetpt = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("ECONOMIZERENTHALPYDIFFSP"))
                {
                    EconEnthDiff = _deviceDataService.GetAnalogObj(_activePoints["ECONOMIZERENTHALPYDIFFSP"].ToString());
                    _analogObjList.Add(EconEnthDiff);
                    _userLevelAnalogObjList.Add(EconEnthDiff);
                }
                else EconEnthDiff = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("OADAMPERMAXPOS"))
                {
                    OAMaxPos = _deviceDataService.GetAnalogObj(_activePoints["OADAMPERMAXPOS"].ToString());
                    _analogObjList.Add(OAMaxPos);
                    _userLevelAnalogObjList.Add(OAMaxPos);
                }
                else OAMaxPos = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("ECONOMIZEROATSP"))
                {
                    // OATSP is loaded from the ECONOMIZEROATSP point.
                    OATSP = _deviceDataService.GetAnalogObj(_activePoints["ECONOMIZEROATSP"].ToString());
                    _analogObjList.Add(OATSP);
                    _userLevelAnalogObjList.Add(OATSP);
                }
                else OATSP = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("OADAMPERLOCKOUTSP"))
                {
                    OALockoutSetpt = _deviceDataService.GetAnalogObj(_activePoints["OADAMPERLOCKOUTSP"].ToString());
                    _analogObjList.Add(OALockoutSetpt);
                    _userLevelAnalogObjList.Add(OALockoutSetpt);
                }
                else OALockoutSetpt = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("FILTERCHANGEHOURSSP"))
                {
                    FilterChangeHoursSp = _deviceDataService.GetAnalogObj(_activePoints["FILTERCHANGEHOURSSP"].ToString());
                    _analogObjList.Add(FilterChangeHoursSp);
                    _userLevelAnalogObjList.Add(FilterChangeHoursSp);
                }
                else FilterChangeHoursSp = new AnalogObj { PresentValue = "32767", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("SPACERHSP"))
                {
                    SpaceRHSetpt = _deviceDataService.GetAnalogObj(_activePoints["SPACERHSP"].ToString());
                    _analogObjList.Add(SpaceRHSetpt);
                    _userLevelAnalogObjList.Add(SpaceRHSetpt);
                }
                else SpaceRHSetpt = new AnalogObj { PresentValue = "32767", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("SPACEDEWPOINTSETPOINT"))
                {
                    SpaceDewpointSetpoint = _deviceDataService.GetAnalogObj(_activePoints["SPACEDEWPOINTSETPOINT"].ToString());
                    _analogObjList.Add(SpaceDewpointSetpoint);
                    _userLevelAnalogObjList.Add(SpaceDewpointSetpoint);
                }
                else SpaceDewpointSetpoint = new AnalogObj { PresentValue = "32767", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("SPACEDEWPOINTOFFDF"))
                {
                    SpaceDewpointOffDf = _deviceDataService.GetAnalogObj(_activePoints["SPACEDEWPOINTOFFDF"].ToString());
                    _analogObjList.Add(SpaceDewpointOffDf);
                    _userLevelAnalogObjList.Add(SpaceDewpointOffDf);
                }
                else SpaceDewpointOffDf = new AnalogObj { PresentValue = "32767", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("RESETMINVOLTS"))
                {
                    ResetMinVolts = _deviceDataService.GetAnalogObj(_activePoints["RESETMINVOLTS"].ToString());
                    _analogObjList.Add(ResetMinVolts);
                    _userLevelAnalogObjList.Add(ResetMinVolts);
                }
                else ResetMinVolts = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("RESETMAXVOLTS"))
                {
                    ResetMaxVolts = _deviceDataService.GetAnalogObj(_activePoints["RESETMAXVOLTS"].ToString());
                    _analogObjList.Add(ResetMaxVolts);
                    _userLevelAnalogObjList.Add(ResetMaxVolts);
                }
                else ResetMaxVolts = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("OADPOSRESETMINVOLTS"))
                {
                    // ResetMinUnits and ResetMaxUnits are loaded from the OADPOSRESETMINVOLTS and
                    // OADPOSRESETMAXVOLTS points. ResetMinVolts and ResetMaxVolts above use
                    // RESETMINVOLTS and RESETMAXVOLTS instead.
                    ResetMinUnits = _deviceDataService.GetAnalogObj(_activePoints["OADPOSRESETMINVOLTS"].ToString());
                    _analogObjList.Add(ResetMinUnits);
                    _userLevelAnalogObjList.Add(ResetMinUnits);
                }
                else ResetMinUnits = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("OADPOSRESETMAXVOLTS"))
                {
                    ResetMaxUnits = _deviceDataService.GetAnalogObj(_activePoints["OADPOSRESETMAXVOLTS"].ToString());
                    _analogObjList.Add(ResetMaxUnits);
                    _userLevelAnalogObjList.Add(ResetMaxUnits);
                }
                else ResetMaxUnits = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("FANRESETMIN"))
                {
                    ResetMinFan = _deviceDataService.GetAnalogObj(_activePoints["FANRESETMIN"].ToString());
                    _analogObjList.Add(ResetMinFan);
                    _userLevelAnalogObjList.Add(ResetMinFan);
                }
                else ResetMinFan = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("FANRESETMAX"))
                {
                    ResetMaxFan = _deviceDataService.GetAnalogObj(_activePoints["FANRESETMAX"].ToString());
                    _analogObjList.Add(ResetMaxFan);
                    _userLevelAnalogObjList.Add(ResetMaxFan);
                }
                else ResetMaxFan = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("DATREHEATSP"))
                {
                    DATReheatSetpt = _deviceDataService.GetAnalogObj(_activePoints["DATREHEATSP"].ToString());
                    _analogObjList.Add(DATReheatSetpt);
                    _userLevelAnalogObjList.Add(DATReheatSetpt);
                }
                else DATReheatSetpt = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("MINDATREHEATRESETCALC"))
                {
                    // MinDATReheatSetpt and MaxDATReheatSetpt come from the RESETCALC points. The
                    // control setpoint pair below comes from DATREHEATRESETMINSP and
                    // DATREHEATRESETMAXSP.
                    MinDATReheatSetpt = _deviceDataService.GetAnalogObj(_activePoints["MINDATREHEATRESETCALC"].ToString());
                    _analogObjList.Add(MinDATReheatSetpt);
                    _userLevelAnalogObjList.Add(MinDATReheatSetpt);
                }
                else MinDATReheatSetpt = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("MAXDATREHEATRESETCALC"))
                {
                    MaxDATReheatSetpt = _deviceDataService.GetAnalogObj(_activePoints["MAXDATREHEATRESETCALC"].ToString());
                    _analogObjList.Add(MaxDATReheatSetpt);
                    _userLevelAnalogObjList.Add(MaxDATReheatSetpt);
                }
                else MaxDATReheatSetpt = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("DATREHEATRESETMINSP"))
                {
                    MinDATReheatCtrlSetpt = _deviceDataService.GetAnalogObj(_activePoints["DATREHEATRESETMINSP"].ToString());
                    _analogObjList.Add(MinDATReheatCtrlSetpt);
                    _userLevelAnalogObjList.Add(MinDATReheatCtrlSetpt);
                }
                else MinDATReheatCtrlSetpt = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("DATREHEATRESETMAXSP"))
                {
                    MaxDATReheatCtrlSetpt = _deviceDataService.GetAnalogObj(_activePoints["DATREHEATRESETMAXSP"].ToString());
                    _analogObjList.Add(MaxDATReheatCtrlSetpt);
                    _userLevelAnalogObjList.Add(MaxDATReheatCtrlSetpt);
                }
                else MaxDATReheatCtrlSetpt = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("DATCOOLINGRESETMINDIFF"))
                {
                    // The cooling and heating differential pairs map to the DATCOOLINGRESET and
                    // DATHEATINGRESET MINDIFF and MAXDIFF points.
                    MinCoolingDiff = _deviceDataService.GetAnalogObj(_activePoints["DATCOOLINGRESETMINDIFF"].ToString());
                    _analogObjList.Add(MinCoolingDiff);
                    _userLevelAnalogObjList.Add(MinCoolingDiff);
                }
                else MinCoolingDiff = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("DATCOOLINGRESETMAXDIFF"))
                {
                    MaxCoolingDiff = _deviceDataService.GetAnalogObj(_activePoints["DATCOOLINGRESETMAXDIFF"].ToString());
                    _analogObjList.Add(MaxCoolingDiff);
                    _userLevelAnalogObjList.Add(MaxCoolingDiff);
                }
                else MaxCoolingDiff = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("DATHEATINGRESETMINDIFF"))
                {
                    MinHeatingDiff = _deviceDataService.GetAnalogObj(_activePoints["DATHEATINGRESETMINDIFF"].ToString());
                    _analogObjList.Add(MinHeatingDiff);
                    _userLevelAnalogObjList.Add(MinHeatingDiff);
                }
                else MinHeatingDiff = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("DATHEATINGRESETMAXDIFF"))
                {
                    MaxHeatingDiff = _deviceDataService.GetAnalogObj(_activePoints["DATHEATINGRESETMAXDIFF"].ToString());
                    _analogObjList.Add(MaxHeatingDiff);
                    _userLevelAnalogObjList.Add(MaxHeatingDiff);
                }
                else MaxHeatingDiff = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("KEYPADONOFF"))
                {
                    KeyOnStopBtn = _deviceDataService.GetAnalogObj(_activePoints["KEYPADONOFF"].ToString());
                    _analogObjList.Add(KeyOnStopBtn);
                    _userLevelAnalogObjList.Add(KeyOnStopBtn);
                }
                else KeyOnStopBtn = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                #endregion

                #region Multistate Points
                // Multistate placeholders carry a zero present value and a single "---" state, and
                // they are hidden like the analog placeholders.
                if (_activePoints.ContainsKey("OADAMPERLOCKOUTENABLE"))
                {
                    OALockoutEnable = _deviceDataService.GetMultistateObj(_activePoints["OADAMPERLOCKOUTENABLE"].ToString());
                    _multistateObjList.Add(OALockoutEnable);
                }
                else OALockoutEnable = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };

                if (_activePoints.ContainsKey("INDOORFANRESETSELECT"))
                {
                    InFanResetSelect = _deviceDataService.GetMultistateObj(_activePoints["INDOORFANRESETSELECT"].ToString());
                    _multistateObjList.Add(InFanResetSelect);
                }
                else InFanResetSelect = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };

                if (_activePoints.ContainsKey("DATRESETCOOLINGSELECT"))
                {
                    ClgDATResetSelect = _deviceDataService.GetMultistateObj(_activePoints["DATRESETCOOLINGSELECT"].ToString());
                    _multistateObjList.Add(ClgDATResetSelect);
                }
                else ClgDATResetSelect = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };

                if (_activePoints.ContainsKey("DATRESETHEATINGSELECT"))
                {
                    HtgDATResetSelect = _deviceDataService.GetMultistateObj(_activePoints["DATRESETHEATINGSELECT"].ToString());
                    _multistateObjList.Add(HtgDATResetSelect);
                }
                else HtgDATResetSelect = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };

                if (_activePoints.ContainsKey("RESETREHEATSELECT"))
                {
                    ReheatDATResetSelect = _deviceDataService.GetMultistateObj(_activePoints["RESETREHEATSELECT"].ToString());
                    _multistateObjList.Add(ReheatDATResetSelect);
                }
                else ReheatDATResetSelect = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };

                if (_activePoints.ContainsKey("FILTERCHANGEALARMENABLE"))
                {
                    FilterChangeEnable = _deviceDataService.GetMultistateObj(_activePoints["FILTERCHANGEALARMENABLE"].ToString());
                    _multistateObjList.Add(FilterChangeEnable);
                }
                else FilterChangeEnable = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };

                if (_activePoints.ContainsKey("KEYPADRESETDIRTYFILTERALM"))
                {
                    FilterAlarmClear = _deviceDataService.GetMultistateObj(_activePoints["KEYPADRESETDIRTYFILTERALM"].ToString());
                    _multistateObjList.Add(FilterAlarmClear);
                }
                else FilterAlarmClear = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };

                if (_activePoints.ContainsKey("KEYPADUNITCMD"))
                {
                    KeySysStatusCmd = _deviceDataService.GetMultistateObj(_activePoints["KEYPADUNITCMD"].ToString());
                    _multistateObjList.Add(KeySysStatusCmd);
                }
                else KeySysStatusCmd = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };

                if (_activePoints.ContainsKey("KEYPADOCCMANUALCMD"))
                {
                    KeyOccManCmd = _deviceDataService.GetMultistateObj(_activePoints["KEYPADOCCMANUALCMD"].ToString());
                    _multistateObjList.Add(KeyOccManCmd);
                }
                else KeyOccManCmd = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };

                if (_activePoints.ContainsKey("KEYPADSETPOINTOFFSETSELECT"))
                {
                    KeySetpointOffsetSel = _deviceDataService.GetMultistateObj(_activePoints["KEYPADSETPOINTOFFSETSELECT"].ToString());
                    _multistateObjList.Add(KeySetpointOffsetSel);
                }
                else KeySetpointOffsetSel = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };

                if (_activePoints.ContainsKey("KEYPADDEHUMIDENABLE"))
                {
                    KeyDehumidEnable = _deviceDataService.GetMultistateObj(_activePoints["KEYPADDEHUMIDENABLE"].ToString());
                    _multistateObjList.Add(KeyDehumidEnable);
                }
                else KeyDehumidEnable = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };

                if (_activePoints.ContainsKey("KEYPADENERGYHOLDOFF"))
                {
                    KeyEnergyHoldOff = _deviceDataService.GetMultistateObj(_activePoints["KEYPADENERGYHOLDOFF"].ToString());
                    _multistateObjList.Add(KeyEnergyHoldOff);
                }
                else KeyEnergyHoldOff = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };

                if (_activePoints.ContainsKey("LANGUAGE"))
                {
                    KeyLanguage = _deviceDataService.GetMultistateObj(_activePoints["LANGUAGE"].ToString());
                    _multistateObjList.Add(KeyLanguage);
                }
                else KeyLanguage = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };

                if (_activePoints.ContainsKey("UNITS"))
                {
                    KeyEngUnits = _deviceDataService.GetMultistateObj(_activePoints["UNITS"].ToString());
                    _multistateObjList.Add(KeyEngUnits);
                }
                else KeyEngUnits = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };

                if (_activePoints.ContainsKey("KEYPADINDOORFANOVRD"))
                {
                    IndoorFanManCmd = _deviceDataService.GetMultistateObj(_activePoints["KEYPADINDOORFANOVRD"].ToString());
                    _multistateObjList.Add(IndoorFanManCmd);
                }
                else IndoorFanManCmd = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };

                if (_activePoints.ContainsKey("DEHUMSETPOINTSELECT"))
                {
                    DehumSetpointSelect = _deviceDataService.GetMultistateObj(_activePoints["DEHUMSETPOINTSELECT"].ToString());
                    _multistateObjList.Add(DehumSetpointSelect);
                }
                else DehumSetpointSelect = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                #endregion

                // Runs last so every pair member already exists. If an exception leaves the try
                // block early, this linking does not happen.
                SetMinMaxReferences();
            }
            catch (Exception ex)
            {
                // Any failure while loading is reported through the dialog helper with this class
                // name. Properties not yet assigned at that point stay null.
                ShowDataPointExceptionMessage(GetType().Name, ex);
            }
        }
        /// <summary>
        /// Refresh needs only a selected port that is connected. Unlike Save, it ignores HasChanges
        /// and object errors.
        /// </summary>
        private bool OnRefreshCanExecute()
        {
            return PortNumber != null && _commsDataService.IsConnected(PortNumber);
        }
        /// <summary>
        /// Prompts first; only Yes continues, and both No and Cancel leave the values as they are.
        /// The success dialog appears only after the awaited read has finished.
        /// </summary>
        private async void OnRefreshExecute()
        {
            if (System.Windows.Forms.MessageBox.Show("Do you want to refresh the Setpoints? This action cannot be undone.",
                    "Refresh", System.Windows.Forms.MessageBoxButtons.YesNoCancel,
                    System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
            {
                // Passes true as the second argument, whereas the constructor and OnConnected pass
                // false. The ids and the view name are the same in all three calls.
                await _usbSerialComms.ReadNumericValueAsync(_gidPointsToWrite.ToArray(), true, GetType().Name);
                _messageDialogService.ShowAlertDialog("Setpoints has been successfully refreshed!", "Success", Views.Services.MessageIcon.Information);
            }
        }
        /// <summary>
        /// Recomputes HasErrors as a side effect every time the command is queried. It scans the
        /// analog objects and stops at the first one with HasError set; multistate objects are not
        /// checked.
        /// </summary>
        private bool OnSaveCanExecute()
        {
            HasErrors = false;
            // Only _analogObjList is scanned, and it holds device objects, never placeholders.
            foreach (var analog in _analogObjList)
            {
                if (analog.HasError)
                {
                    HasErrors = true;
                    break;
                }
            }
            // Example: with the port set and connected, HasChanges true and one analog object with
            // HasError true, the result is false. Once that error clears, the next query returns
            // true.
            return PortNumber != null && (!HasErrors && HasChanges && _commsDataService.IsConnected(PortNumber));
        }
        /// <summary>
        /// Confirms before writing; only Yes writes, and ShowChangesSaved runs after the awaited
        /// write. HasChanges is not cleared here. OnReadDone clears it when a ReadDone for this
        /// view arrives with AfterWrite set.
        /// </summary>
        private async void OnSaveExecute()
        {
            if (System.Windows.Forms.MessageBox.Show("Changes have been made. Do you want to save the changes?",
                    "Save Changes", System.Windows.Forms.MessageBoxButtons.YesNoCancel,
                    System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
            {
                await _usbSerialComms.WriteNumericValueAsync(_gidPointsToWrite.ToArray(), GetType().Name, true, 188, true);
                ShowChangesSaved();
            }
        }

        /// <summary>
        /// Only records the new port and re-queries both commands. No read starts here.
        /// </summary>
        private void OnSelectedPortChanged(PortSelectedEventArgs obj)
        {
            PortNumber = obj.PortNumber;
            ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)RefreshCommand).RaiseCanExecuteChanged();
        }
        /// <summary>
        /// Checks the port carried by the event rather than PortNumber. If that port is connected,
        /// it reads every point, and it re-queries both commands only after the read has been
        /// awaited.
        /// </summary>
        private async void OnConnected(DeviceVerifiedEventArgs args)
        {
            if (_commsDataService.IsConnected(args.PortNumber))
            {
                await _usbSerialComms.ReadNumericValueAsync(_gidPointsToWrite.ToArray(), false, GetType().Name);
            }
            ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)RefreshCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Returns the screen to its unloaded state, so the next matching ReadDone after a
        /// reconnect goes through the first-load path again.
        /// </summary>
        private void OnDisconnected()
        {
            // HasChanges is cleared before _viewLoaded. If the flag were already false, the setter
            // would drop this assignment and a pending change would survive the disconnect.
            HasChanges = false;
            _viewLoaded = false;
            // Pairs with the SubscribeValueChanged call made on first load in OnReadDone.
            UnsubscribeValueChanged(_analogObjList, _multistateObjList, null);
            ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)RefreshCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Receives read completions for every view, but acts only on events whose ViewModel string
        /// matches this class name.
        /// </summary>
        private void OnReadDone(ReadDoneEventArgs args)
        {
            // GetType().Name is the same string sent with each read and write here, which is how
            // this class recognises its own completions.
            if (args.ViewModel == GetType().Name)
            {
                // Once the view is loaded, only a read that follows a write clears the dirty flag.
                // Other reads leave pending edits marked.
                if (_viewLoaded)
                {
                    if (args.AfterWrite)
                        HasChanges = false;
                }

                // First matching ReadDone: it marks the view loaded, subscribes to value changes
                // and clears the flag. _viewLoaded is set before HasChanges = false so that the
                // setter stores the value. On this first pass the AfterWrite branch above is
                // skipped because _viewLoaded was false when it was tested.
                if (!_viewLoaded)
                {
                    _viewLoaded = true;
                    SubscribeValueChanged(_analogObjList, _multistateObjList, null);
                    HasChanges = false;
                }
            }
        }

        protected override void OnSignOut()
        {
            base.OnSignOut();
            // Re-applies read/write visibility for whoever CurrentUser now is, after the base
            // sign-out has run, using the full analog list.
            SetObjectReadWriteVisibility(CurrentUser, _analogObjList, _multistateObjList, null);
        }

        /// <summary>
        /// Unsubscribes first so that no event handler runs while the screen is being torn down. If
        /// changes are pending, the user is offered a save, which runs on a thread-pool task that
        /// Dispose does not await. Dispose then carries on and resets state while that write may
        /// still be running.
        /// </summary>
        public void Dispose()
        {
            // These five unsubscriptions match the five subscriptions made in the constructor, one
            // for one.
            _eventAggregator.GetEvent<DeviceVerified>().Unsubscribe(OnConnected);
            _eventAggregator.GetEvent<PortSelectedEvent>().Unsubscribe(OnSelectedPortChanged);
            _eventAggregator.GetEvent<ReadDone>().Unsubscribe(OnReadDone);
            _eventAggregator.GetEvent<DisconnectEvent>().Unsubscribe(OnDisconnected);
            _eventAggregator.GetEvent<SignOutEvent>().Unsubscribe(OnSignOut);
            // Checked before HasChanges is cleared further down; the save prompt depends on this
            // order.
            if (HasChanges)
            {
                if (_messageDialogService.ShowYesNoDialog($@"Changes have been made.  Do you wish to save the changes?{Environment.NewLine}",
                        "Save Changes", MessageIcon.Question) == MessageDialogResult.Yes)
                {
                    Task.Run(() =>
                    {
                        // The background save passes the same arguments as the Save command.
                        return _usbSerialComms.WriteNumericValueAsync(_gidPointsToWrite.ToArray(), GetType().Name, true, 188, true);
                    });
                }
            }
            // Same order as OnDisconnected: clearing HasChanges while _viewLoaded is still true
            // lets the setter store false.
            HasChanges = false;
            _viewLoaded = false;
            // Pairs with the subscription made on first load in OnReadDone.
            UnsubscribeValueChanged(_analogObjList, _multistateObjList, null);
            // Disposes the dashboard view model created in the constructor.
            Dashboard.Dispose();
        }
    }
}
