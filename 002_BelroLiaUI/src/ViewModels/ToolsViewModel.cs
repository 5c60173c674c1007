/*
 * Hosts the Tools screen of the UI: one parent view model that swaps a single child view model
 * into ViewModel as the user moves between tool pages. Page requests arrive as ChangeToolsView
 * events through the Prism event aggregator; each request disposes every child view, then builds
 * the page asked for, choosing the Unit_Vent or DOAS_WSHP variant from the device name. Download
 * and configuration save/restore events set InDownload, and the Back command stays disabled while
 * it is true. Before the Startup page opens, the unit is commanded to shut down and polled over
 * the USB serial link for up to 600 one-second passes.
 */
using BelroLia.UI.DataServices;
using BelroLia.UI.Event;
using BelroLia.UI.UtilityFunctions;
using BelroLia.UI.Views.Services;
using Prism.Commands;
using Prism.Events;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Timers;
using BelroLia.UI.Communications.Serial;
using BelroLia.UI.Communications.Serial.UsbSerial;
using System.Windows;
using BelroLia.Model.DataObjects;

namespace BelroLia.UI.ViewModels
{
    /// <summary>
    /// Owns the child view models it creates and disposes them on each page change and in Dispose.
    /// ViewModel is what the view binds as current content; BackToHome, ShowBackButton, IsBusy and
    /// BusyText drive the surrounding chrome.
    /// </summary>
    public class ToolsViewModel : BaseViewModel,IDisposable
    {
        #region Fields
        /// <summary>
        /// Serial link passed to every child view model and used here to write the shutdown value
        /// and poll the unit's state.
        /// </summary>
        private readonly UsbSerialComms _usbSerialComms; 
        /// <summary>
        /// Reference compared against ViewModel in CanExecuteBackToHome to decide whether the user
        /// is already on the home menu, so it must point at the menu that is actually shown.
        /// </summary>
        private ToolsMenuViewModel _toolsHomeViewModel;
        /// <summary>
        /// Backing field for ViewModel, the child currently on screen; ResetCurrentView disposes
        /// the children but does not change this field.
        /// </summary>
        private BaseViewModel _viewModel;
        /// <summary>
        /// True while a download or configuration save/restore reports itself in progress; it
        /// blocks the Back command.
        /// </summary>
        private bool _inDownload;
        private bool _showBackButton;
        private bool _isBusy;
        private string _busyText;
        /// <summary>
        /// Seconds waited in UnitIsShutdown. Being static, it is one counter for every instance of
        /// this class.
        /// </summary>
        private static Int32 _count;
        //Main Menu fields
        private ConfigImportExportViewModel _configViewModel;
        private ClockViewModel _clockViewModel;
        private GID_TesterViewModel _gidTesterViewModel;
        private ScheduleViewModel _schedulingViewModel;
        private DownloadViewModel _downloadViewModel;
        private LogViewModel _logViewModel;

        /// <summary>
        /// Device-specific pages: for each menu entry at most one of the UV_ or DW_ fields is
        /// filled, chosen by GetDeviceName when the page is opened.
        /// </summary>
        private UV_DiagnosticViewModel _uvDiagnosticViewModel;
        private UV_PISettingsViewModel _uvPISettingsViewModel;
        private UV_InputOffsetsViewModel _uvInputOffsetsViewModel;
        private UV_StartupViewModel _uvStartupViewModel;
        private UV_NetworkIOViewModel _uvNetworkIOViewModel;
        private A2LViewModel _A2LViewModel;
        private DW_DiagnosticViewModel _dwDiagnosticViewModel;
        private DW_PISettingsViewModel _dwPISettingsViewModel;
        private DW_InputOffsetsViewModel _dwInputOffsetsViewModel;
        private DW_StartupViewModel _dwStartupViewModel;
        private DW_NetworkIOViewModel _dwNetworkIOViewModel;
        #endregion

        #region "Command Properties"
        /// <summary>
        /// Prism DelegateCommand; its CanExecute is CanExecuteBackToHome, which is re-evaluated
        /// only when RaiseCanExecuteChanged is called, as each handler below does.
        /// </summary>
        public ICommand BackToHome { get; private set; }
        #endregion

        #region "Properties"
        /// <summary>
        /// Serial port name handed to every child view model and used to ask the comms service
        /// whether the link is connected.
        /// </summary>
        public string PortNumber { get; set; }

        public BaseViewModel ViewModel
        {
            get { return _viewModel; }
            set
            {
                _viewModel = value;
                OnPropertyChanged("ViewModel");
            }
        }

        public bool InDownload
        {
            get { return _inDownload; }
            set
            {
                _inDownload = value;
                OnPropertyChanged("InDownload");
            }
        }

        public bool ShowBackButton
        {
            get { return _showBackButton; }
            set
            {
                _showBackButton = value;
                OnPropertyChanged("ShowBackButton");
            }
        }

        /// <summary>
        /// True while the Startup shutdown wait runs; BusyText carries the progress message shown
        /// alongside it.
        /// </summary>
        public bool IsBusy { get { return _isBusy; }set { _isBusy = value;OnPropertyChanged("IsBusy"); } }

        public string BusyText { get { return _busyText; } set { _busyText = value; OnPropertyChanged("BusyText"); } }
        #endregion

        /// <summary>
        /// Subscribes to the four events before building the first child, so a child that publishes
        /// during its construction is already handled. showDownload opens the Download page
        /// directly instead of the home menu; in that case _toolsHomeViewModel stays null, so
        /// CanExecuteBackToHome treats the Download page as not home.
        /// </summary>
        public ToolsViewModel(IDeviceDataService deviceDataService,
            ISerialCommsDataService serialCommsDataService,
            IMessageDialogService messageDialogService,
            IEventAggregator eventAggregator,
            UsbSerialComms serialPort, string portNumber, 
            bool showDownload) : base(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator)
        {
            PortNumber = portNumber;
            _usbSerialComms = serialPort;
            Utilities.CurrentScreen = this.GetType().Name;

            // The lambdas defer to the private methods, so CanExecute is computed fresh each time
            // Prism asks.
            BackToHome = new DelegateCommand(() => ExecuteBackToHome(), () => { return CanExecuteBackToHome(); });

            // These subscriptions are removed again in Dispose; without that, the aggregator would
            // keep calling into this instance.
            _eventAggregator.GetEvent<ChangeToolsView>().Subscribe(OnChangeView);
            _eventAggregator.GetEvent<CfgSaveRestore>().Subscribe(OnCfgSaveRestore);
            _eventAggregator.GetEvent<Downloading>().Subscribe(OnDownloading);
            _eventAggregator.GetEvent<DisconnectEvent>().Subscribe(OnDisconnect);
            InDownload = false;

            if (showDownload)
            {
                _downloadViewModel = new DownloadViewModel(_deviceDataService, _commsDataService, _messageDialogService, _eventAggregator, _usbSerialComms, PortNumber);
                ViewModel = _downloadViewModel; //put download VM as current view
            }
            else
            {
                _toolsHomeViewModel = new ToolsMenuViewModel(_deviceDataService, _commsDataService, _messageDialogService, _eventAggregator, serialPort, portNumber);
                ViewModel = _toolsHomeViewModel; //put homescreen VM as current view
            }
        }


        /// <summary>
        /// async void because it is an event handler and only the Startup case awaits. Every
        /// existing child is disposed first, so each page change builds a fresh view model. A name
        /// that is not a ToolMenu member makes Enum.Parse throw after the reset has already run.
        /// For device-specific pages, a device name other than Unit_Vent or DOAS_WSHP creates
        /// nothing, and ViewModel keeps its previous value.
        /// </summary>
        private async void OnChangeView(ChangeToolsViewArgs obj)
        {
            //clear out old view objects
            ResetCurrentView();
            //go to selected view
            var choice = Enum.Parse(typeof(ToolMenu), obj.ViewModelName);
            if (choice is ToolMenu)
                switch ((ToolMenu)choice)
                {
                    // Each device-specific case below follows the same pattern: Unit_Vent gets the
                    // UV_ view model, DOAS_WSHP gets the DW_ one.
                    case ToolMenu.Diagnostic:
                        if (_deviceDataService.GetDeviceName() == DeviceName.Unit_Vent)
                        {
                            _uvDiagnosticViewModel = new UV_DiagnosticViewModel(_deviceDataService, _commsDataService, _messageDialogService, _eventAggregator, _usbSerialComms, PortNumber);
                            ViewModel = _uvDiagnosticViewModel;
                        }
                        else if (_deviceDataService.GetDeviceName() == DeviceName.DOAS_WSHP)
                        {
                            _dwDiagnosticViewModel = new DW_DiagnosticViewModel(_deviceDataService, _commsDataService, _messageDialogService, _eventAggregator, _usbSerialComms, PortNumber);
                            ViewModel = _dwDiagnosticViewModel;
                        }
                        break;
                    case ToolMenu.PI_Settings:
                        if (_deviceDataService.GetDeviceName() == DeviceName.Unit_Vent)
                        {
                            _uvPISettingsViewModel = new UV_PISettingsViewModel(_deviceDataService, _commsDataService, _messageDialogService, _eventAggregator, _usbSerialComms, PortNumber);
                            ViewModel = _uvPISettingsViewModel;
                        }
                        else if(_deviceDataService.GetDeviceName() == DeviceName.DOAS_WSHP)
                        {
                            _dwPISettingsViewModel = new DW_PISettingsViewModel(_deviceDataService, _commsDataService, _messageDialogService, _eventAggregator, _usbSerialComms, PortNumber);
                            ViewModel = _dwPISettingsViewModel;
                        }

                        break;
                    case ToolMenu.InputOffsets:
                        if (_deviceDataService.GetDeviceName() == DeviceName.Unit_Vent)
                        {
                            _uvInputOffsetsViewModel = new UV_InputOffsetsViewModel(_deviceDataService, _commsDataService, _messageDialogService, _eventAggregator, _usbSerialComms, PortNumber);
                            ViewModel = _uvInputOffsetsViewModel;
                        }
                        else if (_deviceDataService.GetDeviceName() == DeviceName.DOAS_WSHP)
                        {
                            _dwInputOffsetsViewModel = new DW_InputOffsetsViewModel(_deviceDataService, _commsDataService, _messageDialogService, _eventAggregator, _usbSerialComms, PortNumber);
                            ViewModel = _dwInputOffsetsViewModel;
                        }
                        break;
                    case ToolMenu.ConfigImportExport:
                        _configViewModel = new ConfigImportExportViewModel(_deviceDataService, _commsDataService, _messageDialogService, _eventAggregator, _usbSerialComms, PortNumber);
                        ViewModel = _configViewModel;
                        break;
                    case ToolMenu.GID_Tester:
                        _gidTesterViewModel = new GID_TesterViewModel(_deviceDataService, _commsDataService, _messageDialogService, _eventAggregator, _usbSerialComms, PortNumber);
                        ViewModel = _gidTesterViewModel;
                        break;
                    case ToolMenu.Clock:
                        _clockViewModel = new ClockViewModel(_deviceDataService, _commsDataService, _messageDialogService, _eventAggregator, _usbSerialComms, PortNumber);
                        ViewModel = _clockViewModel;
                        break;
                    case ToolMenu.Scheduling:
                        _schedulingViewModel = new ScheduleViewModel(_deviceDataService, _commsDataService, _messageDialogService, _eventAggregator, _usbSerialComms, PortNumber);
                        ViewModel = _schedulingViewModel;
                        break;
                    case ToolMenu.Startup:
                        // The object number used as the shutdown command depends on the device and
                        // is passed on to UnitIsShutdown.
                        int shutdownGID = _deviceDataService.GetDeviceName() == DeviceName.Unit_Vent ? 98 : 26;

                        var result = _messageDialogService.ShowYesNoDialog("\t\t   CAUTION!" + Environment.NewLine + Environment.NewLine +
                                    "Overriding an output bypasses all application protections." + Environment.NewLine +
                                    "Overriding of outputs should only be performed by an experienced technician." + Environment.NewLine + Environment.NewLine +
                                    "Before overriding any parameters, it is recommended that" + Environment.NewLine +
                                    "the Contoso Controls Technical Response Team be contacted." + Environment.NewLine + Environment.NewLine +
                                    "Do you want to proceed?", "Override", MessageIcon.Exclamation);
                        // Any answer other than Yes leaves the menu in place and re-points
                        // _toolsHomeViewModel at it.
                        if (result == MessageDialogResult.Yes)
                        {
                            // Publishing in-progress reaches this class's own OnCfgSaveRestore,
                            // which sets InDownload and so disables Back for the whole shutdown
                            // wait; the Complete message below clears it on both outcomes.
                            _eventAggregator.GetEvent<CfgSaveRestore>().Publish(new CfgSaveRestoreArgs() { InProgress = true, Complete = false });
                            IsBusy = true;
                            // This may poll for up to ten minutes. The handler is async void, so
                            // the event publisher does not wait; an exception is logged and
                            // counts as not shut down.
                            bool isShutdown;
                            try
                            {
                                isShutdown = await UnitIsShutdown(shutdownGID);
                            }
                            catch (Exception ex)
                            {
                                Utilities.AddLogMessage("UnitIsShutdown failed: " + ex.Message, MessageIcon.Error);
                                isShutdown = false;
                            }
                            // Reached when the unit reports an off state, or when it already was
                            // off before the wait.
                            if (isShutdown)
                            {
                                IsBusy = false;
                                _eventAggregator.GetEvent<CfgSaveRestore>().Publish(new CfgSaveRestoreArgs() { InProgress = false, Complete = true });
                                if (_deviceDataService.GetDeviceName() == DeviceName.Unit_Vent)
                                {
                                    _uvStartupViewModel = new UV_StartupViewModel(_deviceDataService, _commsDataService, _messageDialogService, _eventAggregator, _usbSerialComms, PortNumber);
                                    ViewModel = _uvStartupViewModel;
                                }
                                else if (_deviceDataService.GetDeviceName() == DeviceName.DOAS_WSHP)
                                {
                                    _dwStartupViewModel = new DW_StartupViewModel(_deviceDataService, _commsDataService, _messageDialogService, _eventAggregator, _usbSerialComms, PortNumber);
                                    ViewModel = _dwStartupViewModel;
                                }
                            }
                            else
                            {
                                IsBusy = false;
                                _eventAggregator.GetEvent<CfgSaveRestore>().Publish(new CfgSaveRestoreArgs() { InProgress = false, Complete = true });
                                _messageDialogService.ShowAlertDialog("Startup exited because unit did not shutdown", "Unit Shutdown Error", MessageIcon.Error);
                                // ResetCurrentView nulled the home field while the menu stayed in
                                // ViewModel; assigning it back makes CanExecuteBackToHome
                                // recognise the displayed menu as home again.
                                _toolsHomeViewModel = (ToolsMenuViewModel)ViewModel;
                            }
                        }
                        else
                            _toolsHomeViewModel = (ToolsMenuViewModel)ViewModel;
                        break;
                    case ToolMenu.NetworkIO:
                        if (_deviceDataService.GetDeviceName() == DeviceName.Unit_Vent)
                        {
                            _uvNetworkIOViewModel = new UV_NetworkIOViewModel(_deviceDataService, _commsDataService, _messageDialogService, _eventAggregator, _usbSerialComms, PortNumber);
                            ViewModel = _uvNetworkIOViewModel;
                        }
                        else if (_deviceDataService.GetDeviceName() == DeviceName.DOAS_WSHP)
                        {
                            _dwNetworkIOViewModel = new DW_NetworkIOViewModel(_deviceDataService, _commsDataService, _messageDialogService, _eventAggregator, _usbSerialComms, PortNumber);
                            ViewModel = _dwNetworkIOViewModel;

                        }
                        break;
                    case ToolMenu.Download:
                        _downloadViewModel = new DownloadViewModel(_deviceDataService, _commsDataService, _messageDialogService, _eventAggregator, _usbSerialComms, PortNumber);
                        ViewModel = _downloadViewModel;
                        break;
                    case ToolMenu.A2L:
                        _A2LViewModel = new A2LViewModel(_deviceDataService, _commsDataService, _messageDialogService, _eventAggregator, _usbSerialComms, PortNumber);
                        ViewModel = _A2LViewModel;
                        break;
                    // Same path as the Back button; it runs ResetCurrentView again, which finds
                    // nothing left to dispose.
                    case ToolMenu.Home:
                        ExecuteBackToHome();
                        break;
                    case ToolMenu.LogFile:
                        _logViewModel = new LogViewModel(_deviceDataService, _commsDataService, _messageDialogService, _eventAggregator, _usbSerialComms, PortNumber);
                        ViewModel = _logViewModel;
                        break;
                    default:
                        break;
                }


            //refresh back button eval
            ((DelegateCommand)BackToHome).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Mirrors the download's progress flag into InDownload and re-evaluates Back, so Back is
        /// disabled for the length of a download.
        /// </summary>
        private void OnDownloading(DownloadingEventArgs args)
        {
            if (args.InProgress)
                InDownload = true;
            else
                InDownload = false;

            ((DelegateCommand)BackToHome).RaiseCanExecuteChanged();
        }
        /// <summary>
        /// Same rule for configuration save/restore, which the Startup case also publishes around
        /// its shutdown wait.
        /// </summary>
        private void OnCfgSaveRestore(CfgSaveRestoreArgs args)
        {
            if (args.InProgress)
                InDownload = true;
            else
                InDownload = false;

            //refresh back button eval
            ((DelegateCommand)BackToHome).RaiseCanExecuteChanged();
        }
        /// <summary>
        /// A disconnect changes the IsConnected term in CanExecuteBackToHome, so the command is
        /// re-evaluated.
        /// </summary>
        private void OnDisconnect()
        {
            //refresh back button eval
            ((DelegateCommand)BackToHome).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Returns !InDownload on every path; the other checks only set ShowBackButton as a side
        /// effect. The button is shown when the current page is not the home menu, the device is in
        /// Application state or the port is disconnected, and CurrentUser.UserLevel is above 0.
        /// Example: on the Clock page while connected in a non-Application state, ShowBackButton
        /// becomes false, yet the command still reports enabled if no download is running.
        /// </summary>
        private bool CanExecuteBackToHome()
        {
            //Check if user is not on the home page and device is in app mode
            if (ViewModel != _toolsHomeViewModel && (_deviceDataService.GetDeviceState() == DeviceState.Application || !_commsDataService.IsConnected(PortNumber)))
                //verify user has rights to view this page
                if (CurrentUser.UserLevel > 0)
                {
                    // Visible page for a user with rights; the command is enabled unless a
                    // download or save/restore is running.
                    ShowBackButton = true;
                    return !InDownload;
                }

            // Hidden for every other case.
            ShowBackButton = false;
            return !InDownload;
        }

        /// <summary>
        /// ResetCurrentView always leaves _toolsHomeViewModel null, so a fresh menu is built on
        /// every return home.
        /// </summary>
        private void ExecuteBackToHome()
        {
            ResetCurrentView();

            if (_toolsHomeViewModel == null)
                _toolsHomeViewModel = new ToolsMenuViewModel(_deviceDataService, _commsDataService, _messageDialogService, _eventAggregator, _usbSerialComms, PortNumber);
            ViewModel = _toolsHomeViewModel;

            ((DelegateCommand)BackToHome).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Commands the unit to shut down and waits for it. It returns true when the unit is
        /// already off, or when it reaches "Off" or "Off Alarm" within 600 polls while still
        /// connected. It returns false on timeout, disconnect or a null PortNumber.
        /// </summary>
        private async Task<bool> UnitIsShutdown(int shutdownGID)
        {
            DeviceName deviceName = _deviceDataService.GetDeviceName();
            int msmAddress = deviceName == DeviceName.Unit_Vent ? 135 : 135;
            // Sets the shared Utilities.NewVersion flag from the app version string; only the
            // DOAS_WSHP sub-state display below depends on it here.
            Utilities.NewVersion = Utilities.AppVersion != "01.00.00" ? true : false;
            // 0 means no sub-state is read or shown.
            int subStateAddress = _deviceDataService.GetDeviceName() == DeviceName.DOAS_WSHP && Utilities.NewVersion ? 68 : 0;
            // The off states are looked up by label in each object's state list. List IndexOf
            // gives -1 for an absent label; for "Off Alarm" that leaves only safeState to end the
            // wait.
            int safeState = _deviceDataService.GetMultistateObj(msmAddress.ToString()).States.IndexOf("Off");
            int shutdownState = _deviceDataService.GetMultistateObj(shutdownGID.ToString()).States.IndexOf("Off");
            //UVFC Uses 'Off Alarm' while DOAS does not, default unfind result varies
            int alarmOffIdx = _deviceDataService.GetMultistateObj(msmAddress.ToString()).States.IndexOf("Off Alarm");

            // The loop below tests this object, fetched once here, so the wait ends on a state
            // change only if the serial reads update this object's PresentValue in place.
            MultistateObj currentState = _deviceDataService.GetMultistateObj(msmAddress.ToString());
            //save off current state to restore after this operation
            Utilities.SavedState = Int32.Parse(_deviceDataService.GetMultistatePV(shutdownGID.ToString()));

            //Send shutdown command to unit
            _deviceDataService.UpdateValue(shutdownGID.ToString(), shutdownState.ToString(), ObjectType.Multistate);
            // UpdateValue sets the new value in the data service first; this write then sends the
            // shutdown object's value to the unit. The previous value was stored in
            // Utilities.SavedState just before.
            await _usbSerialComms.WriteNumericValueAsync(new int[] { shutdownGID }, this.GetType().Name);

            //if not currently shutdown, loop and wait for unit to shutdown 
            //10 minute timeout
            if (Int32.Parse(currentState.PresentValue) != safeState && Int32.Parse(currentState.PresentValue) != alarmOffIdx)
            {
                // Resets the shared counter; each pass adds one for about one second of waiting.
                _count = 0;
                var stateString = GetMultistateObjString(msmAddress);
                int[] readGids;

                Utilities.AddLogMessage("UnitIsShutdown Current State: " + stateString, MessageIcon.Information);
                BusyText = "Waiting for unit to shutdown." + Environment.NewLine + " Current State: " + stateString;

                // When the sub-state's present value is non-zero, that value indexes the
                // sub-state's States list and the label is appended after the main state.
                // Remaining time is 600 minus _count seconds formatted as minutes and seconds. For
                // example, with _count at 75, 525 s shows as "8m 45s", and at 0 it shows "10m
                // 00s".
                if (subStateAddress != 0)
                {
                    BusyText = Int32.Parse(_deviceDataService.GetMultistatePV(subStateAddress.ToString())) != 0 ?
                        BusyText + " - " + _deviceDataService.GetMultistateObj(subStateAddress.ToString()).States[Int32.Parse(_deviceDataService.GetMultistatePV(subStateAddress.ToString()))] + Environment.NewLine + "Time Remaining: " + TimeSpan.FromSeconds(600 - _count).ToString(@"m\m\ ss\s") :
                        BusyText + Environment.NewLine + "Time Remaining: " + TimeSpan.FromSeconds(600 - _count).ToString(@"m\m\ ss\s");
                    // The sub-state is polled together with the main state so its label stays
                    // current in BusyText.
                    readGids = new int[] { msmAddress, subStateAddress };
                }
                else
                {
                    // Without a sub-state, only the countdown line is appended to the message.
                    BusyText += Environment.NewLine + "Time Remaining: " + TimeSpan.FromSeconds(600 - _count).ToString(@"m\m\ ss\s");
                    readGids = new int[] { msmAddress };
                }

                // Stops when the unit is off, when the port is gone or disconnected, or after 600
                // passes. Each pass takes the one-second delay plus the time the serial read
                // needs, so the total can exceed ten minutes.
                while (Int32.Parse(currentState.PresentValue) != safeState && Int32.Parse(currentState.PresentValue) != alarmOffIdx && PortNumber != null && _commsDataService.IsConnected(PortNumber) && _count < 600)
                {
                    // The read comes before the delay and the BusyText rebuild, so each message
                    // shows values from the latest poll.
                    await _usbSerialComms.ReadNumericValueAsync(readGids, false, this.GetType().Name);
                    await Task.Delay(1000);
                    _count++;
                    stateString = GetMultistateObjString(msmAddress);
                    BusyText = "Waiting for unit to shutdown." + Environment.NewLine + " Current State: " + stateString;
                    if (subStateAddress != 0)
                    {
                        BusyText = Int32.Parse(_deviceDataService.GetMultistatePV(subStateAddress.ToString())) != 0 ?
                            BusyText + " - " + _deviceDataService.GetMultistateObj(subStateAddress.ToString()).States[Int32.Parse(_deviceDataService.GetMultistatePV(subStateAddress.ToString()))] + Environment.NewLine + "Time Remaining: " + TimeSpan.FromSeconds(600 - _count).ToString(@"m\m\ ss\s") :
                            BusyText + Environment.NewLine + "Time Remaining: " + TimeSpan.FromSeconds(600 - _count).ToString(@"m\m\ ss\s");
                    }
                    else
                    {
                        BusyText += Environment.NewLine + "Time Remaining: " + TimeSpan.FromSeconds(600 - _count).ToString(@"m\m\ ss\s");
                    }
                }
                // Leaving the loop with _count below 600 and still connected means an off state
                // was seen; a count of 600 or a lost link means failure.
                return (_count < 600 && PortNumber != null && _commsDataService.IsConnected(PortNumber)) ? true : false;
            }

            // Already off or "Off Alarm" before the command was sent: nothing is awaited and the
            // shutdown counts as done.
            return true;
        }

        /// <summary>
        /// Disposes and nulls each child view field, the home menu included, so every page change
        /// starts from a clean set. Fields that are already null are skipped, which makes repeated
        /// calls harmless. ViewModel itself is left pointing at the last child.
        /// </summary>
        private void ResetCurrentView()
        {
            if (_toolsHomeViewModel != null)
            {
                _toolsHomeViewModel.Dispose();
                _toolsHomeViewModel = null;
            }
            if (_configViewModel != null)
            {
                _configViewModel.Dispose();
                _configViewModel = null;
            }
            if (_gidTesterViewModel != null)
            {
                _gidTesterViewModel.Dispose();
                _gidTesterViewModel = null;
            }
            if (_schedulingViewModel != null)
            {
                _schedulingViewModel.Dispose();
                _schedulingViewModel = null;
            }
            if (_clockViewModel != null)
            {
                _clockViewModel.Dispose();
                _clockViewModel = null;
            }
            if(_uvDiagnosticViewModel != null)
            {
                _uvDiagnosticViewModel.Dispose();
                _uvDiagnosticViewModel = null;
            }
            if(_uvPISettingsViewModel != null)
            {
                _uvPISettingsViewModel.Dispose();
                _uvPISettingsViewModel = null;
            }
            if(_uvInputOffsetsViewModel != null)
            {
                _uvInputOffsetsViewModel.Dispose();
                _uvInputOffsetsViewModel = null;
            }
            if(_dwDiagnosticViewModel != null)
            {
                _dwDiagnosticViewModel.Dispose();
                _dwDiagnosticViewModel = null;
            }
            if(_dwPISettingsViewModel != null)
            {
                _dwPISettingsViewModel.Dispose();
                _dwPISettingsViewModel = null;
            }
            if(_dwInputOffsetsViewModel != null)
            {
                _dwInputOffsetsViewModel.Dispose();
                _dwInputOffsetsViewModel = null;
            }
            if(_uvStartupViewModel != null)
            {
                _uvStartupViewModel.Dispose();
                _uvStartupViewModel = null;
            }
            if(_dwStartupViewModel != null)
            {
                _dwStartupViewModel.Dispose();
                _dwStartupViewModel = null;
            }
            if(_uvNetworkIOViewModel != null)
            {
                _uvNetworkIOViewModel.Dispose();
                _uvNetworkIOViewModel = null;
            }
            if (_A2LViewModel != null)
            {
                _A2LViewModel.Dispose();
                _A2LViewModel = null;
            }
            if (_logViewModel != null)
            {
                _logViewModel.Dispose();
                _logViewModel = null;
            }
            if(_dwNetworkIOViewModel != null)
            {
                _dwNetworkIOViewModel.Dispose();
                _dwNetworkIOViewModel = null;
            }
            if (_downloadViewModel != null)
            {
                _downloadViewModel.Dispose();
                _downloadViewModel = null;
            }

        }

        /// <summary>
        /// Unsubscribes before disposing the children, so no event arriving during teardown can
        /// build a new child after ResetCurrentView has run.
        /// </summary>
        public void Dispose()
        {
            _eventAggregator.GetEvent<ChangeToolsView>().Unsubscribe(OnChangeView);
            _eventAggregator.GetEvent<CfgSaveRestore>().Unsubscribe(OnCfgSaveRestore);
            _eventAggregator.GetEvent<Downloading>().Unsubscribe(OnDownloading);
            _eventAggregator.GetEvent<DisconnectEvent>().Unsubscribe(OnDisconnect);
            ResetCurrentView();
        }
    }
}
