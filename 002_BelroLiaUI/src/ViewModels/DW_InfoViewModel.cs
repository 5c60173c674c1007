/*
 * Backs a device information screen that binds many analog, multistate and string point objects
 * for a connected unit, reads their values over a USB serial link and repeats numeric reads about
 * once a second. The constructor registers point names through CreatePointList and fills the bound
 * properties in LoadDataPoints. Reads start from InitialReads if a unit is already connected, or
 * from OnConnected after a DeviceVerified event. Every read is tagged with the class name, and
 * ReadDataDone counts matching ReadDone events in _count to decide when to apply analog-input and
 * binary I/O configuration once, and when to restart polling.
 */
using BelroLia.Model.DataObjects;
using BelroLia.UI.Communications.Serial.UsbSerial;
using BelroLia.UI.DataServices;
using BelroLia.UI.Event;
using BelroLia.UI.UtilityFunctions;
using BelroLia.UI.Views.Services;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace BelroLia.UI.ViewModels
{
    /// <summary>
    /// Implements IDisposable so the owner can stop the timer, drop the event subscriptions made in
    /// the constructor and dispose the nested Dashboard view model. Until Dispose runs, the
    /// handlers below stay subscribed and can still react to device, read and sign-out events.
    /// </summary>
    public class DW_InfoViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        /// Serial link used for every group request and numeric read in this class. It is received
        /// from the constructor and is neither created nor disposed here, so its lifetime belongs
        /// to the caller.
        /// </summary>
        private UsbSerialComms _usbSerialComms;

        /// <summary>
        /// Point numbers returned by CreatePointList for the data name list. OnConnected,
        /// InitialReads and every timer tick convert it to an array and send it in a single
        /// ReadNumericValueAsync call.
        /// </summary>
        private List<int> _gidPoints;
        /// <summary>
        /// Point numbers returned by CreatePointList for the I/O name list. They are read as a
        /// second array right after the data points in every batch, so each batch produces two
        /// numeric reads.
        /// </summary>
        private List<int> _ioPoints;
        /// <summary>
        /// Number of ReadDone events still expected for the current read batch. It is static, so
        /// all instances of this class share one counter. It is set to 6 before a connect-time
        /// batch and to 1 before each poll; ReadDataDone lowers it and restarts polling only once
        /// it has reached 0.
        /// </summary>
        private static int _count = 0;
        /// <summary>
        /// Turns true when the connect-time batch has counted down far enough to apply the
        /// analog-input and binary I/O configuration. It keeps that step from rerunning on later
        /// batches until OnDisconnect or Dispose clears it.
        /// </summary>
        private bool _firstScan = false;
        /// <summary>
        /// Set by OnDisconnect and cleared only by an OnConnected call whose port check passes.
        /// While it is true, ReadDataDone will not restart the polling timer, even if a ReadDone
        /// from an earlier request still arrives.
        /// </summary>
        private bool _disconnect = false;
        /// <summary>
        /// One-second DispatcherTimer whose ticks run on the dispatcher thread that created it.
        /// OnTimerTick stops it at the start of each tick and ReadDataDone starts it again, so at
        /// most one poll batch is pending at a time.
        /// </summary>
        private DispatcherTimer pollingTimer;

        // Note: This is required to disable AI14 or AI4 if needed; we have to swicth them back to space temp or lwt
        public AnalogObj AnalogInput4 { get => _analogInput4; set { _analogInput4 = value; OnPropertyChanged(nameof(AnalogInput4)); } }
        /// <summary>
        /// AnalogInput16 and AnalogInput14, like AnalogInput4 above, raise PropertyChanged because
        /// UpdateConfiguredAnalogInputs replaces their objects after the view is bound. The other
        /// bindings are plain auto-properties that never notify, so replacing one of those objects
        /// later would not be reported to the view.
        /// </summary>
        public AnalogObj AnalogInput16 { get => _analogInput16; set { _analogInput16 = value; OnPropertyChanged(nameof(AnalogInput16)); } }
        public AnalogObj AnalogInput14 { get => _analogInput14; set { _analogInput14 = value; OnPropertyChanged(nameof(AnalogInput14)); } }

        /// <summary>
        /// Backing fields for the three notifying analog inputs. LoadDataPoints first sets each to
        /// a hidden default object, and UpdateConfiguredAnalogInputs later replaces it with the
        /// point chosen by the matching configuration.
        /// </summary>
        private AnalogObj _analogInput4;
        private AnalogObj _analogInput16;
        private AnalogObj _analogInput14;

        /// <summary>
        /// Open states of the eleven expanders on the view. The false initializers are overwritten
        /// in the constructor with values read from App.ExpanderStateService, so these defaults are
        /// never what the view first sees.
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
        private bool _isExpanded10 = false;
        private bool _isExpanded11 = false;

        #region Bindings
        /// <summary>
        /// Bindings assigned once by LoadDataPoints. When a point name is not in _activePoints the
        /// property receives a hidden default object instead of a device object, so each property
        /// holds an object for the view to bind to once loading completes.
        /// </summary>
        public StringObj AppVersion { get; set; }
        public StringObj BootVersion { get; set; }
        public StringObj LuiVersion { get; set; }
        public StringObj AppNumber { get; set; }
        public StringObj LonAppNumber { get; set; }
        public AnalogObj EffDATsp { get; set; }
        public AnalogObj ActiveAlarmStatus { get; set; }
        /// <summary>
        /// Loaded from the CONFIGERROR point as a multistate object, unlike NETWORKALARMSTATUS,
        /// which is loaded as an analog object into ActiveAlarmStatus.
        /// </summary>
        public MultistateObj ActiveConfigAlarm { get; set; }
        public MultistateObj EffectOcc { get; set; }
        /// <summary>
        /// MSM is loaded from UNITSTATE and UnitMode from KEYPADUNITCMDSTATUS; the property names
        /// do not repeat the point names, so search LoadDataPoints for the property to find its
        /// source.
        /// </summary>
        public MultistateObj MSM { get; set; }
        public MultistateObj SubState { get; set; }
        public MultistateObj UnitMode { get; set; }
        public MultistateObj FanState { get; set; }
        public AnalogObj EffDSP { get; set; }
        public AnalogObj EffBSP { get; set; }
        public AnalogObj BarometricPress { get; set; }
        public AnalogObj EffSpcTmp { get; set; }
        public AnalogObj EffDAT { get; set; }
        /// <summary>
        /// EffOutRH is loaded from the EFFOAH point, not from a point with a matching name.
        /// </summary>
        public AnalogObj EffOutRH { get; set; }
        public AnalogObj EffSpcRH { get; set; }
        public MultistateObj ClStgChg { get; set; }
        public MultistateObj HtStgChg { get; set; }
        public MultistateObj ControlMode { get; set; }
        public AnalogObj EffDRT { get; set; }
        public AnalogObj ActiveSp { get; set; }
        public AnalogObj ActiveHigh { get; set; }
        public AnalogObj ActiveLow { get; set; }
        public AnalogObj EffEWT { get; set; }
        public AnalogObj EffLWT { get; set; }
        public AnalogObj EffOAT { get; set; }
        public AnalogObj EffSpcCO2 { get; set; }
        public AnalogObj EffOAFlow { get; set; }
        public MultistateObj OATHighLkStat { get; set; }
        public MultistateObj OATLowLkStat { get; set; }
        public AnalogObj EffHumIn { get; set; }
        public AnalogObj EffDewpt { get; set; }
        public AnalogObj EffLCT { get; set; }
        public AnalogObj CompStage { get; set; }
        /// <summary>
        /// EffSST reads EFFSATEVAPTEMP and EffSSH reads EFFSUCTSH, while Teg and Tc further down
        /// read SATEVAPTEMP and SATCONDTEMP; the similar names refer to different points.
        /// </summary>
        public AnalogObj EffSST { get; set; }
        public AnalogObj EffSRT { get; set; }
        public AnalogObj EffSSH { get; set; }
        public AnalogObj EffDSH { get; set; }
        public AnalogObj EffPTS { get; set; }
        public AnalogObj EffPTD { get; set; }
        public AnalogObj Teg { get; set; }
        public AnalogObj Tc { get; set; }
        public AnalogObj Comp1_RunTm { get; set; }
        public AnalogObj Comp2_RunTm { get; set; }
        public AnalogObj Comp1_Starts { get; set; }
        public AnalogObj Comp2_Starts { get; set; }
        public AnalogObj FanRunTm { get; set; }
        public AnalogObj RstMnCO2 { get; set; }
        public AnalogObj RstMxCO2 { get; set; }
        public AnalogObj pwmCO2Min { get; set; }
        public AnalogObj pwmCO2Max { get; set; }
        /// <summary>
        /// BinaryInput1 to 8 and BinaryOutput1 to 14 are shown or hidden by SetConfigVisibility,
        /// depending on whether the matching BIn_Config or BOn_Config value is 0.
        /// </summary>
        public MultistateObj BinaryInput1 { get; set; }
        public MultistateObj BinaryInput2 { get; set; }
        public MultistateObj BinaryInput3 { get; set; }
        public MultistateObj BinaryInput4 { get; set; }
        public MultistateObj BinaryInput5 { get; set; }
        public MultistateObj BinaryInput6 { get; set; }
        public MultistateObj BinaryInput7 { get; set; }
        public MultistateObj BinaryInput8 { get; set; }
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
        /// The numbers in these names do not follow the point names: LoadDataPoints maps
        /// AnalogInput1 to SETPOINTADJUST, AnalogInput5 to PTS, AnalogInput13 to
        /// CONDENSATEOVERFLOWCOUNTS and AnalogInput17 to LINEVOLTAGE, among others.
        /// </summary>
        public AnalogObj AnalogInput1 { get; set; }
        public AnalogObj AnalogInput2 { get; set; }
        public AnalogObj AnalogInput3 { get; set; }
        public AnalogObj AnalogInput10 { get; set; }
        public AnalogObj AnalogInput5 { get; set; }
        public AnalogObj AnalogInput6 { get; set; }
        public AnalogObj AnalogInput7 { get; set; }
        public AnalogObj AnalogInput8 { get; set; }
        public AnalogObj AnalogInput9 { get; set; }
        public AnalogObj AnalogInput17 { get; set; }
        public AnalogObj AnalogInput11 { get; set; }
        public AnalogObj AnalogInput12 { get; set; }
        public AnalogObj AnalogInput15 { get; set; }
        public AnalogObj AnalogInput13 { get; set; }
        /// <summary>
        /// AnalogOutput1 to 4 and PWMOutput1 and 2 are loaded from EEV, HGR, ANALOGOUT3, PREHEAT,
        /// PWMECMSUPPLYFAN and PWM2, in that order.
        /// </summary>
        public AnalogObj AnalogOutput1 { get; set; }
        public AnalogObj AnalogOutput2 { get; set; }
        public AnalogObj AnalogOutput3 { get; set; }
        public AnalogObj AnalogOutput4 { get; set; }
        public AnalogObj PWMOutput1 { get; set; }
        public AnalogObj PWMOutput2 { get; set; }
        /// <summary>
        /// PresentValue of each config object must hold an integer string, because
        /// SetConfigVisibility and UpdateConfiguredAnalogInputs call Int32.Parse on it. The hidden
        /// default objects use "0", which parses cleanly.
        /// </summary>
        public MultistateObj BI1_Config { get; set; }
        public MultistateObj BI2_Config { get; set; }
        public MultistateObj BI3_Config { get; set; }
        public MultistateObj BI4_Config { get; set; }
        public MultistateObj BI5_Config { get; set; }
        public MultistateObj BI6_Config { get; set; }
        public MultistateObj BI7_Config { get; set; }
        public MultistateObj BI8_Config { get; set; }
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
        /// These three configs decide which point object is placed in AnalogInput4, AnalogInput16
        /// and AnalogInput14. The decision compares their parsed value with the position of a state
        /// name in their States list.
        /// </summary>
        public MultistateObj AI4_Config { get; set; }
        public MultistateObj AI16_Config { get; set; }
        public MultistateObj AI14_Config { get; set; }
        #endregion

        #region Expanders
        /// <summary>
        /// Each expander setter acts only on a real change. It stores the value, saves it under the
        /// view name "DW_InfoView" with its own key, then notifies the view. The key must stay
        /// identical to the one read back in the constructor, or the saved state will not be
        /// restored next time.
        /// </summary>
        public bool isExpander1
        {
            get
            {
                return _isExpanded1;
            }
            set
            {
                // Returning early on an equal value avoids a store write and a redundant
                // PropertyChanged when the view sets the current value again.
                if (_isExpanded1 != value)
                {
                    _isExpanded1 = value;
                    // Saved before notifying, so any handler of the change already finds the new
                    // state in the store.
                    App.ExpanderStateService.SetState("DW_InfoView", "Expander1", value);
                    OnPropertyChanged(nameof(isExpander1));
                }
            }
        }

        public bool isExpander2
        {
            get
            {
                return _isExpanded2;
            }
            set
            {
                if (_isExpanded2 != value)
                {
                    _isExpanded2 = value;
                    // Same pattern as isExpander1, saved under key "Expander2".
                    App.ExpanderStateService.SetState("DW_InfoView", "Expander2", value);
                    OnPropertyChanged(nameof(isExpander2));
                }
            }
        }

        public bool isExpander3
        {
            get
            {
                return _isExpanded3;
            }
            set
            {
                if (_isExpanded3 != value)
                {
                    _isExpanded3 = value;
                    App.ExpanderStateService.SetState("DW_InfoView", "Expander3", value);
                    OnPropertyChanged(nameof(isExpander3));
                }
            }
        }

        public bool isExpander4
        {
            get
            {
                return _isExpanded4;
            }
            set
            {
                if (_isExpanded4 != value)
                {
                    _isExpanded4 = value;
                    App.ExpanderStateService.SetState("DW_InfoView", "Expander4", value);
                    OnPropertyChanged(nameof(isExpander4));
                }
            }
        }

        public bool isExpander5
        {
            get
            {
                return _isExpanded5;
            }
            set
            {
                if (_isExpanded5 != value)
                {
                    _isExpanded5 = value;
                    App.ExpanderStateService.SetState("DW_InfoView", "Expander5", value);
                    OnPropertyChanged(nameof(isExpander5));
                }
            }
        }

        public bool isExpander6
        {
            get
            {
                return _isExpanded6;
            }
            set
            {
                if (_isExpanded6 != value)
                {
                    _isExpanded6 = value;
                    App.ExpanderStateService.SetState("DW_InfoView", "Expander6", value);
                    OnPropertyChanged(nameof(isExpander6));
                }
            }
        }

        public bool isExpander7
        {
            get
            {
                return _isExpanded7;
            }
            set
            {
                if (_isExpanded7 != value)
                {
                    _isExpanded7 = value;
                    App.ExpanderStateService.SetState("DW_InfoView", "Expander7", value);
                    OnPropertyChanged(nameof(isExpander7));
                }
            }
        }

        public bool isExpander8
        {
            get
            {
                return _isExpanded8;
            }
            set
            {
                if (_isExpanded8 != value)
                {
                    _isExpanded8 = value;
                    App.ExpanderStateService.SetState("DW_InfoView", "Expander8", value);
                    OnPropertyChanged(nameof(isExpander8));
                }
            }
        }

        public bool isExpander9
        {
            get
            {
                return _isExpanded9;
            }
            set
            {
                if (_isExpanded9 != value)
                {
                    _isExpanded9 = value;
                    App.ExpanderStateService.SetState("DW_InfoView", "Expander9", value);
                    OnPropertyChanged(nameof(isExpander9));
                }
            }
        }

        public bool isExpander10
        {
            get
            {
                return _isExpanded10;
            }
            set
            {
                if (_isExpanded10 != value)
                {
                    _isExpanded10 = value;
                    // Same pattern, under key "Expander10".
                    App.ExpanderStateService.SetState("DW_InfoView", "Expander10", value);
                    OnPropertyChanged(nameof(isExpander10));
                }
            }
        }

        public bool isExpander11
        {
            get
            {
                return _isExpanded11;
            }
            set
            {
                if (_isExpanded11 != value)
                {
                    _isExpanded11 = value;
                    // Expander11 is the last key. A new expander needs its own field, a property
                    // like this one and a matching GetState line in the constructor, with the same
                    // key in both places.
                    App.ExpanderStateService.SetState("DW_InfoView", "Expander11", value);
                    OnPropertyChanged(nameof(isExpander11));
                }
            }
        }
        #endregion

        /// <summary>
        /// Status view model picked in the constructor from the device name. It receives the same
        /// services, serial link and port, and Dispose disposes it if its runtime type implements
        /// IDisposable.
        /// </summary>
        public BaseViewModel Dashboard { get; }
        /// <summary>
        /// Kept current by PortSelectedEvent. ReadDataDone checks the connection on this port
        /// before restarting polling, and the constructor starts InitialReads only when it is not
        /// null.
        /// </summary>
        public string PortNumber { get; set; }

        // primary. Group 98
        private readonly List<string> _dataGIDs = new List<string>()
        {
            "CONTROLMODE",
            "KEYPADUNITCMDSTATUS",
            "EFFSPACETEMP",
            "EFFOAT",
            "EFFOAH",
            "EFFSPACERH",
            "EFFSPACECO2",
            "EFFDAT",
            "EFFLCT",
            "EFFEWT",
            "EFFLWT",
            "EFFDEWPOINT",
            "NETWORKALARMSTATUS",
            "EFFOAFLOW",
            "EFFDATSP",
            "OATHIGHLOCKOUTSTATUS",
            "OATLOWLOCKOUTSTATUS",
            "EFFOCCUPANCY",
            "FANSTATE",
            "EFFDRT",
            "UNITSTATE",
            "COOLINGSTAGECHANGE",
            "HEATINGSTAGECHANGE",
            "EFFDSP",
            "EFFBSP",
            "COMPSTAGE",
            "EFFSATEVAPTEMP",
            "EFFSRT",
            "EFFSUCTSH",
            "EFFDSH",
            "EFFPTS",
            "EFFPTD",
            "SATEVAPTEMP",
            "SATCONDTEMP",
            "PWMCO2MIN",
            "PWMCO2MAX",
            "BAROMETRICPRESSURE",
            "ACTIVEHIGH",
            "ACTIVELOW",
            "ACTIVESETPOINT",
            "COMP1RUNTIME",
            "COMP2RUNTIME",
            "COMP1STARTS",
            "COMP2STARTS",
            "FANRUNTIME",
            "SUBSTATE",
            "CONFIGERROR"
        };

        // secondary. Group 98
        private readonly List<string> _stringGids = new List<string>()
        {
            "APPLICATIONVERSION",
            "UNITSOFTWARENUMBER",
            "BOOTLOADERVERSION",
            "KEYPADAPPVERSION",
            "LONSOFTWARENUMBER"
        };

        // Group 298
        private readonly List<string> _ioGIDs = new List<string>()
        {
            "BI1",
            "BI2",
            "BI3",
            "BI4",
            "BI5",
            "BI6",
            "BI7",
            "BI8",
            "BI1_CONFIG",
            "BI2_CONFIG",
            "BI3_CONFIG",
            "BI4_CONFIG",
            "BI5_CONFIG",
            "BI6_CONFIG",
            "BI7_CONFIG",
            "BI8_CONFIG",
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
            "DAT",
            "DRT",
            "OAT",
            "EWT",
            "LCT",
            "SRT",
            "CONDENSATEOVERFLOWCOUNTS",
            "OAH",
            "PTS",
            "PTD",
            "SETPOINTADJUST",
            "ROOMSENSORSYSTEMMODECOUNTS",
            "ROOMSENSORFANSPDCOUNTS",
            "SPACETEMPTENANTOVRD",
            "CO2",
            "DSP",
            "BSP",
            "OAFLOW",
            "IAH",
            "LINEVOLTAGE",
            "AIRESET",
            "LWT",
            "DATRESET",
            "ANALOGIN14_CONFIG",
            "ANALOGIN16_CONFIG",
            "ANALOGIN4_CONFIG",
            "EEV",
            "HGR",
            "ANALOGOUT3",
            "PREHEAT",
            "PWMECMSUPPLYFAN",
            "PWM2"
        };

        /// <summary>
        /// Setup order matters. Point names must be registered in _activePoints before
        /// LoadDataPoints looks them up. LoadDataPoints must fill the object lists before
        /// SetObjectReadWriteVisibility receives them. SetConfigVisibility needs every binary and
        /// config property assigned, and the timer handler must be attached before anything can
        /// start the timer.
        /// </summary>
        public DW_InfoViewModel(IDeviceDataService deviceDataService, ISerialCommsDataService serialCommsDataService, IMessageDialogService messageDialogService, IEventAggregator eventAggregator, UsbSerialComms serialPort, string portNumber) : base(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator)
        {
            _usbSerialComms = serialPort;
            PortNumber = portNumber;

            // Records this class name in Utilities.CurrentScreen; the same GetType().Name string
            // tags every read issued below.
            Utilities.CurrentScreen = GetType().Name;

            // Restores expander states straight into the backing fields, bypassing the setters, so
            // restoring neither writes the same values back to the store nor raises
            // PropertyChanged before the view binds.
            string viewName = "DW_InfoView";
            _isExpanded1 = App.ExpanderStateService.GetState(viewName, "Expander1");
            _isExpanded2 = App.ExpanderStateService.GetState(viewName, "Expander2");
            _isExpanded3 = App.ExpanderStateService.GetState(viewName, "Expander3");
            _isExpanded4 = App.ExpanderStateService.GetState(viewName, "Expander4");
            _isExpanded5 = App.ExpanderStateService.GetState(viewName, "Expander5");
            _isExpanded6 = App.ExpanderStateService.GetState(viewName, "Expander6");
            _isExpanded7 = App.ExpanderStateService.GetState(viewName, "Expander7");
            _isExpanded8 = App.ExpanderStateService.GetState(viewName, "Expander8");
            _isExpanded9 = App.ExpanderStateService.GetState(viewName, "Expander9");
            _isExpanded10 = App.ExpanderStateService.GetState(viewName, "Expander10");
            _isExpanded11 = App.ExpanderStateService.GetState(viewName, "Expander11");

            // OnConnected and ReadDataDone drive the read cycle, OnSelectedPortChanged keeps
            // PortNumber current, OnDisconnect halts polling and OnSignOut reapplies per-user
            // visibility.
            _eventAggregator.GetEvent<DeviceVerified>().Subscribe(OnConnected);
            _eventAggregator.GetEvent<ReadDone>().Subscribe(ReadDataDone);
            _eventAggregator.GetEvent<PortSelectedEvent>().Subscribe(OnSelectedPortChanged);
            _eventAggregator.GetEvent<DisconnectEvent>().Subscribe(OnDisconnect);
            _eventAggregator.GetEvent<SignOutEvent>().Subscribe(OnSignOut);

            // Only DeviceName.DOAS_WSHP gets DW_StatusViewModel; every other device name gets
            // UV_StatusViewModel.
            if (_deviceDataService.GetDeviceName() == DeviceName.DOAS_WSHP)
            {
                Dashboard = new DW_StatusViewModel(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator, serialPort, portNumber);
            }
            else
            {
                Dashboard = new UV_StatusViewModel(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator, serialPort, portNumber);
            }

            // CreatePointList receives _activePoints by reference, and LoadDataPoints and
            // InitialReads later look these names up there. The result for the string names is not
            // stored, because string points are requested one at a time in InitialReads using
            // _activePoints.
            _gidPoints = CreatePointList(_dataGIDs, ref _activePoints);
            _ioPoints = CreatePointList(_ioGIDs, ref _activePoints);
            CreatePointList(_stringGids, ref _activePoints);

            // The timer is only created here. It first starts from ReadDataDone, once a read batch
            // has been counted down to 0.
            pollingTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(1000) };
            pollingTimer.Tick += OnTimerTick;

            LoadDataPoints();
            // Receives the lists LoadDataPoints just filled; hidden default objects were never
            // added to them, so only device objects are affected.
            SetObjectReadWriteVisibility(CurrentUser, _analogObjList, _multistateObjList, _stringObjList);
            // Runs once here with the values available at load time. ReadDataDone runs it again
            // after the first batch so visibility follows the config values read from the device.
            SetConfigVisibility();

            // Reads start at once only when a port is known, that port is connected and the device
            // is in its application state. Otherwise the cycle waits for a DeviceVerified event.
            // Task.Run lets the constructor return without waiting for the serial awaits.
            if (PortNumber != null && _commsDataService.IsConnected(PortNumber) && _deviceDataService.GetDeviceState() == DeviceState.Application)
            {
                Task.Run(() => InitialReads());
            }
        }

        #region Methods
        /// <summary>
        /// Every block follows one pattern. If the point name is active, the object is fetched from
        /// the device data service with the point value as text and added to its typed list. If
        /// not, a hidden default is assigned and not added to any list. Analog defaults hold
        /// "32767.0" with empty units, multistate defaults "0" with one "---" state, string
        /// defaults "---".
        /// </summary>
        private void LoadDataPoints()
        {
            // An exception ends loading at the failing block. Properties assigned after that block
            // stay null, and the error is passed to ShowDataPointExceptionMessage instead of
            // leaving the constructor.
            try
            {
                // The five string points loaded first are the same five that InitialReads requests
                // one at a time before the numeric reads.
                if (_activePoints.ContainsKey("APPLICATIONVERSION"))
                {
                    AppVersion = _deviceDataService.GetStringObj(_activePoints["APPLICATIONVERSION"].ToString());
                    _stringObjList.Add(AppVersion);
                }
                else
                {
                    AppVersion = new StringObj { PresentValue = "---", Visibility = false };
                }

                if (_activePoints.ContainsKey("UNITSOFTWARENUMBER"))
                {
                    AppNumber = _deviceDataService.GetStringObj(_activePoints["UNITSOFTWARENUMBER"].ToString());
                    _stringObjList.Add(AppNumber);
                }
                else
                {
                    AppNumber = new StringObj { PresentValue = "---", Visibility = false };
                }

                if (_activePoints.ContainsKey("BOOTLOADERVERSION"))
                {
                    BootVersion = _deviceDataService.GetStringObj(_activePoints["BOOTLOADERVERSION"].ToString());
                    _stringObjList.Add(BootVersion);
                }
                else
                {
                    BootVersion = new StringObj { PresentValue = "---", Visibility = false };
                }

                if (_activePoints.ContainsKey("KEYPADAPPVERSION"))
                {
                    LuiVersion = _deviceDataService.GetStringObj(_activePoints["KEYPADAPPVERSION"].ToString());
                    _stringObjList.Add(LuiVersion);
                }
                else
                {
                    LuiVersion = new StringObj { PresentValue = "---", Visibility = false };
                }

                if (_activePoints.ContainsKey("LONSOFTWARENUMBER"))
                {
                    LonAppNumber = _deviceDataService.GetStringObj(_activePoints["LONSOFTWARENUMBER"].ToString());
                    _stringObjList.Add(LonAppNumber);
                }
                else
                {
                    LonAppNumber = new StringObj { PresentValue = "---", Visibility = false };
                }

                // EffDATsp is the first analog binding; like the other analog defaults, its hidden
                // default carries "32767.0".
                if (_activePoints.ContainsKey("EFFDATSP"))
                {
                    EffDATsp = _deviceDataService.GetAnalogObj(_activePoints["EFFDATSP"].ToString());
                    _analogObjList.Add(EffDATsp);
                }
                else
                {
                    EffDATsp = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                // This default uses "0" rather than the "32767.0" used by the other analog
                // defaults.
                if (_activePoints.ContainsKey("NETWORKALARMSTATUS"))
                {
                    ActiveAlarmStatus = _deviceDataService.GetAnalogObj(_activePoints["NETWORKALARMSTATUS"].ToString());
                    _analogObjList.Add(ActiveAlarmStatus);
                }
                else
                {
                    ActiveAlarmStatus = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                // From here to the I/O blocks, analog and multistate points alternate; each goes
                // into the list for its own type, so the list order follows this code order.
                if (_activePoints.ContainsKey("CONFIGERROR"))
                {
                    ActiveConfigAlarm = _deviceDataService.GetMultistateObj(_activePoints["CONFIGERROR"].ToString());
                    _multistateObjList.Add(ActiveConfigAlarm);
                }
                else
                {
                    ActiveConfigAlarm = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("EFFOCCUPANCY"))
                {
                    EffectOcc = _deviceDataService.GetMultistateObj(_activePoints["EFFOCCUPANCY"].ToString());
                    _multistateObjList.Add(EffectOcc);
                }
                else
                {
                    EffectOcc = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                // Source of MSM; see the property list for the other renamed points.
                if (_activePoints.ContainsKey("UNITSTATE"))
                {
                    MSM = _deviceDataService.GetMultistateObj(_activePoints["UNITSTATE"].ToString());
                    _multistateObjList.Add(MSM);
                }
                else
                {
                    MSM = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("SUBSTATE"))
                {
                    SubState = _deviceDataService.GetMultistateObj(_activePoints["SUBSTATE"].ToString());
                    _multistateObjList.Add(SubState);
                }
                else
                {
                    SubState = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("KEYPADUNITCMDSTATUS"))
                {
                    UnitMode = _deviceDataService.GetMultistateObj(_activePoints["KEYPADUNITCMDSTATUS"].ToString());
                    _multistateObjList.Add(UnitMode);
                }
                else
                {
                    UnitMode = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("CONTROLMODE"))
                {
                    ControlMode = _deviceDataService.GetMultistateObj(_activePoints["CONTROLMODE"].ToString());
                    _multistateObjList.Add(ControlMode);
                }
                else
                {
                    ControlMode = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("BAROMETRICPRESSURE"))
                {
                    BarometricPress = _deviceDataService.GetAnalogObj(_activePoints["BAROMETRICPRESSURE"].ToString());
                    _analogObjList.Add(BarometricPress);
                }
                else
                {
                    BarometricPress = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("EFFSPACETEMP"))
                {
                    EffSpcTmp = _deviceDataService.GetAnalogObj(_activePoints["EFFSPACETEMP"].ToString());
                    _analogObjList.Add(EffSpcTmp);
                }
                else
                {
                    EffSpcTmp = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("EFFDAT"))
                {
                    EffDAT = _deviceDataService.GetAnalogObj(_activePoints["EFFDAT"].ToString());
                    _analogObjList.Add(EffDAT);
                }
                else
                {
                    EffDAT = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("EFFLCT"))
                {
                    EffLCT = _deviceDataService.GetAnalogObj(_activePoints["EFFLCT"].ToString());
                    _analogObjList.Add(EffLCT);
                }
                else
                {
                    EffLCT = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("EFFOAT"))
                {
                    EffOAT = _deviceDataService.GetAnalogObj(_activePoints["EFFOAT"].ToString());
                    _analogObjList.Add(EffOAT);
                }
                else
                {
                    EffOAT = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                // EFFOAH feeds EffOutRH.
                if (_activePoints.ContainsKey("EFFOAH"))
                {
                    EffOutRH = _deviceDataService.GetAnalogObj(_activePoints["EFFOAH"].ToString());
                    _analogObjList.Add(EffOutRH);
                }
                else
                {
                    EffOutRH = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("EFFDEWPOINT"))
                {
                    EffDewpt = _deviceDataService.GetAnalogObj(_activePoints["EFFDEWPOINT"].ToString());
                    _analogObjList.Add(EffDewpt);
                }
                else
                {
                    EffDewpt = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("EFFSPACERH"))
                {
                    EffSpcRH = _deviceDataService.GetAnalogObj(_activePoints["EFFSPACERH"].ToString());
                    _analogObjList.Add(EffSpcRH);
                }
                else
                {
                    EffSpcRH = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("ACTIVESETPOINT"))
                {
                    ActiveSp = _deviceDataService.GetAnalogObj(_activePoints["ACTIVESETPOINT"].ToString());
                    _analogObjList.Add(ActiveSp);
                }
                else
                {
                    ActiveSp = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("ACTIVEHIGH"))
                {
                    ActiveHigh = _deviceDataService.GetAnalogObj(_activePoints["ACTIVEHIGH"].ToString());
                    _analogObjList.Add(ActiveHigh);
                }
                else
                {
                    ActiveHigh = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("ACTIVELOW"))
                {
                    ActiveLow = _deviceDataService.GetAnalogObj(_activePoints["ACTIVELOW"].ToString());
                    _analogObjList.Add(ActiveLow);
                }
                else
                {
                    ActiveLow = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("COOLINGSTAGECHANGE"))
                {
                    ClStgChg = _deviceDataService.GetMultistateObj(_activePoints["COOLINGSTAGECHANGE"].ToString());
                    _multistateObjList.Add(ClStgChg);
                }
                else
                {
                    ClStgChg = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("HEATINGSTAGECHANGE"))
                {
                    HtStgChg = _deviceDataService.GetMultistateObj(_activePoints["HEATINGSTAGECHANGE"].ToString());
                    _multistateObjList.Add(HtStgChg);
                }
                else
                {
                    HtStgChg = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("OATHIGHLOCKOUTSTATUS"))
                {
                    OATHighLkStat = _deviceDataService.GetMultistateObj(_activePoints["OATHIGHLOCKOUTSTATUS"].ToString());
                    _multistateObjList.Add(OATHighLkStat);
                }
                else
                {
                    OATHighLkStat = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("OATLOWLOCKOUTSTATUS"))
                {
                    OATLowLkStat = _deviceDataService.GetMultistateObj(_activePoints["OATLOWLOCKOUTSTATUS"].ToString());
                    _multistateObjList.Add(OATLowLkStat);
                }
                else
                {
                    OATLowLkStat = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("EFFEWT"))
                {
                    EffEWT = _deviceDataService.GetAnalogObj(_activePoints["EFFEWT"].ToString());
                    _analogObjList.Add(EffEWT);
                }
                else
                {
                    EffEWT = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                // EffLWT is loaded like any other analog point, but when ANALOGIN4_CONFIG is
                // active SetConfigVisibility later overrides its Visibility from the AI4
                // configuration.
                if (_activePoints.ContainsKey("EFFLWT"))
                {
                    EffLWT = _deviceDataService.GetAnalogObj(_activePoints["EFFLWT"].ToString());
                    _analogObjList.Add(EffLWT);
                }
                else
                {
                    EffLWT = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("FANSTATE"))
                {
                    FanState = _deviceDataService.GetMultistateObj(_activePoints["FANSTATE"].ToString());
                    _multistateObjList.Add(FanState);
                }
                else
                {
                    FanState = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("FANRUNTIME"))
                {
                    FanRunTm = _deviceDataService.GetAnalogObj(_activePoints["FANRUNTIME"].ToString());
                    _analogObjList.Add(FanRunTm);
                }
                else
                {
                    FanRunTm = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("EFFDSP"))
                {
                    EffDSP = _deviceDataService.GetAnalogObj(_activePoints["EFFDSP"].ToString());
                    _analogObjList.Add(EffDSP);
                }
                else
                {
                    EffDSP = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("EFFBSP"))
                {
                    EffBSP = _deviceDataService.GetAnalogObj(_activePoints["EFFBSP"].ToString());
                    _analogObjList.Add(EffBSP);
                }
                else
                {
                    EffBSP = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("EFFSPACECO2"))
                {
                    EffSpcCO2 = _deviceDataService.GetAnalogObj(_activePoints["EFFSPACECO2"].ToString());
                    _analogObjList.Add(EffSpcCO2);
                }
                else
                {
                    EffSpcCO2 = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                // EffOAFlow is loaded like any other analog point, but when ANALOGIN16_CONFIG is
                // active SetConfigVisibility later overrides its Visibility from the AI16
                // configuration.
                if (_activePoints.ContainsKey("EFFOAFLOW"))
                {
                    EffOAFlow = _deviceDataService.GetAnalogObj(_activePoints["EFFOAFLOW"].ToString());
                    _analogObjList.Add(EffOAFlow);
                }
                else
                {
                    EffOAFlow = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("PWMCO2MIN"))
                {
                    pwmCO2Min = _deviceDataService.GetAnalogObj(_activePoints["PWMCO2MIN"].ToString());
                    _analogObjList.Add(pwmCO2Min);
                }
                else
                {
                    pwmCO2Min = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("PWMCO2MAX"))
                {
                    pwmCO2Max = _deviceDataService.GetAnalogObj(_activePoints["PWMCO2MAX"].ToString());
                    _analogObjList.Add(pwmCO2Max);
                }
                else
                {
                    pwmCO2Max = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("COMPSTAGE"))
                {
                    CompStage = _deviceDataService.GetAnalogObj(_activePoints["COMPSTAGE"].ToString());
                    _analogObjList.Add(CompStage);
                }
                else
                {
                    CompStage = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                // EFFSATEVAPTEMP feeds EffSST here, while SATEVAPTEMP, loaded further down, feeds
                // Teg.
                if (_activePoints.ContainsKey("EFFSATEVAPTEMP"))
                {
                    EffSST = _deviceDataService.GetAnalogObj(_activePoints["EFFSATEVAPTEMP"].ToString());
                    _analogObjList.Add(EffSST);
                }
                else
                {
                    EffSST = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("EFFSRT"))
                {
                    EffSRT = _deviceDataService.GetAnalogObj(_activePoints["EFFSRT"].ToString());
                    _analogObjList.Add(EffSRT);
                }
                else
                {
                    EffSRT = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("EFFSUCTSH"))
                {
                    EffSSH = _deviceDataService.GetAnalogObj(_activePoints["EFFSUCTSH"].ToString());
                    _analogObjList.Add(EffSSH);
                }
                else
                {
                    EffSSH = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("EFFDRT"))
                {
                    EffDRT = _deviceDataService.GetAnalogObj(_activePoints["EFFDRT"].ToString());
                    _analogObjList.Add(EffDRT);
                }
                else
                {
                    EffDRT = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("EFFDSH"))
                {
                    EffDSH = _deviceDataService.GetAnalogObj(_activePoints["EFFDSH"].ToString());
                    _analogObjList.Add(EffDSH);
                }
                else
                {
                    EffDSH = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("EFFPTS"))
                {
                    EffPTS = _deviceDataService.GetAnalogObj(_activePoints["EFFPTS"].ToString());
                    _analogObjList.Add(EffPTS);
                }
                else
                {
                    EffPTS = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("EFFPTD"))
                {
                    EffPTD = _deviceDataService.GetAnalogObj(_activePoints["EFFPTD"].ToString());
                    _analogObjList.Add(EffPTD);
                }
                else
                {
                    EffPTD = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                // SATEVAPTEMP and SATCONDTEMP feed the short-named Teg and Tc properties.
                if (_activePoints.ContainsKey("SATEVAPTEMP"))
                {
                    Teg = _deviceDataService.GetAnalogObj(_activePoints["SATEVAPTEMP"].ToString());
                    _analogObjList.Add(Teg);
                }
                else
                {
                    Teg = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("SATCONDTEMP"))
                {
                    Tc = _deviceDataService.GetAnalogObj(_activePoints["SATCONDTEMP"].ToString());
                    _analogObjList.Add(Tc);
                }
                else
                {
                    Tc = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("COMP1RUNTIME"))
                {
                    Comp1_RunTm = _deviceDataService.GetAnalogObj(_activePoints["COMP1RUNTIME"].ToString());
                    _analogObjList.Add(Comp1_RunTm);
                }
                else
                {
                    Comp1_RunTm = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("COMP1STARTS"))
                {
                    Comp1_Starts = _deviceDataService.GetAnalogObj(_activePoints["COMP1STARTS"].ToString());
                    _analogObjList.Add(Comp1_Starts);
                }
                else
                {
                    Comp1_Starts = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("COMP2RUNTIME"))
                {
                    Comp2_RunTm = _deviceDataService.GetAnalogObj(_activePoints["COMP2RUNTIME"].ToString());
                    _analogObjList.Add(Comp2_RunTm);
                }
                else
                {
                    Comp2_RunTm = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("COMP2STARTS"))
                {
                    Comp2_Starts = _deviceDataService.GetAnalogObj(_activePoints["COMP2STARTS"].ToString());
                    _analogObjList.Add(Comp2_Starts);
                }
                else
                {
                    Comp2_Starts = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                // The I/O group is loaded in pairs, each point followed by its config point.
                // SetConfigVisibility reads every BinaryInput, BinaryOutput and config property,
                // so both branches must always assign them.
                if (_activePoints.ContainsKey("BI1"))
                {
                    BinaryInput1 = _deviceDataService.GetMultistateObj(_activePoints["BI1"].ToString());
                    _multistateObjList.Add(BinaryInput1);
                }
                else
                {
                    // If BI1_CONFIG is also inactive, its default value "0" makes
                    // SetConfigVisibility keep BinaryInput1 hidden.
                    BinaryInput1 = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("BI1_CONFIG"))
                {
                    BI1_Config = _deviceDataService.GetMultistateObj(_activePoints["BI1_CONFIG"].ToString());
                    _multistateObjList.Add(BI1_Config);
                }
                else
                {
                    BI1_Config = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("BI2"))
                {
                    BinaryInput2 = _deviceDataService.GetMultistateObj(_activePoints["BI2"].ToString());
                    _multistateObjList.Add(BinaryInput2);
                }
                else
                {
                    BinaryInput2 = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("BI2_CONFIG"))
                {
                    BI2_Config = _deviceDataService.GetMultistateObj(_activePoints["BI2_CONFIG"].ToString());
                    _multistateObjList.Add(BI2_Config);
                }
                else
                {
                    BI2_Config = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("BI3"))
                {
                    BinaryInput3 = _deviceDataService.GetMultistateObj(_activePoints["BI3"].ToString());
                    _multistateObjList.Add(BinaryInput3);
                }
                else
                {
                    BinaryInput3 = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("BI3_CONFIG"))
                {
                    BI3_Config = _deviceDataService.GetMultistateObj(_activePoints["BI3_CONFIG"].ToString());
                    _multistateObjList.Add(BI3_Config);
                }
                else
                {
                    BI3_Config = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("BI4"))
                {
                    BinaryInput4 = _deviceDataService.GetMultistateObj(_activePoints["BI4"].ToString());
                    _multistateObjList.Add(BinaryInput4);
                }
                else
                {
                    BinaryInput4 = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("BI4_CONFIG"))
                {
                    BI4_Config = _deviceDataService.GetMultistateObj(_activePoints["BI4_CONFIG"].ToString());
                    _multistateObjList.Add(BI4_Config);
                }
                else
                {
                    BI4_Config = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("BI5"))
                {
                    BinaryInput5 = _deviceDataService.GetMultistateObj(_activePoints["BI5"].ToString());
                    _multistateObjList.Add(BinaryInput5);
                }
                else
                {
                    BinaryInput5 = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("BI5_CONFIG"))
                {
                    BI5_Config = _deviceDataService.GetMultistateObj(_activePoints["BI5_CONFIG"].ToString());
                    _multistateObjList.Add(BI5_Config);
                }
                else
                {
                    BI5_Config = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("BI6"))
                {
                    BinaryInput6 = _deviceDataService.GetMultistateObj(_activePoints["BI6"].ToString());
                    _multistateObjList.Add(BinaryInput6);
                }
                else
                {
                    BinaryInput6 = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("BI6_CONFIG"))
                {
                    BI6_Config = _deviceDataService.GetMultistateObj(_activePoints["BI6_CONFIG"].ToString());
                    _multistateObjList.Add(BI6_Config);
                }
                else
                {
                    BI6_Config = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("BI7"))
                {
                    BinaryInput7 = _deviceDataService.GetMultistateObj(_activePoints["BI7"].ToString());
                    _multistateObjList.Add(BinaryInput7);
                }
                else
                {
                    BinaryInput7 = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("BI7_CONFIG"))
                {
                    BI7_Config = _deviceDataService.GetMultistateObj(_activePoints["BI7_CONFIG"].ToString());
                    _multistateObjList.Add(BI7_Config);
                }
                else
                {
                    BI7_Config = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("BI8"))
                {
                    BinaryInput8 = _deviceDataService.GetMultistateObj(_activePoints["BI8"].ToString());
                    _multistateObjList.Add(BinaryInput8);
                }
                else
                {
                    BinaryInput8 = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("BI8_CONFIG"))
                {
                    BI8_Config = _deviceDataService.GetMultistateObj(_activePoints["BI8_CONFIG"].ToString());
                    _multistateObjList.Add(BI8_Config);
                }
                else
                {
                    BI8_Config = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                // Binary outputs follow the same point-then-config pairing, from BO1 to BO14.
                if (_activePoints.ContainsKey("BO1"))
                {
                    BinaryOutput1 = _deviceDataService.GetMultistateObj(_activePoints["BO1"].ToString());
                    _multistateObjList.Add(BinaryOutput1);
                }
                else
                {
                    BinaryOutput1 = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("BO1_CONFIG"))
                {
                    BO1_Config = _deviceDataService.GetMultistateObj(_activePoints["BO1_CONFIG"].ToString());
                    _multistateObjList.Add(BO1_Config);
                }
                else
                {
                    BO1_Config = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("BO2"))
                {
                    BinaryOutput2 = _deviceDataService.GetMultistateObj(_activePoints["BO2"].ToString());
                    _multistateObjList.Add(BinaryOutput2);
                }
                else
                {
                    BinaryOutput2 = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("BO2_CONFIG"))
                {
                    BO2_Config = _deviceDataService.GetMultistateObj(_activePoints["BO2_CONFIG"].ToString());
                    _multistateObjList.Add(BO2_Config);
                }
                else
                {
                    BO2_Config = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("BO3"))
                {
                    BinaryOutput3 = _deviceDataService.GetMultistateObj(_activePoints["BO3"].ToString());
                    _multistateObjList.Add(BinaryOutput3);
                }
                else
                {
                    BinaryOutput3 = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("BO3_CONFIG"))
                {
                    BO3_Config = _deviceDataService.GetMultistateObj(_activePoints["BO3_CONFIG"].ToString());
                    _multistateObjList.Add(BO3_Config);
                }
                else
                {
                    BO3_Config = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("BO4"))
                {
                    BinaryOutput4 = _deviceDataService.GetMultistateObj(_activePoints["BO4"].ToString());
                    _multistateObjList.Add(BinaryOutput4);
                }
                else
                {
                    BinaryOutput4 = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("BO4_CONFIG"))
                {
                    BO4_Config = _deviceDataService.GetMultistateObj(_activePoints["BO4_CONFIG"].ToString());
                    _multistateObjList.Add(BO4_Config);
                }
                else
                {
                    BO4_Config = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("BO5"))
                {
                    BinaryOutput5 = _deviceDataService.GetMultistateObj(_activePoints["BO5"].ToString());
                    _multistateObjList.Add(BinaryOutput5);
                }
                else
                {
                    BinaryOutput5 = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("BO5_CONFIG"))
                {
                    BO5_Config = _deviceDataService.GetMultistateObj(_activePoints["BO5_CONFIG"].ToString());
                    _multistateObjList.Add(BO5_Config);
                }
                else
                {
                    BO5_Config = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("BO6"))
                {
                    BinaryOutput6 = _deviceDataService.GetMultistateObj(_activePoints["BO6"].ToString());
                    _multistateObjList.Add(BinaryOutput6);
                }
                else
                {
                    BinaryOutput6 = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("BO6_CONFIG"))
                {
                    BO6_Config = _deviceDataService.GetMultistateObj(_activePoints["BO6_CONFIG"].ToString());
                    _multistateObjList.Add(BO6_Config);
                }
                else
                {
                    BO6_Config = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("BO7"))
                {
                    BinaryOutput7 = _deviceDataService.GetMultistateObj(_activePoints["BO7"].ToString());
                    _multistateObjList.Add(BinaryOutput7);
                }
                else
                {
                    BinaryOutput7 = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("BO7_CONFIG"))
                {
                    BO7_Config = _deviceDataService.GetMultistateObj(_activePoints["BO7_CONFIG"].ToString());
                    _multistateObjList.Add(BO7_Config);
                }
                else
                {
                    BO7_Config = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("BO8"))
                {
                    BinaryOutput8 = _deviceDataService.GetMultistateObj(_activePoints["BO8"].ToString());
                    _multistateObjList.Add(BinaryOutput8);
                }
                else
                {
                    BinaryOutput8 = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("BO8_CONFIG"))
                {
                    BO8_Config = _deviceDataService.GetMultistateObj(_activePoints["BO8_CONFIG"].ToString());
                    _multistateObjList.Add(BO8_Config);
                }
                else
                {
                    BO8_Config = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("BO9"))
                {
                    BinaryOutput9 = _deviceDataService.GetMultistateObj(_activePoints["BO9"].ToString());
                    _multistateObjList.Add(BinaryOutput9);
                }
                else
                {
                    BinaryOutput9 = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("BO9_CONFIG"))
                {
                    BO9_Config = _deviceDataService.GetMultistateObj(_activePoints["BO9_CONFIG"].ToString());
                    _multistateObjList.Add(BO9_Config);
                }
                else
                {
                    BO9_Config = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("BO10"))
                {
                    BinaryOutput10 = _deviceDataService.GetMultistateObj(_activePoints["BO10"].ToString());
                    _multistateObjList.Add(BinaryOutput10);
                }
                else
                {
                    BinaryOutput10 = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("BO10_CONFIG"))
                {
                    BO10_Config = _deviceDataService.GetMultistateObj(_activePoints["BO10_CONFIG"].ToString());
                    _multistateObjList.Add(BO10_Config);
                }
                else
                {
                    BO10_Config = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("BO11"))
                {
                    BinaryOutput11 = _deviceDataService.GetMultistateObj(_activePoints["BO11"].ToString());
                    _multistateObjList.Add(BinaryOutput11);
                }
                else
                {
                    BinaryOutput11 = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("BO11_CONFIG"))
                {
                    BO11_Config = _deviceDataService.GetMultistateObj(_activePoints["BO11_CONFIG"].ToString());
                    _multistateObjList.Add(BO11_Config);
                }
                else
                {
                    BO11_Config = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("BO12"))
                {
                    BinaryOutput12 = _deviceDataService.GetMultistateObj(_activePoints["BO12"].ToString());
                    _multistateObjList.Add(BinaryOutput12);
                }
                else
                {
                    BinaryOutput12 = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("BO12_CONFIG"))
                {
                    BO12_Config = _deviceDataService.GetMultistateObj(_activePoints["BO12_CONFIG"].ToString());
                    _multistateObjList.Add(BO12_Config);
                }
                else
                {
                    BO12_Config = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("BO13"))
                {
                    BinaryOutput13 = _deviceDataService.GetMultistateObj(_activePoints["BO13"].ToString());
                    _multistateObjList.Add(BinaryOutput13);
                }
                else
                {
                    BinaryOutput13 = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("BO13_CONFIG"))
                {
                    BO13_Config = _deviceDataService.GetMultistateObj(_activePoints["BO13_CONFIG"].ToString());
                    _multistateObjList.Add(BO13_Config);
                }
                else
                {
                    BO13_Config = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("BO14"))
                {
                    BinaryOutput14 = _deviceDataService.GetMultistateObj(_activePoints["BO14"].ToString());
                    _multistateObjList.Add(BinaryOutput14);
                }
                else
                {
                    BinaryOutput14 = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("BO14_CONFIG"))
                {
                    BO14_Config = _deviceDataService.GetMultistateObj(_activePoints["BO14_CONFIG"].ToString());
                    _multistateObjList.Add(BO14_Config);
                }
                else
                {
                    BO14_Config = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                // Analog inputs are loaded by position, not by point name: AnalogInput1 to 3 come
                // from the setpoint adjust and room sensor count points.
                if (_activePoints.ContainsKey("SETPOINTADJUST"))
                {
                    AnalogInput1 = _deviceDataService.GetAnalogObj(_activePoints["SETPOINTADJUST"].ToString());
                    _analogObjList.Add(AnalogInput1);
                }
                else
                {
                    AnalogInput1 = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("ROOMSENSORSYSTEMMODECOUNTS"))
                {
                    AnalogInput2 = _deviceDataService.GetAnalogObj(_activePoints["ROOMSENSORSYSTEMMODECOUNTS"].ToString());
                    _analogObjList.Add(AnalogInput2);
                }
                else
                {
                    AnalogInput2 = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("ROOMSENSORFANSPDCOUNTS"))
                {
                    AnalogInput3 = _deviceDataService.GetAnalogObj(_activePoints["ROOMSENSORFANSPDCOUNTS"].ToString());
                    _analogObjList.Add(AnalogInput3);
                }
                else
                {
                    AnalogInput3 = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                // AI4_Config is loaded before the AnalogInput4 slot, so
                // UpdateConfiguredAnalogInputs can later choose between SPACETEMPTENANTOVRD and
                // LWT.
                if (_activePoints.ContainsKey("ANALOGIN4_CONFIG"))
                {
                    AI4_Config = _deviceDataService.GetMultistateObj(_activePoints["ANALOGIN4_CONFIG"].ToString());
                    _multistateObjList.Add(AI4_Config);
                }
                else
                {
                    AI4_Config = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                // Neither SPACETEMPTENANTOVRD nor LWT is loaded directly in this method; this
                // hidden object stays in place until the first batch reaches the configuration
                // step in ReadDataDone.
                AnalogInput4 = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false }; // this is a place holder...

                // AnalogInput5 and AnalogInput6 read PTS and PTD; EffPTS and EffPTD above read the
                // separate EFFPTS and EFFPTD points.
                if (_activePoints.ContainsKey("PTS"))
                {
                    AnalogInput5 = _deviceDataService.GetAnalogObj(_activePoints["PTS"].ToString());
                    _analogObjList.Add(AnalogInput5);
                }
                else
                {
                    AnalogInput5 = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("PTD"))
                {
                    AnalogInput6 = _deviceDataService.GetAnalogObj(_activePoints["PTD"].ToString());
                    _analogObjList.Add(AnalogInput6);
                }
                else
                {
                    AnalogInput6 = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("DAT"))
                {
                    AnalogInput7 = _deviceDataService.GetAnalogObj(_activePoints["DAT"].ToString());
                    _analogObjList.Add(AnalogInput7);
                }
                else
                {
                    AnalogInput7 = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("DRT"))
                {
                    AnalogInput8 = _deviceDataService.GetAnalogObj(_activePoints["DRT"].ToString());
                    _analogObjList.Add(AnalogInput8);
                }
                else
                {
                    AnalogInput8 = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("OAT"))
                {
                    AnalogInput9 = _deviceDataService.GetAnalogObj(_activePoints["OAT"].ToString());
                    _analogObjList.Add(AnalogInput9);
                }
                else
                {
                    AnalogInput9 = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("EWT"))
                {
                    AnalogInput10 = _deviceDataService.GetAnalogObj(_activePoints["EWT"].ToString());
                    _analogObjList.Add(AnalogInput10);
                }
                else
                {
                    AnalogInput10 = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("LCT"))
                {
                    AnalogInput11 = _deviceDataService.GetAnalogObj(_activePoints["LCT"].ToString());
                    _analogObjList.Add(AnalogInput11);
                }
                else
                {
                    AnalogInput11 = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("SRT"))
                {
                    AnalogInput12 = _deviceDataService.GetAnalogObj(_activePoints["SRT"].ToString());
                    _analogObjList.Add(AnalogInput12);
                }
                else
                {
                    AnalogInput12 = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("CONDENSATEOVERFLOWCOUNTS"))
                {
                    AnalogInput13 = _deviceDataService.GetAnalogObj(_activePoints["CONDENSATEOVERFLOWCOUNTS"].ToString());
                    _analogObjList.Add(AnalogInput13);
                }
                else
                {
                    AnalogInput13 = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                // AI14_Config selects which of DSP, BSP, CO2, AIRESET or DATRESET later fills
                // AnalogInput14.
                if (_activePoints.ContainsKey("ANALOGIN14_CONFIG"))
                {
                    AI14_Config = _deviceDataService.GetMultistateObj(_activePoints["ANALOGIN14_CONFIG"].ToString());
                    _multistateObjList.Add(AI14_Config);
                }
                else
                {
                    AI14_Config = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                // Hidden until UpdateConfiguredAnalogInputs replaces it through the notifying
                // property.
                AnalogInput14 = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false }; // this is a place holder...

                if (_activePoints.ContainsKey("OAH"))
                {
                    AnalogInput15 = _deviceDataService.GetAnalogObj(_activePoints["OAH"].ToString());
                    _analogObjList.Add(AnalogInput15);
                }
                else
                {
                    AnalogInput15 = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                // AI16_Config selects which of IAH, OAFLOW or DATRESET later fills AnalogInput16.
                if (_activePoints.ContainsKey("ANALOGIN16_CONFIG"))
                {
                    AI16_Config = _deviceDataService.GetMultistateObj(_activePoints["ANALOGIN16_CONFIG"].ToString());
                    _multistateObjList.Add(AI16_Config);
                }
                else
                {
                    AI16_Config = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                // Hidden until UpdateConfiguredAnalogInputs replaces it through the notifying
                // property.
                AnalogInput16 = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false }; // this is a place holder...

                // AnalogInput17 follows AnalogInput16 here, although it is declared earlier in the
                // bindings.
                if (_activePoints.ContainsKey("LINEVOLTAGE"))
                {
                    AnalogInput17 = _deviceDataService.GetAnalogObj(_activePoints["LINEVOLTAGE"].ToString());
                    _analogObjList.Add(AnalogInput17);
                }
                else
                {
                    AnalogInput17 = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                // Outputs come last; an exception in any earlier block leaves all of them
                // unassigned.
                if (_activePoints.ContainsKey("EEV"))
                {
                    AnalogOutput1 = _deviceDataService.GetAnalogObj(_activePoints["EEV"].ToString());
                    _analogObjList.Add(AnalogOutput1);
                }
                else
                {
                    AnalogOutput1 = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("HGR"))
                {
                    AnalogOutput2 = _deviceDataService.GetAnalogObj(_activePoints["HGR"].ToString());
                    _analogObjList.Add(AnalogOutput2);
                }
                else
                {
                    AnalogOutput2 = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("ANALOGOUT3"))
                {
                    AnalogOutput3 = _deviceDataService.GetAnalogObj(_activePoints["ANALOGOUT3"].ToString());
                    _analogObjList.Add(AnalogOutput3);
                }
                else
                {
                    AnalogOutput3 = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("PREHEAT"))
                {
                    AnalogOutput4 = _deviceDataService.GetAnalogObj(_activePoints["PREHEAT"].ToString());
                    _analogObjList.Add(AnalogOutput4);
                }
                else
                {
                    AnalogOutput4 = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("PWMECMSUPPLYFAN"))
                {
                    PWMOutput1 = _deviceDataService.GetAnalogObj(_activePoints["PWMECMSUPPLYFAN"].ToString());
                    _analogObjList.Add(PWMOutput1);
                }
                else
                {
                    PWMOutput1 = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("PWM2"))
                {
                    PWMOutput2 = _deviceDataService.GetAnalogObj(_activePoints["PWM2"].ToString());
                    _analogObjList.Add(PWMOutput2);
                }
                else
                {
                    PWMOutput2 = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }
            }
            catch (Exception e)
            {
                // Passes the class name so the message identifies this screen.
                ShowDataPointExceptionMessage(GetType().Name, e);
            }
        }

        /// <summary>
        /// Chooses the object behind AnalogInput4, 14 and 16 from their config points. Each config
        /// value, parsed as an integer, is compared with the position of a state name in States;
        /// the first match whose source point is active wins, otherwise a hidden default is set.
        /// Example: if AI4_Config.States were {"Unused","Space Temp","LWT"} with PresentValue "2",
        /// AnalogInput4 gets the LWT object. Int32.Parse throws on a non-integer value, and nothing
        /// here catches it.
        /// </summary>
        private void UpdateConfiguredAnalogInputs()
        {
            /*start AI4 assignment*/
            if (_activePoints.ContainsKey("ANALOGIN4_CONFIG"))
            {
                // IndexOf returns -1 when a state name is not in States, so a branch can only
                // match a parsed value of -1 in that case.
                if ((Int32.Parse(AI4_Config.PresentValue) == AI4_Config.States.IndexOf("Space Temp")) && _activePoints.ContainsKey("SPACETEMPTENANTOVRD"))
                {
                    AnalogInput4 = _deviceDataService.GetAnalogObj(_activePoints["SPACETEMPTENANTOVRD"].ToString());
                }
                else if ((Int32.Parse(AI4_Config.PresentValue) == AI4_Config.States.IndexOf("LWT")) && _activePoints.ContainsKey("LWT"))
                {
                    AnalogInput4 = _deviceDataService.GetAnalogObj(_activePoints["LWT"].ToString());
                }
                else
                {
                    // Reached when the config names neither state or the chosen point is inactive.
                    // Assigning through the property raises PropertyChanged, so the view switches
                    // to the hidden object.
                    AnalogInput4 = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }
            }
            /*end AI4 assignment*/

            /*Start AI14 assignment */
            if (_activePoints.ContainsKey("ANALOGIN14_CONFIG"))
            {
                // Five candidate sources are tested in order. DATRESET is also a candidate for
                // AI16, so both inputs can end up showing that point.
                if ((Int32.Parse(AI14_Config.PresentValue) == AI14_Config.States.IndexOf("Duct Static Press")) && _activePoints.ContainsKey("DSP"))
                {
                    AnalogInput14 = _deviceDataService.GetAnalogObj(_activePoints["DSP"].ToString());
                }
                else if ((Int32.Parse(AI14_Config.PresentValue) == AI14_Config.States.IndexOf("Building Static Press")) && _activePoints.ContainsKey("BSP"))
                {
                    AnalogInput14 = _deviceDataService.GetAnalogObj(_activePoints["BSP"].ToString());
                }
                else if ((Int32.Parse(AI14_Config.PresentValue) == AI14_Config.States.IndexOf("CO2")) && _activePoints.ContainsKey("CO2"))
                {
                    AnalogInput14 = _deviceDataService.GetAnalogObj(_activePoints["CO2"].ToString());
                }
                else if ((Int32.Parse(AI14_Config.PresentValue) == AI14_Config.States.IndexOf("Fan Reset")) && _activePoints.ContainsKey("AIRESET"))
                {
                    AnalogInput14 = _deviceDataService.GetAnalogObj(_activePoints["AIRESET"].ToString());
                }
                else if ((Int32.Parse(AI14_Config.PresentValue) == AI14_Config.States.IndexOf("DAT Reset")) && _activePoints.ContainsKey("DATRESET"))
                {
                    AnalogInput14 = _deviceDataService.GetAnalogObj(_activePoints["DATRESET"].ToString());
                }
                else
                {
                    // Any AI14 value outside the five named states gives a hidden object.
                    AnalogInput14 = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                }
            }
            /*end AI14 assignment*/

            /*Start AI16 assignment */
            if (_activePoints.ContainsKey("ANALOGIN16_CONFIG"))
            {
                // Uses early returns instead of else-if. A match exits the whole method, which
                // skips nothing only because the AI16 block comes last; code added after it would
                // not run whenever AI16 matches.
                if ((Int32.Parse(AI16_Config.PresentValue) == AI16_Config.States.IndexOf("Indoor Humidity")) && _activePoints.ContainsKey("IAH"))
                {
                    AnalogInput16 = _deviceDataService.GetAnalogObj(_activePoints["IAH"].ToString());
                    return;
                }

                if ((Int32.Parse(AI16_Config.PresentValue) == AI16_Config.States.IndexOf("Outside Air Flow")) && _activePoints.ContainsKey("OAFLOW"))
                {
                    AnalogInput16 = _deviceDataService.GetAnalogObj(_activePoints["OAFLOW"].ToString());
                    return;
                }

                if ((Int32.Parse(AI16_Config.PresentValue) == AI16_Config.States.IndexOf("DAT Reset")) && _activePoints.ContainsKey("DATRESET"))
                {
                    AnalogInput16 = _deviceDataService.GetAnalogObj(_activePoints["DATRESET"].ToString());
                    return;
                }

                // Reached only when none of the three states matched with an active point.
                AnalogInput16 = new AnalogObj { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
            }
            /*end AI16 assignment*/
        }

        /// <summary>
        /// Handles DeviceVerified and checks the port carried by the event, not PortNumber. On
        /// success it clears _disconnect, expects 6 counts and sends seven requests: five group
        /// requests and two numeric reads, each tagged with the class name. With one ReadDone per
        /// request, events one to five lower _count from 6 to 1, the sixth applies configuration
        /// and lowers it to 0, and the seventh starts the timer.
        /// </summary>
        private async void OnConnected(DeviceVerifiedEventArgs args)
        {
            if (_commsDataService.IsConnected(args.PortNumber) && _deviceDataService.GetDeviceState() == DeviceState.Application)
            {
                _disconnect = false;
                // Set before the first await, so ReadDone events from these requests are counted
                // against this batch.
                _count = 6;
                // Groups 98 and 298 match the labels on the name lists above; 170, 12 and 297 are
                // requested the same way, each as a separate awaited call.
                await _usbSerialComms.GetGIDAsync(98, 0, GetType().Name);
                await _usbSerialComms.GetGIDAsync(298, 0, GetType().Name);
                await _usbSerialComms.GetGIDAsync(170, 0, GetType().Name);
                await _usbSerialComms.GetGIDAsync(12, 0, GetType().Name);
                await _usbSerialComms.GetGIDAsync(297, 0, GetType().Name);
                // Numeric reads follow the group requests, so the values arrive after the group
                // data has been requested.
                await _usbSerialComms.ReadNumericValueAsync(_gidPoints.ToArray(), false, GetType().Name);
                await _usbSerialComms.ReadNumericValueAsync(_ioPoints.ToArray(), false, GetType().Name);
            }
            else
            {
                // A failed check only stops polling; _disconnect, _count and _firstScan keep their
                // current values.
                pollingTimer?.Stop();
            }
        }

        /// <summary>
        /// Stops polling and resets the batch state, so the next connection counts a fresh batch
        /// and reapplies configuration. Setting _disconnect also stops a later ReadDone from
        /// restarting the timer.
        /// </summary>
        private void OnDisconnect()
        {
            _disconnect = true;
            pollingTimer?.Stop();
            _count = 0;
            _firstScan = false;
        }

        /// <summary>
        /// Only records the new port; reads are not started here, and ReadDataDone uses this port
        /// for its connection check.
        /// </summary>
        private void OnSelectedPortChanged(PortSelectedEventArgs obj)
        {
            this.PortNumber = obj.PortNumber;
        }

        /// <summary>
        /// Ignores ReadDone events tagged with another view model's name. While _count is positive,
        /// each event only counts down. Once _count is 0 or less, the next event restarts polling,
        /// provided the timer exists, the current port is connected, the timer is not already
        /// running and no disconnect has been seen.
        /// </summary>
        private void ReadDataDone(ReadDoneEventArgs args)
        {
            if (args.ViewModel == GetType().Name)
            {
                if (_count <= 0)
                {
                    // The IsEnabled test keeps an extra event from restarting a timer that is
                    // already running.
                    if ((pollingTimer != null) && (_commsDataService.IsConnected(PortNumber)) && !pollingTimer.IsEnabled && !_disconnect)
                    {
                        pollingTimer.Start();
                    }
                }
                else
                {
                    // The configuration step runs on the event that finds _count at 1 while
                    // _firstScan is false; in a batch started at 6 that is the sixth event, one
                    // before the event that restarts polling. Poll batches also start at 1, but by
                    // then _firstScan is already true.
                    if (!_firstScan && _count <= 1)
                    {
                        _firstScan = true;
                        UpdateConfiguredAnalogInputs();
                        SetConfigVisibility();
                    }
                    // Decrements after the configuration step, so the following event sees 0 and
                    // restarts polling.
                    --_count;
                }
            }
        }

        /// <summary>
        /// Runs the base sign-out handling first, then reapplies read/write visibility for the
        /// CurrentUser that results, followed by the configuration visibility. This is the same
        /// order as in the constructor, so the configuration rules are applied last.
        /// </summary>
        protected override void OnSignOut()
        {
            base.OnSignOut();
            SetObjectReadWriteVisibility(CurrentUser, _analogObjList, _multistateObjList, _stringObjList);
            SetConfigVisibility();
        }

        /// <summary>
        /// Each tick runs one poll batch: stop the timer so no tick arrives while reads are
        /// pending, set _count to 1 and read the data and I/O arrays. With one ReadDone per read,
        /// the first event lowers _count to 0 and the second restarts the timer, so the one-second
        /// interval runs from the end of one batch to the next tick.
        /// </summary>
        private async void OnTimerTick(object sender, EventArgs e)
        {
            // DispatcherTimer passes itself as sender; a call with a null sender does nothing.
            if (sender != null)
            {
                pollingTimer.Stop();

                // Set before the first await, so the count is already in place when this batch's
                // ReadDone events arrive.
                _count = 1;
                await _usbSerialComms.ReadNumericValueAsync(_gidPoints.ToArray(), false, GetType().Name);
                await _usbSerialComms.ReadNumericValueAsync(_ioPoints.ToArray(), false, GetType().Name);
            }
        }

        /// <summary>
        /// Hides each binary input or output whose config value is 0 and shows it for any other
        /// integer, so a config of 3 shows the point and the default "0" hides it. Every config
        /// must hold an integer string or Int32.Parse throws, and every object must already be
        /// assigned by LoadDataPoints.
        /// </summary>
        private void SetConfigVisibility()
        {
            BinaryInput1.Visibility = (Int32.Parse(BI1_Config.PresentValue) == 0) ? false : true;
            BinaryInput2.Visibility = (Int32.Parse(BI2_Config.PresentValue) == 0) ? false : true;
            BinaryInput3.Visibility = (Int32.Parse(BI3_Config.PresentValue) == 0) ? false : true;
            BinaryInput4.Visibility = (Int32.Parse(BI4_Config.PresentValue) == 0) ? false : true;
            BinaryInput5.Visibility = (Int32.Parse(BI5_Config.PresentValue) == 0) ? false : true;
            BinaryInput6.Visibility = (Int32.Parse(BI6_Config.PresentValue) == 0) ? false : true;
            BinaryInput7.Visibility = (Int32.Parse(BI7_Config.PresentValue) == 0) ? false : true;
            BinaryInput8.Visibility = (Int32.Parse(BI8_Config.PresentValue) == 0) ? false : true;

            // Binary outputs use the same zero-means-hidden rule as the inputs.
            BinaryOutput1.Visibility = (Int32.Parse(BO1_Config.PresentValue) == 0) ? false : true;
            BinaryOutput2.Visibility = (Int32.Parse(BO2_Config.PresentValue) == 0) ? false : true;
            BinaryOutput3.Visibility = (Int32.Parse(BO3_Config.PresentValue) == 0) ? false : true;
            BinaryOutput4.Visibility = (Int32.Parse(BO4_Config.PresentValue) == 0) ? false : true;
            BinaryOutput5.Visibility = (Int32.Parse(BO5_Config.PresentValue) == 0) ? false : true;
            BinaryOutput6.Visibility = (Int32.Parse(BO6_Config.PresentValue) == 0) ? false : true;
            BinaryOutput7.Visibility = (Int32.Parse(BO7_Config.PresentValue) == 0) ? false : true;
            BinaryOutput8.Visibility = (Int32.Parse(BO8_Config.PresentValue) == 0) ? false : true;
            BinaryOutput9.Visibility = (Int32.Parse(BO9_Config.PresentValue) == 0) ? false : true;
            BinaryOutput10.Visibility = (Int32.Parse(BO10_Config.PresentValue) == 0) ? false : true;
            BinaryOutput11.Visibility = (Int32.Parse(BO11_Config.PresentValue) == 0) ? false : true;
            BinaryOutput12.Visibility = (Int32.Parse(BO12_Config.PresentValue) == 0) ? false : true;
            BinaryOutput13.Visibility = (Int32.Parse(BO13_Config.PresentValue) == 0) ? false : true;
            BinaryOutput14.Visibility = (Int32.Parse(BO14_Config.PresentValue) == 0) ? false : true;

            // When ANALOGIN16_CONFIG is active, EffOAFlow shows only if its own point is active
            // and AI16 is set to "Outside Air Flow". Without that config the Visibility set by
            // LoadDataPoints is kept.
            if (_activePoints.ContainsKey("ANALOGIN16_CONFIG"))
            {
                EffOAFlow.Visibility = _activePoints.ContainsKey("EFFOAFLOW") ? (Int32.Parse(AI16_Config.PresentValue) == AI16_Config.States.IndexOf("Outside Air Flow")) : false;
            }

            // When ANALOGIN4_CONFIG is active, EffLWT shows only if its point is active and AI4 is
            // set to "LWT". Without that config its Visibility is left as loaded.
            if (_activePoints.ContainsKey("ANALOGIN4_CONFIG"))
            {
                EffLWT.Visibility = _activePoints.ContainsKey("EFFLWT") ? (Int32.Parse(AI4_Config.PresentValue) == AI4_Config.States.IndexOf("LWT")) : false;
            }
        }

        /// <summary>
        /// Runs on a pool thread from the constructor. It requests each string point one at a time,
        /// then the data and I/O arrays. Each skipped request lowers _count so the countdown
        /// matches the events expected. Example: with KEYPADAPPVERSION inactive, six requests go
        /// out and _count becomes 5; configuration applies on the fifth event and polling restarts
        /// on the sixth.
        /// </summary>
        private async Task InitialReads()
        {
            // Set before any request, so events from this batch count against it.
            _count = 6;
            if (_activePoints.ContainsKey("APPLICATIONVERSION"))
            {
                // The active point value itself is passed as the group argument here, while
                // OnConnected passes fixed group numbers.
                await _usbSerialComms.GetGIDAsync(_activePoints["APPLICATIONVERSION"], 0, GetType().Name);
            }
            else
            {
                // One fewer request means one fewer ReadDone to count down.
                _count--;
            }

            if (_activePoints.ContainsKey("UNITSOFTWARENUMBER"))
            {
                await _usbSerialComms.GetGIDAsync(_activePoints["UNITSOFTWARENUMBER"], 0, GetType().Name);
            }
            else
            {
                _count--;
            }

            if (_activePoints.ContainsKey("BOOTLOADERVERSION"))
            {
                await _usbSerialComms.GetGIDAsync(_activePoints["BOOTLOADERVERSION"], 0, GetType().Name);
            }
            else
            {
                _count--;
            }

            if (_activePoints.ContainsKey("KEYPADAPPVERSION"))
            {
                await _usbSerialComms.GetGIDAsync(_activePoints["KEYPADAPPVERSION"], 0, GetType().Name);
            }
            else
            {
                _count--;
            }

            if (_activePoints.ContainsKey("LONSOFTWARENUMBER"))
            {
                await _usbSerialComms.GetGIDAsync(_activePoints["LONSOFTWARENUMBER"], 0, GetType().Name);
            }
            else
            {
                _count--;
            }

            // Skipping the data read also lowers the expected count.
            if (_gidPoints.Count > 0)
            {
                await _usbSerialComms.ReadNumericValueAsync(_gidPoints.ToArray(), false, GetType().Name);
            }
            else
            {
                _count--;
            }

            // Last request of the batch; with one event per request, its ReadDone is the one that
            // finds _count at 0 and restarts polling.
            if (_ioPoints.Count > 0)
            {
                await _usbSerialComms.ReadNumericValueAsync(_ioPoints.ToArray(), false, GetType().Name);
            }
        }

        /// <summary>
        /// Stops polling, removes subscriptions, resets the shared counters and disposes Dashboard
        /// when its runtime type implements IDisposable.
        /// </summary>
        public void Dispose()
        {
            // Stopped first, so no tick starts new reads while the handlers are being removed.
            pollingTimer?.Stop();
            _eventAggregator.GetEvent<DeviceVerified>().Unsubscribe(OnConnected);
            _eventAggregator.GetEvent<ReadDone>().Unsubscribe(ReadDataDone);
            _eventAggregator.GetEvent<PortSelectedEvent>().Unsubscribe(OnSelectedPortChanged);
            _eventAggregator.GetEvent<SignOutEvent>().Unsubscribe(OnSignOut);
            // _count is static, so clearing it also resets the count seen by any other live
            // instance of this class.
            _count = 0;
            _firstScan = false;
            (Dashboard as IDisposable)?.Dispose();
        }
        #endregion
    }
}
