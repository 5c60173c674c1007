/*
 * Backs a setpoints screen for a controller reached over USB serial, binding one analog or
 * multistate object to each device point and reading or writing the whole set at once. The
 * constructor maps the names in _gidList to active points, then loads the bound objects, or hidden
 * placeholders for absent points. It links the min/max pairs, applies visibility by user level and
 * by configuration points, and starts an initial read when the device is ready. Event aggregator
 * messages drive the rest. The first ReadDone for this class marks the view loaded and starts
 * change tracking, and the save, refresh, disconnect and dispose paths clear that state again.
 */
using BelroLia.Model;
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
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Input;

namespace BelroLia.UI.ViewModels
{
    /// <summary>
    /// The view model for the setpoints screen. Dispose must be called so the event aggregator
    /// subscriptions and the value change subscriptions are released, and so unsaved changes get a
    /// chance to be written.
    /// </summary>
    public class DW_SetpointsViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        /// The serial transport passed in by the caller. Every device read and write in this class
        /// goes through it, always with this class's name as the view identifier.
        /// </summary>
        private UsbSerialComms _usbSerialComms;

        /// <summary>
        /// Stays false until a ReadDone carrying this class's name arrives. While false, the
        /// HasChanges setter ignores every assignment. OnDisconnected and Dispose set it back to
        /// false.
        /// </summary>
        private bool _viewLoaded;
        /// <summary>
        /// Backing fields for the nine expander states. The constructor seeds them straight from
        /// ExpanderStateService, so that load neither writes the state back nor raises
        /// PropertyChanged.
        /// </summary>
        private bool _isExpanded1 = false;
        private bool _isExpanded2 = false;
        private bool _isExpanded3 = false;
        private bool _isExpanded4 = false;
        private bool _isExpanded5 = false;
        private bool _isExpanded6 = false;
        private bool _isExpanded7 = false;
        private bool _isExpanded8 = false;
        private bool _isExpanded9 = false;
        /// <summary>
        /// Analog objects whose read/write visibility follows the user level. Besides everything in
        /// _analogObjList, it holds DATResetClgVal, DATResetHtgVal and DAT_AiReset. Those three are
        /// not in _analogObjList, so the save-time error scan and the value change subscription
        /// skip them.
        /// </summary>
        private List<AnalogObj> _userLevelAnalogObjList = new List<AnalogObj>();

        public ICommand SaveCommand { get; private set; }
        public ICommand RefreshCommand { get; private set; }
        /// <summary>
        /// Change flag that gates the Save command. It only accepts a new value once _viewLoaded is
        /// true. For example, with HasChanges true and _viewLoaded false, setting it to false does
        /// nothing. Callers therefore clear it before resetting _viewLoaded (see OnDisconnected).
        /// The setter always re-queries Save, whether or not the value changed, so SaveCommand must
        /// already exist.
        /// </summary>
        public override bool HasChanges
        {
            get => _hasChanges;
            set
            {
                if (_hasChanges != value && _viewLoaded)
                {
                    _hasChanges = value;
                    OnPropertyChanged(nameof(HasChanges));
                }
                ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
            }
        }
        /// <summary>
        /// Only reset to false in Dispose. Nothing shown in this class reads it.
        /// </summary>
        public bool SaveToEEPROM { get; set; }
        /// <summary>
        /// The selected serial port. It is null until the constructor or a PortSelectedEvent sets
        /// it. A null port disables both Save and Refresh.
        /// </summary>
        public string PortNumber { get; set; }
        /// <summary>
        /// Each bound point property holds either the data service's object for an active point or
        /// a hidden placeholder that LoadObjectData builds when the point is absent. That keeps
        /// bindings from ever seeing null once loading completes.
        /// </summary>
        public AnalogObj RandStrtTm { get; set; }
        public MultistateObj RemSpAdjTyp { get; set; }
        public AnalogObj MnStTmSpt { get; set; }
        public AnalogObj LocalBypassTm { get; set; }
        public AnalogObj OATClgSp { get; set; }
        public AnalogObj OATHtgSp { get; set; }
        public AnalogObj DewPtStpt { get; set; }
        public AnalogObj LCTClgSp { get; set; }
        public AnalogObj ReheatDATSP { get; set; }
        public AnalogObj HtgDATSetpt { get; set; }
        public AnalogObj DATHiLim { get; set; }
        public AnalogObj CmpMnOnTm { get; set; }
        public AnalogObj CmpMnOffTm { get; set; }
        public AnalogObj SuctSHtSp { get; set; }
        public AnalogObj OATHighLkSp { get; set; }
        public AnalogObj OATLowLkSp { get; set; }
        public AnalogObj OADStrkTm { get; set; }
        public MultistateObj OALockoutEn { get; set; }
        public AnalogObj HtgEWTLk { get; set; }
        public AnalogObj HtgEWTLockGL { get; set; }
        public AnalogObj HiSSHLim { get; set; }
        public AnalogObj LoSSHLim { get; set; }
        public AnalogObj LoSucLnTSp { get; set; }
        public AnalogObj LoSRTSetptGL { get; set; }
        public AnalogObj LoSucLnTDiffSp { get; set; }
        public AnalogObj RstMnCO2 { get; set; }
        public AnalogObj RstMxCO2 { get; set; }
        public AnalogObj BSPSetpt { get; set; }
        public AnalogObj DSPSetpt { get; set; }
        public AnalogObj ncpFilterChangeHoursSetpt { get; set; }
        public MultistateObj niResetFilter { get; set; }
        public AnalogObj ClgMaxDATReset { get; set; }
        public AnalogObj ClgMinDATReset { get; set; }
        public AnalogObj HtgMaxDATReset { get; set; }
        public AnalogObj HtgMinDATReset { get; set; }
        public MultistateObj DATResetClgSelect { get; set; }
        public MultistateObj DATResetHtgSelect { get; set; }
        public AnalogObj ClgMaxOATSetpt { get; set; }
        public AnalogObj ClgMinOATSetpt { get; set; }
        public AnalogObj HtgMaxOATSetpt { get; set; }
        public AnalogObj HtgMinOATSetpt { get; set; }
        public AnalogObj ClgMaxSpcTSetpt { get; set; }
        public AnalogObj ClgMinSpcTSetpt { get; set; }
        public AnalogObj HtgMaxSpcTSetpt { get; set; }
        public AnalogObj HtgMinSpcTSetpt { get; set; }
        public AnalogObj ClHtMaxAiSetpt { get; set; }
        public AnalogObj ClHtMinAiSetpt { get; set; }
        public AnalogObj DATResetClgVal { get; set; }
        public AnalogObj DATResetHtgVal { get; set; }
        public AnalogObj DAT_AiReset { get; set; }
        public AnalogObj DAT_AiResetMinVolts { get; set; }
        public AnalogObj DAT_AiResetMaxVolts { get; set; }
        public MultistateObj DAT_AiResetDirection { get; set; }
        public AnalogObj FanAIReset { get; set; }
        public AnalogObj FanResetMaxVolts { get; set; }
        public AnalogObj FanResetMinVolts { get; set; }
        public MultistateObj FanResetDirection { get; set; }
        public AnalogObj KeyOnStopBtn { get; set; }
        public MultistateObj KeySysStatusCmd { get; set; }
        public MultistateObj KeyOccManCmd { get; set; }
        public MultistateObj KeySetpointOffsetSel { get; set; }
        public MultistateObj KeyDehumidEnable { get; set; }
        public MultistateObj KeyLanguage { get; set; }
        public MultistateObj KeyEngUnits { get; set; }
        /// <summary>
        /// Status sub-view built in the constructor from the same services, serial port and port
        /// number. This class disposes it at the end of Dispose.
        /// </summary>
        public IDW_StatusViewModel Dashboard { get; }

        /// <summary>
        /// Point names this screen works with. CreatePointList turns them into _gidPointsToWrite
        /// and fills _activePoints, which LoadObjectData and SetConfigurationVisibility query by
        /// these same strings. Some names have no bound property here, such as WATERLOOPTYPESP and
        /// ANALOGIN16_CONFIG. They are only looked up to decide visibility.
        /// </summary>
        private readonly List<string> _gidList = new List<string>
        {
            "BYPASSTIME",
            "MINSTATETIMESP",
            "RANDOMSTARTTIME",
            "REMOTESENSORSPADJUSTTYPE",
            "OATCOOLINGSP",
            "OATHEATINGSP",
            "LCTCOOLINGSP",
            "DATHEATINGSP",
            "LCTLOWLIMIT",
            "DATHIGHLIMIT",
            "DATCOOLINGDB",
            "DATHEATINGDB",
            "HIGHDRTSP",
            "LCTCOOLINGSP1",
            "DATHEATINGSP1",
            "REHEATDATSP",
            "REHEATDB",
            "SUCTSUPERHEATSP",
            "HIGHCONDTEMPSP",
            "LOWCONDTEMPSP",
            "LOWEVAPTEMPSP",
            "HIGHEVAPTEMPSP",
            "MINPUMPONTIME",
            "COMPMINONTIMESP",
            "COMPMINOFFTIMESP",
            "LOWSUCTLINETEMPSP",
            "LOWSRTGLYCOLSP",
            "LOWSUCTLINETEMPDIFF",
            "MAXSRTSP",
            "COMPSHUTDOWNPRESSURE",
            "OATHIGHLOCKOUTSP",
            "OATLOWLOCKOUTSP",
            "FANONDELAYTIME",
            "NETWORKOATLOCKOUTENABLE",
            "EWTHEATINGLOCKOUTSP",
            "EWTHEATINGGLYCOLLOCKOUTSP",
            "LCTDEHUMIDDB1",
            "DEWPOINTSP",
            "DEHUMIDLCTDB",
            "SUCTSUPERHEATHIGHLIMIT",
            "SUCTSUPERHEATLOWLIMIT",
            "BSP_SP",
            "DSPSP",
            "RESETMINCO2",
            "RESETMAXCO2",
            "DATRESETCOOLINGSELECT",
            "DATRESETHEATINGSELECT",
            "COOLINGMAXDATRESET",
            "COOLINGMINDATRESET",
            "HEATINGMAXDATRESET",
            "HEATINGMINDATRESET",
            "COOLINGMAXOATSP",
            "COOLINGMINOATSP",
            "HEATINGMAXOATSP",
            "HEATINGMINOATSP",
            "COOLINGRESETMAXSPACETEMPSP",
            "COOLINGRESETMINSPACETEMPSP",
            "HEATINGRESETMAXSPACETEMPSP",
            "HEATINGRESETMINSPACETEMPSP",
            "COOLHEATMAXAISP",
            "COOLHEATMINAISP",
            "FILTERCHANGEHOURSSP",
            "NETWORKRESETDIRTYFILTERALM",
            "KEYPADUNITCMD",
            "KEYPADOCCMANUALCMD",
            "KEYPADSPOFFSETSELECT",
            "KEYPADDEHUMIDENABLE",
            "LANGUAGE",
            "UNITS",
            "KEYPADONOFF",
            "DATRESETVOLTSLOW",
            "DATRESETVOLTSHIGH",
            "DATRESETDIRECTIONSP",
            "DATRESETCOOLINGSOURCE",
            "DATRESETHEATINGSOURCE",
            "DATRESET",
            "WATERLOOPTYPESP",
            "ANALOGIN14_CONFIG",
            "ANALOGIN16_CONFIG",
            "FANRESETDIRECTIONSP",
            "EFFFANRESET",
            "FANRESETVOLTSHIGH",
            "FANRESETVOLTSLOW",
        };
        /// <summary>
        /// The point list returned by CreatePointList. Its array form is passed to every read and
        /// write in this class, so refresh, save and the initial load all cover the same points.
        /// </summary>
        private List<int> _gidPointsToWrite;

        /// <summary>
        /// On an actual change, saves the state under page key "DW_SetpointsView" and key
        /// "Expander1" before notifying. These keys must match the GetState call in the
        /// constructor, or the state will not survive reopening the screen.
        /// </summary>
        public bool isExpander1
        {
            get => _isExpanded1;
            set
            {
                if (_isExpanded1 != value)
                {
                    _isExpanded1 = value;
                    App.ExpanderStateService.SetState("DW_SetpointsView", "Expander1", value);
                    OnPropertyChanged(nameof(isExpander1));
                }
            }
        }

        /// <summary>
        /// Same as isExpander1, using the key "Expander2".
        /// </summary>
        public bool isExpander2
        {
            get => _isExpanded2;
            set
            {
                if (_isExpanded2 != value)
                {
                    _isExpanded2 = value;
                    App.ExpanderStateService.SetState("DW_SetpointsView", "Expander2", value);
                    OnPropertyChanged(nameof(isExpander2));
                }
            }
        }

        /// <summary>
        /// Same as isExpander1, using the key "Expander3".
        /// </summary>
        public bool isExpander3
        {
            get => _isExpanded3;
            set
            {
                if (_isExpanded3 != value)
                {
                    _isExpanded3 = value;
                    App.ExpanderStateService.SetState("DW_SetpointsView", "Expander3", value);
                    OnPropertyChanged(nameof(isExpander3));
                }
            }
        }

        /// <summary>
        /// Same as isExpander1, using the key "Expander4".
        /// </summary>
        public bool isExpander4
        {
            get => _isExpanded4;
            set
            {
                if (_isExpanded4 != value)
                {
                    _isExpanded4 = value;
                    App.ExpanderStateService.SetState("DW_SetpointsView", "Expander4", value);
                    OnPropertyChanged(nameof(isExpander4));
                }
            }
        }

        /// <summary>
        /// Same as isExpander1, using the key "Expander5".
        /// </summary>
        public bool isExpander5
        {
            get => _isExpanded5;
            set
            {
                if (_isExpanded5 != value)
                {
                    _isExpanded5 = value;
                    App.ExpanderStateService.SetState("DW_SetpointsView", "Expander5", value);
                    OnPropertyChanged(nameof(isExpander5));
                }
            }
        }

        /// <summary>
        /// Same as isExpander1, using the key "Expander6".
        /// </summary>
        public bool isExpander6
        {
            get => _isExpanded6;
            set
            {
                if (_isExpanded6 != value)
                {
                    _isExpanded6 = value;
                    App.ExpanderStateService.SetState("DW_SetpointsView", "Expander6", value);
                    OnPropertyChanged(nameof(isExpander6));
                }
            }
        }

        /// <summary>
        /// Same as isExpander1, using the key "Expander7".
        /// </summary>
        public bool isExpander7
        {
            get => _isExpanded7;
            set
            {
                if (_isExpanded7 != value)
                {
                    _isExpanded7 = value;
                    App.ExpanderStateService.SetState("DW_SetpointsView", "Expander7", value);
                    OnPropertyChanged(nameof(isExpander7));
                }
            }
        }

        /// <summary>
        /// Same as isExpander1, using the key "Expander8".
        /// </summary>
        public bool isExpander8
        {
            get => _isExpanded8;
            set
            {
                if (_isExpanded8 != value)
                {
                    _isExpanded8 = value;
                    App.ExpanderStateService.SetState("DW_SetpointsView", "Expander8", value);
                    OnPropertyChanged(nameof(isExpander8));
                }
            }
        }

        /// <summary>
        /// Same as isExpander1, using the key "Expander9".
        /// </summary>
        public bool isExpander9
        {
            get => _isExpanded9;
            set
            {
                if (_isExpanded9 != value)
                {
                    _isExpanded9 = value;
                    App.ExpanderStateService.SetState("DW_SetpointsView", "Expander9", value);
                    OnPropertyChanged(nameof(isExpander9));
                }
            }
        }
        
        /// <summary>
        /// Bound object for ANALOGIN14_CONFIG. SetConfigurationVisibility reads that configuration
        /// through the data service by point index rather than through this property.
        /// </summary>
        public MultistateObj AI14_Config { get; set; }

        /// <summary>
        /// Setup order matters. The commands must exist before anything sets HasChanges, because
        /// its setter casts SaveCommand. CreatePointList must fill _activePoints before
        /// LoadObjectData queries it. Visibility can only be applied once the object lists are
        /// filled. The device read comes last, so its ReadDone finds the handlers subscribed and
        /// the objects in place.
        /// </summary>
        public DW_SetpointsViewModel(IDeviceDataService deviceDataService,
                                    ISerialCommsDataService serialCommsDataService,
                                    IMessageDialogService messageDialogService,
                                    IEventAggregator eventAggregator,
                                    UsbSerialComms serialPort,
                                    string portNumber) : base(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator)
        {
            _usbSerialComms = serialPort;
            PortNumber = portNumber;

            // Records the class name "DW_SetpointsViewModel" as the current screen. That is the
            // same string passed to the serial calls and matched in OnReadDone.
            Utilities.CurrentScreen = GetType().Name;

            // This key and the "ExpanderN" names must match the ones used in the isExpander
            // setters.
            string pageKey = "DW_SetpointsView";
            _isExpanded1 = App.ExpanderStateService.GetState(pageKey, "Expander1");
            _isExpanded2 = App.ExpanderStateService.GetState(pageKey, "Expander2");
            _isExpanded3 = App.ExpanderStateService.GetState(pageKey, "Expander3");
            _isExpanded4 = App.ExpanderStateService.GetState(pageKey, "Expander4");
            _isExpanded5 = App.ExpanderStateService.GetState(pageKey, "Expander5");
            _isExpanded6 = App.ExpanderStateService.GetState(pageKey, "Expander6");
            _isExpanded7 = App.ExpanderStateService.GetState(pageKey, "Expander7");
            _isExpanded8 = App.ExpanderStateService.GetState(pageKey, "Expander8");
            _isExpanded9 = App.ExpanderStateService.GetState(pageKey, "Expander9");

            // Each subscription here has a matching Unsubscribe at the start of Dispose. Adding a
            // new event here means adding its unsubscribe there too.
            _eventAggregator.GetEvent<DeviceVerified>().Subscribe(OnConnected);
            _eventAggregator.GetEvent<PortSelectedEvent>().Subscribe(OnSelectedPortChanged);
            _eventAggregator.GetEvent<ReadDone>().Subscribe(OnReadDone);
            _eventAggregator.GetEvent<DisconnectEvent>().Subscribe(OnDisconnected);
            _eventAggregator.GetEvent<SignOutEvent>().Subscribe(OnSignOut);

            // Both commands get re-queried by hand through RaiseCanExecuteChanged whenever the
            // port, connection or change state moves.
            SaveCommand = new DelegateCommand(OnSaveExecute, OnSaveCanExecute);
            RefreshCommand = new DelegateCommand(OnRefreshExecute, OnRefreshCanExecute);

            // _activePoints is passed by reference, so CreatePointList can fill or replace the
            // dictionary that the rest of construction and SetConfigurationVisibility look names
            // up in.
            _gidPointsToWrite = CreatePointList(_gidList, ref _activePoints);

            LoadObjectData();
            // This call gets the user-level analog list rather than _analogObjList, so the three
            // DAT reset source and value objects get user-level visibility too.
            SetObjectReadWriteVisibility(CurrentUser, _userLevelAnalogObjList, _multistateObjList);
            SetConfigurationVisibility();
            InitialLoadCheck("Setpoints");

            // Created after this view's own points are loaded. It shares the serial port and port
            // number, but keeps its own lifetime that Dispose ends.
            Dashboard = new DW_StatusViewModel(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator, serialPort, portNumber);

            // The read only starts if a port is set, that port is connected, and the device
            // reports Application state. Otherwise loading waits for a DeviceVerified event
            // handled in OnConnected. Task.Run does not wait for the read. Its completion is seen
            // only through the ReadDone event that OnReadDone filters by this class's name.
            if (PortNumber != null && _commsDataService.IsConnected(PortNumber) &&
                _deviceDataService.GetDeviceState() == DeviceState.Application)
            {
                Task.Run(() => _usbSerialComms.ReadNumericValueAsync(_gidPointsToWrite.ToArray(), false, GetType().Name));
            }
        }

        /// <summary>
        /// Cross-links each of the nine min/max pairs, so each object holds a reference to its
        /// partner through MaxValueObject or MinValueObject. LoadObjectData gives every one of
        /// these properties an object, real or placeholder, before calling this, so no assignment
        /// here sees null.
        /// </summary>
        private void SetMinMaxReferences()
        {
            ClgMinDATReset.MaxValueObject = ClgMaxDATReset;
            ClgMaxDATReset.MinValueObject = ClgMinDATReset;

            HtgMinDATReset.MaxValueObject = HtgMaxDATReset;
            HtgMaxDATReset.MinValueObject = HtgMinDATReset;

            ClgMinOATSetpt.MaxValueObject = ClgMaxOATSetpt;
            ClgMaxOATSetpt.MinValueObject = ClgMinOATSetpt;

            HtgMinOATSetpt.MaxValueObject = HtgMaxOATSetpt;
            HtgMaxOATSetpt.MinValueObject = HtgMinOATSetpt;

            ClgMinSpcTSetpt.MaxValueObject = ClgMaxSpcTSetpt;
            ClgMaxSpcTSetpt.MinValueObject = ClgMinSpcTSetpt;

            HtgMinSpcTSetpt.MaxValueObject = HtgMaxSpcTSetpt;
            HtgMaxSpcTSetpt.MinValueObject = HtgMinSpcTSetpt;

            ClHtMinAiSetpt.MaxValueObject = ClHtMaxAiSetpt;
            ClHtMaxAiSetpt.MinValueObject = ClHtMinAiSetpt;

            DAT_AiResetMinVolts.MaxValueObject = DAT_AiResetMaxVolts;
            DAT_AiResetMaxVolts.MinValueObject = DAT_AiResetMinVolts;

            FanResetMinVolts.MaxValueObject = FanResetMaxVolts;
            FanResetMaxVolts.MinValueObject = FanResetMinVolts;

        }

        /// <summary>
        /// Gives every bound property an object. When a point name is in _activePoints, it fetches
        /// the shared object from the data service and registers it in the lists used for change
        /// tracking, error checks and visibility. Otherwise it builds a hidden placeholder that
        /// stays out of all lists. Any exception is caught and reported. Properties after the point
        /// that failed then stay null, and the min/max links are not made.
        /// </summary>
        private void LoadObjectData()
        {
            try
            {
                if (_activePoints.ContainsKey("RANDOMSTARTTIME"))
                {
                    RandStrtTm = _deviceDataService.GetAnalogObj(_activePoints["RANDOMSTARTTIME"].ToString());
                    _analogObjList.Add(RandStrtTm);
                    _userLevelAnalogObjList.Add(RandStrtTm);
                }
                else
                {
                    // Analog placeholders use PresentValue "32767" or "32767.0", with empty units
                    // and Visibility false. Since they are never added to a list, they take no
                    // part in change tracking, error checks or user-level visibility.
                    RandStrtTm = new AnalogObj { PresentValue = "32767", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("REMOTESENSORSPADJUSTTYPE"))
                {
                    // Multistate points only go into _multistateObjList. That list serves both
                    // change tracking and read/write visibility, and the save-time error scan does
                    // not cover it.
                    RemSpAdjTyp = _deviceDataService.GetMultistateObj(_activePoints["REMOTESENSORSPADJUSTTYPE"].ToString());
                    _multistateObjList.Add(RemSpAdjTyp);
                }
                else
                {
                    // Multistate placeholders hold PresentValue "0" and a single "---" state, so
                    // an index of 0 still resolves to a state label.
                    RemSpAdjTyp = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("MINSTATETIMESP"))
                {
                    MnStTmSpt = _deviceDataService.GetAnalogObj(_activePoints["MINSTATETIMESP"].ToString());
                    _analogObjList.Add(MnStTmSpt);
                    _userLevelAnalogObjList.Add(MnStTmSpt);
                }
                else
                {
                    MnStTmSpt = new AnalogObj { PresentValue = "32767", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("BYPASSTIME"))
                {
                    LocalBypassTm = _deviceDataService.GetAnalogObj(_activePoints["BYPASSTIME"].ToString());
                    _analogObjList.Add(LocalBypassTm);
                    _userLevelAnalogObjList.Add(LocalBypassTm);
                }
                else
                {
                    LocalBypassTm = new AnalogObj { PresentValue = "32767", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("OATCOOLINGSP"))
                {
                    OATClgSp = _deviceDataService.GetAnalogObj(_activePoints["OATCOOLINGSP"].ToString());
                    _analogObjList.Add(OATClgSp);
                    _userLevelAnalogObjList.Add(OATClgSp);
                }
                else
                {
                    OATClgSp = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("OATHEATINGSP"))
                {
                    OATHtgSp = _deviceDataService.GetAnalogObj(_activePoints["OATHEATINGSP"].ToString());
                    _analogObjList.Add(OATHtgSp);
                    _userLevelAnalogObjList.Add(OATHtgSp);
                }
                else
                {
                    OATHtgSp = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("LCTCOOLINGSP"))
                {
                    LCTClgSp = _deviceDataService.GetAnalogObj(_activePoints["LCTCOOLINGSP"].ToString());
                    _analogObjList.Add(LCTClgSp);
                    _userLevelAnalogObjList.Add(LCTClgSp);
                }
                else
                {
                    LCTClgSp = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("DATHEATINGSP"))
                {
                    HtgDATSetpt = _deviceDataService.GetAnalogObj(_activePoints["DATHEATINGSP"].ToString());
                    _analogObjList.Add(HtgDATSetpt);
                    _userLevelAnalogObjList.Add(HtgDATSetpt);
                }
                else
                {
                    HtgDATSetpt = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("DEWPOINTSP"))
                {
                    DewPtStpt = _deviceDataService.GetAnalogObj(_activePoints["DEWPOINTSP"].ToString());
                    _analogObjList.Add(DewPtStpt);
                    _userLevelAnalogObjList.Add(DewPtStpt);
                }
                else
                {
                    DewPtStpt = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("DATHIGHLIMIT"))
                {
                    DATHiLim = _deviceDataService.GetAnalogObj(_activePoints["DATHIGHLIMIT"].ToString());
                    _analogObjList.Add(DATHiLim);
                    _userLevelAnalogObjList.Add(DATHiLim);
                }
                else
                {
                    DATHiLim = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("REHEATDATSP"))
                {
                    ReheatDATSP = _deviceDataService.GetAnalogObj(_activePoints["REHEATDATSP"].ToString());
                    _analogObjList.Add(ReheatDATSP);
                    _userLevelAnalogObjList.Add(ReheatDATSP);
                }
                else
                {
                    ReheatDATSP = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("SUCTSUPERHEATSP"))
                {
                    SuctSHtSp = _deviceDataService.GetAnalogObj(_activePoints["SUCTSUPERHEATSP"].ToString());
                    _analogObjList.Add(SuctSHtSp);
                    _userLevelAnalogObjList.Add(SuctSHtSp);
                }
                else
                {
                    SuctSHtSp = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("COMPMINONTIMESP"))
                {
                    CmpMnOnTm = _deviceDataService.GetAnalogObj(_activePoints["COMPMINONTIMESP"].ToString());
                    _analogObjList.Add(CmpMnOnTm);
                    _userLevelAnalogObjList.Add(CmpMnOnTm);
                }
                else
                {
                    CmpMnOnTm = new AnalogObj { PresentValue = "32767", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("COMPMINOFFTIMESP"))
                {
                    CmpMnOffTm = _deviceDataService.GetAnalogObj(_activePoints["COMPMINOFFTIMESP"].ToString());
                    _analogObjList.Add(CmpMnOffTm);
                    _userLevelAnalogObjList.Add(CmpMnOffTm);
                }
                else
                {
                    CmpMnOffTm = new AnalogObj { PresentValue = "32767", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("LOWSUCTLINETEMPSP"))
                {
                    LoSucLnTSp = _deviceDataService.GetAnalogObj(_activePoints["LOWSUCTLINETEMPSP"].ToString());
                    _analogObjList.Add(LoSucLnTSp);
                    _userLevelAnalogObjList.Add(LoSucLnTSp);
                }
                else
                {
                    LoSucLnTSp = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("LOWSRTGLYCOLSP"))
                {
                    LoSRTSetptGL = _deviceDataService.GetAnalogObj(_activePoints["LOWSRTGLYCOLSP"].ToString());
                    _analogObjList.Add(LoSRTSetptGL);
                    _userLevelAnalogObjList.Add(LoSRTSetptGL);
                }
                else
                {
                    LoSRTSetptGL = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("LOWSUCTLINETEMPDIFF"))
                {
                    LoSucLnTDiffSp = _deviceDataService.GetAnalogObj(_activePoints["LOWSUCTLINETEMPDIFF"].ToString());
                    _analogObjList.Add(LoSucLnTDiffSp);
                    _userLevelAnalogObjList.Add(LoSucLnTDiffSp);
                }
                else
                {
                    LoSucLnTDiffSp = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("NETWORKOATLOCKOUTENABLE"))
                {
                    OALockoutEn = _deviceDataService.GetMultistateObj(_activePoints["NETWORKOATLOCKOUTENABLE"].ToString());
                    _multistateObjList.Add(OALockoutEn);
                }
                else
                {
                    OALockoutEn = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("OATHIGHLOCKOUTSP"))
                {
                    OATHighLkSp = _deviceDataService.GetAnalogObj(_activePoints["OATHIGHLOCKOUTSP"].ToString());
                    _analogObjList.Add(OATHighLkSp);
                    _userLevelAnalogObjList.Add(OATHighLkSp);
                }
                else
                {
                    OATHighLkSp = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("OATLOWLOCKOUTSP"))
                {
                    OATLowLkSp = _deviceDataService.GetAnalogObj(_activePoints["OATLOWLOCKOUTSP"].ToString());
                    _analogObjList.Add(OATLowLkSp);
                    _userLevelAnalogObjList.Add(OATLowLkSp);
                }
                else
                {
                    OATLowLkSp = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("FANONDELAYTIME"))
                {
                    OADStrkTm = _deviceDataService.GetAnalogObj(_activePoints["FANONDELAYTIME"].ToString());
                    _analogObjList.Add(OADStrkTm);
                    _userLevelAnalogObjList.Add(OADStrkTm);
                }
                else
                {
                    OADStrkTm = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("EWTHEATINGLOCKOUTSP"))
                {
                    HtgEWTLk = _deviceDataService.GetAnalogObj(_activePoints["EWTHEATINGLOCKOUTSP"].ToString());
                    _analogObjList.Add(HtgEWTLk);
                    _userLevelAnalogObjList.Add(HtgEWTLk);
                }
                else
                {
                    HtgEWTLk = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("EWTHEATINGGLYCOLLOCKOUTSP"))
                {
                    HtgEWTLockGL = _deviceDataService.GetAnalogObj(_activePoints["EWTHEATINGGLYCOLLOCKOUTSP"].ToString());
                    _analogObjList.Add(HtgEWTLockGL);
                    _userLevelAnalogObjList.Add(HtgEWTLockGL);
                }
                else
                {
                    HtgEWTLockGL = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("SUCTSUPERHEATHIGHLIMIT"))
                {
                    HiSSHLim = _deviceDataService.GetAnalogObj(_activePoints["SUCTSUPERHEATHIGHLIMIT"].ToString());
                    _analogObjList.Add(HiSSHLim);
                    _userLevelAnalogObjList.Add(HiSSHLim);
                }
                else
                {
                    HiSSHLim = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("SUCTSUPERHEATLOWLIMIT"))
                {
                    LoSSHLim = _deviceDataService.GetAnalogObj(_activePoints["SUCTSUPERHEATLOWLIMIT"].ToString());
                    _analogObjList.Add(LoSSHLim);
                    _userLevelAnalogObjList.Add(LoSSHLim);
                }
                else
                {
                    LoSSHLim = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("RESETMINCO2"))
                {
                    RstMnCO2 = _deviceDataService.GetAnalogObj(_activePoints["RESETMINCO2"].ToString());
                    _analogObjList.Add(RstMnCO2);
                    _userLevelAnalogObjList.Add(RstMnCO2);
                }
                else
                {
                    RstMnCO2 = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("RESETMAXCO2"))
                {
                    RstMxCO2 = _deviceDataService.GetAnalogObj(_activePoints["RESETMAXCO2"].ToString());
                    _analogObjList.Add(RstMxCO2);
                    _userLevelAnalogObjList.Add(RstMxCO2);
                }
                else
                {
                    RstMxCO2 = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("BSP_SP"))
                {
                    BSPSetpt = _deviceDataService.GetAnalogObj(_activePoints["BSP_SP"].ToString());
                    _analogObjList.Add(BSPSetpt);
                    _userLevelAnalogObjList.Add(BSPSetpt);
                }
                else
                {
                    BSPSetpt = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("DSPSP"))
                {
                    DSPSetpt = _deviceDataService.GetAnalogObj(_activePoints["DSPSP"].ToString());
                    _analogObjList.Add(DSPSetpt);
                    _userLevelAnalogObjList.Add(DSPSetpt);
                }
                else
                {
                    DSPSetpt = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("NETWORKRESETDIRTYFILTERALM"))
                {
                    niResetFilter = _deviceDataService.GetMultistateObj(_activePoints["NETWORKRESETDIRTYFILTERALM"].ToString());
                    _multistateObjList.Add(niResetFilter);
                }
                else
                {
                    niResetFilter = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("FILTERCHANGEHOURSSP"))
                {
                    ncpFilterChangeHoursSetpt = _deviceDataService.GetAnalogObj(_activePoints["FILTERCHANGEHOURSSP"].ToString());
                    _analogObjList.Add(ncpFilterChangeHoursSetpt);
                    _userLevelAnalogObjList.Add(ncpFilterChangeHoursSetpt);
                }
                else
                {
                    ncpFilterChangeHoursSetpt = new AnalogObj { PresentValue = "32767", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("DATRESETCOOLINGSELECT"))
                {
                    DATResetClgSelect = _deviceDataService.GetMultistateObj(_activePoints["DATRESETCOOLINGSELECT"].ToString());
                    _multistateObjList.Add(DATResetClgSelect);
                }
                else
                {
                    DATResetClgSelect = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("DATRESETHEATINGSELECT"))
                {
                    DATResetHtgSelect = _deviceDataService.GetMultistateObj(_activePoints["DATRESETHEATINGSELECT"].ToString());
                    _multistateObjList.Add(DATResetHtgSelect);
                }
                else
                {
                    DATResetHtgSelect = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("COOLINGMAXDATRESET"))
                {
                    ClgMaxDATReset = _deviceDataService.GetAnalogObj(_activePoints["COOLINGMAXDATRESET"].ToString());
                    _analogObjList.Add(ClgMaxDATReset);
                    _userLevelAnalogObjList.Add(ClgMaxDATReset);
                }
                else
                {
                    ClgMaxDATReset = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("COOLINGMINDATRESET"))
                {
                    ClgMinDATReset = _deviceDataService.GetAnalogObj(_activePoints["COOLINGMINDATRESET"].ToString());
                    _analogObjList.Add(ClgMinDATReset);
                    _userLevelAnalogObjList.Add(ClgMinDATReset);
                }
                else
                {
                    ClgMinDATReset = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("HEATINGMAXDATRESET"))
                {
                    HtgMaxDATReset = _deviceDataService.GetAnalogObj(_activePoints["HEATINGMAXDATRESET"].ToString());
                    _analogObjList.Add(HtgMaxDATReset);
                    _userLevelAnalogObjList.Add(HtgMaxDATReset);
                }
                else
                {
                    HtgMaxDATReset = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("HEATINGMINDATRESET"))
                {
                    HtgMinDATReset = _deviceDataService.GetAnalogObj(_activePoints["HEATINGMINDATRESET"].ToString());
                    _analogObjList.Add(HtgMinDATReset);
                    _userLevelAnalogObjList.Add(HtgMinDATReset);
                }
                else
                {
                    HtgMinDATReset = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("COOLINGMAXOATSP"))
                {
                    ClgMaxOATSetpt = _deviceDataService.GetAnalogObj(_activePoints["COOLINGMAXOATSP"].ToString());
                    _analogObjList.Add(ClgMaxOATSetpt);
                    _userLevelAnalogObjList.Add(ClgMaxOATSetpt);
                }
                else
                {
                    ClgMaxOATSetpt = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("COOLINGMINOATSP"))
                {
                    ClgMinOATSetpt = _deviceDataService.GetAnalogObj(_activePoints["COOLINGMINOATSP"].ToString());
                    _analogObjList.Add(ClgMinOATSetpt);
                    _userLevelAnalogObjList.Add(ClgMinOATSetpt);
                }
                else
                {
                    ClgMinOATSetpt = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("HEATINGMAXOATSP"))
                {
                    HtgMaxOATSetpt = _deviceDataService.GetAnalogObj(_activePoints["HEATINGMAXOATSP"].ToString());
                    _analogObjList.Add(HtgMaxOATSetpt);
                    _userLevelAnalogObjList.Add(HtgMaxOATSetpt);
                }
                else
                {
                    HtgMaxOATSetpt = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("HEATINGMINOATSP"))
                {
                    HtgMinOATSetpt = _deviceDataService.GetAnalogObj(_activePoints["HEATINGMINOATSP"].ToString());
                    _analogObjList.Add(HtgMinOATSetpt);
                    _userLevelAnalogObjList.Add(HtgMinOATSetpt);
                }
                else
                {
                    HtgMinOATSetpt = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("COOLINGRESETMAXSPACETEMPSP"))
                {
                    ClgMaxSpcTSetpt = _deviceDataService.GetAnalogObj(_activePoints["COOLINGRESETMAXSPACETEMPSP"].ToString());
                    _analogObjList.Add(ClgMaxSpcTSetpt);
                    _userLevelAnalogObjList.Add(ClgMaxSpcTSetpt);
                }
                else
                {
                    ClgMaxSpcTSetpt = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("COOLINGRESETMINSPACETEMPSP"))
                {
                    ClgMinSpcTSetpt = _deviceDataService.GetAnalogObj(_activePoints["COOLINGRESETMINSPACETEMPSP"].ToString());
                    _analogObjList.Add(ClgMinSpcTSetpt);
                    _userLevelAnalogObjList.Add(ClgMinSpcTSetpt);
                }
                else
                {
                    ClgMinSpcTSetpt = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("HEATINGRESETMAXSPACETEMPSP"))
                {
                    HtgMaxSpcTSetpt = _deviceDataService.GetAnalogObj(_activePoints["HEATINGRESETMAXSPACETEMPSP"].ToString());
                    _analogObjList.Add(HtgMaxSpcTSetpt);
                    _userLevelAnalogObjList.Add(HtgMaxSpcTSetpt);
                }
                else
                {
                    HtgMaxSpcTSetpt = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("HEATINGRESETMINSPACETEMPSP"))
                {
                    HtgMinSpcTSetpt = _deviceDataService.GetAnalogObj(_activePoints["HEATINGRESETMINSPACETEMPSP"].ToString());
                    _analogObjList.Add(HtgMinSpcTSetpt);
                    _userLevelAnalogObjList.Add(HtgMinSpcTSetpt);
                }
                else
                {
                    HtgMinSpcTSetpt = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("COOLHEATMAXAISP"))
                {
                    ClHtMaxAiSetpt = _deviceDataService.GetAnalogObj(_activePoints["COOLHEATMAXAISP"].ToString());
                    _analogObjList.Add(ClHtMaxAiSetpt);
                    _userLevelAnalogObjList.Add(ClHtMaxAiSetpt);
                }
                else
                {
                    ClHtMaxAiSetpt = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("COOLHEATMINAISP"))
                {
                    ClHtMinAiSetpt = _deviceDataService.GetAnalogObj(_activePoints["COOLHEATMINAISP"].ToString());
                    _analogObjList.Add(ClHtMinAiSetpt);
                    _userLevelAnalogObjList.Add(ClHtMinAiSetpt);
                }
                else
                {
                    ClHtMinAiSetpt = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("DATRESETVOLTSHIGH"))
                {
                    DAT_AiResetMaxVolts = _deviceDataService.GetAnalogObj(_activePoints["DATRESETVOLTSHIGH"].ToString());
                    _analogObjList.Add(DAT_AiResetMaxVolts);
                    _userLevelAnalogObjList.Add(DAT_AiResetMaxVolts);
                }
                else
                {
                    DAT_AiResetMaxVolts = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("DATRESETVOLTSLOW"))
                {
                    DAT_AiResetMinVolts = _deviceDataService.GetAnalogObj(_activePoints["DATRESETVOLTSLOW"].ToString());
                    _analogObjList.Add(DAT_AiResetMinVolts);
                    _userLevelAnalogObjList.Add(DAT_AiResetMinVolts);
                }
                else
                {
                    DAT_AiResetMinVolts = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("DATRESETDIRECTIONSP"))
                {
                    DAT_AiResetDirection = _deviceDataService.GetMultistateObj(_activePoints["DATRESETDIRECTIONSP"].ToString());
                    _multistateObjList.Add(DAT_AiResetDirection);
                }
                else
                {
                    DAT_AiResetDirection = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("EFFFANRESET"))
                {
                    FanAIReset = _deviceDataService.GetAnalogObj(_activePoints["EFFFANRESET"].ToString());
                    _analogObjList.Add(FanAIReset);
                    _userLevelAnalogObjList.Add(FanAIReset);
                }
                else
                {
                    FanAIReset = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("FANRESETVOLTSHIGH"))
                {
                    FanResetMaxVolts = _deviceDataService.GetAnalogObj(_activePoints["FANRESETVOLTSHIGH"].ToString());
                    _analogObjList.Add(FanResetMaxVolts);
                    _userLevelAnalogObjList.Add(FanResetMaxVolts);
                }
                else
                {
                    FanResetMaxVolts = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("FANRESETVOLTSLOW"))
                {
                    FanResetMinVolts = _deviceDataService.GetAnalogObj(_activePoints["FANRESETVOLTSLOW"].ToString());
                    _analogObjList.Add(FanResetMinVolts);
                    _userLevelAnalogObjList.Add(FanResetMinVolts);
                }
                else
                {
                    FanResetMinVolts = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("FANRESETDIRECTIONSP"))
                {
                    FanResetDirection = _deviceDataService.GetMultistateObj(_activePoints["FANRESETDIRECTIONSP"].ToString());
                    _multistateObjList.Add(FanResetDirection);
                }
                else
                {
                    FanResetDirection = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                // Unlike the points above, this one is added only to the user-level list. It gets
                // visibility by user level but is not part of the HasError scan in
                // OnSaveCanExecute or the value change subscription.
                if (_activePoints.ContainsKey("DATRESETCOOLINGSOURCE"))
                {
                    DATResetClgVal = _deviceDataService.GetAnalogObj(_activePoints["DATRESETCOOLINGSOURCE"].ToString());
                    _userLevelAnalogObjList.Add(DATResetClgVal);
                }
                else
                {
                    DATResetClgVal = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                // Same list handling as DATResetClgVal.
                if (_activePoints.ContainsKey("DATRESETHEATINGSOURCE"))
                {
                    DATResetHtgVal = _deviceDataService.GetAnalogObj(_activePoints["DATRESETHEATINGSOURCE"].ToString());
                    _userLevelAnalogObjList.Add(DATResetHtgVal);
                }
                else
                {
                    DATResetHtgVal = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                // Same list handling as DATResetClgVal. SetConfigurationVisibility may later
                // overwrite its visibility based on the analog input configuration.
                if (_activePoints.ContainsKey("DATRESET"))
                {
                    DAT_AiReset = _deviceDataService.GetAnalogObj(_activePoints["DATRESET"].ToString());
                    _userLevelAnalogObjList.Add(DAT_AiReset);
                }
                else
                {
                    DAT_AiReset = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("KEYPADUNITCMD"))
                {
                    KeySysStatusCmd = _deviceDataService.GetMultistateObj(_activePoints["KEYPADUNITCMD"].ToString());
                    _multistateObjList.Add(KeySysStatusCmd);
                }
                else
                {
                    KeySysStatusCmd = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("KEYPADONOFF"))
                {
                    // Loaded as an analog object, unlike the surrounding keypad points, so it goes
                    // into both analog lists and is covered by the save-time error scan.
                    KeyOnStopBtn = _deviceDataService.GetAnalogObj(_activePoints["KEYPADONOFF"].ToString());
                    _analogObjList.Add(KeyOnStopBtn);
                    _userLevelAnalogObjList.Add(KeyOnStopBtn);
                }
                else
                {
                    KeyOnStopBtn = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("KEYPADOCCMANUALCMD"))
                {
                    KeyOccManCmd = _deviceDataService.GetMultistateObj(_activePoints["KEYPADOCCMANUALCMD"].ToString());
                    _multistateObjList.Add(KeyOccManCmd);
                }
                else
                {
                    KeyOccManCmd = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("KEYPADSPOFFSETSELECT"))
                {
                    KeySetpointOffsetSel = _deviceDataService.GetMultistateObj(_activePoints["KEYPADSPOFFSETSELECT"].ToString());
                    _multistateObjList.Add(KeySetpointOffsetSel);
                }
                else
                {
                    KeySetpointOffsetSel = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("KEYPADDEHUMIDENABLE"))
                {
                    KeyDehumidEnable = _deviceDataService.GetMultistateObj(_activePoints["KEYPADDEHUMIDENABLE"].ToString());
                    _multistateObjList.Add(KeyDehumidEnable);
                }
                else
                {
                    KeyDehumidEnable = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("LANGUAGE"))
                {
                    KeyLanguage = _deviceDataService.GetMultistateObj(_activePoints["LANGUAGE"].ToString());
                    _multistateObjList.Add(KeyLanguage);
                }
                else
                {
                    KeyLanguage = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("UNITS"))
                {
                    KeyEngUnits = _deviceDataService.GetMultistateObj(_activePoints["UNITS"].ToString());
                    _multistateObjList.Add(KeyEngUnits);
                }
                else
                {
                    KeyEngUnits = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("ANALOGIN14_CONFIG"))
                {
                    AI14_Config = _deviceDataService.GetMultistateObj(_activePoints["ANALOGIN14_CONFIG"].ToString());
                    _multistateObjList.Add(AI14_Config);
                }
                else
                {
                    AI14_Config = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                // Runs last because every pair it links must already be assigned. It is inside the
                // try, so it is skipped if any load above throws.
                SetMinMaxReferences();
            }
            catch (Exception ex)
            {
                // Reports the failure by class name instead of rethrowing, so construction
                // continues with whatever objects were loaded.
                ShowDataPointExceptionMessage(GetType().Name, ex);
            }
        }

        #region Events

        /// <summary>
        /// Refresh needs a port and a live connection, but unlike Save it ignores HasChanges and
        /// errors.
        /// </summary>
        private bool OnRefreshCanExecute()
        {
            return PortNumber != null && _commsDataService.IsConnected(PortNumber);
        }

        /// <summary>
        /// Only an explicit Yes reads the device. No and Cancel both leave the screen unchanged.
        /// The success alert appears once the awaited read returns. A refresh overwrites local
        /// edits with device values, which is why the prompt warns it cannot be undone.
        /// </summary>
        private async void OnRefreshExecute()
        {
            if (MessageBox.Show("Do you want to refresh the Setpoints? This action cannot be undone.", "Refresh",
                MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                await _usbSerialComms.ReadNumericValueAsync(_gidPointsToWrite.ToArray(), true, GetType().Name);
                _messageDialogService.ShowAlertDialog("Setpoints has been successfully refreshed!", "Success", MessageIcon.Information);
            }
        }

        /// <summary>
        /// Recomputes HasErrors as a side effect on every query. For example, if the second of
        /// three analog objects reports HasError, HasErrors becomes true, the loop stops there, and
        /// Save is disabled. Objects only in the user-level list, and all multistate objects, are
        /// not scanned.
        /// </summary>
        private bool OnSaveCanExecute()
        {
            HasErrors = false;
            foreach (AnalogObj analogObj in _analogObjList)
            {
                if (analogObj.HasError)
                {
                    HasErrors = true;
                    break;
                }
            }

            // All four conditions must hold. Both PortNumber checks come first, so a null port
            // short-circuits before IsConnected is called.
            return PortNumber != null && !HasErrors && HasChanges && _commsDataService.IsConnected(PortNumber);
        }

        /// <summary>
        /// Writes the full point list with eeprom set to true, after an explicit Yes. This method
        /// does not clear HasChanges. OnReadDone clears it when a ReadDone for this class arrives
        /// with AfterWrite set.
        /// </summary>
        private async void OnSaveExecute()
        {
            if (MessageBox.Show("Changes have been made. Do you want to save the changes?",
                "Save Changes", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                await _usbSerialComms.WriteNumericValueAsync(_gidPointsToWrite.ToArray(), GetType().Name, true, 188, eeprom: true);
                ShowChangesSaved();
            }
        }

        /// <summary>
        /// Only the port and the command states change here. No read happens until a DeviceVerified
        /// event arrives.
        /// </summary>
        private void OnSelectedPortChanged(PortSelectedEventArgs obj)
        {
            PortNumber = obj.PortNumber;
            ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)RefreshCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Checks the port from the event, not PortNumber. The read is awaited before the commands
        /// are re-queried, so their state reflects the connection after the read finishes, or right
        /// away when no read is made.
        /// </summary>
        private async void OnConnected(DeviceVerifiedEventArgs args)
        {
            if (_commsDataService.IsConnected(args.PortNumber) &&
                _deviceDataService.GetDeviceState() == DeviceState.Application)
            {
                await _usbSerialComms.ReadNumericValueAsync(_gidPointsToWrite.ToArray(), false, GetType().Name);
            }

            ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)RefreshCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// HasChanges is cleared before _viewLoaded goes false, because the setter ignores
        /// assignments once _viewLoaded is false. Value change handlers are then dropped, so the
        /// next first read can subscribe again without doubling them.
        /// </summary>
        private void OnDisconnected()
        {
            HasChanges = false;
            _viewLoaded = false;
            UnsubscribeValueChanged(_analogObjList, _multistateObjList);
            ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)RefreshCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// ReadDone is shared across screens, so only events naming this class count. A first read
        /// after construction or disconnect marks the view loaded, starts value change tracking and
        /// clears the flag. _viewLoaded is set before the clear so the setter accepts it. Later
        /// reads only clear the flag when they follow a write.
        /// </summary>
        private void OnReadDone(ReadDoneEventArgs args)
        {
            if (args.ViewModel == GetType().Name)
            {
                // A plain refresh read on a loaded view leaves HasChanges as it is. Only a read
                // flagged AfterWrite counts as confirming a save.
                if (_viewLoaded && args.AfterWrite)
                {
                    HasChanges = false;
                }

                // Subscribing only here, while not loaded, pairs each SubscribeValueChanged with
                // the UnsubscribeValueChanged in OnDisconnected or Dispose.
                if (!_viewLoaded)
                {
                    _viewLoaded = true;
                    SubscribeValueChanged(_analogObjList, _multistateObjList);
                    HasChanges = false;
                }
            }
        }
        #endregion

        /// <summary>
        /// After the base sign-out handling, recomputes visibility for CurrentUser, so points above
        /// the new user's read level are hidden again.
        /// </summary>
        protected override void OnSignOut()
        {
            base.OnSignOut();
            SetObjectReadWriteVisibility(CurrentUser, _userLevelAnalogObjList, _multistateObjList);
            SetConfigurationVisibility();
        }

        /// <summary>
        /// Shows configuration-dependent points by comparing a configuration point's integer
        /// present value with the position of a state label in that point's States list. For
        /// example, with States ["Water", "Glycol"] and a present value of "1", IndexOf("Glycol")
        /// is 1, so glycol points pass, provided the user level is at least their ReadLevel.
        /// int.Parse throws on a present value that is not an integer string, and this method has
        /// no catch. If a label is missing, IndexOf returns -1, which a non-negative present value
        /// never equals.
        /// </summary>
        private void SetConfigurationVisibility()
        {
            if (_activePoints.ContainsKey("WATERLOOPTYPESP"))
            {
                // Each of the four expressions needs its own point to be active, the loop type to
                // match, and the user level to meet that object's ReadLevel. Any failed condition
                // hides the point.
                LoSucLnTSp.Visibility = _activePoints.ContainsKey("LOWSUCTLINETEMPSP") &&
                                        int.Parse(_deviceDataService.GetMultistatePV(_activePoints["WATERLOOPTYPESP"].ToString())) == _deviceDataService.GetMultistateObj(_activePoints["WATERLOOPTYPESP"].ToString()).States.IndexOf("Water") &&
                                        CurrentUser.UserLevel >= LoSucLnTSp.ReadLevel;
                LoSRTSetptGL.Visibility = _activePoints.ContainsKey("LOWSRTGLYCOLSP") &&
                                         int.Parse(_deviceDataService.GetMultistatePV(_activePoints["WATERLOOPTYPESP"].ToString())) == _deviceDataService.GetMultistateObj(_activePoints["WATERLOOPTYPESP"].ToString()).States.IndexOf("Glycol") &&
                                         CurrentUser.UserLevel >= LoSRTSetptGL.ReadLevel;
                HtgEWTLk.Visibility = _activePoints.ContainsKey("EWTHEATINGLOCKOUTSP") &&
                                      int.Parse(_deviceDataService.GetMultistatePV(_activePoints["WATERLOOPTYPESP"].ToString())) == _deviceDataService.GetMultistateObj(_activePoints["WATERLOOPTYPESP"].ToString()).States.IndexOf("Water") &&
                                      CurrentUser.UserLevel >= HtgEWTLk.ReadLevel;
                HtgEWTLockGL.Visibility = _activePoints.ContainsKey("EWTHEATINGGLYCOLLOCKOUTSP") &&
                                         int.Parse(_deviceDataService.GetMultistatePV(_activePoints["WATERLOOPTYPESP"].ToString())) == _deviceDataService.GetMultistateObj(_activePoints["WATERLOOPTYPESP"].ToString()).States.IndexOf("Glycol") &&
                                         CurrentUser.UserLevel >= HtgEWTLockGL.ReadLevel;
            }
            else
            {
                // Without a loop type point, only the glycol points are hidden. LoSucLnTSp and
                // HtgEWTLk keep whatever visibility SetObjectReadWriteVisibility gave them.
                LoSRTSetptGL.Visibility = false;
                HtgEWTLockGL.Visibility = false;
            }

            // DAT_AiReset is shown when any active analog input configuration (14, 16 or both)
            // selects "DAT Reset", subject to the user level. If neither configuration point is
            // active, its visibility is left unchanged.
            if (_activePoints.ContainsKey("DATRESET"))
            {
                if (_activePoints.ContainsKey("ANALOGIN16_CONFIG") && _activePoints.ContainsKey("ANALOGIN14_CONFIG"))
                {
                    DAT_AiReset.Visibility = (int.Parse(_deviceDataService.GetMultistatePV(_activePoints["ANALOGIN14_CONFIG"].ToString())) == _deviceDataService.GetMultistateObj(_activePoints["ANALOGIN14_CONFIG"].ToString()).States.IndexOf("DAT Reset") ||
                                              int.Parse(_deviceDataService.GetMultistatePV(_activePoints["ANALOGIN16_CONFIG"].ToString())) == _deviceDataService.GetMultistateObj(_activePoints["ANALOGIN16_CONFIG"].ToString()).States.IndexOf("DAT Reset")) &&
                                              CurrentUser.UserLevel >= DAT_AiReset.ReadLevel;
                }
                else if (_activePoints.ContainsKey("ANALOGIN14_CONFIG"))
                {
                    DAT_AiReset.Visibility = (int.Parse(_deviceDataService.GetMultistatePV(_activePoints["ANALOGIN14_CONFIG"].ToString())) == _deviceDataService.GetMultistateObj(_activePoints["ANALOGIN14_CONFIG"].ToString()).States.IndexOf("DAT Reset")) &&
                                              CurrentUser.UserLevel >= DAT_AiReset.ReadLevel;
                }
                else if (_activePoints.ContainsKey("ANALOGIN16_CONFIG"))
                {
                    DAT_AiReset.Visibility = (int.Parse(_deviceDataService.GetMultistatePV(_activePoints["ANALOGIN16_CONFIG"].ToString())) == _deviceDataService.GetMultistateObj(_activePoints["ANALOGIN16_CONFIG"].ToString()).States.IndexOf("DAT Reset")) &&
                                             CurrentUser.UserLevel >= DAT_AiReset.ReadLevel;
                }
            }

            // Fan reset only depends on analog input 14 being set to "Fan Reset". If either point
            // is inactive, FanAIReset keeps its earlier visibility.
            if(_activePoints.ContainsKey("EFFFANRESET") && _activePoints.ContainsKey("ANALOGIN14_CONFIG"))
            {
                FanAIReset.Visibility = (int.Parse(_deviceDataService.GetMultistatePV(_activePoints["ANALOGIN14_CONFIG"].ToString())) == _deviceDataService.GetMultistateObj(_activePoints["ANALOGIN14_CONFIG"].ToString()).States.IndexOf("Fan Reset")) &&
                                        CurrentUser.UserLevel >= FanAIReset.ReadLevel;
            }
        }



        /// <summary>
        /// Unsubscribes from the aggregator first, so no read, port or sign-out event reaches this
        /// object during teardown. It then offers to save, resets the change state, and disposes
        /// the dashboard.
        /// </summary>
        public void Dispose()
        {
            _eventAggregator.GetEvent<DeviceVerified>().Unsubscribe(OnConnected);
            _eventAggregator.GetEvent<PortSelectedEvent>().Unsubscribe(OnSelectedPortChanged);
            _eventAggregator.GetEvent<ReadDone>().Unsubscribe(OnReadDone);
            _eventAggregator.GetEvent<DisconnectEvent>().Unsubscribe(OnDisconnected);
            _eventAggregator.GetEvent<SignOutEvent>().Unsubscribe(OnSignOut);

            // Asks about saving only when HasChanges is true, which requires the view to have
            // loaded.
            if (HasChanges && _messageDialogService.ShowYesNoDialog("Changes have been made.  Do you wish to save the changes?" + Environment.NewLine,
                "Save Changes", MessageIcon.Question) == MessageDialogResult.Yes)
            {
                // Task.Run starts the write without waiting, so Dispose returns before it
                // completes. Its ReadDone will no longer reach this instance, because the handler
                // was just unsubscribed.
                Task.Run(() => _usbSerialComms.WriteNumericValueAsync(_gidPointsToWrite.ToArray(), GetType().Name, true, 188, true));
            }

            // Cleared while _viewLoaded is still true, so the setter accepts it. Setting
            // _viewLoaded first would leave HasChanges unchanged.
            HasChanges = false;
            SaveToEEPROM = false;
            _viewLoaded = false;
            // Drops the value change handlers that OnReadDone added, so objects shared through the
            // data service no longer reference this view model.
            UnsubscribeValueChanged(_analogObjList, _multistateObjList);
            Dashboard.Dispose();
        }
    }
}
