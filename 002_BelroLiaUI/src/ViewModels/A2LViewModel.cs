/*
 * Builds the A2L refrigerant-sensing screen from three point labels and embeds a
 * UV_StatusViewModel dashboard. Reading is a loop driven by events. A first read starts at
 * construction when the device is connected and in the application state, or when DeviceVerified
 * arrives. This screen's ReadDone starts the one-second timer, and each tick stops it and reads
 * again. DisconnectEvent stops the timer. Dispose stops it, drops the four subscriptions and
 * disposes the dashboard, so call it when leaving the screen.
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
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;

namespace BelroLia.UI.ViewModels
{
    /// <summary>
    /// View model for the A2L tool: shows the unit ventilator's A2L refrigerant sensing points and
    /// reads them again every second while connected. Nothing here is written.
    /// </summary>
    public class A2LViewModel : BaseViewModel, IDisposable
    {
        private readonly UsbSerialComms _usbSerialComms;
        /// <summary>
        /// The addresses returned by CreatePointList, sent as one array on every read.
        /// </summary>
        private readonly List<int> _gidPoints;
        /// <summary>
        /// A DispatcherTimer, so ticks run on the UI thread. It is created stopped and only
        /// OnReadDone starts it.
        /// </summary>
        private readonly DispatcherTimer _pollingTimer;
        /// <summary>
        /// Backing field for isExpander1, so the first expander starts open.
        /// </summary>
        private bool _isExpanded1 = true;

        /// <summary>
        /// Point-table labels. A label missing from the loaded table leaves its property as a
        /// hidden placeholder.
        /// </summary>
        private readonly List<string> _points = new List<string>
        {
            "MBA2LNUMOFSENSORS",
            "MBA2LSTATUS",
            "MODBUSA2LALARMSTATUS"
        };

        public string PortNumber { get; set; }
        public IUV_StatusViewModel Dashboard { get; }
        public ICommand BackToHome { get; private set; }

        public AnalogObj NumberOfSensors { get; set; }
        public MultistateObj A2LStatus { get; set; }
        public MultistateObj A2LAlarmStatus { get; set; }

        /// <summary>
        /// Raises a change only when the value differs, so setting the current value notifies
        /// nothing.
        /// </summary>
        public bool isExpander1
        {
            get => _isExpanded1;
            set
            {
                if (_isExpanded1 != value)
                {
                    _isExpanded1 = value;
                    OnPropertyChanged(nameof(isExpander1));
                }
            }
        }

        public A2LViewModel(IDeviceDataService deviceDataService, ISerialCommsDataService serialCommsDataService,
            IMessageDialogService messageDialogService, IEventAggregator eventAggregator, UsbSerialComms serialPort, string portNumber)
            : base(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator)
        {
            BackToHome = new DelegateCommand(ExecuteBackToHome);
            _usbSerialComms = serialPort;
            PortNumber = portNumber;
            // Records this screen's type name, the same tag its reads carry.
            Utilities.CurrentScreen = GetType().Name;

            _eventAggregator.GetEvent<DeviceVerified>().Subscribe(OnConnected);
            _eventAggregator.GetEvent<PortSelectedEvent>().Subscribe(OnSelectedPortChanged);
            // Subscribed before the first read starts below, so the ReadDone for that read is not
            // missed.
            _eventAggregator.GetEvent<ReadDone>().Subscribe(OnReadDone);
            _eventAggregator.GetEvent<DisconnectEvent>().Subscribe(OnDisconnected);

            // _activePoints is passed by reference and comes back keyed by label. Its values, via
            // ToString, are the addresses passed to the device service.
            _gidPoints = CreatePointList(_points, ref _activePoints);
            // A missing label gives a hidden placeholder whose value reads "0".
            NumberOfSensors = _activePoints.ContainsKey("MBA2LNUMOFSENSORS") ? _deviceDataService.GetAnalogObj(_activePoints["MBA2LNUMOFSENSORS"].ToString()) : new AnalogObj { PresentValue = "0", Visibility = false };
            A2LStatus = GetMultistate("MBA2LSTATUS");
            A2LAlarmStatus = GetMultistate("MODBUSA2LALARMSTATUS");
            // Runs after GetMultistate has added the real multistate points, so the current user's
            // read/write and visibility rules reach them.
            SetObjectReadWriteVisibility(CurrentUser, _analogObjList, _multistateObjList);

            // The dashboard shares this screen's services, serial object and port.
            Dashboard = new UV_StatusViewModel(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator, serialPort, portNumber);

            _pollingTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(1000) };
            _pollingTimer.Tick += OnTimerTick;
            // Needs a selected port, a connected port and the application state. A state the
            // service cannot parse reads as None and skips this read.
            if (PortNumber != null && _commsDataService.IsConnected(PortNumber) && _deviceDataService.GetDeviceState() == DeviceState.Application)
            {
                // Runs on the thread pool so the constructor does not wait. The read is tagged
                // with this type's name, so the matching ReadDone starts the timer.
                Task.Run(() => _usbSerialComms.ReadNumericValueAsync(_gidPoints.ToArray(), false, GetType().Name));
            }
        }

        /// <summary>
        /// The table's point for the label, or a hidden placeholder when the table has none.
        /// </summary>
        private MultistateObj GetMultistate(string label)
        {
            if (!_activePoints.ContainsKey(label))
            {
                // The placeholder has one "---" state for a bound view to show, and it is hidden.
                return new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
            }
            MultistateObj point = _deviceDataService.GetMultistateObj(_activePoints[label].ToString());
            // Only real points join _multistateObjList, so placeholders are not part of the
            // user-based settings.
            _multistateObjList.Add(point);
            return point;
        }

        private async void OnTimerTick(object sender, EventArgs e)
        {
            // Stopped until this screen's ReadDone arrives, so reads never pile up.
            _pollingTimer.Stop();
            // If the port is gone, the timer stays stopped. The read in OnConnected later restarts
            // the loop through ReadDone.
            if (PortNumber != null && _commsDataService.IsConnected(PortNumber))
            {
                await _usbSerialComms.ReadNumericValueAsync(_gidPoints.ToArray(), false, GetType().Name);
            }
        }

        private void OnReadDone(ReadDoneEventArgs args)
        {
            // Three filters: the read must be tagged with this screen, must not be a read-back
            // after a write, and the port must still be connected. Status is not checked, so a
            // failed read also restarts polling.
            if (args.ViewModel == GetType().Name && !args.AfterWrite && _commsDataService.IsConnected(PortNumber))
            {
                _pollingTimer.Start();
            }
        }

        private async void OnConnected(DeviceVerifiedEventArgs args)
        {
            // Checks the verified port from the event, which may differ from PortNumber.
            if (_commsDataService.IsConnected(args.PortNumber))
            {
                await _usbSerialComms.ReadNumericValueAsync(_gidPoints.ToArray(), false, GetType().Name);
            }
        }

        private void OnSelectedPortChanged(PortSelectedEventArgs args)
        {
            // Takes the value even when it is null, in which case ticks start no read.
            PortNumber = args.PortNumber;
        }

        private void OnDisconnected()
        {
            _pollingTimer.Stop();
        }

        private void ExecuteBackToHome()
        {
            // Hands navigation to whichever subscriber shows the tools views.
            _eventAggregator.GetEvent<ChangeToolsView>().Publish(new ChangeToolsViewArgs { ViewModelName = ToolMenu.Home.ToString() });
        }

        public void Dispose()
        {
            // Stopped first so no tick starts a read during teardown.
            _pollingTimer.Stop();
            _eventAggregator.GetEvent<DeviceVerified>().Unsubscribe(OnConnected);
            _eventAggregator.GetEvent<PortSelectedEvent>().Unsubscribe(OnSelectedPortChanged);
            _eventAggregator.GetEvent<ReadDone>().Unsubscribe(OnReadDone);
            _eventAggregator.GetEvent<DisconnectEvent>().Unsubscribe(OnDisconnected);
            // The dashboard was created here, so it is disposed here.
            Dashboard.Dispose();
        }
    }
}
