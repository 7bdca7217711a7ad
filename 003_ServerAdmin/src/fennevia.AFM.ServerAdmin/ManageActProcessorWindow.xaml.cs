/*
 * Lets the user edit the list of field mappings held by a processor config in a modal dialog. The
 * constructor copies the config's mappings into an observable collection that the window binds to,
 * and builds a fixed list of ready-made template mappings. Add and remove requests arrive as
 * routed commands: add opens a context menu of templates and clones the one picked, and remove
 * deletes the chosen entry from the working collection. The config is not touched until one of the
 * two save buttons copies the working collection back into it and closes the dialog with a true
 * result. The caller then reads ValidateAfterClose to learn which save button was used.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;
using fennevia.AFM.Shared;
using System.Windows.Data;

namespace fennevia.AFM.ServerAdmin
{
    /// <summary>
    /// Interaction logic for ManageActProcessorWindow.xaml
    /// </summary>
    public partial class ManageActProcessorWindow : Window
    {
        #region Commands

        /// <summary>
        /// Static so the XAML command bindings and buttons can refer to one shared instance; the
        /// handlers below tell the commands apart by reference equality against these fields.
        /// </summary>
        public static RoutedCommand AddNewMapping = new RoutedCommand();
        /// <summary>
        /// Enabled only when the command parameter is a mapping, so a remove control bound to a
        /// row's own mapping stays disabled when it has none.
        /// </summary>
        public static RoutedCommand RemoveMapping = new RoutedCommand();

        #endregion

        #region Dependency Properties

        /// <summary>
        /// Backing store for the working mapping collection that the list view binds to; it
        /// defaults to null and is replaced with a fresh collection by the config-taking
        /// constructor.
        /// </summary>
        public static readonly DependencyProperty CurrentMappingProperty =
            DependencyProperty.Register(
                "CurrentMapping", 
                typeof(ObservableCollection<ActProcessorMapping>), 
                typeof(ManageActProcessorWindow), 
                new UIPropertyMetadata(null)
                );
        
        #endregion

        #region private members

        /// <summary>
        /// Template mappings offered in the add menu; they are never added to the working list
        /// themselves, only clones of them, so editing an added entry cannot change a template.
        /// </summary>
        List<ActProcessorMapping> DefaultMappingList { get; set; }
        
        /// <summary>
        /// The config passed to the constructor; its mapping list is rewritten only by the save
        /// handlers, so cancelling leaves its list of entries as it was.
        /// </summary>
        ActProcessorConfig CurrentConfig { get; set; }

        #endregion

        #region public members

        /// <summary>
        /// CLR wrapper over the dependency property; WPF bindings read and write the property value
        /// directly, so logic added to these accessors would be skipped by them.
        /// </summary>
        public ObservableCollection<ActProcessorMapping> CurrentMapping
        {
            // The cast fails only if something stores a value of another type; null passes
            // through, as it does before the constructor assigns a collection.
            get { return (ObservableCollection<ActProcessorMapping>)GetValue(CurrentMappingProperty); }
            set { SetValue(CurrentMappingProperty, value); }
        }

        /// <summary>
        /// True if you want to validate after closing. Only valid when DialogResult is true.
        /// </summary>
        public bool ValidateAfterClose { get; private set; }

        /// <summary>
        /// For blend and initialization purposes only.
        /// </summary>
        public ManageActProcessorWindow()
        {
        }

        /// <summary>
        /// Expects a non-null config with a non-null mapping list; a null argument fails with a
        /// NullReferenceException at the foreach, after CurrentConfig has already been assigned.
        /// </summary>
        public ManageActProcessorWindow(ActProcessorConfig currentConfig)
        {
            // Must run first so the named XAML elements used by the handlers, such as the add
            // button and list view, exist.
            this.InitializeComponent();

            // Kept so the save handlers can write the edited list back into the same object the
            // caller owns.
            CurrentConfig = currentConfig;

            // Reset explicitly so a window closed by cancel reports no validation request.
            ValidateAfterClose = false;

            // A new collection is assigned rather than filling the config's list directly, so
            // additions and removals in the UI stay separate from the config until save.
            CurrentMapping = new ObservableCollection<ActProcessorMapping>();

            // Copies entries in their existing order; an empty config mapping list gives an empty
            // working list.
            foreach (ActProcessorMapping mapping in currentConfig.Mapping)
            {
                CurrentMapping.Add(mapping);
            }

            // Built anew for each window; the order of the Add calls below is the order the
            // templates appear in the add menu, 26 entries in all.
            this.DefaultMappingList = new List<ActProcessorMapping>();

            // Entries whose date range type is All set no offset, so their offset keeps the
            // property's default value.
            this.DefaultMappingList.Add(
                new ActProcessorMapping
                {
                    IsEnabled = true,
                    DisplayName = "Total Sales",
                    MyobSourceTableName = "Sales",
                    MyobSourceFieldName = "TotalInvoiced",
                    AggregateType = AggregateType.Sum,
                    AggregateDateRangeType = AggregateDateRangeType.All,
                    ActDestFieldName = "MYOB Total Sales",
                    ActDestFieldDataType = ActFieldDataType.Currency
                }
                );

            // The month, quarter and financial-year groups each come as three entries that differ
            // only in offset (This, Last, Previous) and in their display and destination names.
            this.DefaultMappingList.Add(
                new ActProcessorMapping
                {
                    IsEnabled = true,
                    DisplayName = "Sales this month",
                    MyobSourceTableName = "Sales",
                    MyobSourceFieldName = "TotalInvoiced",
                    AggregateType = AggregateType.Sum,
                    AggregateDateRangeType = AggregateDateRangeType.Month,
                    AggregateDateRangeOffset = AggregateDateRangeOffset.This,
                    ActDestFieldName = "MYOB Sales this month",
                    ActDestFieldDataType = ActFieldDataType.Currency
                }
                );

            this.DefaultMappingList.Add(
                new ActProcessorMapping
                {
                    IsEnabled = true,
                    DisplayName = "Sales last month",
                    MyobSourceTableName = "Sales",
                    MyobSourceFieldName = "TotalInvoiced",
                    AggregateType = AggregateType.Sum,
                    AggregateDateRangeType = AggregateDateRangeType.Month,
                    AggregateDateRangeOffset = AggregateDateRangeOffset.Last,
                    ActDestFieldName = "MYOB Sales last month",
                    ActDestFieldDataType = ActFieldDataType.Currency
                }
                );

            this.DefaultMappingList.Add(
                new ActProcessorMapping
                {
                    IsEnabled = true,
                    DisplayName = "Sales previous month",
                    MyobSourceTableName = "Sales",
                    MyobSourceFieldName = "TotalInvoiced",
                    AggregateType = AggregateType.Sum,
                    AggregateDateRangeType = AggregateDateRangeType.Month,
                    AggregateDateRangeOffset = AggregateDateRangeOffset.Previous,
                    ActDestFieldName = "MYOB Sales prev month",
                    ActDestFieldDataType = ActFieldDataType.Currency
                }
                );

            this.DefaultMappingList.Add(
                new ActProcessorMapping
                {
                    IsEnabled = true,
                    DisplayName = "Sales this quarter",
                    MyobSourceTableName = "Sales",
                    MyobSourceFieldName = "TotalInvoiced",
                    AggregateType = AggregateType.Sum,
                    AggregateDateRangeType = AggregateDateRangeType.Quarter,
                    AggregateDateRangeOffset = AggregateDateRangeOffset.This,
                    ActDestFieldName = "MYOB Sales this quarter",
                    ActDestFieldDataType = ActFieldDataType.Currency
                }
                );

            this.DefaultMappingList.Add(
                new ActProcessorMapping
                {
                    IsEnabled = true,
                    DisplayName = "Sales last quarter",
                    MyobSourceTableName = "Sales",
                    MyobSourceFieldName = "TotalInvoiced",
                    AggregateType = AggregateType.Sum,
                    AggregateDateRangeType = AggregateDateRangeType.Quarter,
                    AggregateDateRangeOffset = AggregateDateRangeOffset.Last,
                    ActDestFieldName = "MYOB Sales last quarter",
                    ActDestFieldDataType = ActFieldDataType.Currency
                }
                );

            this.DefaultMappingList.Add(
                new ActProcessorMapping
                {
                    IsEnabled = true,
                    DisplayName = "Sales previous quarter",
                    MyobSourceTableName = "Sales",
                    MyobSourceFieldName = "TotalInvoiced",
                    AggregateType = AggregateType.Sum,
                    AggregateDateRangeType = AggregateDateRangeType.Quarter,
                    AggregateDateRangeOffset = AggregateDateRangeOffset.Previous,
                    ActDestFieldName = "MYOB Sales prev quarter",
                    ActDestFieldDataType = ActFieldDataType.Currency
                }
                );

            this.DefaultMappingList.Add(
                new ActProcessorMapping
                {
                    IsEnabled = true,
                    DisplayName = "Sales this financial year",
                    MyobSourceTableName = "Sales",
                    MyobSourceFieldName = "TotalInvoiced",
                    AggregateType = AggregateType.Sum,
                    AggregateDateRangeType = AggregateDateRangeType.Year,
                    AggregateDateRangeOffset = AggregateDateRangeOffset.This,
                    ActDestFieldName = "MYOB Sales this FY",
                    ActDestFieldDataType = ActFieldDataType.Currency
                }
                );

            this.DefaultMappingList.Add(
                new ActProcessorMapping
                {
                    IsEnabled = true,
                    DisplayName = "Sales last financial year",
                    MyobSourceTableName = "Sales",
                    MyobSourceFieldName = "TotalInvoiced",
                    AggregateType = AggregateType.Sum,
                    AggregateDateRangeType = AggregateDateRangeType.Year,
                    AggregateDateRangeOffset = AggregateDateRangeOffset.Last,
                    ActDestFieldName = "MYOB Sales last FY",
                    ActDestFieldDataType = ActFieldDataType.Currency
                }
                );

            this.DefaultMappingList.Add(
                new ActProcessorMapping
                {
                    IsEnabled = true,
                    DisplayName = "Sales previous financial year",
                    MyobSourceTableName = "Sales",
                    MyobSourceFieldName = "TotalInvoiced",
                    AggregateType = AggregateType.Sum,
                    AggregateDateRangeType = AggregateDateRangeType.Year,
                    AggregateDateRangeOffset = AggregateDateRangeOffset.Previous,
                    ActDestFieldName = "MYOB Sales prev FY",
                    ActDestFieldDataType = ActFieldDataType.Currency
                }
                );

            // Same source field as the sales totals but with a Max aggregate, giving the single
            // largest value instead of a sum.
            this.DefaultMappingList.Add(
                new ActProcessorMapping
                {
                    IsEnabled = true,
                    DisplayName = "Highest Sale Amount",
                    MyobSourceTableName = "Sales",
                    MyobSourceFieldName = "TotalInvoiced",
                    AggregateType = AggregateType.Max,
                    AggregateDateRangeType = AggregateDateRangeType.All,
                    ActDestFieldName = "MYOB Highest Sale Amount",
                    ActDestFieldDataType = ActFieldDataType.Currency
                }
                );

            // Uses the Last aggregate over all dates rather than a sum, so it yields one value
            // instead of a total.
            this.DefaultMappingList.Add(
                new ActProcessorMapping
                {
                    IsEnabled = true,
                    DisplayName = "Last Sale Amount",
                    MyobSourceTableName = "Sales",
                    MyobSourceFieldName = "TotalInvoiced",
                    AggregateType = AggregateType.Last,
                    AggregateDateRangeType = AggregateDateRangeType.All,
                    ActDestFieldName = "MYOB Last Sale Amount",
                    ActDestFieldDataType = ActFieldDataType.Currency
                }
                );

            // Reads the TotalPaid source field instead of TotalInvoiced; only this and the next
            // template do.
            this.DefaultMappingList.Add(
                new ActProcessorMapping
                {
                    IsEnabled = true,
                    DisplayName = "Paid this month",
                    MyobSourceTableName = "Sales",
                    MyobSourceFieldName = "TotalPaid",
                    AggregateType = AggregateType.Sum,
                    AggregateDateRangeType = AggregateDateRangeType.Month,
                    AggregateDateRangeOffset = AggregateDateRangeOffset.This,
                    ActDestFieldName = "MYOB Paid this month",
                    ActDestFieldDataType = ActFieldDataType.Currency
                }
                );

            this.DefaultMappingList.Add(
                new ActProcessorMapping
                {
                    IsEnabled = true,
                    DisplayName = "Paid last month",
                    MyobSourceTableName = "Sales",
                    MyobSourceFieldName = "TotalPaid",
                    AggregateType = AggregateType.Sum,
                    AggregateDateRangeType = AggregateDateRangeType.Month,
                    AggregateDateRangeOffset = AggregateDateRangeOffset.Last,
                    ActDestFieldName = "MYOB Paid last month",
                    ActDestFieldDataType = ActFieldDataType.Currency
                }
                );

            // The four aging buckets, 0-30, 31-60, 61-90 and over 90, share the OutstandingBalance
            // source field and a None offset, and differ only in date range type and names.
            this.DefaultMappingList.Add(
                new ActProcessorMapping
                {
                    IsEnabled = true,
                    DisplayName = "Outstanding 0-30 days since invoice date",
                    MyobSourceTableName = "Sales",
                    MyobSourceFieldName = "OutstandingBalance",
                    AggregateType = AggregateType.Sum,
                    AggregateDateRangeType = AggregateDateRangeType.Days0To30,
                    AggregateDateRangeOffset = AggregateDateRangeOffset.None,
                    ActDestFieldName = "MYOB Outstanding 0 to 30",
                    ActDestFieldDataType = ActFieldDataType.Currency
                }
                );

            this.DefaultMappingList.Add(
                new ActProcessorMapping
                {
                    IsEnabled = true,
                    DisplayName = "Outstanding 31-60 days since invoice date",
                    MyobSourceTableName = "Sales",
                    MyobSourceFieldName = "OutstandingBalance",
                    AggregateType = AggregateType.Sum,
                    AggregateDateRangeType = AggregateDateRangeType.Days31To60,
                    AggregateDateRangeOffset = AggregateDateRangeOffset.None,
                    ActDestFieldName = "MYOB Outstanding 31 to 60",
                    ActDestFieldDataType = ActFieldDataType.Currency
                }
                );

            this.DefaultMappingList.Add(
                new ActProcessorMapping
                {
                    IsEnabled = true,
                    DisplayName = "Outstanding 61-90 days since invoice date",
                    MyobSourceTableName = "Sales",
                    MyobSourceFieldName = "OutstandingBalance",
                    AggregateType = AggregateType.Sum,
                    AggregateDateRangeType = AggregateDateRangeType.Days61To90,
                    AggregateDateRangeOffset = AggregateDateRangeOffset.None,
                    ActDestFieldName = "MYOB Outstanding 61 to 90",
                    ActDestFieldDataType = ActFieldDataType.Currency
                }
                );

            this.DefaultMappingList.Add(
                new ActProcessorMapping
                {
                    IsEnabled = true,
                    DisplayName = "Outstanding over 90 days since invoice date",
                    MyobSourceTableName = "Sales",
                    MyobSourceFieldName = "OutstandingBalance",
                    AggregateType = AggregateType.Sum,
                    AggregateDateRangeType = AggregateDateRangeType.DaysOver90,
                    AggregateDateRangeOffset = AggregateDateRangeOffset.None,
                    ActDestFieldName = "MYOB Outstanding over 90",
                    ActDestFieldDataType = ActFieldDataType.Currency
                }
                );

            // Same field and aggregate as the aging buckets but over all dates, giving the overall
            // outstanding sum.
            this.DefaultMappingList.Add(
                new ActProcessorMapping
                {
                    IsEnabled = true,
                    DisplayName = "Outstanding Total",
                    MyobSourceTableName = "Sales",
                    MyobSourceFieldName = "OutstandingBalance",
                    AggregateType = AggregateType.Sum,
                    AggregateDateRangeType = AggregateDateRangeType.All,
                    AggregateDateRangeOffset = AggregateDateRangeOffset.None,
                    ActDestFieldName = "MYOB Outstanding total",
                    ActDestFieldDataType = ActFieldDataType.Currency
                }
                );

            // The only template that sets UsesMinValue and MinValue; every other template leaves
            // both at their defaults.
            this.DefaultMappingList.Add(
                new ActProcessorMapping
                {
                    IsEnabled = true,
                    DisplayName = "First Sale Date",
                    MyobSourceTableName = "Sales",
                    MyobSourceFieldName = "Date",
                    AggregateType = AggregateType.Min,
                    AggregateDateRangeType = AggregateDateRangeType.All,
                    ActDestFieldName = "MYOB First Sale",
                    ActDestFieldDataType = ActFieldDataType.DateTime,
                    UsesMinValue = true,
                    MinValue = 0
                }
                );

            // Takes the Date source field with the Last aggregate and writes a DateTime
            // destination field.
            this.DefaultMappingList.Add(
                new ActProcessorMapping
                {
                    IsEnabled = true,
                    DisplayName = "Last Sale Date",
                    MyobSourceTableName = "Sales",
                    MyobSourceFieldName = "Date",
                    AggregateType = AggregateType.Last,
                    AggregateDateRangeType = AggregateDateRangeType.All,
                    ActDestFieldName = "MYOB Last Sale",
                    ActDestFieldDataType = ActFieldDataType.DateTime
                }
                );

            this.DefaultMappingList.Add(
                new ActProcessorMapping
                {
                    IsEnabled = true,
                    DisplayName = "Highest Sale Date",
                    MyobSourceTableName = "Sales",
                    MyobSourceFieldName = "TotalInvoiced",
                    AggregateType = AggregateType.Max,
                    AggregateDateRangeType = AggregateDateRangeType.All,
                    ActDestFieldName = "MYOB Highest Date",
                    ActDestFieldDataType = ActFieldDataType.DateTime
                }
                );

            // Character destination fields receive the SalesPersonID value; this entry and the
            // next differ only in using the Last or First aggregate.
            this.DefaultMappingList.Add(
                new ActProcessorMapping
                {
                    IsEnabled = true,
                    DisplayName = "Last Sale By (sales person)",
                    MyobSourceTableName = "Sales",
                    MyobSourceFieldName = "SalesPersonID",
                    AggregateType = AggregateType.Last,
                    AggregateDateRangeType = AggregateDateRangeType.All,
                    ActDestFieldName = "MYOB Last Sale By",
                    ActDestFieldDataType = ActFieldDataType.Character
                }
                );

            this.DefaultMappingList.Add(
                new ActProcessorMapping
                {
                    IsEnabled = true,
                    DisplayName = "First Sale By (sales person)",
                    MyobSourceTableName = "Sales",
                    MyobSourceFieldName = "SalesPersonID",
                    AggregateType = AggregateType.First,
                    AggregateDateRangeType = AggregateDateRangeType.All,
                    ActDestFieldName = "MYOB First Sale By",
                    ActDestFieldDataType = ActFieldDataType.Character
                }
                );

            // Reads from the Customers table rather than Sales; with a Min aggregate over all
            // dates it yields one value.
            this.DefaultMappingList.Add(
                new ActProcessorMapping
                {
                    IsEnabled = true,
                    DisplayName = "MYOB Customer Card Identification",
                    MyobSourceTableName = "Customers",
                    MyobSourceFieldName = "CardIdentification",
                    AggregateType = AggregateType.Min,
                    AggregateDateRangeType = AggregateDateRangeType.All,
                    ActDestFieldName = "MYOB Customer Card Identification",
                    ActDestFieldDataType = ActFieldDataType.Character
                }
                );

            // The only template with a YesNo destination type, taking the First value of the
            // OnHold field.
            this.DefaultMappingList.Add(
                new ActProcessorMapping
                {
                    IsEnabled = true,
                    DisplayName = "Credit On Hold",
                    MyobSourceTableName = "Customers",
                    MyobSourceFieldName = "OnHold",
                    AggregateType = AggregateType.First,
                    AggregateDateRangeType = AggregateDateRangeType.All,
                    ActDestFieldName = "MYOB Customer Credit On Hold",
                    ActDestFieldDataType = ActFieldDataType.YesNo
                }
                );
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// The native window handle exists once source initialization is raised, so the minimize
        /// and maximize buttons are hidden here rather than in the constructor; the base call runs
        /// first so the normal handling is done before the change.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            WindowExtensions.HideMinimizeAndMaximizeButtons(this);
        }

        #region XAML event handlers

        /// <summary>
        /// Setting DialogResult closes a window opened with ShowDialog and returns false to the
        /// caller; the working collection is discarded and the config's mapping list is left as it
        /// was.
        /// </summary>
        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Throws InvalidOperationException if the window was not opened as a dialog, which
                // the catch below passes to the logging helper.
                this.DialogResult = false;
            }
            catch (Exception ex)
            {
                ClientLogging.HandleException(ex, true);
            }
        }

        /// <summary>
        /// Any command not matched here leaves CanExecute at its default of false, so controls
        /// bound to it are disabled.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            try
            {
                // Adding is always allowed because it only opens the template menu.
                if (e.Command == ManageActProcessorWindow.AddNewMapping)
                {
                    e.CanExecute = true;
                }
                else if (e.Command == ManageActProcessorWindow.RemoveMapping && e.Parameter is ActProcessorMapping)
                {
                    e.CanExecute = true;
                }
            }
            catch (Exception ex)
            {
                ClientLogging.HandleException(ex, true);
            }
        }

        /// <summary>
        /// Add does not create an entry by itself; the entry is created later in ContextMenu_Click
        /// when a template is picked.
        /// </summary>
        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (e.Command == ManageActProcessorWindow.AddNewMapping)
                {
                    // The template list is assigned each time before opening, so the menu always
                    // shows DefaultMappingList in its built order.
                    this.addNewButton.ContextMenu.ItemsSource = this.DefaultMappingList;
                    // Opening the menu in code means the user need not right-click the button to
                    // see the templates.
                    this.addNewButton.ContextMenu.IsOpen = true;
                }
                else if (e.Command == ManageActProcessorWindow.RemoveMapping)
                {
                    // The direct cast is covered by CommandBinding_CanExecute, which enables this
                    // command only when the parameter is a mapping.
                    ActProcessorMapping mapping = (ActProcessorMapping)e.Parameter;
                    // A mapping not in the working list, for example one already removed, makes
                    // this a no-op.
                    if (this.CurrentMapping.Contains(mapping))
                    {
                        this.CurrentMapping.Remove(mapping);
                    }
                }
            }
            catch (Exception ex)
            {
                ClientLogging.HandleException(ex, true);
            }
        }

        /// <summary>
        /// Handles clicks bubbling up from the add menu; the clicked item's DataContext is the
        /// template it was generated for.
        /// </summary>
        private void ContextMenu_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clicks whose source is not a framework element carrying a mapping are ignored,
                // so nothing is added for them.
                if (e.OriginalSource is FrameworkElement && (e.OriginalSource as FrameworkElement).DataContext is ActProcessorMapping)
                {
                    ActProcessorMapping defaultMapping = (ActProcessorMapping)(e.OriginalSource as FrameworkElement).DataContext;

                    // Cloning gives each pick its own mapping object; picking the same template
                    // twice adds two separate entries and leaves the template unchanged.
                    ActProcessorMapping newMapping = defaultMapping.Clone();

                    // New entries go to the end of the working list; saving keeps this order.
                    this.CurrentMapping.Add(newMapping);

                    // The default view is the one shared by bindings that use the collection
                    // directly, so moving its current item can move the selection of controls tied
                    // to that current item.
                    ICollectionView view = CollectionViewSource.GetDefaultView(this.CurrentMapping);
                    if (view != null)
                    {
                        // Makes the freshly added entry current, so a control following the view's
                        // current item moves to it.
                        view.MoveCurrentTo(newMapping);
                    }
                }
            }
            catch (Exception ex)
            {
                ClientLogging.HandleException(ex, true);
            }
        }

        /// <summary>
        /// Focusing an editor inside a row selects that row, so the row being edited and the
        /// selected row stay the same.
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only sources whose DataContext is a mapping, as a row's text box is, trigger
                // selection; other focus events are ignored.
                if (e.OriginalSource is FrameworkElement && (e.OriginalSource as FrameworkElement).DataContext is ActProcessorMapping)
                {
                    ActProcessorMapping mapping = (ActProcessorMapping)(e.OriginalSource as FrameworkElement).DataContext;
                    // Looks up the ListViewItem that WPF generated for this mapping, since
                    // selection is set on the row container, not on the data item.
                    ListViewItem lvi = (ListViewItem)this.currentMappingListView.ItemContainerGenerator.ContainerFromItem(mapping);
                    lvi.IsSelected = true;
                }

            }
            catch (Exception ex)
            {
                ClientLogging.HandleException(ex, true);
            }
        }

        /// <summary>
        /// Replaces the config's mapping entries with the working list in its current order, then
        /// closes with a true result and no validation request.
        /// </summary>
        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clearing before adding makes the saved list equal to the working list; removed
                // entries disappear and no entry appears twice.
                CurrentConfig.Mapping.Clear();
                CurrentConfig.Mapping.AddRange(this.CurrentMapping);

                this.ValidateAfterClose = false;
                // Set after the config is written, so the caller sees the updated mappings as soon
                // as ShowDialog returns true.
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                ClientLogging.HandleException(ex, true);
            }
        }

        /// <summary>
        /// Same write-back as saveButton_Click, but sets ValidateAfterClose to true so the caller
        /// knows to run a validation pass.
        /// </summary>
        private void saveValidateButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CurrentConfig.Mapping.Clear();
                // Copies entries in display order, including clones added from templates during
                // this session.
                CurrentConfig.Mapping.AddRange(this.CurrentMapping);

                this.ValidateAfterClose = true;
                // ValidateAfterClose is set before DialogResult so the flag is already in place
                // when the dialog closes and the caller reads it.
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                ClientLogging.HandleException(ex, true);
            }
        }

        #endregion

        #endregion

    }

}
