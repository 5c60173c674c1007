/*
 * Drives the tools menu. Each of twelve commands publishes a ChangeToolsView event carrying a
 * ToolMenu name, and each has a CanExecute check that decides whether its menu entry is enabled.
 * Most checks return true. Startup needs an open connection on PortNumber, and A2L is enabled when
 * disconnected or when the device reports a nonzero sensor count, read once in the constructor.
 * Connection and disconnection events make the menu re-query CanExecute for ten of the commands.
 * Dispose removes the three event subscriptions taken in the constructor.
 */
namespace BelroLia.UI.ViewModels
{
    using BelroLia.UI.Communications.Serial.UsbSerial;
    using BelroLia.UI.DataServices;
    using BelroLia.UI.Event;
    using BelroLia.UI.Views.Services;
    using Prism.Commands;
    using Prism.Events;
    using System;
    using System.Collections.Generic;
    using System.Windows.Input;

    public class ToolsMenuViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        /// Port whose connection state IsConnected checks. It is public and settable, so a new
        /// value is used at the next CanExecute query.
        /// </summary>
        public string PortNumber { get; set; }
        public ICommand ConfigImportExport { get; private set; }
        public ICommand GidTester { get; private set; }
        public ICommand PI_Settings { get; private set; }
        public ICommand InputCalibration { get; private set; }
        public ICommand Scheduling { get; private set; }
        public ICommand SetClock { get; private set; }
        public ICommand Diagnostic { get; private set; }
        public ICommand Startup { get; private set; }
        public ICommand NetworkIO { get; private set; }
        public ICommand Download { get; private set; }
        public ICommand A2L { get; private set; }
        public ICommand LogFile { get; private set; }

        /// <summary>
        /// Set once in the constructor from the device's sensor count; the connection handlers do
        /// not recompute it.
        /// </summary>
        private bool IsA2LEnabled;
        /// <summary>
        /// Point names passed to CreatePointList; only the A2L sensor count is needed here.
        /// </summary>
        private List<string> _dataPoints = new List<string>() { "MBA2LNUMOFSENSORS" };

        public ToolsMenuViewModel(IDeviceDataService deviceDataService,
                                  ISerialCommsDataService serialCommsDataService,
                                  IMessageDialogService messageDialogService,
                                  IEventAggregator eventAggregator,
                                  UsbSerialComms serialPort,
                                  string portNumber) :
                                  base(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator)
        {
            PortNumber = portNumber;

            // Each command pairs an execute method with a CanExecute check that enables or
            // disables its menu entry. The check is re-evaluated whenever RaiseCanExecuteChanged
            // is called on that command.
            ConfigImportExport = new DelegateCommand(ExecuteConfigFileControl, CanExecuteConfigFileControl);
            GidTester = new DelegateCommand(ExecuteGidTester, CanExecuteGidTester);
            PI_Settings = new DelegateCommand(ExecutePI_Settings, CanExecutePI_Settings);
            InputCalibration = new DelegateCommand(ExecuteInputCalibration, CanExecuteInputCalibration);
            Scheduling = new DelegateCommand(ExecuteScheduling, CanExecuteScheduling);
            SetClock = new DelegateCommand(ExecuteSetClock, CanExecuteSetClock);
            Diagnostic = new DelegateCommand(ExecuteDiagnostic, CanExecuteDiagnostic);
            Startup = new DelegateCommand(ExecuteStartup, CanExecuteStartup);
            NetworkIO = new DelegateCommand(ExecuteNetworkIO, CanExecuteNetworkIO);
            Download = new DelegateCommand(ExecuteDownload, CanExecuteDownload);
            A2L = new DelegateCommand(ExecuteA2L, CanExecuteA2L);
            LogFile = new DelegateCommand(ExecuteLogFile, CanExecuteLogFile);
            
            // These subscriptions are paired with the Unsubscribe calls in Dispose. The handlers
            // are passed as method groups so Dispose can name the same ones.
            _eventAggregator.GetEvent<SignOutEvent>().Subscribe(OnSignOut);
            _eventAggregator.GetEvent<AfterConnection>().Subscribe(OnConnection);
            _eventAggregator.GetEvent<DisconnectEvent>().Subscribe(OnDisconnect);

            // Fills _activePoints from _dataPoints. If the sensor-count point is not added, the
            // key check below leaves A2L marked as not enabled.
            CreatePointList(_dataPoints, ref _activePoints);

            if (_activePoints.ContainsKey("MBA2LNUMOFSENSORS"))
            {
                var analogObj = _deviceDataService.GetAnalogObj(_activePoints["MBA2LNUMOFSENSORS"].ToString());

                // This is a string comparison, so only the exact text "0" counts as no sensors.
                // For example, "3" enables A2L and "0" disables it.
                IsA2LEnabled = analogObj.PresentValue != "0";
            }
            else
            {
                IsA2LEnabled = false;
            }
        }

        /// <summary>
        /// Refreshes the enabled state of menu entries after the link drops. Download and LogFile
        /// are left out; their checks always return true, so a refresh would not change them.
        /// </summary>
        private void OnDisconnect()
        {
            (Startup as DelegateCommand).RaiseCanExecuteChanged();
            (ConfigImportExport as DelegateCommand).RaiseCanExecuteChanged();
            (GidTester as DelegateCommand).RaiseCanExecuteChanged();
            (PI_Settings as DelegateCommand).RaiseCanExecuteChanged();
            (InputCalibration as DelegateCommand).RaiseCanExecuteChanged();
            (Scheduling as DelegateCommand).RaiseCanExecuteChanged();
            (SetClock as DelegateCommand).RaiseCanExecuteChanged();
            (Diagnostic as DelegateCommand).RaiseCanExecuteChanged();
            (NetworkIO as DelegateCommand).RaiseCanExecuteChanged();
            (A2L as DelegateCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Same refresh as OnDisconnect, so Startup and A2L pick up the new connection state. Of
        /// the ten commands refreshed, only those two have checks that depend on it.
        /// </summary>
        private void OnConnection(ConnectEventArgs obj)
        {
            (Startup as DelegateCommand).RaiseCanExecuteChanged();
            (ConfigImportExport as DelegateCommand).RaiseCanExecuteChanged();
            (GidTester as DelegateCommand).RaiseCanExecuteChanged();
            (PI_Settings as DelegateCommand).RaiseCanExecuteChanged();
            (InputCalibration as DelegateCommand).RaiseCanExecuteChanged();
            (Scheduling as DelegateCommand).RaiseCanExecuteChanged();
            (SetClock as DelegateCommand).RaiseCanExecuteChanged();
            (Diagnostic as DelegateCommand).RaiseCanExecuteChanged();
            (NetworkIO as DelegateCommand).RaiseCanExecuteChanged();
            (A2L as DelegateCommand).RaiseCanExecuteChanged();
        }

        private bool IsConnected()
        {
            // Asks the comms service about PortNumber; the conditional just passes its result
            // through.
            return _commsDataService.IsConnected(PortNumber) ? true : false;
        }

        private bool CanExecuteDownload() { return true; }

        private void ExecuteDownload()
        {
            _eventAggregator.GetEvent<ChangeToolsView>().Publish(new ChangeToolsViewArgs() 
            { 
                ViewModelName = ToolMenu.Download.ToString()
            });
        }

        private bool CanExecuteA2L()
        {
            // When disconnected, this returns true whatever IsA2LEnabled holds. When connected, it
            // returns IsA2LEnabled, so a device reporting "0" sensors disables the entry only
            // while connected.
            return IsA2LEnabled || !IsConnected();
        }

        private void ExecuteA2L()
        {
            _eventAggregator.GetEvent<ChangeToolsView>().Publish(new ChangeToolsViewArgs()
            {
                ViewModelName = ToolMenu.A2L.ToString()
            });
        }

        private bool CanExecuteLogFile() { return true; }

        private void ExecuteLogFile()
        {
            _eventAggregator.GetEvent<ChangeToolsView>().Publish(new ChangeToolsViewArgs()
            {
                ViewModelName = ToolMenu.LogFile.ToString()
            });
        }

        private bool CanExecuteNetworkIO() { return true; }

        private void ExecuteNetworkIO()
        {
            _eventAggregator.GetEvent<ChangeToolsView>().Publish(new ChangeToolsViewArgs()
            {
                ViewModelName = ToolMenu.NetworkIO.ToString()
            });
        }
        
        /// <summary>
        /// Startup is the only entry that needs a live connection. It becomes disabled once the
        /// comms service reports PortNumber as not connected and a refresh runs.
        /// </summary>
        private bool CanExecuteStartup() { return IsConnected(); }

        private void ExecuteStartup()
        {
            _eventAggregator.GetEvent<ChangeToolsView>().Publish(new ChangeToolsViewArgs()
            {
                ViewModelName = ToolMenu.Startup.ToString()
            });
        }

        private bool CanExecuteDiagnostic() { return true; }

        private void ExecuteDiagnostic()
        {
            _eventAggregator.GetEvent<ChangeToolsView>().Publish(new ChangeToolsViewArgs()
            {
                ViewModelName = ToolMenu.Diagnostic.ToString()
            });
        }

        private bool CanExecuteSetClock() { return true; }

        private void ExecuteSetClock()
        {
            // The published names do not always match the command names: SetClock sends
            // ToolMenu.Clock, InputCalibration sends InputOffsets and GidTester sends GID_Tester.
            _eventAggregator.GetEvent<ChangeToolsView>().Publish(new ChangeToolsViewArgs()
            {
                ViewModelName = ToolMenu.Clock.ToString()
            });
        }

        private bool CanExecuteScheduling() { return true; }

        private void ExecuteScheduling()
        {
            _eventAggregator.GetEvent<ChangeToolsView>().Publish(new ChangeToolsViewArgs()
            {
                ViewModelName = ToolMenu.Scheduling.ToString()
            });
        }

        private bool CanExecuteInputCalibration() { return true; }

        private void ExecuteInputCalibration()
        {
            _eventAggregator.GetEvent<ChangeToolsView>().Publish(new ChangeToolsViewArgs()
            {
                ViewModelName = ToolMenu.InputOffsets.ToString()
            });
        }

        private bool CanExecutePI_Settings() { return true; }

        private void ExecutePI_Settings()
        {
            _eventAggregator.GetEvent<ChangeToolsView>().Publish(new ChangeToolsViewArgs()
            {
                ViewModelName = ToolMenu.PI_Settings.ToString()
            });
        }

        private bool CanExecuteGidTester() { return true; }

        private void ExecuteGidTester()
        {
            _eventAggregator.GetEvent<ChangeToolsView>().Publish(new ChangeToolsViewArgs()
            {
                ViewModelName = ToolMenu.GID_Tester.ToString()
            });
        }

        private bool CanExecuteConfigFileControl() { return true; }

        private void ExecuteConfigFileControl()
        {
            _eventAggregator.GetEvent<ChangeToolsView>().Publish(new ChangeToolsViewArgs()
            {
                ViewModelName = ToolMenu.ConfigImportExport.ToString()
            });
        }

        /// <summary>
        /// Unsubscribes the same three handlers the constructor subscribed, so the aggregator no
        /// longer calls into this instance once it is disposed.
        /// </summary>
        public void Dispose()
        {
            _eventAggregator.GetEvent<SignOutEvent>().Unsubscribe(OnSignOut);
            _eventAggregator.GetEvent<AfterConnection>().Unsubscribe(OnConnection);
            _eventAggregator.GetEvent<DisconnectEvent>().Unsubscribe(OnDisconnect);
        }
    }
}
