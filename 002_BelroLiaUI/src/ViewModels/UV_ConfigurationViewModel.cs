/*
 * Edits and saves a unit's configuration points over a USB serial link. The constructor registers
 * the configuration and shutdown point names. It binds each configuration point to the shared
 * analog or multistate object from the device data service, or to a hidden fallback object. It
 * starts a read when a connected device is in application state, and the first ReadDone tagged
 * with this class's name turns on change tracking. Saving confirms with the user and, if the unit
 * is running, shuts it down and polls its state for up to 600 seconds. It then writes all
 * configuration points and restores the keypad command or clears the shutdown override.
 */
using Prism.Commands;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;
using System.Windows.Input;
using BelroLia.Model.DataObjects;
using BelroLia.UI.Communications.Serial.UsbSerial;
using BelroLia.UI.DataServices;
using BelroLia.UI.Event;
using BelroLia.UI.UtilityFunctions;
using BelroLia.UI.Views.Services;
using System.Linq;

namespace BelroLia.UI.ViewModels
{
    /// <summary>
    /// Dispose is the only place the six event-aggregator subscriptions taken in the constructor
    /// are released, and it also disposes the Dashboard status model created here. While an
    /// instance is not disposed, it keeps reacting to device events even after its view is gone.
    /// </summary>
    public class UV_ConfigurationViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        /// Serial transport, also handed to Dashboard. Every device read and write in this class
        /// goes through it and is tagged with GetType().Name, which is how OnReadDone and
        /// OnWriteDone recognise their own completions.
        /// </summary>
        private UsbSerialComms _usbSerialComms;

        /// <summary>
        /// Point names read at start-up, on DeviceVerified and on Refresh, and written in bulk by
        /// SaveParameters. Each entry has a matching ContainsKey lookup in LoadObjectData, and that
        /// key must keep exactly the same spelling, including odd ones such as INDOORFANSELELECT,
        /// or the bound property stays on its hidden fallback object.
        /// </summary>
        private readonly List<string> _writePoints = new List<string>()
        { "COMPTYPESELECT", "VALVETYPESELECT", "WATERPIPESSP", "FBDAMPERENABLE", "ELECTRICALHEATINGSTAGESSP",
          "FANCYCLING", "SPLITSYSTEMSELECT", "ENTHALPYSELECT", "INDOORFANRESETSELECT", "TRENDRATE",
          "ANALOGIN10CFG", "ANALOGIN12CFG", "ANALOGIN14CFG", "BI1_CONFIGURATION", "BI2_CONFIGURATION",
          "BI3_CONFIGURATION", "BI4_CONFIGURATION", "BI5_CONFIGURATION", "BI6_CONFIGURATION",
          "BI7_CONFIGURATION", "BI8_CONFIGURATION", "BO1_CONFIG", "BO2_CONFIG", "BO3_CONFIG", "BO4_CONFIG",
          "BO5_CONFIG", "BO6_CONFIG", "BO7_CONFIG", "BO8_CONFIG", "BO9_CONFIG", "BO10_CONFIG", "BO11_CONFIG",
          "BO12_CONFIG", "BO13_CONFIG", "BO14_CONFIG", "OADAMPERMINVOLTS", "OADAMPERMAXVOLTS",
          "FBDAMPERMINVOLTS", "FBDAMPERMAXVOLTS", "COOLINGVALVECLOSEVOLTS", "COOLINGVALVEOPENVOLTS",
          "HEATINGVALVECLOSEVOLTS", "HEATINGVALVEOPENVOLTS", "SPACETEMPSENSOR", "OATSENSOR", "LWTSENSOR",
          "CONDENSATEOVERFLOWSENSOR", "IAHSENSOR", "OAHSENSOR", "RATSENSOR", "FANONINUNOCCUPIED",
          "INDOORFANSELELECT", "FANSPEEDTRANSITIONTOLOW", "FANSPEEDTRANSITIONTOMED", "FANSPEEDTRANSITIONTOHIGH",
          "AIRTEMPERINGDIFF", "AIRTEMPERINGENABLE", "SPACECO2ENABLE",
          "CONTROLTEMPSELECT", "HEATINGEWTLOCKOUTSP", "LOWSUCTLINESP", "NETWORKDEHUMIDENABLE", "DEHUMIDTYPE",
          "SETPOINTCALCULATIONMETHOD", "REMOTESENSORSPADJUSTTYPE", "SETPOINTADJUSTSENSOR", "SYSTEMMODEROOMSENSOR",
          "FANSPDROOMSENSOR", "BI4_DIRECTIONSP", "HOTWATEREOC_DIRECTIONSP", "COLDWATEREOC_DIRECTIONSP",
          "DRAINPANHEATERDIRECTIONSP", "AUXHEATDIRECTIONSP", "FAULTOUTDIRECTIONSP", "PWMLOWFANSPDSP", "PWMMEDFANSPDSP",
          "PWMHIFANSPDSP", "SUPPLEMENTALELECTRICHEATSELECT", "EMERGENCYHEATENABLE", "EMERGENCYHEATSP", "EMERGENCYHEATSHUTDOWNENABLE",
          "NIGHTPURGETIME", "EXHAUSTFANOADAMPERPOS", "STEAMVALVE", "ALARMOUTCONFIGURATION", "MBA2LNUMOFSENSORS", "EXFANA2L"};

        /// <summary>
        /// These five names are registered in _activePoints by the constructor, but the id list
        /// returned for them is thrown away. They can therefore be looked up by name during the
        /// save sequence, yet they are never part of the bulk reads and writes done with
        /// _gidPointsToWrite.
        /// </summary>
        private List<string> _shutdownList = new List<string>()
        { "UNITSTATE", "SUBSTATE", "KEYPADUNITCMD", "SHUTDOWNOVRD", "SAVEPARAMETERS" };

        /// <summary>
        /// Integer ids returned by CreatePointList for _writePoints. The same array serves the
        /// start-up read, the OnConnected read, the Refresh read and the bulk write in
        /// SaveParameters, so adding a point to _writePoints affects all four.
        /// </summary>
        private readonly List<int> _gidPointsToWrite;
        /// <summary>
        /// False until the first ReadDone for this class arrives, and set false again on disconnect
        /// and in Dispose. While it is false the HasChanges setter ignores every assignment, so
        /// values arriving from the device during loading are not counted as user edits.
        /// </summary>
        private bool _viewLoaded;
        /// <summary>
        /// Seconds elapsed in the current shutdown wait, counted from 0 up to 600 by ShutdownUnit.
        /// It is static, so all instances of this class share one counter.
        /// </summary>
        private static int _count;
        /// <summary>
        /// Positions of named states in the States lists of the unit state and keypad command
        /// objects, resolved once in the constructor. List.IndexOf yields -1 when a name is absent,
        /// and that -1 is then used as is in the comparisons and writes of the save sequence.
        /// </summary>
        private int _offStateIndex, _offCmdIndex, _alarmOffIdx, _cmdAutoIdx;
        private bool _isBusy;
        private string _busyText;
        /// <summary>
        /// Set by SaveParameters just before the bulk write and cleared by OnWriteDone, so
        /// ResetSysCommand runs from OnWriteDone only after a save. Being static, the flag is
        /// shared by every instance of this class.
        /// </summary>
        private static bool _updateValues;
        /// <summary>
        /// Expander flags that only raise PropertyChanged; unlike the isExpanderN properties
        /// further down, they are not stored in App.ExpanderStateService.
        /// </summary>
        private bool _expander1IsExpanded;
        private bool _expander2IsExpanded;
        private bool _expander3IsExpanded;
        private bool _expander4IsExpanded;
        private bool _expander5IsExpanded;
        private bool _expander6IsExpanded;
        private bool _expander7IsExpanded;
        private bool _expander8IsExpanded;
        /// <summary>
        /// Backing fields for isExpander1 to isExpander8, seeded from App.ExpanderStateService in
        /// the constructor.
        /// </summary>
        private bool _isExpanded1;
        private bool _isExpanded2;
        private bool _isExpanded3;
        private bool _isExpanded4;
        private bool _isExpanded5;
        private bool _isExpanded6;
        private bool _isExpanded7;
        private bool _isExpanded8;

        /// <summary>
        /// Notifies only on a real change; Expander2IsExpanded to Expander8IsExpanded follow the
        /// same pattern with their own fields.
        /// </summary>
        public bool Expander1IsExpanded
        {
            get { return _expander1IsExpanded; }
            set
            {
                if (_expander1IsExpanded != value)
                {
                    _expander1IsExpanded = value;
                    OnPropertyChanged(nameof(Expander1IsExpanded));
                }
            }
        }

        public bool Expander2IsExpanded
        {
            get { return _expander2IsExpanded; }
            set
            {
                if (_expander2IsExpanded != value)
                {
                    _expander2IsExpanded = value;
                    OnPropertyChanged(nameof(Expander2IsExpanded));
                }
            }
        }

        public bool Expander3IsExpanded
        {
            get { return _expander3IsExpanded; }
            set
            {
                if (_expander3IsExpanded != value)
                {
                    _expander3IsExpanded = value;
                    OnPropertyChanged(nameof(Expander3IsExpanded));
                }
            }
        }

        public bool Expander4IsExpanded
        {
            get { return _expander4IsExpanded; }
            set
            {
                if (_expander4IsExpanded != value)
                {
                    _expander4IsExpanded = value;
                    OnPropertyChanged(nameof(Expander4IsExpanded));
                }
            }
        }

        public bool Expander5IsExpanded
        {
            get { return _expander5IsExpanded; }
            set
            {
                if (_expander5IsExpanded != value)
                {
                    _expander5IsExpanded = value;
                    OnPropertyChanged(nameof(Expander5IsExpanded));
                }
            }
        }

        public bool Expander6IsExpanded
        {
            get { return _expander6IsExpanded; }
            set
            {
                if (_expander6IsExpanded != value)
                {
                    _expander6IsExpanded = value;
                    OnPropertyChanged(nameof(Expander6IsExpanded));
                }
            }
        }

        public bool Expander7IsExpanded
        {
            get { return _expander7IsExpanded; }
            set
            {
                if (_expander7IsExpanded != value)
                {
                    _expander7IsExpanded = value;
                    OnPropertyChanged(nameof(Expander7IsExpanded));
                }
            }
        }

        public bool Expander8IsExpanded
        {
            get { return _expander8IsExpanded; }
            set
            {
                if (_expander8IsExpanded != value)
                {
                    _expander8IsExpanded = value;
                    OnPropertyChanged(nameof(Expander8IsExpanded));
                }
            }
        }

        /// <summary>
        /// Both commands are Prism DelegateCommands, which do not requery on their own. The
        /// handlers below therefore call RaiseCanExecuteChanged whenever the port, the connection
        /// or the change flag moves.
        /// </summary>
        public ICommand SaveCommand { get; private set; }
        public ICommand RefreshCommand { get; private set; }
        /// <summary>
        /// Each of these properties holds either the shared object from the device data service for
        /// its point or, when the point is not in _activePoints, a hidden fallback object built in
        /// LoadObjectData. All are assigned once in the constructor and never replaced afterwards.
        /// </summary>
        public AnalogObj BreakpointLow { get; set; }
        public AnalogObj BreakpointMed { get; set; }
        public AnalogObj BreakpointHigh { get; set; }
        public MultistateObj FanOnInUnocc { get; set; }
        public MultistateObj IndoorFanSel { get; set; }
        public MultistateObj A2LExhaust { get; set; }
        public AnalogObj PWMLow { get; set; }
        public AnalogObj PWMMed { get; set; }
        public AnalogObj PWMHigh { get; set; }
        public AnalogObj AirTemperingDiff { get; set; }
        public AnalogObj ComprHtgEWTLock { get; set; }
        public AnalogObj LowSuctLineSetpt { get; set; }
        public MultistateObj CompressorType { get; set; }
        public MultistateObj ValveType { get; set; }
        public MultistateObj Pipes { get; set; }
        public MultistateObj FBDamper { get; set; }
        public AnalogObj ElectricHeat { get; set; }
        public MultistateObj ServerClient { get; set; }
        public MultistateObj FanCycling { get; set; }
        public MultistateObj SplitSystemSel { get; set; }
        public MultistateObj OutEnthSel { get; set; }
        public MultistateObj InFanResetSelect { get; set; }
        public MultistateObj ControlTempSource { get; set; }
        public MultistateObj TrendDataRate { get; set; }
        public MultistateObj SteamValve { get; set; }
        public MultistateObj Ai10 { get; set; }
        public MultistateObj Ai12 { get; set; }
        public MultistateObj Ai14 { get; set; }
        public MultistateObj Bi1 { get; set; }
        public MultistateObj Bi2 { get; set; }
        public MultistateObj Bi3 { get; set; }
        public MultistateObj Bi4 { get; set; }
        public MultistateObj Bi5 { get; set; }
        public MultistateObj Bi6 { get; set; }
        public MultistateObj Bi7 { get; set; }
        public MultistateObj Bi8 { get; set; }
        public MultistateObj Bo1 { get; set; }
        public MultistateObj Bo2 { get; set; }
        public MultistateObj Bo3 { get; set; }
        public MultistateObj Bo4 { get; set; }
        public MultistateObj Bo5 { get; set; }
        public MultistateObj Bo6 { get; set; }
        public MultistateObj Bo7 { get; set; }
        public MultistateObj Bo8 { get; set; }
        public MultistateObj Bo9 { get; set; }
        public MultistateObj Bo10 { get; set; }
        public MultistateObj Bo11 { get; set; }
        public MultistateObj Bo12 { get; set; }
        public MultistateObj Bo13 { get; set; }
        public MultistateObj Bo14 { get; set; }
        public AnalogObj MinOADVolts { get; set; }
        public AnalogObj MaxOADVolts { get; set; }
        public AnalogObj MinFBDVolts { get; set; }
        public AnalogObj MaxFBDVolts { get; set; }
        public AnalogObj CW_ValveClosedVolts { get; set; }
        public AnalogObj CW_ValveOpenVolts { get; set; }
        public AnalogObj HW_ValveClosedVolts { get; set; }
        public AnalogObj HW_ValveOpenVolts { get; set; }
        public MultistateObj SpaceTempSens { get; set; }
        public MultistateObj OATSens { get; set; }
        public MultistateObj LWTSens { get; set; }
        public MultistateObj CondOverflowSens { get; set; }
        public MultistateObj IndoorHumSens { get; set; }
        public MultistateObj OutdoorHumSens { get; set; }
        public MultistateObj ReturnAirSens { get; set; }
        public AnalogObj A2LSens { get; set; }
        public MultistateObj DamperEnd { get; set; }
        public MultistateObj HotWaterValve { get; set; }
        public MultistateObj ColdWaterValve { get; set; }
        public MultistateObj DrainPanHeater { get; set; }
        public MultistateObj AuxHeatPolarity { get; set; }
        public MultistateObj AlarmOutput { get; set; }
        public MultistateObj AirTemperingEnable { get; set; }
        public MultistateObj SpaceCO2Enable { get; set; }
        public MultistateObj DehumidEnable { get; set; }
        public MultistateObj DehumidType { get; set; }
        public MultistateObj SetptMethod { get; set; }
        public MultistateObj RemoteSetpointAdjTyp { get; set; }
        public MultistateObj RemoteSetpointAdj { get; set; }
        public MultistateObj RemoteSystemMode { get; set; }
        public MultistateObj RemoteFanSpeed { get; set; }
        public MultistateObj ElectricHeatSupplementSel { get; set; }
        public MultistateObj EmergencyHeatEn { get; set; }
        public AnalogObj EmergencyHeatSp { get; set; }
        public MultistateObj EmergencyHtShutdownEn { get; set; }
        public AnalogObj NightPurgeTime { get; set; }
        public AnalogObj ExhFanDamperStartPos { get; set; }
        public MultistateObj AlarmOutConfiguration { get; set; }

        /// <summary>
        /// Overrides the base flag so that changes are accepted only once the view has loaded. When
        /// the value really changes, PropertyChanged is raised and the new state is published as
        /// ConfigHasChangesEvent. SaveCommand is requeried on every assignment, even an ignored
        /// one. Example: during the start-up read _viewLoaded is false, so HasChanges = true is
        /// dropped and the flag stays false.
        /// </summary>
        public override bool HasChanges
        {
            get
            {
                return _hasChanges;
            }
            set
            {
                // Both conditions must hold: an equal value does nothing, and any value is
                // discarded while the view is not loaded.
                if (_hasChanges != value && _viewLoaded)
                {
                    _hasChanges = value;
                    OnPropertyChanged(nameof(HasChanges));

                    _eventAggregator.GetEvent<ConfigHasChangesEvent>().Publish(new ConfigHasChangesEventArgs() { HasChanges = _hasChanges });
                }

                ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
            }
        }

        public bool SaveToEEPROM { get; set; }
        /// <summary>
        /// Null until a port is known. Every can-execute check and the shutdown polling loop treat
        /// a null port as disconnected.
        /// </summary>
        public string PortNumber { get; set; }
        /// <summary>
        /// Status model built from the same services, serial port and port name. This class owns it
        /// and disposes it in Dispose.
        /// </summary>
        public IUV_StatusViewModel Dashboard { get; }

        /// <summary>
        /// Set true and false around the shutdown-and-save sequence in ShutdownSelected. Unlike the
        /// expander properties, it notifies on every set, even when the value is unchanged.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        /// <summary>
        /// Progress text rebuilt once per second by ShutdownUnit while it waits for the unit to
        /// stop. It notifies on every assignment.
        /// </summary>
        public string BusyText
        {
            get { return _busyText; }
            set
            {
                _busyText = value;
                OnPropertyChanged(nameof(BusyText));
            }
        }

        /// <summary>
        /// Stores the new state through App.ExpanderStateService under the screen key
        /// UV_ConfigurationView before notifying, so the section reopens the same way the next time
        /// this view model is constructed. isExpander2 to isExpander8 do the same, each under its
        /// own expander key.
        /// </summary>
        public bool isExpander1
        {
            get { return _isExpanded1; }
            set
            {
                if (_isExpanded1 != value)
                {
                    _isExpanded1 = value;
                    App.ExpanderStateService.SetState("UV_ConfigurationView", "Expander1", value);
                    OnPropertyChanged(nameof(isExpander1));
                }
            }
        }

        public bool isExpander2
        {
            get { return _isExpanded2; }
            set
            {
                if (_isExpanded2 != value)
                {
                    _isExpanded2 = value;
                    App.ExpanderStateService.SetState("UV_ConfigurationView", "Expander2", value);
                    OnPropertyChanged(nameof(isExpander2));
                }
            }
        }

        public bool isExpander3
        {
            get { return _isExpanded3; }
            set
            {
                if (_isExpanded3 != value)
                {
                    _isExpanded3 = value;
                    App.ExpanderStateService.SetState("UV_ConfigurationView", "Expander3", value);
                    OnPropertyChanged(nameof(isExpander3));
                }
            }
        }

        public bool isExpander4
        {
            get { return _isExpanded4; }
            set
            {
                if (_isExpanded4 != value)
                {
                    _isExpanded4 = value;
                    App.ExpanderStateService.SetState("UV_ConfigurationView", "Expander4", value);
                    OnPropertyChanged(nameof(isExpander4));
                }
            }
        }

        public bool isExpander5
        {
            get { return _isExpanded5; }
            set
            {
                if (_isExpanded5 != value)
                {
                    _isExpanded5 = value;
                    App.ExpanderStateService.SetState("UV_ConfigurationView", "Expander5", value);
                    OnPropertyChanged(nameof(isExpander5));
                }
            }
        }

        public bool isExpander6
        {
            get { return _isExpanded6; }
            set
            {
                if (_isExpanded6 != value)
                {
                    _isExpanded6 = value;
                    App.ExpanderStateService.SetState("UV_ConfigurationView", "Expander6", value);
                    OnPropertyChanged(nameof(isExpander6));
                }
            }
        }

        public bool isExpander7
        {
            get { return _isExpanded7; }
            set
            {
                if (_isExpanded7 != value)
                {
                    _isExpanded7 = value;
                    App.ExpanderStateService.SetState("UV_ConfigurationView", "Expander7", value);
                    OnPropertyChanged(nameof(isExpander7));
                }
            }
        }

        public bool isExpander8
        {
            get { return _isExpanded8; }
            set
            {
                if (_isExpanded8 != value)
                {
                    _isExpanded8 = value;
                    App.ExpanderStateService.SetState("UV_ConfigurationView", "Expander8", value);
                    OnPropertyChanged(nameof(isExpander8));
                }
            }
        }

        /// <summary>
        /// Order matters here. Subscriptions are taken before any read starts, so the first
        /// ReadDone cannot be missed. The point lists must exist before LoadObjectData looks names
        /// up in _activePoints. The state indexes are resolved before any save can run. The
        /// start-up read only begins when a port is set, connected and the device reports
        /// DeviceState.Application; otherwise loading waits for a DeviceVerified event.
        /// </summary>
        public UV_ConfigurationViewModel(IDeviceDataService deviceDataService, ISerialCommsDataService serialCommsDataService, IMessageDialogService messageDialogService, IEventAggregator eventAggregator, UsbSerialComms serialPort, string portNumber) :
            base(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator)
        {
            _usbSerialComms = serialPort;
            PortNumber = portNumber;

            // Records this class's type name as the current screen in the shared Utilities state.
            Utilities.CurrentScreen = GetType().Name;

            // Stored states are written straight into the backing fields rather than through the
            // isExpanderN setters, so loading neither writes back to the service nor raises
            // PropertyChanged.
            string screen = "UV_ConfigurationView";
            _isExpanded1 = App.ExpanderStateService.GetState(screen, "Expander1");
            _isExpanded2 = App.ExpanderStateService.GetState(screen, "Expander2");
            _isExpanded3 = App.ExpanderStateService.GetState(screen, "Expander3");
            _isExpanded4 = App.ExpanderStateService.GetState(screen, "Expander4");
            _isExpanded5 = App.ExpanderStateService.GetState(screen, "Expander5");
            _isExpanded6 = App.ExpanderStateService.GetState(screen, "Expander6");
            _isExpanded7 = App.ExpanderStateService.GetState(screen, "Expander7");
            _isExpanded8 = App.ExpanderStateService.GetState(screen, "Expander8");

            // Each of these six subscriptions has a matching Unsubscribe in Dispose; a new
            // subscription added here needs one there as well.
            _eventAggregator.GetEvent<DeviceVerified>().Subscribe(OnConnected);
            _eventAggregator.GetEvent<PortSelectedEvent>().Subscribe(OnSelectedPortChanged);
            _eventAggregator.GetEvent<ReadDone>().Subscribe(OnReadDone);
            _eventAggregator.GetEvent<DisconnectEvent>().Subscribe(OnDisconnected);
            _eventAggregator.GetEvent<WriteDone>().Subscribe(OnWriteDone);
            _eventAggregator.GetEvent<ShutdownMsgResult>().Subscribe(OnShutdownMsgResult);

            // Both calls take _activePoints by reference, and every later name lookup in this
            // class goes through it. Only the ids returned for _writePoints are kept.
            _gidPointsToWrite = CreatePointList(_writePoints, ref _activePoints);
            CreatePointList(_shutdownList, ref _activePoints);

            // The can-execute delegates run whenever RaiseCanExecuteChanged is called.
            // OnSaveCanExecute also recomputes HasErrors as a side effect of being queried.
            SaveCommand = new DelegateCommand(OnSaveExecute, OnSaveCanExecute);
            RefreshCommand = new DelegateCommand(OnRefreshExecute, OnRefreshCanExecute);

            // LoadObjectData must run first: SetObjectReadWriteVisibility receives the analog and
            // multistate lists it fills, and hidden fallback objects are not in those lists.
            LoadObjectData();
            SetObjectReadWriteVisibility(CurrentUser, _analogObjList, _multistateObjList, null);
            InitialLoadCheck("Configuration");

            // These lookups use GidData directly rather than _activePoints, so they run even when
            // the points are not registered as active. Example: if the unit state list were Off,
            // Running, Off Alarm, _offStateIndex would be 0 and _alarmOffIdx 2.
            _offStateIndex = _deviceDataService.GetMultistateObj(GidData.GetGid("UNITSTATE").ToString()).States.IndexOf("Off");
            _offCmdIndex = _deviceDataService.GetMultistateObj(GidData.GetGid("KEYPADUNITCMD").ToString()).States.IndexOf("Off");
            _alarmOffIdx = _deviceDataService.GetMultistateObj(GidData.GetGid("UNITSTATE").ToString()).States.IndexOf("Off Alarm");
            _cmdAutoIdx = _deviceDataService.GetMultistateObj(GidData.GetGid("KEYPADUNITCMD").ToString()).States.IndexOf("Auto");

            // Created after the local setup so that both view models share the same services and
            // serial port.
            Dashboard = new UV_StatusViewModel(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator, serialPort, portNumber);

            // The read runs on a thread-pool task and is not awaited, so the constructor returns
            // before any values arrive. Completion comes back through ReadDone, which OnReadDone
            // matches against this class's name. The false argument matches the OnConnected read,
            // while Refresh passes true.
            if (PortNumber != null && _commsDataService.IsConnected(PortNumber) && _deviceDataService.GetDeviceState() == DeviceState.Application)
            {
                Task.Run(() =>
                        _usbSerialComms.ReadNumericValueAsync(_gidPointsToWrite.ToArray(), false, GetType().Name)
                    );
            }
        }

        /// <summary>
        /// Binds every configuration property to its device object. For a name found in
        /// _activePoints, the shared object is fetched by its id and added to _analogObjList or
        /// _multistateObjList; those lists drive visibility, change tracking and the analog error
        /// scan in OnSaveCanExecute. Otherwise a hidden fallback object with PresentValue "0" is
        /// built, so bindings never see null. Analog points come first, then multistate points, and
        /// list order follows block order.
        /// </summary>
        private void LoadObjectData()
        {
            try
            {
                // Pattern for analog points: the fallback object has empty units and Visibility
                // false. It is not added to _analogObjList, so it is never validated or tracked.
                if (_activePoints.ContainsKey("ELECTRICALHEATINGSTAGESSP"))
                {
                    ElectricHeat = _deviceDataService.GetAnalogObj(_activePoints["ELECTRICALHEATINGSTAGESSP"].ToString());
                    _analogObjList.Add(ElectricHeat);
                }
                else
                {
                    ElectricHeat = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                // The outdoor-air and FBD damper minimum and maximum volts are four independent
                // points; no ordering between a minimum and its maximum is checked in this class.
                if (_activePoints.ContainsKey("OADAMPERMINVOLTS"))
                {
                    MinOADVolts = _deviceDataService.GetAnalogObj(_activePoints["OADAMPERMINVOLTS"].ToString());
                    _analogObjList.Add(MinOADVolts);
                }
                else
                {
                    MinOADVolts = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("OADAMPERMAXVOLTS"))
                {
                    MaxOADVolts = _deviceDataService.GetAnalogObj(_activePoints["OADAMPERMAXVOLTS"].ToString());
                    _analogObjList.Add(MaxOADVolts);
                }
                else
                {
                    MaxOADVolts = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("FBDAMPERMINVOLTS"))
                {
                    MinFBDVolts = _deviceDataService.GetAnalogObj(_activePoints["FBDAMPERMINVOLTS"].ToString());
                    _analogObjList.Add(MinFBDVolts);
                }
                else
                {
                    MinFBDVolts = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("FBDAMPERMAXVOLTS"))
                {
                    MaxFBDVolts = _deviceDataService.GetAnalogObj(_activePoints["FBDAMPERMAXVOLTS"].ToString());
                    _analogObjList.Add(MaxFBDVolts);
                }
                else
                {
                    MaxFBDVolts = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("COOLINGVALVECLOSEVOLTS"))
                {
                    CW_ValveClosedVolts = _deviceDataService.GetAnalogObj(_activePoints["COOLINGVALVECLOSEVOLTS"].ToString());
                    _analogObjList.Add(CW_ValveClosedVolts);
                }
                else
                {
                    CW_ValveClosedVolts = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("COOLINGVALVEOPENVOLTS"))
                {
                    CW_ValveOpenVolts = _deviceDataService.GetAnalogObj(_activePoints["COOLINGVALVEOPENVOLTS"].ToString());
                    _analogObjList.Add(CW_ValveOpenVolts);
                }
                else
                {
                    CW_ValveOpenVolts = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HEATINGVALVECLOSEVOLTS"))
                {
                    HW_ValveClosedVolts = _deviceDataService.GetAnalogObj(_activePoints["HEATINGVALVECLOSEVOLTS"].ToString());
                    _analogObjList.Add(HW_ValveClosedVolts);
                }
                else
                {
                    HW_ValveClosedVolts = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HEATINGVALVEOPENVOLTS"))
                {
                    HW_ValveOpenVolts = _deviceDataService.GetAnalogObj(_activePoints["HEATINGVALVEOPENVOLTS"].ToString());
                    _analogObjList.Add(HW_ValveOpenVolts);
                }
                else
                {
                    HW_ValveOpenVolts = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                // The three FANSPEEDTRANSITION points are fetched independently; this class does
                // not check their order against each other.
                if (_activePoints.ContainsKey("FANSPEEDTRANSITIONTOLOW"))
                {
                    BreakpointLow = _deviceDataService.GetAnalogObj(_activePoints["FANSPEEDTRANSITIONTOLOW"].ToString());
                    _analogObjList.Add(BreakpointLow);
                }
                else
                {
                    BreakpointLow = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("FANSPEEDTRANSITIONTOMED"))
                {
                    BreakpointMed = _deviceDataService.GetAnalogObj(_activePoints["FANSPEEDTRANSITIONTOMED"].ToString());
                    _analogObjList.Add(BreakpointMed);
                }
                else
                {
                    BreakpointMed = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("FANSPEEDTRANSITIONTOHIGH"))
                {
                    BreakpointHigh = _deviceDataService.GetAnalogObj(_activePoints["FANSPEEDTRANSITIONTOHIGH"].ToString());
                    _analogObjList.Add(BreakpointHigh);
                }
                else
                {
                    BreakpointHigh = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("AIRTEMPERINGDIFF"))
                {
                    AirTemperingDiff = _deviceDataService.GetAnalogObj(_activePoints["AIRTEMPERINGDIFF"].ToString());
                    _analogObjList.Add(AirTemperingDiff);
                }
                else
                {
                    AirTemperingDiff = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HEATINGEWTLOCKOUTSP"))
                {
                    ComprHtgEWTLock = _deviceDataService.GetAnalogObj(_activePoints["HEATINGEWTLOCKOUTSP"].ToString());
                    _analogObjList.Add(ComprHtgEWTLock);
                }
                else
                {
                    ComprHtgEWTLock = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("LOWSUCTLINESP"))
                {
                    LowSuctLineSetpt = _deviceDataService.GetAnalogObj(_activePoints["LOWSUCTLINESP"].ToString());
                    _analogObjList.Add(LowSuctLineSetpt);
                }
                else
                {
                    LowSuctLineSetpt = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                // The three PWM speed points follow the same analog pattern and, like the
                // breakpoints, are not compared with each other here.
                if (_activePoints.ContainsKey("PWMLOWFANSPDSP"))
                {
                    PWMLow = _deviceDataService.GetAnalogObj(_activePoints["PWMLOWFANSPDSP"].ToString());
                    _analogObjList.Add(PWMLow);
                }
                else
                {
                    PWMLow = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("PWMMEDFANSPDSP"))
                {
                    PWMMed = _deviceDataService.GetAnalogObj(_activePoints["PWMMEDFANSPDSP"].ToString());
                    _analogObjList.Add(PWMMed);
                }
                else
                {
                    PWMMed = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("PWMHIFANSPDSP"))
                {
                    PWMHigh = _deviceDataService.GetAnalogObj(_activePoints["PWMHIFANSPDSP"].ToString());
                    _analogObjList.Add(PWMHigh);
                }
                else
                {
                    PWMHigh = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("EMERGENCYHEATSP"))
                {
                    EmergencyHeatSp = _deviceDataService.GetAnalogObj(_activePoints["EMERGENCYHEATSP"].ToString());
                    _analogObjList.Add(EmergencyHeatSp);
                }
                else
                {
                    EmergencyHeatSp = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("NIGHTPURGETIME"))
                {
                    NightPurgeTime = _deviceDataService.GetAnalogObj(_activePoints["NIGHTPURGETIME"].ToString());
                    _analogObjList.Add(NightPurgeTime);
                }
                else
                {
                    NightPurgeTime = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("EXHAUSTFANOADAMPERPOS"))
                {
                    ExhFanDamperStartPos = _deviceDataService.GetAnalogObj(_activePoints["EXHAUSTFANOADAMPERPOS"].ToString());
                    _analogObjList.Add(ExhFanDamperStartPos);
                }
                else
                {
                    ExhFanDamperStartPos = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                // MBA2LNUMOFSENSORS is loaded with GetAnalogObj, so A2LSens takes part in the
                // analog HasError scan in OnSaveCanExecute.
                if (_activePoints.ContainsKey("MBA2LNUMOFSENSORS"))
                {
                    A2LSens = _deviceDataService.GetAnalogObj(_activePoints["MBA2LNUMOFSENSORS"].ToString());
                    _analogObjList.Add(A2LSens);
                }
                else
                {
                    A2LSens = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                // Pattern for multistate points: the fallback object's States list holds a single
                // "---" entry, so a bound selector has exactly one item at index 0, matching its
                // PresentValue of "0".
                if (_activePoints.ContainsKey("COMPTYPESELECT"))
                {
                    CompressorType = _deviceDataService.GetMultistateObj(_activePoints["COMPTYPESELECT"].ToString());
                    _multistateObjList.Add(CompressorType);
                }
                else
                {
                    CompressorType = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("VALVETYPESELECT"))
                {
                    ValveType = _deviceDataService.GetMultistateObj(_activePoints["VALVETYPESELECT"].ToString());
                    _multistateObjList.Add(ValveType);
                }
                else
                {
                    ValveType = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("WATERPIPESSP"))
                {
                    Pipes = _deviceDataService.GetMultistateObj(_activePoints["WATERPIPESSP"].ToString());
                    _multistateObjList.Add(Pipes);
                }
                else
                {
                    Pipes = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("FBDAMPERENABLE"))
                {
                    FBDamper = _deviceDataService.GetMultistateObj(_activePoints["FBDAMPERENABLE"].ToString());
                    _multistateObjList.Add(FBDamper);
                }
                else
                {
                    FBDamper = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("FANCYCLING"))
                {
                    FanCycling = _deviceDataService.GetMultistateObj(_activePoints["FANCYCLING"].ToString());
                    _multistateObjList.Add(FanCycling);
                }
                else
                {
                    FanCycling = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("SPLITSYSTEMSELECT"))
                {
                    SplitSystemSel = _deviceDataService.GetMultistateObj(_activePoints["SPLITSYSTEMSELECT"].ToString());
                    _multistateObjList.Add(SplitSystemSel);
                }
                else
                {
                    SplitSystemSel = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("ENTHALPYSELECT"))
                {
                    OutEnthSel = _deviceDataService.GetMultistateObj(_activePoints["ENTHALPYSELECT"].ToString());
                    _multistateObjList.Add(OutEnthSel);
                }
                else
                {
                    OutEnthSel = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("INDOORFANRESETSELECT"))
                {
                    InFanResetSelect = _deviceDataService.GetMultistateObj(_activePoints["INDOORFANRESETSELECT"].ToString());
                    _multistateObjList.Add(InFanResetSelect);
                }
                else
                {
                    InFanResetSelect = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("TRENDRATE"))
                {
                    TrendDataRate = _deviceDataService.GetMultistateObj(_activePoints["TRENDRATE"].ToString());
                    _multistateObjList.Add(TrendDataRate);
                }
                else
                {
                    TrendDataRate = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                // Ai10, Ai12 and Ai14 come from GetMultistateObj, so they are configuration
                // selectors in _multistateObjList and are not part of the analog error scan.
                if (_activePoints.ContainsKey("ANALOGIN10CFG"))
                {
                    Ai10 = _deviceDataService.GetMultistateObj(_activePoints["ANALOGIN10CFG"].ToString());
                    _multistateObjList.Add(Ai10);
                }
                else
                {
                    Ai10 = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("ANALOGIN12CFG"))
                {
                    Ai12 = _deviceDataService.GetMultistateObj(_activePoints["ANALOGIN12CFG"].ToString());
                    _multistateObjList.Add(Ai12);
                }
                else
                {
                    Ai12 = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("ANALOGIN14CFG"))
                {
                    Ai14 = _deviceDataService.GetMultistateObj(_activePoints["ANALOGIN14CFG"].ToString());
                    _multistateObjList.Add(Ai14);
                }
                else
                {
                    Ai14 = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                // The binary input keys use the _CONFIGURATION suffix, while the binary output
                // keys below use _CONFIG. Each key must match its _writePoints entry character for
                // character.
                if (_activePoints.ContainsKey("BI1_CONFIGURATION"))
                {
                    Bi1 = _deviceDataService.GetMultistateObj(_activePoints["BI1_CONFIGURATION"].ToString());
                    _multistateObjList.Add(Bi1);
                }
                else
                {
                    Bi1 = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("BI2_CONFIGURATION"))
                {
                    Bi2 = _deviceDataService.GetMultistateObj(_activePoints["BI2_CONFIGURATION"].ToString());
                    _multistateObjList.Add(Bi2);
                }
                else
                {
                    Bi2 = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("BI3_CONFIGURATION"))
                {
                    Bi3 = _deviceDataService.GetMultistateObj(_activePoints["BI3_CONFIGURATION"].ToString());
                    _multistateObjList.Add(Bi3);
                }
                else
                {
                    Bi3 = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("BI4_CONFIGURATION"))
                {
                    Bi4 = _deviceDataService.GetMultistateObj(_activePoints["BI4_CONFIGURATION"].ToString());
                    _multistateObjList.Add(Bi4);
                }
                else
                {
                    Bi4 = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("BI5_CONFIGURATION"))
                {
                    Bi5 = _deviceDataService.GetMultistateObj(_activePoints["BI5_CONFIGURATION"].ToString());
                    _multistateObjList.Add(Bi5);
                }
                else
                {
                    Bi5 = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("BI6_CONFIGURATION"))
                {
                    Bi6 = _deviceDataService.GetMultistateObj(_activePoints["BI6_CONFIGURATION"].ToString());
                    _multistateObjList.Add(Bi6);
                }
                else
                {
                    Bi6 = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("BI7_CONFIGURATION"))
                {
                    Bi7 = _deviceDataService.GetMultistateObj(_activePoints["BI7_CONFIGURATION"].ToString());
                    _multistateObjList.Add(Bi7);
                }
                else
                {
                    Bi7 = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("BI8_CONFIGURATION"))
                {
                    Bi8 = _deviceDataService.GetMultistateObj(_activePoints["BI8_CONFIGURATION"].ToString());
                    _multistateObjList.Add(Bi8);
                }
                else
                {
                    Bi8 = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                // Bo1 to Bo14 are keyed BO1_CONFIG to BO14_CONFIG; a key added or removed here
                // needs the same change in _writePoints.
                if (_activePoints.ContainsKey("BO1_CONFIG"))
                {
                    Bo1 = _deviceDataService.GetMultistateObj(_activePoints["BO1_CONFIG"].ToString());
                    _multistateObjList.Add(Bo1);
                }
                else
                {
                    Bo1 = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("BO2_CONFIG"))
                {
                    Bo2 = _deviceDataService.GetMultistateObj(_activePoints["BO2_CONFIG"].ToString());
                    _multistateObjList.Add(Bo2);
                }
                else
                {
                    Bo2 = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("BO3_CONFIG"))
                {
                    Bo3 = _deviceDataService.GetMultistateObj(_activePoints["BO3_CONFIG"].ToString());
                    _multistateObjList.Add(Bo3);
                }
                else
                {
                    Bo3 = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("BO4_CONFIG"))
                {
                    Bo4 = _deviceDataService.GetMultistateObj(_activePoints["BO4_CONFIG"].ToString());
                    _multistateObjList.Add(Bo4);
                }
                else
                {
                    Bo4 = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("BO5_CONFIG"))
                {
                    Bo5 = _deviceDataService.GetMultistateObj(_activePoints["BO5_CONFIG"].ToString());
                    _multistateObjList.Add(Bo5);
                }
                else
                {
                    Bo5 = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("BO6_CONFIG"))
                {
                    Bo6 = _deviceDataService.GetMultistateObj(_activePoints["BO6_CONFIG"].ToString());
                    _multistateObjList.Add(Bo6);
                }
                else
                {
                    Bo6 = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("BO7_CONFIG"))
                {
                    Bo7 = _deviceDataService.GetMultistateObj(_activePoints["BO7_CONFIG"].ToString());
                    _multistateObjList.Add(Bo7);
                }
                else
                {
                    Bo7 = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("BO8_CONFIG"))
                {
                    Bo8 = _deviceDataService.GetMultistateObj(_activePoints["BO8_CONFIG"].ToString());
                    _multistateObjList.Add(Bo8);
                }
                else
                {
                    Bo8 = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("BO9_CONFIG"))
                {
                    Bo9 = _deviceDataService.GetMultistateObj(_activePoints["BO9_CONFIG"].ToString());
                    _multistateObjList.Add(Bo9);
                }
                else
                {
                    Bo9 = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("BO10_CONFIG"))
                {
                    Bo10 = _deviceDataService.GetMultistateObj(_activePoints["BO10_CONFIG"].ToString());
                    _multistateObjList.Add(Bo10);
                }
                else
                {
                    Bo10 = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("BO11_CONFIG"))
                {
                    Bo11 = _deviceDataService.GetMultistateObj(_activePoints["BO11_CONFIG"].ToString());
                    _multistateObjList.Add(Bo11);
                }
                else
                {
                    Bo11 = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("BO12_CONFIG"))
                {
                    Bo12 = _deviceDataService.GetMultistateObj(_activePoints["BO12_CONFIG"].ToString());
                    _multistateObjList.Add(Bo12);
                }
                else
                {
                    Bo12 = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("BO13_CONFIG"))
                {
                    Bo13 = _deviceDataService.GetMultistateObj(_activePoints["BO13_CONFIG"].ToString());
                    _multistateObjList.Add(Bo13);
                }
                else
                {
                    Bo13 = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("BO14_CONFIG"))
                {
                    Bo14 = _deviceDataService.GetMultistateObj(_activePoints["BO14_CONFIG"].ToString());
                    _multistateObjList.Add(Bo14);
                }
                else
                {
                    Bo14 = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                // The sensor selection points from SPACETEMPSENSOR to RATSENSOR are all multistate
                // and are handled identically.
                if (_activePoints.ContainsKey("SPACETEMPSENSOR"))
                {
                    SpaceTempSens = _deviceDataService.GetMultistateObj(_activePoints["SPACETEMPSENSOR"].ToString());
                    _multistateObjList.Add(SpaceTempSens);
                }
                else
                {
                    SpaceTempSens = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("OATSENSOR"))
                {
                    OATSens = _deviceDataService.GetMultistateObj(_activePoints["OATSENSOR"].ToString());
                    _multistateObjList.Add(OATSens);
                }
                else
                {
                    OATSens = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("LWTSENSOR"))
                {
                    LWTSens = _deviceDataService.GetMultistateObj(_activePoints["LWTSENSOR"].ToString());
                    _multistateObjList.Add(LWTSens);
                }
                else
                {
                    LWTSens = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("CONDENSATEOVERFLOWSENSOR"))
                {
                    CondOverflowSens = _deviceDataService.GetMultistateObj(_activePoints["CONDENSATEOVERFLOWSENSOR"].ToString());
                    _multistateObjList.Add(CondOverflowSens);
                }
                else
                {
                    CondOverflowSens = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("IAHSENSOR"))
                {
                    IndoorHumSens = _deviceDataService.GetMultistateObj(_activePoints["IAHSENSOR"].ToString());
                    _multistateObjList.Add(IndoorHumSens);
                }
                else
                {
                    IndoorHumSens = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("OAHSENSOR"))
                {
                    OutdoorHumSens = _deviceDataService.GetMultistateObj(_activePoints["OAHSENSOR"].ToString());
                    _multistateObjList.Add(OutdoorHumSens);
                }
                else
                {
                    OutdoorHumSens = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("RATSENSOR"))
                {
                    ReturnAirSens = _deviceDataService.GetMultistateObj(_activePoints["RATSENSOR"].ToString());
                    _multistateObjList.Add(ReturnAirSens);
                }
                else
                {
                    ReturnAirSens = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("FANONINUNOCCUPIED"))
                {
                    FanOnInUnocc = _deviceDataService.GetMultistateObj(_activePoints["FANONINUNOCCUPIED"].ToString());
                    _multistateObjList.Add(FanOnInUnocc);
                }
                else
                {
                    FanOnInUnocc = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                // The key must stay identical to the INDOORFANSELELECT entry in _writePoints;
                // changing only one leaves IndoorFanSel on its hidden fallback object.
                if (_activePoints.ContainsKey("INDOORFANSELELECT"))
                {
                    IndoorFanSel = _deviceDataService.GetMultistateObj(_activePoints["INDOORFANSELELECT"].ToString());
                    _multistateObjList.Add(IndoorFanSel);
                }
                else
                {
                    IndoorFanSel = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("AIRTEMPERINGENABLE"))
                {
                    AirTemperingEnable = _deviceDataService.GetMultistateObj(_activePoints["AIRTEMPERINGENABLE"].ToString());
                    _multistateObjList.Add(AirTemperingEnable);
                }
                else
                {
                    AirTemperingEnable = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("SPACECO2ENABLE"))
                {
                    SpaceCO2Enable = _deviceDataService.GetMultistateObj(_activePoints["SPACECO2ENABLE"].ToString());
                    _multistateObjList.Add(SpaceCO2Enable);
                }
                else
                {
                    SpaceCO2Enable = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("CONTROLTEMPSELECT"))
                {
                    ControlTempSource = _deviceDataService.GetMultistateObj(_activePoints["CONTROLTEMPSELECT"].ToString());
                    _multistateObjList.Add(ControlTempSource);
                }
                else
                {
                    ControlTempSource = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("NETWORKDEHUMIDENABLE"))
                {
                    DehumidEnable = _deviceDataService.GetMultistateObj(_activePoints["NETWORKDEHUMIDENABLE"].ToString());
                    _multistateObjList.Add(DehumidEnable);
                }
                else
                {
                    DehumidEnable = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("DEHUMIDTYPE"))
                {
                    DehumidType = _deviceDataService.GetMultistateObj(_activePoints["DEHUMIDTYPE"].ToString());
                    _multistateObjList.Add(DehumidType);
                }
                else
                {
                    DehumidType = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("SETPOINTCALCULATIONMETHOD"))
                {
                    SetptMethod = _deviceDataService.GetMultistateObj(_activePoints["SETPOINTCALCULATIONMETHOD"].ToString());
                    _multistateObjList.Add(SetptMethod);
                }
                else
                {
                    SetptMethod = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("REMOTESENSORSPADJUSTTYPE"))
                {
                    RemoteSetpointAdjTyp = _deviceDataService.GetMultistateObj(_activePoints["REMOTESENSORSPADJUSTTYPE"].ToString());
                    _multistateObjList.Add(RemoteSetpointAdjTyp);
                }
                else
                {
                    RemoteSetpointAdjTyp = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("SETPOINTADJUSTSENSOR"))
                {
                    RemoteSetpointAdj = _deviceDataService.GetMultistateObj(_activePoints["SETPOINTADJUSTSENSOR"].ToString());
                    _multistateObjList.Add(RemoteSetpointAdj);
                }
                else
                {
                    RemoteSetpointAdj = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("SYSTEMMODEROOMSENSOR"))
                {
                    RemoteSystemMode = _deviceDataService.GetMultistateObj(_activePoints["SYSTEMMODEROOMSENSOR"].ToString());
                    _multistateObjList.Add(RemoteSystemMode);
                }
                else
                {
                    RemoteSystemMode = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("FANSPDROOMSENSOR"))
                {
                    RemoteFanSpeed = _deviceDataService.GetMultistateObj(_activePoints["FANSPDROOMSENSOR"].ToString());
                    _multistateObjList.Add(RemoteFanSpeed);
                }
                else
                {
                    RemoteFanSpeed = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                // The property names in this group do not follow their keys, for example
                // BI4_DIRECTIONSP binds to DamperEnd and FAULTOUTDIRECTIONSP to AlarmOutput, so
                // search by key when tracing a field.
                if (_activePoints.ContainsKey("BI4_DIRECTIONSP"))
                {
                    DamperEnd = _deviceDataService.GetMultistateObj(_activePoints["BI4_DIRECTIONSP"].ToString());
                    _multistateObjList.Add(DamperEnd);
                }
                else
                {
                    DamperEnd = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOTWATEREOC_DIRECTIONSP"))
                {
                    HotWaterValve = _deviceDataService.GetMultistateObj(_activePoints["HOTWATEREOC_DIRECTIONSP"].ToString());
                    _multistateObjList.Add(HotWaterValve);
                }
                else
                {
                    HotWaterValve = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("COLDWATEREOC_DIRECTIONSP"))
                {
                    ColdWaterValve = _deviceDataService.GetMultistateObj(_activePoints["COLDWATEREOC_DIRECTIONSP"].ToString());
                    _multistateObjList.Add(ColdWaterValve);
                }
                else
                {
                    ColdWaterValve = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("DRAINPANHEATERDIRECTIONSP"))
                {
                    DrainPanHeater = _deviceDataService.GetMultistateObj(_activePoints["DRAINPANHEATERDIRECTIONSP"].ToString());
                    _multistateObjList.Add(DrainPanHeater);
                }
                else
                {
                    DrainPanHeater = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("AUXHEATDIRECTIONSP"))
                {
                    AuxHeatPolarity = _deviceDataService.GetMultistateObj(_activePoints["AUXHEATDIRECTIONSP"].ToString());
                    _multistateObjList.Add(AuxHeatPolarity);
                }
                else
                {
                    AuxHeatPolarity = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("FAULTOUTDIRECTIONSP"))
                {
                    AlarmOutput = _deviceDataService.GetMultistateObj(_activePoints["FAULTOUTDIRECTIONSP"].ToString());
                    _multistateObjList.Add(AlarmOutput);
                }
                else
                {
                    AlarmOutput = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("SUPPLEMENTALELECTRICHEATSELECT"))
                {
                    ElectricHeatSupplementSel = _deviceDataService.GetMultistateObj(_activePoints["SUPPLEMENTALELECTRICHEATSELECT"].ToString());
                    _multistateObjList.Add(ElectricHeatSupplementSel);
                }
                else
                {
                    ElectricHeatSupplementSel = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("EMERGENCYHEATENABLE"))
                {
                    EmergencyHeatEn = _deviceDataService.GetMultistateObj(_activePoints["EMERGENCYHEATENABLE"].ToString());
                    _multistateObjList.Add(EmergencyHeatEn);
                }
                else
                {
                    EmergencyHeatEn = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("EMERGENCYHEATSHUTDOWNENABLE"))
                {
                    EmergencyHtShutdownEn = _deviceDataService.GetMultistateObj(_activePoints["EMERGENCYHEATSHUTDOWNENABLE"].ToString());
                    _multistateObjList.Add(EmergencyHtShutdownEn);
                }
                else
                {
                    EmergencyHtShutdownEn = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("STEAMVALVE"))
                {
                    SteamValve = _deviceDataService.GetMultistateObj(_activePoints["STEAMVALVE"].ToString());
                    _multistateObjList.Add(SteamValve);
                }
                else
                {
                    SteamValve = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("ALARMOUTCONFIGURATION"))
                {
                    AlarmOutConfiguration = _deviceDataService.GetMultistateObj(_activePoints["ALARMOUTCONFIGURATION"].ToString());
                    _multistateObjList.Add(AlarmOutConfiguration);
                }
                else
                {
                    AlarmOutConfiguration = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                // Last binding; any property added to the view needs both a block here and an
                // entry in _writePoints.
                if (_activePoints.ContainsKey("EXFANA2L"))
                {
                    A2LExhaust = _deviceDataService.GetMultistateObj(_activePoints["EXFANA2L"].ToString());
                    _multistateObjList.Add(A2LExhaust);
                }
                else
                {
                    A2LExhaust = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }
            }
            catch (Exception ex)
            {
                // An exception stops loading at the failing point. Properties assigned earlier
                // keep their objects, properties not yet reached stay null, and the message names
                // this class.
                ShowDataPointExceptionMessage(GetType().Name, ex);
            }
        }

        /// <summary>
        /// Enabled whenever a port is set and connected; pending edits and input errors do not
        /// disable Refresh.
        /// </summary>
        private bool OnRefreshCanExecute()
        {
            return PortNumber != null && _commsDataService.IsConnected(PortNumber);
        }

        /// <summary>
        /// Uses a WinForms MessageBox rather than the dialog service. Only Yes proceeds; No and
        /// Cancel both leave everything as it is. The read passes true, unlike the start-up and
        /// OnConnected reads, and it uses the same ids that a save writes.
        /// </summary>
        private async void OnRefreshExecute()
        {
            if (MessageBox.Show("Do you want to refresh the Configuration? This action cannot be undone.", "Refresh", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
            {
                await _usbSerialComms.ReadNumericValueAsync(_gidPointsToWrite.ToArray(), true, GetType().Name);
                // Reached only after the awaited read returns without throwing.
                _messageDialogService.ShowAlertDialog("Configuration has been successfully refreshed!", "Success", MessageIcon.Information);
            }
        }

        /// <summary>
        /// Recomputes HasErrors on every query by scanning _analogObjList only; multistate objects
        /// are never checked. Example: port set and connected, HasChanges true, one analog object
        /// with HasError true gives HasErrors true and Save disabled until the command is requeried
        /// after the error clears.
        /// </summary>
        private bool OnSaveCanExecute()
        {
            HasErrors = false;

            // Stops at the first analog object that reports an error, since one is enough to block
            // saving.
            foreach (AnalogObj input in _analogObjList)
            {
                if (input.HasError)
                {
                    HasErrors = true;
                    break;
                }
            }

            // All four conditions must hold. The null check on PortNumber comes first so
            // IsConnected is never called with null.
            return PortNumber != null && !HasErrors && HasChanges && _commsDataService.IsConnected(PortNumber);
        }

        /// <summary>
        /// Only Yes starts CheckUnitState, which decides whether a shutdown must come before the
        /// write.
        /// </summary>
        private async void OnSaveExecute()
        {
            if (MessageBox.Show("Changes have been made. Do you want to save the changes?", "Save Changes", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
            {
                await CheckUnitState();
            }
        }

        /// <summary>
        /// Only stores the new port and requeries both commands. No read starts here; the first
        /// read follows a DeviceVerified event.
        /// </summary>
        private void OnSelectedPortChanged(PortSelectedEventArgs obj)
        {
            PortNumber = obj.PortNumber;
            ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)RefreshCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Checks the port carried by the event, not PortNumber. The completed read reaches
        /// OnReadDone through ReadDone. Commands are requeried after the awaited read, or straight
        /// away when that port is not connected.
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
        /// HasChanges is cleared before _viewLoaded goes false, because the setter ignores
        /// assignments while the view is not loaded; swapping these two lines would leave a true
        /// flag in place. Unsubscribing pairs with the SubscribeValueChanged call in OnReadDone,
        /// which runs again on the first read after reconnecting.
        /// </summary>
        private void OnDisconnected()
        {
            HasChanges = false;
            _viewLoaded = false;
            UnsubscribeValueChanged(_analogObjList, _multistateObjList, null);

            ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)RefreshCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Handles only reads tagged with this class's name. A read flagged AfterWrite while the
        /// view is loaded clears pending changes and restores the keypad command or the shutdown
        /// override. The first read after construction or a disconnect instead marks the view
        /// loaded, waits 500 ms, attaches change tracking and clears HasChanges.
        /// </summary>
        private async void OnReadDone(ReadDoneEventArgs args)
        {
            if (args.ViewModel == GetType().Name)
            {
                // This branch is checked before _viewLoaded is set below, so the very first read
                // never runs ResetSysCommand even if it is flagged AfterWrite.
                if (_viewLoaded && args.AfterWrite)
                {
                    HasChanges = false;
                    await ResetSysCommand();
                }

                // _viewLoaded is set first so that the HasChanges = false further down is not
                // ignored by the setter.
                if (!_viewLoaded)
                {
                    _viewLoaded = true;
                    // Change tracking is attached only after this 500 ms pause, and HasChanges is
                    // reset afterwards, so the view starts with no pending edits.
                    await Task.Delay(500);
                    SubscribeValueChanged(_analogObjList, _multistateObjList, null);
                    HasChanges = false;
                }
            }
        }

        /// <summary>
        /// Acts only on writes tagged with this class's name while _updateValues is set, which
        /// happens only from SaveParameters. The flag is cleared before awaiting, so the
        /// single-point writes made by ResetSysCommand do not trigger this branch a second time,
        /// even though they carry the same name.
        /// </summary>
        private async void OnWriteDone(WriteDoneArgs args)
        {
            if (args.ViewModel == GetType().Name && _updateValues)
            {
                if (_updateValues)
                {
                    _updateValues = false;
                    await ResetSysCommand();
                }

                await Task.Delay(1000);
            }
        }

        /// <summary>
        /// Responds to a ShutdownMsgResult published by other code. Yes runs the normal shutdown
        /// and save, No runs ShutdownSelected with estop true, and any other result only reports
        /// the save as cancelled. The event is not filtered by view model name, so every live
        /// instance responds to it.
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
                _messageDialogService.ShowAlertDialog("Save cancelled.", "Save Configuration", MessageIcon.Information);
            }
        }

        /// <summary>
        /// Decides whether the unit must be stopped before writing; nothing happens when UNITSTATE
        /// is not an active point. A state that is neither the Off nor the Off Alarm index leads to
        /// a prompt. Otherwise the current keypad command is recorded and the save runs directly.
        /// Example: with _offStateIndex 0 and _alarmOffIdx 4, a present value of "2" prompts, while
        /// "4" goes straight to SaveParameters.
        /// </summary>
        private async Task CheckUnitState()
        {
            if (_activePoints.ContainsKey("UNITSTATE"))
            {
                // A present value that is not an integer makes int.Parse throw out of this method.
                int currentState = int.Parse(_deviceDataService.GetMultistatePV(_activePoints["UNITSTATE"].ToString()));

                if (currentState != _offStateIndex && currentState != _alarmOffIdx)
                {
                    // Uses the dialog service, not a MessageBox. Only Yes shuts the unit down,
                    // with estop false; any other answer cancels the save.
                    if (_messageDialogService.ShowYesNoDialog("Unit must be shutdown to save the configuration.  Clicking Yes will shutdown the unit and save the configuration.  Clicking No will abort the save process." + Environment.NewLine + Environment.NewLine + "Do you want to continue?", "Save Configuration", MessageIcon.Question) == MessageDialogResult.Yes)
                    {
                        await ShutdownSelected(false);
                    }
                    else
                    {
                        _messageDialogService.ShowAlertDialog("Save cancelled.", "Save Configuration", MessageIcon.Information);
                    }
                }
                else
                {
                    if (_activePoints.ContainsKey("KEYPADUNITCMD"))
                    {
                        // ResetSysCommand writes SavedState back only when the keypad command
                        // reads as the Off index, so recording it here keeps that restore value
                        // current even when no shutdown was needed.
                        Utilities.SavedState = int.Parse(_deviceDataService.GetMultistatePV(_activePoints["KEYPADUNITCMD"].ToString()));
                    }

                    await SaveParameters();
                }
            }
        }

        /// <summary>
        /// Wraps shutdown and save in a busy state. Downloading is published with InProgress true
        /// at the start and false at the end, and IsBusy brackets the work. The save runs only when
        /// UNITSTATE, KEYPADUNITCMD and SHUTDOWNOVRD are all active and ShutdownUnit reports
        /// success; otherwise the sequence ends without writing the configuration.
        /// </summary>
        private async Task ShutdownSelected(bool estop)
        {
            _eventAggregator.GetEvent<Downloading>().Publish(new DownloadingEventArgs() { InProgress = true, Complete = false });

            IsBusy = true;

            if (_activePoints.ContainsKey("UNITSTATE") && _activePoints.ContainsKey("KEYPADUNITCMD") && _activePoints.ContainsKey("SHUTDOWNOVRD"))
            {
                bool success;
                // An exception from ShutdownUnit, such as a parse error or a failed write, is
                // logged and counted as failure, so the busy flag and the Downloading event are
                // still reset below.
                try
                {
                    success = await ShutdownUnit(_offStateIndex, _activePoints["UNITSTATE"], _activePoints["KEYPADUNITCMD"], _offCmdIndex, _alarmOffIdx, estop, _activePoints["SHUTDOWNOVRD"]);
                }
                catch (Exception ex)
                {
                    Utilities.AddLogMessage("ShutdownUnit failed: " + ex.Message, MessageIcon.Error);
                    success = false;
                }

                // False means the 600-second limit was reached or the port went away; nothing is
                // written in either case.
                if (success)
                {
                    await SaveParameters();
                }
            }

            // Reached on every path through the shutdown part, including when the required points
            // are missing.
            IsBusy = false;

            _eventAggregator.GetEvent<Downloading>().Publish(new DownloadingEventArgs() { InProgress = false, Complete = false });
        }

        /// <summary>
        /// Commands the unit off and polls until it reports the Off or Off Alarm state, the port
        /// drops, or 600 one-second polls have passed. The keypad command in effect beforehand is
        /// saved to Utilities.SavedState so ResetSysCommand can put it back after the save. Returns
        /// true only when the loop ended before 600 polls with the port still connected.
        /// </summary>
        private async Task<bool> ShutdownUnit(int offState, int stateGID, int sysCmdGID, int offCmdIndex, int alarmOffState, bool eStop, int estopGID)
        {
            // The loop re-reads PresentValue on this same object, so it only sees progress through
            // updates the data service makes to this instance.
            MultistateObj currentState = _deviceDataService.GetMultistateObj(stateGID.ToString());
            // Reset here because the counter is static and may still hold the count from an
            // earlier wait.
            _count = 0;
            // The remaining time uses the custom format m\m\ ss\s. At 600 - _count = 600 seconds
            // it reads 10m 00s, and after 125 polls, 475 seconds reads 7m 55s. The state name
            // comes from States, indexed by the parsed present value.
            BusyText = $"Waiting for unit to shutdown.{Environment.NewLine}Current State: {_deviceDataService.GetMultistateObj(stateGID.ToString()).States[int.Parse(_deviceDataService.GetMultistatePV(stateGID.ToString()))]}{Environment.NewLine}Time Remaining: {TimeSpan.FromSeconds((600 - _count)).ToString("m\\m\\ ss\\s")}";

            // Captured before the next line overwrites the command, so this is the command that
            // was in effect when the save began.
            Utilities.SavedState = int.Parse(_deviceDataService.GetMultistatePV(sysCmdGID.ToString()));
            // The local value is changed first, and then only this single id is written, which
            // sends the Off command index to the unit.
            _deviceDataService.UpdateValue(sysCmdGID.ToString(), offCmdIndex.ToString(), ObjectType.Multistate);

            await _usbSerialComms.WriteNumericValueAsync(new int[] { sysCmdGID }, GetType().Name, false, null, false);

            // The loop ends when the state matches either off index, the port is cleared or
            // disconnected, or _count reaches 600. Example: a unit that reports Off after 42 polls
            // exits with _count 42 and returns true if still connected; a unit that never stops
            // exits with _count 600 and returns false.
            while (int.Parse(currentState.PresentValue) != offState
                && int.Parse(currentState.PresentValue) != alarmOffState
                && PortNumber != null && _commsDataService.IsConnected(PortNumber) && _count < 600)
            {
                // One poll per second, so 600 polls make a limit of about ten minutes.
                await Task.Delay(1000);
                _count++;
                BusyText = $"Waiting for unit to shutdown.{Environment.NewLine}Current State: {_deviceDataService.GetMultistateObj(stateGID.ToString()).States[int.Parse(_deviceDataService.GetMultistatePV(stateGID.ToString()))]}{Environment.NewLine}Time Remaining: {TimeSpan.FromSeconds((600 - _count)).ToString("m\\m\\ ss\\s")}";
            }
            // The connection is checked again because the loop may have ended on a disconnect
            // rather than on the state.
            return _count < 600 && PortNumber != null && _commsDataService.IsConnected(PortNumber);
        }

        /// <summary>
        /// Writes every configuration id in one call. When SAVEPARAMETERS is active, its id is
        /// passed together with true; otherwise the same write is made with false and no extra id.
        /// The saved notice is shown and HasChanges cleared after the awaited write returns.
        /// </summary>
        private async Task SaveParameters()
        {
            // Set before the write starts, so a WriteDone tagged with this class's name leads
            // OnWriteDone into ResetSysCommand.
            _updateValues = true;

            if (_activePoints.ContainsKey("SAVEPARAMETERS"))
            {
                await _usbSerialComms.WriteNumericValueAsync(_gidPointsToWrite.ToArray(), GetType().Name, true, _activePoints["SAVEPARAMETERS"], false);
            }
            else
            {
                await _usbSerialComms.WriteNumericValueAsync(_gidPointsToWrite.ToArray(), GetType().Name, false, null, false);
            }

            ShowChangesSaved();
            HasChanges = false;
        }

        /// <summary>
        /// Undoes what the save sequence changed. If the keypad command still reads as the Off
        /// index, it is set back to Utilities.SavedState, or to the Auto index when SavedState is
        /// -1. That value is written alone and the method returns without touching the shutdown
        /// override. Otherwise a nonzero SHUTDOWNOVRD is set to 0 and written. Example: SavedState
        /// 3 with the keypad value at _offCmdIndex makes the command 3.
        /// </summary>
        private async Task ResetSysCommand()
        {
            if (_activePoints.ContainsKey("KEYPADUNITCMD"))
            {
                if (int.Parse(_deviceDataService.GetMultistatePV(_activePoints["KEYPADUNITCMD"].ToString())) == _offCmdIndex)
                {
                    // A SavedState of -1 is treated as nothing recorded, so the command falls back
                    // to _cmdAutoIdx, which is itself -1 if no Auto state was found.
                    if (Utilities.SavedState != -1)
                    {
                        _deviceDataService.UpdateValue(_activePoints["KEYPADUNITCMD"].ToString(), Utilities.SavedState.ToString(), ObjectType.Multistate);
                    }
                    else
                    {
                        _deviceDataService.UpdateValue(_activePoints["KEYPADUNITCMD"].ToString(), _cmdAutoIdx.ToString(), ObjectType.Multistate);
                    }

                    // Both writes in this method pass true as the last argument, whereas the
                    // writes in ShutdownUnit and SaveParameters pass false.
                    await _usbSerialComms.WriteNumericValueAsync(new int[] { _activePoints["KEYPADUNITCMD"] }, GetType().Name, false, null, true);
                    return;
                }
            }

            // Reached only when the keypad command was not at the Off index or its point is not
            // active.
            if (_activePoints.ContainsKey("SHUTDOWNOVRD"))
            {
                // Only a nonzero override is reset, so an override that is already 0 causes no
                // write.
                if (int.Parse(_deviceDataService.GetAnalogPV(_activePoints["SHUTDOWNOVRD"].ToString())) != 0)
                {
                    _deviceDataService.UpdateValue(_activePoints["SHUTDOWNOVRD"].ToString(), "0", ObjectType.Analog);
                    await _usbSerialComms.WriteNumericValueAsync(new int[] { _activePoints["SHUTDOWNOVRD"] }, GetType().Name, false, null, true);
                }
            }
        }

        /// <summary>
        /// Removes all six handlers taken in the constructor. HasChanges is then cleared before
        /// _viewLoaded, for the same setter reason as in OnDisconnected; if changes were pending, a
        /// cleared ConfigHasChangesEvent is published. Finally the Dashboard owned by this instance
        /// is disposed.
        /// </summary>
        public void Dispose()
        {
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
    }
}
