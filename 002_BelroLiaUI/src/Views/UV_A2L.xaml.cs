/*
 * Handles the same dock and undock pane as the alarms view, through the shared
 * Utilities.NetworkSetpointsPinned flag, and also stripes the rows of tableHeating. The
 * constructor stripes the table once and hooks each row Grid's IsVisibleChanged. When a row shows
 * or hides, the handler finds the row's StackPanel and restripes it, so the visible rows keep
 * alternating shades.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using BelroLia.UI.UtilityFunctions;

namespace BelroLia.UI.Views
{
    public partial class UV_A2L : UserControl
    {
        /// <summary>
        /// Column in the "column1" shared size group. DockPane adds it to layer0 and UndockPane
        /// removes it.
        /// </summary>
        ColumnDefinition column1CloneForLayer0;

        public UV_A2L()
        {
            InitializeComponent();

            //Need to clone the ColumnDefinition and add it to this layer in DockPane
            column1CloneForLayer0 = new ColumnDefinition()
            {
                SharedSizeGroup = "column1"
            };

            this.Loaded += AfterLoaded;

            //Set background for visible children
            callAlternateBackground();
            // Only the Grids already in tableHeating are hooked here. Rows added later are not
            // watched.
            SubscribeToVisibleChanged(tableHeating);
        }

        #region Event Handlers

        private void AfterLoaded(object sender, EventArgs e)
        {
            if(Utilities.NetworkSetpointsPinned)
            {
                layer1.Visibility = Visibility.Visible;
                // Moves layer1 last among parentGrid's children so it draws above layer0, then
                // docks it to restore the pinned state.
                parentGrid.Children.Remove(layer1);
                parentGrid.Children.Add(layer1);
                DockPane(1);
            }
        }

        public void pane1Pin_Click(object sender, RoutedEventArgs e)
        {
            // A collapsed hover button means the pane is docked, so the click undocks it;
            // otherwise it docks.
            if (pane1Button.Visibility == Visibility.Collapsed)
            {
                UndockPane(1);
            }
            else
            {
                DockPane(1);
            }
        }

        public void pane1Button_MouseEnter(object sender, RoutedEventArgs e)
        {
            layer1.Visibility = Visibility.Visible;
            parentGrid.Children.Remove(layer1);
            parentGrid.Children.Add(layer1);
        }

        public void layer0_MouseEnter(object sender, RoutedEventArgs e)
        {
            // While the pane is unpinned, moving onto the main layer hides the flyout.
            if (pane1Button.Visibility == Visibility.Visible)
            {
                layer1.Visibility = Visibility.Collapsed;
            }
        }

        public void DockPane(int paneNumber)
        {
            if (paneNumber == 1)
            {
                pane1Button.Visibility = Visibility.Collapsed;
                pane1PinImage.SetResourceReference(Image.SourceProperty, "Image.pinVertical");
                // A ColumnDefinition may belong to only one grid at a time. It is added only when
                // it is not already there, because docking can run from both AfterLoaded and pin
                // clicks.
                if (!layer0.ColumnDefinitions.Contains(column1CloneForLayer0))
                {
                    layer0.ColumnDefinitions.Add(column1CloneForLayer0);
                }
                Utilities.NetworkSetpointsPinned = true;
            }
        }

        public void UndockPane(int paneNumber)
        {
            if (paneNumber == 1)
            {
                layer1.Visibility = Visibility.Collapsed;
                pane1Button.Visibility = Visibility.Visible;

                pane1PinImage.SetResourceReference(Image.SourceProperty, "Image.pinHorizontal");
                layer0.ColumnDefinitions.Remove(column1CloneForLayer0);

                Utilities.NetworkSetpointsPinned = false;
            }
        }

        #endregion

        private void Expander_Expanded1(object sender, RoutedEventArgs e)
        {
            var expander = sender as Expander;

            bool anyOtherExpanded = stackpanel1.Children
                .OfType<Expander>()
                .Any(ex => ex != expander && ex.IsExpanded);

            if (!anyOtherExpanded)
            {
                border1.MaxHeight = 400d;
            }
            else
            {
                border1.MaxHeight = 400d;
            }
        }

        private void Expander_Collapsed1(object sender, RoutedEventArgs e)
        {
            int expandedCount = stackpanel1.Children
                .OfType<Expander>()
                .Count(ex => ex.IsExpanded);

            if (expandedCount == 1)
            {
                border1.MaxHeight = 400d;
            }
        }

        private void alternateBackground(StackPanel panel)
        {
            // Only visible Grid rows advance the counter, so hidden rows and non-Grid children
            // don't break the alternation. Example: visible A, collapsed B and visible C give A
            // TableOne and C TableTwo, while B keeps whatever brush it had.
            int visibilityIndex = 0;

            //Alternate the background for the children visible
            foreach (var children in panel.Children)
            {
                Grid childrenGrid = children as Grid;
                // This checks each row's own Visibility property, not its effective IsVisible.
                if (childrenGrid != null && childrenGrid.Visibility == Visibility.Visible)
                {
                    if (visibilityIndex % 2 == 0)
                    {
                        // Resource references are used instead of fixed brushes, so rows follow
                        // later changes to these brush resources.
                        childrenGrid.SetResourceReference(Grid.BackgroundProperty, "Brush.BackgroundTableOne");
                    }
                    else
                    {
                        childrenGrid.SetResourceReference(Grid.BackgroundProperty, "Brush.BackgroundTableTwo");
                    }
                    visibilityIndex++;
                }
            }
        }
        private void callAlternateBackground()
        {
            alternateBackground(tableHeating);
        }
        private void SubscribeToVisibleChanged(StackPanel panel)
        {
            foreach (var children in panel.Children)
            {
                Grid childrenGrid = children as Grid;
                if (childrenGrid != null)
                {
                    childrenGrid.IsVisibleChanged += Grid_IsVisibleChanged;
                }
            }
        }
        private void Grid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Walks up from the row that changed. IsVisibleChanged also fires when an ancestor
            // hides or shows the row.
            var parentPanel = FindParentStackPanel(sender as FrameworkElement);
            if (parentPanel != null)
            {
                ExecuteBackgroundFunctionForVisibleGrids(parentPanel);
            }
        }
        /// <summary>
        /// Returns the nearest StackPanel at or above the element in the visual tree. It returns
        /// null when the walk reaches the root or a parent that is not a FrameworkElement.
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
        private void ExecuteBackgroundFunctionForVisibleGrids(StackPanel panel)
        {
            // Restripes only when at least one Grid row is visible, and returns after the first
            // one so the panel is striped once. When every row is hidden, the brushes stay as they
            // were.
            foreach (var children in panel.Children)
            {
                Grid childrenGrid = children as Grid;
                if (childrenGrid != null && childrenGrid.Visibility == Visibility.Visible)
                {
                    alternateBackground(panel);
                    return;
                }
            }
        }
    }
}
