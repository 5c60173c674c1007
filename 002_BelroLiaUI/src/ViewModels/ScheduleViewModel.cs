/*
 * Hosts the scheduling and holiday screens and shows one of them at a time through ViewModel,
 * while ScheduleNav supplies the buttons that switch between them. A switch arrives as a
 * ChangeScheduleView event; the handler disposes the child being left and creates the requested
 * one, so at most one child exists at a time. A newly selected port is stored and passed to the
 * next child that is built. Dispose unsubscribes and disposes whichever child is alive.
 */
using System;
using BelroLia.UI.Communications.Serial.UsbSerial;
using BelroLia.UI.DataServices;
using BelroLia.UI.Event;
using BelroLia.UI.Views.Services;
using Prism.Events;

namespace BelroLia.UI.ViewModels
{
    public class ScheduleViewModel : BaseViewModel, IDisposable
    {
        private readonly UsbSerialComms _usbSerialComms;
        /// <summary>
        /// The child currently bound to the view; it is replaced only when a new child is created.
        /// </summary>
        private BaseViewModel _viewModel;
        private SchedulingViewModel _schedulingViewModel;
        private HolidayViewModel _holidayViewModel;

        #region Properties
        /// <summary>
        /// gets property of type <paramref name="IScheduleNavViewModel"/>
        /// </summary>
        public IScheduleNavViewModel ScheduleNav { get; }
        public BaseViewModel ViewModel
        {
            get => _viewModel;
            set
            {
                _viewModel = value;
                OnPropertyChanged("ViewModel");
            }
        }
        /// <summary>
        /// gets the PortNumber property
        /// </summary>
        public string PortNumber { get; set; }

        #endregion

        public ScheduleViewModel(IDeviceDataService deviceDataService,
            ISerialCommsDataService serialCommsDataService,
            IMessageDialogService messageDialogService,
            IEventAggregator eventAggregator,
            UsbSerialComms serialPort,
            string portNumber) : base(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator)
        {
            _usbSerialComms = serialPort;
            PortNumber = portNumber;
            _eventAggregator.GetEvent<ChangeScheduleView>().Subscribe(OnChangeView);
            _eventAggregator.GetEvent<PortSelectedEvent>().Subscribe(OnSelectedPortChange);
            // The scheduling screen is built first so a child is shown before any navigation,
            // which matches ScheduleNav's initial CurrentView.
            _schedulingViewModel = new SchedulingViewModel(_deviceDataService, _commsDataService, _messageDialogService, _eventAggregator, _usbSerialComms, PortNumber);
            ViewModel = _schedulingViewModel;
            ScheduleNav = new ScheduleNavViewModel(_deviceDataService, _commsDataService, _messageDialogService, _eventAggregator);
        }


        #region Event Handlers
        /// <summary>
        /// Updates the <paramref name="PortNumber"/> when a new port is selected from the PortSelectionViewModel
        /// </summary>
        /// <param name="obj"></param>
        private void OnSelectedPortChange(PortSelectedEventArgs obj)
        {
            // The live child is not updated here; the new value is passed only to children created
            // afterwards.
            PortNumber = obj.PortNumber;
        }

        /// <summary>
        /// On View Change the <paramref name="ViewModel"/> is updated to reflect the new view
        /// </summary>
        /// <param name="args"></param>
        private void OnChangeView(ChangeScheduleViewArgs args)
        {

            // A name that matches no case is ignored. Requesting the screen already shown disposes
            // and creates nothing, so ViewModel keeps the same instance. For example, choosing the
            // holiday screen while scheduling is shown disposes and clears the scheduling child,
            // then builds the holiday child with the current PortNumber and binds it.
            switch (args.ViewModelName)
            {
                case "SchedulingViewModel":
                    if (_holidayViewModel != null)
                    {
                        _holidayViewModel.Dispose();
                        _holidayViewModel = null;
                    }
                    if (_schedulingViewModel == null)
                    {
                        _schedulingViewModel = new SchedulingViewModel(_deviceDataService, _commsDataService, _messageDialogService, _eventAggregator, _usbSerialComms, PortNumber);
                        ViewModel = _schedulingViewModel;
                    }

                    break;
                case "HolidayViewModel":
                    if (_schedulingViewModel != null)
                    {
                        _schedulingViewModel.Dispose();
                        _schedulingViewModel = null;
                    }
                    if (_holidayViewModel == null)
                    {
                        _holidayViewModel = new HolidayViewModel(_deviceDataService, _commsDataService, _messageDialogService, _eventAggregator, _usbSerialComms, PortNumber);
                        ViewModel = _holidayViewModel;
                    }

                    break;
            }
        }
        #endregion

        /// <summary>
        /// Unsubscribes all events
        /// </summary>
        public void Dispose()
        {
            // Events are dropped first, so a navigation event cannot rebuild a child while the
            // children are being disposed.
            _eventAggregator.GetEvent<ChangeScheduleView>().Unsubscribe(OnChangeView);
            _eventAggregator.GetEvent<PortSelectedEvent>().Unsubscribe(OnSelectedPortChange);
            if (_holidayViewModel != null)
            {
                _holidayViewModel.Dispose();
                _holidayViewModel = null;
            }
            if (_schedulingViewModel != null)
            {
                _schedulingViewModel.Dispose();
                _schedulingViewModel = null;
            }
        }
    }

}
