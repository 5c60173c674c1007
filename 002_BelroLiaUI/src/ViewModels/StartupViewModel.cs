/*
 * Picks and hosts the startup screen for the connected device type. The constructor stores the
 * serial link and port, subscribes to port-selection events, then builds either the UV or the DW
 * startup view model and exposes it through ViewModel for the view to show. The child gets the
 * same services, serial link and port number. Dispose removes the subscription and disposes
 * whichever child was built.
 */
namespace BelroLia.UI.ViewModels
{
    using BelroLia.UI.Communications.Serial.UsbSerial;
    using BelroLia.UI.DataServices;
    using BelroLia.UI.Event;
    using BelroLia.UI.Views.Services;
    using Prism.Events;
    using System;

    public class StartupViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        /// Serial link that this class only hands on to the child startup view model.
        /// </summary>
        private readonly UsbSerialComms _usbSerialComms;
        private UV_StartupViewModel _uvStartupViewModel;
        private DW_StartupViewModel _dwStartupViewModel;
        private BaseViewModel _viewModel;
        private string _currentView;

        public string PortNumber { get; private set; }

        /// <summary>
        /// The setter raises change notification first. Then, for non-null values, it stores in
        /// _currentView what EndOfString takes from the child's ToString text at ".".
        /// </summary>
        public BaseViewModel ViewModel
        {
            get { return _viewModel; }
            set
            {
                _viewModel = value;
                OnPropertyChanged("ViewModel");
                if (_viewModel != null)
                {
                    _currentView = UtilityFunctions.Utilities.EndOfString(_viewModel.ToString(), ".");
                }
            }
        }

        public StartupViewModel(IDeviceDataService deviceDataService,
                                ISerialCommsDataService serialCommsDataService,
                                IMessageDialogService messageDialogService,
                                IEventAggregator eventAggregator,
                                UsbSerialComms serialPort,
                                string portNumber) :
                                base(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator)
        {
            _usbSerialComms = serialPort;
            PortNumber = portNumber;

            _eventAggregator.GetEvent<PortSelectedEvent>().Subscribe(OnSelectedPortChange);

            ShowSelectedDeviceStartupView();
        }

        private void ShowSelectedDeviceStartupView()
        {
            // Only the two device names below build a child. Any other value leaves ViewModel null
            // and both child fields unset, so Dispose then disposes nothing.
            switch (_deviceDataService.GetDeviceName())
            {
                case DeviceName.Unit_Vent:
                    {
                        _uvStartupViewModel = new UV_StartupViewModel(_deviceDataService, _commsDataService, _messageDialogService, _eventAggregator, _usbSerialComms, PortNumber);
                        ViewModel = _uvStartupViewModel;
                    }
                    break;

                case DeviceName.DOAS_WSHP:
                    {
                        _dwStartupViewModel = new DW_StartupViewModel(_deviceDataService, _commsDataService, _messageDialogService, _eventAggregator, _usbSerialComms, PortNumber);
                        ViewModel = _dwStartupViewModel;
                    }
                    break;
            }
        }

        /// <summary>
        /// Keeps this instance's PortNumber in step with the port chosen elsewhere. The child built
        /// in the constructor was handed the value that was current at that time.
        /// </summary>
        private void OnSelectedPortChange(PortSelectedEventArgs obj)
        {
            PortNumber = obj.PortNumber;
        }

        public void Dispose()
        {
            _eventAggregator.GetEvent<PortSelectedEvent>().Unsubscribe(OnSelectedPortChange);

            // The constructor builds at most one child, so at most one of these fields is
            // non-null.
            if (_uvStartupViewModel != null)
            {
                _uvStartupViewModel.Dispose();
            }
            else if (_dwStartupViewModel != null)
            {
                _dwStartupViewModel.Dispose();
            }
        }
    }
}
