/*
 * Picks a configuration child view model from the device name when constructed and exposes it
 * through the notifying ViewModel property. It keeps PortNumber in step with PortSelectedEvent
 * until Dispose, which unsubscribes and disposes whichever child was created.
 */
using System;
using BelroLia.UI.Communications.Serial.UsbSerial;
using BelroLia.UI.DataServices;
using Prism.Events;
using BelroLia.UI.Views.Services;
using BelroLia.UI.UtilityFunctions;
using BelroLia.UI.Event;

namespace BelroLia.UI.ViewModels
{
    public class ConfigViewModel : BaseViewModel, IDisposable
    {
        private readonly UsbSerialComms _usbSerialComms;
        private UV_ConfigurationViewModel _uvConfigViewModel;
        private DW_ConfigurationViewModel _dwConfigViewModel;
        public string PortNumber { get; private set; }

        private BaseViewModel _viewModel;
        public BaseViewModel ViewModel
        {
            get { return _viewModel; }
            set
            {
                _viewModel = value;
                OnPropertyChanged("ViewModel");
                // When null is assigned, the property still raises its notification, but
                // _currentView keeps its earlier value.
                if (_viewModel  != null)
                {
                    // _currentView is taken from the view model's ToString text, processed by
                    // Utilities.EndOfString with "." as the separator.
                    _currentView = Utilities.EndOfString(_viewModel.ToString(), $".");
                }
            }
        }

        private string _currentView;

        public ConfigViewModel(IDeviceDataService deviceDataService, ISerialCommsDataService serialCommsDataService,
            IMessageDialogService messageDialogService, IEventAggregator eventAggregator,
            UsbSerialComms serialPort, string portNumber)
            : base(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator)
        {
            _usbSerialComms = serialPort;
            PortNumber = portNumber;
            // Dispose removes this subscription.
            _eventAggregator.GetEvent<PortSelectedEvent>().Subscribe(OnSelectedPortChange);

            ShowSelectedDeviceConfigView();
        }

        private void ShowSelectedDeviceConfigView()
        {
            // A device name other than these two creates no child, and ViewModel stays null.
            switch (_deviceDataService.GetDeviceName())

            {
                case DeviceName.Unit_Vent:
                    // The child receives the port number current at this moment.
                    _uvConfigViewModel = new UV_ConfigurationViewModel(_deviceDataService, _commsDataService, _messageDialogService, _eventAggregator, _usbSerialComms, PortNumber);
                    ViewModel = _uvConfigViewModel;
                    break;
                case DeviceName.DOAS_WSHP:
                    _dwConfigViewModel = new DW_ConfigurationViewModel(_deviceDataService, _commsDataService, _messageDialogService, _eventAggregator, _usbSerialComms, PortNumber);
                    ViewModel = _dwConfigViewModel;
                    break;
            }
        }

        private void OnSelectedPortChange(PortSelectedEventArgs obj)
        {
            // Only this property is updated, so a child that was already built keeps the port
            // number it was given.
            PortNumber = obj.PortNumber;
        }

        public void Dispose()
        {
            _eventAggregator.GetEvent<PortSelectedEvent>().Unsubscribe(OnSelectedPortChange);
            // At most one child exists, so each is checked for null. Setting it to null afterwards
            // makes a repeated Dispose skip it.
            if (_uvConfigViewModel != null)
            {
                _uvConfigViewModel.Dispose();
                _uvConfigViewModel = null;
            }
            if (_dwConfigViewModel != null)
            {
                _dwConfigViewModel.Dispose();
                _dwConfigViewModel = null;
            }
        }
    }
}
