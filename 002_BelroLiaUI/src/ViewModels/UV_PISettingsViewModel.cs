/*
 * Drives a settings screen for PI tuning values held on a device reached over a USB serial link.
 * The constructor registers the named setpoints in the shared _activePoints map. LoadData then
 * turns each registered name into a device object, or into a hidden placeholder, and a background
 * read fills in their values. A ReadDone event tagged with this class name turns change tracking
 * on; until it arrives, HasChanges ignores every set. Save, Refresh and the device and port events
 * all work on one id list, _gidPointsToWrite, and Dispose unsubscribes, offers to save pending
 * edits and resets the tracking state.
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
using System.Threading.Tasks;
using System.Windows.Input;

namespace BelroLia.UI.ViewModels
{
    public class UV_PISettingsViewModel : BaseViewModel, IDisposable
    {
        #region Variables
        /// <summary>
        /// Serial link used for every read and write on this screen. It is set once in the
        /// constructor and also handed to the Dashboard view model.
        /// </summary>
        private BelroLia.UI.Communications.Serial.UsbSerial.UsbSerialComms _usbSerialComms;
        /// <summary>
        /// Ids that CreatePointList returns for _setpoints. The same array is sent on the initial
        /// read, on refresh, on device connect and on every save. The SAVEPARAMETERS id is not in
        /// this list.
        /// </summary>
        private readonly List<int> _gidPointsToWrite;
        /// <summary>
        /// Gate for change tracking. It becomes true only on the first ReadDone for this view model
        /// and false again on disconnect or dispose. While it is false, the HasChanges setter keeps
        /// its current value.
        /// </summary>
        private bool _viewLoaded;
        /// <summary>
        /// Backing field for isExpander1. The other four fields below follow the same pattern for
        /// isExpander2 to isExpander5.
        /// </summary>
        private bool _isExpanded1;
        private bool _isExpanded2;
        private bool _isExpanded3;
        private bool _isExpanded4;
        private bool _isExpanded5;
        #endregion

        #region Class Properties.
        /// <summary>
        /// Gets the SaveCommand.<para/>
        /// The command to execute when the save button is clicked on the view.<para/>
        /// Calls the <see cref="OnSaveExecute"/> function.
        /// </summary>
        public ICommand SaveCommand { get; private set; }
        /// <summary>
        /// Gets the RefreshCommand.<para/>
        /// The command to execute when the refresh button is clicked on the view.<para/>
        /// Calls the <see cref="OnRefreshExecute"/> function.
        /// </summary>
        public ICommand RefreshCommand { get; private set; }
        /// <summary>
        /// Gets or sets the HasChanges of the ViewModel.<para/>
        /// If "HasChanges" is true, the Save Command Button will be enabled for user interaction.<para/>
        /// Can be defaulted in the constructor or if a row in the Grid View changes.
        /// </summary>
        /// <remarks>Overrides the base view.</remarks>
        public override bool HasChanges
        {
            // _hasChanges is declared in the base class, so the base view model and this override
            // share one flag.
            get { return _hasChanges; }
            set
            {
                // If value is a duplicate, it should not impact the main application.;
                if (_hasChanges != value && _viewLoaded == true)
                {
                    // The assignment happens only once the first read has finished, so value
                    // updates from that initial read cannot mark the screen as edited. Any code
                    // that clears HasChanges must do so before setting _viewLoaded to false, or
                    // the clear is ignored.
                    _hasChanges = value;
                    OnPropertyChanged(nameof(HasChanges));
                }

                ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Reset to false in Dispose. No other member here reads it.
        /// </summary>
        public bool SaveToEEPROM { get; set; }
        /// <summary>
        /// A null port number makes both can-execute checks return false before any connection
        /// query is made.
        /// </summary>
        public string PortNumber { get; set; }

        /// <summary>
        /// Status panel shown alongside the settings. It is built with the same services, serial
        /// link and port, and it is disposed together with this view model.
        /// </summary>
        public IUV_StatusViewModel Dashboard { get; }        
        /// <summary>
        /// Each AnalogObj property below stands for one key in _setpoints. LoadData sets it to the
        /// device's object when the key was registered. Otherwise it gets a hidden placeholder with
        /// value "0" that never enters _analogObjList.
        /// </summary>
        public AnalogObj FBPropGain { get; set; }
        public AnalogObj FBIntTime { get; set; }
        public AnalogObj EmergencyHeatSetpt { get; set; }
        public AnalogObj EconPropGain { get; set; }
        public AnalogObj EconIntTime { get; set; }
        public AnalogObj CoolPropGain { get; set; }
        public AnalogObj CoolIntTime { get; set; }
        public AnalogObj CoolMinPos { get; set; }
        public AnalogObj CoolMaxDelta { get; set; }
        public AnalogObj CoolMaxPos { get; set; }
        public AnalogObj HeatPropGain { get; set; }
        public AnalogObj HeatIntTime { get; set; }
        public AnalogObj HeatMinPos { get; set; }
        public AnalogObj HeatMaxDelta { get; set; }
        public AnalogObj HeatMaxPos { get; set; }
        public AnalogObj HeatElecPropGain { get; set; }
        public AnalogObj HeatElecIntTime { get; set; }
        public AnalogObj CO2PropGain { get; set; }
        public AnalogObj CO2IntTime { get; set; }
        public AnalogObj SingleZoneMaxDelta { get; set; }
        public AnalogObj SingleZoneMinFanSpeed { get; set; }
        public AnalogObj SingleZoneMaxFanSpeed { get; set; }
        public AnalogObj SingleZonePropGain { get; set; }
        public AnalogObj SingleZoneIntTime { get; set; }
        public AnalogObj OADamperPropGain { get; set; }
        public AnalogObj OADamperIntTime { get; set; }
        public AnalogObj IndoorFanCO2PropGain { get; set; }
        public AnalogObj IndoorFanCO2IntTime { get; set; }

        /// <summary>
        /// The only multistate setting on this screen. Its placeholder carries a single "---" state
        /// so that a bound list still has an entry to show.
        /// </summary>
        public MultistateObj EmergencyHeatEnable { get; set; }

        /// <summary>
        /// Returns to the home tool view by publishing ChangeToolsView (see ExecuteBackToHome).
        /// </summary>
        public ICommand BackToHome { get; private set; }
        #endregion
        #region Set Up
        /// <summary>
        /// Point names registered with CreatePointList. Each name must match, character for
        /// character, the key that LoadData checks. A name that does not match leaves its property
        /// as a hidden placeholder even when the device has the point.
        /// </summary>
        private readonly List<string> _setpoints = new List<string>
        {
            "FBDAMPERKPGAIN",
            "FBDAMPERKIGAIN",
            "EMERGENCYHEATENABLE",
            "EMERGENCYHEATSP",
            "ECONOMIZERKPGAIN",
            "ECONOMIZERKIGAIN",
            "COOLINGVALVEKPGAIN",
            "COOLINGVALVEKIGAIN",
            "COOLINGVALVEMINPOS",
            "COOLINGVALVEMAXDELTATEMP",
            "COOLINGVALVEMAXPOS",
            "HEATINGVALVEKPGAIN",
            "HEATINGVALVEKIGAIN",
            "HEATINGVALVEMINPOS",
            "HEATINGVALVEMAXDELTATEMP",
            "HEATINGVALVEMAXPOS",
            "ELECTRICHEATINGKPGAIN",
            "ELECTRICALHEATINGKIGAIN",
            "CO2KPGAIN",
            "CO2KIGAIN",
            "SNGLZONEVAVMAXDELTA",
            "SNGLZONEVAVMINFAN",
            "SNGLZONEVAVMAXFAN",
            "SNGLZONEVAVKPGAIN",
            "SNGLZONEVAVKIGAIN",
            "OADAMPERLOWERLIMITKPGAIN",
            "OADAMPERLOWERLIMITKIGAIN",
            "INDOORFANCO2KPGAIN",
            "INDOORFANKIGAIN"
        };

        /// <summary>
        /// Registered in _activePoints only so that saves can look up its id. Its ids are never
        /// added to the read or write list.
        /// </summary>
        private readonly List<string> _miscPoints = new List<string>
        {
            "SAVEPARAMETERS"
        };
        #endregion
        /// <summary>
        /// Initializes a new instance of the <see cref="UV_PISettingsViewModel"/> class.
        /// </summary>
        /// <param name="deviceDataService">Instance of the <see cref="IDeviceDataService"/>.</param>
        /// <param name="serialCommsDataService">Instance of the <see cref="ISerialCommsDataService"/>.</param>
        /// <param name="messageDialogService">Instance of the <see cref="IMessageDialogService"/>.</param>
        /// <param name="eventAggregator">Instance of the <see cref="IEventAggregator"/>.</param> 
        /// <param name="serialPort"><see cref="UsbSerialComms"/> object.</param>
        /// <param name="portNumber">The Serial Port connected.</param>
        #region CONSTRUCTOR
        public UV_PISettingsViewModel(IDeviceDataService deviceDataService, ISerialCommsDataService serialCommsDataService,
            IMessageDialogService messageDialogService, IEventAggregator eventAggregator, BelroLia.UI.Communications.Serial.UsbSerial.UsbSerialComms serialPort, string portNumber)
            : base(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator)
        {
            // Created first and without a can-execute predicate, so it is always enabled.
            BackToHome = new DelegateCommand(ExecuteBackToHome);

            // The serial link and port come from the caller. PortNumber can later be replaced by
            // PortSelectedEvent, but _usbSerialComms is only assigned here.
            _usbSerialComms = serialPort;
            PortNumber = portNumber;

            // Records "UV_PISettingsViewModel" as the screen in use.
            Utilities.CurrentScreen = GetType().Name;

            // All four subscriptions must be matched by the Unsubscribe calls in Dispose.
            // Otherwise the event aggregator would keep calling into a view that has already been
            // closed.
            _eventAggregator.GetEvent<DeviceVerified>().Subscribe(OnConnected);
            _eventAggregator.GetEvent<PortSelectedEvent>().Subscribe(OnSelectedPortChanged);
            _eventAggregator.GetEvent<ReadDone>().Subscribe(OnReadDone);
            _eventAggregator.GetEvent<DisconnectEvent>().Subscribe(OnDisconnected);

            // Both calls fill the same _activePoints dictionary, passed by ref. Only the ids
            // returned for _setpoints are kept; the return value of the second call is dropped.
            _gidPointsToWrite = CreatePointList(_setpoints, ref _activePoints);
            CreatePointList(_miscPoints, ref _activePoints);

            // The commands must exist before anything sets HasChanges, because its setter always
            // casts SaveCommand and calls RaiseCanExecuteChanged on it.
            SaveCommand = new DelegateCommand(OnSaveExecute, OnSaveCanExecute);
            RefreshCommand = new DelegateCommand(OnRefreshExecute, OnRefreshCanExecute);

            // Must run after the point lists are registered, because it checks _activePoints. It
            // must also run before SetObjectReadWriteVisibility, which works on the object lists
            // that LoadData fills.
            LoadData();

            // Only objects found on the device are in these lists, so placeholders keep Visibility
            // false whatever the current user is.
            SetObjectReadWriteVisibility(CurrentUser, _analogObjList, _multistateObjList);
            InitialLoadCheck("PI Settings");

            // Built last, after this view model's own points are loaded.
            Dashboard = new UV_StatusViewModel(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator, serialPort, portNumber);

            // The checks run in order from left to right. A null port stops the test before
            // IsConnected is called, and the read starts only when the device reports the
            // Application state.
            if (PortNumber != null && _commsDataService.IsConnected(PortNumber) && _deviceDataService.GetDeviceState() == DataServices.DeviceState.Application)
            {
                // The read runs in the background so the constructor does not block. Its
                // completion arrives later as a ReadDone event, which is what turns change
                // tracking on.
                Task.Run(() => _usbSerialComms.ReadNumericValueAsync(_gidPointsToWrite.ToArray(), false, GetType().Name));
            }
        }
        #endregion

        #region Custom Functions
        /// <summary>
        /// Runs one block per key in _setpoints. Each block checks whether the key was registered,
        /// fetches the object by the id's string form, and adds it to the list used for visibility,
        /// error and change tracking. Example: if "COOLINGVALVEMINPOS" maps to an id, CoolMinPos
        /// becomes that device object and joins _analogObjList; if it is absent, CoolMinPos is a
        /// hidden "0" placeholder.
        /// </summary>
        private void LoadData()
        {
            // One try covers every block. An exception stops the method there, so every property
            // after the failing block keeps its earlier value, which is null on the first load.
            try
            {
                // Economizer Damper Feedback Control P Gain
                if (_activePoints.ContainsKey("FBDAMPERKPGAIN"))
                {
                    // The object is added to the list after it is assigned. Every later error scan
                    // and every subscribe or unsubscribe of value changes covers exactly these
                    // objects.
                    FBPropGain = _deviceDataService.GetAnalogObj(_activePoints["FBDAMPERKPGAIN"].ToString());
                    _analogObjList.Add(FBPropGain);
                }
                else
                {
                    // A placeholder keeps bindings from hitting null. Because it is not added to
                    // _analogObjList, it cannot set HasErrors or raise change notifications.
                    FBPropGain = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false,
                    };
                }

                // Economizer Damper Feedback Control I Gain
                if (_activePoints.ContainsKey("FBDAMPERKIGAIN"))
                {
                    FBIntTime = _deviceDataService.GetAnalogObj(_activePoints["FBDAMPERKIGAIN"].ToString());
                    _analogObjList.Add(FBIntTime);
                }
                else
                {
                    FBIntTime = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false,
                    };
                }

                // Emergency Heat
                if (_activePoints.ContainsKey("EMERGENCYHEATENABLE"))
                {
                    // This is the one block that fetches a MultistateObj and adds it to
                    // _multistateObjList rather than the analog list.
                    EmergencyHeatEnable = _deviceDataService.GetMultistateObj(_activePoints["EMERGENCYHEATENABLE"].ToString());
                    _multistateObjList.Add(EmergencyHeatEnable);
                }
                else
                {
                    // Placeholder for a device without the point. Like the analog placeholders, it
                    // stays out of every tracked list.
                    EmergencyHeatEnable = new MultistateObj
                    {
                        PresentValue = "0",
                        States = new List<string>
                        {
                            "---"
                        },
                        Visibility = false,
                    };
                }

                // Emergency Heat Setpoint Temperature
                if (_activePoints.ContainsKey("EMERGENCYHEATSP"))
                {
                    EmergencyHeatSetpt = _deviceDataService.GetAnalogObj(_activePoints["EMERGENCYHEATSP"].ToString());
                    _analogObjList.Add(EmergencyHeatSetpt);
                }
                else
                {
                    EmergencyHeatSetpt = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false,
                    };
                }

                // Economizer P Gain
                if (_activePoints.ContainsKey("ECONOMIZERKPGAIN"))
                {
                    EconPropGain = _deviceDataService.GetAnalogObj(_activePoints["ECONOMIZERKPGAIN"].ToString());
                    _analogObjList.Add(EconPropGain);
                }
                else
                {
                    EconPropGain = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false,
                    };
                }

                // Economizer I Gain
                if (_activePoints.ContainsKey("ECONOMIZERKIGAIN"))
                {
                    EconIntTime = _deviceDataService.GetAnalogObj(_activePoints["ECONOMIZERKIGAIN"].ToString());
                    _analogObjList.Add(EconIntTime);
                }
                else
                {
                    EconIntTime = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false,
                    };
                }

                // Chilled Water Valve P Gain
                if (_activePoints.ContainsKey("COOLINGVALVEKPGAIN"))
                {
                    CoolPropGain = _deviceDataService.GetAnalogObj(_activePoints["COOLINGVALVEKPGAIN"].ToString());
                    _analogObjList.Add(CoolPropGain);
                }
                else
                {
                    CoolPropGain = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false,
                    };
                }

                // Chilled Water Valve I Gain
                if (_activePoints.ContainsKey("COOLINGVALVEKIGAIN"))
                {
                    CoolIntTime = _deviceDataService.GetAnalogObj(_activePoints["COOLINGVALVEKIGAIN"].ToString());
                    _analogObjList.Add(CoolIntTime);
                }
                else
                {
                    CoolIntTime = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false,
                    };
                }

                // Chilled Water Valve Minimum Position
                if (_activePoints.ContainsKey("COOLINGVALVEMINPOS"))
                {
                    CoolMinPos = _deviceDataService.GetAnalogObj(_activePoints["COOLINGVALVEMINPOS"].ToString());
                    _analogObjList.Add(CoolMinPos);
                }
                else
                {
                    CoolMinPos = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false,
                    };
                }

                // Chilled Water Valve Max Delta Temperature
                if (_activePoints.ContainsKey("COOLINGVALVEMAXDELTATEMP"))
                {
                    CoolMaxDelta = _deviceDataService.GetAnalogObj(_activePoints["COOLINGVALVEMAXDELTATEMP"].ToString());
                    _analogObjList.Add(CoolMaxDelta);
                }
                else
                {
                    CoolMaxDelta = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false,
                    };
                }

                // Chilled Water Valve Max Position
                if (_activePoints.ContainsKey("COOLINGVALVEMAXPOS"))
                {
                    CoolMaxPos = _deviceDataService.GetAnalogObj(_activePoints["COOLINGVALVEMAXPOS"].ToString());
                    _analogObjList.Add(CoolMaxPos);
                }
                else
                {
                    CoolMaxPos = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false,
                    };
                }

                // Heating Valve P Gain
                if (_activePoints.ContainsKey("HEATINGVALVEKPGAIN"))
                {
                    HeatPropGain = _deviceDataService.GetAnalogObj(_activePoints["HEATINGVALVEKPGAIN"].ToString());
                    _analogObjList.Add(HeatPropGain);
                }
                else
                {
                    HeatPropGain = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false,
                    };
                }

                // Heating Valve I Gain
                if (_activePoints.ContainsKey("HEATINGVALVEKIGAIN"))
                {
                    HeatIntTime = _deviceDataService.GetAnalogObj(_activePoints["HEATINGVALVEKIGAIN"].ToString());
                    _analogObjList.Add(HeatIntTime);
                }
                else
                {
                    HeatIntTime = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false,
                    };
                }

                // Heating Valve Minimum Position
                if (_activePoints.ContainsKey("HEATINGVALVEMINPOS"))
                {
                    HeatMinPos = _deviceDataService.GetAnalogObj(_activePoints["HEATINGVALVEMINPOS"].ToString());
                    _analogObjList.Add(HeatMinPos);
                }
                else
                {
                    HeatMinPos = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false,
                    };
                }

                // Heating Valve Max Delta Temperature
                if (_activePoints.ContainsKey("HEATINGVALVEMAXDELTATEMP"))
                {
                    HeatMaxDelta = _deviceDataService.GetAnalogObj(_activePoints["HEATINGVALVEMAXDELTATEMP"].ToString());
                    _analogObjList.Add(HeatMaxDelta);
                }
                else
                {
                    HeatMaxDelta = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false,
                    };
                }

                // Heating Valve Max Position
                if (_activePoints.ContainsKey("HEATINGVALVEMAXPOS"))
                {
                    HeatMaxPos = _deviceDataService.GetAnalogObj(_activePoints["HEATINGVALVEMAXPOS"].ToString());
                    _analogObjList.Add(HeatMaxPos);
                }
                else
                {
                    HeatMaxPos = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false,
                    };
                }

                // Heat Valve Electric P Gain
                if (_activePoints.ContainsKey("ELECTRICHEATINGKPGAIN"))
                {
                    HeatElecPropGain = _deviceDataService.GetAnalogObj(_activePoints["ELECTRICHEATINGKPGAIN"].ToString());
                    _analogObjList.Add(HeatElecPropGain);
                }
                else
                {
                    HeatElecPropGain = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false,
                    };
                }

                // Heat Valve Electric I Gain
                if (_activePoints.ContainsKey("ELECTRICALHEATINGKIGAIN"))
                {
                    HeatElecIntTime = _deviceDataService.GetAnalogObj(_activePoints["ELECTRICALHEATINGKIGAIN"].ToString());
                    _analogObjList.Add(HeatElecIntTime);
                }
                else
                {
                    HeatElecIntTime = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false,
                    };
                }

                // CO2 Minimum Fresh Air PI P Gain
                if (_activePoints.ContainsKey("CO2KPGAIN"))
                {
                    CO2PropGain = _deviceDataService.GetAnalogObj(_activePoints["CO2KPGAIN"].ToString());
                    _analogObjList.Add(CO2PropGain);
                }
                else
                {
                    CO2PropGain = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false,
                    };
                }

                // CO2 Minimum Fresh Air PI I Gain
                if (_activePoints.ContainsKey("CO2KIGAIN"))
                {
                    CO2IntTime = _deviceDataService.GetAnalogObj(_activePoints["CO2KIGAIN"].ToString());
                    _analogObjList.Add(CO2IntTime);
                }
                else
                {
                    CO2IntTime = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false,
                    };
                }

                // SINGLE ZONE VAV Max Delta Temperature
                if (_activePoints.ContainsKey("SNGLZONEVAVMAXDELTA"))
                {
                    SingleZoneMaxDelta = _deviceDataService.GetAnalogObj(_activePoints["SNGLZONEVAVMAXDELTA"].ToString());
                    _analogObjList.Add(SingleZoneMaxDelta);
                }
                else
                {
                    SingleZoneMaxDelta = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false,
                    };
                }

                // SINGLE ZONE VAV Min Fan Speed
                if (_activePoints.ContainsKey("SNGLZONEVAVMINFAN"))
                {
                    SingleZoneMinFanSpeed = _deviceDataService.GetAnalogObj(_activePoints["SNGLZONEVAVMINFAN"].ToString());
                    _analogObjList.Add(SingleZoneMinFanSpeed);
                }
                else
                {
                    SingleZoneMinFanSpeed = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false,
                    };
                }

                // SINGLE ZONE VAV Max Fan Speed
                if (_activePoints.ContainsKey("SNGLZONEVAVMAXFAN"))
                {
                    SingleZoneMaxFanSpeed = _deviceDataService.GetAnalogObj(_activePoints["SNGLZONEVAVMAXFAN"].ToString());
                    _analogObjList.Add(SingleZoneMaxFanSpeed);
                }
                else
                {
                    SingleZoneMaxFanSpeed = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false,
                    };
                }

                // SINGLE ZONE VAV KP Gain
                if (_activePoints.ContainsKey("SNGLZONEVAVKPGAIN"))
                {
                    SingleZonePropGain = _deviceDataService.GetAnalogObj(_activePoints["SNGLZONEVAVKPGAIN"].ToString());
                    _analogObjList.Add(SingleZonePropGain);
                }
                else
                {
                    SingleZonePropGain = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false,
                    };
                }

                // SINGLE ZONE VAV KI Gain
                if (_activePoints.ContainsKey("SNGLZONEVAVKIGAIN"))
                {
                    SingleZoneIntTime = _deviceDataService.GetAnalogObj(_activePoints["SNGLZONEVAVKIGAIN"].ToString());
                    _analogObjList.Add(SingleZoneIntTime);
                }
                else
                {
                    SingleZoneIntTime = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false,
                    };
                }

                // OA Lower Limit Control Kp Gain
                if (_activePoints.ContainsKey("OADAMPERLOWERLIMITKPGAIN"))
                {
                    OADamperPropGain = _deviceDataService.GetAnalogObj(_activePoints["OADAMPERLOWERLIMITKPGAIN"].ToString());
                    _analogObjList.Add(OADamperPropGain);
                }
                else
                {
                    OADamperPropGain = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false,
                    };
                }

                // OA Lower Limit Control Ki Gain
                if (_activePoints.ContainsKey("OADAMPERLOWERLIMITKIGAIN"))
                {
                    OADamperIntTime = _deviceDataService.GetAnalogObj(_activePoints["OADAMPERLOWERLIMITKIGAIN"].ToString());
                    _analogObjList.Add(OADamperIntTime);
                }
                else
                {
                    OADamperIntTime = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false,
                    };
                }

                // Indoor Fan Variable Speed Drive KP
                if (_activePoints.ContainsKey("INDOORFANCO2KPGAIN"))
                {
                    IndoorFanCO2PropGain = _deviceDataService.GetAnalogObj(_activePoints["INDOORFANCO2KPGAIN"].ToString());
                    _analogObjList.Add(IndoorFanCO2PropGain);
                }
                else
                {
                    IndoorFanCO2PropGain = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false,
                    };
                }

                // Indoor Fan Variable Speed Drive KI
                if (_activePoints.ContainsKey("INDOORFANKIGAIN"))
                {
                    IndoorFanCO2IntTime = _deviceDataService.GetAnalogObj(_activePoints["INDOORFANKIGAIN"].ToString());
                    _analogObjList.Add(IndoorFanCO2IntTime);
                }
                else
                {
                    IndoorFanCO2IntTime = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false,
                    };
                }
            }

            catch (Exception ex)
            {
                // Reports the failure with this class name as context. The constructor then
                // continues with whatever objects were loaded before the exception.
                ShowDataPointExceptionMessage(GetType().Name, ex);
            }
        }
        #endregion Custom Functions

        #region Refresh Command

        /// <summary>
        /// OnRefreshCanExecute()
        /// </summary>
        /// <returns><see langword="true"/> if the port is connected, device needs to be connected for this to work.
        /// Otherwise <see langword="false"/>.</returns>
        private bool OnRefreshCanExecute()
        {
            // Needs only a port that is set and connected. Unlike the constructor, it does not
            // check the device state.
            return (PortNumber != null && _commsDataService.IsConnected(PortNumber));
        }

        /// <summary>
        /// OnRefreshExecute()
        /// <para>
        /// <see langword="async void"/>
        /// </para>
        /// Answering yes to the dialog pop up will read the points again, setting all UI elements from the device.
        /// </summary>
        private async void OnRefreshExecute()
        {
            // Only an explicit Yes continues. No, Cancel and closing the box all leave the screen
            // unchanged.
            if (System.Windows.Forms.MessageBox.Show("Do you want to refresh the PI Settings? This action cannot be undone.", "Refresh",
                System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
            {
                // Reads the same ids as the initial load, but with the flag set to true, where the
                // constructor and OnConnected pass false.
                await _usbSerialComms.ReadNumericValueAsync(_gidPointsToWrite.ToArray(), true, GetType().Name);

                // Shown after the awaited read returns.
                _messageDialogService.ShowAlertDialog("PI Settings has been successfully refreshed!", "Success", MessageIcon.Information);
            }
        }
        #endregion Refresh Command
        #region Save Command
        /// <summary>
        /// OnSaveCanExecute()
        /// </summary>
        /// <returns><see langword="true"/> if there are changes and there are no active errors.<para/>
        /// Otherwise, <see langword="false"/>.</returns>
        private bool OnSaveCanExecute()
        {
            // HasErrors is recomputed from scratch on every query. Clearing it first makes sure an
            // error that has since been fixed no longer blocks saving.
            HasErrors = false;
            // Each break leaves only its own loop. The multistate loop still runs after an analog
            // error, but it can only set HasErrors to true again.
            foreach (AnalogObj analogObj in _analogObjList)
            {
                if (analogObj.HasError)
                {
                    HasErrors = true;
                    break;
                }
            }
            // Covers EmergencyHeatEnable only when it was loaded from the device. The placeholder
            // is not in this list.
            foreach (MultistateObj multistate in _multistateObjList)
            {
                if (multistate.HasError)
                {
                    HasErrors = true;
                    break;
                }
            }

            // All four conditions must hold. Example: port "COM3" connected, no object in error,
            // HasChanges true → enabled. The same port with HasChanges false, as right after the
            // first read, → disabled.
            return (PortNumber != null && !HasErrors && HasChanges && _commsDataService.IsConnected(PortNumber));
        }


        /// <summary>
        /// OnSaveExecute()
        /// </summary>
        private async void OnSaveExecute()
        {
            // As with refresh, only Yes writes anything. Any other answer leaves HasChanges as it
            // is, so Save stays enabled.
            if (System.Windows.Forms.MessageBox.Show("Changes have been made. Do you want to save the changes?", "Save Changes",
                System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
            {
                // When the device exposes SAVEPARAMETERS, its id is passed so the written values
                // can be committed to permanent memory. Otherwise null is passed.
                if (_activePoints.ContainsKey("SAVEPARAMETERS"))
                {
                    await _usbSerialComms.WriteNumericValueAsync(_gidPointsToWrite.ToArray(), GetType().Name, true,
                        _activePoints["SAVEPARAMETERS"], true);
                }
                else
                {
                    // Same write as above, without a save point id.
                    await _usbSerialComms.WriteNumericValueAsync(_gidPointsToWrite.ToArray(), GetType().Name, true, null, true);
                }

                // Runs once the write call has returned.
                ShowChangesSaved();
            }
        }
        #endregion Save Command

        #region EventAggregator
        /// <summary>
        /// OnSelectedPortChanged(...)
        /// </summary>
        /// <remarks>
        /// When a new port is selected the _usbSerialComms obj is changed to the new port.
        /// </remarks>
        /// <param name="obj"><see cref="PortSelectedEventArgs"/> object.</param>
        private void OnSelectedPortChanged(PortSelectedEventArgs obj)
        {
            // Only the port number changes here. Refreshing both commands makes their can-execute
            // checks run again against the new port.
            PortNumber = obj.PortNumber;

            ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)RefreshCommand).RaiseCanExecuteChanged();
        }
        /// <summary>
        /// OnConnected(...)
        /// <para>
        /// <see langword="async void"/>
        /// </para>
        /// </summary>
        /// <remarks>
        /// When the device has connected, we want to read the points to populate the UI.
        /// </remarks>
        /// <param name="args"><see cref="DeviceVerifiedEventArgs"/> object.</param>
        private async void OnConnected(DeviceVerifiedEventArgs args)
        {
            // Checks the port named in the event rather than PortNumber, so the read can start
            // even if this screen's port differs or is null.
            if (_commsDataService.IsConnected(args.PortNumber))
            {
                // The ReadDone raised by this read is what sets _viewLoaded, if it is not already
                // set.
                await _usbSerialComms.ReadNumericValueAsync(_gidPointsToWrite.ToArray(), false, GetType().Name);
            }

            ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)RefreshCommand).RaiseCanExecuteChanged();
        }
        /// <summary>
        /// OnDisconnected()
        /// </summary>
        private void OnDisconnected()
        {
            // Cleared while _viewLoaded is still true, so the setter accepts the change. Swapping
            // these two lines would leave HasChanges stuck at its old value.
            HasChanges = false;
            // Turning this off means the next ReadDone for this view treats itself as a first load
            // again and subscribes to value changes once more.
            _viewLoaded = false;
            // Stops value edits from setting HasChanges while disconnected. This also keeps the
            // later subscribe in OnReadDone from adding a second handler.
            UnsubscribeValueChanged(_analogObjList, _multistateObjList);

            ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)RefreshCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Handles ReadDone events from every view model, so it filters on the class name passed
        /// with each read call in this class.
        /// </summary>
        private void OnReadDone(ReadDoneEventArgs args)
        {
            // A read was performed, if it was a write, set HasChange to false
            if (args.ViewModel == GetType().Name)
            {
                // A read that follows a write means the device now holds the edited values, so the
                // pending-change flag is cleared. This happens only once tracking is on.
                if (_viewLoaded && args.AfterWrite)
                {
                    HasChanges = false;
                }

                // First completed read after construction or disconnect. Subscribing only now
                // means the values filled in by that read do not count as user edits.
                if (!_viewLoaded)
                {
                    // Set before the HasChanges assignment below, because the setter ignores
                    // writes while _viewLoaded is false.
                    _viewLoaded = true;
                    SubscribeValueChanged(_analogObjList, _multistateObjList);

                    // Clears anything a value change may have flagged and refreshes the Save
                    // button's state.
                    HasChanges = false;
                }
            }
        }
        #endregion EventAggregator

        #region Navigation
        /// <summary>
        /// Publishes the Home entry of ToolMenu by name. Whatever handles ChangeToolsView performs
        /// the actual view switch.
        /// </summary>
        private void ExecuteBackToHome()
        {
            // The view model name is the enum member's string form, so handlers must compare
            // against ToolMenu.Home.ToString().
            _eventAggregator.GetEvent<ChangeToolsView>().Publish(new ChangeToolsViewArgs() { ViewModelName = ToolMenu.Home.ToString() });
        }
        #endregion Navigation

        #region Dispose
        /// <summary>
        /// Dispose()
        /// <para/>
        /// Use this to unsubscribe from events, and handle anything that needs to be disposed of when leaving the view.
        /// </summary>
        public void Dispose()
        {
            // The handlers are removed first, so no device or port event can act on this view
            // model while it is being torn down.
            _eventAggregator.GetEvent<DeviceVerified>().Unsubscribe(OnConnected);
            _eventAggregator.GetEvent<PortSelectedEvent>().Unsubscribe(
                    OnSelectedPortChanged);
            _eventAggregator.GetEvent<ReadDone>().Unsubscribe(OnReadDone);
            _eventAggregator.GetEvent<DisconnectEvent>().Unsubscribe(OnDisconnected);

            // The prompt appears only when there are unsaved edits. Because of &&, no dialog is
            // shown when HasChanges is false.
            if (HasChanges &&
                    _messageDialogService.ShowYesNoDialog("Changes have been made.  Do you wish to save the changes?" +
                    System.Environment.NewLine, "Save Changes",
                        Views.Services.MessageIcon.Question) == MessageDialogResult.Yes)
            {
                // Fire-and-forget, so leaving the view is not delayed. The save point is passed as
                // in OnSaveExecute.
                _ = Task.Run(() => _usbSerialComms.WriteNumericValueAsync(_gidPointsToWrite.ToArray(), GetType().Name, true, _activePoints.ContainsKey("SAVEPARAMETERS") ? _activePoints["SAVEPARAMETERS"] : null, true));
            }

            // Cleared before _viewLoaded is reset; the reverse order would make the setter ignore
            // this assignment.
            HasChanges = false;
            // Always reset when the view closes.
            SaveToEEPROM = false;
            // A view model reused after Dispose would need a fresh first ReadDone before it tracks
            // changes again.
            _viewLoaded = false;
            // Drops the value-change handlers added in OnReadDone so the data objects stop calling
            // back into this instance.
            UnsubscribeValueChanged(_analogObjList, _multistateObjList);
            // Disposed last, after this view model's own events and handlers have been cleared.
            Dashboard.Dispose();
        }
        #endregion Dispose

        #region Expanders
        /// <summary>
        /// Bound open or closed state of the first expander. The other four properties follow the
        /// same pattern, each under its own expander name.
        /// </summary>
        public bool isExpander1
        {
            get => _isExpanded1;
            set
            {
                // Only a real change is stored and announced, so setting the same value again does
                // not write to the state service or raise PropertyChanged.
                if (_isExpanded1 != value)
                {
                    _isExpanded1 = value;
                    // The state is saved under the view name "UV_PISettingsView" and the expander
                    // name before the change is announced.
                    App.ExpanderStateService.SetState("UV_PISettingsView", "Expander1", value);
                    OnPropertyChanged(nameof(isExpander1));
                }
            }
        }
        public bool isExpander2
        {
            get => _isExpanded2;
            set
            {
                if (_isExpanded2 != value)
                {
                    _isExpanded2 = value;
                    App.ExpanderStateService.SetState("UV_PISettingsView", "Expander2", value);
                    OnPropertyChanged(nameof(isExpander2));
                }
            }
        }
        public bool isExpander3
        {
            get => _isExpanded3;
            set
            {
                if (_isExpanded3 != value)
                {
                    _isExpanded3 = value;
                    App.ExpanderStateService.SetState("UV_PISettingsView", "Expander3", value);
                    OnPropertyChanged(nameof(isExpander3));
                }
            }
        }
        public bool isExpander4
        {
            get => _isExpanded4;
            set
            {
                if (_isExpanded4 != value)
                {
                    _isExpanded4 = value;
                    App.ExpanderStateService.SetState("UV_PISettingsView", "Expander4", value);
                    OnPropertyChanged(nameof(isExpander4));
                }
            }
        }
        public bool isExpander5
        {
            get => _isExpanded5;
            set
            {
                if (_isExpanded5 != value)
                {
                    _isExpanded5 = value;
                    App.ExpanderStateService.SetState("UV_PISettingsView", "Expander5", value);
                    OnPropertyChanged(nameof(isExpander5));
                }
            }
        }
        #endregion Expanders
    }
}
