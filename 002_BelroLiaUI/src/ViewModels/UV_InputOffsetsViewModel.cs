/*
 * Shows a screen of sensor offsets for a device on a USB serial link. It loads offset,
 * live-reading and sensor-configuration objects from the device data service, reads them from the
 * device, writes the offsets back on Save, and hides offsets whose sensor is not set up. Reads and
 * writes are started through UsbSerialComms, and their completion comes back as ReadDone events
 * tagged with this class name. OnReadDone uses the static _count to wait out the first batch of
 * reads before it marks the view loaded, subscribes to value changes and starts the polling timer.
 * Each tick stops the timer and reads the live points, and the next qualifying ReadDone starts it
 * again, so only one poll runs at a time.
 */
#region Using Directives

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
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Threading;

#endregion

namespace BelroLia.UI.ViewModels
{
    /// <summary>
    /// UV_InputOffsetsViewModel represents the sensor offset views.
    /// </summary>
    public class UV_InputOffsetsViewModel : BaseViewModel, IDisposable
    {
        #region Variables

        /// <summary>
        /// Define a "Back" command.
        /// </summary>
        public ICommand BackToHome { get; private set; }

        /// <summary>
        /// Define the "Save" command.
        /// </summary>
        public ICommand SaveCommand { get; private set; }

        /// <summary>
        /// Defines the 'refresh' command.
        /// </summary>
        public ICommand RefreshCommand { get; private set; }

        /// <summary>
        /// Serial link given to the constructor. Every device read and write on this screen goes
        /// through it.
        /// </summary>
        private UsbSerialComms _usbSerialComms;
        /// <summary>
        /// Names of the offset points. They resolve to _gidPointsToWrite, which Save writes and
        /// Refresh reads back. LoadData adds the objects behind them to _analogObjList, the list
        /// that is checked for errors and watched for changes.
        /// </summary>
        private readonly List<string> _setpoints = new List<string>
        {
            "SETPOINTADJUSTOFFSET", "ROOMSENSORSYSTEMMODEOFFSET", "ROOMSENSORFANSPDOFFSET",
            "SPACETEMPOFFSET", "INDOORHUMIDITYOFFSET", "OUTDOORHUMIDITYOFFSET",
            "DAT_OFFSET", "RAT_OFFSET", "OAT_OFFSET", "EWT_OFFSET", "OCT_OFFSET", "ICT_OFFSET",
            "LWT_OFFSET", "CONDENSATEOVERFLOWOFFSET", "CO2_OFFSET", "RESETVOLTSOFFSET",
            "OUTDOORAIRFLOWOFFSET", "HEADPRESSUREOFFSET", "LINEVOLTAGEOFFSET"
        };
        /// <summary>
        /// Names of the sensor-installed and input-configuration points, plus SAVEPARAMETERS.
        /// SetConfigurationVisibility uses their present values to decide which offsets to show.
        /// The value stored for SAVEPARAMETERS is handed to the write calls in OnSaveExecute and
        /// Dispose.
        /// </summary>
        private readonly List<string> _configPoints = new List<string>
        {
            "ANALOGIN10CFG", "ANALOGIN12CFG", "ANALOGIN14CFG", "SPACETEMPSENSOR", "IAHSENSOR", "OAHSENSOR",
            "RATSENSOR", "OATSENSOR", "EWTSENSOR", "OCTSENSOR", "ICTSENSOR", "LWTSENSOR", "CONDENSATEOVERFLOWSENSOR",
            "CO2SENSOR", "RESETVOLTSSENSOR", "SAVEPARAMETERS"
        };
        /// <summary>
        /// Names of the live readings shown next to the offsets. They resolve to _gidPointsToPoll,
        /// which is read at start-up, on connect and on each timer tick.
        /// </summary>
        private readonly List<string> _pollingPoints = new List<string>
        {
            "AIRAT", "AIOAT", "CO2", "CONDENSATEOVERFLOW", "AIDAT", "EWT", "HEADPRESSURE", "INDOORHUMIDITY","OUTDOORHUMIDITY", 
            "ICT", "LINEVOLTAGE", "AILWT", "OUTDOORAIRFLOW", "OCT", "RESETVOLTS", "REMOTESENSORFANSPDCOUNTS", 
            "REMOTESENSORMODECOUNTS", "SETPOINTADJUST", "SPACETEMPTENANTOVRD"
        };
        /// <summary>
        /// GIDs of the offset points, built in the constructor from _setpoints. Save and Refresh
        /// both use this list.
        /// </summary>
        private readonly List<int> _gidPointsToWrite;
        /// <summary>
        /// GIDs read on every polling tick, built from _pollingPoints.
        /// </summary>
        private readonly List<int> _gidPointsToPoll;
        /// <summary>
        /// GIDs of the configuration points. The constructor's start-up read is the only place this
        /// list is read.
        /// </summary>
        private readonly List<int> _gidPointsToRead;
        /// <summary>
        /// Number of ReadDone events for this view still to skip before the loaded branch of
        /// OnReadDone runs. It is static, so every instance of this class shares it, and the resets
        /// in OnDisconnected and Dispose apply to all of them.
        /// </summary>
        private static int _count = 0;
        /// <summary>
        /// Set by the first ReadDone that finds _count at zero, and cleared on disconnect and in
        /// Dispose. The HasChanges setter ignores every change while this is false.
        /// </summary>
        private bool _viewLoaded;

        /// <summary>
        /// Defines a timer for polling analog objects in the list.
        /// </summary>
        private DispatcherTimer pollingTimer;
        #region DataObj

        /// <summary>
        /// The Of* properties hold the offset objects. LoadData fills each one from the device data
        /// service when its name is active, otherwise with a hidden placeholder whose present value
        /// is "0".
        /// </summary>
        public AnalogObj OfSetpointAdjust { get; set; }

        public AnalogObj OfRSSystemMode { get; set; }

        public AnalogObj OfRSFanSpeed { get; set; }

        public AnalogObj OfSpaceTemp { get; set; }

        public AnalogObj OfHumidityIndoor { get; set; }

        public AnalogObj OfHumidityOutdoor { get; set; }

        public AnalogObj OfDAT { get; set; }

        public AnalogObj OfRAT { get; set; }

        public AnalogObj OfOAT { get; set; }

        public AnalogObj OfEWT { get; set; }

        public AnalogObj OfOutdoorCoilTemp { get; set; }

        public AnalogObj OfIndoorCoilTemp { get; set; }

        public AnalogObj OfLWT { get; set; }

        public AnalogObj OfCondensateOverflow { get; set; }

        public AnalogObj OfCO2 { get; set; }

        public AnalogObj OfResetVolts { get; set; }

        public AnalogObj OfOutdoorAirFlow { get; set; }

        public AnalogObj OfHeadPressure { get; set; }

        public AnalogObj OfLineVoltage { get; set; }

        /// <summary>
        /// These properties hold the live readings from _pollingPoints. They are never added to
        /// _analogObjList, so they take no part in the error check for Save or in change tracking.
        /// </summary>
        public AnalogObj SetpointAdjust { get; set; }

        public AnalogObj SystemMode { get; set; }

        public AnalogObj RSFanSpeed { get; set; }

        public AnalogObj SpaceTemp { get; set; }

        public AnalogObj IndoorHumidity { get; set; }

        public AnalogObj OutdoorHumidity { get; set; }

        public AnalogObj DAT { get; set; }

        public AnalogObj RAT { get; set; }

        public AnalogObj OAT { get; set; }

        public AnalogObj ai10 { get; set; }

        public AnalogObj EWT { get; set; }

        public AnalogObj OutdoorCoilTemp { get; set; }

        public AnalogObj IndoorCoilTemp { get; set; }

        public AnalogObj LWT { get; set; }

        public AnalogObj CondensateOverflow { get; set; }

        public AnalogObj CO2 { get; set; }

        public AnalogObj ResetVolts { get; set; }

        public AnalogObj OutdoorAirFlow { get; set; }

        public AnalogObj HeadPressure { get; set; }

        public AnalogObj LineVoltage { get; set; }

        /// <summary>
        /// The multistate properties from _configPoints. A present value of zero in a *SensInst
        /// object hides the matching offset in SetConfigurationVisibility.
        /// </summary>
        public MultistateObj SpaceTempSensInst { get; set; }

        public MultistateObj IndoorHumSensInst { get; set; }

        public MultistateObj OutdoorHumSensInst { get; set; }

        public MultistateObj DATSensInst { get; set; }

        public MultistateObj RATSensInst { get; set; }

        public MultistateObj OATSensInst { get; set; }

        /// <summary>
        /// Its present value selects which of the entering water temperature (1), outdoor coil (2)
        /// or indoor coil (3) offsets can be shown. CfgAi12 is checked the same way, and either one
        /// matching is enough.
        /// </summary>
        public MultistateObj CfgAi10 { get; set; }

        public MultistateObj EWTSensInst { get; set; }

        public MultistateObj OutdoorCoilTempSensInst { get; set; }

        public MultistateObj IndoorCoilTempSensInst { get; set; }

        public MultistateObj LWTSensInst { get; set; }

        public MultistateObj CfgAi12 { get; set; }

        public MultistateObj CondOverflowSensInst { get; set; }

        /// <summary>
        /// A present value of 1 allows the CO2 offset to show and 2 allows the reset volts offset.
        /// Any other value hides both.
        /// </summary>
        public MultistateObj CfgAi14 { get; set; }

        public MultistateObj CO2SensInst { get; set; }

        public MultistateObj ResetVoltsInst { get; set; }

        #endregion


        /// <summary>
        /// Gets or sets a value indicating whether context values have been changed without saving.
        /// </summary>
        public override bool HasChanges
        {
            // Backed by _hasChanges from the base class.
            get => _hasChanges;
            set
            {
                // A change is stored and announced only after the view has loaded, so changes
                // raised while the first reads fill in values are dropped. To clear the flag, set
                // it to false before _viewLoaded goes false, otherwise the stale true stays.
                // Save's CanExecute is re-raised on every set, even an ignored one, which requires
                // SaveCommand to be assigned already.
                if (_hasChanges != value && _viewLoaded)
                {
                    _hasChanges = value;
                    OnPropertyChanged(nameof(HasChanges));
                }
                (SaveCommand as DelegateCommand).RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Gets a value indicating whether values will be saved to the EEPROM.
        /// </summary>
        public bool SaveToEEPROM { get; set; }

        /// <summary>
        /// Gets or sets Port Name of the IOU
        /// </summary>
        public string PortNumber { get; set; }

        /// <summary>
        /// Gets the status view model.
        /// </summary>
        public IUV_StatusViewModel Dashboard { get; }

        #endregion

        #region Constructor

        /// <summary>
        /// UV_InputOffsetsViewModel constructor.
        /// </summary>
        /// <param name="deviceDataService">The device data service.</param>
        /// <param name="serialCommsDataService">The serial comms data service.</param>
        /// <param name="messageDialogService">The message dialog service.</param>
        /// <param name="eventAggregator">The event aggregator.</param>
        public UV_InputOffsetsViewModel(IDeviceDataService deviceDataService,
                                    ISerialCommsDataService serialCommsDataService,
                                    IMessageDialogService messageDialogService,
                                    IEventAggregator eventAggregator,
                                    UsbSerialComms serialPort,
                                    string portNumber)
                                    : base(deviceDataService,
                                        serialCommsDataService,
                                        messageDialogService,
                                        eventAggregator)
        {
            //Assign to the commands where the methods are in the class and then see if the button should be enabled.
            BackToHome = new DelegateCommand(ExecuteBackToHome);

            // Kept for later reads and writes. The same object is passed on to the Dashboard
            // below.
            _usbSerialComms = serialPort;
            PortNumber = portNumber;
            
            // The class name set here is the tag that every read and write below passes, and
            // OnReadDone matches ReadDone events against it.
            Utilities.CurrentScreen = GetType().Name;

            //Create setpoint list of GIDs.
            _gidPointsToWrite = CreatePointList(_setpoints, ref _activePoints);
            // CreatePointList receives _activePoints by reference alongside each name list.
            // LoadData and the save and visibility code look names up in _activePoints afterward,
            // so these three calls have to run before them.
            _gidPointsToPoll = CreatePointList(_pollingPoints, ref _activePoints);
            _gidPointsToRead = CreatePointList(_configPoints, ref _activePoints);
            
            // Fires one second after Start. It is never restarted here; OnTimerTick stops it and
            // OnReadDone starts it again after each poll, which keeps polls one second apart from
            // the end of the previous read.
            pollingTimer = new DispatcherTimer()
            {
                Interval = TimeSpan.FromMilliseconds(1000), // 1000 milliseconds = 1 seconds
            };
            //subscribe timer tick event
            pollingTimer.Tick += OnTimerTick;

            // Each of these four subscriptions is undone in Dispose. Handlers added without a
            // matching unsubscribe would keep firing after the screen closes.
            _eventAggregator.GetEvent<DeviceVerified>().Subscribe(OnConnected);
            _eventAggregator.GetEvent<PortSelectedEvent>().Subscribe(OnSelectedPortChanged);
            _eventAggregator.GetEvent<ReadDone>().Subscribe(OnReadDone);
            _eventAggregator.GetEvent<DisconnectEvent>().Subscribe(OnDisconnected);

            // Both commands check the port and connection. They are re-evaluated when the port
            // changes, on connect and on disconnect, and Save is also re-evaluated on every
            // HasChanges set.
            SaveCommand = new DelegateCommand(OnSaveExecute, OnSaveCanExecute);
            RefreshCommand = new DelegateCommand(OnRefreshExecute, OnRefreshCanExecute);

            // Runs after the point lists are built, because it looks names up in _activePoints.
            LoadData();

            InitialLoadCheck("Input Offsets");

            // Needs the lists that LoadData has just filled.
            SetObjectReadWriteVisibility(CurrentUser, _analogObjList, _multistateObjList);

            // A separate status view model built on the same services and serial link, disposed
            // together with this one.
            Dashboard = new UV_StatusViewModel(deviceDataService, serialCommsDataService, messageDialogService,
                                    eventAggregator, serialPort, portNumber);

            // The start-up reads happen only with a selected, connected port and a device in the
            // Application state. Without them, the view stays unloaded until OnConnected reads.
            if ((PortNumber != null) && _commsDataService.IsConnected(PortNumber) &&
                (_deviceDataService.GetDeviceState() == DeviceState.Application))
            {
                // Three reads follow. With _count at 2, the first two matching ReadDone events
                // only count it down (2 to 1, then 1 to 0), and the third finds zero and loads the
                // view.
                _count = 2;
                // The reads are started on the thread pool and not awaited, so the constructor
                // returns before they finish. Nothing here orders them, and _count counts
                // completions, not which list finished.
                _ = Task.Run(() => _usbSerialComms.ReadNumericValueAsync(_gidPointsToWrite.ToArray(), false, GetType().Name));
                _ = Task.Run(() => _usbSerialComms.ReadNumericValueAsync(_gidPointsToRead.ToArray(), false, GetType().Name));
                _ = Task.Run(() => _usbSerialComms.ReadNumericValueAsync(_gidPointsToPoll.ToArray(), false, GetType().Name));
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Load the data necessary for displaying the screen.
        /// </summary>
        private void LoadData()
        {
            // A throw in any lookup skips every lookup after it, leaving those properties
            // unassigned. The error is reported, not rethrown.
            try
            {
                //Get objects and add to lists.
                if (_activePoints.ContainsKey("SETPOINTADJUSTOFFSET"))
                {
                    // The name's stored value is passed to GetAnalogObj as a string. Only offsets
                    // found this way go into _analogObjList; placeholders stay out of it.
                    OfSetpointAdjust = _deviceDataService.GetAnalogObj(_activePoints["SETPOINTADJUSTOFFSET"].ToString());
                    _analogObjList.Add(OfSetpointAdjust);
                }
                else
                    OfSetpointAdjust = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("ROOMSENSORSYSTEMMODEOFFSET"))
                {
                    OfRSSystemMode = _deviceDataService.GetAnalogObj(_activePoints["ROOMSENSORSYSTEMMODEOFFSET"].ToString());
                    _analogObjList.Add(OfRSSystemMode);
                }
                else
                    OfRSSystemMode = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("ROOMSENSORFANSPDOFFSET"))
                {
                    OfRSFanSpeed = _deviceDataService.GetAnalogObj(_activePoints["ROOMSENSORFANSPDOFFSET"].ToString());
                    _analogObjList.Add(OfRSFanSpeed);
                }
                else
                    OfRSFanSpeed = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("SPACETEMPOFFSET"))
                {
                    OfSpaceTemp = _deviceDataService.GetAnalogObj(_activePoints["SPACETEMPOFFSET"].ToString());
                    _analogObjList.Add(OfSpaceTemp);
                }
                else
                    OfSpaceTemp = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("INDOORHUMIDITYOFFSET"))
                {
                    OfHumidityIndoor = _deviceDataService.GetAnalogObj(_activePoints["INDOORHUMIDITYOFFSET"].ToString());
                    _analogObjList.Add(OfHumidityIndoor);
                }
                else
                    OfHumidityIndoor = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("OUTDOORHUMIDITYOFFSET"))
                {
                    OfHumidityOutdoor = _deviceDataService.GetAnalogObj(_activePoints["OUTDOORHUMIDITYOFFSET"].ToString());
                    _analogObjList.Add(OfHumidityOutdoor);
                }
                else
                    OfHumidityOutdoor = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("DAT_OFFSET"))
                {
                    OfDAT = _deviceDataService.GetAnalogObj(_activePoints["DAT_OFFSET"].ToString());
                    _analogObjList.Add(OfDAT);
                }
                else
                    OfDAT = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("RAT_OFFSET"))
                {
                    OfRAT = _deviceDataService.GetAnalogObj(_activePoints["RAT_OFFSET"].ToString());
                    _analogObjList.Add(OfRAT);
                }
                else
                    OfRAT = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("OAT_OFFSET"))
                {
                    OfOAT = _deviceDataService.GetAnalogObj(_activePoints["OAT_OFFSET"].ToString());
                    _analogObjList.Add(OfOAT);
                }
                else
                    OfOAT = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("EWT_OFFSET"))
                {
                    OfEWT = _deviceDataService.GetAnalogObj(_activePoints["EWT_OFFSET"].ToString());
                    _analogObjList.Add(OfEWT);
                }
                else
                    OfEWT = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("OCT_OFFSET"))
                {
                    OfOutdoorCoilTemp = _deviceDataService.GetAnalogObj(_activePoints["OCT_OFFSET"].ToString());
                    _analogObjList.Add(OfOutdoorCoilTemp);
                }
                else
                    OfOutdoorCoilTemp = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("ICT_OFFSET"))
                {
                    OfIndoorCoilTemp = _deviceDataService.GetAnalogObj(_activePoints["ICT_OFFSET"].ToString());
                    _analogObjList.Add(OfIndoorCoilTemp);
                }
                else
                    OfIndoorCoilTemp = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("LWT_OFFSET"))
                {
                    OfLWT = _deviceDataService.GetAnalogObj(_activePoints["LWT_OFFSET"].ToString());
                    _analogObjList.Add(OfLWT);
                }
                else
                    OfLWT = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("CONDENSATEOVERFLOWOFFSET"))
                {
                    OfCondensateOverflow = _deviceDataService.GetAnalogObj(_activePoints["CONDENSATEOVERFLOWOFFSET"].ToString());
                    _analogObjList.Add(OfCondensateOverflow);
                }
                else
                    OfCondensateOverflow = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("CO2_OFFSET"))
                {
                    OfCO2 = _deviceDataService.GetAnalogObj(_activePoints["CO2_OFFSET"].ToString());
                    _analogObjList.Add(OfCO2);
                }
                else
                    OfCO2 = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("RESETVOLTSOFFSET"))
                {
                    OfResetVolts = _deviceDataService.GetAnalogObj(_activePoints["RESETVOLTSOFFSET"].ToString());
                    _analogObjList.Add(OfResetVolts);
                }
                else
                    OfResetVolts = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("OUTDOORAIRFLOWOFFSET"))
                {
                    OfOutdoorAirFlow = _deviceDataService.GetAnalogObj(_activePoints["OUTDOORAIRFLOWOFFSET"].ToString());
                    _analogObjList.Add(OfOutdoorAirFlow);
                }
                else
                    OfOutdoorAirFlow = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                if (_activePoints.ContainsKey("HEADPRESSUREOFFSET"))
                {
                    OfHeadPressure = _deviceDataService.GetAnalogObj(_activePoints["HEADPRESSUREOFFSET"].ToString());
                    _analogObjList.Add(OfHeadPressure);
                }
                else
                    OfHeadPressure = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("LINEVOLTAGEOFFSET"))
                {
                    OfLineVoltage = _deviceDataService.GetAnalogObj(_activePoints["LINEVOLTAGEOFFSET"].ToString());
                    _analogObjList.Add(OfLineVoltage);
                }
                else
                    OfLineVoltage = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };

                // From here the live readings are loaded. Their names differ from the property
                // names; for example AIRAT fills RAT, AIDAT fills DAT and AILWT fills LWT.
                if (_activePoints.ContainsKey("AIRAT"))
                    RAT = _deviceDataService.GetAnalogObj(_activePoints["AIRAT"].ToString());
                else
                    RAT = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("AIOAT"))
                    OAT = _deviceDataService.GetAnalogObj(_activePoints["AIOAT"].ToString());
                else
                    OAT = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("CO2"))
                    CO2 = _deviceDataService.GetAnalogObj(_activePoints["CO2"].ToString());
                else
                    CO2 = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("CONDENSATEOVERFLOW"))
                    CondensateOverflow = _deviceDataService.GetAnalogObj(_activePoints["CONDENSATEOVERFLOW"].ToString());
                else
                    CondensateOverflow = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                
                if (_activePoints.ContainsKey("AIDAT"))
                    DAT = _deviceDataService.GetAnalogObj(_activePoints["AIDAT"].ToString());
                else
                    DAT = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                
                if (_activePoints.ContainsKey("EWT"))
                    EWT = _deviceDataService.GetAnalogObj(_activePoints["EWT"].ToString());
                else
                    EWT = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                
                if (_activePoints.ContainsKey("HEADPRESSURE"))
                    HeadPressure = _deviceDataService.GetAnalogObj(_activePoints["HEADPRESSURE"].ToString());
                else
                    HeadPressure = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                
                if (_activePoints.ContainsKey("INDOORHUMIDITY"))
                    IndoorHumidity = _deviceDataService.GetAnalogObj(_activePoints["INDOORHUMIDITY"].ToString());
                else
                    IndoorHumidity = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                
                if (_activePoints.ContainsKey("OUTDOORHUMIDITY"))
                    OutdoorHumidity = _deviceDataService.GetAnalogObj(_activePoints["OUTDOORHUMIDITY"].ToString());
                else
                    OutdoorHumidity = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                
                if (_activePoints.ContainsKey("ICT"))
                    IndoorCoilTemp = _deviceDataService.GetAnalogObj(_activePoints["ICT"].ToString());
                else
                    IndoorCoilTemp = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                
                if (_activePoints.ContainsKey("LINEVOLTAGE"))
                    LineVoltage = _deviceDataService.GetAnalogObj(_activePoints["LINEVOLTAGE"].ToString());
                else
                    LineVoltage = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                
                if (_activePoints.ContainsKey("AILWT"))
                    LWT = _deviceDataService.GetAnalogObj(_activePoints["AILWT"].ToString());
                else
                    LWT = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                
                if (_activePoints.ContainsKey("OUTDOORAIRFLOW"))
                    OutdoorAirFlow = _deviceDataService.GetAnalogObj(_activePoints["OUTDOORAIRFLOW"].ToString());
                else
                    OutdoorAirFlow = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                
                if (_activePoints.ContainsKey("OCT"))
                    OutdoorCoilTemp = _deviceDataService.GetAnalogObj(_activePoints["OCT"].ToString());
                else
                    OutdoorCoilTemp = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                
                if (_activePoints.ContainsKey("RESETVOLTS"))
                    ResetVolts = _deviceDataService.GetAnalogObj(_activePoints["RESETVOLTS"].ToString());
                else
                    ResetVolts = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                
                // The remote sensor fan speed and mode counts fill RSFanSpeed and SystemMode.
                if (_activePoints.ContainsKey("REMOTESENSORFANSPDCOUNTS"))
                    RSFanSpeed = _deviceDataService.GetAnalogObj(_activePoints["REMOTESENSORFANSPDCOUNTS"].ToString());
                else
                    RSFanSpeed = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                
                if (_activePoints.ContainsKey("REMOTESENSORMODECOUNTS"))
                    SystemMode = _deviceDataService.GetAnalogObj(_activePoints["REMOTESENSORMODECOUNTS"].ToString());
                else
                    SystemMode = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                
                if (_activePoints.ContainsKey("SETPOINTADJUST"))
                    SetpointAdjust = _deviceDataService.GetAnalogObj(_activePoints["SETPOINTADJUST"].ToString());
                else
                    SetpointAdjust = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                
                // SPACETEMPTENANTOVRD is the polled point behind SpaceTemp.
                if (_activePoints.ContainsKey("SPACETEMPTENANTOVRD"))
                    SpaceTemp = _deviceDataService.GetAnalogObj(_activePoints["SPACETEMPTENANTOVRD"].ToString());
                else
                    SpaceTemp = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };

                // From here the configuration multistates are loaded. A missing point gets a
                // hidden placeholder with present value "0" and one "---" state, so the visibility
                // rules treat it as not installed or not configured.
                if (_activePoints.ContainsKey("ANALOGIN10CFG"))
                    CfgAi10 = _deviceDataService.GetMultistateObj(_activePoints["ANALOGIN10CFG"].ToString());
                else
                    CfgAi10 = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                if (_activePoints.ContainsKey("ANALOGIN12CFG"))
                    CfgAi12 = _deviceDataService.GetMultistateObj(_activePoints["ANALOGIN12CFG"].ToString());
                else
                    CfgAi12 = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                if (_activePoints.ContainsKey("ANALOGIN14CFG"))
                    CfgAi14 = _deviceDataService.GetMultistateObj(_activePoints["ANALOGIN14CFG"].ToString());
                else
                    CfgAi14 = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                if (_activePoints.ContainsKey("SPACETEMPSENSOR"))
                    SpaceTempSensInst = _deviceDataService.GetMultistateObj(_activePoints["SPACETEMPSENSOR"].ToString());
                else
                    SpaceTempSensInst = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                if (_activePoints.ContainsKey("IAHSENSOR"))
                    IndoorHumSensInst = _deviceDataService.GetMultistateObj(_activePoints["IAHSENSOR"].ToString());
                else
                    IndoorHumSensInst = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                if (_activePoints.ContainsKey("OAHSENSOR"))
                    OutdoorHumSensInst = _deviceDataService.GetMultistateObj(_activePoints["OAHSENSOR"].ToString());
                else
                    OutdoorHumSensInst = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                if (_activePoints.ContainsKey("RATSENSOR"))
                    RATSensInst = _deviceDataService.GetMultistateObj(_activePoints["RATSENSOR"].ToString());
                else
                    RATSensInst = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                if (_activePoints.ContainsKey("OATSENSOR"))
                    OATSensInst = _deviceDataService.GetMultistateObj(_activePoints["OATSENSOR"].ToString());
                else
                    OATSensInst = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                if (_activePoints.ContainsKey("EWTSENSOR"))
                    EWTSensInst = _deviceDataService.GetMultistateObj(_activePoints["EWTSENSOR"].ToString());
                else
                    EWTSensInst = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                if (_activePoints.ContainsKey("OCTSENSOR"))
                    OutdoorCoilTempSensInst = _deviceDataService.GetMultistateObj(_activePoints["OCTSENSOR"].ToString());
                else
                    OutdoorCoilTempSensInst = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                if (_activePoints.ContainsKey("ICTSENSOR"))
                    IndoorCoilTempSensInst = _deviceDataService.GetMultistateObj(_activePoints["ICTSENSOR"].ToString());
                else
                    IndoorCoilTempSensInst = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                if (_activePoints.ContainsKey("LWTSENSOR"))
                    LWTSensInst = _deviceDataService.GetMultistateObj(_activePoints["LWTSENSOR"].ToString());
                else
                    LWTSensInst = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                if (_activePoints.ContainsKey("CONDENSATEOVERFLOWSENSOR"))
                    CondOverflowSensInst = _deviceDataService.GetMultistateObj(_activePoints["CONDENSATEOVERFLOWSENSOR"].ToString());
                else
                    CondOverflowSensInst = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                if (_activePoints.ContainsKey("CO2SENSOR"))
                    CO2SensInst = _deviceDataService.GetMultistateObj(_activePoints["CO2SENSOR"].ToString());
                else
                    CO2SensInst = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                if (_activePoints.ContainsKey("RESETVOLTSSENSOR"))
                    ResetVoltsInst = _deviceDataService.GetMultistateObj(_activePoints["RESETVOLTSSENSOR"].ToString());
                else
                    ResetVoltsInst = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
            }
            catch (Exception ex)
            {
                // Reports the failure with this class name as its source.
                ShowDataPointExceptionMessage(GetType().Name, ex);
            }
        }

        /// <summary>
        /// Leaves the screen by publishing ChangeToolsView with the Home entry's name. Any prompt
        /// about unsaved changes happens in Dispose, not here.
        /// </summary>
        private void ExecuteBackToHome()
        {
            _eventAggregator.GetEvent<ChangeToolsView>().Publish(new ChangeToolsViewArgs { ViewModelName = ToolMenu.Home.ToString() });
        }

        /// <summary>
        /// Refresh needs a selected port that the comms service reports as connected.
        /// </summary>
        private bool OnRefreshCanExecute()
        {
            return (PortNumber != null) && _commsDataService.IsConnected(PortNumber);
        }

        /// <summary>
        /// The handler is async void, so it returns to the dispatcher at the await and the rest
        /// runs once the read completes.
        /// </summary>
        private async void OnRefreshExecute()
        {
            // Only Yes proceeds; No and Cancel both do nothing.
            if (System.Windows.Forms.MessageBox.Show("Do you want to refresh the Inputs(Offsets)? This action cannot be undone.", "Refresh",
                        System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
            {
                // Re-reads only the offset points, passing true in place of the false used for the
                // start-up, connect and polling reads.
                await _usbSerialComms.ReadNumericValueAsync(_gidPointsToWrite.ToArray(), true, GetType().Name);
                // Shown once the awaited read has returned.
                _messageDialogService.ShowAlertDialog("Inputs(Offsets) have been successfully refresh!", "Success", MessageIcon.Information);
            }
        }

        /// <summary>
        /// Besides answering CanExecute, this sets the HasErrors property as a side effect, each
        /// time the command is queried.
        /// </summary>
        private bool OnSaveCanExecute()
        {
            // Reset first so that an offset whose error has cleared no longer blocks Save.
            HasErrors = false;
            try
            {
                //Floats
                foreach (AnalogObj obj in _analogObjList)
                {
                    // Only the offsets in _analogObjList are checked, and the first error found is
                    // enough.
                    if (obj.HasError)
                    {
                        HasErrors = true;
                        break;
                    }
                }
                
                // With no port selected the method falls through to false. Otherwise Save needs no
                // errors, unsaved changes and a connected port.
                if(PortNumber != null)
                    return !HasErrors && HasChanges && _commsDataService.IsConnected(PortNumber);
            }
            catch (Exception ex)
            {
                // A failure in the check is shown as a dialog and Save stays disabled.
                _messageDialogService.ShowAlertDialog($"{ex}", "UV_InputOffsets OnSaveCanExecute Error", MessageIcon.Error);
            }

            // Reached when no port is selected or an exception was caught.
            return false;
        }

        /// <summary>
        /// HasChanges is not cleared here. OnReadDone clears it when a ReadDone for this view
        /// arrives with AfterWrite set.
        /// </summary>
        private async void OnSaveExecute()
        {
            // Only Yes writes; No and Cancel leave the changes pending.
            if (System.Windows.Forms.MessageBox.Show("Changes have been made. Do you want to save the changes?", "Save Changes",
                                            System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
            {
                // When SAVEPARAMETERS is active, the write gets true and that point's stored
                // value. Otherwise it gets false and nothing more.
                if (_activePoints.ContainsKey("SAVEPARAMETERS"))
                    await _usbSerialComms.WriteNumericValueAsync(_gidPointsToWrite.ToArray(), GetType().Name, true, _activePoints["SAVEPARAMETERS"]);
                else
                    await _usbSerialComms.WriteNumericValueAsync(_gidPointsToWrite.ToArray(), GetType().Name, false);

                // Called after the awaited write returns.
                ShowChangesSaved();
            }
        }

        /// <summary>
        /// Selected COM port has been changed.
        /// </summary>
        /// <param name="obj">Arguments, PortNumber</param>
        private void OnSelectedPortChanged(PortSelectedEventArgs obj)
        {
            // Both commands check PortNumber, so they are re-evaluated straight after the update.
            PortNumber = obj.PortNumber;
            
            (SaveCommand as DelegateCommand).RaiseCanExecuteChanged();
            (RefreshCommand as DelegateCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Event handler when device got connected.
        /// </summary>
        private async void OnConnected(DeviceVerifiedEventArgs args)
        {
            // The two reads below give two ReadDone events: the first counts 1 down to 0, and the
            // second runs the loaded branch of OnReadDone.
            _count = 1;

            // Checks the port named in the event, not PortNumber. If that port is not connected,
            // polling stops and nothing is read.
            if (_commsDataService.IsConnected(args.PortNumber))
            {
                // The two reads are awaited one after the other. The configuration points are not
                // read here, so visibility uses the configuration values already held.
                await _usbSerialComms.ReadNumericValueAsync(_gidPointsToWrite.ToArray(), false, GetType().Name);
                await _usbSerialComms.ReadNumericValueAsync(_gidPointsToPoll.ToArray(), false, GetType().Name);
            }
            else
                pollingTimer?.Stop();

            (SaveCommand as DelegateCommand).RaiseCanExecuteChanged();
            (RefreshCommand as DelegateCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Stops polling and returns the view to its unloaded state, so that the next connection
        /// goes through the first-load path in OnReadDone again.
        /// </summary>
        private void OnDisconnected()
        {
            pollingTimer?.Stop();
            // Must come before _viewLoaded is cleared, because the setter ignores changes while
            // the view is not loaded.
            HasChanges = false;
            _viewLoaded = false;

            UnsubscribeValueChanged(_analogObjList);
            (SaveCommand as DelegateCommand).RaiseCanExecuteChanged();
            (RefreshCommand as DelegateCommand).RaiseCanExecuteChanged();

            // Zero lets the next matching ReadDone load the view straight away, unless OnConnected
            // sets a count first.
            _count = 0;
        }

        /// <summary>
        /// Read data done
        /// This event handler is invoked after a read, and before and after a write.
        /// </summary>
        /// <param name="args">The event arguments.</param>
        private void OnReadDone(ReadDoneEventArgs args)
        {
            // Events tagged for other view models are ignored; the tag is the class name passed
            // with each read and write.
            if (args.ViewModel == GetType().Name)
            {
                //Clear HasChanges after save changes // after write
                if (_viewLoaded && args.AfterWrite)
                    HasChanges = false;

                // While _count is above zero, the event only counts it down, so the view waits for
                // the whole batch of initial reads.
                if (_count <= 0)
                {
                    // Runs only once per load, for the first event after the count reaches zero.
                    if (!_viewLoaded)
                    {
                        // Set before HasChanges is cleared, because the setter only acts once the
                        // view is loaded. This clears any flag left over from the initial reads.
                        _viewLoaded = true;
                        SubscribeValueChanged(_analogObjList);
                        // The value-change subscription is added just above, so from this point
                        // edits to the offsets can mark changes.
                        HasChanges = false;
                    }

                    //Enable timer
                    if (pollingTimer != null && _commsDataService.IsConnected(PortNumber) && !pollingTimer.IsEnabled)
                        pollingTimer.Start();

                    //Enable Config Check.
                    SetConfigurationVisibility();
                }
                else
                    --_count;
            }
        }
        
        /// <summary>
        /// OnTimerTick is fired every time the polling timer elapse.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void OnTimerTick(object sender, EventArgs e)
        {
            // A DispatcherTimer raises Tick with itself as the sender, so a null sender is
            // skipped.
            if (sender != null)
            {
                // Stopped before reading so that no second tick starts a read while this one is
                // pending. The ReadDone for this read restarts the timer.
                pollingTimer.Stop();
                // Reads only the polling points, passing false like the other non-refresh reads.
                await _usbSerialComms.ReadNumericValueAsync(_gidPointsToPoll.ToArray(), false, GetType().Name);
            }
        }

        /// <summary>
        /// Check condition to Show/Hide the property.
        /// </summary>
        private void SetConfigurationVisibility()
        {
            // Each rule parses a present value with int.Parse. A value that does not parse throws,
            // the empty catch swallows it, and every assignment after that point is skipped for
            // this pass.
            try
            {
                // None of these three keys is in the name lists above. When a key is absent, the
                // offset keeps the visibility LoadData gave it.
                if (_activePoints.ContainsKey("SETPOINTADJUSTSENSOR"))
                    OfSetpointAdjust.Visibility = int.Parse(_deviceDataService.GetMultistatePV(_activePoints["SETPOINTADJUSTSENSOR"].ToString())) != 0;

                if (_activePoints.ContainsKey("SYSTEMMODEROOMSENSOR"))
                    OfRSSystemMode.Visibility = int.Parse(_deviceDataService.GetMultistatePV(_activePoints["SYSTEMMODEROOMSENSOR"].ToString())) != 0;

                if (_activePoints.ContainsKey("FANSPDROOMSENSOR"))
                    OfRSFanSpeed.Visibility = int.Parse(_deviceDataService.GetMultistatePV(_activePoints["FANSPDROOMSENSOR"].ToString())) != 0;

                // Each of these offsets shows only when its sensor object exists and its present
                // value is not zero. The "0" placeholders from LoadData therefore hide their
                // offsets.
                OfSpaceTemp.Visibility = (SpaceTempSensInst != null) && (int.Parse(SpaceTempSensInst.PresentValue) != 0);
                OfHumidityIndoor.Visibility = (IndoorHumSensInst != null) && (int.Parse(IndoorHumSensInst.PresentValue) != 0);
                OfHumidityOutdoor.Visibility = (OutdoorHumSensInst != null) && (int.Parse(OutdoorHumSensInst.PresentValue) != 0);
                OfRAT.Visibility = (RATSensInst != null) && (int.Parse(RATSensInst.PresentValue) != 0);
                OfOAT.Visibility = (OATSensInst != null) && (int.Parse(OATSensInst.PresentValue) != 0);
                // Example: CfgAi10 = 1 and EWTSensInst = 2 shows the offset. CfgAi10 = 2 and
                // CfgAi12 = 0 hides it, whatever the sensor value. The null checks short-circuit,
                // so a missing object is never parsed.
                OfEWT.Visibility = (((CfgAi10 != null && ((int.Parse(CfgAi10.PresentValue) == 1)))
                    || (CfgAi12 != null && ((int.Parse(CfgAi12.PresentValue) == 1)))) && (EWTSensInst != null && (int.Parse(EWTSensInst.PresentValue) != 0)));
                // Same pattern with input value 2. The indoor coil offset below uses value 3, and
                // either analog input matching is enough in each case.
                OfOutdoorCoilTemp.Visibility = (((CfgAi10 != null && ((int.Parse(CfgAi10.PresentValue) == 2)))
                    || (CfgAi12 != null && ((int.Parse(CfgAi12.PresentValue) == 2)))) && (OutdoorCoilTempSensInst != null) && (int.Parse(OutdoorCoilTempSensInst.PresentValue) != 0));
                // INDOOR COIL TEMP IS CONFIGURED USING AI10 OR AI12.
                OfIndoorCoilTemp.Visibility = (((CfgAi10 != null && ((int.Parse(CfgAi10.PresentValue) == 3)) 
                    || (CfgAi12 != null && ((int.Parse(CfgAi12.PresentValue) == 3)))) && (IndoorCoilTempSensInst != null) && (int.Parse(IndoorCoilTempSensInst.PresentValue) != 0)));
                OfLWT.Visibility = (LWTSensInst != null) && (int.Parse(LWTSensInst.PresentValue) != 0);
                OfCondensateOverflow.Visibility = (CondOverflowSensInst != null) && (int.Parse(CondOverflowSensInst.PresentValue) != 0);
                // Shows only when CfgAi14 is 1 and the CO2 sensor value is not zero. For example,
                // CfgAi14 = 2 hides it even when CO2SensInst is 1.
                OfCO2.Visibility = ((CfgAi14 != null && (int.Parse(CfgAi14.PresentValue) == 1) && ((CfgAi14 != null) && (int.Parse(CfgAi14.PresentValue) == 1))) && (CO2SensInst != null) && (int.Parse(CO2SensInst.PresentValue) != 0));
                // Shows only when CfgAi14 is 2 and the reset volts sensor value is not zero.
                OfResetVolts.Visibility = ((CfgAi14 != null && (int.Parse(CfgAi14.PresentValue) == 2)) || ((CfgAi14 != null) && (int.Parse(CfgAi14.PresentValue) == 2))) && (ResetVoltsInst != null) && (int.Parse(ResetVoltsInst.PresentValue) != 0);

            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Disposes when close/change tab of this screen.
        /// If changes have been made, ask to save prior to leaving screen.
        /// </summary>
        public void Dispose()
        {
            // Polling stops and the handlers are removed first, so no tick or event reaches this
            // instance while it is being torn down.
            pollingTimer?.Stop();
            // These four unsubscriptions match the subscriptions made in the constructor.
            _eventAggregator.GetEvent<DeviceVerified>().Unsubscribe(OnConnected);
            _eventAggregator.GetEvent<PortSelectedEvent>().Unsubscribe(OnSelectedPortChanged);
            _eventAggregator.GetEvent<ReadDone>().Unsubscribe(OnReadDone);
            _eventAggregator.GetEvent<DisconnectEvent>().Unsubscribe(OnDisconnected);

            // The prompt appears only when unsaved changes exist. On Yes, the offsets are written
            // on the thread pool without awaiting, passing SAVEPARAMETERS' stored value when it is
            // active and null otherwise. Because OnReadDone has already been unsubscribed, this
            // instance receives no completion for that write.
            if (HasChanges && _messageDialogService.ShowYesNoDialog("Changes have been made.  Do you wish to save the changes?" + Environment.NewLine,
                "Save Changes", MessageIcon.Question) == MessageDialogResult.Yes)
                _ = Task.Run(() => _usbSerialComms.WriteNumericValueAsync(_gidPointsToWrite.ToArray(), GetType().Name, true, _activePoints.ContainsKey("SAVEPARAMETERS") ? _activePoints["SAVEPARAMETERS"] : null));

            //Reset count everytime Disposing.
            _count = 0;
            // Cleared while _viewLoaded is still true, so the setter actually stores false;
            // reversing these two lines would leave the flag set.
            HasChanges = false;
            _viewLoaded = false;

            // Removes the value-change handlers added in OnReadDone.
            UnsubscribeValueChanged(_analogObjList);
            // Disposes the status view model created in the constructor.
            Dashboard.Dispose();
        }

        #endregion
    }
}
