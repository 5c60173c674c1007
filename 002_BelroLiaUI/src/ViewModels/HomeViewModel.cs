/*
 * Runs the home screen, where two commands each ask for the unit view to be opened for a chosen
 * device type by publishing an open-view event. A connecting flag, raised by a connecting event
 * and cleared by either a device-verified or a disconnect-on-error event, disables both commands
 * while a connection attempt is under way. Dispose removes the three event handlers that the
 * constructor adds.
 */
using BelroLia.UI.DataServices;
using BelroLia.UI.Event;
using BelroLia.UI.UtilityFunctions;
using BelroLia.UI.Views.Services;
using Prism.Commands;
using Prism.Events;
using System;
using System.Windows;
using System.Windows.Input;

namespace BelroLia.UI.ViewModels
{
    public class HomeViewModel : BaseViewModel, IDisposable
    {
        private bool _connectingToDevice;

        public ICommand UnitVentCommand { get; }
        public ICommand DoasWshpCommand { get; }
        /// <summary>
        /// The setter re-queries both commands' CanExecute so bound controls enable or disable at
        /// once; it casts each command to DelegateCommand.
        /// </summary>
        public bool ConnectingToDevice
        {
            get { return _connectingToDevice; }
            set
            {
                _connectingToDevice = value;
                OnPropertyChanged(nameof(ConnectingToDevice));
                ((DelegateCommand)UnitVentCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)DoasWshpCommand).RaiseCanExecuteChanged();
            }
        }
        public HomeViewModel(IDeviceDataService deviceDataService, ISerialCommsDataService serialCommsDataService, IMessageDialogService messageDialogService, IEventAggregator eventAggregator) : base(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator)
        {
            // GetType().Name records the runtime class name, here "HomeViewModel".
            Utilities.CurrentScreen = this.GetType().Name;

            // The commands are created before the subscriptions below, because those handlers call
            // the ConnectingToDevice setter, which casts and uses both commands.
            UnitVentCommand = new DelegateCommand(OnOpenUnitVentExecute, CanOpenUnitVentExecute);
            DoasWshpCommand = new DelegateCommand(OnOpenDoasWshpExecute, CanOpenDoasWshpExecute);

            _eventAggregator.GetEvent<ConnectingEvent>().Subscribe(ConnectingToUnit);
            _eventAggregator.GetEvent<DeviceVerified>().Subscribe(OnConnection);
            _eventAggregator.GetEvent<DisconnectOnError>().Subscribe(OnConnectionError);
        }

        private void OnConnectionError()
        {
            ConnectingToDevice = false;
        }

        private void OnConnection(DeviceVerifiedEventArgs obj)
        {
            ConnectingToDevice = false;
        }

        private void ConnectingToUnit()
        {
            ConnectingToDevice = true;
        }

        private bool CanOpenDoasWshpExecute()
        {
            return !ConnectingToDevice;
        }

        private void OnOpenUnitVentExecute()
        {
            // This guard covers calls that bypass CanExecute: it shows a notice and publishes
            // nothing.
            if (ConnectingToDevice)
            {
                MessageBox.Show("Connect the device", "Notification", MessageBoxButton.OK ,MessageBoxImage.Exclamation);
                return;
            }
            // Both commands open the same view model and differ only in DeviceType, the enum name
            // as text, such as "Unit_Vent".
            _eventAggregator.GetEvent<OpenViewEvent>().Publish(new OpenViewEventArgs() { ViewModelName = nameof(UnitViewModel), DeviceType = DeviceName.Unit_Vent.ToString() });
        }
        private bool CanOpenUnitVentExecute()
        {
            return !ConnectingToDevice;
        }

        private void OnOpenDoasWshpExecute()
        {
            if (ConnectingToDevice)
            {
                MessageBox.Show("Connect the device", "Notification", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            _eventAggregator.GetEvent<OpenViewEvent>().Publish(new OpenViewEventArgs() { ViewModelName = nameof(UnitViewModel), DeviceType = DeviceName.DOAS_WSHP.ToString() });
        }
        /// <summary>
        /// Unsubscribes the same handlers that the constructor subscribed, so the events no longer
        /// reach this instance.
        /// </summary>
        public void Dispose()
        {
            _eventAggregator.GetEvent<ConnectingEvent>().Unsubscribe(ConnectingToUnit);
            _eventAggregator.GetEvent<DeviceVerified>().Unsubscribe(OnConnection);
            _eventAggregator.GetEvent<DisconnectOnError>().Unsubscribe(OnConnectionError);
        }
    }
}
