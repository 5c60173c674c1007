/*
 * A view model for a device's Network I/O screen that loads thirty named network points as analog
 * or multistate objects and lets the user edit, save, refresh or clear them over a USB serial
 * link. The constructor turns the point names into ids, builds the display objects, subscribes to
 * connection and read events and, if the device is ready, starts an initial read. Reads and writes
 * are tagged with this class's name, and OnReadDone uses that tag to pick out the reads that
 * concern this screen. _viewLoaded gates HasChanges, so edits only count after the first read has
 * finished. Dispose detaches every handler and can offer a last save.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using BelroLia.UI.DataServices;
using BelroLia.Model.DataObjects;
using BelroLia.UI.Views.Services;
using Prism.Commands;
using Prism.Events;
using System.Windows.Forms;
using BelroLia.UI.UtilityFunctions;
using BelroLia.UI.Event;
using BelroLia.UI.Communications.Serial.UsbSerial;

namespace BelroLia.UI.ViewModels
{
    /// <summary>
    /// Prism commands and event-aggregator subscriptions drive the screen; the base class supplies
    /// the shared point map, the object lists and the value-changed wiring used throughout.
    /// </summary>
    public class UV_NetworkIOViewModel : BaseViewModel, IDisposable
    {
        public AnalogObj NetworkSp { get; set; }

        public AnalogObj DATClgSp { get; set; }

        public AnalogObj DATHtgSp { get; set; }

        public AnalogObj SpOffset { get; set; }

        public AnalogObj FanSpeedCmd { get; set; }

        public AnalogObj SendHeartbeat { get; set; }

        public AnalogObj ReceiveHeartbeat { get; set; }

        public AnalogObj MinTimeout { get; set; }

        public AnalogObj OccCoolSpShift { get; set; }

        public AnalogObj StdbyCoolSpShift { get; set; }

        public AnalogObj OccHeatSpShift { get; set; }

        public AnalogObj StdbyHeatSpShift { get; set; }

        public AnalogObj MinOADposOvrd { get; set; }

        public AnalogObj SpaceTemp { get; set; }

        public AnalogObj OutdoorAirTemp { get; set; }

        public AnalogObj OutdoorRH { get; set; }

        public AnalogObj SpaceRH { get; set; }

        public AnalogObj SpaceCO2 { get; set; }

        public AnalogObj EWT { get; set; }

        public AnalogObj DATReheatSp { get; set; }

        public MultistateObj ApplicationMode { get; set; }

        public MultistateObj OccSensor { get; set; }

        public MultistateObj OccManualCmd { get; set; }

        public MultistateObj EnergyHoldOff { get; set; }

        public MultistateObj EmergencyOvrd { get; set; }

        public MultistateObj ResetFilter { get; set; }

        public MultistateObj AuxHeatEnable { get; set; }

        public MultistateObj EconomizerEnable { get; set; }

        public MultistateObj CompressorEnable { get; set; }

        public MultistateObj OccSchedule { get; set; }

        /// <summary>
        /// Writes to the backing field are ignored until _viewLoaded is true, so value updates made
        /// during the initial read cannot mark the screen dirty; SaveCommand's can-execute is
        /// re-raised on every set, even an ignored one.
        /// </summary>
        public override bool HasChanges
        {
            get => _hasChanges;
            set
            {
                // Both conditions must hold to store and notify: for example, setting true before
                // the first ReadDone leaves _hasChanges false and raises no property change,
                // though the Save button is still re-evaluated.
                if (_hasChanges != value && _viewLoaded)
                {
                    _hasChanges = value;
                    OnPropertyChanged(nameof(HasChanges));
                }
                ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Public and settable; OnSelectedPortChanged overwrites it whenever a port is picked, and
        /// every CanExecute method checks connection against this value.
        /// </summary>
        public string PortNumber { get; set; }

        /// <summary>
        /// A status view model built with the same services, serial object and port; it is disposed
        /// together with this one.
        /// </summary>
        public UV_StatusViewModel Dashboard { get; }

        public ICommand BackToHome { get; private set; }

        public ICommand SaveCommand { get; private set; }

        public ICommand RefreshCommand { get; private set; }

        public ICommand ClearNtwkSp { get; private set; }

        public ICommand ClearDATClgSp { get; private set; }

        public ICommand ClearDATHtgSp { get; private set; }

        public ICommand ClearSpOffset { get; private set; }

        public ICommand ClearFanSpdCmd { get; private set; }

        public ICommand ClearSndHrtbt { get; private set; }

        public ICommand ClearRcvHrtbt { get; private set; }

        public ICommand ClearMinTimeout { get; private set; }

        public ICommand ClearOccClSpShift { get; private set; }

        public ICommand ClearStdbyClSpShift { get; private set; }

        public ICommand ClearOccHtSpShift { get; private set; }

        public ICommand ClearStdbyHtSpShift { get; private set; }

        public ICommand ClearMinOADposOvrd { get; private set; }

        public ICommand ClearSpaceTemp { get; private set; }

        public ICommand ClearOAT { get; private set; }

        public ICommand ClearOutdoorRH { get; private set; }

        public ICommand ClearSpaceRH { get; private set; }

        public ICommand ClearSpaceCO2 { get; private set; }

        public ICommand ClearEWT { get; private set; }

        public ICommand ClearDATReheatSp { get; private set; }

        /// <summary>
        /// Ordered list of the data points to read to fill the Network I/O screen.
        /// </summary>
        private readonly List<string> _dataPoints = new List<string>
        {
            {"NETWORKSP"},
            {"NETWORKDATCOOLINGSP"},
            {"NETWORKDATHEATINGSP"},
            {"NETWORKSPOFFSET"},
            {"NETWORKFANSPDCMD"},
            {"SENDHEARTBEAT"},
            {"RECEIVEHEARTBEAT"},
            {"MINIMUMTIMEOUT"},
            {"LONOCCCOOLINGSPSHIFT"},
            {"LONSTANDBYCOOLINGSPSHIFT"},
            {"LONOCCHEATINGSPSHIFT"},
            {"LONSTANDBYHEATINGSPSHIFT"},
            {"MINOADAMPERPOSOVRD"},
            {"NETWORKSPACETEMP"},
            {"NETWORKOAT"},
            {"NETWORKOAH"},
            {"NETWORKIAH"},
            {"NETWORKSPACECO2"},
            {"NETWORKEWT"},
            {"NETWORKDATREHEATSP"},
            {"NETWORKAPPLICATIONMODE"},
            {"NETWORKOCCSENSOR"},
            {"NETWORKOCCMANUALCMD"},
            {"NETWORKENERGYHOLDOFF"},
            {"NETWORKEMERGENCYOVRD"},
            {"NETWORKRESETDIRTYFILTERALM"},
            {"NETWORKAUXHEATENABLE"},
            {"NETWORKECONOMIZERENABLE"},
            {"NETWORKCOMPENABLE"},
            {"NETWOKOCCSCHEDULE"},

        };

        /// <summary>
        /// Numeric ids produced from _dataPoints by CreatePointList; the whole array is passed to
        /// every read and to the save write, so Save writes every active point, not only edited
        /// ones.
        /// </summary>
        private readonly List<int> _gidPointsToWrite;

        /// <summary>
        /// The serial link shared with Dashboard; every read and write on this screen goes through
        /// it.
        /// </summary>
        private UsbSerialComms _usbSerialComms;
        /// <summary>
        /// Becomes true only in OnReadDone after the first read finishes, and false again on
        /// disconnect or dispose; it gates both HasChanges and the resubscribe-after-write branch.
        /// </summary>
        private bool _viewLoaded;

        /// <summary>
        /// Order matters here: the point map must be built before LoadData looks names up in it,
        /// and the ReadDone subscription must exist before the initial read is started, or its
        /// completion would be missed and _viewLoaded would never be set.
        /// </summary>
        public UV_NetworkIOViewModel(IDeviceDataService deviceDataService,
            ISerialCommsDataService serialCommsDataService,
            IMessageDialogService messageDialogService,
            IEventAggregator eventAggregator,
            UsbSerialComms serialPort, string portNumber)
            : base(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator)
        {
            BackToHome = new DelegateCommand(ExecuteBackToHome);
            _usbSerialComms = serialPort;
            PortNumber = portNumber;
            // Records which screen is showing in shared utility state, using the runtime type name
            // rather than a literal.
            Utilities.CurrentScreen = GetType().Name;
            // Fills _activePoints by reference (name to id) and returns the id list; any name in
            // _dataPoints that the device lacks is absent from the map, which LoadData and the
            // clear handlers both test with ContainsKey.
            _gidPointsToWrite = CreatePointList(_dataPoints, ref _activePoints);
            // Four event-aggregator subscriptions made here are the same four that Dispose
            // removes; adding one here without removing it there would keep this instance alive
            // and reacting after the screen closes.
            _eventAggregator.GetEvent<DeviceVerified>().Subscribe(OnConnected);
            _eventAggregator.GetEvent<PortSelectedEvent>().Subscribe(OnSelectedPortChanged);
            _eventAggregator.GetEvent<ReadDone>().Subscribe(OnReadDone);
            _eventAggregator.GetEvent<DisconnectEvent>().Subscribe(OnDisconnected);

            SaveCommand = new DelegateCommand(OnSaveExecute, OnSaveCanExecute);
            RefreshCommand = new DelegateCommand(OnRefreshExecute, OnRefreshCanExecute);
            ClearNtwkSp = new DelegateCommand(OnClearNetworkSpExecute, OnClearNetworkSpCanExecute);
            ClearDATClgSp = new DelegateCommand(OnClearDATClgSpExecute, OnClearDATClgSpCanExecute);
            ClearDATHtgSp = new DelegateCommand(OnClearDATHtgSpExecute, OnClearDATHtgSpCanExecute);
            ClearSpOffset = new DelegateCommand(OnClearSpOffsetExecute, OnClearSpOffsetCanExecute);
            ClearFanSpdCmd = new DelegateCommand(OnClearFanSpdCmdExecute, OnClearFanSpdCmdCanExecute);
            ClearSndHrtbt = new DelegateCommand(OnClearSndHrtbtExecute, OnClearSndHrtbtCanExecute);
            ClearRcvHrtbt = new DelegateCommand(OnClearRcvHrtbtExecute, OnClearRcvHrtbtCanExecute);
            ClearMinTimeout = new DelegateCommand(OnClearMinTimeoutExecute, OnClearMinTimeoutCanExecute);
            ClearOccClSpShift = new DelegateCommand(OnClearOccClSpShiftExecute, OnClearOccClSpShiftCanExecute);
            ClearStdbyClSpShift = new DelegateCommand(OnClearStdbyClSpShiftExecute, OnClearStdbyClSpShiftCanExecute);
            ClearOccHtSpShift = new DelegateCommand(OnClearOccHtSpShiftExecute, OnClearOccHtSpShiftCanExecute);
            ClearStdbyHtSpShift = new DelegateCommand(OnClearStdbyHtSpShiftExecute, OnClearStdbyHtSpShiftCanExecute);
            ClearMinOADposOvrd = new DelegateCommand(OnClearMinOADposOvrdExecute, OnClearMinOADposOvrdCanExecute);
            ClearSpaceTemp = new DelegateCommand(OnClearSpaceTempExecute, OnClearSpaceTempCanExecute);
            ClearOAT = new DelegateCommand(OnClearOATExecute, OnClearOATCanExecute);
            ClearOutdoorRH = new DelegateCommand(OnClearOutdoorRHExecute, OnClearOutdoorRHCanExecute);
            ClearSpaceRH = new DelegateCommand(OnClearSpaceRHExecute, OnClearSpaceRHCanExecute);
            ClearSpaceCO2 = new DelegateCommand(OnClearSpaceCO2Execute, OnClearSpaceCO2CanExecute);
            ClearEWT = new DelegateCommand(OnClearEWTExecute, OnClearEWTCanExecute);
            ClearDATReheatSp = new DelegateCommand(OnClearDATReheatSpExecute, OnClearDATReheatSpCanExecute);

            // Builds every property before the view binds; inactive points get hidden
            // placeholders, so no bound property is left null unless LoadData throws part way.
            LoadData();

            // Base-class check run once with the screen title, after the objects exist.
            InitialLoadCheck("Network I/O");

            // Created after LoadData, with the same port number and serial object so both view
            // models talk to one connection.
            Dashboard = new UV_StatusViewModel(deviceDataService, serialCommsDataService, messageDialogService,
                eventAggregator, serialPort, portNumber);
            // The initial read starts only when a port is set, that port is connected and the
            // device reports Application state; otherwise the screen waits for DeviceVerified to
            // trigger OnConnected.
            if (PortNumber != null && _commsDataService.IsConnected(PortNumber) && _deviceDataService.GetDeviceState() == DataServices.DeviceState.Application)
            {
                // Fire-and-forget on the thread pool so the constructor returns at once;
                // completion is seen only through the ReadDone event, with false as the second
                // argument, unlike Refresh which passes true.
                _ = Task.Run(() => _usbSerialComms.ReadNumericValueAsync(_gidPointsToWrite.ToArray(), false, GetType().Name));
            }
        }

        /// <summary>
        /// All twenty clear commands share this rule: enabled only while the current port reports
        /// connected; they are re-evaluated on connect and disconnect but not on a port change.
        /// </summary>
        private bool OnClearDATReheatSpCanExecute()
        {
            return _commsDataService.IsConnected(PortNumber);
        }

        /// <summary>
        /// Each clear handler follows one pattern: if the point exists on the device, detach the
        /// analog change handlers, set the display value to 32767.0 and write only that one id. If
        /// the point is inactive the command silently does nothing.
        /// </summary>
        private async void OnClearDATReheatSpExecute()
        {
            if (_activePoints.ContainsKey("NETWORKDATREHEATSP"))
            {
                // Handlers are detached before the value is assigned and stay detached until a
                // ReadDone with AfterWrite arrives for this view model, where OnReadDone
                // reattaches them.
                UnsubscribeValueChanged(_analogObjList);
                // The value is placed on the shared AnalogObj first so the write that follows
                // sends it; the text is a decimal literal, not a numeric type.
                DATReheatSp.PresentValue = "32767.0";
                // A single-element id array limits the write to this one point; verification is
                // off and the port is released afterwards, matching the Save path.
                await _usbSerialComms.WriteNumericValueAsync(new[] { _activePoints["NETWORKDATREHEATSP"] }, GetType().Name, writeVerification: false, releaseComPort: true);
            }
        }

        private bool OnClearEWTCanExecute()
        {
            return _commsDataService.IsConnected(PortNumber);
        }

        /// <summary>
        /// Same clear pattern applied to the EWT point.
        /// </summary>
        private async void OnClearEWTExecute()
        {
            if (_activePoints.ContainsKey("NETWORKEWT"))
            {
                UnsubscribeValueChanged(_analogObjList);
                EWT.PresentValue = "32767.0";
                await _usbSerialComms.WriteNumericValueAsync(new[] { _activePoints["NETWORKEWT"] }, GetType().Name, writeVerification: false, releaseComPort: true);
            }
        }

        private bool OnClearSpaceCO2CanExecute()
        {
            return _commsDataService.IsConnected(PortNumber);
        }

        /// <summary>
        /// Same clear pattern for the space CO2 point.
        /// </summary>
        private async void OnClearSpaceCO2Execute()
        {
            if (_activePoints.ContainsKey("NETWORKSPACECO2"))
            {
                UnsubscribeValueChanged(_analogObjList);
                SpaceCO2.PresentValue = "32767.0";
                await _usbSerialComms.WriteNumericValueAsync(new[] { _activePoints["NETWORKSPACECO2"] }, GetType().Name, writeVerification: false, releaseComPort: true);
            }
        }

        private bool OnClearSpaceRHCanExecute()
        {
            return _commsDataService.IsConnected(PortNumber);
        }

        /// <summary>
        /// SpaceRH is keyed by NETWORKIAH here and in LoadData; the name checked, the object
        /// changed and the id written must all match or another point would be cleared.
        /// </summary>
        private async void OnClearSpaceRHExecute()
        {
            if (_activePoints.ContainsKey("NETWORKIAH"))
            {
                UnsubscribeValueChanged(_analogObjList);
                SpaceRH.PresentValue = "32767.0";
                await _usbSerialComms.WriteNumericValueAsync(new[] { _activePoints["NETWORKIAH"] }, GetType().Name, writeVerification: false, releaseComPort: true);
            }
        }

        private bool OnClearOutdoorRHCanExecute()
        {
            return _commsDataService.IsConnected(PortNumber);
        }

        /// <summary>
        /// OutdoorRH is keyed by NETWORKOAH, consistent with LoadData.
        /// </summary>
        private async void OnClearOutdoorRHExecute()
        {
            if (_activePoints.ContainsKey("NETWORKOAH"))
            {
                UnsubscribeValueChanged(_analogObjList);
                OutdoorRH.PresentValue = "32767.0";
                await _usbSerialComms.WriteNumericValueAsync(new[] { _activePoints["NETWORKOAH"] }, GetType().Name, writeVerification: false, releaseComPort: true);
            }
        }

        private bool OnClearOATCanExecute()
        {
            return _commsDataService.IsConnected(PortNumber);
        }

        /// <summary>
        /// Clears OutdoorAirTemp through the NETWORKOAT id.
        /// </summary>
        private async void OnClearOATExecute()
        {
            if (_activePoints.ContainsKey("NETWORKOAT"))
            {
                UnsubscribeValueChanged(_analogObjList);
                OutdoorAirTemp.PresentValue = "32767.0";
                await _usbSerialComms.WriteNumericValueAsync(new[] { _activePoints["NETWORKOAT"] }, GetType().Name, writeVerification: false, releaseComPort: true);
            }
        }

        private bool OnClearSpaceTempCanExecute()
        {
            return _commsDataService.IsConnected(PortNumber);
        }

        /// <summary>
        /// Same clear pattern for the space temperature point.
        /// </summary>
        private async void OnClearSpaceTempExecute()
        {
            if (_activePoints.ContainsKey("NETWORKSPACETEMP"))
            {
                UnsubscribeValueChanged(_analogObjList);
                SpaceTemp.PresentValue = "32767.0";
                await _usbSerialComms.WriteNumericValueAsync(new[] { _activePoints["NETWORKSPACETEMP"] }, GetType().Name, writeVerification: false, releaseComPort: true);
            }
        }

        private bool OnClearMinOADposOvrdCanExecute()
        {
            return _commsDataService.IsConnected(PortNumber);
        }

        /// <summary>
        /// Clears the point named MINOADAMPERPOSOVRD, backing MinOADposOvrd.
        /// </summary>
        private async void OnClearMinOADposOvrdExecute()
        {
            if (_activePoints.ContainsKey("MINOADAMPERPOSOVRD"))
            {
                UnsubscribeValueChanged(_analogObjList);
                MinOADposOvrd.PresentValue = "32767.0";
                await _usbSerialComms.WriteNumericValueAsync(new[] { _activePoints["MINOADAMPERPOSOVRD"] }, GetType().Name, writeVerification: false, releaseComPort: true);
            }
        }

        private bool OnClearStdbyHtSpShiftCanExecute()
        {
            return _commsDataService.IsConnected(PortNumber);
        }

        /// <summary>
        /// Same clear pattern for the standby heating shift point.
        /// </summary>
        private async void OnClearStdbyHtSpShiftExecute()
        {
            if (_activePoints.ContainsKey("LONSTANDBYHEATINGSPSHIFT"))
            {
                UnsubscribeValueChanged(_analogObjList);
                StdbyHeatSpShift.PresentValue = "32767.0";
                await _usbSerialComms.WriteNumericValueAsync(new[] { _activePoints["LONSTANDBYHEATINGSPSHIFT"] }, GetType().Name, writeVerification: false, releaseComPort: true);
            }
        }

        private bool OnClearOccHtSpShiftCanExecute()
        {
            return _commsDataService.IsConnected(PortNumber);
        }

        /// <summary>
        /// Same clear pattern for the occupied heating shift point.
        /// </summary>
        private async void OnClearOccHtSpShiftExecute()
        {
            if (_activePoints.ContainsKey("LONOCCHEATINGSPSHIFT"))
            {
                UnsubscribeValueChanged(_analogObjList);
                OccHeatSpShift.PresentValue = "32767.0";
                await _usbSerialComms.WriteNumericValueAsync(new[] { _activePoints["LONOCCHEATINGSPSHIFT"] }, GetType().Name, writeVerification: false, releaseComPort: true);
            }
        }

        private bool OnClearStdbyClSpShiftCanExecute()
        {
            return _commsDataService.IsConnected(PortNumber);
        }

        /// <summary>
        /// Same clear pattern for the standby cooling shift point.
        /// </summary>
        private async void OnClearStdbyClSpShiftExecute()
        {
            if (_activePoints.ContainsKey("LONSTANDBYCOOLINGSPSHIFT"))
            {
                UnsubscribeValueChanged(_analogObjList);
                StdbyCoolSpShift.PresentValue = "32767.0";
                await _usbSerialComms.WriteNumericValueAsync(new[] { _activePoints["LONSTANDBYCOOLINGSPSHIFT"] }, GetType().Name, writeVerification: false, releaseComPort: true);
            }
        }

        private bool OnClearOccClSpShiftCanExecute()
        {
            return _commsDataService.IsConnected(PortNumber);
        }

        /// <summary>
        /// Same clear pattern for the occupied cooling shift point.
        /// </summary>
        private async void OnClearOccClSpShiftExecute()
        {
            if (_activePoints.ContainsKey("LONOCCCOOLINGSPSHIFT"))
            {
                UnsubscribeValueChanged(_analogObjList);
                OccCoolSpShift.PresentValue = "32767.0";
                await _usbSerialComms.WriteNumericValueAsync(new[] { _activePoints["LONOCCCOOLINGSPSHIFT"] }, GetType().Name, writeVerification: false, releaseComPort: true);
            }
        }

        private bool OnClearMinTimeoutCanExecute()
        {
            return _commsDataService.IsConnected(PortNumber);
        }

        /// <summary>
        /// Same clear pattern for the MINIMUMTIMEOUT point.
        /// </summary>
        private async void OnClearMinTimeoutExecute()
        {
            if (_activePoints.ContainsKey("MINIMUMTIMEOUT"))
            {
                UnsubscribeValueChanged(_analogObjList);
                MinTimeout.PresentValue = "32767.0";
                await _usbSerialComms.WriteNumericValueAsync(new[] { _activePoints["MINIMUMTIMEOUT"] }, GetType().Name, writeVerification: false, releaseComPort: true);
            }
        }

        private bool OnClearRcvHrtbtCanExecute()
        {
            return _commsDataService.IsConnected(PortNumber);
        }

        /// <summary>
        /// Same clear pattern for the RECEIVEHEARTBEAT point.
        /// </summary>
        private async void OnClearRcvHrtbtExecute()
        {
            if (_activePoints.ContainsKey("RECEIVEHEARTBEAT"))
            {
                UnsubscribeValueChanged(_analogObjList);
                ReceiveHeartbeat.PresentValue = "32767.0";
                await _usbSerialComms.WriteNumericValueAsync(new[] { _activePoints["RECEIVEHEARTBEAT"] }, GetType().Name, writeVerification: false, releaseComPort: true);
            }
        }

        private bool OnClearSndHrtbtCanExecute()
        {
            return _commsDataService.IsConnected(PortNumber);
        }

        /// <summary>
        /// Same clear pattern for the SENDHEARTBEAT point.
        /// </summary>
        private async void OnClearSndHrtbtExecute()
        {
            if (_activePoints.ContainsKey("SENDHEARTBEAT"))
            {
                UnsubscribeValueChanged(_analogObjList);
                SendHeartbeat.PresentValue = "32767.0";
                await _usbSerialComms.WriteNumericValueAsync(new[] { _activePoints["SENDHEARTBEAT"] }, GetType().Name, writeVerification: false, releaseComPort: true);
            }
        }

        private bool OnClearFanSpdCmdCanExecute()
        {
            return _commsDataService.IsConnected(PortNumber);
        }

        /// <summary>
        /// Same clear pattern for the fan speed command point.
        /// </summary>
        private async void OnClearFanSpdCmdExecute()
        {
            if (_activePoints.ContainsKey("NETWORKFANSPDCMD"))
            {
                UnsubscribeValueChanged(_analogObjList);
                FanSpeedCmd.PresentValue = "32767.0";
                await _usbSerialComms.WriteNumericValueAsync(new[] { _activePoints["NETWORKFANSPDCMD"] }, GetType().Name, writeVerification: false, releaseComPort: true);
            }
        }

        private bool OnClearSpOffsetCanExecute()
        {
            return _commsDataService.IsConnected(PortNumber);
        }

        /// <summary>
        /// Same clear pattern for the setpoint offset point.
        /// </summary>
        private async void OnClearSpOffsetExecute()
        {
            if (_activePoints.ContainsKey("NETWORKSPOFFSET"))
            {
                UnsubscribeValueChanged(_analogObjList);
                SpOffset.PresentValue = "32767.0";
                await _usbSerialComms.WriteNumericValueAsync(new[] { _activePoints["NETWORKSPOFFSET"] }, GetType().Name, writeVerification: false, releaseComPort: true);
            }
        }

        private bool OnClearDATHtgSpCanExecute()
        {
            return _commsDataService.IsConnected(PortNumber);
        }

        /// <summary>
        /// Same clear pattern for the DAT heating setpoint point.
        /// </summary>
        private async void OnClearDATHtgSpExecute()
        {
            if (_activePoints.ContainsKey("NETWORKDATHEATINGSP"))
            {
                UnsubscribeValueChanged(_analogObjList);
                DATHtgSp.PresentValue = "32767.0";
                await _usbSerialComms.WriteNumericValueAsync(new[] { _activePoints["NETWORKDATHEATINGSP"] }, GetType().Name, writeVerification: false, releaseComPort: true);
            }
        }

        private bool OnClearDATClgSpCanExecute()
        {
            return _commsDataService.IsConnected(PortNumber);
        }

        /// <summary>
        /// Same clear pattern for the DAT cooling setpoint point.
        /// </summary>
        private async void OnClearDATClgSpExecute()
        {
            if (_activePoints.ContainsKey("NETWORKDATCOOLINGSP"))
            {
                UnsubscribeValueChanged(_analogObjList);
                DATClgSp.PresentValue = "32767.0";
                await _usbSerialComms.WriteNumericValueAsync(new[] { _activePoints["NETWORKDATCOOLINGSP"] }, GetType().Name, writeVerification: false, releaseComPort: true);
            }
        }

        private bool OnClearNetworkSpCanExecute()
        {
            return _commsDataService.IsConnected(PortNumber);
        }

        /// <summary>
        /// Same clear pattern for the NETWORKSP point.
        /// </summary>
        private async void OnClearNetworkSpExecute()
        {
            if (_activePoints.ContainsKey("NETWORKSP"))
            {
                UnsubscribeValueChanged(_analogObjList);
                NetworkSp.PresentValue = "32767.0";
                await _usbSerialComms.WriteNumericValueAsync(new[] { _activePoints["NETWORKSP"] }, GetType().Name, writeVerification: false, releaseComPort: true);
            }
        }

        /// <summary>
        /// Unlike the clear commands, this checks for a null port before asking the data service.
        /// </summary>
        private bool OnRefreshCanExecute()
        {
            return PortNumber != null && _commsDataService.IsConnected(PortNumber);
        }

        /// <summary>
        /// Only a Yes answer proceeds; No and Cancel both do nothing. The read covers every point
        /// in _gidPointsToWrite.
        /// </summary>
        private async void OnRefreshExecute()
        {
            if (MessageBox.Show("Do you want to refresh the Network I/O? This action cannot be undone.", "Refresh",
                    MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // Awaited, unlike the constructor's read, so the success message appears only
                // after the read call returns; the true flag differs from the other reads.
                await _usbSerialComms.ReadNumericValueAsync(_gidPointsToWrite.ToArray(), true, GetType().Name);
                // Shown whenever the awaited read returns without throwing; nothing here inspects
                // a result.
                _messageDialogService.ShowAlertDialog("Network I/O has been successfully refreshed!", "Success", MessageIcon.Information);
            }
        }

        /// <summary>
        /// Has a side effect: it recomputes HasErrors each time the command is queried. Example:
        /// twenty active analog objects with one HasError set gives HasErrors true and returns
        /// false even when HasChanges is true.
        /// </summary>
        private bool OnSaveCanExecute()
        {
            // Reset first so a cleared error does not keep Save disabled; the loop then stops at
            // the first analog object with an error. Multistate objects are not checked.
            HasErrors = false;
            try
            {
                foreach (AnalogObj analogObj in _analogObjList)
                {
                    if (analogObj.HasError)
                    {
                        HasErrors = true;
                        break;
                    }
                }

                // With no port selected this falls through to return false.
                if (PortNumber != null)
                {
                    // Save is enabled only when all three hold: no analog errors, unsaved changes
                    // and a live connection.
                    return !HasErrors && HasChanges && _commsDataService.IsConnected(PortNumber);
                }
            }
            catch (Exception exc)
            {
                // Any exception, including one from the connection query, is shown in full in a
                // dialog and Save stays disabled.
                _messageDialogService.ShowAlertDialog($"{exc}", "UV_NetworkIO OnSaveCanExecute Error", MessageIcon.Error);
            }
            return false;
        }

        /// <summary>
        /// Writes every active point, not just edited ones, after a Yes confirmation.
        /// </summary>
        private async void OnSaveExecute()
        {
            if (MessageBox.Show("Changes have been made. Do you want to save the changes?", "Save Changes", MessageBoxButtons.YesNoCancel,
                    MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // Detaching analog handlers here means value changes during the write are not
                // counted as edits; OnReadDone's AfterWrite branch reattaches them and resets
                // HasChanges.
                UnsubscribeValueChanged(_analogObjList);
                // Verification is off on this path, while the save offered from Dispose turns it
                // on.
                await _usbSerialComms.WriteNumericValueAsync(_gidPointsToWrite.ToArray(), GetType().Name, writeVerification: false, releaseComPort: true);
                // Base-class confirmation shown once the write call returns.
                ShowChangesSaved();
            }
        }

        /// <summary>
        /// Only Save and Refresh are re-evaluated for the new port; the clear commands keep their
        /// old enabled state until the next connect or disconnect event.
        /// </summary>
        private void OnSelectedPortChanged(PortSelectedEventArgs obj)
        {
            // Replaces the port for all later connection checks; it does not trigger a read.
            PortNumber = obj.PortNumber;
            ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)RefreshCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Checks the port carried in the event, not PortNumber, before reading, then re-evaluates
        /// every command whether or not a read happened.
        /// </summary>
        private async void OnConnected(DeviceVerifiedEventArgs args)
        {
            // The read runs with the false flag, like the constructor's initial read.
            if (_commsDataService.IsConnected(args.PortNumber))
            {
                // Awaited, so the command refresh below runs after the read call returns;
                // _viewLoaded is set later, by the matching ReadDone event.
                await _usbSerialComms.ReadNumericValueAsync(_gidPointsToWrite.ToArray(), false, GetType().Name);
            }
            ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)RefreshCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)ClearNtwkSp).RaiseCanExecuteChanged();
            ((DelegateCommand)ClearDATClgSp).RaiseCanExecuteChanged();
            ((DelegateCommand)ClearDATHtgSp).RaiseCanExecuteChanged();
            ((DelegateCommand)ClearSpOffset).RaiseCanExecuteChanged();
            ((DelegateCommand)ClearFanSpdCmd).RaiseCanExecuteChanged();
            ((DelegateCommand)ClearSndHrtbt).RaiseCanExecuteChanged();
            ((DelegateCommand)ClearRcvHrtbt).RaiseCanExecuteChanged();
            ((DelegateCommand)ClearMinTimeout).RaiseCanExecuteChanged();
            ((DelegateCommand)ClearOccClSpShift).RaiseCanExecuteChanged();
            ((DelegateCommand)ClearStdbyClSpShift).RaiseCanExecuteChanged();
            ((DelegateCommand)ClearOccHtSpShift).RaiseCanExecuteChanged();
            ((DelegateCommand)ClearStdbyHtSpShift).RaiseCanExecuteChanged();
            ((DelegateCommand)ClearMinOADposOvrd).RaiseCanExecuteChanged();
            ((DelegateCommand)ClearSpaceTemp).RaiseCanExecuteChanged();
            ((DelegateCommand)ClearOAT).RaiseCanExecuteChanged();
            ((DelegateCommand)ClearOutdoorRH).RaiseCanExecuteChanged();
            ((DelegateCommand)ClearSpaceRH).RaiseCanExecuteChanged();
            ((DelegateCommand)ClearSpaceCO2).RaiseCanExecuteChanged();
            ((DelegateCommand)ClearEWT).RaiseCanExecuteChanged();
            ((DelegateCommand)ClearDATReheatSp).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Resets the screen so a later reconnect behaves like a first load: the next ReadDone
        /// takes the not-loaded branch and resubscribes.
        /// </summary>
        private void OnDisconnected()
        {
            // Must run before _viewLoaded is cleared; the HasChanges setter ignores writes once
            // _viewLoaded is false, so reversing these two lines would leave a stale true.
            HasChanges = false;
            _viewLoaded = false;
            // Only analog handlers are detached here; multistate handlers attached on first load
            // are not touched.
            UnsubscribeValueChanged(_analogObjList);
            ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)RefreshCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)ClearNtwkSp).RaiseCanExecuteChanged();
            ((DelegateCommand)ClearDATClgSp).RaiseCanExecuteChanged();
            ((DelegateCommand)ClearDATHtgSp).RaiseCanExecuteChanged();
            ((DelegateCommand)ClearSpOffset).RaiseCanExecuteChanged();
            ((DelegateCommand)ClearFanSpdCmd).RaiseCanExecuteChanged();
            ((DelegateCommand)ClearSndHrtbt).RaiseCanExecuteChanged();
            ((DelegateCommand)ClearRcvHrtbt).RaiseCanExecuteChanged();
            ((DelegateCommand)ClearMinTimeout).RaiseCanExecuteChanged();
            ((DelegateCommand)ClearOccClSpShift).RaiseCanExecuteChanged();
            ((DelegateCommand)ClearStdbyClSpShift).RaiseCanExecuteChanged();
            ((DelegateCommand)ClearOccHtSpShift).RaiseCanExecuteChanged();
            ((DelegateCommand)ClearStdbyHtSpShift).RaiseCanExecuteChanged();
            ((DelegateCommand)ClearMinOADposOvrd).RaiseCanExecuteChanged();
            ((DelegateCommand)ClearSpaceTemp).RaiseCanExecuteChanged();
            ((DelegateCommand)ClearOAT).RaiseCanExecuteChanged();
            ((DelegateCommand)ClearOutdoorRH).RaiseCanExecuteChanged();
            ((DelegateCommand)ClearSpaceRH).RaiseCanExecuteChanged();
            ((DelegateCommand)ClearSpaceCO2).RaiseCanExecuteChanged();
            ((DelegateCommand)ClearEWT).RaiseCanExecuteChanged();
            ((DelegateCommand)ClearDATReheatSp).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Builds one display object per point: from the device data service when the name is
        /// active, otherwise a hidden placeholder. Only device-backed objects join _analogObjList
        /// or _multistateObjList, so placeholders are never subscribed, error-checked or written.
        /// </summary>
        private void LoadData()
        {
            try
            {
                // The id from _activePoints is turned into a string key for GetAnalogObj, while
                // the same id is passed as a number to the serial reads and writes.
                if (_activePoints.ContainsKey("NETWORKSP"))
                {
                    NetworkSp = _deviceDataService.GetAnalogObj(_activePoints["NETWORKSP"].ToString());
                    _analogObjList.Add(NetworkSp);

                }
                else
                {
                    // Placeholder for a point the device lacks: value 0, no units and Visibility
                    // false, which gives the binding a non-null object to hide.
                    NetworkSp = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("NETWORKDATCOOLINGSP"))
                {
                    DATClgSp = _deviceDataService.GetAnalogObj(_activePoints["NETWORKDATCOOLINGSP"].ToString());
                    _analogObjList.Add(DATClgSp);

                }
                else
                {
                    DATClgSp = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("NETWORKDATHEATINGSP"))
                {
                    DATHtgSp = _deviceDataService.GetAnalogObj(_activePoints["NETWORKDATHEATINGSP"].ToString());
                    _analogObjList.Add(DATHtgSp);

                }
                else
                {
                    DATHtgSp = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("NETWORKSPOFFSET"))
                {
                    SpOffset = _deviceDataService.GetAnalogObj(_activePoints["NETWORKSPOFFSET"].ToString());
                    _analogObjList.Add(SpOffset);

                }
                else
                {
                    SpOffset = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("NETWORKFANSPDCMD"))
                {
                    FanSpeedCmd = _deviceDataService.GetAnalogObj(_activePoints["NETWORKFANSPDCMD"].ToString());
                    _analogObjList.Add(FanSpeedCmd);

                }
                else
                {
                    FanSpeedCmd = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("SENDHEARTBEAT"))
                {
                    SendHeartbeat = _deviceDataService.GetAnalogObj(_activePoints["SENDHEARTBEAT"].ToString());
                    _analogObjList.Add(SendHeartbeat);

                }
                else
                {
                    SendHeartbeat = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("RECEIVEHEARTBEAT"))
                {
                    ReceiveHeartbeat = _deviceDataService.GetAnalogObj(_activePoints["RECEIVEHEARTBEAT"].ToString());
                    _analogObjList.Add(ReceiveHeartbeat);

                }
                else
                {
                    ReceiveHeartbeat = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("MINIMUMTIMEOUT"))
                {
                    MinTimeout = _deviceDataService.GetAnalogObj(_activePoints["MINIMUMTIMEOUT"].ToString());
                    _analogObjList.Add(MinTimeout);

                }
                else
                {
                    MinTimeout = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("LONOCCCOOLINGSPSHIFT"))
                {
                    OccCoolSpShift = _deviceDataService.GetAnalogObj(_activePoints["LONOCCCOOLINGSPSHIFT"].ToString());
                    _analogObjList.Add(OccCoolSpShift);

                }
                else
                {
                    OccCoolSpShift = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("LONSTANDBYCOOLINGSPSHIFT"))
                {
                    StdbyCoolSpShift = _deviceDataService.GetAnalogObj(_activePoints["LONSTANDBYCOOLINGSPSHIFT"].ToString());
                    _analogObjList.Add(StdbyCoolSpShift);

                }
                else
                {
                    StdbyCoolSpShift = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("LONOCCHEATINGSPSHIFT"))
                {
                    OccHeatSpShift = _deviceDataService.GetAnalogObj(_activePoints["LONOCCHEATINGSPSHIFT"].ToString());
                    _analogObjList.Add(OccHeatSpShift);

                }
                else
                {
                    OccHeatSpShift = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("LONSTANDBYHEATINGSPSHIFT"))
                {
                    StdbyHeatSpShift = _deviceDataService.GetAnalogObj(_activePoints["LONSTANDBYHEATINGSPSHIFT"].ToString());
                    _analogObjList.Add(StdbyHeatSpShift);

                }
                else
                {
                    StdbyHeatSpShift = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("MINOADAMPERPOSOVRD"))
                {
                    MinOADposOvrd = _deviceDataService.GetAnalogObj(_activePoints["MINOADAMPERPOSOVRD"].ToString());
                    _analogObjList.Add(MinOADposOvrd);

                }
                else
                {
                    MinOADposOvrd = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("NETWORKSPACETEMP"))
                {
                    SpaceTemp = _deviceDataService.GetAnalogObj(_activePoints["NETWORKSPACETEMP"].ToString());
                    _analogObjList.Add(SpaceTemp);

                }
                else
                {
                    SpaceTemp = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("NETWORKOAT"))
                {
                    OutdoorAirTemp = _deviceDataService.GetAnalogObj(_activePoints["NETWORKOAT"].ToString());
                    _analogObjList.Add(OutdoorAirTemp);

                }
                else
                {
                    OutdoorAirTemp = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("NETWORKOAH"))
                {
                    OutdoorRH = _deviceDataService.GetAnalogObj(_activePoints["NETWORKOAH"].ToString());
                    _analogObjList.Add(OutdoorRH);

                }
                else
                {
                    OutdoorRH = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("NETWORKIAH"))
                {
                    SpaceRH = _deviceDataService.GetAnalogObj(_activePoints["NETWORKIAH"].ToString());
                    _analogObjList.Add(SpaceRH);

                }
                else
                {
                    SpaceRH = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("NETWORKSPACECO2"))
                {
                    SpaceCO2 = _deviceDataService.GetAnalogObj(_activePoints["NETWORKSPACECO2"].ToString());
                    _analogObjList.Add(SpaceCO2);

                }
                else
                {
                    SpaceCO2 = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("NETWORKEWT"))
                {
                    EWT = _deviceDataService.GetAnalogObj(_activePoints["NETWORKEWT"].ToString());
                    _analogObjList.Add(EWT);

                }
                else
                {
                    EWT = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("NETWORKDATREHEATSP"))
                {
                    DATReheatSp = _deviceDataService.GetAnalogObj(_activePoints["NETWORKDATREHEATSP"].ToString());
                    _analogObjList.Add(DATReheatSp);

                }
                else
                {
                    DATReheatSp = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                // Multistate points follow the same pattern but go to _multistateObjList, which
                // only first load and Dispose subscribe or unsubscribe.
                if (_activePoints.ContainsKey("NETWORKAPPLICATIONMODE"))
                {
                    ApplicationMode = _deviceDataService.GetMultistateObj(_activePoints["NETWORKAPPLICATIONMODE"].ToString());
                    _multistateObjList.Add(ApplicationMode);
                }
                else
                {
                    // Multistate placeholder with a single "---" state so a bound state list is
                    // never empty.
                    ApplicationMode = new MultistateObj
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("NETWORKOCCSENSOR"))
                {
                    OccSensor = _deviceDataService.GetMultistateObj(_activePoints["NETWORKOCCSENSOR"].ToString());
                    _multistateObjList.Add(OccSensor);
                }
                else
                {
                    OccSensor = new MultistateObj
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("NETWORKOCCMANUALCMD"))
                {
                    OccManualCmd = _deviceDataService.GetMultistateObj(_activePoints["NETWORKOCCMANUALCMD"].ToString());
                    _multistateObjList.Add(OccManualCmd);
                }
                else
                {
                    OccManualCmd = new MultistateObj
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("NETWORKENERGYHOLDOFF"))
                {
                    EnergyHoldOff = _deviceDataService.GetMultistateObj(_activePoints["NETWORKENERGYHOLDOFF"].ToString());
                    _multistateObjList.Add(EnergyHoldOff);
                }
                else
                {
                    EnergyHoldOff = new MultistateObj
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("NETWORKEMERGENCYOVRD"))
                {
                    EmergencyOvrd = _deviceDataService.GetMultistateObj(_activePoints["NETWORKEMERGENCYOVRD"].ToString());
                    _multistateObjList.Add(EmergencyOvrd);
                }
                else
                {
                    EmergencyOvrd = new MultistateObj
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("NETWORKRESETDIRTYFILTERALM"))
                {
                    ResetFilter = _deviceDataService.GetMultistateObj(_activePoints["NETWORKRESETDIRTYFILTERALM"].ToString());
                    _multistateObjList.Add(ResetFilter);
                }
                else
                {
                    ResetFilter = new MultistateObj
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("NETWORKAUXHEATENABLE"))
                {
                    AuxHeatEnable = _deviceDataService.GetMultistateObj(_activePoints["NETWORKAUXHEATENABLE"].ToString());
                    _multistateObjList.Add(AuxHeatEnable);
                }
                else
                {
                    AuxHeatEnable = new MultistateObj
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("NETWORKECONOMIZERENABLE"))
                {
                    EconomizerEnable = _deviceDataService.GetMultistateObj(_activePoints["NETWORKECONOMIZERENABLE"].ToString());
                    _multistateObjList.Add(EconomizerEnable);
                }
                else
                {
                    EconomizerEnable = new MultistateObj
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("NETWORKCOMPENABLE"))
                {
                    CompressorEnable = _deviceDataService.GetMultistateObj(_activePoints["NETWORKCOMPENABLE"].ToString());
                    _multistateObjList.Add(CompressorEnable);
                }
                else
                {
                    CompressorEnable = new MultistateObj
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                // The key here must match the spelling in _dataPoints exactly, NETWOKOCCSCHEDULE,
                // or the lookup fails and a placeholder is used.
                if (_activePoints.ContainsKey("NETWOKOCCSCHEDULE"))
                {
                    OccSchedule = _deviceDataService.GetMultistateObj(_activePoints["NETWOKOCCSCHEDULE"].ToString());
                    _multistateObjList.Add(OccSchedule);
                }
                else
                {
                    OccSchedule = new MultistateObj
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }
            }
            catch (Exception exception)
            {
                // One try covers all thirty points, so an exception stops the remaining
                // assignments and those properties stay null; the base class reports the error
                // with this type's name.
                ShowDataPointExceptionMessage(GetType().Name, exception);
            }
        }

        /// <summary>
        /// Every read and write is tagged with GetType().Name, so events from other screens sharing
        /// the aggregator are ignored. At most one branch runs per event, because the first needs
        /// _viewLoaded true and the second needs it false.
        /// </summary>
        private void OnReadDone(ReadDoneEventArgs args)
        {
            if (args.ViewModel == GetType().Name)
            {
                // Completes the save and clear paths: after their write, analog handlers are
                // reattached and the dirty flag is cleared. Multistate handlers are not touched in
                // this branch.
                if (_viewLoaded && args.AfterWrite)
                {
                    SubscribeValueChanged(_analogObjList);
                    HasChanges = false;
                }

                // The first read to finish after construction or reconnect lands here.
                if (!_viewLoaded)
                {
                    // Set before HasChanges is reset, because the setter ignores writes while
                    // _viewLoaded is false; the subscription also comes after the values are
                    // loaded, so the initial values are not counted as edits.
                    _viewLoaded = true;
                    SubscribeValueChanged(_analogObjList, _multistateObjList);
                    HasChanges = false;
                }
            }
        }

        /// <summary>
        /// Navigation goes through the aggregator: it publishes the Home tool name and leaves any
        /// cleanup to Dispose.
        /// </summary>
        private void ExecuteBackToHome()
        {
            _eventAggregator.GetEvent<ChangeToolsView>()
                .Publish(new ChangeToolsViewArgs
                { ViewModelName = ToolMenu.Home.ToString() });
        }

        /// <summary>
        /// Unsubscribes first so no event can reach this instance during the save prompt. The
        /// HasChanges test must read the flag before it is reset below.
        /// </summary>
        public void Dispose()
        {
            _eventAggregator.GetEvent<DeviceVerified>().Unsubscribe(OnConnected);
            _eventAggregator.GetEvent<PortSelectedEvent>().Unsubscribe(OnSelectedPortChanged);
            _eventAggregator.GetEvent<ReadDone>().Unsubscribe(OnReadDone);
            _eventAggregator.GetEvent<DisconnectEvent>().Unsubscribe(OnDisconnected);

            // The prompt appears only when unsaved changes exist; the text ends with a newline.
            if (HasChanges && _messageDialogService.ShowYesNoDialog("Changes have been made.  Do you wish to save the changes?" + Environment.NewLine, "Save Changes", MessageIcon.Question) == MessageDialogResult.Yes)
            {
                // Fire-and-forget, with verification on and the port released afterwards; Dispose
                // does not wait, and the handlers are already gone, so no ReadDone is handled
                // here.
                _ = Task.Run(() => _usbSerialComms.WriteNumericValueAsync(_gidPointsToWrite.ToArray(), GetType().Name, writeVerification: true, releaseComPort: true));
            }

            // Reset while _viewLoaded is still true so the setter accepts it, then the view is
            // marked unloaded.
            HasChanges = false;
            _viewLoaded = false;
            // Detaches both analog and multistate handlers, covering the multistate ones that
            // OnDisconnected leaves attached.
            UnsubscribeValueChanged(_analogObjList, _multistateObjList);
            // The status view model shares the serial object, so it is disposed with this screen
            // rather than on its own.
            Dashboard.Dispose();
        }
    }
}
