/*
 * Shows the application's collected log entries, each with a level icon, and hosts a status
 * dashboard for the connected device. The constructor copies Utilities.LogList into an observable
 * collection and picks an icon for each entry. It then subscribes to disconnect, port-selection
 * and sign-out events and builds the dashboard view model that matches the device type. A 2-second
 * DispatcherTimer is created here and stopped on disconnect or dispose.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using BelroLia.Model.DataObjects;
using BelroLia.UI.Communications.Serial.UsbSerial;
using BelroLia.UI.DataServices;
using BelroLia.UI.Event;
using BelroLia.UI.UtilityFunctions;
using BelroLia.UI.Views.Services;
using Prism.Commands;
using Prism.Events;

namespace BelroLia.UI.ViewModels
{
    public class LogViewModel : BaseViewModel, IDisposable
    {
        private ObservableCollection<LogObj> _logList = new ObservableCollection<LogObj>();
        private UsbSerialComms _usbSerialComms;
        private DispatcherTimer pollingTimer;
        public ICommand BackToHome { get; private set; }
        public string PortNumber { get; set; }

        /// <summary>
        /// Set once in the constructor from the device name, and given the same services, port and
        /// serial connection as this screen.
        /// </summary>
        public BaseViewModel Dashboard { get; } //holds the value of the current device dashboard
        /// <summary>
        /// Gets or sets the observable list of LogObjects shown on the log screen.
        /// </summary>
        public ObservableCollection<LogObj> LogList
        {
            get => _logList;
            set
            {
                _logList = value;
                OnPropertyChanged("LogList");
            }
        }

        public LogViewModel(IDeviceDataService deviceDataService,
            ISerialCommsDataService serialCommsDataService,
            IMessageDialogService messageDialogService,
            IEventAggregator eventAggregator,
            UsbSerialComms serialPort,
            string portNumber) : base(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator)
        {
            BackToHome = new DelegateCommand(ExecuteBackToHome);
            _usbSerialComms = serialPort;
            PortNumber = portNumber;
            Utilities.CurrentScreen = GetType().Name;

            createLogList();
            _eventAggregator.GetEvent<DisconnectEvent>().Subscribe(OnDisconnect);
            _eventAggregator.GetEvent<PortSelectedEvent>().Subscribe(OnSelectedPortChanged);
            _eventAggregator.GetEvent<SignOutEvent>().Subscribe(OnSignOut); //subscribe to the SignOutEvent event
            // DOAS_WSHP devices get DW_StatusViewModel; every other device name gets
            // UV_StatusViewModel.
            if (_deviceDataService.GetDeviceName() == DeviceName.DOAS_WSHP)
            {
                Dashboard = new DW_StatusViewModel(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator, serialPort, portNumber);
            }
            else
            {
                Dashboard = new UV_StatusViewModel(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator, serialPort, portNumber);
            }
            pollingTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(2000) // 2 seconds
            };
        }

        /// <summary>
        /// Creates a list of log objects to be displayed in the log screen
        /// </summary>
        private void createLogList()
        {
            foreach (LogObj log in Utilities.LogList)
            {
                if (log.StatusIcon=="Error")
                {
                    log.Level = new BitmapImage(new System.Uri("pack://application:,,,/Images/Icons/ErrorIcon.png"));
                }
                else if (log.StatusIcon == "Warning") {
                    log.Level = new BitmapImage(new System.Uri("pack://application:,,,/Images/Icons/WarningIcon.png"));
                } else
                {
                    log.Level = new BitmapImage(new System.Uri("pack://application:,,,/Images/Icons/InfoIcon.png"));
                }
                
                _logList.Add(log); //add the LogObj to the observable list
            }
            LogList = _logList; //set the observable list to the LogList property
        }

        /// <summary>
        /// The null check covers a timer that was never created; then the port subscription and the
        /// analog value subscriptions are dropped.
        /// </summary>
        public void Dispose()
        {
            if(pollingTimer != null)
                pollingTimer.Stop();
            _eventAggregator.GetEvent<PortSelectedEvent>().Unsubscribe(OnSelectedPortChanged);
            UnsubscribeValueChanged(_analogObjList, null, null);
        }
        /// <summary>
        /// Updates the PortNumber when a new port is selected.
        /// </summary>
        private void OnSelectedPortChanged(PortSelectedEventArgs obj)
        {
            PortNumber = obj.PortNumber;
        }
        private void ExecuteBackToHome()
        {
            _eventAggregator.GetEvent<ChangeToolsView>().Publish(new ChangeToolsViewArgs { ViewModelName = ToolMenu.Home.ToString() });
        }

        /// <summary>
        /// Stops the polling timer.
        /// </summary>
        private void OnDisconnect()
        {
            // The null-conditional call skips the stop when no timer exists.
            pollingTimer?.Stop();
        }

    }
}
