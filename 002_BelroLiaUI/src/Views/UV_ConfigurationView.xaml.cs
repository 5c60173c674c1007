namespace BelroLia.UI.Views {
    using BelroLia.UI.UtilityFunctions;
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for UV_ConfigurationView.xaml
    /// </summary>
    public partial class UV_ConfigurationView : UserControl {

        /// <summary>
        /// clone used to prevent column defined in xaml from being added twice
        /// </summary>
        private ColumnDefinition column1CloneForLayer0;

        #region public event handlers

        /// <summary>
        /// event handler called by UnitHeaterView to handle any tasks to execute when this window is shown
        /// </summary>
        public event EventHandler Opened;

        /// <summary>
        /// event handler called by UnitHeaterView to handle any tasks to execute when this window is closed
        /// </summary>
        public event EventHandler Closed;

        #endregion

        #region support methods

        /// <summary>
        /// onOpened function fires event to showWindow function in UnitHeaterView.xaml.cs
        /// </summary>
        /// <param name="e">The event data.</param>
        protected virtual void OnOpened(EventArgs e) {

            // Copying the event to a local first means a handler removed between the null check
            // and the call cannot cause a NullReferenceException.
            EventHandler handler = Opened;

            handler?.Invoke(this, e);
        } //method onOpened

        /// <summary>
        /// onClosed function fires event to showWindow function in UnitHeaterView.xaml.cs
        /// </summary>
        /// <param name="e">The event data.</param>
        protected virtual void OnClosed(EventArgs e) {

            EventHandler handler = Closed;

            handler?.Invoke(this, e);
        } //method onClosed

        /// <summary>
        /// Called by UnitHeaterView to indicate that this user control has opened.
        /// </summary>
        public void ShowWindow() {

            // Nothing else runs here. Subscribers to Opened do all the work, and with no
            // subscribers this does nothing.
            OnOpened(EventArgs.Empty);
        }

        /// <summary>
        /// Called by UnitHeater to indicate that this user control has closed.
        /// </summary>
        public void CloseWindow() {

            OnClosed(EventArgs.Empty);
        }

        #endregion

        public UV_ConfigurationView ()
      : base () {

            // InitializeComponent must run first, because every named element used below is null
            // until it has.
            this.InitializeComponent();

            // prevents column1CloneForLayer0 element from being added twice to the layer0 Grid in xaml 
            this.column1CloneForLayer0 = new ColumnDefinition () { SharedSizeGroup = "column1" };

            // The items are plain strings and are shown exactly as written.
            ElectricHeat.Items.Add("0");
            ElectricHeat.Items.Add("3");

            // The pinned state is applied on Loaded rather than here, so the pane is docked only
            // once the control is in the tree.
            this.Loaded += this.AfterLoaded;

            // update table background colors
            callAlternateBackground();

            // Only Grid rows that already exist at this point are subscribed. A row added later
            // keeps its colour until some subscribed row changes visibility.
            SubscribeToVisibleChanged(tableUnit);
            SubscribeToVisibleChanged(tableInputs);
            SubscribeToVisibleChanged(tableOutputs);
            SubscribeToVisibleChanged(tableAnalogOutputs);
            SubscribeToVisibleChanged(tableSensorInstallation);
            SubscribeToVisibleChanged(tableFan);
            SubscribeToVisibleChanged(tableDigitalOutputPolarity);
            SubscribeToVisibleChanged(tableOptional);
            
        } //constructor

        #region event handler methods

        /// <summary>
        /// Docks pane1 after loading when it was pinned before
        /// </summary>
        private void AfterLoaded(object sender, EventArgs e) {

            // Restores a pinned pane. Removing layer1 and adding it back makes it the last child
            // of parentGrid, so it draws above layer0.
            if (Utilities.NetworkSetpointsPinned) {
                layer1.Visibility = Visibility.Visible;
                parentGrid.Children.Remove(layer1);
                parentGrid.Children.Add(layer1);
                if (!this.layer0.ColumnDefinitions.Contains(this.column1CloneForLayer0))
                    this.DockPane(1);
            }
        }

        /// <summary>
        /// Docks/floats pane1
        /// </summary>
        /// <param name="sender">button clicked</param>
        /// <param name="e">mouse button clicked</param>
        /// <remarks>event handler: click property of pane1Pin in xaml</remarks>
        public void pane1Pin_Click(object sender, RoutedEventArgs e) {

            // pane1Button being Collapsed is the only record that the pane is docked, so this
            // toggles between the two states.
            if (this.pane1Button.Visibility == Visibility.Collapsed) {
                this.UndockPane(1);
            } else {
                this.DockPane(1);
            }
        } //method pane1Pin_Click

        /// <summary>
        /// pane1Button_MouseEnter prevents the ColumnDefinitions.Column = 2 grid from staying behind the new unpinned pane1 content
        /// </summary>
        /// <remarks>
        /// Event handler: pane1Button.MouseEnter
        /// Change visibility of pane1 to whatever it was when it was unpinned
        /// Remove and reinsert pane1 from parentGrid to move it on a higher plane for show
        /// </remarks>
        /// <example>
        /// <code>
        /// MouseEnter=\"pane1Button_MouseEnter\"
        /// </code>
        /// </example>
        public void pane1Button_MouseEnter(object sender, RoutedEventArgs e) {

            // Removing layer1 and adding it back makes it the last child, which puts it on top of
            // layer0 while it floats.
            this.layer1.Visibility = Visibility.Visible;
            this.parentGrid.Children.Remove(this.layer1);
            this.parentGrid.Children.Add(this.layer1);

        } //method pane1Button_MouseEnter

        /// <summary>
        /// layer0_MouseEnter handles hiding pane button when mouse leaves pane, but only if pane is floating
        /// </summary>
        /// <remarks>
        /// Event handler: layer0.MouseEnter
        /// Layer0 is mostly transparent, but this is not a problem because layer1 is its sibling, not its child
        /// So regardless of which pane is displaying or is hidden it will always appear ot be on top of layer0
        /// </remarks>
        /// <example>
        /// do this in the constructor:
        /// this.layer0.MouseEnter += new MouseEventHandler(this.layer0_MouseEnter);
        /// </example>
        public void layer0_MouseEnter(object sender, RoutedEventArgs e) {

            // A visible button means the pane is floating. A docked pane is never hidden here.
            if (this.pane1Button.Visibility == Visibility.Visible)
                this.layer1.Visibility = Visibility.Hidden;
        } //method layer0_MouseEnter

        #endregion

        #region other methods

        /// <summary>
        /// docks pane to normal location
        /// </summary>
        /// <param name="paneNumber">1 or 2 specifying which pane to dock</param>
        /// <returns>void</returns>
        public void DockPane(int paneNumber) {

            // Only pane 1 exists. Any other number leaves everything unchanged.
            switch (paneNumber) {
                case 1:
                    // Call this only while floating. A ColumnDefinition cannot be added to a
                    // collection while it already belongs to one, so docking twice in a row
                    // throws.
                    this.pane1Button.Visibility = Visibility.Collapsed;
                    this.pane1PinImage.SetResourceReference(Image.SourceProperty, "Image.pinVertical");

                    // restore ColumnDefinitions.Column of layer0 to 2 columns
                    this.layer0.ColumnDefinitions.Add(this.column1CloneForLayer0);

                    // notifies utilities.cs that floating panel is now pinned to main view
                    Utilities.NetworkSetpointsPinned = true;

                    break;

                default: break;
            }

            return;
        } //method DockPane

        /// <summary>
        /// Undocks pane from the main window and displays it as an overlapping layer
        /// </summary>
        /// <param name="paneNumber">1 or 2 to indicate which pane is being of the two setpoint panes</param>
        public void UndockPane(int paneNumber) {

            // Only pane 1 exists. Any other number leaves everything unchanged.
            switch (paneNumber) {
                case 1:

                    // hide layer1 so discplay will be updated when it is next displayed floating
                    this.layer1.Visibility = Visibility.Hidden;
                    // The visible button marks the floating state that pane1Pin_Click and
                    // layer0_MouseEnter test.
                    this.pane1Button.Visibility = Visibility.Visible;
                    this.pane1PinImage.SetResourceReference(Image.SourceProperty, "Image.pinHorizontal");

                    // Prevents the NOR/NC combobox from blanking out as soon as the pane is undocked -> comboboxes are children of both parents
                    // But locks ColumnDefinitions.Column = 2 in layer0 so setpoints panes can be used
                    this.layer0.ColumnDefinitions.Remove(this.column1CloneForLayer0);

                    // notifies utilities.cs that floating panel is now unpinned from main view
                    Utilities.NetworkSetpointsPinned = false; // updates the utilities class that tells the main window this panel is now floating so when main window opens this panel is floating
                    break;

                default: break;
            }

            return;
        } //method UndockPane

        /// <summary>
        /// Event handler that adjusts the maxheights of corresponding card Borders when a makeshift "accordian" Expander style control is expanded
        /// </summary>
        /// <example>Expanded=\"Expander_Expanded1\"/></example>
        private void Expander_Expanded1(object sender, RoutedEventArgs e) {

            // this cast will always succeed because these expanders are the only controls that can raise this event
            var thisExpander = sender as Expander;

            // The expander raising the event already reports IsExpanded, so it is excluded to ask
            // only whether the other one is open.
            bool otherIsExpanded = stackpanel1.Children.OfType<Expander>().Any(
                ex => ex != thisExpander && ex.IsExpanded);

            if (!otherIsExpanded) // neither expander is expanded
            {
                // Alone, each card gets its own height. When both are open they split the column:
                // 325 + 325 = 650, the same as border1's height alone.
                border1.MaxHeight = 650;
                border2.MaxHeight = 555;
            }
            else {
                border1.MaxHeight = 325;
                border2.MaxHeight = 325;
            }

        }

        /// <summary>
        /// Event handler that adjusts the maxheights of corresponding card Borders when a makeshift "accordian" Expander style control is collapsed
        /// </summary>
        /// <example>Collapsed=\"Expander_Collapsed1\"/></example>
        private void Expander_Collapsed1(object sender, RoutedEventArgs e) {

            // from: https://stackoverflow.com/a/419181/12073986
            int cnt = stackpanel1.Children.OfType<Expander>().Count(ex => ex.IsExpanded);
            // Collapsed is raised after IsExpanded turns false, so a count of 1 means exactly one
            // card is left open and it gets its full height back. With none open the heights do
            // not matter.
            if (cnt == 1) {
                border1.MaxHeight = 650;
                border2.MaxHeight = 555;
            }

        }


        /// <summary>
        ///     Event handler that adjusts the maxheights of corresponding card Borders when a makeshift "accordian" Expander style control is expanded
        /// </summary>
        /// <example> Expanded=\"Expander_Expanded2\"/> </example>
        private void Expander_Expanded2(object sender, RoutedEventArgs e) {

            // this cast will always succeed because these expanders are the only controls that can raise this event
            var thisExpander = sender as Expander;

            // The expander raising the event is excluded, as in the first column.
            bool otherIsExpanded = stackpanel2.Children.OfType<Expander>().Any(
                ex => ex != thisExpander && ex.IsExpanded);

            if (!otherIsExpanded) // neither expander is expanded
            {
                // These are the full heights used when a card is the only one open.
                border3.MaxHeight = 585;
                border4.MaxHeight = 335;
                border5.MaxHeight = 440;
            }
            else {
                // With more than one card open, each is held to 195: 3 × 195 = 585, the largest
                // single height in this column.
                border3.MaxHeight = 195;
                border4.MaxHeight = 195;
                border5.MaxHeight = 195;
            }

        }


        /// <summary>
        ///     Event handler that adjusts the maxheights of corresponding card Borders when a makeshift "accordian" Expander style control is collapsed
        /// </summary>
        /// <example> Collapsed=\"Expander_Collapsed2\"/> </example>
        private void Expander_Collapsed2(object sender, RoutedEventArgs e) {

            // from: https://stackoverflow.com/a/419181/12073986
            int cnt = stackpanel2.Children.OfType<Expander>().Count(ex => ex.IsExpanded);
            // A count of 1 means only one card is still open, so each card gets its full height
            // back.
            if (cnt == 1) {
                border3.MaxHeight = 585;
                border4.MaxHeight = 335;
                border5.MaxHeight = 440;
            }

        }


        private void Expander_Expanded3(object sender, RoutedEventArgs e) {

            // this cast will always succeed because these expanders are the only controls that can raise this event
            var thisExpander = sender as Expander;

            // The expander raising the event is excluded, as in the other columns.
            bool otherIsExpanded = stackpanel3.Children.OfType<Expander>().Any(
                ex => ex != thisExpander && ex.IsExpanded);

            if (!otherIsExpanded) // neither expander is expanded
            {
                border6.MaxHeight = 350;
                border7.MaxHeight = 285;
                border8.MaxHeight = 585;
            }
            else {
                // 3 × 195 = 585, the same as border8's height when it is open alone.
                border6.MaxHeight = 195;
                border7.MaxHeight = 195;
                border8.MaxHeight = 195;
            }
        }

        private void Expander_Collapsed3(object sender, RoutedEventArgs e) {

            int cnt = stackpanel3.Children.OfType<Expander>().Count(ex => ex.IsExpanded);
            // A count of 1 means only one card is still open, so the full heights are restored.
            if (cnt == 1) {
                border6.MaxHeight = 350;
                border7.MaxHeight = 285;
                border8.MaxHeight = 585;

            }
        }

        /// <summary>
        /// Alternates background colors on visible setpoints
        /// </summary>
        /// <param name="panel">board panel control</param>
        private void alternateBackground(StackPanel panel) {

            //https://stackoverflow.com/a/13824270/12025263
            int counter = 0;
            // The counter moves only on visible Grid rows, so hidden rows leave no gap in the
            // shading. Children that are not Grids are skipped. The brush cast throws if a
            // resource is missing or is not a SolidColorBrush.
            foreach (var child in panel.Children) {

                //https://stackoverflow.com/a/11483069/12025263
                Grid element = child as Grid;

                if (element != null && element.Visibility == Visibility.Visible) {

                    //https://stackoverflow.com/a/333214/12025263
                    if (counter % 2 == 0)
                        element.Background = (SolidColorBrush)Application.Current.Resources["Brush.BackgroundTableOne"];

                    else
                        element.Background = (SolidColorBrush)Application.Current.Resources["Brush.BackgroundTableTwo"];

                    counter++;

                }

            }

        }

        /// <summary>
        /// callAlternateBackground calls alternateBackground for all stackpanels
        /// </summary>
        private void callAlternateBackground() {

            // Each table is coloured on its own, so shading always starts with
            // Brush.BackgroundTableOne at the top of every table.
            this.alternateBackground(this.tableUnit);
            this.alternateBackground(this.tableInputs);
            this.alternateBackground(this.tableOutputs);
            this.alternateBackground(this.tableAnalogOutputs);
            this.alternateBackground(this.tableSensorInstallation);
            this.alternateBackground(this.tableFan);
            this.alternateBackground(this.tableDigitalOutputPolarity);
            this.alternateBackground(this.tableOptional);

        }

        /// <summary>
        /// This code does something very neat. It checks to see if any of the grid rows are invisible. If they are
        /// they get removed from the rotation when doing the background colors. The way it does this is it scans through
        /// all the panel.Children and sees if any are of grid type. If they are, it subscribes them to the new function 
        /// which then calls corresponding functions to be magical in its coloring backgrounds.
        /// </summary>
        /// <param name="panel"></param>
        private void SubscribeToVisibleChanged(StackPanel panel) {
            // Only direct Grid children are subscribed. Rows nested deeper are not.
            foreach (var child in panel.Children) {
                if (child is Grid element) {
                    element.IsVisibleChanged += Grid_IsVisibleChanged;
                }
            }
        }

        private void Grid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            // The search starts at the row Grid itself. A Grid is not a StackPanel, so the first
            // StackPanel found is the table holding the row.
            StackPanel parentStackPanel = FindParentStackPanel(sender as FrameworkElement);

            if (parentStackPanel != null) {
                ExecuteBackgroundFunctionForVisibleGrids(parentStackPanel);
            }
        }

        private StackPanel FindParentStackPanel(FrameworkElement element) {
            while (element != null) {
                if (element is StackPanel stackPanel) {
                    return stackPanel;
                }
                // A null parent, or one that is not a FrameworkElement, ends the walk and returns
                // null, and then nothing is recoloured.
                element = VisualTreeHelper.GetParent(element) as FrameworkElement;
            }
            return null;
        }

        /// <summary>
        /// Determines which grid is currently visible, and then pushes it to the rotation
        /// Whenever something does a Visibility change [true/false] you can define it correctly
        /// and push it into the rotation to be colored
        /// </summary>
        /// <param name="panel"></param>
        private void ExecuteBackgroundFunctionForVisibleGrids(StackPanel panel) {
            foreach (var child in panel.Children) {
                // The table is recoloured only when at least one row is visible. If every row is
                // hidden, the old backgrounds stay as they were.
                if (child is Grid element && element.Visibility == Visibility.Visible) {
                    alternateBackground(panel);
                    break; // There is no need to continue if we found a visible grid
                }
            }
        }

        #endregion

    }

} // namespace BelroLia.UI.Views
