/*
 * A settings view that shows tables of setpoint rows and a side pane (layer1) that can be docked
 * or left to pop out over the main grid (layer0). Docking adds a shared-size column to layer0 and
 * writes Utilities.NetworkSetpointsPinned; on load the view reads that flag back, and
 * DW_StartupView writes the same flag. The rows of the nine tables get alternating backgrounds in
 * the constructor, and a table is restriped whenever one of its rows changes visibility. Expanders
 * in three stack panels set the MaxHeight of fixed borders depending on how many are open.
 */
namespace BelroLia.UI.Views
{
    using BelroLia.UI.UtilityFunctions;
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for DW_SetpointsView.xaml
    /// </summary>
    public partial class DW_SetpointsView : UserControl
    {
        /// <summary>
        /// The same instance is added when docking and removed when undocking, so Contains and
        /// Remove can find it; its SharedSizeGroup "column1" ties its width to other columns in
        /// that group.
        /// </summary>
        private ColumnDefinition column1CloneForLayer0;

        /// <summary>
        /// InitializeComponent must run first, because the named tables have to exist before
        /// striping and subscribing use them.
        /// </summary>
        public DW_SetpointsView()
        {
            InitializeComponent();

            //clone column1 definition, which is defined in in the xaml. If you don't clone it, an error states that the column1 object is already used.
            column1CloneForLayer0 = new ColumnDefinition() { SharedSizeGroup = "column1" };

            // The pinned state is restored only after the control is loaded.
            this.Loaded += new RoutedEventHandler(AfterLoaded);

            // Loading Alternate Background Colors at start
            callAlternateBackground();

            // Subscribing to the visibility of Fields in a Grid for the tables
            SubscribeToVisibleChanged(tableUnit);
            // Striping runs before these subscriptions, so the handlers only react to visibility
            // changes that happen later.
            SubscribeToVisibleChanged(tableHeatingCooling);
            SubscribeToVisibleChanged(tableCompressor);
            SubscribeToVisibleChanged(tableOutsideAir);
            SubscribeToVisibleChanged(tableWater);
            SubscribeToVisibleChanged(tableFan);
            SubscribeToVisibleChanged(tableExpansionValve);
            SubscribeToVisibleChanged(tableResets);
            SubscribeToVisibleChanged(tableKeypadDisplay);
        }

        /// <summary>
        /// The Contains check keeps the clone column from being added a second time, because a WPF
        /// control can raise Loaded more than once.
        /// </summary>
        private void AfterLoaded(object sender, EventArgs e)
        {
            if (Utilities.NetworkSetpointsPinned)
            {
                this.layer1.Visibility = System.Windows.Visibility.Visible;

                //remove Layer1 and then add it back so Xaml UI shows on top of fields in Layer0
                this.parentGrid.Children.Remove(layer1);
                // A Grid draws a later child above an earlier one in the same cell when neither
                // sets a ZIndex.
                this.parentGrid.Children.Add(layer1);

                if (!this.layer0.ColumnDefinitions.Contains(column1CloneForLayer0))
                    DockPane(1);
            }
        }

        /// <summary>
        /// DockPane collapses pane1Button, so a collapsed button means the pane is docked and a
        /// click undocks it; otherwise the click docks it.
        /// </summary>
        public void pane1Pin_Click(Object sender, RoutedEventArgs e)
        {
            if (this.pane1Button.Visibility == System.Windows.Visibility.Collapsed)
                UndockPane(1);
            else
                DockPane(1);
        }

        //if user hovers out and then back into buttons (pane), set visibility back to visible (show .xaml UI)
        public void pane1Button_MouseEnter(Object sender, RoutedEventArgs e)
        {
            this.layer1.Visibility = System.Windows.Visibility.Visible;

            //remove Layer1 and then add it back so Xaml UI shows on top of fields in Layer0
            this.parentGrid.Children.Remove(layer1);
            this.parentGrid.Children.Add(layer1);
        }

        //if user is hovering and mouse is on background (layer0) .. this happens whenever user mouses over layer0 border
        //close pane
        public void layer0_MouseEnter(Object sender, RoutedEventArgs e)
        { 
            // Only an undocked pane hides itself. While the pane is docked, pane1Button is
            // collapsed and layer1 stays visible.
            if (this.pane1Button.Visibility == System.Windows.Visibility.Visible)
                this.layer1.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Pane numbers other than 1 are ignored. The pin icon is set through a resource reference,
        /// so it follows later changes to the "Image.pinVertical" resource.
        /// </summary>
        public void DockPane(int paneNumber)
        {
            switch (paneNumber)
            {
                case 1:
                    this.pane1Button.Visibility = System.Windows.Visibility.Collapsed;
                    this.pane1PinImage.SetResourceReference(System.Windows.Controls.Image.SourceProperty, "Image.pinVertical");
                    this.layer0.ColumnDefinitions.Add (column1CloneForLayer0);
                    Utilities.NetworkSetpointsPinned = true;;
                    break;
            }
        }

        /// <summary>
        /// Undoing DockPane shows the hover button again and removes the clone column, so layer0
        /// takes back the space the pane used.
        /// </summary>
        public void UndockPane(int paneNumber)
        {
            switch (paneNumber)
            {
                case 1:
                    this.layer1.Visibility = System.Windows.Visibility.Collapsed;
                    this.pane1Button.Visibility = System.Windows.Visibility.Visible;
                    this.pane1PinImage.SetResourceReference(System.Windows.Controls.Image.SourceProperty, "Image.pinHorizontal");
                    this.layer0.ColumnDefinitions.Remove(column1CloneForLayer0);
                    Utilities.NetworkSetpointsPinned = false;
                    break;
            }
        }

        // Adjust the maximum heights depending on how many expanders of the same column are expanded
        private void Expander_Expanded1(object sender, RoutedEventArgs e)
        {
            Expander expanded = sender as Expander;
            // Expanded fires after the sender's IsExpanded is already true, so the sender is
            // excluded and the check asks whether another expander in the column is open. If this
            // one is open alone, border2 gets 330 and border3 gets 225; otherwise they get 200
            // each.
            if (!(stackpanel1.Children.OfType<Expander>().Any(ex => ex != expanded && ex.IsExpanded == true)))
            {
                border1.MaxHeight = 185;
                border2.MaxHeight = 330;
                border3.MaxHeight = 225;
            } 
            else
            {
                border1.MaxHeight = 185;
                border2.MaxHeight = 200;
                border3.MaxHeight = 200;
            }
        }

        private void Expander_Collapsed1(object sender, RoutedEventArgs e)
        {
            // When Collapsed fires, the sender is already false, so a count of 1 means exactly one
            // expander is still open, and the single-open heights are set again. With 0, or 2 or
            // more open, the heights stay as they are.
            if (stackpanel1.Children.OfType<Expander>().Count(ex => ex.IsExpanded == true) == 1)
            {
                border1.MaxHeight = 185;
                border2.MaxHeight = 330;
                border3.MaxHeight = 225;
            }
        }

        private void Expander_Expanded2(object sender, RoutedEventArgs e)
        {
            Expander expanded = sender as Expander;
            // In this column both branches assign 185, 100 and 270.
            if (!(stackpanel2.Children.OfType<Expander>().Any(ex => ex != expanded && ex.IsExpanded == true)))
            {
                border4.MaxHeight = 185;
                border5.MaxHeight = 100;
                border6.MaxHeight = 270;
            }
            else
            {
                border4.MaxHeight = 185;
                border5.MaxHeight = 100;
                border6.MaxHeight = 270;
            }
        }

        private void Expander_Collapsed2(object sender, RoutedEventArgs e)
        {
            if (stackpanel2.Children.OfType<Expander>().Count(ex => ex.IsExpanded == true) == 1)
            {
                border4.MaxHeight = 185;
                border5.MaxHeight = 100;
                border6.MaxHeight = 270;
            }
        }

        private void Expander_Expanded3(object sender, RoutedEventArgs e)
        {
            Expander expanded = sender as Expander;
            // Example: one expander open alone gives border8 585 and border9 330; if another one
            // is also open they get 250 and 240.
            if (!(stackpanel3.Children.OfType<Expander>().Any(ex => ex != expanded && ex.IsExpanded == true)))
            {
                border7.MaxHeight = 95;
                border8.MaxHeight = 585;
                border9.MaxHeight = 330;
            }
            else
            {
                border7.MaxHeight = 95;
                border8.MaxHeight = 250;
                border9.MaxHeight = 240;
            }
        }

        private void Expander_Collapsed3(object sender, RoutedEventArgs e)
        {
            if (stackpanel3.Children.OfType<Expander>().Count(ex => ex.IsExpanded == true) == 1)
            {
                border7.MaxHeight = 95;
                border8.MaxHeight = 585;
                border9.MaxHeight = 330;
            }
        }

        // Alternating Background Colors Methods
        private void alternateBackground(StackPanel panel)
        {
            // Only visible Grid children advance the counter, so hidden rows do not break the
            // alternation. For rows A, B (hidden), C: A gets TableOne and C gets TableTwo.
            // Children that are not Grids are not recolored.
            int cont = 0;
            foreach (var child in panel.Children)
            {
                if (child is Grid element && element.Visibility == Visibility.Visible)
                {
                    // The brush is read once and assigned as a value, so a later change to the
                    // application resource does not reach rows that are already colored. The cast
                    // fails if the key holds something other than a SolidColorBrush.
                    if (cont % 2 == 0)
                        element.Background = (SolidColorBrush)Application.Current.Resources["Brush.BackgroundTableOne"];
                    else
                        element.Background = (SolidColorBrush)Application.Current.Resources["Brush.BackgroundTableTwo"];

                    cont += 1;
                }
            }
        }

        /// <summary>
        /// These are the same nine tables that the constructor subscribes, so a new table must be
        /// added in both places.
        /// </summary>
        private void callAlternateBackground()
        {
            alternateBackground(tableUnit);
            alternateBackground(tableHeatingCooling);
            alternateBackground(tableCompressor);
            alternateBackground(tableOutsideAir);
            alternateBackground(tableWater);
            alternateBackground(tableFan);
            alternateBackground(tableExpansionValve);
            alternateBackground(tableResets);
            alternateBackground(tableKeypadDisplay);
        }

        // Subscription Visible Changed Methods
        private void SubscribeToVisibleChanged(StackPanel panel)
        {
            // Only direct Grid children get the handler; rows added later or nested Grids do not.
            foreach (var child in panel.Children)
            {
                if (child is Grid element)
                {
                    element.IsVisibleChanged += new DependencyPropertyChangedEventHandler(Grid_IsVisibleChanged);
                }
            }
        }

        /// <summary>
        /// IsVisible also changes when an ancestor is shown or hidden, not only when the row's own
        /// Visibility changes.
        /// </summary>
        private void Grid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Find the parent StackPanel
            StackPanel stackPanel = FindParentStackPanel(sender as FrameworkElement);

            if (stackPanel != null)
            {
                // Execute your background function for visible grids within the StackPanel
                ExecuteBackgroundFunctionForVisibleGrids(stackPanel);
            }
        }

        private StackPanel FindParentStackPanel(FrameworkElement element)
        {
            // Traverse the visual tree to find the parent StackPanel
            while (element != null)
            {
                // The walk starts at the element itself, so for a row Grid the first StackPanel
                // found above it is its table.
                if (element is StackPanel panel)
                {
                    return panel;
                }

                // The walk stops at the first parent that is not a FrameworkElement and returns
                // null.
                element = System.Windows.Media.VisualTreeHelper.GetParent(element) as FrameworkElement;
            }

            return null;
        }

        private void ExecuteBackgroundFunctionForVisibleGrids(StackPanel panel)
        {
            foreach (var child in panel.Children)
            {
                // Restriping happens only if at least one row is visible, and the break keeps it
                // to a single pass; if every row is hidden, the colors are left unchanged.
                if (child is Grid element && element.Visibility == Visibility.Visible)
                {
                    alternateBackground(panel);

                    break;
                }
            }
        }

    }
}
