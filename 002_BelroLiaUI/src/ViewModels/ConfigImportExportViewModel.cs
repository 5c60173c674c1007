/*
 * Lets the user save a connected controller's configuration to a device-side store or to a CSV
 * file on the PC, and restore it from either. Every request goes out over the USB serial link
 * tagged with this class's name. OnWriteDone and OnReadDone copy the reply status into WriteStatus
 * and ReadStatus, which the async methods reset to 0 and then poll with short delays until a reply
 * arrives or a retry limit is reached. A restore first makes sure the unit is off, writing the run
 * command Off and waiting on the unit state if needed; CheckIfShutdown later puts the saved run
 * command back. Between operations a one-second DispatcherTimer keeps rereading the unit state:
 * each tick stops the timer, and the read reply restarts it unless a file transfer has set _busy.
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
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace BelroLia.UI.ViewModels
{
    /// <summary>
    /// Point addresses are resolved by name once, at construction. The instance subscribes to five
    /// aggregator events, and Dispose must be called to remove those subscriptions and stop the
    /// timer.
    /// </summary>
    public class ConfigImportExportViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        /// Static, so every instance shares this one counter. Every wait loop uses it as its retry
        /// count and ShutdownUnit uses it as elapsed seconds; each loop resets it to 0 before
        /// counting.
        /// </summary>
        private static int _count = 0;
        /// <summary>
        /// Number of this screen's ReadDone replies still to swallow before OnReadDone may restart
        /// polling. The constructor sets it to 1 when it asks for the model name, and each timer
        /// tick sets it to 0.
        /// </summary>
        private static int _readCount = 0;
        /// <summary>
        /// Set while a file import or export runs, so that OnReadDone does not restart the polling
        /// timer partway through. Static, so it is shared by all instances.
        /// </summary>
        private static bool _busy = false;
        /// <summary>
        /// One of the RestoreFromOptions strings, compared by exact text in ExecuteRestoreConfig.
        /// </summary>
        private string _restoreConfigFrom;
        /// <summary>
        /// One of the SaveToOptions strings, compared by exact text in ExecuteSaveConfig.
        /// </summary>
        private string _saveConfigTo;
        private string _busyText;
        private bool _isBusy;
        /// <summary>
        /// Address of the KEYPADUNITCMD point, used as the run command that is written Off before a
        /// restore and put back afterwards. A value of 0 means the point is absent, and the steps
        /// that need it are skipped.
        /// </summary>
        private int _shutdownGID;
        /// <summary>
        /// Address of GETCONFIGSELECT; RestoreEEPROM writes the chosen source's list index here.
        /// With 0 the restore is skipped.
        /// </summary>
        private int _restoreGID;
        /// <summary>
        /// Address of SAVECONFIGSELECT; SaveToEEPROM writes the chosen store's list index here and
        /// does nothing when it is 0.
        /// </summary>
        private int _saveConfigGID;
        /// <summary>
        /// Address of UNITSTATE, the state read by polling and by the shutdown wait. With 0 the
        /// timer is never started and the unit state counts as unknown.
        /// </summary>
        private int _msmAddress;
        /// <summary>
        /// Address of SAVEPARAMETERS, written with 1 after an import has sent all its values.
        /// </summary>
        private int _saveParametersGID;
        /// <summary>
        /// Address of MODELNAME, whose string VerifyDevice compares against the file.
        /// </summary>
        private int _modelGID;
        private int _machineOffState;
        private int _commandOffState;
        /// <summary>
        /// Index of "Auto" in the run command's state list, written by CheckIfShutdown when no
        /// usable saved command exists.
        /// </summary>
        private int _cmdAutoIdx;
        /// <summary>
        /// Index of "Off Alarm" in the unit-state list. Like Off, it counts as stopped, so it ends
        /// the shutdown wait and needs no shutdown prompt.
        /// </summary>
        private int _alarmOffState;
        private readonly UsbSerialComms _usbSerialComms;
        /// <summary>
        /// Built in the constructor but not started there. It runs only while no operation holds it
        /// stopped and a unit-state point exists.
        /// </summary>
        private DispatcherTimer pollingTimer;

        /// <summary>
        /// The setter re-evaluates RestoreConfigCmd, so resetting this to "None" after a restore
        /// disables the command until the user chooses again. The setter also casts the command, so
        /// this must not be set before the command exists.
        /// </summary>
        public string RestoreConfigFrom
        {
            get { return _restoreConfigFrom; }
            set
            {
                _restoreConfigFrom = value;
                OnPropertyChanged("RestoreConfigFrom");
                ((DelegateCommand)RestoreConfigCmd).RaiseCanExecuteChanged();
            }
        }
        /// <summary>
        /// As with RestoreConfigFrom, the setter re-evaluates SaveConfigCmd, and resetting to
        /// "None" disables saving.
        /// </summary>
        public string SaveConfigTo
        {
            get { return _saveConfigTo; }
            set
            {
                _saveConfigTo= value;
                OnPropertyChanged("SaveConfigTo");
                ((DelegateCommand)SaveConfigCmd).RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Bound busy flag that is set around shutdown waits, restores and file transfers.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }
        /// <summary>
        /// Progress text shown while IsBusy is set; ShutdownUnit rewrites it each second with the
        /// state and time remaining.
        /// </summary>
        public string BusyText
        {
            get { return _busyText; }
            set
            {
                _busyText = value;
                OnPropertyChanged("BusyText");
            }
        }
        /// <summary>
        /// Last write status that OnWriteDone recorded for this screen. A value of 0 means no reply
        /// yet, and 1 is the only value treated as success.
        /// </summary>
        public int WriteStatus { get; set; }
        /// <summary>
        /// Last read status that OnReadDone recorded for this screen, with the same meaning: 0 is
        /// pending and 1 is success.
        /// </summary>
        public int ReadStatus { get; set; }
        public int GetGidStatus { get; set; }
        /// <summary>
        /// Port the screen works against, replaced by OnSelectedPortChanged. A null port makes
        /// every can-execute check false.
        /// </summary>
        public string PortNumber { get; set; }
        /// <summary>
        /// Multistate object for the unit-state point, or null when that point is absent.
        /// </summary>
        public MultistateObj MachineState { get; set; }
        /// <summary>
        /// Index of "Off" in the run command's state list, or -1 when there is no run command point
        /// or no such state. This is the value written to stop the unit.
        /// </summary>
        public int CommandOffState 
        { 
            get { return _commandOffState; }
            set
            {
                _commandOffState = value;
                OnPropertyChanged("CommandOffState");
            }
        }
        /// <summary>
        /// Index of "Off" in the unit-state list, or -1. It is one of the two states that end the
        /// shutdown wait.
        /// </summary>
        public int MachineOffState
        {
            get { return _machineOffState; }
            set
            {
                _machineOffState = value;
                OnPropertyChanged("MachineOffState");
            }
        }
        /// <summary>
        /// Multistate object for the run command point, or null when that point is absent.
        /// </summary>
        public MultistateObj SystemCommand { get; set; }
        public ICommand RestoreConfigCmd { get; private set; }
        public ICommand SaveConfigCmd { get; private set; }

        /// <summary>
        /// These names are passed with _activePoints to CreatePointList, and the code later looks
        /// the same names up in _activePoints. A name the device lacks leaves its address at 0, or
        /// drops the sub-state text in ShutdownUnit.
        /// </summary>
        private List<string> _dataPoints = new List<string> { "KEYPADUNITCMD", "GETCONFIGSELECT", "SAVECONFIGSELECT", "UNITSTATE", "SAVEPARAMETERS", "MODELNAME", "SUBSTATE" };
        /// <summary>
        /// Each entry's position is the value written to GETCONFIGSELECT, so reordering the list
        /// changes what the controller is told. For example, "SD Card" is index 3 and "SD Card (No
        /// BACnet)" is 4. "PC File" is handled on the PC and never written.
        /// </summary>
        public List<string> RestoreFromOptions { get; set; } = new() { "None", "Factory Default", "User Default", "SD Card", "SD Card (No BACnet)", "PC File" };

        /// <summary>
        /// Each position is the value written to SAVECONFIGSELECT: "Factory Default" is 1, "User
        /// Default" 2 and "SD Card" 3. The strings must match the cases in ExecuteSaveConfig.
        /// </summary>
        public List<string> SaveToOptions { get; set; } = new List<string> { "None", "Factory Default", "User Default", "SD Card", "PC File" };

        /// <summary>
        /// The commands are created before RestoreConfigFrom and SaveConfigTo are assigned, because
        /// both setters cast the commands. CreatePointList runs before InitAttributes, which reads
        /// _activePoints.
        /// </summary>
        public ConfigImportExportViewModel(IDeviceDataService deviceDataService, ISerialCommsDataService serialCommsDataService, IMessageDialogService messageDialogService, IEventAggregator eventAggregator, UsbSerialComms serialPort, string portNumber) : base(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator)
        {
            PortNumber = portNumber;
            _usbSerialComms = serialPort;
            Utilities.CurrentScreen = GetType().Name;
            // Replies are matched to this screen by comparing their ViewModel tag with
            // GetType().Name, the same tag passed on every request in this class.
            _eventAggregator.GetEvent<WriteDone>().Subscribe(OnWriteDone);
            _eventAggregator.GetEvent<ReadDone>().Subscribe(OnReadDone);
            _eventAggregator.GetEvent<DeviceVerified>().Subscribe(OnConnected);
            _eventAggregator.GetEvent<DisconnectEvent>().Subscribe(OnDisconnect);
            _eventAggregator.GetEvent<PortSelectedEvent>().Subscribe(OnSelectedPortChanged);
            RestoreConfigCmd = new DelegateCommand(ExecuteRestoreConfig, CanExecuteRestoreConfig);
            SaveConfigCmd = new DelegateCommand(ExecuteSaveConfig, CanExecuteSaveConfig);
            CreatePointList(_dataPoints, ref _activePoints);
            pollingTimer = new DispatcherTimer();
            pollingTimer.Interval = TimeSpan.FromMilliseconds(1000);
            pollingTimer.Tick += OnTimerTick;
            RestoreConfigFrom = RestoreFromOptions[0];
            SaveConfigTo = SaveToOptions[0];
            WriteStatus = 0;
            ReadStatus = 0;
            GetGidStatus = 0;
            InitAttributes();
            // Initial reads are only sent when a port is chosen, connected, and the device is
            // running its application.
            if (PortNumber != null && _commsDataService.IsConnected(PortNumber) && _deviceDataService.GetDeviceState() == DeviceState.Application)
            {
                // The first ReadDone reply is swallowed without starting the timer. When there is
                // no model point the count drops back to 0, so the state reply may start polling.
                _readCount = 1;
                if (_modelGID != 0)
                {
                    // Sent without awaiting, on the thread pool. The reply arrives through
                    // OnReadDone.
                    Task.Run(() => _usbSerialComms.GetGIDAsync(_modelGID, 0, GetType().Name));
                }
                else
                {
                    _readCount--;
                }
                if (_msmAddress != 0)
                {
                    // Reads the unit state and the run command in one request.
                    Task.Run(() => _usbSerialComms.ReadNumericValueAsync(new int[] { _msmAddress, _shutdownGID }, false, GetType().Name));
                }
            }
        }

        /// <summary>
        /// Enabled only when a real choice is selected, a port is chosen and connected, and the
        /// device is in its Application state. It is re-evaluated on connect, disconnect, port
        /// change and selection change.
        /// </summary>
        private bool CanExecuteSaveConfig()
        {
            return SaveConfigTo != "None" && PortNumber != null && _commsDataService.IsConnected(PortNumber) && _deviceDataService.GetDeviceState() == DeviceState.Application;
        }

        /// <summary>
        /// All three device-side stores go through SaveToEEPROM, which sends the option's list
        /// index. "None" matches no case and does nothing.
        /// </summary>
        private void ExecuteSaveConfig()
        {
            switch(SaveConfigTo)
            {
                case "Factory Default":
                case "User Default":
                case "SD Card":
                    SaveToEEPROM();
                    break;
                case "PC File":
                    ExportToFile();
                    break;
            }
        }

        /// <summary>
        /// Same gating as CanExecuteSaveConfig, applied to the restore selection.
        /// </summary>
        private bool CanExecuteRestoreConfig()
        {
            return RestoreConfigFrom != "None" && PortNumber != null && _commsDataService.IsConnected(PortNumber) && _deviceDataService.GetDeviceState() == DeviceState.Application;
        }

        /// <summary>
        /// The four device-side sources share RestoreEEPROM and differ only in the index written.
        /// "PC File" reads a CSV through ImportFromFile.
        /// </summary>
        private void ExecuteRestoreConfig()
        {
            switch(RestoreConfigFrom)
            {
                case "Factory Default":
                case "User Default":
                case "SD Card":
                case "SD Card (No BACnet)":
                    RestoreEEPROM();
                    break;
                case "PC File":
                    ImportFromFile();
                    break;
            }
            
        }
        /// <summary>
        /// First decides whether the unit must be stopped and asks the user. It then writes the
        /// source index to the restore point, waits for acknowledgement, gives the controller a
        /// fixed pause, and finally restarts polling and puts the run command back.
        /// </summary>
        private async void RestoreEEPROM()
        {
            // unitStateOk gates the actual restore. commandChanged records whether this screen
            // wrote the run command, so that it is put back at the end.
            bool unitStateOk = false;
            bool commandChanged = false;
            if (_commsDataService.IsConnected(PortNumber) && _deviceDataService.GetDeviceState() == DeviceState.Application)
            {
                // -1 stands for an unknown state when there is no unit-state point, and that value
                // skips the shutdown prompt below.
                var machineState = _msmAddress != 0 ? int.Parse(_deviceDataService.GetMultistatePV(_msmAddress.ToString())) : -1;
                // Any state other than Off or Off Alarm counts as running. For example, if the
                // list puts Off at 0 and Off Alarm at 5, a present value of 2 needs a shutdown,
                // while 0 or 5 go straight to the plain confirmation.
                if(machineState != -1 && machineState != MachineOffState && machineState != _alarmOffState)
                {
                    if (_messageDialogService.ShowYesNoDialog("Unit must be shutdown to restore configuration from " + RestoreConfigFrom + ".  Clicking Yes will shutdown the unit and restore configuration from " + RestoreConfigFrom + ".  Clicking No will abort the restore process." + Environment.NewLine + Environment.NewLine + "Do you want to continue?", "Restore Configuration", MessageIcon.Question) == MessageDialogResult.Yes)
                    {
                        // Other subscribers are told an operation is in progress for the shutdown
                        // wait. They are told it is complete afterwards, whether or not the
                        // shutdown succeeded.
                        _eventAggregator.GetEvent<CfgSaveRestore>().Publish(new() { InProgress = true, Complete = false });
                        IsBusy = true;
                        commandChanged = true;
                        try
                        {
                            // Returns true when the unit reached Off or Off Alarm within the wait,
                            // or when no state object is available.
                            if (await ShutdownUnit(_shutdownGID, _msmAddress, MachineOffState, CommandOffState, _alarmOffState))
                            {
                                unitStateOk = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A thrown shutdown is only logged; unitStateOk stays false, so no
                            // restore is sent.
                            Utilities.AddLogMessage("ShutdownUnit failed: " + ex.Message, MessageIcon.Error);
                        }
                        IsBusy = false;
                        _eventAggregator.GetEvent<CfgSaveRestore>().Publish(new() { InProgress = false, Complete = true });
                    }
                    else
                    {
                        unitStateOk = false;
                    }
                }
                else
                {
                    if (_messageDialogService.ShowYesNoDialog("Are you sure you want to restore configuration from " + RestoreConfigFrom + "?", "Restore Configuration", MessageIcon.Question) == MessageDialogResult.Yes)
                    {
                        unitStateOk = true;
                        // In Off Alarm the run command is still forced to Off. The previous
                        // command is saved in Utilities.SavedState so that CheckIfShutdown can put
                        // it back.
                        if(_shutdownGID != 0 && machineState == _alarmOffState)
                        {
                            commandChanged = true;
                            Utilities.SavedState = int.Parse(_deviceDataService.GetMultistatePV(_shutdownGID.ToString()));
                            _deviceDataService.UpdateValue(_shutdownGID.ToString(), CommandOffState.ToString(), ObjectType.Multistate);
                            await _usbSerialComms.WriteNumericValueAsync(new int[] { _shutdownGID }, GetType().Name, false);
                        }
                    }
                }
            }
            else
            {
                unitStateOk = false;
            }
            if (unitStateOk)
            {
                // Polling is paused so that state reads do not interleave with the restore
                // request.
                pollingTimer.Stop();
                // Without a restore point nothing is sent, but the selection is still reset below.
                if (_restoreGID != 0)
                {
                    _eventAggregator.GetEvent<CfgSaveRestore>().Publish(new() { InProgress = true, Complete = false });
                    IsBusy = true;
                    BusyText = "Sending restore command to controller" + Environment.NewLine + "and waiting for response";
                    // Sends the option's list position; for example, "User Default" writes 2.
                    _deviceDataService.UpdateValue(_restoreGID.ToString(), RestoreFromOptions.IndexOf(RestoreConfigFrom).ToString(), ObjectType.Multistate);
                    // Cleared before the write so that a status left from an earlier request
                    // cannot end the wait early.
                    WriteStatus = 0;
                    await _usbSerialComms.WriteNumericValueAsync(new int[] { _restoreGID }, GetType().Name, false);
                    _count = 0;
                    // Waits at most 25 × 200 ms = 5 s for the write reply.
                    while (WriteStatus == 0 && _count < 25)
                    {
                        await Task.Delay(200);
                        _count++;
                    }
                    // Only an acknowledged write gets the log entry and a fixed 10 s pause for the
                    // controller to restore. A timeout or failed status ends the busy display
                    // without a message.
                    if (_count < 25 && WriteStatus == 1)
                    {
                        Utilities.AddLogMessage("Restoring configuration from " + RestoreConfigFrom, MessageIcon.Information);
                        BusyText = "Restoring configuration from " + RestoreConfigFrom;
                        await Task.Delay(10000);
                    }
                    IsBusy = false;
                    _eventAggregator.GetEvent<CfgSaveRestore>().Publish(new() { InProgress = false, Complete = true });
                }
                WriteStatus = 0;
                // Resetting to "None" disables the restore command again.
                RestoreConfigFrom = RestoreFromOptions[0];
            }
            // Polling restarts even when the restore was declined or skipped, as long as a
            // unit-state point exists.
            if (_msmAddress != 0)
            {
                pollingTimer.Start();
            }
            // Runs whenever this screen changed the run command, including a failed shutdown, so a
            // run command left Off by this screen is put back.
            if (commandChanged)
            {
                await CheckIfShutdown();
            }
        }

        /// <summary>
        /// Asks for a CSV file and refuses it if another program has it open. It checks whether the
        /// file belongs to the connected model and then hands it to ImportConfig. validFile only
        /// changes the wording of ImportConfig's shutdown prompt.
        /// </summary>
        private async void ImportFromFile()
        {
            bool importFile = false;
            bool validFile = false;
            var filename = _messageDialogService.ShowOpenFile("File to Import", "Text files (*.csv)|*.csv");
            try
            {
                // An empty file name skips everything without a message. A file in use gets the
                // alert in the else branch.
                if (filename != "" && !Utilities.IsFileOpen(filename))
                {
                    // Parse or read errors from this check land in the catch below as a CSV error.
                    if (await VerifyDevice(filename))
                    {
                        importFile = true;
                        validFile = true;
                    }
                    else
                    {
                        // Label for the mismatch prompt; device names other than the two listed
                        // leave "Undefined".
                        var connectedDeviceLabel = "Undefined";
                        switch (_deviceDataService.GetDeviceName())
                        {
                            case DeviceName.Unit_Vent:
                                connectedDeviceLabel = "Unit Vent";
                                break;
                            case DeviceName.DOAS_WSHP:
                                connectedDeviceLabel = "DOAS WSHP";
                                break;
                        }
                        // A mismatched file can still be imported if the user confirms, with
                        // validFile left false.
                        if (_messageDialogService.ShowYesNoDialog("The selected file, " + Utilities.EndOfString(filename, "\\") + ", does not match the currently connected device, " + connectedDeviceLabel + "." + Environment.NewLine + "Selecting Yes, will restore the configuration from the file. Selecting No, will cancel the operation." + Environment.NewLine + Environment.NewLine + "Do you want to continue?", "Import File Mismatch", MessageIcon.Question) == MessageDialogResult.Yes)
                        {
                            importFile = true;
                        }
                    }
                    if (importFile)
                    {
                        await ImportConfig(filename, validFile);
                    }
                }
                else
                {
                    if (filename != "")
                    {
                        _messageDialogService.ShowAlertDialog("Was unable to import configuration because " + filename + " is being accessed by another program.", "File Error", MessageIcon.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from VerifyDevice end here. ImportConfig catches and reports its own
                // errors.
                _messageDialogService.ShowAlertDialog(ex.Message, "Error Reading CSV File", MessageIcon.Error);
            }
        }

        /// <summary>
        /// Reads the whole file and returns true if any line's first field equals the model point
        /// address and its second field equals the model name the data service currently holds.
        /// Every line needs a numeric first field and a second field; otherwise the exception
        /// reaches ImportFromFile's handler.
        /// </summary>
        private async Task<bool> VerifyDevice(string filename)
        {
            bool validFile = false;
            using (var sr = new StreamReader(filename))
            {
                while (!sr.EndOfStream)
                {
                    var line = await sr.ReadLineAsync();
                    string[] readData = line.Split(',');
                    if (int.Parse(readData[0]) == _modelGID && readData[1] == _deviceDataService.GetStringPV(_modelGID.ToString()))
                    {
                        validFile = true;
                    }
                }
            }
            return validFile;
        }

        /// <summary>
        /// Writes the chosen store's index to SAVECONFIGSELECT and waits up to 25 × 200 ms = 5 s
        /// for acknowledgement. Only status 1 gets a confirmation; any other outcome ends without a
        /// message. Nothing happens without that point or a live connection.
        /// </summary>
        private async void SaveToEEPROM()
        {
            if (_saveConfigGID != 0 && _commsDataService.IsConnected(PortNumber) && _deviceDataService.GetDeviceState() == DeviceState.Application)
            {
                if (_messageDialogService.ShowYesNoDialog("Are you sure you want to save configuration to " + SaveConfigTo + "?", "Save To EEPROM", MessageIcon.Question) == MessageDialogResult.Yes)
                {
                    // Example: "Factory Default" is at index 1, so the value written is "1".
                    _deviceDataService.UpdateValue(_saveConfigGID.ToString(), SaveToOptions.IndexOf(SaveConfigTo).ToString(), ObjectType.Multistate);
                    WriteStatus = 0;
                    await _usbSerialComms.WriteNumericValueAsync(new int[] { _saveConfigGID }, GetType().Name, false);
                    _count = 0;
                    while (WriteStatus == 0 && _count < 25)
                    {
                        await Task.Delay(200);
                        _count++;
                    }
                    if (WriteStatus == 1)
                    {
                        _messageDialogService.ShowAlertDialog("Save configuration to " + SaveConfigTo + " accepted", "Save To EEPROM", MessageIcon.Information);
                    }
                    // The status, counter and selection are reset whether or not the write was
                    // accepted.
                    WriteStatus = 0;
                    _count = 0;
                    SaveConfigTo = SaveToOptions[0];
                }
            }
        }

        /// <summary>
        /// Cancelling the save dialog leaves the selection as it was. Otherwise ExportConfig
        /// reports its own errors, and the selection is reset to "None".
        /// </summary>
        private async void ExportToFile()
        {
            var filename = _messageDialogService.ShowSaveFile("File to Save Configuration", "csv", "Text files (*.csv)|*.csv", "");
            if (filename != "")
            {
                await ExportConfig(filename);
                SaveConfigTo = SaveToOptions[0];
            }
        }

        /// <summary>
        /// Writes the Off command, then polls the unit state once a second for up to 600 passes
        /// until it reads safeState or alarmOffState, updating BusyText with the state and time
        /// remaining. It returns true when there is no state object. Otherwise it returns true only
        /// if the count stayed under 600 and the port is still connected, so a dropped connection
        /// ends the wait with false.
        /// </summary>
        private async Task<bool> ShutdownUnit(int shutdownGID, int msmAddress, int safeState, int offCmdIndex, int alarmOffState)
        {
            // The loop checks this object's PresentValue on each pass, so it only sees a new state
            // if the reads update the object returned here.
            var currentState = _msmAddress != 0 ? _deviceDataService.GetMultistateObj(msmAddress.ToString()) : null;
            string stateStr = "";
            if (currentState != null)
            {
                // Reset here and used as elapsed seconds. When there is no run command point the
                // wait is skipped, and the result depends only on the connection.
                _count = 0;
                if (_shutdownGID != 0)
                {
                    stateStr = GetMultistateObjString(msmAddress);
                    Utilities.AddLogMessage("ShutdownUnit Current State: " + stateStr, MessageIcon.Information);
                    BusyText = "Waiting for unit to shutdown. Current State: " + stateStr;
                    if (_activePoints.ContainsKey("SUBSTATE"))
                    {
                        // Adds the sub-state name when the sub-state is non-zero. The remaining
                        // time uses the format m\m ss\s: at a _count of 75 it is 600 − 75 = 525 s,
                        // shown as "8m 45s".
                        BusyText = int.Parse(_deviceDataService.GetMultistatePV(_activePoints["SUBSTATE"].ToString())) != 0 ? BusyText + " - " + _deviceDataService.GetMultistateObj(_activePoints["SUBSTATE"].ToString()).States[int.Parse(_deviceDataService.GetMultistatePV(_activePoints["SUBSTATE"].ToString()))] + Environment.NewLine + "Time Remaining: " + TimeSpan.FromSeconds(600 - _count).ToString(@"m\m\ ss\s") : BusyText + Environment.NewLine + "Time Remaining: " + TimeSpan.FromSeconds(600 - _count).ToString(@"m\m\ ss\s");
                    }
                    // The previous command is kept in Utilities.SavedState for CheckIfShutdown to
                    // put back.
                    Utilities.SavedState = int.Parse(_deviceDataService.GetMultistatePV(shutdownGID.ToString()));
                    _deviceDataService.UpdateValue(shutdownGID.ToString(), offCmdIndex.ToString(), ObjectType.Multistate);
                    await _usbSerialComms.WriteNumericValueAsync(new int[] { shutdownGID }, GetType().Name, false);
                    // Ends on Off, Off Alarm, a lost connection, or after 600 one-second passes,
                    // roughly ten minutes.
                    while (int.Parse(currentState.PresentValue) != safeState && int.Parse(currentState.PresentValue) != alarmOffState && PortNumber != null && _commsDataService.IsConnected(PortNumber) && _count < 600)
                    {
                        if (_activePoints.ContainsKey("SUBSTATE"))
                        {
                            // Reads the sub-state together with the unit state when that point
                            // exists, so the busy text can name it.
                            await _usbSerialComms.ReadNumericValueAsync(new int[] { msmAddress, _activePoints["SUBSTATE"] }, false, GetType().Name);
                        }
                        else
                        {
                            await _usbSerialComms.ReadNumericValueAsync(new int[] { msmAddress }, false, GetType().Name);
                        }
                        await Task.Delay(1000);
                        _count++;
                        stateStr = GetMultistateObjString(msmAddress);
                        BusyText = "Waiting for unit to shutdown. Current State: " + stateStr;
                        if (_activePoints.ContainsKey("SUBSTATE"))
                        {
                            BusyText = int.Parse(_deviceDataService.GetMultistatePV(_activePoints["SUBSTATE"].ToString())) != 0 ? BusyText + " - " + _deviceDataService.GetMultistateObj(_activePoints["SUBSTATE"].ToString()).States[int.Parse(_deviceDataService.GetMultistatePV(_activePoints["SUBSTATE"].ToString()))] + Environment.NewLine + "Time Remaining: " + TimeSpan.FromSeconds(600 - _count).ToString(@"m\m\ ss\s") : BusyText + Environment.NewLine + "Time Remaining: " + TimeSpan.FromSeconds(600 - _count).ToString(@"m\m\ ss\s");
                        }
                    }
                }
                // Reaching the 600-pass limit counts as failure, so the caller skips the restore.
                return _count < 600 && PortNumber != null && _commsDataService.IsConnected(PortNumber);
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Makes sure the unit is off, then streams the CSV line by line: each address is typed,
        /// checked against the point's limits, stored in the data service and written to the
        /// controller. String points are written singly. Numeric points go in batches of 50, with
        /// one-by-one retries when a batch is not acknowledged. Finally it writes 1 to
        /// SAVEPARAMETERS, waits for acknowledgement and reports addresses that failed or were out
        /// of range.
        /// </summary>
        private async Task ImportConfig(string fileName, bool fileValid)
        {
            bool unitStateOk = false;
            bool commandChanged = false;
            // NumericAddresses holds the current batch's addresses, and DataToWrite holds the
            // matching lines, which are kept for one-by-one retries.
            List<int> NumericAddresses = new List<int>();
            List<string[]> DataToWrite = new List<string[]>();
            // SkippedItems collects out-of-range addresses, and WriteFails collects those whose
            // single write was not acknowledged. Both feed the closing report.
            List<int> SkippedItems = new List<int>();
            List<int> WriteFails = new List<int>();
            
            string msg = "";
            try
            {
                if (_commsDataService.IsConnected(PortNumber) && _deviceDataService.GetDeviceState() == DeviceState.Application)
                {
                    var machineState = _msmAddress != 0 ? int.Parse(_deviceDataService.GetMultistatePV(_msmAddress.ToString())) : -1;
                    MessageDialogResult result;
                    if (machineState != -1 && machineState != MachineOffState && machineState != _alarmOffState)
                    {
                        // fileValid only changes the wording: a mismatched file is not named in
                        // the prompt.
                        if (fileValid)
                        {
                            result = _messageDialogService.ShowYesNoDialog("Unit must be shutdown to restore configuration from " + Utilities.EndOfString(fileName, "\\") + "." + Environment.NewLine + "Selecting Yes will shutdown the unit and restore the configuration from the file.  Selecting No will abort the restore process." + Environment.NewLine + Environment.NewLine + "Do you want to continue?", "Restore Configuration", MessageIcon.Question);
                        }
                        else
                        {
                            result = _messageDialogService.ShowYesNoDialog("Unit must be shutdown to restore the configuration." + Environment.NewLine + "Selecting Yes will shutdown the unit and restore the configuration.  Selecting No will abort the restore process." + Environment.NewLine + Environment.NewLine + "Do you want to continue?", "Restore Configuration", MessageIcon.Question);
                        }
                        if (result == MessageDialogResult.Yes)
                        {
                            _eventAggregator.GetEvent<CfgSaveRestore>().Publish(new() { InProgress = true, Complete = false });
                            IsBusy = true;
                            commandChanged = true;
                            // A false result leaves unitStateOk false, so the file is not read.
                            if (await ShutdownUnit(_shutdownGID, _msmAddress, MachineOffState, CommandOffState, _alarmOffState))
                            {
                                unitStateOk = true;
                            }
                            IsBusy = false;
                            _eventAggregator.GetEvent<CfgSaveRestore>().Publish(new() { InProgress = false, Complete = true });
                        }
                        else
                        {
                            unitStateOk = false;
                        }
                    }
                    else
                    {
                        result = _messageDialogService.ShowYesNoDialog("Are you sure you want to restore configuration from " + Utilities.EndOfString(fileName, "\\") + "?", "Restore Configuration", MessageIcon.Question);
                        if (result == MessageDialogResult.Yes)
                        {
                            unitStateOk = true;
                            // The run command is forced Off only for a known Off Alarm state with
                            // a run command point. The previous command is saved for
                            // CheckIfShutdown.
                            if (machineState != -1 && _shutdownGID != 0 && machineState == _alarmOffState)
                            {
                                commandChanged = true;
                                Utilities.SavedState = int.Parse(_deviceDataService.GetMultistatePV(_shutdownGID.ToString()));
                                _deviceDataService.UpdateValue(_shutdownGID.ToString(), CommandOffState.ToString(), ObjectType.Multistate);
                                await _usbSerialComms.WriteNumericValueAsync(new int[] { _shutdownGID }, GetType().Name, false);
                            }
                        }
                    }
                }
                // A declined prompt or a failed shutdown skips the import, but execution still
                // reaches the timer restart further down.
                if (unitStateOk)
                {
                    pollingTimer.Stop();
                    SkippedItems.Clear();
                    // _busy stops OnReadDone from restarting the timer while values are being
                    // written.
                    _busy = true;
                    _eventAggregator.GetEvent<CfgSaveRestore>().Publish(new() { InProgress = true, Complete = false });
                    IsBusy = true;
                    BusyText = "Please Wait ..." + Environment.NewLine + "Restoring configuration from file " + Utilities.EndOfString(fileName, "\\");
                    using (StreamReader sr = new StreamReader(fileName))
                    {
                        while (!sr.EndOfStream)
                        {
                            // Each line must be address,value. A line without a comma, or with a
                            // non-numeric address, throws, and the catch at the end aborts the
                            // rest of the import.
                            var line = await sr.ReadLineAsync();
                            var readData = line.Split(',');
                            // An address found in no point list gets type None. VerifyValidValue
                            // reports that as ReadOnly, so the line is skipped and does not appear
                            // in the report.
                            var objectType = FindObjectType(readData[0]);
                            var valid = VerifyValidValue(readData[0], readData[1], objectType);
                            // Read-only values are dropped without notice; only out-of-range ones
                            // are listed.
                            if (valid == Validate.Valid)
                            {
                                // The write calls take only addresses, so the value is first
                                // stored in the data service.
                                _deviceDataService.UpdateValue(readData[0], readData[1], objectType);
                                if (objectType == ObjectType.String)
                                {
                                    WriteStatus = 0;
                                    // Strings are written one at a time, and a failed string write
                                    // aborts the whole import through the exception.
                                    await _usbSerialComms.SetGIDAsync(int.Parse(readData[0]), objectType, GetType().Name, false, null);
                                    _count = 0;
                                    // Waits up to 100 × 50 ms = 5 s for the reply.
                                    while (WriteStatus == 0 && _count < 100)
                                    {
                                        await Task.Delay(50);
                                        _count++;
                                    }
                                    if (WriteStatus != 1)
                                    {
                                        throw new Exception("Writing GID " + readData[0] + " with value " + readData[1] + " failed");
                                    }
                                }
                                else
                                {
                                    NumericAddresses.Add(int.Parse(readData[0]));
                                    DataToWrite.Add(readData);
                                    // Flushes a full batch: the 50th numeric line sends all 50
                                    // addresses in one write.
                                    if (NumericAddresses.Count >= 50)
                                    {
                                        WriteStatus = 0;
                                        await _usbSerialComms.WriteNumericValueAsync(NumericAddresses.ToArray(), GetType().Name, false);
                                        _count = 0;
                                        while (WriteStatus == 0 && _count < 100)
                                        {
                                            await Task.Delay(50);
                                            _count++;
                                        }
                                        NumericAddresses.Clear();
                                        // An acknowledged batch needs no retry data.
                                        if (WriteStatus == 1)
                                        {
                                            DataToWrite.Clear();
                                        }
                                        else
                                        {
                                            // Write one at a time
                                            if (PortNumber == null || !_commsDataService.IsConnected(PortNumber))
                                            {
                                                // A lost connection aborts the import instead of
                                                // retrying each value.
                                                throw new Exception("Write failed because PC is not connected to device");
                                            }
                                            else
                                            {
                                                // Each value is stored and written on its own, with
                                                // a 5 s wait. Failures are recorded and the import
                                                // carries on.
                                                foreach (var value in DataToWrite)
                                                {
                                                    WriteStatus = 0;
                                                    _count = 0;
                                                    objectType = FindObjectType(value[0]);
                                                    _deviceDataService.UpdateValue(value[0], value[1], objectType);
                                                    await _usbSerialComms.WriteNumericValueAsync(new int[] { int.Parse(value[0]) }, GetType().Name, false);
                                                    while (WriteStatus == 0 && _count < 100)
                                                    {
                                                        await Task.Delay(50);
                                                        _count++;
                                                    }
                                                    if (WriteStatus != 1)
                                                    {
                                                        WriteFails.Add(int.Parse(value[0]));
                                                    }
                                                }
                                                DataToWrite.Clear();
                                            }
                                        }
                                    }
                                }
                            }
                            else if (valid == Validate.OutOfRange)
                            {
                                SkippedItems.Add(int.Parse(readData[0]));
                            }
                        }
                        sr.Close();
                        // After the last line, the partial batch of fewer than 50 is sent the same
                        // way, with the same one-by-one fallback.
                        if (NumericAddresses.Count > 0)
                        {
                            WriteStatus = 0;
                            await _usbSerialComms.WriteNumericValueAsync(NumericAddresses.ToArray(), GetType().Name, false);
                            _count = 0;
                            while (WriteStatus == 0 && _count < 100)
                            {
                                await Task.Delay(50);
                                _count++;
                            }
                            NumericAddresses.Clear();
                            if (WriteStatus == 1)
                            {
                                DataToWrite.Clear();
                            }
                            else
                            {
                                // Write one at a time
                                if (PortNumber == null || !_commsDataService.IsConnected(PortNumber))
                                {
                                    throw new Exception("Write failed because PC is not connected to device");
                                }
                                else
                                {
                                    foreach (var value in DataToWrite)
                                    {
                                        WriteStatus = 0;
                                        _count = 0;
                                        var objType = FindObjectType(value[0]);
                                        _deviceDataService.UpdateValue(value[0], value[1], objType);
                                        await _usbSerialComms.WriteNumericValueAsync(new int[] { int.Parse(value[0]) }, GetType().Name, false);
                                        while (WriteStatus == 0 && _count < 100)
                                        {
                                            await Task.Delay(50);
                                            _count++;
                                        }
                                        if (WriteStatus != 1)
                                        {
                                            WriteFails.Add(int.Parse(value[0]));
                                        }
                                    }
                                    DataToWrite.Clear();
                                }
                            }
                        }
                    }
                    // Runs once all values are sent. The wait below treats a missing
                    // acknowledgement as a failed save, which aborts with an error.
                    if (_saveParametersGID != 0)
                    {
                        WriteStatus = 0;
                        _deviceDataService.UpdateValue(_saveParametersGID.ToString(), "1", ObjectType.Multistate);
                        await _usbSerialComms.WriteNumericValueAsync(new int[] { _saveParametersGID }, GetType().Name, false);
                    }
                    _count = 0;
                    while (WriteStatus == 0 && _count < 100)
                    {
                        await Task.Delay(50);
                        _count++;
                    }
                    if (WriteStatus != 1)
                    {
                        throw new Exception("Save to EEPROM failed");
                    }
                    WriteStatus = 0;
                    _count = 0;
                    // Shows completion for 2 s before clearing the busy display.
                    BusyText = "Restore Complete";
                    await Task.Delay(2000);
                    IsBusy = false;
                    _busy = false;
                    _eventAggregator.GetEvent<CfgSaveRestore>().Publish(new() { InProgress = false, Complete = true });
                    // Failed writes are listed first and out-of-range addresses second, in one
                    // dialog.
                    if (WriteFails.Count > 0 || SkippedItems.Count > 0)
                    {
                        if (WriteFails.Count > 0)
                        {
                            msg = "The following addresses were not restored because the value failed to be wriiten to the controller:" + Environment.NewLine + string.Join(", ", WriteFails);
                            WriteFails.Clear();
                        }
                        if (SkippedItems.Count > 0)
                        {
                            msg += Environment.NewLine + "The following addresses were not restored because the values were out of range:" + Environment.NewLine + string.Join(", ", SkippedItems);
                            SkippedItems.Clear();
                        }
                        _messageDialogService.ShowAlertDialog(msg, "Address not Restored", MessageIcon.Information);
                    }
                    RestoreConfigFrom = RestoreFromOptions[0];
                }
                // Runs whether or not the user went ahead, so polling stopped above always
                // resumes; the run command is put back only when this screen changed it.
                pollingTimer.Start();
                if (commandChanged)
                {
                    await CheckIfShutdown();
                }
            }
            catch(Exception ex)
            {
                // Clears the busy state and the in-progress notice, resets the status, and shows
                // the message. Values written before the failure stay written.
                IsBusy = false;
                _busy = false;
                _eventAggregator.GetEvent<CfgSaveRestore>().Publish(new() { InProgress = false, Complete = true });
                WriteStatus = 0;
                _messageDialogService.ShowAlertDialog(ex.Message, "Config Restore Error", MessageIcon.Error);
                // Also runs after a failure so a run command this screen changed is put back even
                // when the import aborts.
                if (commandChanged)
                {
                    await CheckIfShutdown();
                }
            }
        }

        /// <summary>
        /// Reads every point flagged Saved from the controller. Analog and multistate points go in
        /// batches of up to 100 with a 1 s wait each, and strings are read one by one. The values
        /// are collected in a SortedList keyed by address, and one address,value line is written
        /// per point in ascending address order. Any unacknowledged read throws, and the catch
        /// reports the save as cancelled before the file is opened.
        /// </summary>
        private async Task ExportConfig(string fileName)
        {
            var AnalogValues = _deviceDataService.GetAnalogObjectList();
            var MultistateValues = _deviceDataService.GetMultistateObjectList();
            var StringValues = _deviceDataService.GetStringObjectList();
            List<int> ReadList = new List<int>();
            // SortedList.Add throws on a duplicate key, so an address that appears in two lists
            // aborts the save through the catch.
            SortedList<int, string> SavedParams = new SortedList<int, string>();
            try
            {
                _busy = true;
                pollingTimer.Stop();
                IsBusy = true;
                BusyText = "Please wait ..." + Environment.NewLine + "Saving configuration to " + Utilities.EndOfString(fileName, "\\");
                foreach (var item in AnalogValues)
                {
                    if(item.Saved)
                    {
                        ReadList.Add(int.Parse(item.Address));
                    }
                    // Checked for every item, so a batch is sent as soon as 100 saved addresses
                    // have collected. For example, 230 saved analog points go out as 100, 100 and
                    // then 30, the last sent by the block after the loop.
                    if (ReadList.Count >= 100)
                    {
                        ReadStatus = 0;
                        await _usbSerialComms.ReadNumericValueAsync(ReadList.ToArray(), false, GetType().Name);
                        _count = 0;
                        // Waits at most 20 × 50 ms = 1 s for the read reply.
                        while(ReadStatus == 0 && _count < 20)
                        {
                            await Task.Delay(50);
                            _count++;
                        }
                        if(ReadStatus == 1)
                        {
                            foreach(var value in ReadList)
                            {
                                // The value saved is the analog present value that the data
                                // service holds once the read reply has arrived.
                                SavedParams.Add(value, _deviceDataService.GetAnalogPV(value.ToString()));
                            }
                            ReadList.Clear();
                        }
                        else
                        {
                            IsBusy = false;
                            ReadList.Clear();
                            throw new Exception("Read Values Failed");
                        }
                    }
                }
                if (ReadList.Count > 0)
                {
                    ReadStatus = 0;
                    await _usbSerialComms.ReadNumericValueAsync(ReadList.ToArray(), false, GetType().Name);
                    _count = 0;
                    while (ReadStatus == 0 && _count < 20)
                    {
                        await Task.Delay(50);
                        _count++;
                    }
                    if (ReadStatus == 1)
                    {
                        foreach (var value in ReadList)
                        {
                            SavedParams.Add(value, _deviceDataService.GetAnalogPV(value.ToString()));
                        }
                        ReadList.Clear();
                    }
                    else
                    {
                        IsBusy = false;
                        ReadList.Clear();
                        throw new Exception("Read Values Failed");
                    }
                }
                // Same batching and 1 s wait as for analog points, saving multistate present
                // values.
                foreach(var item in MultistateValues)
                {
                    if (item.Saved)
                    {
                        ReadList.Add(int.Parse(item.Address));
                    }
                    if (ReadList.Count >= 100)
                    {
                        ReadStatus = 0;
                        await _usbSerialComms.ReadNumericValueAsync(ReadList.ToArray(), false, GetType().Name);
                        _count = 0;
                        while (ReadStatus == 0 && _count < 20)
                        {
                            await Task.Delay(50);
                            _count++;
                        }
                        if (ReadStatus == 1)
                        {
                            foreach (var value in ReadList)
                            {
                                SavedParams.Add(value, _deviceDataService.GetMultistatePV(value.ToString()));
                            }
                            ReadList.Clear();
                        }
                        else
                        {
                            IsBusy = false;
                            ReadList.Clear();
                            throw new Exception("Read Values Failed");
                        }
                    }
                }
                if (ReadList.Count > 0)
                {
                    ReadStatus = 0;
                    await _usbSerialComms.ReadNumericValueAsync(ReadList.ToArray(), false, GetType().Name);
                    _count = 0;
                    while (ReadStatus == 0 && _count < 20)
                    {
                        await Task.Delay(50);
                        _count++;
                    }
                    if (ReadStatus == 1)
                    {
                        foreach (var value in ReadList)
                        {
                            SavedParams.Add(value, _deviceDataService.GetMultistatePV(value.ToString()));
                        }
                        ReadList.Clear();
                    }
                    else
                    {
                        IsBusy = false;
                        ReadList.Clear();
                        throw new Exception("Read Values Failed");
                    }
                }
                // Strings are fetched with GetGIDAsync one point at a time, each with its own 1 s
                // limit.
                foreach(var item in StringValues)
                {
                    if(item.Saved)
                    {
                        ReadStatus = 0;
                        await _usbSerialComms.GetGIDAsync(int.Parse(item.Address), 0, GetType().Name);
                        _count = 0;
                        while (ReadStatus == 0 && _count < 20)
                        {
                            await Task.Delay(50);
                            _count++;
                        }
                        if (ReadStatus == 1)
                        {
                            SavedParams.Add(int.Parse(item.Address), _deviceDataService.GetStringPV(item.Address));
                        }
                        else
                        {
                            IsBusy = false;
                            throw new Exception("Read Values Failed");
                        }
                    }
                }
                // Opening the writer creates or truncates the file even when no point was
                // collected, which leaves it empty.
                using (var sw = new StreamWriter(fileName))
                {
                    if (SavedParams.Count > 0)
                    {
                        foreach (var line in SavedParams)
                        {
                            sw.WriteLine($"{line.Key},{line.Value}");
                        }
                        sw.Close();
                    }
                }
                IsBusy = false;
                _busy = false;
            }
            catch(Exception ex)
            {
                IsBusy = false;
                _busy = false;
                _messageDialogService.ShowAlertDialog("Error: " + ex.Message + " occurred during save and has been cancelled", "Save Cancelled", MessageIcon.Stop);
            }
            // Polling resumes after success or failure whenever a unit-state point exists.
            if (_msmAddress != 0)
            {
                pollingTimer.Start();
            }
        }
        /// <summary>
        /// Checks the multistate list first, then strings, then analog, so an address found in more
        /// than one list is typed by the first match. Unknown addresses give None.
        /// </summary>
        private ObjectType FindObjectType(string gid)
        {
            if(_deviceDataService.GetMultistateObj(gid) != null)
            {
                return ObjectType.Multistate;
            }
            else if(_deviceDataService.GetStringObj(gid) != null) 
            {
                return ObjectType.String;
            }
            else if(_deviceDataService.GetAnalogObj(gid) != null)
            {
                return ObjectType.Analog;
            }
            else return ObjectType.None;
        }
        /// <summary>
        /// Returns ReadOnly for points that cannot be written or have no type, OutOfRange when the
        /// value lies outside the point's limits, and Valid otherwise. Parse failures throw to the
        /// caller.
        /// </summary>
        private Validate VerifyValidValue(string gid, string value, ObjectType objType)
        {
            Validate returnValue = Validate.Valid;
            if (objType == ObjectType.Analog)
            {
                var obj = _deviceDataService.GetAnalogObj(gid);
                if (!obj.ReadWrite)
                {
                    returnValue = Validate.ReadOnly;
                }
                else
                {
                    // The analog data type picks the numeric parse used for both the value and its
                    // limits; anything other than Float or Int is compared as uint. Example: an
                    // Int point with limits 0 and 100 rejects "150" as OutOfRange, while "100"
                    // passes because the bounds are inclusive.
                    DataTypes type = _deviceDataService.GetAnalogDataType(gid);
                    if (type == DataTypes.Float)
                    {
                        float proposedValue = float.Parse(value);
                        if (proposedValue < float.Parse(_deviceDataService.GetAnalogObj(gid).MinValue) || proposedValue > float.Parse(_deviceDataService.GetAnalogObj(gid).MaxValue))
                        {
                            returnValue = Validate.OutOfRange;
                        }
                    }
                    else if (type == DataTypes.Int)
                    {
                        int proposedValue = int.Parse(value);
                        if (proposedValue < int.Parse(_deviceDataService.GetAnalogObj(gid).MinValue) || proposedValue > int.Parse(_deviceDataService.GetAnalogObj(gid).MaxValue))
                        {
                            returnValue = Validate.OutOfRange;
                        }
                    }
                    else
                    {
                        uint proposedValue = uint.Parse(value);
                        if (proposedValue < uint.Parse(_deviceDataService.GetAnalogObj(gid).MinValue) || proposedValue > uint.Parse(_deviceDataService.GetAnalogObj(gid).MaxValue))
                        {
                            returnValue = Validate.OutOfRange;
                        }
                    }
                }
            }
            else if (objType == ObjectType.Multistate)
            {
                // The value is parsed before the read-write check, so a non-numeric or negative
                // value throws even for a read-only point. Only an upper bound is checked: with
                // MaxValue "4", "5" is out of range while "0" to "4" pass.
                uint proposedValue = uint.Parse(value);
                if (!_deviceDataService.GetMultistateObj(gid).ReadWrite)
                {
                    returnValue = Validate.ReadOnly;
                }
                else if (proposedValue > uint.Parse(_deviceDataService.GetMultistateObj(gid).MaxValue))
                {
                    return Validate.OutOfRange;
                }
            }
            else if (objType == ObjectType.String)
            {
                // Strings get no range check, only the read-write flag.
                if(!_deviceDataService.GetStringObj(gid).ReadWrite)
                {
                    returnValue = Validate.ReadOnly;
                }
            }
            else
            {
                returnValue = Validate.ReadOnly;
            }

            return returnValue;
        }

        /// <summary>
        /// Only replies tagged with this class's name count; replies meant for other screens are
        /// ignored.
        /// </summary>
        private void OnWriteDone(WriteDoneArgs args)
        {
            if (args.ViewModel == GetType().Name)
            {
                WriteStatus = args.Status;
            }
        }

        /// <summary>
        /// After recording the status, the first replies counted by _readCount are swallowed. Later
        /// replies restart polling when it is stopped, no file transfer is running, the reply did
        /// not follow a write, and a unit-state point exists. Together with OnTimerTick, this gives
        /// about one state read per second, each waiting for the previous reply.
        /// </summary>
        private void OnReadDone(ReadDoneEventArgs args)
        {
            if (args.ViewModel == GetType().Name)
            {
                ReadStatus = args.Status;
                if (_readCount > 0)
                {
                    _readCount--;
                }
                else
                {
                    if (pollingTimer != null)
                    {
                        if (!pollingTimer.IsEnabled && !_busy && !args.AfterWrite && _msmAddress != 0)
                        {
                            pollingTimer.Start();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Re-evaluates both commands so that they disable once the connection drops.
        /// </summary>
        private void OnDisconnect()
        {
            ((DelegateCommand)RestoreConfigCmd).RaiseCanExecuteChanged();
            ((DelegateCommand)SaveConfigCmd).RaiseCanExecuteChanged();
        }
        /// <summary>
        /// Re-evaluates both commands so that they can enable once a device is verified.
        /// </summary>
        private void OnConnected(DeviceVerifiedEventArgs args)
        {
            ((DelegateCommand)RestoreConfigCmd).RaiseCanExecuteChanged();
            ((DelegateCommand)SaveConfigCmd).RaiseCanExecuteChanged();
        }
        /// <summary>
        /// Switching ports changes PortNumber for every later check and request.
        /// </summary>
        private void OnSelectedPortChanged(PortSelectedEventArgs obj)
        {
            PortNumber = obj.PortNumber;
            ((DelegateCommand)RestoreConfigCmd).RaiseCanExecuteChanged();
            ((DelegateCommand)SaveConfigCmd).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Stops the timer until the read reply restarts it in OnReadDone, and clears _readCount so
        /// that this reply is not swallowed.
        /// </summary>
        private async void OnTimerTick(object sender, EventArgs e)
        {
            if (sender != null)
            {
                pollingTimer.Stop();
                _readCount = 0;
                if (_msmAddress != 0)
                {
                    await _usbSerialComms.ReadNumericValueAsync(new int[] { _msmAddress }, false, GetType().Name);
                }
            }
        }

        /// <summary>
        /// Resolves each named point to its address, or 0 when missing, and looks up state indexes
        /// by name in the multistate state lists. An index is -1 when its point is absent or the
        /// name is not found. This must run after CreatePointList, which the constructor
        /// guarantees.
        /// </summary>
        private void InitAttributes()
        {
            _shutdownGID = _activePoints.ContainsKey("KEYPADUNITCMD") ? _activePoints["KEYPADUNITCMD"] : 0;
            _restoreGID = _activePoints.ContainsKey("GETCONFIGSELECT") ? _activePoints["GETCONFIGSELECT"] : 0;
            _saveConfigGID = _activePoints.ContainsKey("SAVECONFIGSELECT") ? _activePoints["SAVECONFIGSELECT"] : 0;
            _msmAddress = _activePoints.ContainsKey("UNITSTATE") ? _activePoints["UNITSTATE"] : 0;
            _saveParametersGID = _activePoints.ContainsKey("SAVEPARAMETERS") ? _activePoints["SAVEPARAMETERS"] : 0;
            _modelGID = _activePoints.ContainsKey("MODELNAME") ? _activePoints["MODELNAME"] : 0;
            // The Off and Off Alarm positions in the unit-state list decide when ShutdownUnit
            // stops waiting and whether a restore needs a shutdown.
            MachineOffState = _msmAddress != 0 ? _deviceDataService.GetMultistateObj(_msmAddress.ToString()).States.IndexOf("Off") : -1;
            CommandOffState = _shutdownGID != 0 ? _deviceDataService.GetMultistateObj(_shutdownGID.ToString()).States.IndexOf("Off") : -1;
            _cmdAutoIdx = _shutdownGID != 0 ? _deviceDataService.GetMultistateObj(_shutdownGID.ToString()).States.IndexOf("Auto") : -1;
            _alarmOffState = _msmAddress != 0 ? _deviceDataService.GetMultistateObj(_msmAddress.ToString()).States.IndexOf("Off Alarm") : -1;
            MachineState = _msmAddress != 0 ? _deviceDataService.GetMultistateObj(_msmAddress.ToString()) : null;
            SystemCommand = _shutdownGID != 0 ? _deviceDataService.GetMultistateObj(_shutdownGID.ToString()) : null;
        }

        /// <summary>
        /// Acts only when the run command currently reads Off. It writes back Utilities.SavedState
        /// if that holds a command other than -1 or Off, and otherwise the Auto index. Example:
        /// with SavedState 2 and Off at 0 the command goes back to 2, while with SavedState -1 it
        /// goes to Auto.
        /// </summary>
        private async Task CheckIfShutdown()
        {
            if (_shutdownGID != 0 && int.Parse(_deviceDataService.GetMultistatePV(_shutdownGID.ToString())) == CommandOffState)
            {
                if (Utilities.SavedState != -1 && Utilities.SavedState != CommandOffState)
                {
                    _deviceDataService.UpdateValue(_shutdownGID.ToString(), Utilities.SavedState.ToString(), ObjectType.Multistate);
                }
                else
                {
                    _deviceDataService.UpdateValue(_shutdownGID.ToString(), _cmdAutoIdx.ToString(), ObjectType.Multistate);
                }
                await _usbSerialComms.WriteNumericValueAsync(new int[] { _shutdownGID }, GetType().Name, false);
            }
        }
        /// <summary>
        /// Stops polling and removes all five subscriptions made in the constructor, so the
        /// aggregator no longer calls into a discarded screen.
        /// </summary>
        public void Dispose()
        {
            pollingTimer.Stop();
            _eventAggregator.GetEvent<WriteDone>().Unsubscribe(OnWriteDone);
            _eventAggregator.GetEvent<ReadDone>().Unsubscribe(OnReadDone);
            _eventAggregator.GetEvent <DeviceVerified>().Unsubscribe(OnConnected);
            _eventAggregator.GetEvent<DisconnectEvent>().Unsubscribe(OnDisconnect);
            _eventAggregator.GetEvent<PortSelectedEvent>().Unsubscribe(OnSelectedPortChanged);
        }
    }
}
