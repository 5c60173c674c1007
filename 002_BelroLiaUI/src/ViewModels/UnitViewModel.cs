/*
 * Hosts one child page view model at a time for a connected unit and swaps it when a
 * ChangeUnitView event asks for another page. The constructor subscribes to two Prism events and
 * then picks the first page: alarms when showAlarms is true, otherwise the info page for the
 * device type that the device data service reports. OnChangeView disposes the page being left,
 * creates the requested page if its field is null and publishes it through ViewModel.
 * PortSelectedEvent only updates PortNumber, which pages built later receive. Each page lives in
 * its own field that is null while the page is not alive, and Dispose unsubscribes and disposes
 * every page still held.
 */
using BelroLia.UI.Communications.Serial.UsbSerial;
using BelroLia.UI.DataServices;
using BelroLia.UI.Event;
using BelroLia.UI.Views.Services;
using Prism.Events;
using System;

namespace BelroLia.UI.ViewModels
{
    /// <summary>
    /// Every page created here gets the same four services plus the same UsbSerialComms instance
    /// and the current PortNumber, so all pages share one serial connection with this object.
    /// </summary>
    public class UnitViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        /// Serial connection handed unchanged to each page constructor; this class only passes it
        /// on and never calls it.
        /// </summary>
        private readonly UsbSerialComms _usbSerialComms;
        /// <summary>
        /// Backing field for ViewModel; it stays null when showAlarms is false and the device name
        /// matches neither handled case.
        /// </summary>
        private BaseViewModel _viewModel;
        /// <summary>
        /// Page fields: each is non-null only while that page is alive, and OnChangeView relies on
        /// null to decide whether a page must be disposed or created. The UV_ pair is used only for
        /// Unit_Vent and the DW_ pair only for DOAS_WSHP.
        /// </summary>
        private UV_InfoViewModel _uvInfoViewModel;
        private UV_SetpointsViewModel _uvSetpointsViewModel;
        private DW_InfoViewModel _dwInfoViewModel;
        private DW_SetpointsViewModel _dwSetpointsViewModel;
        private AlarmsViewModel _alarmsViewModel;
        private NetworkViewModel _networkViewModel;

        /// <summary>
        /// Built once in the constructor after the first page; page switches never replace it.
        /// </summary>
        public IStatusNavViewModel StatusNav { get; }
        public BaseViewModel ViewModel
        {
            get { return _viewModel; }
            // Raises the change notification on every assignment, even when the same instance is
            // assigned again.
            set
            {
                _viewModel = value;
                OnPropertyChanged(nameof(ViewModel));
            }
        }
        /// <summary>
        /// Passed to each page as it is constructed; pages already alive were given the earlier
        /// value as a constructor argument.
        /// </summary>
        public string PortNumber { get; set; }

        /// <summary>
        /// PortNumber must be assigned before ShowSelectedDeviceView runs, because the first page
        /// is built from it.
        /// </summary>
        public UnitViewModel(
            IDeviceDataService deviceDataService,
            ISerialCommsDataService serialCommsDataService,
            IMessageDialogService messageDialogService,
            IEventAggregator eventAggregator,
            UsbSerialComms serialPort,
            string portNumber,
            bool showAlarms) : base(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator)
        {
            _usbSerialComms = serialPort;
            PortNumber = portNumber;

            // Both subscriptions are removed again in Dispose.
            _eventAggregator.GetEvent<ChangeUnitView>().Subscribe(OnChangeView);
            _eventAggregator.GetEvent<PortSelectedEvent>().Subscribe(OnSelectedPortChange);

            // With showAlarms true the device type is not consulted for the first page.
            ShowSelectedDeviceView(showAlarms);

            // StatusNav is created after the page and receives the same showAlarms flag, but not
            // the serial connection or the port.
            StatusNav = new StatusNavViewModel(_deviceDataService, _commsDataService, 
                _messageDialogService, _eventAggregator, showAlarms);
        }

        /// <summary>
        /// Show the correct DeviceView when we are at the mainMenu
        /// </summary>
        private void ShowSelectedDeviceView(bool showAlarms)
        {
            // Only one page is created here, so every other page field stays null, which
            // OnChangeView later reads as not alive.
            if (showAlarms)
            {
                _alarmsViewModel = new AlarmsViewModel(_deviceDataService, 
                                                      _commsDataService, 
                                                      _messageDialogService, 
                                                      _eventAggregator, 
                                                      _usbSerialComms, 
                                                      PortNumber);
                ViewModel = _alarmsViewModel;
            }
            else
            {
                // A device name other than the two handled creates no page and leaves ViewModel
                // unassigned.
                switch (_deviceDataService.GetDeviceName())
                {
                    case DeviceName.Unit_Vent:
                        _uvInfoViewModel = new UV_InfoViewModel(_deviceDataService, 
                                                               _commsDataService, 
                                                               _messageDialogService, 
                                                               _eventAggregator, 
                                                               _usbSerialComms, 
                                                               PortNumber);
                        ViewModel = _uvInfoViewModel;
                        break;
                    case DeviceName.DOAS_WSHP:
                        _dwInfoViewModel = new DW_InfoViewModel(_deviceDataService, 
                                                               _commsDataService, 
                                                               _messageDialogService, 
                                                               _eventAggregator, 
                                                               _usbSerialComms, 
                                                               PortNumber);
                        ViewModel = _dwInfoViewModel;
                        break;
                }
            }
        }

        private void OnSelectedPortChange(PortSelectedEventArgs obj)
        {
            // Only the stored value changes; the current page is not rebuilt.
            PortNumber = obj.PortNumber;
        }

        /// <summary>
        /// Each case follows the same order: dispose the pages being left, then create the
        /// requested page only if its field is null and make it current. If the requested page is
        /// already alive, nothing is recreated and ViewModel is not reassigned. For example, moving
        /// from UV info to setpoints disposes _uvInfoViewModel, builds UV_SetpointsViewModel with
        /// the current PortNumber and assigns it to ViewModel.
        /// </summary>
        private void OnChangeView(ChangeUnitViewArgs args)
        {
            // Info and setpoints are matched by literal strings, while alarms and network use
            // nameof, which yields the plain class names "AlarmsViewModel" and "NetworkViewModel".
            // Any other name reaches default and changes nothing.
            switch (args.ViewModelName)
            {
                case "InfoViewModel":
                    // Alarms is checked first, and network is disposed only when alarms is already
                    // null. The two are never alive together, because the alarms case disposes
                    // network and the network case disposes alarms.
                    if (_alarmsViewModel != null)
                    {
                        _alarmsViewModel.Dispose();
                        _alarmsViewModel = null;
                    }
                    else if(_networkViewModel != null)
                    {
                        _networkViewModel.Dispose();
                        _networkViewModel = null;
                    }
                    // GetDeviceName is called at each request rather than cached, so the page pair
                    // that is chosen follows what the service reports at that moment.
                    if (_deviceDataService.GetDeviceName() == DeviceName.Unit_Vent)
                    {
                        // The info and setpoints pages of one device replace each other, so
                        // setpoints is disposed before info is built.
                        if(_uvSetpointsViewModel != null)
                        {
                            _uvSetpointsViewModel.Dispose();
                            _uvSetpointsViewModel = null;
                        }
                        // The null check keeps an info page that is already alive, so repeating
                        // the request does not rebuild it.
                        if (_uvInfoViewModel == null)
                        {
                            _uvInfoViewModel = new UV_InfoViewModel(_deviceDataService,
                                                       _commsDataService,
                                                       _messageDialogService,
                                                       _eventAggregator,
                                                       _usbSerialComms,
                                                       PortNumber);
                            ViewModel = _uvInfoViewModel;
                        }                      
                    }
                    else if (_deviceDataService.GetDeviceName() == DeviceName.DOAS_WSHP)
                    {
                        if (_dwSetpointsViewModel != null)
                        {
                            _dwSetpointsViewModel.Dispose();
                            _dwSetpointsViewModel = null;
                        }
                        if (_dwInfoViewModel == null)
                        {
                            _dwInfoViewModel = new DW_InfoViewModel(_deviceDataService,
                                                            _commsDataService,
                                                            _messageDialogService,
                                                            _eventAggregator,
                                                            _usbSerialComms,
                                                            PortNumber);
                            ViewModel = _dwInfoViewModel;
                        }                       
                    }
                    break;
                case "SetpointsViewModel":
                    // Same cleanup as the info case: alarms is checked before network, and at most
                    // one of them is alive.
                    if (_alarmsViewModel != null)
                    {
                        _alarmsViewModel.Dispose();
                        _alarmsViewModel = null;
                    }
                    else if (_networkViewModel != null)
                    {
                        _networkViewModel.Dispose();
                        _networkViewModel = null;
                    }
                    // Same device split as the info case, with the roles of info and setpoints
                    // swapped.
                    if (_deviceDataService.GetDeviceName() == DeviceName.Unit_Vent)
                    {
                        if(_uvInfoViewModel != null)
                        {
                            _uvInfoViewModel.Dispose();
                            _uvInfoViewModel = null;
                        }
                        // Built with the PortNumber current at this request, which may differ from
                        // the one the disposed info page received.
                        if (_uvSetpointsViewModel == null)
                        {
                            _uvSetpointsViewModel = new UV_SetpointsViewModel(_deviceDataService,
                                                       _commsDataService,
                                                       _messageDialogService,
                                                       _eventAggregator,
                                                       _usbSerialComms,
                                                       PortNumber);
                            ViewModel = _uvSetpointsViewModel;
                        }                      
                    }
                    else if (_deviceDataService.GetDeviceName() == DeviceName.DOAS_WSHP)
                    {
                        if(_dwInfoViewModel != null)
                        {
                            _dwInfoViewModel.Dispose();
                            _dwInfoViewModel = null;
                        }
                        if (_dwSetpointsViewModel == null)
                        {
                            _dwSetpointsViewModel = new DW_SetpointsViewModel(_deviceDataService,
                                                            _commsDataService,
                                                            _messageDialogService,
                                                            _eventAggregator,
                                                            _usbSerialComms,
                                                            PortNumber);
                            ViewModel = _dwSetpointsViewModel;
                        } 
                    }
                    break;
                case nameof(AlarmsViewModel):
                    // Network is the only non-device page that can be alive besides alarms, so it
                    // is disposed here.
                    if (_networkViewModel != null)
                    {
                        _networkViewModel.Dispose();
                        _networkViewModel = null;
                    }
                    if (_deviceDataService.GetDeviceName() == DeviceName.Unit_Vent)
                    {
                        // Info and setpoints are never alive together, because each of their cases
                        // disposes the other, so this else-if chain disposes whichever one is
                        // present.
                        if (_uvInfoViewModel != null)
                        {
                            _uvInfoViewModel.Dispose();
                            _uvInfoViewModel = null;
                        }
                        else if (_uvSetpointsViewModel != null)
                        {
                            _uvSetpointsViewModel.Dispose();
                            _uvSetpointsViewModel = null;
                        }
                    }
                    else if(_deviceDataService.GetDeviceName() == DeviceName.DOAS_WSHP)
                    {
                        if(_dwInfoViewModel != null)
                        {
                            _dwInfoViewModel.Dispose();
                            _dwInfoViewModel = null;
                        }
                        else if (_dwSetpointsViewModel != null)
                        {
                            _dwSetpointsViewModel.Dispose();
                            _dwSetpointsViewModel = null;
                        }
                    }
                    // An alarms page that is already alive is kept as it is and ViewModel is left
                    // unchanged.
                    if (_alarmsViewModel == null)
                    {
                        _alarmsViewModel = new AlarmsViewModel(_deviceDataService,
                                                      _commsDataService,
                                                      _messageDialogService,
                                                      _eventAggregator,
                                                      _usbSerialComms,
                                                      PortNumber);
                        ViewModel = _alarmsViewModel;
                    }
                    break;
                case nameof(NetworkViewModel):
                    // Mirror of the alarms case with the roles of alarms and network swapped.
                    if (_alarmsViewModel != null)
                    {
                        _alarmsViewModel.Dispose();
                        _alarmsViewModel = null;
                    }
                    // The device page is disposed the same way as in the alarms case, relying on
                    // info and setpoints never being alive together.
                    if (_deviceDataService.GetDeviceName() == DeviceName.Unit_Vent)
                    {
                        if (_uvInfoViewModel != null)
                        {
                            _uvInfoViewModel.Dispose();
                            _uvInfoViewModel = null;
                        }
                        else if (_uvSetpointsViewModel != null)
                        {
                            _uvSetpointsViewModel.Dispose();
                            _uvSetpointsViewModel = null;
                        }
                    }
                    else if (_deviceDataService.GetDeviceName() == DeviceName.DOAS_WSHP)
                    {
                        if (_dwInfoViewModel != null)
                        {
                            _dwInfoViewModel.Dispose();
                            _dwInfoViewModel = null;
                        }
                        else if (_dwSetpointsViewModel != null)
                        {
                            _dwSetpointsViewModel.Dispose();
                            _dwSetpointsViewModel = null;
                        }
                    }
                    // Built with the PortNumber current at this request.
                    if (_networkViewModel == null)
                    {
                        _networkViewModel = new NetworkViewModel(_deviceDataService,
                                                                 _commsDataService,
                                                                 _messageDialogService,
                                                                 _eventAggregator,
                                                                 _usbSerialComms,
                                                                 PortNumber);
                        ViewModel = _networkViewModel;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Unsubscribing first stops further ChangeUnitView and PortSelectedEvent deliveries to
        /// this instance before the pages are torn down. Unlike the else-if chains in OnChangeView,
        /// each page field is checked on its own, so any page still alive is disposed. A second
        /// call finds every field null and only repeats the unsubscribes.
        /// </summary>
        public void Dispose()
        {
            _eventAggregator.GetEvent<ChangeUnitView>().Unsubscribe(OnChangeView);
            _eventAggregator.GetEvent<PortSelectedEvent>().Unsubscribe(OnSelectedPortChange);

            if(_alarmsViewModel != null)
            {
                _alarmsViewModel.Dispose();
                _alarmsViewModel = null;
            }
            if(_networkViewModel != null)
            {
                _networkViewModel.Dispose();
                _networkViewModel = null;
            }
            if(_uvInfoViewModel != null)
            {
                _uvInfoViewModel.Dispose();
                _uvInfoViewModel = null;
            }
            if(_uvSetpointsViewModel != null)
            {
                _uvSetpointsViewModel.Dispose();
                _uvSetpointsViewModel = null;
            }
            if(_dwInfoViewModel != null)
            {
                _dwInfoViewModel.Dispose();
                _dwInfoViewModel = null;
            }
            if( _dwSetpointsViewModel != null )
            {
                _dwSetpointsViewModel.Dispose();
                _dwSetpointsViewModel = null;
            }
        }
    }
}
