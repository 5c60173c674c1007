/*
 * Runs the main window: it keeps the serial port list current, connects to and disconnects from
 * the controller, identifies the unit model, loads that model's point table from a CSV file and
 * swaps the child view model shown in the content area. The menu, Connect and Stop/E-Stop commands
 * decide availability from InDownload, CurrentView, the device state and the link state, and
 * event-aggregator handlers re-query them when those inputs change. After a port opens,
 * OnConnection reads the model string, OnReadDone and ConnectedDevice publish OpenViewEvent, and
 * OnOpenView runs Startup and LoadDataTableAsync before showing the unit view. SetDataObjects then
 * binds the header points and starts a 2-second polling cycle that alternates with ping replies.
 * The static SerialPort, several static flags and _activePoints (read with the names in
 * _dataPoints) are shared by all of these steps.
 */
using BelroLia.Model;
using BelroLia.Model.DataObjects;
using BelroLia.Model.Users;
using BelroLia.UI.Communications.Serial.UsbSerial;
using BelroLia.UI.DataServices;
using BelroLia.UI.Startup;
using BelroLia.UI.UtilityFunctions;
using BelroLia.UI.Views.Services;
using Prism.Commands;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using BelroLia.UI.Event;
using System.Configuration;
using System.Security;
using static System.Collections.Specialized.BitVector32;
using System.Data.Common;

namespace BelroLia.UI.ViewModels
{
    public class MainViewModel : BaseViewModel
    {
        #region Constructor

        /// <summary>
        /// Wires the view model. Nothing here opens the port or loads a device. The first port scan
        /// runs on a worker thread, and the polling timer is only configured here. SetDataObjects,
        /// OnPingDone, OnReadDone and OnCfgSaveRestore start it later.
        /// </summary>
        public MainViewModel(IDeviceDataService deviceDataService,
                              ISerialCommsDataService serialCommsDataService,
                              IMessageDialogService messageDialogService,
                              IEventAggregator eventAggregator)
                              : base(deviceDataService,
                                    serialCommsDataService,
                                    messageDialogService,
                                    eventAggregator)
        {

            // _onBoot lets the first port selection that has a port number connect on its own. The
            // selection can come from LoadPorts after the first scan. OnBootup clears the flag 2 s
            // after construction, so later selections need the Connect button.
            InDownload = false;
            _onBoot = true;

            //Menu Commands
            CmdConnect = new DelegateCommand(ExecuteConnectAsync, CanExecuteConnect);
            // The commands must exist before SelectedPort and ViewModel are assigned further down.
            // Both setters cast these commands to DelegateCommand and call RaiseCanExecuteChanged
            // on them.
            HomeMenuCommand = new DelegateCommand(ExecuteHomeMenuCommand, CanExecuteHomeMenuCommand);
            StatusMenuCommand = new DelegateCommand(ExecuteStatusMenuCommand, CanExecuteStatusMenuCommand);
            AlarmsMenuCommand = new DelegateCommand(ExecuteAlarmsMenuCommand, CanExecuteAlarmsMenuCommand);
            ConfigurationMenuCommand = new DelegateCommand(ExecuteConfigMenuCommand, CanExecuteConfigMenuCommand);
            ToolsMenuCommand = new DelegateCommand(ExecuteToolsMenuCommand, CanExecuteToolsMenuCommand);
            SignInMenuCommand = new DelegateCommand(ExecuteSignInMenuCommand, CanExecuteSignInMenuCommand);

            //Command Buttons
            Stop = new DelegateCommand(ExecuteStopCommand, CanExecuteStopCommand);
            // Stop and E-Stop stay disabled until a port is connected and the device reports the
            // Application state. They are re-queried explicitly through SetDataObjects, Disconnect
            // and the download handlers.
            EStop = new DelegateCommand(ExecuteEStopCommand, CanExecuteEStopCommand);

            //Help Button
            HelpMenuCommand = new DelegateCommand(ExecuteHelpMenuCommand, CanExecuteHelpMenuCommand);

            //Get Initial Values
            SerialPort = new UsbSerialComms(_commsDataService, _messageDialogService, _deviceDataService, _eventAggregator);

            //Setup SelectedPort
            SelectedPort = new SerialCommPort();
            //Setup Port List
            Ports = new ObservableCollection<SerialCommPort>();

            //Get the dispatcher for syncing UI thread
            _syncContext = new DispatcherSynchronizationContext();

            //Subscribe to eventAggregator events
            _eventAggregator.GetEvent<OpenViewEvent>().Subscribe(OnOpenView);
            // OnConnection starts model identification once a port is open. The other handlers
            // track bootloader connections, error disconnects, downloads, pings, configuration
            // save/restore, logins, shutdown prompts, unsaved configuration and manual override.
            // ReadDone is not subscribed here. GetDeviceModel, OnConnection and SetDataObjects
            // subscribe it on demand.
            _eventAggregator.GetEvent<AfterConnection>().Subscribe(OnConnection);
            _eventAggregator.GetEvent<AfterConnectionBootLoad>().Subscribe(OnConnectionBootLoad);
            _eventAggregator.GetEvent<DisconnectOnError>().Subscribe(OnErrorDisconnectAsync);
            _eventAggregator.GetEvent<Downloading>().Subscribe(OnDownloading);
            _eventAggregator.GetEvent<PingDone>().Subscribe(OnPingDone);
            _eventAggregator.GetEvent<CfgSaveRestore>().Subscribe(OnCfgSaveRestore);
            _eventAggregator.GetEvent<NewLogin>().Subscribe(OnNewUserLogin);
            _eventAggregator.GetEvent<ShowShutdownMsg>().Subscribe(OnShowShutdownMsg);
            _eventAggregator.GetEvent<ConfigHasChangesEvent>().Subscribe(OnConfigHasChanges);
            _eventAggregator.GetEvent<ManualOverrideEvent>().Subscribe(OnManualOverride);

            // An empty Model means no table is loaded, and OnOpenView tests for exactly that.
            // SavedState -1 means no Stop has saved a previous mode, so SetDataObjects will not
            // try to restore one.
            Model = "";
            Utilities.SavedState = -1;
            Utilities.CurrentScreen = "";

            // This caution text replaces the generic E-Stop question for DOAS_WSHP units. It is
            // also appended to both shutdown prompts in OnShowShutdownMsg.
            doasEstopMsg = "\t\t    ** CAUTION **" + Environment.NewLine +
                "Do not use 'E-Stop' regularly to turn off the unit.  E-Stop bypasses the normal pump down cycle." +
                "  This may compromise oil circulation, unit reliability, or long term compressor performance." + Environment.NewLine;

            // The one-shot boot window. OnBootup stops this timer on its first tick. The
            // SelectedPort setter stops it early when it auto-connects.
            _onBootDelay = new DispatcherTimer();
            _onBootDelay.Interval = TimeSpan.FromMilliseconds(2000);
            _onBootDelay.Tick += OnBootup;
            _onBootDelay.Start();

            // The polling timer is not started here. OnTimerTick stops it on every tick and pings,
            // and OnPingDone restarts it. At most one ping/read round is in flight, and rounds
            // start about 2 s after the previous ping reply.
            _pollingTimer = new DispatcherTimer();
            _pollingTimer.Interval = TimeSpan.FromMilliseconds(2000);
            _pollingTimer.Tick += OnTimerTick;

            //Fill Port List
            _ = Task.Run(GetPortsAsync);

            //USB Detection Functions
            AddUsbHandler();
            // The two WMI watchers re-run GetPortsAsync whenever a USB hub instance appears or
            // disappears. WMI checks for these events at most every 3 seconds.
            RemoveUsbHandler();

            //Configure App Version
            AppVersion = Utilities.RemoveFromEnd(Assembly.GetExecutingAssembly().GetName().Version.ToString(), 2);

            //Call on Load Functions
            Utilities.DeleteOldLogFiles();

            //Set initial view
            _homeViewModel = new HomeViewModel(_deviceDataService, _commsDataService, _messageDialogService, _eventAggregator);
            // Assigning through the property sets CurrentView to "HomeViewModel". This disables
            // the Home command and re-queries every menu command.
            ViewModel = _homeViewModel;
        }

        #endregion Constructor

        #region Bound Buttons - EStop/Stop

        public ICommand EStop { get; private set; }

        public ICommand Stop { get; private set; }

        /// <summary>
        /// Disabled during any download or configuration save/restore, when the device is not in
        /// the Application state, or when the selected port is not connected. A null SelectedPort
        /// passes a null port number to IsConnected.
        /// </summary>
        private bool CanExecuteEStopCommand()
        {
            //To enable the command, update CanExecute status in the PointChanged function
            if (InDownload)
            {
                return false;
            }
            if (_deviceDataService.GetDeviceState() != DeviceState.Application || !_commsDataService.IsConnected(SelectedPort?.PortNumber))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Toggles the shutdown override point. If its present value is anything but 2, it asks for
        /// confirmation and runs EStopUnit, which writes 2. If the value is already 2, it writes 0
        /// to release it. int.Parse throws on a non-numeric present value, and the catch shows that
        /// message.
        /// </summary>
        private async void ExecuteEStopCommand()
        {
            try
            {
                //get selected device and script paths
                if (int.Parse(_deviceDataService.GetAnalogPV(_estopGid.ToString())) != 2)
                {
                    string msg = "Do you want to shutdown the Unit Vent immediately?";
                    // DOAS_WSHP units get the long caution text and other units the short
                    // question. The title uses _modelSelected, which is "UV", "DOAS" or empty.
                    if (_messageDialogService.ShowYesNoDialog(((_deviceDataService.GetDeviceName() == DeviceName.DOAS_WSHP) ? doasEstopMsg : msg), "Shutdown " + _modelSelected, MessageIcon.Question) == MessageDialogResult.Yes)
                    {
                        IsBusy = true;
                        // The busy overlay stays up for the whole EStopUnit wait, which can last
                        // about 600 one-second polls. The bool result is not used here.
                        await EStopUnit(_estopGid);
                        IsBusy = false;
                    }
                }
                else if (int.Parse(_deviceDataService.GetAnalogPV(_estopGid.ToString())) == 2)
                {
                    //change to UV to Normal
                    _deviceDataService.UpdateValue(_estopGid.ToString(), "0", ObjectType.Analog);
                    // The local value is set before the write, and the write passes only the GID.
                    await SerialPort.WriteNumericValueAsync(new int[] { _estopGid }, GetType().Name);
                }
            }
            catch (Exception ex)
            {
                IsBusy = false;
                _messageDialogService.ShowAlertDialog(ex.Message, "E-Stop Command", MessageIcon.Error);
                return;
            }
        }

        /// <summary>
        /// Same gate as E-Stop: no download, Application state and a connected port.
        /// </summary>
        private bool CanExecuteStopCommand()
        {
            //To enable the command, update CanExecute status in the PointChanged function
            if (InDownload)
            {
                return false;
            }
            if (_deviceDataService.GetDeviceState() != DeviceState.Application || !_commsDataService.IsConnected(SelectedPort?.PortNumber))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Toggles the unit command point between Off and Auto. When it is not Off, it asks for
        /// confirmation and runs StopUnit, which waits for the unit to shut down. When it is
        /// already Off, it writes the Auto index back without asking.
        /// </summary>
        private async void ExecuteStopCommand()
        {
            try
            {
                // The Off index comes from the point's state list. If the list has no "Off",
                // IndexOf returns -1. The present value never parses to -1, so every press takes
                // the stop branch.
                int offState = _deviceDataService.GetMultistateObj(_modeCmdGid.ToString()).States.IndexOf("Off");

                if (int.Parse(_deviceDataService.GetMultistatePV(_modeCmdGid.ToString())) != offState)
                {
                    if (_messageDialogService.ShowYesNoDialog("Do you want to stop the " + _modelSelected + "?", "Shutdown " + _modelSelected, MessageIcon.Question) == MessageDialogResult.Yes)
                    {
                        IsBusy = true;
                        // StopUnit returns true only if UNITSTATE reached Off or Off Alarm within
                        // 600 polls and the port is still connected. CmdOffState "1" then drives
                        // the bound Off indication.
                        if (await StopUnit(_modeCmdGid) == true)
                        {
                            CmdOffState = "1";
                        }
                        else
                        {
                            // CmdOffState goes back to "0" so the Stop control does not show Off
                            // when the shutdown timed out or the link dropped.
                            CmdOffState = "0";
                            _ = _messageDialogService.ShowAlertDialog("Failed to stop " + _modelSelected, "Stop Failed", MessageIcon.Exclamation);
                        }
                        IsBusy = false;
                    }
                }
                else if (int.Parse(_deviceDataService.GetMultistatePV(_modeCmdGid.ToString())) == offState)
                {
                    //change to UV to Normal
                    //loop to off
                    int autoState = _deviceDataService.GetMultistateObj(_modeCmdGid.ToString()).States.IndexOf("Auto");

                    _deviceDataService.UpdateValue(_modeCmdGid.ToString(), autoState.ToString(), ObjectType.Multistate);
                    CmdOffState = "0";
                    await SerialPort.WriteNumericValueAsync(new int[] { _modeCmdGid }, GetType().Name);
                }
            }
            catch (Exception ex)
            {
                IsBusy = false;
                _messageDialogService.ShowAlertDialog(ex.Message, "E-Stop Command", MessageIcon.Error);
                return;
            }
        }

        /// <summary>
        /// Writes 2 to the shutdown point. It then polls UNITSTATE once a second, updating
        /// BusyText, until the state is Off or Off Alarm, the port disconnects, or 600 polls have
        /// passed. If UNITSTATE is not in _activePoints or shutdownGID is 0, nothing is written,
        /// count stays 0 and the result only reflects whether the port is connected.
        /// </summary>
        private async Task<bool> EStopUnit(int shutdownGID)
        {
            //set control mode to off
            int msmAddress = _activePoints.ContainsKey("UNITSTATE") ? _activePoints["UNITSTATE"] : 0;
            int subStateAddress = _activePoints.ContainsKey("SUBSTATE") ? _activePoints["SUBSTATE"] : 0;
            // The target indexes come from the UNITSTATE state list, and both are -1 when a name
            // is missing. With "Off" missing, the loop can only end on Off Alarm, disconnect or
            // timeout.
            int safeState = (msmAddress != 0) ? _deviceDataService.GetMultistateObj(msmAddress.ToString()).States.IndexOf("Off") : -1;
            int alarmOffState = (msmAddress != 0) ? _deviceDataService.GetMultistateObj(msmAddress.ToString()).States.IndexOf("Off Alarm") : -1;
            int count = 0;

            if (msmAddress != 0 && shutdownGID != 0)
            {
                // The loop re-reads PresentValue from this object after each
                // ReadNumericValueAsync. It only sees new states if the read updates this same
                // instance held by the data service.
                MultistateObj currentState = _deviceDataService.GetMultistateObj(msmAddress.ToString());

                

                // Check if the UnitState or substates need to be displayed in BusyText
                string msmState = GetMultistateObjString(msmAddress);

                Utilities.AddLogMessage("EStopUnit Current State: " + msmState, MessageIcon.Information);
                // This first BusyText shows the state before the command is sent. The loop
                // rebuilds it after each read.
                BusyText = "Waiting for unit to shutdown." + Environment.NewLine + " Current State: " + msmState;
                if (subStateAddress != 0)
                {
                    // The substate text is appended only when its present value is nonzero. For
                    // example, a substate PV of 3 appends " - " and States[3], and a PV of 0
                    // leaves the text as is. A PV past the end of States throws
                    // ArgumentOutOfRangeException.
                    BusyText = (int.Parse(_deviceDataService.GetMultistatePV(subStateAddress.ToString())) != 0) ?
                        BusyText += " - " + _deviceDataService.GetMultistateObj(subStateAddress.ToString()).States[int.Parse(_deviceDataService.GetMultistatePV(subStateAddress.ToString()))] :
                        BusyText;
                    int[] readGid = new int[] { msmAddress, subStateAddress };
                }
                else
                {
                    int[] readGid = new int[] { msmAddress };
                }

                //hit e-stop
                _deviceDataService.UpdateValue(shutdownGID.ToString(), "2", ObjectType.Analog);
                // The write uses _estopGid. Both callers in this class pass _estopGid as
                // shutdownGID.
                await SerialPort.WriteNumericValueAsync(new int[] { _estopGid }, GetType().Name);

                // Each pass waits 1000 ms after the read, so 600 passes bound the wait to roughly
                // ten minutes plus read time. SelectedPort is dereferenced here without a null
                // check.
                while (int.Parse(currentState.PresentValue) != safeState && int.Parse(currentState.PresentValue) != alarmOffState && SelectedPort.PortNumber != null && _commsDataService.IsConnected(SelectedPort.PortNumber) && count < 600)
                {
                    await SerialPort.ReadNumericValueAsync(new int[] { msmAddress }, false, GetType().Name);
                    await Task.Delay(1000);
                    count++;
                    // Check if the UnitState or substates need to be displayed in BusyText
                    msmState = GetMultistateObjString(msmAddress);

                    BusyText = "Waiting for unit to shutdown." + Environment.NewLine + " Current State: " + msmState;
                    if (subStateAddress != 0)
                    {
                        BusyText = (int.Parse(_deviceDataService.GetMultistatePV(subStateAddress.ToString())) != 0) ?
                            BusyText += " - " + _deviceDataService.GetMultistateObj(subStateAddress.ToString()).States[int.Parse(_deviceDataService.GetMultistatePV(subStateAddress.ToString()))] :
                            BusyText;
                    }
                    else
                    {
                        // No Sub State  
                    }
                }

            }
            // Returns true when the loop ended on a target state with the port still connected.
            // For example, reaching Off on the 37th poll gives count 37, which is below 600, so
            // the result is true. Running out gives count 600 and false.
            return count < 600 && SelectedPort.PortNumber != null && _commsDataService.IsConnected(SelectedPort.PortNumber);
        }

        /// <summary>
        /// Same wait loop as EStopUnit. Differences: it writes the Off index of the stop point,
        /// saves the previous mode in Utilities.SavedState, and adds a countdown to BusyText. It
        /// returns false when the stop point or UNITSTATE is not available and the port is not
        /// connected. It returns true if they are missing but the port is connected.
        /// </summary>
        private async Task<bool> StopUnit(int stopGID)
        {
            //need to wait till the controller is off to return
            //set control mode to off
            int msmAddress = _activePoints.ContainsKey("UNITSTATE") ? _activePoints["UNITSTATE"] : 0;
            int subStateAddress = _activePoints.ContainsKey("SUBSTATE") ? _activePoints["SUBSTATE"] : 0;
            // The Off index of the command point itself. This is different from the Off index of
            // UNITSTATE, which the loop waits for.
            int offState = stopGID != 0 ? _deviceDataService.GetMultistateObj(stopGID.ToString()).States.IndexOf("Off") : -1;
            int safeState = msmAddress != 0 ? _deviceDataService.GetMultistateObj(msmAddress.ToString()).States.IndexOf("Off") : -1;
            int alarmOffState = msmAddress != 0 ? _deviceDataService.GetMultistateObj(msmAddress.ToString()).States.IndexOf("Off Alarm") : -1;
            int count = 0;

            if (msmAddress != 0 && stopGID != 0)
            {
                MultistateObj currentState = _deviceDataService.GetMultistateObj(msmAddress.ToString());

                // Check if the UnitState or substates need to be displayed in BusyText
                string msmState = GetMultistateObjString(msmAddress);


                Utilities.AddLogMessage("StopUnit Current State: " + msmState, MessageIcon.Information);
                BusyText = "Waiting for unit to shutdown." + Environment.NewLine + " Current State: " + msmState;
                if (subStateAddress != 0)
                {
                    BusyText = (int.Parse(_deviceDataService.GetMultistatePV(subStateAddress.ToString())) != 0) ?
                        BusyText += " - " + _deviceDataService.GetMultistateObj(subStateAddress.ToString()).States[int.Parse(_deviceDataService.GetMultistatePV(subStateAddress.ToString()))] +
                                    Environment.NewLine + "Time Remaining: " + TimeSpan.FromSeconds(600 - count).ToString(@"m\m\ ss\s") :
                        BusyText + Environment.NewLine + "Time Remaining: " + TimeSpan.FromSeconds(600 - count).ToString(@"m\m\ ss\s");
                    int[] readGid = new int[] { msmAddress, subStateAddress };
                }
                else
                {
                    BusyText = BusyText + Environment.NewLine + "Time Remaining: " + TimeSpan.FromSeconds(600 - count).ToString(@"m\m\ ss\s");
                    int[] readGid = new int[] { msmAddress };
                }

                //hit shutdown
                Utilities.SavedState = int.Parse(_deviceDataService.GetMultistatePV(stopGID.ToString()));
                _deviceDataService.UpdateValue(stopGID.ToString(), offState.ToString(), ObjectType.Multistate);
                // Sends the Off index that was just stored locally for stopGID.
                await SerialPort.WriteNumericValueAsync(new int[] { stopGID }, GetType().Name);

                // The same exit rules as EStopUnit: a target state, a lost connection or 600
                // one-second polls.
                while (int.Parse(currentState.PresentValue) != safeState && int.Parse(currentState.PresentValue) != alarmOffState && SelectedPort.PortNumber != null && _commsDataService.IsConnected(SelectedPort.PortNumber) && count < 600)
                {
                    await SerialPort.ReadNumericValueAsync(new int[] { msmAddress }, false, GetType().Name);
                    await Task.Delay(1000);
                    count++;
                    // Check if the UnitState or substates need to be displayed in BusyText
                    msmState = GetMultistateObjString(msmAddress);


                    BusyText = "Waiting for unit to shutdown." + Environment.NewLine + " Current State: " + msmState;
                    if (subStateAddress != 0)
                    {
                        BusyText = (int.Parse(_deviceDataService.GetMultistatePV(subStateAddress.ToString())) != 0) ?
                            BusyText += " - " + _deviceDataService.GetMultistateObj(subStateAddress.ToString()).States[int.Parse(_deviceDataService.GetMultistatePV(subStateAddress.ToString()))] +
                                        Environment.NewLine + "Time Remaining: " + TimeSpan.FromSeconds(600 - count).ToString(@"m\m\ ss\s") :
                            BusyText + Environment.NewLine + "Time Remaining: " + TimeSpan.FromSeconds(600 - count).ToString(@"m\m\ ss\s");
                    }
                    else
                    {
                        // No Sub State  
                        BusyText = BusyText + Environment.NewLine + "Time Remaining: " + TimeSpan.FromSeconds(600 - count).ToString(@"m\m\ ss\s");

                    }
                }

            }
            // The success rule matches EStopUnit: the loop ended early and the port is still
            // connected.
            return count < 600 && SelectedPort.PortNumber != null && _commsDataService.IsConnected(SelectedPort.PortNumber);
        }
        #endregion Bound Buttons - EStop/Stop

        #region Bound Buttons - Connect

        public ICommand CmdConnect { get; private set; }

        /// <summary>
        /// Also sets ConnectBtnState. 2 means the selected port is named and connected, 1 means
        /// named but not connected, and 0 means no port, closing or disconnecting. In the 0 case
        /// the serial queue is cleared on a worker thread. It returns whether a port name is set.
        /// While connected during a download it returns false, so the port cannot be closed
        /// mid-transfer.
        /// </summary>
        private bool CanExecuteConnect()
        {
            bool portSelected = false;

            if (SelectedPort != null && SerialPort.IsClosing == false && Disconnect == false)
            {
                portSelected = (!string.IsNullOrEmpty(SelectedPort.PortName));

                // Example: port named and open gives 2. Named but closed gives 1. A port with an
                // empty name gives 0.
                ConnectBtnState = (_commsDataService.IsConnected(SelectedPort.PortNumber) && portSelected) ? 2 : (portSelected) ? 1 : 0;
                // Runs on every re-query of the Connect command, so the main window's voltage
                // notification is refreshed whenever port or connection state changes.
                MainWindow.Instance.visibleNotificationVoltage();

            }
            else
            {
                ConnectBtnState = 0;
                // This branch runs while the port is closing or a disconnect is in progress, or
                // when no port is selected. The serial command queue is cleared on a worker thread
                // so the UI thread does not wait.
                _ = Task.Run(() => SerialPort.ClearQueue());
                
            }

            if (ConnectBtnState == 2 && InDownload == true)
            {
                return false;
            }
            // Restores the displayed version. The connect and USB-removal paths set AppVersion to
            // null, and any later re-query of Connect puts it back.
            AppVersion = Utilities.RemoveFromEnd(Assembly.GetExecutingAssembly().GetName().Version.ToString(), 2);
            return portSelected;
        }

        /// <summary>
        /// Opens the port when it is closed and asks to close it when it is open. Opening clears
        /// all views and device data first and publishes ConnectingEvent. Identification then
        /// continues from OnConnection when AfterConnection is published. Closing stops polling,
        /// unbinds the header points and then awaits DisconnectAsync under the busy overlay.
        /// </summary>
        private async void ExecuteConnectAsync()
        {
            try
            {
                if (!_commsDataService.IsConnected(SelectedPort.PortNumber))
                {
                    // ResetViews can return early while the configuration view has unsaved
                    // changes. In that case the configuration view stays, but ClearDevice still
                    // wipes the device data.
                    ResetViews();
                    ClearDevice();
                    AppVersion = null;
                    // The link state is checked again after the views and device are cleared,
                    // before the connect request is sent.
                    if (!_commsDataService.IsConnected(SelectedPort.PortNumber))
                    {
                        _eventAggregator.GetEvent<ConnectingEvent>().Publish();
                        await SerialPort.ConnectToDeviceAsync(SelectedPort?.PortNumber);
                        AppVersion = Utilities.RemoveFromEnd(Assembly.GetExecutingAssembly().GetName().Version.ToString(), 2);
                    }

                }
                else
                {
                    if (_messageDialogService.ShowYesNoDialog("Are you sure you want to disconnect", "Verify Disconnect", MessageIcon.Question) == MessageDialogResult.Yes)
                    {
                        if (SelectedPort != null)
                        {
                            BusyText = "Please Wait. Disconnecting...";
                            IsBusy = true;

                            // The Disconnect setter stops polling, re-queries every command and
                            // publishes DisconnectEvent. The flag then makes CanExecuteConnect
                            // report 0 until it is cleared.
                            Disconnect = true;
                            _pollingTimer.Stop();
                            _checkVoltage = false;
                            // Passing false unsubscribes ReadDone, nulls the bound header objects
                            // and empties _activePoints before the port closes.
                            SetDataObjects(_checkVoltage);

                            // Leaves the StartupViewModel screen for the unit view before the port
                            // closes.
                            if (CurrentView == nameof(StartupViewModel))
                            {
                                ExecuteStatusMenuCommand();
                            }
                            await SerialPort.DisconnectAsync(SelectedPort?.PortNumber);

                            Disconnect = false;
                            IsBusy = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only a failure during disconnect leaves the Disconnect flag and overlay set, so
                // only that case clears them before the error is shown.
                if (Disconnect)
                {
                    Disconnect = false;
                    IsBusy = false;
                }
                _ = _messageDialogService.ShowAlertDialog(ex.Message, "Connection Error", MessageIcon.Error);
            }
            AppVersion = Utilities.RemoveFromEnd(Assembly.GetExecutingAssembly().GetName().Version.ToString(), 2);
        }


        #endregion Bound Buttons - Connect

        #region Bound Buttons - Menu - Home

        public ICommand HomeMenuCommand { get; private set; }

        /// <summary>
        /// Disabled while on the home view, during a download, and while a connected device is
        /// outside the Application state. When disconnected, the device state does not matter.
        /// </summary>
        private bool CanExecuteHomeMenuCommand()
        {
            AppVersion = Utilities.RemoveFromEnd(Assembly.GetExecutingAssembly().GetName().Version.ToString(), 2);
            //To enable the command, update CanExecute status in the PointChanged function
            if (CurrentView == nameof(HomeViewModel) || InDownload ||
                (_deviceDataService.GetDeviceState() != DeviceState.Application && _commsDataService.IsConnected(SelectedPort?.PortNumber)))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Home is refused while connected to an identified device. It is allowed when disconnected
        /// or connected with no model yet. When no port is named or the named port is closed
        /// (status 1), it also stops polling and drops all device data and point mappings.
        /// </summary>
        private void ExecuteHomeMenuCommand()
        {
            AppVersion = Utilities.RemoveFromEnd(Assembly.GetExecutingAssembly().GetName().Version.ToString(), 2);
            if (_commsDataService.IsConnected(SelectedPort?.PortNumber))
            {
                if (_deviceDataService.GetDeviceName() != DeviceName.NULL)
                {
                    _ = _messageDialogService.ShowAlertDialog("Please disconnect before navigating to device select screen.", "Error", MessageIcon.Exclamation);
                    return;
                }
            }
            int serialStatus = 0;
            bool portSelected = false;
            ResetViews();
            // With unsaved configuration changes, ResetViews has kept the configuration view, so
            // the home view is not shown.
            if (!_configHasChanges)
            {
                if (_homeViewModel == null)
                {
                    _homeViewModel = new HomeViewModel(_deviceDataService, _commsDataService, _messageDialogService, _eventAggregator);
                }
                ViewModel = _homeViewModel;
            }

            if (SelectedPort != null && SerialPort.IsClosing == false && Disconnect == false)
            {
                portSelected = (!string.IsNullOrEmpty(SelectedPort.PortName));

                // The same 0/1/2 encoding as ConnectBtnState.
                serialStatus = _commsDataService.IsConnected(SelectedPort.PortNumber) && portSelected ? 2 : portSelected ? 1 : 0;
            }

            // A connected port with no identified device gives status 2 and skips this cleanup. A
            // port that is selected but closing or disconnecting gives status 0 and also skips it
            // unless its name is null.
            if (SelectedPort == null || SelectedPort.PortName == null || (serialStatus == 1))
            {
                _pollingTimer.Stop();
                _checkVoltage = false;
                SetDataObjects(_checkVoltage);
                ClearDevice();
                AppVersion = null;
                _activePoints.Clear();
            }

        }

        #endregion Bound Buttons - Menu - Home

        #region Bound Buttons - Menu - Status

        public ICommand StatusMenuCommand { get; private set; }

        /// <summary>
        /// Needs an identified device, a known CurrentView and the Application state when
        /// connected. It is disabled while the unit view is already shown.
        /// </summary>
        private bool CanExecuteStatusMenuCommand()
        {
            //To enable the command, update CanExecute status in the PointChanged function
            if (CurrentView == nameof(UnitViewModel) || _deviceDataService.GetDeviceName() == DeviceName.NULL
                || CurrentView == null || InDownload ||
                (_deviceDataService.GetDeviceState() != DeviceState.Application && _commsDataService.IsConnected(SelectedPort?.PortNumber)))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The port number is read before the views are reset. ResetViews always clears
        /// _unitViewModel, so a new unit view is built on each call unless unsaved configuration
        /// changes block the switch.
        /// </summary>
        private void ExecuteStatusMenuCommand()
        {
            string port = SelectedPort?.PortNumber;
            ResetViews();
            if (!_configHasChanges)
            {
                if (_unitViewModel == null)
                {
                    _unitViewModel = new UnitViewModel(_deviceDataService, _commsDataService, _messageDialogService, _eventAggregator, SerialPort, port, false);

                }
                ViewModel = _unitViewModel;
            }

        }

        #endregion Bound Buttons - Menu - Status

        #region Bound Buttons - Menu - Alarms

        public ICommand AlarmsMenuCommand { get; private set; }

        /// <summary>
        /// Alarms uses the same UnitViewModel class as Status, so both commands are disabled while
        /// that view is shown.
        /// </summary>
        private bool CanExecuteAlarmsMenuCommand()
        {
            //To enable the command, update CanExecute status in the PointChanged function
            if (CurrentView == nameof(UnitViewModel) || _deviceDataService.GetDeviceName() == DeviceName.NULL
                || CurrentView == null || InDownload ||
                (_deviceDataService.GetDeviceState() != DeviceState.Application && _commsDataService.IsConnected(SelectedPort?.PortNumber)))
            {
                return false;
            }
            return true;
        }

        private void ExecuteAlarmsMenuCommand()
        {
            string port = SelectedPort?.PortNumber;
            ResetViews();
            if (!_configHasChanges)
            {
                if (_unitViewModel == null)
                {
                    // Same view model as Status, opened with showAlarms true.
                    _unitViewModel = new UnitViewModel(_deviceDataService, _commsDataService, _messageDialogService, _eventAggregator, SerialPort, port, showAlarms: true);

                }
                ViewModel = _unitViewModel;
            }

        }

        #endregion Bound Buttons - Menu - Alarms

        #region Bound Buttons - Menu - Tools

        public ICommand ToolsMenuCommand { get; private set; }

        /// <summary>
        /// The same rules as the other device menus, disabled while the tools view is shown.
        /// </summary>
        private bool CanExecuteToolsMenuCommand()
        {
            //To enable the command, update CanExecute status in the PointChanged function
            if (CurrentView == nameof(ToolsViewModel) || _deviceDataService.GetDeviceName() == DeviceName.NULL
                || CurrentView == null || InDownload ||
                (_deviceDataService.GetDeviceState() != DeviceState.Application && _commsDataService.IsConnected(SelectedPort?.PortNumber)))
            {
                return false;
            }
            return true;
        }

        private void ExecuteToolsMenuCommand()
        {
            
            // The port is read before ResetViews. ResetViews only keeps _toolsViewModel when it
            // returns early for unsaved changes, and then _configHasChanges blocks the switch
            // anyway.
            string port = SelectedPort?.PortNumber;
            ResetViews();
            if (!_configHasChanges)
            {

                if (_toolsViewModel == null)
                {
                

                    _toolsViewModel = new ToolsViewModel(_deviceDataService, _commsDataService, _messageDialogService, _eventAggregator, SerialPort, port, false);

                }
                ViewModel = _toolsViewModel;
            }

        }

        #endregion Bound Buttons - Menu - Tools

        #region Bound Buttons - Menu - Config

        public ICommand ConfigurationMenuCommand { get; private set; }

        /// <summary>
        /// Disabled while the configuration view is shown, so a second press does not rebuild it
        /// and lose edits.
        /// </summary>
        private bool CanExecuteConfigMenuCommand()
        {
            //To enable the command, update CanExecute status in the PointChanged function
            if (CurrentView == nameof(ConfigViewModel) || _deviceDataService.GetDeviceName() == DeviceName.NULL
                || CurrentView == null || InDownload ||
                (_deviceDataService.GetDeviceState() != DeviceState.Application && _commsDataService.IsConnected(SelectedPort?.PortNumber)))
            {
                return false;
            }
            return true;
        }

        private void ExecuteConfigMenuCommand()
        {

            string port = SelectedPort?.PortNumber;
            // With unsaved changes, ResetViews returns before disposing the configuration view and
            // the guard below skips the switch. The edited view stays on screen.
            ResetViews();
            if (!_configHasChanges)
            {
                if (_configViewModel == null)
                {
                    _configViewModel = new ConfigViewModel(_deviceDataService, _commsDataService, _messageDialogService, _eventAggregator, SerialPort, port);

                }
                ViewModel = _configViewModel;
            }
        }

        #endregion Bound Buttons - Menu - Config

        #region Bound Buttons - Menu - Sign In

        public ICommand SignInMenuCommand { get; private set; }

        public ICommand HelpMenuCommand { get; private set; }

        /// <summary>
        /// Unlike the device menus, sign-in does not need an identified device. It only needs a
        /// different view, no download, and the Application state when connected.
        /// </summary>
        private bool CanExecuteSignInMenuCommand()
        {
            //To enable the command, update CanExecute status in the PointChanged function
            if (CurrentView == nameof(SignInViewModel) || InDownload ||
                (_deviceDataService.GetDeviceState() != DeviceState.Application && _commsDataService.IsConnected(SelectedPort?.PortNumber)))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The same availability rules as the Status, Tools and Configuration commands.
        /// </summary>
        private bool CanExecuteHelpMenuCommand()
        {
            //To enable the command, update CanExecute status in the PointChanged function
            if (CurrentView == nameof(HelpViewModel) || _deviceDataService.GetDeviceName() == DeviceName.NULL
                || CurrentView == null || InDownload ||
                (_deviceDataService.GetDeviceState() != DeviceState.Application && _commsDataService.IsConnected(SelectedPort?.PortNumber)))
            {
                return false;
            }
            return true;
        }



        private void ExecuteHelpMenuCommand()
        {
            ResetViews();
            if (!_configHasChanges)
            {
                // Passes the current Model text to HelpView.Process before the help view is shown.
                // Model is empty when no table has been loaded.
                Views.HelpView.Process(Model);
                if (_helpViewModel == null)
                {
                    _helpViewModel = new HelpViewModel(_deviceDataService, _commsDataService, _messageDialogService, _eventAggregator);
                }
                ViewModel = _helpViewModel;
            }
        }

        /// <summary>
        /// Acts as sign-in or sign-out depending on the current user's level. Level 0 opens the
        /// sign-in view. Any other level replaces the user with a level-0 Guest and publishes
        /// SignOutEvent. Sign-out is refused while configuration changes are unsaved.
        /// </summary>
        private void ExecuteSignInMenuCommand()
        {
            string port = SelectedPort?.PortNumber;

            if (_deviceDataService.GetCurrentUser().UserLevel == 0)
            {
                ResetViews();
                if (!_configHasChanges)
                {
                    if (_signInViewModel == null)
                    {
                        _signInViewModel = new SignInViewModel(_deviceDataService, _commsDataService, _messageDialogService, _eventAggregator, SerialPort, port);
                    }
                   

                    ViewModel = _signInViewModel;
                }
            }
            else
            {
                if (!_configHasChanges)
                {
                    //sign out the user
                    _deviceDataService.SetCurrentUser(new User { UserName = "Guest", Password = null, UserLevel = 0 });

                    CurrentUser = _deviceDataService.GetCurrentUser();
                    // These views are left for the status view when the user signs out.
                    if (ViewModel == _startupViewModel || ViewModel == _toolsViewModel || ViewModel == _configViewModel || ViewModel == _helpViewModel)
                    {
                        ExecuteStatusMenuCommand();
                    }

                    // This confirmation uses the Windows Forms message box rather than
                    // _messageDialogService.
                    System.Windows.Forms.MessageBox.Show("Session successfully closed", "Sign out", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);

                    _eventAggregator.GetEvent<SignOutEvent>().Publish();
                }
                else
                {
                    _messageDialogService.ShowAlertDialog("Changes have been made. Select Save to keep the changes or press Refresh to restore previous settings.", "Configuration Changes", MessageIcon.Stop);
                }
            }
        }




        #endregion Bound Buttons - Menu - Sign In

        /// <summary>
        /// Disposes and drops each cached child view model in this order: home, unit,
        /// configuration, tools, startup, help, sign-in. The sign-in view is only dropped, not
        /// disposed. If the configuration view has unsaved changes, it alerts and returns at that
        /// point, so configuration and every view after it stay alive. Callers then check
        /// _configHasChanges before switching.
        /// </summary>
        private void ResetViews()
        {
            if (_homeViewModel != null)
            {
                _homeViewModel.Dispose();
                _homeViewModel = null;
            }
            if (_unitViewModel != null)
            {
                _unitViewModel.Dispose();
                _unitViewModel = null;
            }
            if (_configViewModel != null)
            {
                if (_configHasChanges == true)
                {
                    _messageDialogService.ShowAlertDialog("Changes have been made. Select Save to keep the changes or press Refresh to restore previous settings.", "Configuration Changes", MessageIcon.Stop);
                    // The early return keeps the edited configuration view. Tools, startup, help
                    // and sign-in are not reset on this path.
                    return;
                }
                _configViewModel.Dispose();
                _configViewModel = null;
            }
            if (_toolsViewModel != null)
            {
                _toolsViewModel.Dispose();
                _toolsViewModel = null;
            }
            if (_startupViewModel != null)
            {
                _startupViewModel.Dispose();
                _startupViewModel = null;
            }
            if (_helpViewModel != null)
            {
                _helpViewModel.Dispose();
                _helpViewModel = null;
            }
            if (_signInViewModel != null)
            {
                _signInViewModel = null;
            }
        }

        #region Port Info Methods

        /// <summary>
        /// Called from the constructor through Task.Run and from the WMI handlers, which are worker
        /// threads. The port query runs there, and LoadPorts is posted to the captured dispatcher
        /// context so Ports is only changed on the UI thread.
        /// </summary>
        private async Task GetPortsAsync()
        {
            List<SerialCommPort> commPorts = await _commsDataService.GetAllCommPortsAsync();
            await Task.Run(() => _syncContext.Post(o => LoadPorts(commPorts), null));
        }

        /// <summary>
        /// The first fill copies every port. Later calls compare by PortNumber, remove ports that
        /// have gone and append new ones, so existing entries and the selection object are kept.
        /// Example: Ports holds ports 3 and 4 and the scan returns 4 and 5, so port 3 is removed
        /// and port 5 appended. Any change allows the first port to be selected when none with a
        /// number is selected.
        /// </summary>
        private void LoadPorts(List<SerialCommPort> commPorts)
        {
            bool autoConnect = false;

            // If the Ports collection is empty, add all ports to it.
            if (Ports.Count == 0)
            {   
                foreach (var port in commPorts)
                {
                    Ports.Add(port);
                }
                if (Ports.Count > 0)
                {
                    autoConnect = true;
                }
            }
            else
            {
                bool found;
                // The differences are collected first and applied after both scans. Removing from
                // or adding to Ports while it is being enumerated would throw.
                List<SerialCommPort> uniqueToOriginal = new List<SerialCommPort>();
                List<SerialCommPort> uniqueToCommPorts = new List<SerialCommPort>();

                foreach (var originalPort in Ports)
                {
                    found = false;
                    foreach (var port in commPorts)
                    {
                        if (port.PortNumber == originalPort.PortNumber)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        uniqueToOriginal.Add(originalPort);
                    }
                }

                foreach (var port in commPorts)
                {
                    found = false;
                    foreach (var originalPort in Ports)
                    {
                        if (originalPort.PortNumber == port.PortNumber)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        uniqueToCommPorts.Add(port);
                    }
                }

                if (uniqueToOriginal.Count > 0)
                {
                    foreach (var port in uniqueToOriginal)
                    {
                        Ports.Remove(port);
                    }
                    autoConnect = true;
                }

                if (uniqueToCommPorts.Count > 0)
                {
                    foreach (var port in uniqueToCommPorts)
                    {
                        Ports.Add(port);
                    }
                    autoConnect = true;
                }
            }

            // Raised even when nothing changed, so bindings re-read the collection after every
            // scan.
            OnPropertyChanged(nameof(Ports));

            if (autoConnect && Ports.Count > 0)
            {
                // A port is only chosen when there is no selection or it has no port number.
                // During the boot window this selection runs the auto-connect in the SelectedPort
                // setter.
                if (SelectedPort == null || (SelectedPort != null && SelectedPort.PortNumber == null))
                {
                    SelectedPort = Ports[0];
                }
            }
        }


        /// <summary>
        /// Watches the root\CIMV2 namespace for deleted Win32_USBHub instances, with WMI polling
        /// every 3 seconds. Each removal rescans ports and clears the device. A failure to register
        /// is shown, and the watcher is stopped if it was created.
        /// </summary>
        public void RemoveUsbHandler()
        {
            WqlEventQuery q;
            ManagementScope scope = new ManagementScope("root\\CIMV2");
            scope.Options.EnablePrivileges = true;
            try
            {
                q = new WqlEventQuery();
                q.EventClassName = "__InstanceDeletionEvent";
                q.WithinInterval = new TimeSpan(0, 0, 3);
                q.Condition = "TargetInstance ISA 'Win32_USBHub'";
                _removed = new ManagementEventWatcher(scope, q);
                _removed.EventArrived += USBRemoved;
                _removed.Start();
            }
            catch (Exception ex)
            {
                _ = _messageDialogService.ShowAlertDialog(ex.Message, "USB Removed Handler Error", MessageIcon.Error);
                _removed?.Stop();
            }
        }

        /// <summary>
        /// The arrival counterpart of RemoveUsbHandler, using __InstanceCreationEvent. It only
        /// rescans ports, so a new USB hub never clears the loaded device.
        /// </summary>
        private void AddUsbHandler()
        {
            WqlEventQuery q;
            ManagementScope scope = new ManagementScope("root\\CIMV2");
            scope.Options.EnablePrivileges = true;
            try
            {
                q = new WqlEventQuery();
                q.EventClassName = "__InstanceCreationEvent";
                q.WithinInterval = new TimeSpan(0, 0, 3);
                q.Condition = "TargetInstance ISA 'Win32_USBHub'";
                _added = new ManagementEventWatcher(scope, q);
                _added.EventArrived += USBAdded;
                _added.Start();
            }
            catch (Exception ex)
            {
                _ = _messageDialogService.ShowAlertDialog(ex.Message, "USB Added Handler Error", MessageIcon.Error);
                _added?.Stop();
            }
        }

        /// <summary>
        /// Runs on a WMI thread. GetPortsAsync posts the list update to the UI thread.
        /// </summary>
        private async void USBAdded(object sender, EventArgs e)
        {
            await GetPortsAsync();
        }

        /// <summary>
        /// Any USB hub removal clears the loaded device and the displayed version, not only removal
        /// of the selected port's adapter.
        /// </summary>
        private async void USBRemoved(object sender, EventArgs e)
        {
            await GetPortsAsync();
            ClearDevice();
            AppVersion = null;
        }

        #endregion Port Info Methods

        #region Event Methods

        /// <summary>
        /// Handles open requests for the unit view or this class. If a model is loaded and
        /// connected, it checks the requested model against the connected one. A pending
        /// _initialConnection is consumed and treated as verified. If connected with no model, it
        /// starts a model read and stops, because ConnectedDevice republishes this event later. If
        /// disconnected, it proceeds offline. Verified requests run Startup and switch to a fresh
        /// unit view.
        /// </summary>
        private async void OnOpenView(OpenViewEventArgs args)
        {
            try
            {
                if (args.ViewModelName == nameof(UnitViewModel) || args.ViewModelName == GetType().Name)
                {
                    bool deviceVerified = false;
                    string portNumber = SelectedPort?.PortNumber;

                    // Enum.Parse throws for a type name that is not a DeviceName, and the catch
                    // reports it. DOAS_WSHP maps to "DOAS", Unit_Vent to "UV", anything else to
                    // "".
                    _modelSelected = (DeviceName)Enum.Parse(typeof(DeviceName), args.DeviceType) == DeviceName.DOAS_WSHP ? "DOAS" :
                                            (DeviceName)Enum.Parse(typeof(DeviceName), args.DeviceType) == DeviceName.Unit_Vent ? "UV" : "";

                    if (Model != "" && _commsDataService.IsConnected(SelectedPort?.PortNumber))
                    {
                            //Connecting while no Device screen
                            if(VerifyDevice(false, _modelSelected)) { deviceVerified = true; };
                    }
                    else
                    {
                        // Set by GetDeviceModel's callers and cleared here, so the request
                        // published by ConnectedDevice is accepted once without a second model
                        // check.
                        if (_initialConnection)
                        {
                            _initialConnection = false;
                            deviceVerified = true;
                        }
                        else if (_commsDataService.IsConnected(SelectedPort?.PortNumber))
                        {
                            //Connect  while with device screen
                            _initialConnection = true;
                            // No view switch happens on this pass. The model read's ReadDone runs
                            // ConnectedDevice, which publishes this event again with the detected
                            // type.
                            await GetDeviceModel();

                        }
                        else
                        { deviceVerified = true; } //Disconnected Device
                    }
                    if(deviceVerified)
                    {
                        // Startup returns true only when a point table is loaded, whether now or
                        // already. On false the current view stays and Startup has cleared the
                        // device data.
                        if(await Startup(args.DeviceType).ConfigureAwait(true))
                        {
                         //Switch Layouts
                            if (_homeViewModel != null)
                            {
                                _homeViewModel.Dispose();
                                _homeViewModel = null;
                            }
                            // Uses the port number captured before the awaits, so a selection
                            // change during Startup does not affect this view.
                            _unitViewModel = new UnitViewModel(_deviceDataService, _commsDataService,
                                                                _messageDialogService, _eventAggregator, SerialPort, portNumber, false);
                            ViewModel = _unitViewModel;
                            //Broadcast Device Found
                            UnitType = _deviceDataService.GetDeviceName().ToString();
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                _ = _messageDialogService.ShowAlertDialog(ex.Message, "OpenView Error", MessageIcon.Error);
            }
        }

        /// <summary>
        /// Runs when a port opens. If a model was picked while offline, it reads the alarm values
        /// once, sets _verifyDevice and reads the model string so OnReadDone can check the match.
        /// If no model is set and the device is in Application state, identification starts
        /// instead. A bootloader connection matches neither branch.
        /// </summary>
        private async void OnConnection(ConnectEventArgs args)
        {
            if (_commsDataService.IsConnected(args.PortNumber))
            {
                if (_deviceDataService.GetDeviceName() != DeviceName.NULL)
                {
                    if (!_alarmsInitialized)
                    {
                        await SerialPort.ReadAlarmValuesAsync();
                        _alarmsInitialized = true;
                    }
                    _verifyDevice = true;
                    _eventAggregator.GetEvent<ReadDone>().Subscribe(OnReadDone);
                    // The read is tagged with this class's name, which OnReadDone requires before
                    // it acts.
                    await SerialPort.GetGIDAsync(_modelGID, 0, GetType().Name);
                }
                if (_deviceDataService.GetDeviceName() == DeviceName.NULL && _deviceDataService.GetDeviceState() == DeviceState.Application)
                {
                    _initialConnection = true;
                    _modelSelected = "";
                    await GetDeviceModel();
                }

                ((DelegateCommand)CmdConnect).RaiseCanExecuteChanged();
                ((DelegateCommand)HomeMenuCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)StatusMenuCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)ConfigurationMenuCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)ToolsMenuCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)AlarmsMenuCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)HelpMenuCommand).RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// The device answered from its bootloader. The commands are re-queried and the tools
        /// download tab is opened on the UI thread.
        /// </summary>
        private void OnConnectionBootLoad(ConnectBootLoadEventArgs args)
        {
            if (_commsDataService.IsConnected(args.PortNumber))
            {
                ((DelegateCommand)CmdConnect).RaiseCanExecuteChanged();
                ((DelegateCommand)HomeMenuCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)StatusMenuCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)ConfigurationMenuCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)ToolsMenuCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)AlarmsMenuCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)HelpMenuCommand).RaiseCanExecuteChanged();
            }
            _syncContext.Post(o => GoToDownloadView(), null);
        }

        /// <summary>
        /// Tears the link down after a comms error. Polling stops and the header points are unbound
        /// before the port closes. Disconnect is true only for the duration of the close.
        /// </summary>
        private async void OnErrorDisconnectAsync()
        {
            _pollingTimer.Stop();
            Disconnect = true;
            _checkVoltage = false;
            SetDataObjects(_checkVoltage);
            await SerialPort.DisconnectAsync(SelectedPort?.PortNumber);
            Disconnect = false;
        }

        /// <summary>
        /// A download in progress blocks navigation and stops polling. A completed download drops
        /// the device, returns home and pings. OnPingDone then re-identifies the device if it came
        /// back in the Application state. After completion only Connect is re-queried here. The
        /// home switch re-queries the menu commands through the ViewModel setter.
        /// </summary>
        private async void OnDownloading(DownloadingEventArgs args)
        {
            if (args.InProgress)
            {
                InDownload = true;
                _pollingTimer.Stop();
            }
            else
            {
                InDownload = false;
                if (args.Complete)
                {
                    _downloadComplete = true;
                    // Unsubscribed so reads during the post-download reconnect do not run the old
                    // identification or polling handling. GetDeviceModel subscribes again.
                    _eventAggregator.GetEvent<ReadDone>().Unsubscribe(OnReadDone);
                    ClearDevice();
                    ExecuteHomeMenuCommand();
                    await SerialPort.PingController(SelectedPort?.PortNumber, GetType().Name);
                    
                }
            }

            if (!args.Complete)
            {
                ((DelegateCommand)HomeMenuCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)StatusMenuCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)ConfigurationMenuCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)ToolsMenuCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)SignInMenuCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)Stop).RaiseCanExecuteChanged();
                ((DelegateCommand)EStop).RaiseCanExecuteChanged();
                ((DelegateCommand)AlarmsMenuCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)HelpMenuCommand).RaiseCanExecuteChanged();
            }

            ((DelegateCommand)CmdConnect).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Handles configuration save/restore like a download. InDownload blocks navigation while
        /// it runs, and completion restarts polling. Stop and E-Stop are re-queried too.
        /// </summary>
        private void OnCfgSaveRestore(CfgSaveRestoreArgs args)
        {
            if (args.InProgress)
            {
                InDownload = true;
                _pollingTimer.Stop();
            }
            else
            {
                InDownload = false;
            }
            if (args.Complete)
            {
                if (_pollingTimer != null && _pollingTimer.IsEnabled == false)
                {
                    _pollingTimer.Start();
                }
            }
            ((DelegateCommand)HomeMenuCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)StatusMenuCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)ConfigurationMenuCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)AlarmsMenuCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)ToolsMenuCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)CmdConnect).RaiseCanExecuteChanged();
            ((DelegateCommand)SignInMenuCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)Stop).RaiseCanExecuteChanged();
            ((DelegateCommand)EStop).RaiseCanExecuteChanged();
            ((DelegateCommand)AlarmsMenuCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)HelpMenuCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Reacts only to reads tagged with this class's name, in three separate blocks. A pending
        /// first connection warns on a model mismatch and loads the connected model. A polling read
        /// updates the Off indication and resumes polling. A pending verification checks the model,
        /// reloads the table if the controller's version changed, refreshes data and publishes
        /// DeviceVerified.
        /// </summary>
        private async void OnReadDone(ReadDoneEventArgs args)
        {
            if (args.ViewModel == GetType().Name && _initialConnection)
            {
                if (_modelSelected != "")
                {
                    //was selected a screen without a device
                    if (_modelSelected != _deviceDataService.GetStringPV(_modelGID.ToString()))
                    {
                        // The connected model wins. ConnectedDevice loads whatever model string
                        // the controller returned.
                        _messageDialogService.ShowAlertDialog("The selected device (" + _modelSelected +
                                ") does not match the connected device (" + _deviceDataService.GetStringPV(_modelGID.ToString()) +
                                ")." + Environment.NewLine + "The " + _deviceDataService.GetStringPV(_modelGID.ToString()) + " will be loaded."
                                , "Model Mismatch", MessageIcon.Warning);
                    }
                }
                await ConnectedDevice(true);
            }

            // Every polling round that OnTimerTick issues ends here. CheckStopState refreshes
            // CmdOffState from the latest StopCmd value.
            if (args.ViewModel == GetType().Name && _checkVoltage)
            {
                CheckStopState();
                if (!_pollingTimer.IsEnabled)
                {
                    _pollingTimer.Start();
                }
            }

            if (args.ViewModel == GetType().Name && _verifyDevice)
            {
                // Cleared first so a later read for this class cannot repeat the verification.
                _verifyDevice = false; //prevent this from running again on accident when re-connecting 
                if (VerifyDevice(true, _modelSelected))
                {
                    // Maps the user's offline choice back to a device name. An empty choice gives
                    // DeviceName.NULL.
                    DeviceName device = _modelSelected == "DOAS" ? DeviceName.DOAS_WSHP : _modelSelected == "UV" ? DeviceName.Unit_Vent : DeviceName.NULL;

                    if (_activePoints.ContainsKey("APPLICATIONVERSION"))
                    {
                        // The table is rebuilt only when the version read from the controller
                        // differs from Utilities.AppVersion. Otherwise the loaded table is kept
                        // and _tableLoaded keeps its value.
                        if (await CheckAppVersion())
                        {
                            _tableLoaded = false;
                            _deviceDataService.ClearDevice();
                            _deviceDataService.SetDeviceName(device);
                            _deviceDataService.AddCommsProtocol(Protocols.USB_Serial);
                            _tableLoaded = await LoadDataTableAsync(device);
                        }
                    }
                    else
                    {
                        // Without an APPLICATIONVERSION point, Startup runs for the chosen device.
                        // It only loads a table if that device is not already set.
                        await Startup(device.ToString()).ConfigureAwait(true);
                    }
                    // _tableLoaded is static and may still be true from an earlier load. In that
                    // case data is refreshed and polling enabled even when neither branch above
                    // loaded anything.
                    if (_tableLoaded)
                    {
                        await GetUpdatedData();
                        await Task.Delay(1000);
                        
                        _checkVoltage = true;
                        SetDataObjects(_checkVoltage);
                    }
                }
                // Published after every verification, including a mismatch that already sent the
                // user home.
                _eventAggregator.GetEvent<DeviceVerified>().Publish(new DeviceVerifiedEventArgs() { PortNumber = SelectedPort.PortNumber });
            }
        }

        /// <summary>
        /// Handles replies to pings tagged with this class's name while connected and not
        /// downloading. A bootloader reply opens the download tab. The first Application reply
        /// after a completed download starts model identification again. The polling timer is
        /// restarted here, which closes the tick, ping and reply cycle.
        /// </summary>
        private async void OnPingDone(PingDoneEventArgs args)
        {
            if (args.ViewModel == GetType().Name && _commsDataService.IsConnected(SelectedPort.PortNumber) && !(_pollingTimer is null) && InDownload == false)
            {
                if (_deviceDataService.GetDeviceState() == DeviceState.BootLoader)
                {
                    OnConnectionBootLoad(new ConnectBootLoadEventArgs() { PortNumber = SelectedPort.PortNumber });
                }
                if (_downloadComplete && _deviceDataService.GetDeviceState() == DeviceState.Application)
                {
                    // The flag is cleared on the first reply after the download either way. Only
                    // an Application-state reply restarts identification.
                    _downloadComplete = false;
                    _initialConnection = true;
                    await GetDeviceModel();
                }
                else if (_downloadComplete)
                {
                    _downloadComplete = false;
                }
                if (!_pollingTimer.IsEnabled)
                {
                    _pollingTimer.Start();
                }
            }
        }

        /// <summary>
        /// Navigation is posted to the UI thread. An identified device goes to the status view, and
        /// otherwise the home view is shown.
        /// </summary>
        private void OnNewUserLogin(NewLoginEventArgs args)
        {
            CurrentUser = _deviceDataService.GetCurrentUser();
            if(_deviceDataService.GetDeviceName() != DeviceName.NULL) { _syncContext.Post(o => ExecuteStatusMenuCommand(), null); } else { _syncContext.Post(o => ExecuteHomeMenuCommand(), null); }
        }

        /// <summary>
        /// Asks the user how to bring the unit Off before a configuration save or an application
        /// download, then publishes the dialog result for the caller. Both texts include the DOAS
        /// caution whatever the device is.
        /// </summary>
        private void OnShowShutdownMsg(ShowShutdownMsgArgs args)
        {
            MessageDialogResult result;
            if (args.saveConfig) { result = _messageDialogService.ShowShutdown("The unit controller must be in the 'Off' state before configuration can be saved." +
                    Environment.NewLine + Environment.NewLine + "Clicking 'Stop' initiates a normal shutdown of the unit. This may take up to 10 minutes." +
                    Environment.NewLine + Environment.NewLine + "Clicking 'E-Stop' initiates an immediate shutdown of the unit." +
                    Environment.NewLine + Environment.NewLine + doasEstopMsg + Environment.NewLine + "Clicking 'Cancel' aborts the download process." + Environment.NewLine, "Configuration Save Notification", MessageIcon.Question); }
            else { result = _messageDialogService.ShowShutdown("The unit controller must be in the 'Off' state before an application can be downloaded." +
                    Environment.NewLine + Environment.NewLine + "Clicking 'Stop' initiates a normal shutdown of the unit. This may take up to 10 minutes." +
                    Environment.NewLine + Environment.NewLine + "Clicking 'E-Stop' initiates an immediate shutdown of the unit." +
                    Environment.NewLine + Environment.NewLine + doasEstopMsg + Environment.NewLine + "Clicking 'Cancel' aborts the download process." + Environment.NewLine, "Application Download Notification", MessageIcon.Question); }
            _eventAggregator.GetEvent<ShutdownMsgResult>().Publish(new ShutdownMsgResultArgs() { result = result });
        }

        /// <summary>
        /// Runs the same waits as the Stop and E-Stop buttons, without confirmation or the busy
        /// overlay. The success result is not used.
        /// </summary>
        private async void OnShutdown(ShutdownEventArgs args)
        {
            if (args.EStop)
            {
                _ = await EStopUnit(_estopGid);
            }
            else
            {
                _ = await StopUnit(_modeCmdGid);
            }
        }

        private void OnConfigHasChanges(ConfigHasChangesEventArgs args)
        {
            // Shared with ResetViews and every navigation command, which keep the configuration
            // view while this is true.
            _configHasChanges = args.HasChanges;
        }

        private void OnManualOverride(ManualOverrideEventArgs args)
        {
            // Manual override hides the Stop button and leaving it shows the button again.
            StopButtonVisibility = args.IsInManualOverrideMode ? "Hidden" : "Visible";
        }
        #endregion Event Methods

        #region Helper Methods

        /// <summary>
        /// Used when the device is in its bootloader. Unlike ResetViews it disposes every view
        /// except tools without checking unsaved changes. An existing tools view is told to switch
        /// to its Download tab. Otherwise a tools view is created with the download tab shown.
        /// </summary>
        private void GoToDownloadView()
        {
            string portNumber = SelectedPort?.PortNumber;

            if (_homeViewModel != null)
            {
                _homeViewModel.Dispose();
                _homeViewModel = null;
            }
            if (_unitViewModel != null)
            {
                _unitViewModel.Dispose();
                _unitViewModel = null;
            }
            if (_configViewModel != null)
            {
                _configViewModel.Dispose();
                _configViewModel = null;
            }
            if (_startupViewModel != null)
            {
                _startupViewModel.Dispose();
                _startupViewModel = null;
            }
            if (_helpViewModel != null)
            {
                _helpViewModel.Dispose();
                _helpViewModel = null;
            }
            if (_signInViewModel != null)
            {
                _signInViewModel = null;
            }

            if (_toolsViewModel == null)
            {
                _toolsViewModel = new ToolsViewModel(_deviceDataService, _commsDataService, _messageDialogService, _eventAggregator, SerialPort, portNumber, showDownload: true);
                ViewModel = _toolsViewModel;
            }
            else
            {
                // Change to BootLoad tab on the Tools screen
                _eventAggregator.GetEvent<ChangeToolsView>().Publish(new ChangeToolsViewArgs() { ViewModelName = ToolMenu.Download.ToString() });
                // The existing tools view stays as the current view model, so CurrentView and the
                // command states are not refreshed.
                return;
            }
        }

        /// <summary>
        /// Called from the SelectedPort setter during the boot window. ExecuteConnectAsync toggles,
        /// so this connects only if the port is not already open and otherwise asks to disconnect.
        /// </summary>
        private void CheckForConnectedDevice()
        {
            if (SelectedPort.PortNumber != null)
            {
                ExecuteConnectAsync();
            }
        }

        /// <summary>
        /// Reads the model string that GetDeviceModel requested and removes its temporary point.
        /// For "UV" or "DOAS" it stops listening to ReadDone and requests that model's version
        /// string, then waits a fixed 500 ms or 1000 ms so the value can arrive before Startup
        /// reads it. With initalConnection true it posts OpenViewEvent with the detected type. Any
        /// other string publishes DeviceName.NULL.
        /// </summary>
        private async Task ConnectedDevice(bool initalConnection)
        {
            DeviceName device;
            string type = _deviceDataService.GetStringPV(_modelGID.ToString());
            _deviceDataService.RemoveObject(_modelGID.ToString(), ObjectType.String);
            switch (type)
            {
                case "UV":
                    device =  DeviceName.Unit_Vent;
                    _eventAggregator.GetEvent<ReadDone>().Unsubscribe(OnReadDone);

                    // A temporary string point so GetGIDAsync has a place to store the version.
                    // Startup removes it after reading.
                    _deviceDataService.AddStringObj(new StringObj() { Address = _uvAppVerGID.ToString(), ReadWrite = false });
                    await SerialPort.GetGIDAsync(_uvAppVerGID, 0, GetType().Name);
                    await Task.Delay(500);
                    break;

                case "DOAS":
                    device = DeviceName.DOAS_WSHP;
                    _eventAggregator.GetEvent<ReadDone>().Unsubscribe(OnReadDone);
                    
                    _deviceDataService.AddStringObj(new StringObj() { Address = _doasAppVerGID.ToString(), ReadWrite = false });
                    await SerialPort.GetGIDAsync(_doasAppVerGID, 0, GetType().Name);
                    await Task.Delay(1000);
                    break;

                default:
                    //Resume as normal
                    device = DeviceName.NULL;
                    break;
            }
            if (initalConnection)
            {
                // Posted to the UI thread, and OnOpenView consumes _initialConnection when the
                // event arrives.
                _syncContext.Post(o => _eventAggregator.GetEvent<OpenViewEvent>().Publish(new OpenViewEventArgs() { DeviceType = device.ToString(), ViewModelName = GetType().Name }), null);
            }
            
        }
        /// <summary>
        /// Returns false only when the port is connected, a device is set, a model was requested
        /// and it differs from the model string read. It warns in that case, and with onConnection
        /// true it also clears the device and goes home. An empty model or a closed port always
        /// returns true.
        /// </summary>
        private bool VerifyDevice(bool onConnection, string model)
        {
            //The Device Select Screen Model Selection has since been made null, looking for newly connected Device
            if (SerialPort != null && _commsDataService.IsConnected(SelectedPort.PortNumber) && _deviceDataService.GetDeviceName() != DeviceName.NULL && model != "")
            {
                //the device select screen made "initail connection" true but not the expeced model type
                if (model != _deviceDataService.GetStringPV(_modelGID.ToString()))
                {
                    _messageDialogService.ShowAlertDialog("The selected device (" + model +
                            ") does not match the connected device (" + _deviceDataService.GetStringPV(_modelGID.ToString()) +
                            ")." + Environment.NewLine + "You will be returned to the Startup screen to select the " + _deviceDataService.GetStringPV(_modelGID.ToString())
                            , "Device Mismatch", MessageIcon.Warning);
                    if (onConnection)
                    {
                        ClearDevice();
                        ExecuteHomeMenuCommand();
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sets up the requested device only when it differs from the current one. It clears the
        /// old data, gets the application version, removes the temporary version point and loads
        /// the CSV table. The version comes from the controller when connected and from the newest
        /// local CSV otherwise. On a newly loaded table it sets Model and, if connected, refreshes
        /// all points and enables polling. On any failure it clears the device. It returns the
        /// static _tableLoaded.
        /// </summary>
        private async Task<bool> Startup(string deviceType)
        {
            bool deviceChanged = false;
            string unitType = "";
            string appVersion = "";
            bool connected = _commsDataService.IsConnected(SelectedPort?.PortNumber);
            // Enum.Parse throws for a name that is not a DeviceName. A parsed name other than the
            // two units falls to default and fails.
            switch (Enum.Parse(typeof(DeviceName), deviceType))
            {
                case DeviceName.Unit_Vent:
                    if (_deviceDataService.GetDeviceName() != DeviceName.Unit_Vent)
                    {
                        _tableLoaded = false;
                        deviceChanged = true;
                        if (_deviceDataService.GetDeviceName() != DeviceName.NULL)
                        {
                            _deviceDataService.ClearDevice();
                        }

                        _deviceDataService.SetDeviceName(DeviceName.Unit_Vent);
                        _deviceDataService.AddCommsProtocol(Protocols.USB_Serial);

                        unitType = "Unit Ventilator";
                        if (connected)
                        {
                            appVersion = _deviceDataService.GetStringPV(_uvAppVerGID.ToString());
                            // When the version cannot be read while connected, loading continues
                            // with "01.00.00" as the version used for the CSV lookup.
                            if (appVersion != "" && appVersion != null) { 
                                Utilities.AppVersion = appVersion;
                                Utilities.AddLogMessage("Connected to " + unitType + ". AppVersion : " + appVersion, MessageIcon.Information);
                            }
                            else {
                                _messageDialogService.ShowAlertDialog("Can't read UV application version", "Application Version Error", MessageIcon.Error);
                                Utilities.AppVersion = "01.00.00"; 
                            }
                            
                        }
                        else
                        {

                            // Offline, the table for the newest local UV CSV is used. Without one
                            // the load stops here.
                            appVersion = Utilities.GetLatestCsvVersion(DeviceName.Unit_Vent);
                            if (appVersion != "" && appVersion != null) { Utilities.AppVersion = appVersion; }
                            else
                            {
                                _messageDialogService.ShowAlertDialog("Can't access CSV files for UV", "Application Installation Error", MessageIcon.Error);
                                _tableLoaded = false;
                                // Leaves the switch before loading, so the device is cleared
                                // further down and false is returned.
                                break;
                            }
                        }

                        _deviceDataService.RemoveObject(_uvAppVerGID.ToString(), ObjectType.String);
                        _tableLoaded = await LoadDataTableAsync(DeviceName.Unit_Vent).ConfigureAwait(true);
                    }
                    break;

                case DeviceName.DOAS_WSHP:
                    if (_deviceDataService.GetDeviceName() != DeviceName.DOAS_WSHP)
                    {
                        _tableLoaded = false;
                        deviceChanged = true;
                        if (_deviceDataService.GetDeviceName() != DeviceName.NULL)
                        {
                            _deviceDataService.ClearDevice();
                        }
                        _deviceDataService.SetDeviceName(DeviceName.DOAS_WSHP);
                        _deviceDataService.AddCommsProtocol(Protocols.USB_Serial);

                        unitType = "SmartSource DOAS WSHP";

                       

                        if (connected)
                        {
                            appVersion = _deviceDataService.GetStringPV(_doasAppVerGID.ToString());
                        }
                        else { appVersion = Utilities.GetLatestCsvVersion(DeviceName.DOAS_WSHP); }

                        // Unlike the UV branch, DOAS falls back to "01.01.00" both when connected
                        // and offline, so a missing version never stops the load.
                        if (appVersion != "" && appVersion != null)
                        { 
                            Utilities.AppVersion = appVersion;
                            Utilities.AddLogMessage("Startup: Connected to " + unitType + ". AppVersion : " + appVersion, MessageIcon.Information);
                        }
                        else {
                            _messageDialogService.ShowAlertDialog("Can't read DOAS WSHP application version", "Application Version Error", MessageIcon.Error);
                            Utilities.AppVersion = "01.01.00"; 
                        }
                        _deviceDataService.RemoveObject(_doasAppVerGID.ToString(), ObjectType.String);
                        _tableLoaded = await LoadDataTableAsync(DeviceName.DOAS_WSHP).ConfigureAwait(true);
                    }
                    break;

                default:
                    _tableLoaded = false;
                    break;
            }

            // Alarm values are read once per session after a table loads. The flag is cleared
            // nowhere in this class.
            if (connected && _deviceDataService.GetDeviceName() != DeviceName.NULL && !_alarmsInitialized && _tableLoaded)
            {
                await SerialPort.ReadAlarmValuesAsync();
                _alarmsInitialized = true;
            }

            // Both operands are plain bools, so & gives the same result as &&.
            if (_tableLoaded & deviceChanged)
            {
                Model = unitType;

                if (_commsDataService.IsConnected(SelectedPort?.PortNumber))
                {
                    await GetUpdatedData();

                    _checkVoltage = true;
                    SetDataObjects(_checkVoltage);
                }
            }
            else if (!_tableLoaded)
            {
                // A failed or skipped load also clears the device already named above. When the
                // device was unchanged, _tableLoaded keeps its old value and this branch runs only
                // if that value is false.
                _deviceDataService.ClearDevice();
            }
            return _tableLoaded;
        }

        /// <summary>
        /// Loads the point table from the CSV that matches Utilities.AppVersion. Without that CSV
        /// it falls back to a stable version with a warning. An unsupported UV version opens the
        /// download view and fails instead. After a successful load, CreatePointList fills
        /// _activePoints for the names in _dataPoints. Errors and exceptions are shown, and false
        /// is returned.
        /// </summary>
        private async Task<bool> LoadDataTableAsync(DeviceName device)
        {
            try
            {
                string error;
                string filePath = Utilities.GetCsvFile(device, Utilities.AppVersion);
                if (filePath != null && filePath != "")
                {
                    //Load CSV - Add Other Devices
                    switch (device)
                    {
                        case DeviceName.Unit_Vent:
                        case DeviceName.DOAS_WSHP:
                            // LoadGidTable.GetModelData returns null on success and an error
                            // message on failure.
                            error = await LoadGidTable.GetModelData(_deviceDataService, filePath);

                            if (error == null)
                            {
                                Console.WriteLine(device + " Data Model Initialized");
                            }
                            else
                            {
                                _messageDialogService.ShowAlertDialog(error, "File Access Error", MessageIcon.Error);
                                return false;
                            }
                            break;
                        // Other device names load no table but still reach CreatePointList and
                        // return true.
                        default:
                            break;
                    }
                }
                else
                {
                    string ver = "";
                    string toast = "";
                    string alert = "";
                    switch (device)
                    {
                        case DeviceName.Unit_Vent:
                            // Stored in a public static flag, so code outside this class can read
                            // the result of the last check.
                            unsupVersionFlag = Utilities.IsUvVersionUnsupported();
                            if (unsupVersionFlag)
                            {
                                //The detected version is not supported, stopping connection
                                if (_messageDialogService.ShowAlertDialog("Detecting unsupported UV version.\n\nThis version is not supported. To use this tool, please contact Dorritor customer support to update to UV version 01.03.00 or higher", "Version Not Supported", MessageIcon.Warning) != MessageDialogResult.OK)
                                {
                                    break;
                                }
                                // The user is sent to the download view to update the firmware,
                                // and the connection setup stops with false.
                                _downloadViewModel = new DownloadViewModel(_deviceDataService, _commsDataService, _messageDialogService, _eventAggregator, SerialPort, SelectedPort?.PortNumber);
                                ViewModel = _downloadViewModel;
                                return false;
                            }
                            else
                            {
                                ver = Utilities.GetStableUvVersion();
                                toast = "Using " + ver + " CSV";
                                alert = "Using UV " + ver;
                            }
                            break;
                        case DeviceName.DOAS_WSHP:
                            ver = Utilities.GetStableDOASVersion();
                            toast = "Using " + ver + " CSV";
                            alert = "Using DOAS " + ver;
                            break;
                    }
                    // The warning names the missing version before the stable version is loaded in
                    // its place.
                    _messageDialogService.ShowAlertDialog("CSV for " + Utilities.AppVersion + " not found. " + toast, alert, MessageIcon.Warning);
                    filePath = Utilities.GetCsvFile(device, ver);
                    error = await LoadGidTable.GetModelData(_deviceDataService, filePath);

                    if (error == null)
                    {
                        Console.WriteLine(device + " Data Model Initialized");
                    }
                    else
                    {
                        _messageDialogService.ShowAlertDialog(error, "File Access Error", MessageIcon.Error);
                        return false;
                    }
                }
                // Maps the header and shutdown point names to addresses in the table just loaded.
                // SetDataObjects, StopUnit, EStopUnit and CheckAppVersion depend on this mapping.
                CreatePointList(_dataPoints, ref _activePoints);
                return true;
            }
            catch (Exception ex)
            {
                _messageDialogService.ShowAlertDialog(ex.Message, "Exception Error", MessageIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Starts identification. A temporary string point receives the model, ReadDone is
        /// subscribed, and the read is tagged so OnReadDone runs ConnectedDevice when
        /// _initialConnection is set.
        /// </summary>
        private async Task GetDeviceModel()
        {
            _deviceDataService.AddStringObj(new StringObj() { Address = _modelGID.ToString(), ReadWrite = false });
            _eventAggregator.GetEvent<ReadDone>().Subscribe(OnReadDone);
            await SerialPort.GetGIDAsync(_modelGID, 0, GetType().Name);
        }

        /// <summary>
        /// Refreshes every point of the loaded table under the busy overlay. Analog and multistate
        /// addresses are requested in batches of up to 10 with a 75 ms pause, and string points one
        /// at a time with a 100 ms pause. It then waits one more second. Example: 23 analog points
        /// go out as batches of 10, 10 and 3.
        /// </summary>
        private async Task GetUpdatedData()
        {
            ICollection<AnalogObj> analogObjs = _deviceDataService.GetAnalogObjectList();
            ICollection<MultistateObj> multistateObjs = _deviceDataService.GetMultistateObjectList();
            ICollection<StringObj> stringObjs = _deviceDataService.GetStringObjectList();

            List<int> addresses = new List<int>();
            int count = 0;
            int delayTime = 1000;


            BusyText = "Please Wait ..." + Environment.NewLine + "Connecting to " + Model;
            IsBusy = true;

            if (analogObjs.Count > 0)
            {
                foreach (AnalogObj analogObj in analogObjs)
                {

                    addresses.Add(int.Parse(analogObj.Address));
                    count++;

                    // The count check flushes the last partial batch. Without it, the final 3 of
                    // 23 addresses would never be requested.
                    if (addresses.Count == 10 || count == analogObjs.Count)
                    {
                        await SerialPort.GetParameterInfoAsync(addresses.ToArray());
                        addresses.Clear();
                        await Task.Delay(75);
                    }
                }
            }

            if (multistateObjs.Count > 0)
            {
                count = 0;
                addresses.Clear();
                foreach (MultistateObj multistateObj in multistateObjs)
                {
                    addresses.Add(int.Parse(multistateObj.Address));
                    count++;

                    if (addresses.Count == 10 || count == multistateObjs.Count)
                    {
                        await SerialPort.GetParameterInfoAsync(addresses.ToArray());
                        addresses.Clear();
                        await Task.Delay(75);
                    }
                }
            }

            if (stringObjs.Count > 0)
            {
                count = 0;
                foreach (StringObj stringObj in stringObjs)
                {
                    // String points are requested one GID at a time, tagged with this class's
                    // name, so each reply also passes through OnReadDone.
                    await SerialPort.GetGIDAsync(int.Parse(stringObj.Address), 0, GetType().Name);
                    await Task.Delay(100);
                }
            }
            await Task.Delay(delayTime);

            IsBusy = false;
        }

        /// <summary>
        /// With true, it binds the four header objects from _activePoints, keeps any that are
        /// already bound, and uses hidden placeholders for points the table lacks. It records the
        /// stop and shutdown GIDs, subscribes ReadDone once and starts polling. With false, it
        /// unsubscribes, nulls the objects and empties _activePoints. _modeCmdGid and _estopGid are
        /// only assigned here.
        /// </summary>
        private void SetDataObjects(bool enable)
        {
            if (enable)
            {
                if (LineVoltage == null)
                {
                    // Without a LINEVOLTAGE point, a hidden placeholder keeps the binding
                    // non-null.
                    LineVoltage = _activePoints.ContainsKey("LINEVOLTAGE") ?
                                    _deviceDataService.GetAnalogObj(_activePoints["LINEVOLTAGE"].ToString()) :
                                    new AnalogObj() { PresentValue = "32767", EnglishUnits = "ct", Visibility = false } ;
                }
                if (StopCmd == null)
                {
                    StopCmd = _activePoints.ContainsKey("KEYPADUNITCMD") ?
                            _deviceDataService.GetMultistateObj(_activePoints["KEYPADUNITCMD"].ToString()) :
                            new MultistateObj() { PresentValue = "0", States = new List<string>() { "---" }, Visibility = false };
                    
                    // Stays 0 without a KEYPADUNITCMD point. StopUnit then skips the write and the
                    // wait.
                    _modeCmdGid = _activePoints.ContainsKey("KEYPADUNITCMD") ? _activePoints["KEYPADUNITCMD"] : 0;
                    
                    // When the unit is Off and StopUnit saved a different earlier mode, that mode
                    // is written back. Example: with Off at index 0 and SavedState 1, value 1 is
                    // stored and sent, and CmdOffState becomes "0".
                    if (StopCmd.PresentValue == StopCmd.States.IndexOf("Off").ToString()) 
                    {
                        if (Utilities.SavedState != -1 && Utilities.SavedState != StopCmd.States.IndexOf("Off"))
                        {
                            _deviceDataService.UpdateValue(StopCmd.Address, Utilities.SavedState.ToString(), ObjectType.Multistate);
                            // The write runs on the thread pool and is not awaited, so binding
                            // carries on without waiting for the reply.
                            Task.Run(() => SerialPort.WriteNumericValueAsync(new int[] { int.Parse(StopCmd.Address) }, GetType().Name, false, null, false));
                            CmdOffState = "0";
                        }
                        else
                        {
                            CmdOffState = "1";
                        }
                    }
                    else
                    { 
                        CmdOffState = "0";
                    }
                    
                }
                if (EStopCmd == null)
                {
                    EStopCmd = _activePoints.ContainsKey("SHUTDOWNOVRD") ?
                            _deviceDataService.GetAnalogObj(_activePoints["SHUTDOWNOVRD"].ToString()) :
                            new AnalogObj() { PresentValue = "0", Visibility = false };
                    // 0 when the table has no SHUTDOWNOVRD point.
                    _estopGid = _activePoints.ContainsKey("SHUTDOWNOVRD") ? _activePoints["SHUTDOWNOVRD"] : 0;
                }
                // The Contains check keeps OnReadDone from being subscribed twice, which would run
                // every handler block twice per read.
                if (!_eventAggregator.GetEvent<ReadDone>().Contains(OnReadDone))
                {
                    _eventAggregator.GetEvent<ReadDone>().Subscribe(OnReadDone);
                }
                if (ActiveAlarm == null)
                {
                    ActiveAlarm = _activePoints.ContainsKey("NETWORKALARMSTATUS") ?
                            _deviceDataService.GetAnalogObj(_activePoints["NETWORKALARMSTATUS"].ToString()) :
                            new AnalogObj() { PresentValue = "0", Visibility = false };
                }

                if (_pollingTimer != null && _pollingTimer.IsEnabled == false)
                {
                    _pollingTimer.Start();
                }
                ((DelegateCommand)Stop).RaiseCanExecuteChanged();
                ((DelegateCommand)EStop).RaiseCanExecuteChanged();
            }
            else
            {
                // Unsubscribing ends every OnReadDone path, including a pending verification or
                // first connection, until something subscribes again.
                _eventAggregator.GetEvent<ReadDone>().Unsubscribe(OnReadDone);
                LineVoltage = null;
                StopCmd = null;
                EStopCmd = null;
                ActiveAlarm = null;
                // The point map is cleared together with the bindings. Stop/E-Stop and the version
                // check need a new table load afterwards.
                if (_activePoints.Count != 0) { _activePoints.Clear(); }
                 
                ((DelegateCommand)Stop).RaiseCanExecuteChanged();
                ((DelegateCommand)EStop).RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Returns the view model to the no-device state. Polling stops, the header points and
        /// point map are dropped, the device name is set to NULL and the model text is cleared. The
        /// data service's own clear is queued on the UI thread.
        /// </summary>
        private void ClearDevice()
        {
            try
            {
                if (_pollingTimer != null)
                {
                    _pollingTimer.Stop();
                }
                _checkVoltage = false;
                SetDataObjects(_checkVoltage);
                _deviceDataService.SetDeviceName(DeviceName.NULL);
                Model = "";
                _modelSelected = "";
                Utilities.NewVersion = false;
                // The clear is posted to the dispatcher, so it runs after the current UI work
                // rather than before this method returns.
                _ = Task.Run(() => { _syncContext.Post(o => _deviceDataService.ClearDevice(), null); });
                
            }
            catch (Exception ex)
            {
                _ = _messageDialogService.ShowAlertDialog(ex.Message, "Clear Device Error", MessageIcon.Error);
            }
        }

        /// <summary>
        /// CmdOffState is "1" when StopCmd's value is the index of "Off" and "0" otherwise. It
        /// throws if StopCmd is null.
        /// </summary>
        private void CheckStopState()
        {
            if (StopCmd.PresentValue == StopCmd.States.IndexOf("Off").ToString()) { CmdOffState = "1"; }
            else { CmdOffState = "0"; }
        }

        /// <summary>
        /// Each tick stops the timer, pings and reads the bound header points in one request.
        /// OnPingDone restarts the timer, and OnReadDone refreshes the Off state. The sender check
        /// skips manual calls with a null sender.
        /// </summary>
        private async void OnTimerTick(object sender, EventArgs args)
        {
            List<int> readGid = new List<int>();
            if (sender != null)
            {
                _pollingTimer.Stop();
                await SerialPort.PingController(SelectedPort?.PortNumber, GetType().Name);
                if (_checkVoltage && _deviceDataService.GetDeviceName() != DeviceName.NULL)
                {
                    if (LineVoltage != null && LineVoltage.Address != null)
                    {
                        readGid.Add(int.Parse(LineVoltage.Address));
                    }
                    if (EStopCmd != null && EStopCmd.Address != null)
                    {
                        readGid.Add(int.Parse(EStopCmd.Address));
                    }
                    if (ActiveAlarm != null && ActiveAlarm.Address != null)
                    {
                        readGid.Add(int.Parse(ActiveAlarm.Address));
                    }
                    // The unit command point is not read while a setpoints screen is open, so a
                    // poll cannot overwrite a value being edited there.
                    if (Utilities.CurrentScreen != "UV_SetpointsViewModel" && Utilities.CurrentScreen != "DW_SetpointsViewModel" && StopCmd != null && StopCmd.Address != null)
                    {
                        readGid.Add(int.Parse(StopCmd.Address));
                    }

                    // Sent even when readGid is empty, for example when every bound object is a
                    // placeholder without an address.
                    await SerialPort.ReadNumericValueAsync(readGid.ToArray(), false, GetType().Name);
                }
            }

        }

        /// <summary>
        /// Reads the controller's APPLICATIONVERSION string and waits 500 ms for it. The caller has
        /// checked that the point is mapped, and a missing key here throws KeyNotFoundException.
        /// NewVersion is set when the version differs from the model's reference version,
        /// "01.00.00" for DOAS or "01.03.00" for UV. It returns true, after storing the new
        /// version, only when the version differs from Utilities.AppVersion.
        /// </summary>
        private async Task<bool> CheckAppVersion()
        {
            DeviceName name = _deviceDataService.GetDeviceName();
            if (name == DeviceName.DOAS_WSHP)
            {
                await SerialPort.GetGIDAsync(_activePoints["APPLICATIONVERSION"], 0, GetType().Name);
                await Task.Delay(500);
                string ver = _deviceDataService.GetStringPV(_activePoints["APPLICATIONVERSION"].ToString());
                Utilities.NewVersion = ver != "01.00.00" ? true : false;
                if (ver != Utilities.AppVersion)
                {
                    Utilities.AppVersion = ver;
                    return true;
                }
                return false;
            }
            else if (name == DeviceName.Unit_Vent)
            {
                await SerialPort.GetGIDAsync(_activePoints["APPLICATIONVERSION"], 0, GetType().Name);
                await Task.Delay(500);
                string ver = _deviceDataService.GetStringPV(_activePoints["APPLICATIONVERSION"].ToString());
                Utilities.NewVersion = ver != "01.03.00" ? true : false;
                if (ver != Utilities.AppVersion)
                {
                    Utilities.AppVersion = ver;
                    return true;
                }
                return false;
            }
            else { return false; }
        }

        /// <summary>
        /// Ends the boot window after 2 s, so port selections after that no longer auto-connect.
        /// </summary>
        private void OnBootup(object sender, EventArgs args)
        {
            _onBootDelay.Stop();
            _onBoot = false;
        }

        #endregion Helper Methods

        #region Properties

        public ObservableCollection<SerialCommPort> Ports
        {
            get { return _ports; }
            set { _ports = value; OnPropertyChanged(nameof(Ports)); }
        }

        /// <summary>
        /// Every change re-queries Connect and announces the port number. The first selection with
        /// a port number inside the boot window stops the boot timer and connects. A null selection
        /// resets the device state to None and announces a null port.
        /// </summary>
        public SerialCommPort SelectedPort
        {
            get { return _selectedPort; }
            set
            {
                _selectedPort = value;
                OnPropertyChanged(nameof(SelectedPort));
                ((DelegateCommand)CmdConnect).RaiseCanExecuteChanged();
                if (_selectedPort != null)
                {
                    _eventAggregator.GetEvent<PortSelectedEvent>().Publish(new PortSelectedEventArgs { PortNumber = _selectedPort.PortNumber });
                    if (_onBoot && SelectedPort.PortNumber != null)
                    {
                        _onBoot = false;
                        _onBootDelay.Stop();
                        CheckForConnectedDevice();  
                    }
                }
                else
                {
                    _deviceDataService.SetDeviceState(DeviceState.None);
                    _eventAggregator.GetEvent<PortSelectedEvent>().Publish(new PortSelectedEventArgs { PortNumber = null });
                }
            }
        }

        public string SelectedViewModel
        {
            get { return _selectedViewModel; }
            set { _selectedViewModel = value; OnPropertyChanged(nameof(SelectedViewModel)); }
        }

        /// <summary>
        /// CurrentView is derived from the new view model's ToString through EndOfString. The
        /// CanExecute methods compare it with nameof(...) to disable the command for the view
        /// already shown. A null assignment keeps the previous CurrentView. Stop and E-Stop are not
        /// re-queried here.
        /// </summary>
        public BaseViewModel ViewModel
        {
            get { return _viewModel; }
            set
            {
                _viewModel = value;
                OnPropertyChanged(nameof(ViewModel));
                if (_viewModel != null)
                {
                    CurrentView = Utilities.EndOfString(_viewModel.ToString(), ".");
                }
                ((DelegateCommand)HomeMenuCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)StatusMenuCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)AlarmsMenuCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)ConfigurationMenuCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)ToolsMenuCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)SignInMenuCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)HelpMenuCommand).RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// 0 means no usable port, 1 means a named port that is closed, and 2 means connected. Only
        /// CanExecuteConnect sets it.
        /// </summary>
        public int ConnectBtnState
        {
            get { return _connectBtnState; }
            set
            {
                _connectBtnState = value;
                OnPropertyChanged(nameof(ConnectBtnState));
            }
        }

        /// <summary>
        /// Setting true stops polling. Any change re-queries every command, which CanExecuteConnect
        /// uses to block Connect during a disconnect, and publishes DisconnectEvent.
        /// </summary>
        public bool Disconnect
        {
            get { return _disconnect; }
            set
            {
                _disconnect = value;
                OnPropertyChanged(nameof(Disconnect));
                if (_disconnect && _pollingTimer != null)
                {
                    _pollingTimer.Stop();
                }
                ((DelegateCommand)CmdConnect).RaiseCanExecuteChanged();
                ((DelegateCommand)HomeMenuCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)StatusMenuCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)ConfigurationMenuCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)ToolsMenuCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)Stop).RaiseCanExecuteChanged();
                ((DelegateCommand)EStop).RaiseCanExecuteChanged();
                ((DelegateCommand)SignInMenuCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)AlarmsMenuCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)HelpMenuCommand).RaiseCanExecuteChanged();
                _eventAggregator.GetEvent<DisconnectEvent>().Publish();
            }
        }

        /// <summary>
        /// The setter does not re-query commands. OnDownloading and OnCfgSaveRestore raise
        /// CanExecuteChanged after changing it.
        /// </summary>
        public bool InDownload
        {
            get { return _inDownload; }
            set
            {
                _inDownload = value;
                OnPropertyChanged(nameof(InDownload));
            }
        }

        public string AppVersion
        {
            get { return _appVersion; }
            set
            {
                _appVersion = value;
                OnPropertyChanged(nameof(AppVersion));

            }
        }

        public string Model
        {
            get { return _model; }
            set { _model = value; OnPropertyChanged(nameof(Model)); }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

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
        /// "1" when the unit command point is Off and "0" otherwise, set by the Stop logic,
        /// SetDataObjects and CheckStopState.
        /// </summary>
        public string CmdOffState
        {
            get { return _cmdOffState; }
            set { 
                _cmdOffState = value;
                OnPropertyChanged(nameof(CmdOffState));
            }
        }

        public string StopButtonVisibility
        {
            get { return _stopButtonVisibility; }
            set
            {
                _stopButtonVisibility = value;
                OnPropertyChanged(nameof(StopButtonVisibility));
            }
        }

        public string CurrentView
        {
            get { return _currentView; }
            set { _currentView = value; OnPropertyChanged(nameof(CurrentView)); }
        }

        public AnalogObj LineVoltage
        {
            get { return _lineVoltage; }
            set
            {
                _lineVoltage = value;
                OnPropertyChanged(nameof(LineVoltage));
            }
        }

        public MultistateObj StopCmd
        {
            get { return _stopCmd; }
            set
            {
                _stopCmd = value;
                OnPropertyChanged(nameof(StopCmd));

            }
        }

        public AnalogObj EStopCmd
        {
            get { return _estopCmd; }
            set
            {
                _estopCmd = value;
                OnPropertyChanged(nameof(EStopCmd));

            }
        }

        public AnalogObj ActiveAlarm
        {
            get { return _activeAlarm; }
            set
            {
                _activeAlarm = value;
                OnPropertyChanged(nameof(ActiveAlarm));

            }
        }

        #endregion Properties

        #region  Private Variables
        // GID's
        private readonly int _modelGID = 2;
        /// <summary>
        /// Fixed GIDs used before any table exists. The version GIDs are read into temporary string
        /// points in ConnectedDevice, and Startup reads and removes them.
        /// </summary>
        private readonly int _uvAppVerGID = 123;
        private readonly int _doasAppVerGID = 98;

        //Polling
        private readonly List<string> _dataPoints = new List<string>()
                                                {
                                                    "LINEVOLTAGE",
                                                    "KEYPADUNITCMD",
                                                    "SHUTDOWNOVRD",
                                                    "NETWORKALARMSTATUS",
                                                    "UNITSTATE",
                                                    "SUBSTATE",
                                                    "APPLICATIONVERSION"
                                                };

        //variables
        private ObservableCollection<SerialCommPort> _ports;


        //flags
        private bool _disconnect;
        private string _appVersion;
        private int _connectBtnState;
        private SerialCommPort _selectedPort;
        private bool _inDownload;
        /// <summary>
        /// Makes the alarm values be read once after the first successful table load.
        /// </summary>
        private bool _alarmsInitialized;
        /// <summary>
        /// Set when a model read is started for a new connection. OnReadDone acts on it and
        /// OnOpenView consumes it.
        /// </summary>
        private bool _initialConnection;
        private string _model;
        /// <summary>
        /// Captured on the constructing thread. Worker-thread and WMI callbacks post UI changes
        /// through it.
        /// </summary>
        private readonly DispatcherSynchronizationContext _syncContext;
        private bool _isBusy;
        private string _busyText;
        /// <summary>
        /// Kept in fields so the handlers stay registered and the error paths can stop them.
        /// </summary>
        private ManagementEventWatcher _added;
        private ManagementEventWatcher _removed;
        private string _selectedViewModel;
        private BaseViewModel _viewModel;
        private string _currentView;
        private UnitViewModel _unitViewModel;
        private ConfigViewModel _configViewModel;
        private ToolsViewModel _toolsViewModel;
        private StartupViewModel _startupViewModel;
        private HomeViewModel _homeViewModel;
        private SignInViewModel _signInViewModel;
        private DownloadViewModel _downloadViewModel;

        //Polling
        private static bool _tableLoaded;

        /// <summary>
        /// True while the header points are bound and polling is active. OnReadDone uses it to tell
        /// polling reads apart from other reads.
        /// </summary>
        private static bool _checkVoltage;
        private AnalogObj _lineVoltage;
        private MultistateObj _stopCmd;
        private AnalogObj _estopCmd;
        private string _stopButtonVisibility = "Visible";
        private AnalogObj _activeAlarm;

        //for the data import
        private static bool _downloadComplete;

        /// <summary>
        /// The model requested by the user, "UV", "DOAS" or empty. It is compared with the model
        /// string read from the controller.
        /// </summary>
        private string _modelSelected;

        /// <summary>
        /// Set by OnConnection and cleared on first use in OnReadDone.
        /// </summary>
        private static bool _verifyDevice;

        private static bool _onBoot; //initial boot up flag

        /// <summary>
        /// Both are 0 until SetDataObjects finds the matching points. Stop and E-Stop use them as
        /// target addresses.
        /// </summary>
        private int _modeCmdGid;
        private int _estopGid;
        private string _cmdOffState;
        /// <summary>
        /// Built once in the constructor. Used in the DOAS E-Stop prompt and both shutdown prompts.
        /// </summary>
        private string doasEstopMsg;

        /// <summary>
        /// Updated only by ConfigHasChangesEvent. Navigation and sign-out check it to keep unsaved
        /// configuration edits on screen.
        /// </summary>
        private static bool _configHasChanges;
        private HelpViewModel _helpViewModel;

        /// <summary>
        /// Set by the UV version check in LoadDataTableAsync.
        /// </summary>
        public static bool unsupVersionFlag;
        #endregion  Private Variables

        #region Public Static
        //This is what contains the Functions for Serial Communications
        public static UsbSerialComms SerialPort;

        #endregion Public Static

        #region Timers
        /// <summary>
        /// Stopped at the start of each tick and by every disconnect, download or device-clear
        /// path. Ping replies, OnReadDone, SetDataObjects and completed configuration restores
        /// start it again.
        /// </summary>
        private DispatcherTimer _pollingTimer;
        private DispatcherTimer _onBootDelay;

        #endregion Timers
    }
}
