/*
 * Drives a WPF configuration view with a pinnable side pane, height limits for groups of expanders
 * and striped backgrounds for table rows. The pin state lives in Utilities.NetworkSetpointsPinned.
 * DockPane and UndockPane write it, and AfterLoaded reads it on Loaded so that a pinned pane is
 * shown docked again. Docking adds a shared-size column to layer0, while the unpinned pane appears
 * as a flyout on hover over pane1Button and hides when the pointer enters layer0. The six table
 * StackPanels are striped at construction, and each of their Grid children restripes its panel
 * whenever its visibility changes.
 */
using BelroLia.UI.UtilityFunctions;
using Xceed.Wpf.Toolkit;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System;
using System.Windows.Media;

namespace BelroLia.UI.Views
{
    public partial class DW_ConfigurationView : UserControl
    {
        /// <summary>
        /// Registered with a default of 0; ActualizarValorX writes 1 or 0 into it depending on the
        /// control's visibility.
        /// </summary>
        public static readonly DependencyProperty Xproperty = 
            DependencyProperty.Register(nameof(X), 
                typeof(int), 
                typeof(DW_ConfigurationView), 
                new PropertyMetadata(0));

        /// <summary>
        /// Kept as a single instance so that DockPane can test for it with Contains and UndockPane
        /// can remove exactly the column that was added.
        /// </summary>
        private ColumnDefinition column1CloneForLayer0;

        public DW_ConfigurationView()
        {
            // InitializeComponent must run first because the named elements used below, such as
            // layer0 and the table panels, are assigned by it. The column created next has
            // SharedSizeGroup column1, so inside a shared-size scope it takes the same width as
            // other columns in that group.
            InitializeComponent();
            
            // Declare the instance of the ColumnDefinition object.
            this.column1CloneForLayer0 = new ColumnDefinition
            {
                SharedSizeGroup = "column1"
            };

            Loaded += AfterLoaded; // hook up as an event in the constructor after the view initializes
            // Striping runs once here before the IsVisibleChanged handlers are attached; later
            // visibility changes recolor through Grid_IsVisibleChanged.
            callAlternateBackground();

            // Subscribe to IsVisibleChanged for specific grids
            SubscribeToVisibleChanged(tableUnit);
            SubscribeToVisibleChanged(tableFan);
            SubscribeToVisibleChanged(tableInputs);
            SubscribeToVisibleChanged(tableOutputs);
            SubscribeToVisibleChanged(tableDigitalOutoutPolarity);
            SubscribeToVisibleChanged(tableSensorInstallation);
        }

        /// <summary>
        /// Restores a pinned pane on load. layer1 is shown and moved to the end of
        /// parentGrid.Children, which draws it above earlier siblings with the same ZIndex.
        /// DockPane(1) then collapses the hover button and adds the column.
        /// </summary>
        private void AfterLoaded(object sender, EventArgs e)
        {
            if (Utilities.NetworkSetpointsPinned)
            {
                layer1.Visibility = Visibility.Visible;
                parentGrid.Children.Remove(layer1);
                parentGrid.Children.Add(layer1);
                this.DockPane(1);
            }
        }

        /// <summary>
        /// Toggles pinning. A collapsed pane1Button means the pane is docked, so the click undocks
        /// it; otherwise it docks. The return keeps both branches from running.
        /// </summary>
        public void pane1Pin_Click(object sender, RoutedEventArgs e)
        {
            if (pane1Button.Visibility == Visibility.Collapsed)
            {
                this.UndockPane(1);
                return;
            }
            this.DockPane(1);
        }

        /// <summary>
        /// Shows the unpinned pane as a flyout; removing and re-adding layer1 makes it the last
        /// child, so it renders on top of layer0.
        /// </summary>
        public void pane1Button_MouseEnter(object sender, RoutedEventArgs e)
        {

            layer1.Visibility = Visibility.Visible;
            parentGrid.Children.Remove(layer1);
            parentGrid.Children.Add(layer1);
        }
        /// <summary>
        /// Hides the flyout once the pointer moves into layer0, but only while undocked (button
        /// visible); a docked pane stays shown.
        /// </summary>
        public void layer0_MouseEnter(object sender, RoutedEventArgs e)
        {
            if (pane1Button.Visibility == Visibility.Visible)
            {
                layer1.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Only pane 1 is handled; any other number does nothing. The Contains check keeps repeated
        /// docking, for example from AfterLoaded and a later click, from adding the column twice.
        /// </summary>
        public void DockPane(int paneNumber)
        {
            if (paneNumber == 1)
            {
                this.pane1Button.Visibility = Visibility.Collapsed;
                this.pane1PinImage.SetResourceReference(Image.SourceProperty, "Image.pinVertical");
                if (!this.layer0.ColumnDefinitions.Contains(this.column1CloneForLayer0))
                    this.layer0.ColumnDefinitions.Add(this.column1CloneForLayer0);
                Utilities.NetworkSetpointsPinned = true;
            }
        }

        /// <summary>
        /// Reverses DockPane: it hides layer1, shows the hover button, sets the horizontal pin
        /// image, drops the extra column and clears the stored pin state. Removing a column that is
        /// not in the collection leaves the collection unchanged.
        /// </summary>
        public void UndockPane(int paneNumber)
        {
            if (paneNumber == 1)
            {
                this.layer1.Visibility = Visibility.Collapsed;
                this.pane1Button.Visibility = Visibility.Visible;
                this.pane1PinImage.SetResourceReference(Image.SourceProperty, "Image.pinHorizontal");
                this.layer0.ColumnDefinitions.Remove(this.column1CloneForLayer0);
                Utilities.NetworkSetpointsPinned = false;
            }
        }

        /// <summary>
        /// Picks height caps for border1 to border3 depending on whether the sender is the only
        /// open expander in stackpanel1. For example, opening a second expander while one is open
        /// gives 195/200/190, and opening one alone gives 235/375/190.
        /// </summary>
        private void Expander_Expanded1(object sender, RoutedEventArgs e)
        {
            // A sender that is not an Expander yields null, so no expander is excluded from the
            // check below.
            var thisExpander = sender as Expander;
            // Get a list of expanders excluding the one that was just expanded or collapsed
            var otherExpanders = stackpanel1.Children
                .OfType<Expander>()
                .Where(ex => ex != thisExpander);

            // Use the smaller heights when another expander is already expanded
            if (otherExpanders.Any(ex => ex.IsExpanded))
            {
                border1.MaxHeight = 195;
                border2.MaxHeight = 200;
                border3.MaxHeight = 190;
            }
            else
            {
                border1.MaxHeight = 235;
                border2.MaxHeight = 375;
                border3.MaxHeight = 190;
            }
        }


        /// <summary>
        /// Runs after the expander has collapsed, so the count excludes it. For example, with two
        /// open and one closing, the count is 1 and the caps return to 235/375/190. When the count
        /// drops to 0, the caps stay as they were.
        /// </summary>
        private void Expander_Collapsed1(object sender, RoutedEventArgs e)
        {
            // Count the number of expanded expanders
            var expandedCount = stackpanel1.Children
                .OfType<Expander>()
                .Count(ex => ex.IsExpanded);

            // Restore the larger heights when only one expander remains expanded
            if (expandedCount == 1)
            {
                border1.MaxHeight = 235;
                border2.MaxHeight = 375;
                border3.MaxHeight = 190;
            }
        }

        /// <summary>
        /// Applies caps of 325 and 280 to border4 and border5, whether or not another expander in
        /// stackpanel2 is open.
        /// </summary>
        private void Expander_Expanded2(object sender, RoutedEventArgs e)
        {
            var thisExpander = sender as Expander;
            // Get a list of expanders excluding the one that was just expanded or collapsed
            var otherExpanders = stackpanel2.Children
                .OfType<Expander>()
                .Where(ex => ex != thisExpander);

            // Use the smaller heights when another expander is already expanded
            if (otherExpanders.Any(ex => ex.IsExpanded))
            {
                border4.MaxHeight = 325;
                border5.MaxHeight = 280;
            }
            else
            {
                border4.MaxHeight = 325;
                border5.MaxHeight = 280;
            }
        }

        /// <summary>
        /// Applies the same 325/280 caps when exactly one expander in stackpanel2 is still open.
        /// </summary>
        private void Expander_Collapsed2(object sender, RoutedEventArgs e)
        {
            // Count the number of expanded expanders
            var expandedCount = stackpanel2.Children
                .OfType<Expander>()
                .Count(ex => ex.IsExpanded);

            // Restore the larger heights when only one expander remains expanded
            if (expandedCount == 1)
            {
                border4.MaxHeight = 325;
                border5.MaxHeight = 280;
            }
        }

        public int X
        {
            get { return (int)GetValue(Xproperty); }
            set { SetValue(Xproperty, value); }
        }

        /// <summary>
        /// Sets X to 1 while the control is not visible and to 0 while it is, based on IsVisible at
        /// the moment of the call.
        /// </summary>
        public void ActualizarValorX()
        {
            X = !IsVisible ? 1 : 0; 
        }

        /// <summary>
        /// Counts only visible Grid children, so collapsed rows do not break the stripe pattern;
        /// hidden grids keep their current background. For example, with A visible, B hidden and C
        /// visible, A gets BackgroundTableOne and C gets BackgroundTableTwo. A missing resource key
        /// gives a null brush.
        /// </summary>
        private void alternateBackground(StackPanel panel)
        {
            int count = 0;
            foreach (var child in panel.Children)
            {
                if (child is Grid grid && grid.Visibility == Visibility.Visible)
                {
                    if (count % 2 == 0)
                    {
                        grid.Background = (SolidColorBrush)Application.Current.Resources["Brush.BackgroundTableOne"];
                    }
                    else
                    {
                        grid.Background = (SolidColorBrush)Application.Current.Resources["Brush.BackgroundTableTwo"];
                    }
                    count++;
                }
            }
        }

        /// <summary>
        /// Covers the same six panels that the constructor subscribes to.
        /// </summary>
        private void callAlternateBackground()
        {
            alternateBackground(tableUnit);
            alternateBackground(tableFan);
            alternateBackground(tableInputs);
            alternateBackground(tableOutputs);
            alternateBackground(tableDigitalOutoutPolarity);
            alternateBackground(tableSensorInstallation);
        }

        /// <summary>
        /// Hooks only the direct Grid children present at construction; grids added later or nested
        /// deeper are not subscribed.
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
        /// One handler serves every subscribed grid, so the panel to restripe is found from the
        /// sender's visual ancestors.
        /// </summary>
        private void Grid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Find the parent StackPanel instead of hardcoding the panel
            var parentStackPanel = FindParentStackPanel(sender as FrameworkElement);
            if (parentStackPanel != null)
            {
                ExecuteBackgroundFunctionForVisibleGrids(parentStackPanel);
            }
        }

        /// <summary>
        /// Walks up the visual tree, starting from the element itself, and returns the first
        /// StackPanel found. It returns null when the walk reaches a parent that is not a
        /// FrameworkElement, or reaches the root.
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
        /// Restripes the panel only if at least one direct Grid child is visible. The return after
        /// the first match keeps alternateBackground from running once per visible grid. When every
        /// grid is hidden, the backgrounds are left as they were.
        /// </summary>
        private void ExecuteBackgroundFunctionForVisibleGrids(StackPanel panel)
        {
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
