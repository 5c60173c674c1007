/*
 * Backs the unit status navigation bar. Each of the four open commands publishes a ChangeUnitView
 * event naming a target view model and the current device type. It then records that name in
 * CurrentView so the bar can mark the active page. The constructor wires the commands and, from
 * showAlarms, starts on either the alarms or the info page. Subscribers receive these names as
 * plain strings.
 */
namespace BelroLia.UI.ViewModels
{
    using BelroLia.UI.DataServices;
    using BelroLia.UI.Event;
    using BelroLia.UI.Views.Services;
    using Prism.Commands;
    using Prism.Events;
    using System.Windows.Input;

    public class StatusNavViewModel : BaseViewModel, IStatusNavViewModel
    {
        private string _currentView;

        /// <summary>
        /// Holds the name of the page last opened from this bar. The setter raises change
        /// notification on each assignment, even when the value is unchanged.
        /// </summary>
        public string CurrentView
        {
            get { return _currentView; }
            set
            {
                _currentView = value;
                OnPropertyChanged("CurrentView");
            }
        }

        public ICommand OpenInfoView { get; private set; }
        public ICommand OpenSetpointsView { get; private set; }
        public ICommand OpenAlarmsView { get; private set; }
        public ICommand OpenNetworkView { get; private set; }
        public ICommand EStop { get; private set; }

        public StatusNavViewModel(IDeviceDataService deviceDataService,
                                  ISerialCommsDataService serialCommsDataService,
                                  IMessageDialogService messageDialogService,
                                  IEventAggregator eventAggregator,
                                  bool showAlarms) : 
                                  base(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator)
        {
            OpenInfoView = new DelegateCommand(OnOpenInfoView);
            OpenSetpointsView = new DelegateCommand(OnOpenSetpointsView);
            OpenAlarmsView = new DelegateCommand(OnOpenAlarmsView);
            OpenNetworkView = new DelegateCommand(OnOpenNetworkView);
            
            // Only sets the highlighted name; no ChangeUnitView event is published at
            // construction.
            CurrentView = showAlarms ? "AlarmsViewModel" : "InfoViewModel";
        }

        private void OnOpenInfoView()
        {
            // The event is published before CurrentView changes, so subscribers handle the switch
            // while the bar still shows the previous page. DeviceType is the enum name returned by
            // GetDeviceName, for example "Unit_Vent".
            _eventAggregator.GetEvent<ChangeUnitView>().Publish(new ChangeUnitViewArgs()
            {
                ViewModelName = "InfoViewModel",
                DeviceType = _deviceDataService.GetDeviceName().ToString()
            });

            CurrentView = "InfoViewModel";
        }

        private void OnOpenSetpointsView()
        {
            _eventAggregator.GetEvent<ChangeUnitView>().Publish(new ChangeUnitViewArgs()
            {
                ViewModelName = "SetpointsViewModel",
                DeviceType = _deviceDataService.GetDeviceName().ToString()
            });

            CurrentView = "SetpointsViewModel";
        }

        private void OnOpenAlarmsView()
        {
            _eventAggregator.GetEvent<ChangeUnitView>().Publish(new ChangeUnitViewArgs()
            {
                ViewModelName = "AlarmsViewModel",
                DeviceType = _deviceDataService.GetDeviceName().ToString()
            });

            CurrentView = "AlarmsViewModel";
        }

        private void OnOpenNetworkView()
        {
            _eventAggregator.GetEvent<ChangeUnitView>().Publish(new ChangeUnitViewArgs()
            {
                ViewModelName = "NetworkViewModel",
                DeviceType = _deviceDataService.GetDeviceName().ToString()
            });

            CurrentView = "NetworkViewModel";
        }
    }
}
