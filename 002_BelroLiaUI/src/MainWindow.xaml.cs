using BelroLia.UI.ViewModels;
using System;
using System.Windows;
using System.Windows.Media;

namespace BelroLia.UI
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The one main window, set before its view model first asks for it.
        /// </summary>
        public static MainWindow Instance { get; private set; }

        private readonly MainViewModel _viewModel;

        public MainWindow(MainViewModel viewModel)
        {
            Instance = this;
            InitializeComponent();
            _viewModel = viewModel;
            DataContext = viewModel;
            // LineVoltage is also cleared off the UI thread when the connection is lost.
            viewModel.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(MainViewModel.LineVoltage) || e.PropertyName == nameof(MainViewModel.ConnectBtnState))
                {
                    Dispatcher.BeginInvoke(new Action(visibleNotificationVoltage));
                }
            };
        }

        /// <summary>
        /// Shows the line voltage among the notifications while a unit with that point is connected.
        /// </summary>
        public void visibleNotificationVoltage()
        {
            bool show = _viewModel != null && _viewModel.ConnectBtnState == 2 && _viewModel.LineVoltage != null && _viewModel.LineVoltage.Visibility;
            popVoltage.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            popNotificationVisibility();
        }

        /// <summary>
        /// Marks the notification button as having something to show.
        /// </summary>
        public void changeIconNotificationActive()
        {
            notificationButton.Foreground = Brushes.Orange;
        }

        public void changeIconNotificationDesactived()
        {
            notificationButton.Foreground = Brushes.Gray;
        }

        /// <summary>
        /// Shows "No notifications." in the popup while no entry is visible.
        /// </summary>
        public void popNotificationVisibility()
        {
            bool any = popVoltage.Visibility == Visibility.Visible || popPISettings.Visibility == Visibility.Visible;
            popNone.Visibility = any ? Visibility.Collapsed : Visibility.Visible;
        }

        private void notificationButton_Click(object sender, RoutedEventArgs e)
        {
            ModalPopupNotification.IsOpen = !ModalPopupNotification.IsOpen;
        }
    }
}
