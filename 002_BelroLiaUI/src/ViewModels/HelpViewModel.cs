/*
 * Keeps a bindable ConnectingToDevice flag in step with device connection events from the shared
 * event aggregator. A connecting event sets it true, and a verified device or a disconnect on
 * error sets it false. The constructor subscribes the three handlers and Dispose removes the same
 * ones.
 */
using BelroLia.UI.DataServices;
using BelroLia.UI.Event;
using BelroLia.UI.UtilityFunctions;
using BelroLia.UI.Views.Services;
using Prism.Commands;
using Prism.Events;
using System;

namespace BelroLia.UI.ViewModels
{
    public class HelpViewModel : BaseViewModel, IDisposable
    {
        #region Private memebers

        private bool _connectingToDevice;

        #endregion

        #region Public members

        /// <summary>
        /// The setter raises change notification on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public bool ConnectingToDevice
        {
            get { return _connectingToDevice; }
            set
            {
                _connectingToDevice = value;
                OnPropertyChanged(nameof(ConnectingToDevice));
            }
        }
        #endregion

        #region Constructor
        public HelpViewModel(IDeviceDataService deviceDataService,
            ISerialCommsDataService serialCommsDataService,
            IMessageDialogService messageDialogService, IEventAggregator eventAggregator) : base(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator)

        {
          
            // Stores this class's type name, "HelpViewModel", as the current screen in shared
            // utility state.
            Utilities.CurrentScreen = this.GetType().Name;
            _eventAggregator.GetEvent<ConnectingEvent>().Subscribe(ConnectingToUnit);
            _eventAggregator.GetEvent<DeviceVerified>().Subscribe(OnConnection);
            _eventAggregator.GetEvent<DisconnectOnError>().Subscribe(OnConnectionError);
        }

        private void OnConnectionError()
        {
            ConnectingToDevice = false;
        }

        /// <summary>
        /// The event arguments are ignored, so any verified device ends the connecting state.
        /// </summary>
        private void OnConnection(DeviceVerifiedEventArgs obj)
        {
            ConnectingToDevice = false;
        }

        private void ConnectingToUnit()
        {
            ConnectingToDevice = true;
        }

        #endregion

        #region Dispose
        /// <summary>
        /// Removes the handlers added in the constructor, so later events no longer change
        /// ConnectingToDevice.
        /// </summary>
        public void Dispose()
        {
            _eventAggregator.GetEvent<ConnectingEvent>().Unsubscribe(ConnectingToUnit);
            _eventAggregator.GetEvent<DeviceVerified>().Unsubscribe(OnConnection);
            _eventAggregator.GetEvent<DisconnectOnError>().Unsubscribe(OnConnectionError);
        }
        #endregion
    }
}
