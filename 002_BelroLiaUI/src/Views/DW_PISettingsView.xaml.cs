/*
 * Code-behind for a settings view that does four things. It publishes whether the screen is
 * showing through a static string. It manages a pinnable side pane (layer1) that docks by adding a
 * shared-size column to layer0. It stripes the visible rows of eleven table stack panels and
 * restripes them whenever a row's visibility changes. It also caps border heights by how many
 * expanders are open in two stack panels. The constructor wires the events and applies the first
 * striping; Loaded then restores the pinned state from Utilities.NetworkSetpointsPinned and syncs
 * the MainWindow notification popup.
 */
using BelroLia.UI.UtilityFunctions;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BelroLia.UI.Views
{
    public partial class DW_PISettingsView : UserControl
    {
        #region Variables

        /// <summary>
        /// A single instance is added to and removed from layer0, so the Contains check in DockPane
        /// can recognise it; its SharedSizeGroup makes it size with other "column1" columns in the
        /// same shared-size scope.
        /// </summary>
        private ColumnDefinition column1CloneForLayer0;

        /// <summary>
        /// Static, so every instance of the view reads and writes the same value: "PI_Settings"
        /// while a view is visible, empty once it is hidden.
        /// </summary>
        public static string openScreen;

        #endregion

        #region "Properties"
        public string OpenScreen
        {
            get { return openScreen; }
            private set { openScreen = value; }
        }
        #endregion

        #region UI Functions
        public DW_PISettingsView()
        {
            InitializeComponent();
            this.IsVisibleChanged += DwPISettings_IsVisibleChanged;
            // Created once here so docking and undocking always act on the same ColumnDefinition
            // object.
            this.column1CloneForLayer0 = new ColumnDefinition { SharedSizeGroup = "column1" };
            this.Loaded += AfterLoaded;
            // The named table panels exist only after InitializeComponent, so the first striping
            // runs here; later visibility changes are handled by the subscriptions below.
            this.callAlternateBackground();

            this.SubscribeToVisibleChanged(tableStage1);
            this.SubscribeToVisibleChanged(tableStage2);
            this.SubscribeToVisibleChanged(tableStage3);
            this.SubscribeToVisibleChanged(tableStage4);
            this.SubscribeToVisibleChanged(tableStage5);
            this.SubscribeToVisibleChanged(tableStage6);
            this.SubscribeToVisibleChanged(tableStage7);
            this.SubscribeToVisibleChanged(tableStage8);
            this.SubscribeToVisibleChanged(tableHotGasReheatValve);
            this.SubscribeToVisibleChanged(tableBuildingStaticPressure);
            this.SubscribeToVisibleChanged(tableDuctStaticPressure);

        }

        /// <summary>
        /// Hiding the view clears OpenScreen, collapses the PI settings popup on MainWindow and
        /// resets the notification icon and popup.
        /// </summary>
        private void DwPISettings_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                OpenScreen = "PI_Settings";
            }
            else
            {
                OpenScreen = string.Empty;
                MainWindow.Instance.popPISettings.Visibility = Visibility.Collapsed;
                MainWindow.Instance.changeIconNotificationDesactived();
                MainWindow.Instance.popNotificationVisibility();
            }
        }
        /// <summary>
        /// If an earlier instance left the pane pinned, the pane is shown, moved to the end of
        /// parentGrid.Children and docked again. Moving it last puts it above its siblings in the
        /// grid's drawing order.
        /// </summary>
        private void AfterLoaded(object sender, EventArgs e)
        {
            if (Utilities.NetworkSetpointsPinned)
            {
                layer1.Visibility = Visibility.Visible;
                this.parentGrid.Children.Remove(layer1);
                this.parentGrid.Children.Add(layer1);
                DockPane(1);
            }

            if (MainWindow.Instance != null)
            {
                MainWindow.Instance.changeIconNotificationActive();
                // When the notification popup is open, it is toggled through
                // popNotificationVisibility and the PI settings popup is shown in its place.
                if (MainWindow.Instance.ModalPopupNotification.IsOpen)
                {
                    MainWindow.Instance.popNotificationVisibility();
                    MainWindow.Instance.popPISettings.Visibility = Visibility.Visible;
                    MainWindow.Instance.changeIconNotificationDesactived();
                }
            }

            stackpanelVisible();
        }


        #endregion

        #region Events

        /// <summary>
        /// A collapsed pane1Button means the pane is currently docked, so this click toggles
        /// between the docked and undocked states.
        /// </summary>
        public void pane1Pin_Click(object sender, RoutedEventArgs e)
        {
            if (pane1Button.Visibility == Visibility.Collapsed) { UndockPane(1); }
            else { DockPane(1); }
        }

        /// <summary>
        /// While undocked, hovering the button shows layer1 as an overlay; removing and re-adding
        /// it keeps it on top.
        /// </summary>
        public void pane1Button_MouseEnter(object sender, RoutedEventArgs e)
        {
            layer1.Visibility = Visibility.Visible;
            this.parentGrid.Children.Remove(layer1);
            this.parentGrid.Children.Add(layer1);
        }
        /// <summary>
        /// The overlay hides when the mouse enters the main layer, but only while undocked (button
        /// visible); a pinned pane stays put.
        /// </summary>
        public void layer0_MouseEnter(object sender, RoutedEventArgs e)
        {
            if (pane1Button.Visibility == Visibility.Visible)
            {
                layer1.Visibility = Visibility.Collapsed;
            }
        }



        #endregion

        #region Methods

        /// <summary>
        /// Only pane 1 is handled; any other number does nothing.
        /// </summary>
        public void DockPane(int paneNumber)
        {
            if (paneNumber == 1)
            {
                pane1Button.Visibility = Visibility.Collapsed;
                pane1PinImage.SetResourceReference(Image.SourceProperty, "Image.pinVertical");
                // The guard keeps a second docking call from adding the same column twice.
                if (!layer0.ColumnDefinitions.Contains(this.column1CloneForLayer0))
                    layer0.ColumnDefinitions.Add(this.column1CloneForLayer0);
                Utilities.NetworkSetpointsPinned = true;
            }
        }

        /// <summary>
        /// Reverses DockPane and clears the pinned flag, so the next Loaded will not re-dock.
        /// Removing a column that is not in the collection leaves layer0 unchanged.
        /// </summary>
        public void UndockPane(int paneNumber)
        {
            if (paneNumber == 1)
            {
                layer1.Visibility = Visibility.Collapsed;
                pane1Button.Visibility = Visibility.Visible;
                pane1PinImage.SetResourceReference(Image.SourceProperty, "Image.pinHorizontal");
                layer0.ColumnDefinitions.Remove(this.column1CloneForLayer0);
                Utilities.NetworkSetpointsPinned = false;
            }
        }
        #endregion

        #region Data Validation

        /// <summary>
        /// When neither of the first two panels is visible, stackpanel3 is centred with equal 510
        /// margins on both sides.
        /// </summary>
        private void stackpanelVisible()
        {
            if (stackpanel1.Visibility != Visibility.Visible && stackpanel2.Visibility != Visibility.Visible)
            {
                stackpanel3.HorizontalAlignment = HorizontalAlignment.Center;
                stackpanel3.Margin = new Thickness(510, 0, 510, 0);
            }
        }

        #endregion

        #region "Highlight background"
        /// <summary>
        /// The counter advances only on visible Grid children, so hidden rows do not break the
        /// alternation. With rows visible, hidden, visible, the first gets BackgroundTableOne and
        /// the third BackgroundTableTwo. Collapsed grids and non-grid children keep their
        /// background.
        /// </summary>
        private void alternateBackground(StackPanel panel)
        {
            int i = 0;

            foreach (UIElement element in panel.Children)
            {
                if (element is Grid grid && grid.Visibility == Visibility.Visible)
                {
                    if (i % 2 == 0)
                    {
                        grid.Background = (SolidColorBrush)Application.Current.Resources["Brush.BackgroundTableOne"];
                    }
                    else
                    {
                        grid.Background = (SolidColorBrush)Application.Current.Resources["Brush.BackgroundTableTwo"];
                    }
                    i++;
                }
            }
        }

        private void callAlternateBackground()
        {
            alternateBackground(tableStage1);
            alternateBackground(tableStage2);
            alternateBackground(tableStage3);
            alternateBackground(tableStage4);
            alternateBackground(tableStage5);
            alternateBackground(tableStage6);
            alternateBackground(tableStage7);
            alternateBackground(tableStage8);
            alternateBackground(tableHotGasReheatValve);
            alternateBackground(tableBuildingStaticPressure);
            alternateBackground(tableDuctStaticPressure);
        }

        /// <summary>
        /// Only the Grid children present at this call are subscribed; rows added later would not
        /// trigger restriping.
        /// </summary>
        private void SubscribeToVisibleChanged(StackPanel panel)
        {
            foreach (UIElement element in panel.Children)
            {
                if (element is Grid grid)
                {
                    grid.IsVisibleChanged += Grid_IsVisibleChanged;
                }
            }
        }

        /// <summary>
        /// Restripes the table that owns the grid whose visibility changed.
        /// </summary>
        private void Grid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is FrameworkElement element && FindParentStackPanel(element) is StackPanel panel)
            {
                ExecuteBackgroundFunctionForVisibleGrids(panel);
            }
        }

        /// <summary>
        /// Checks the element itself first, then walks up the visual tree. It returns null when an
        /// ancestor is not a FrameworkElement or the root is reached, and the caller then does
        /// nothing.
        /// </summary>
        private StackPanel FindParentStackPanel(FrameworkElement element)
        {
            while (element != null)
            {
                if (element is StackPanel stackPanel)
                {
                    return stackPanel;
                }
                element = VisualTreeHelper.GetParent(element) as FrameworkElement;
            }
            return null;
        }

        /// <summary>
        /// Restripes only if at least one grid in the panel is still visible; when all rows are
        /// hidden, the backgrounds are left as they were.
        /// </summary>
        private void ExecuteBackgroundFunctionForVisibleGrids(StackPanel panel)
        {
            foreach (UIElement element in panel.Children)
            {
                if (element is Grid grid && grid.Visibility == Visibility.Visible)
                {
                    alternateBackground(panel);
                    return;
                }
            }
        }

        #endregion

        #region "Layout"

        private void Expander_Expanded1(object sender, RoutedEventArgs e)
        {
            // Counts only the Expanders that are direct children of stackpanel1.
            int expanderCount = stackpanel1.Children.OfType<Expander>().Count(ex => ex.IsExpanded);

            // The height is split among the open expanders: one gets 370, two get 185 (370/2),
            // three 120 and four 92. A count of zero or above four leaves the previous caps in
            // place.
            if (expanderCount == 1)
            {
                this.border1.MaxHeight = 370;
                this.border2.MaxHeight = 370;
                this.border3.MaxHeight = 370;
                this.border4.MaxHeight = 370;
            }
            else if (expanderCount == 2)
            {
                this.border1.MaxHeight = 185;
                this.border2.MaxHeight = 185;
                this.border3.MaxHeight = 185;
                this.border4.MaxHeight = 185;
            }
            else if (expanderCount == 3)
            {
                this.border1.MaxHeight = 120;
                this.border2.MaxHeight = 120;
                this.border3.MaxHeight = 120;
                this.border4.MaxHeight = 120;
            }
            else if (expanderCount == 4)
            {
                this.border1.MaxHeight = 92;
                this.border2.MaxHeight = 92;
                this.border3.MaxHeight = 92;
                this.border4.MaxHeight = 92;
            }
        }

        private void Expander_Expanded2(object sender, RoutedEventArgs e)
        {
            // Same scheme as Expander_Expanded1 for stackpanel2 and borders 5 to 8, except that
            // three open expanders get 123 instead of 120.
            int expanderCount = stackpanel2.Children.OfType<Expander>().Count(ex => ex.IsExpanded);

            if (expanderCount == 1)
            {
                this.border5.MaxHeight = 370;
                this.border6.MaxHeight = 370;
                this.border7.MaxHeight = 370;
                this.border8.MaxHeight = 370;
            }
            else if (expanderCount == 2)
            {
                this.border5.MaxHeight = 185;
                this.border6.MaxHeight = 185;
                this.border7.MaxHeight = 185;
                this.border8.MaxHeight = 185;
            }
            else if (expanderCount == 3)
            {
                this.border5.MaxHeight = 123;
                this.border6.MaxHeight = 123;
                this.border7.MaxHeight = 123;
                this.border8.MaxHeight = 123;
            }
            else if (expanderCount == 4)
            {
                this.border5.MaxHeight = 92;
                this.border6.MaxHeight = 92;
                this.border7.MaxHeight = 92;
                this.border8.MaxHeight = 92;
            }
        }

        #endregion
    }
}
