using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BelroLia.UI.UtilityFunctions;

namespace BelroLia.UI.Views
{
    /// <summary>
    /// Interaction logic for UV_PISettingsView.xaml
    /// </summary>
    public partial class UV_PISettingsView : UserControl
    {
        /// <summary>
        /// Added to layer0 while pinned so the main content keeps clear of the docked pane. It
        /// shares the "column1" size group with layer1's pane column, which gives the reserved
        /// space the pane's width.
        /// </summary>
        private ColumnDefinition column1CloneForLayer0;

        /// <summary>
        /// Initializes a new instance of <see cref="UV_PISettingsView"/>
        /// </summary>
        public UV_PISettingsView()
        {
            InitializeComponent();

            column1CloneForLayer0 = new ColumnDefinition() { SharedSizeGroup = "column1" };

            // Pin state lives in Utilities.NetworkSetpointsPinned and is shared with the other
            // views that read it, so it is applied on Loaded, once the named elements exist.
            Loaded += AfterLoaded;

            // Apply alternate background colors before the window is loaded
            callAlternateBackground();
            
            // Subscribe to IsVisibleChanged events for all tables
            SubscribeToVisibleChanged(tableHeating);
            // Only Grid children present at construction get subscribed. Rows added to these
            // tables later are not shaded again when their visibility changes.
            SubscribeToVisibleChanged(tableCooling);
            SubscribeToVisibleChanged(tableFan);
            SubscribeToVisibleChanged(tableDampers);
            SubscribeToVisibleChanged(tableEconomizer);
        }

        private void AfterLoaded(object sender, EventArgs e)
        {
            if (Utilities.NetworkSetpointsPinned)
            {
                layer1.Visibility = Visibility.Visible;
                // Removing and re-adding layer1 makes it the last child of parentGrid, which puts
                // it above layer0.
                parentGrid.Children.Remove(layer1);
                parentGrid.Children.Add(layer1);
                DockPane(1);
            }
        }
        /// <summary>
        /// Locks the side panes in place
        /// </summary>
        /// <param name="paneNumber">The pane number to lock down</param>
        public void DockPane(int paneNumber)
        {
            if (paneNumber == 1)
            {
                pane1Button.Visibility = Visibility.Collapsed;
                pane1PinImage.SetResourceReference(System.Windows.Controls.Image.SourceProperty, "Image.pinVertical");
                // The same ColumnDefinition instance is added here and removed in UndockPane.
                // It is added only when layer0 does not already hold it.
                if (!layer0.ColumnDefinitions.Contains(column1CloneForLayer0))
                    layer0.ColumnDefinitions.Add(column1CloneForLayer0);
                Utilities.NetworkSetpointsPinned = true;
            }
        }

        /// <summary>
        /// Unlocks the side panes
        /// </summary>
        /// <param name="paneNumber">The pane number to unlock</param>
        public void UndockPane(int paneNumber)
        {
            if (paneNumber == 1)
            {
                layer1.Visibility = Visibility.Collapsed;
                pane1Button.Visibility = Visibility.Visible;
                pane1PinImage.SetResourceReference(System.Windows.Controls.Image.SourceProperty, "Image.pinHorizontal");
                layer0.ColumnDefinitions.Remove(column1CloneForLayer0);
                Utilities.NetworkSetpointsPinned = false;
            }
        }

        /// <summary>
        /// Pins/unpins the side panes
        /// </summary>
        /// <param name="sender">The object that triggered the pin click event</param>
        /// <param name="e">The event args for the click event</param>
        public void pane1Pin_Click(object sender, RoutedEventArgs e)
        {
            // A collapsed pane button is the marker of the pinned state, so the click toggles
            // against it.
            if (pane1Button.Visibility == Visibility.Collapsed)
            {
                UndockPane(1);
            }
            else
                DockPane(1);
        }

        /// <summary>
        /// Hovers the side panes out when the pane button is hovered over
        /// </summary>
        /// <param name="sender">The pane button</param>
        /// <param name="e">The MouseOver event args</param>
        public void pane1Button_MouseEnter(object sender, RoutedEventArgs e)
        {
            layer1.Visibility = Visibility.Visible;
            parentGrid.Children.Remove(layer1);
            parentGrid.Children.Add(layer1);
        }

        /// <summary>
        /// Closes the hover panes when the main grid is hovered over
        /// </summary>
        /// <param name="sender">The main grid</param>
        /// <param name="e">The MouseOver event args</param>
        public void layer0_MouseEnter(object sender, RoutedEventArgs e)
        {
            // Only an unpinned pane closes on hover. A pinned pane stays open.
            if (pane1Button.Visibility == Visibility.Visible)
            {
                layer1.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Logic to handle the max height of the PI Settings Stack Panels
        /// </summary>
        private void Expander_Expanded1(object sender, RoutedEventArgs e)
        {
            // This handler serves both Heating and Economizer. Heating's border gets 310 when it
            // is the only expander open in stackpanel1 and 230 when both are open, so the two fit
            // together. Economizer stays at 140 either way.
            var clickedExpander = sender as Expander;

            bool otherExpanded = stackpanel1.Children.OfType<Expander>()
                                             .Any(ex => ex != clickedExpander && ex.IsExpanded);

            // Sets border height according to arguments in stack panel 1
            if (!otherExpanded)
            {
                border1.MaxHeight = 310;
                border5.MaxHeight = 140;
            }
            else
            {
                border1.MaxHeight = 230;
                border5.MaxHeight = 140;
            }
        }
        /// <summary>
        /// This runs after the sender has collapsed, so a count of 1 means one expander is still
        /// open. It then regains the single-pane height.
        /// </summary>
        private void Expander_Collapsed1(object sender, RoutedEventArgs e)
        { 
            // Sets border height according to arguments in stack panel 1
            int expandedCount = stackpanel1.Children.OfType<Expander>().Count(ex => ex.IsExpanded);
            if (expandedCount == 1) 
            {
                border1.MaxHeight = 310;
                border5.MaxHeight = 140;
            }
        }
        private void Expander_Expanded2(object sender, RoutedEventArgs e)
        {
            // stackpanel2 holds only Fan, so Fan is never counted in stackpanel1 and the
            // comparison with the sender never matches there. border1 follows only the Heating and
            // Economizer state.
            var clickedExpander = sender as Expander;

            // Sets border height according to arguments in stack panel 1
            bool otherExpanded1 = stackpanel1.Children.OfType<Expander>()
                                              .Any(ex => ex != clickedExpander && ex.IsExpanded);
            if (!otherExpanded1)
            {
                border1.MaxHeight = 310;
            }
            else
            {
                border1.MaxHeight = 230;
            }
        }
        private void Expander_Collapsed2(object sender, RoutedEventArgs e)
        {
            // Sets border height according to arguments in stack panel 1
            int expandedCount = stackpanel1.Children.OfType<Expander>().Count(ex => ex.IsExpanded);
            // A count of 1 means exactly one expander is open in stackpanel1, so Heating gets back
            // its single-pane height.
            if (expandedCount == 1)
            {
                border1.MaxHeight = 310;
            }
        }
        private void Expander_Expanded3(object sender, RoutedEventArgs e)
        {
            // This handler serves Cooling and Dampers. Cooling's border gets 300 when it is the
            // only expander open in stackpanel3 and 150 when both are open.
            var clickedExpander = sender as Expander;

            // Sets border height according to arguments in stack panel 3
            bool otherExpanded = stackpanel3.Children.OfType<Expander>()
                                               .Any(ex => ex != clickedExpander && ex.IsExpanded);

            if (!otherExpanded)
            {
                border2.MaxHeight = 300;
            }
            else
            {
                border2.MaxHeight = 150;
            }
        }
        private void Expander_Collapsed3(object sender, RoutedEventArgs e)
        {
            // Sets border height according to arguments in stack panel 3
            int expandedCount = stackpanel3.Children.OfType<Expander>().Count(ex => ex.IsExpanded);
            // This runs after the sender has collapsed, so a count of 1 means one expander is
            // still open. border2 then returns to 300.
            if (expandedCount == 1)
            {
                border2.MaxHeight = 300;
            }
        }
        /// <summary>
        /// Sets alternate background colors for each grid in the given StackPanel.
        /// </summary>
        /// <param name="panel">The StackPanel to modify.</param>
        private void alternateBackground(StackPanel panel)
        {
            // The index counts only visible Grid children, so hidden rows do not break the
            // alternation. For example, with rows A (visible), B (collapsed) and C (visible), A
            // gets TableOne and C gets TableTwo.
            int visibleGridIndex = 0;

            foreach (var child in panel.Children)
            {
                if (child is Grid grid && grid.Visibility == Visibility.Visible)
                {
                    if (visibleGridIndex % 2 == 0)
                    {
                        // The direct cast throws if the resource is missing or is not a
                        // SolidColorBrush.
                        grid.Background = (SolidColorBrush)System.Windows.Application.Current.Resources["Brush.BackgroundTableOne"];
                    }
                    else
                    {
                        grid.Background = (SolidColorBrush)System.Windows.Application.Current.Resources["Brush.BackgroundTableTwo"];
                    }
                    // Increment visible grid counter
                    visibleGridIndex++;
                }
            }
        }
        /// <summary>
        /// Applies alternate background colors to all grids in the specified StackPanels.
        /// </summary>
        private void callAlternateBackground()
        {
            // This runs in the constructor, before any IsVisibleChanged event, so rows are shaded
            // from their initial Visibility value.
            alternateBackground(tableHeating);
            alternateBackground(tableCooling);
            alternateBackground(tableFan);
            alternateBackground(tableDampers);
            alternateBackground(tableEconomizer);
        }
        /// <summary>
        /// Subscribes to IsVisibleChanged for all child grids in the given StackPanel.
        /// </summary>
        private void SubscribeToVisibleChanged(StackPanel panel)
        {
            foreach (var child in panel.Children)
            {
                if (child is Grid grid)
                {
                    grid.IsVisibleChanged += Grid_IsVisibleChanged;
                }
            }
        }
        
        /// <summary>
        /// Finds the nearest parent StackPanel and executes the background function if a visible grid exists.
        /// </summary>
        private void Grid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The walk starts at the grid itself, which is not a StackPanel, so it stops at the
            // enclosing table panel.
            StackPanel parentPanel = FindParentStackPanel(sender as FrameworkElement);
            if (parentPanel != null)
            {
                ExecuteBackgroundFunctionForVisibleGrids(parentPanel);
            }
        }

        /// <summary>
        /// Walks up the visual tree to find the nearest parent StackPanel of a given FrameworkElement.
        /// </summary>
        private StackPanel FindParentStackPanel(FrameworkElement element)
        {
            while (element != null)
            {
                if (element is StackPanel panel)
                    return panel;

                // The cast to FrameworkElement makes the walk stop at the first parent that is not
                // a FrameworkElement. The method then returns null, and the event is ignored.
                element = VisualTreeHelper.GetParent(element) as FrameworkElement;
            }
            return null;
        }

        /// <summary>
        /// Calls the background function for the given StackPanel if any grid is visible.
        /// </summary>
        private void ExecuteBackgroundFunctionForVisibleGrids(StackPanel panel)
        {
            // When no row in the panel is visible, the shading is left as it was, since there is
            // nothing shown to reshade.
            foreach (var child in panel.Children)
            {
                if (child is Grid grid && grid.Visibility == Visibility.Visible)
                {
                    alternateBackground(panel);
                    return;
                }
            }
        }
    }
}
