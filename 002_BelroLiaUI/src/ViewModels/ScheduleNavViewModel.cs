/*
 * Drives the schedule area's two navigation buttons: each command publishes ChangeScheduleView
 * with a view model name and records that name in CurrentView for binding. It starts at
 * "SchedulingViewModel", which matches the child that ScheduleViewModel shows first. The published
 * names must match the cases in ScheduleViewModel.OnChangeView, or the event does nothing there.
 */
using System.Windows.Input;
using BelroLia.UI.DataServices;
using BelroLia.UI.Event;
using BelroLia.UI.Views.Services;
using Prism.Commands;
using Prism.Events;


namespace BelroLia.UI.ViewModels
{
    public class ScheduleNavViewModel : BaseViewModel, IScheduleNavViewModel
    {

        private string _currentView;

        #region Properties
        public string CurrentView
        {
            get => _currentView;
            set
            {
                // PropertyChanged is raised even when the same name is assigned again, such as
                // pressing the current view's button.
                _currentView = value;
                OnPropertyChanged("CurrentView");
            }
        }
        #endregion
        public ICommand OpenScheduleView { get; private set; }
        public ICommand OpenHolidayView { get; private set; }

        public ScheduleNavViewModel(IDeviceDataService deviceDataService,
            ISerialCommsDataService serialCommsDataService,
            IMessageDialogService messageDialogService,
            IEventAggregator eventAggregator) : base(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator)
        {

            OpenScheduleView = new DelegateCommand(OnOpenScheduleView);
            OpenHolidayView = new DelegateCommand(OnOpenHolidayView);
            CurrentView = "SchedulingViewModel";
        }

        private void OnOpenHolidayView()
        {
            _eventAggregator.GetEvent<ChangeScheduleView>().Publish(new ChangeScheduleViewArgs { ViewModelName = "HolidayViewModel" });
            CurrentView = "HolidayViewModel";

        }

        private void OnOpenScheduleView()
        {
            _eventAggregator.GetEvent<ChangeScheduleView>().Publish(new ChangeScheduleViewArgs { ViewModelName = "SchedulingViewModel" });
            CurrentView = "SchedulingViewModel";
        }



    }


}
