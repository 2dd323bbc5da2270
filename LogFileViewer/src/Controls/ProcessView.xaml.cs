/*
 * Shows one ProcessRun as a grid with a Type column, a Logged At column and one column per process
 * parameter. It lets the user move between set-value rows, search for values outside a tolerance
 * band, jump to a time of day, plot parameters on four graphs, and save or restore column layouts,
 * tolerance bands and colours. Setting Log moves the run's event subscriptions to this view. A
 * Reset of the run's Rows collection builds or reuses the parameter columns, restores the saved
 * layout and tolerances, and selects the first row. The navigation buttons scan rows on
 * thread-pool threads and hand the chosen row to SelectRow, which applies it on the dispatcher.
 * StartBusy and EndBusy toggle the run's busy flag around each scan, while _loading keeps layout
 * loads from saving the layout back.
 */
using System;

using System.Linq;
using LogFileViewer.Models;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using Telerik.Windows.Controls.GridView;
using System.Windows.Threading;
using System.Threading;
using System.Windows.Input;
using System.Collections.Generic;

using System.Collections.Specialized;
using System.Globalization;
using System.Windows.Data;

using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.IO;
using System.Xml.Serialization;
using DRADANIX.DebugLogging;

using Telerik.Windows.Controls;
using DRADANIX.ParameterModels.Models;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using GridViewColumn = Telerik.Windows.Controls.GridViewColumn;
namespace LogFileViewer.Controls
{
    /// <summary>
    /// Interaction logic for ProcessView.xaml
    /// </summary>
    public partial class ProcessView : UserControl
    {
        /// <summary>
        /// The run being displayed. Its change callback unhooks the view from the previous run and
        /// hooks it to the new one, so Rows resets and row-selection events from a replaced run no
        /// longer reach the view.
        /// </summary>
        public static readonly DependencyProperty LogProperty
            = DependencyProperty.Register("Log", typeof(ProcessRun), typeof(ProcessView),
            new FrameworkPropertyMetadata(null, OnLogPropertyChanged));

        public ProcessRun Log
        {
            get { return (ProcessRun)GetValue(LogProperty); }
            set { SetValue(LogProperty, value); }
        }

        /// <summary>
        /// Set true when the run raises DataLoadStarted, and set false when its Rows collection is
        /// reset. This is separate from Log.IsBusy, which the navigation buttons raise and clear.
        /// </summary>
        public BooleanParameterModel IsBusy { get; private set; }
        public List<string> GraphOptionsList { get; private set; }
        public List<string> GraphToleranceList { get; private set; }
        /// <summary>
        /// An index into GraphOptionsList, which is filled from Enum.GetValues order, so casting it
        /// back to GraphModeEnum gives the matching mode only while the enum values run 0, 1, 2 and
        /// so on in that order.
        /// </summary>
        public IntParameterModel GraphOptionsValue { get; private set; }
        /// <summary>
        /// Index into GraphToleranceList, cast to GraphToleranceEnum in
        /// GraphTolerances_SelectionChanged under the same rule that the enum values count up from
        /// zero.
        /// </summary>
        public IntParameterModel GraphToleranceValue { get; private set; }
        /// <summary>
        /// Brushes for the low and high ends of the tolerance display. Both must hold
        /// SolidColorBrush values, because Colour_ValueChanged casts them to read the colours it
        /// saves.
        /// </summary>
        public ObjectParameterModel ColdColour { get; private set; }
        public ObjectParameterModel WarmColour { get; private set; }

        public BooleanParameterModel FollowData { get; private set; }
        /// <summary>
        /// Passed to Log.GraphParameter together with the graph mode each time a parameter is
        /// plotted. The constructor limits it to 0 through 32767.
        /// </summary>
        public IntParameterModel DerivativeWindow { get; private set; }

        /// <summary>
        /// Reads the user's graph mode straight from the selected list index, so it depends on the
        /// list and the enum staying in step.
        /// </summary>
        private GraphModeEnum GraphMode
        {
            get
            {
                return (GraphModeEnum)GraphOptionsValue.Value;
            }
        }

        /// <summary>
        /// Paths of column layout files loaded through the Load Columns dialog, created with a
        /// capacity argument of 10. The constructor loads it from disk, and MainGrid_ColumnsLoad
        /// saves it after each addition.
        /// </summary>
        private MRUCollection _recentColumnFiles = new MRUCollection(10);

        public MRUCollection RecentColumnFiles
        {
            get
            {
                return _recentColumnFiles;
            }
        }

        /// <summary>
        /// Registered without a default value or change callback, so it stays null until something
        /// outside this class sets it.
        /// </summary>
        public static readonly DependencyProperty RecentSelectionFilesProperty
            = DependencyProperty.Register("RecentSelectionFiles", typeof(MRUCollection), typeof(ProcessView));

        /// <summary>
        /// The recent parameter selection files offered by the Load Traces button.
        /// </summary>
        public MRUCollection RecentSelectionFiles
        {
            get { return (MRUCollection)GetValue(RecentSelectionFilesProperty); }
            set { SetValue(RecentSelectionFilesProperty, value); }
        }

        /// <summary>
        /// The colour handlers are attached before LoadColours runs, but _loadingColours stops them
        /// from writing back the file just read. DataContext is the control itself, so the XAML
        /// binds to the parameter models created here.
        /// </summary>
        public ProcessView()
        {
            InitializeComponent();
        
            IsBusy = new BooleanParameterModel(false);

            ColdColour = new ObjectParameterModel(Brushes.Blue);
            ColdColour.ValueChanged += Colour_ValueChanged;
            WarmColour = new ObjectParameterModel(Brushes.Red);
            WarmColour.ValueChanged += Colour_ValueChanged;
            // When no saved colours exist, blue stays cold and red stays warm.
            LoadColours();

            SetpointRow = new ObjectParameterModel(null);
            GraphOptionsValue = new IntParameterModel(0);
            GraphToleranceValue = new IntParameterModel(0);
            FollowData = new BooleanParameterModel(false);
            FilterText = new StringParameterModel("");

            GraphOptionsList = new List<string>();
            foreach (var o in Enum.GetValues(typeof(GraphModeEnum)))
                GraphOptionsList.Add(EnumHumanifier.GetEnumValueDescription(o));
            GraphToleranceList = new List<string>();
            foreach (var o in Enum.GetValues(typeof(GraphToleranceEnum)))
                GraphToleranceList.Add(EnumHumanifier.GetEnumValueDescription(o));

            // Window starts at 1 and is bounded to the non-negative short range.
            DerivativeWindow = new IntParameterModel(1) { Min = 0, Max = 32767 };

            this.DataContext = this;

            // The graph button's menu is built in code and given the same theme as GraphButton.
            // Its items are recreated on every opening by OnButtonMenuOpened.
            _buttonMenu = new RadContextMenu();
            StyleManager.SetTheme(_buttonMenu, StyleManager.GetTheme(GraphButton));
            _buttonMenu.Opened += OnButtonMenuOpened;
            _buttonMenu.ItemClick += OnButtonMenuItemClick;

            RadContextMenu.SetContextMenu(GraphButton, _buttonMenu);

            // Loads the recent layout list by this bare file name, the same name
            // MainGrid_ColumnsLoad saves it under.
            RecentColumnFiles.Load("RecentColumnFiles.dat");

        }

        #region Handle Busy and Data Load Events


        /// <summary>
        /// The run may raise this from a worker thread. The call is marshalled to the dispatcher
        /// with a blocking Invoke before IsBusy is touched, and IsBusy is cleared again when Rows
        /// is reset.
        /// </summary>
        private void DataLoadStarted(object sender, EventArgs e)
        {
            if (this.Dispatcher != null && !this.Dispatcher.CheckAccess())
                this.Dispatcher.Invoke((Action)(() => DataLoadStarted(sender, e)));
            else
            {
                IsBusy.Value = true;
            }
        }

        private void DataLoaded(object sender, EventArgs e)
        {
            if (this.Dispatcher != null && !this.Dispatcher.CheckAccess())
                this.Dispatcher.Invoke((Action)(() => DataLoaded(sender, e)));
            else
            {
                
            }
        }

        /// <summary>
        /// The view's handlers move from the old run to the new one, so only the run shown drives
        /// the view.
        /// </summary>
        private static void OnLogPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var view = sender as ProcessView;
            if (view == null) return;

            var old = e.OldValue as ProcessRun;
            if (old != null)
            {
                old.DataLoadStarted -= view.DataLoadStarted;
                old.DataLoaded -= view.DataLoaded;
                old.RowSelected -= view.RowSelected;
                old.BeforeDataUpdate -= view.BeforeDataUpdate;
                old.AfterDataUpdate -= view.AfterDataUpdate;
                old.Rows.CollectionChanged -= view.LogPropertyChanged;
            }

            var run = e.NewValue as ProcessRun;
            // A null new run leaves the view with no subscriptions at all, so the grid keeps
            // whatever columns it last built until another run is set.
            if (run != null)
            {
                run.DataLoadStarted += view.DataLoadStarted;
                run.DataLoaded += view.DataLoaded;
                run.RowSelected += view.RowSelected;
                run.BeforeDataUpdate += view.BeforeDataUpdate;
                run.AfterDataUpdate += view.AfterDataUpdate;
                run.Rows.CollectionChanged += view.LogPropertyChanged;
            }
        }

        #endregion

        #region Data Binding Management
        /// <summary>
        /// The setter calls SetRowData directly, and the registered change callback calls it as
        /// well. A changed value set here therefore refreshes the step and setpoint display twice.
        /// Bindings that set the property skip this setter and rely on the callback alone.
        /// </summary>
        public ProcessRow SelectedRow
        {
            get { return (ProcessRow)GetValue(SelectedRowProperty); }
            set
            {
                SetValue(SelectedRowProperty, value);
                SetRowData();
            }
        }

        public static readonly DependencyProperty SelectedRowProperty
            = DependencyProperty.Register("SelectedRow", typeof(ProcessRow), typeof(ProcessView),
                          new FrameworkPropertyMetadata(null, OnSelectedRowPropertyChanged));


        

        /// <summary>
        /// Only a Reset of Rows rebuilds columns; adds, removes and replaces are ignored here. The
        /// first Reset builds the two fixed columns and one column per parameter. Later Resets
        /// reuse existing parameter columns by position, add any that are missing and trim extras
        /// from the end. Grid column n always shows parameter n - 2 through a binding to Values[n -
        /// 2].
        /// </summary>
        private void LogPropertyChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                if (e.Action == NotifyCollectionChangedAction.Reset)
                {
                    IsBusy.Value = false;
                    if (this.Dispatcher != null)
                    {
                        // Dispatcher processing is suspended while columns are cleared, added and
                        // removed, and it resumes when the using block ends.
                        using (Dispatcher.DisableProcessing())
                        {
                            // A snapshot of the parameters, so the column loops below work on a
                            // fixed list.
                            var parameters = new List<ProcessParameter>(Log.Parameters);
                            var cellStyleSelector = this.Resources["GridCellFormatter"] as StyleSelector;
                            // Fewer than two columns means the Type and Logged At columns are not
                            // present yet, so the grid is built from nothing.
                            if (MainGrid.Columns.Count < 2)
                            {
                                MainGrid.Columns.Clear();
                                MainGrid.Columns.Add(new GridViewDataColumn()
                                {
                                    Header = "Type",
                                    DataMemberBinding = new Binding("Type"),
                                    Width = 80,
                                    Background = new SolidColorBrush(Color.FromRgb(201, 201, 151))
                                });
                                MainGrid.Columns.Add(new GridViewDataColumn()
                                {
                                    Header = "Logged At",
                                    DataFormatString = "{0:HH:mm:ss}",
                                    DataMemberBinding = new Binding("Time"),
                                    Width = 80,
                                    Background = new SolidColorBrush(Color.FromRgb(201, 201, 151))
                                });
                                var colNo = 0;
                                DRADANIX.DebugLogging.Log.AddEntry("Process View", "Adding Parameters");
                                foreach (var parameter in parameters)
                                {
                                    // The initializer assigns DataIndex before the binding path
                                    // increments colNo, so both use the same number. For example,
                                    // the third parameter gets DataIndex 2, binding Values[2], and
                                    // lands in grid column 4 after the two fixed columns.
                                    var col = new ExtGridViewDataColumn()
                                        {
                                            DataIndex = colNo,
                                            Header = parameter.Field.Name,
                                            DataMemberBinding = new Binding(string.Format("Values[{0}]", colNo++)),
                                            Width = 80,
                                            TextAlignment = TextAlignment.Right,
                                            Tag = this,
                                            CellStyleSelector = cellStyleSelector,
                                            Parameter = parameter
                                        };


                                    MainGrid.Columns.Add(col);
                                }
                                DRADANIX.DebugLogging.Log.AddEntry("Process View", "Parameters Added");

                            }
                            else
                            {
                                // Starts at 2 to skip the fixed columns. For example, with five
                                // parameters and a grid of four columns, columns 2 and 3 are
                                // reused for parameters 0 and 1, and columns 4 to 6 are added for
                                // parameters 2 to 4.
                                var colNo = 2;
                                foreach (var parameter in parameters)
                                {
                                    ExtGridViewDataColumn col;
                                    if (MainGrid.Columns.Count <= colNo)
                                    {
                                        col = new ExtGridViewDataColumn()
                                            {
                                                DataIndex = colNo - 2,
                                                Header = parameter.Field.Name,
                                                DataMemberBinding = new Binding(string.Format("Values[{0}]", colNo - 2)),
                                                Width = 80,
                                                TextAlignment = TextAlignment.Right,
                                                Tag = this,
                                                CellStyleSelector = cellStyleSelector,
                                                Parameter = parameter
                                            };

                                        MainGrid.Columns.Add(col);
                                    }
                                    else
                                    {
                                        // A reused column keeps its position, so its DataIndex and
                                        // Values binding already match. Only the header text and
                                        // the Parameter link are refreshed.
                                        col = MainGrid.Columns[colNo] as ExtGridViewDataColumn;
                                        col.Header = parameter.Field.Name;
                                    }
                                    col.Tag = this;
                                    col.Parameter = parameter;
                                    colNo++;
                                }
                                // Removes trailing columns until each remaining parameter column
                                // has a parameter. For example, with three parameters and seven
                                // columns, two columns are removed to leave five. Each removed
                                // column's Parameter is cleared first, which detaches it from the
                                // parameter.
                                while (parameters.Count < MainGrid.Columns.Count - 2)
                                {
                                    var col = MainGrid.Columns[MainGrid.Columns.Count - 1] as ExtGridViewDataColumn;
                                    if (col != null) col.Parameter = null;
                                    MainGrid.Columns.RemoveAt(MainGrid.Columns.Count - 1);
                                };
                            }
                        }
                    }
                    // The saved layout and tolerance bands for this run can only be applied after
                    // the columns exist, so they come after the rebuild. The first row is then
                    // selected so the step and setpoint display is filled.
                    MainGrid_ColumnsLoad();
                    SerialiserFactory.LoadToleranceBands(Log, GetStorageFilename("Tolerances"));

                    if (Log.Rows.Count > 0) SelectedRow = Log.Rows[0];
                }
            }
            catch (Exception Ex)
            {
                // Errors are published and not rethrown, so a failed rebuild leaves the grid as
                // far as it got.
                ExceptionManager.Publish(Ex);
            }
        }



        #endregion

        #region Row Commands

        /// <summary>
        /// The row whose setpoints are displayed. It is either the selected row itself or the
        /// setpoint row that came before it.
        /// </summary>
        public ObjectParameterModel SetpointRow { get; private set; }
        public StringParameterModel FilterText { get; private set; }

        /// <summary>
        /// Copies the selected row's step number into the step selector, and its step name into the
        /// label with underscores turned into spaces, so "Ramp_Up" shows as "Ramp Up". A row with
        /// its own non-empty setpoints becomes SetpointRow. Otherwise its PreviousSetpoints is used
        /// if that has any. When neither has setpoints, the previous SetpointRow stays in place.
        /// </summary>
        private void SetRowData()
        {
            if (SelectedRow != null)
            {
                if (SelectedRow.Step != null)
                {
                    StepSelector.Value = SelectedRow.Step.GetStepNumber();
                    StepName.Content = SelectedRow.Step.StepName.Replace('_', ' ');
                }

                if (SelectedRow.Setpoints != null && SelectedRow.Setpoints.Count > 0)
                    SetpointRow.Value = SelectedRow;
                else if (SelectedRow.PreviousSetpoints != null && SelectedRow.PreviousSetpoints.Setpoints != null && SelectedRow.PreviousSetpoints.Setpoints.Count > 0)
                    SetpointRow.Value = SelectedRow.PreviousSetpoints;
            }
        }

        /// <summary>
        /// Runs for every change of SelectedRow, including changes made by bindings that never pass
        /// through the CLR setter.
        /// </summary>
        private static void OnSelectedRowPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var view = sender as ProcessView;
            if (view != null) view.SetRowData();
        }

        #endregion

        #region Column Management
        /// <summary>
        /// The grid's scroll viewer, looked up on the first AfterDataUpdate and then cached for
        /// later calls.
        /// </summary>
        private GridViewScrollViewer _scrollViewer = null;
        #endregion

        #region Helper Methods

        /// <summary>
        /// True only while LoadColours is assigning stored colours, so Colour_ValueChanged does not
        /// save the file that is being read.
        /// </summary>
        private bool _loadingColours;

        /// <summary>
        /// The first stored colour becomes the cold brush and the second becomes the warm brush. A
        /// file with one colour changes only the cold one. The finally block clears the flag even
        /// when loading throws. That exception is not caught here, so it leaves the constructor.
        /// </summary>
        private void LoadColours()
        {
            _loadingColours = true;

            try
            {
                var colours = SerialiserFactory.LoadColours(GetStandardFilename("ToleranceColours")).ToList();

                if (colours.Count > 0)
                {
                    ColdColour.Value = new SolidColorBrush(colours[0]);
                    if (colours.Count > 1)
                        WarmColour.Value = new SolidColorBrush(colours[1]);
                }

            }
            finally
            {
                _loadingColours = false;
            }

        }

        /// <summary>
        /// Either colour change rewrites both colours to the shared ToleranceColours file, in
        /// cold-then-warm order, matching how LoadColours reads them back.
        /// </summary>
        private void Colour_ValueChanged(object sender, EventArgs e)
        {
            if (_loadingColours) return;

            var colours = new Color[] { ((SolidColorBrush)ColdColour.Value).Color, ((SolidColorBrush)WarmColour.Value).Color };

            SerialiserFactory.SaveColours(colours, GetStandardFilename("ToleranceColours"));
        }

        /// <summary>
        /// Finds a parameter index from a column's header text and stores it in
        /// Log.SelectedParameter. The Find button and the parameter selection box work from that
        /// index.
        /// </summary>
        private void Select(GridViewDataColumn col)
        {
            if (col == null) return;
            var colname = col.Header as string;
            if (!string.IsNullOrEmpty(colname))
            {
                // Parameter names are matched ignoring case. A column that is no parameter, such as
                // Type, leaves the selection as it is.
                var index = 0;
                for (; index < Log.Parameters.Count; index++)
                    if (string.Compare(Log.Parameters[index].Field.Name, colname, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        break;
                    }
                if (index < Log.Parameters.Count) Log.SelectedParameter.Value = index;
            }
        }

        private void MainGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DRADANIX.DebugLogging.Log.AddEntry("Process View", "Column double clicked");
            // Because && binds tighter than ||, this returns when the grid is missing, or when
            // there is neither a current column nor a current cell with a column.
            if (MainGrid == null || MainGrid.CurrentColumn == null && (MainGrid.CurrentCell == null || MainGrid.CurrentCell.Column == null)) return;
            // The current column is preferred. The current cell's column is used only when no
            // current column is set.
            var col = MainGrid.CurrentColumn as GridViewDataColumn ?? MainGrid.CurrentCell.Column as GridViewDataColumn;
            Select(col);
        }

        private void MainGrid_CurrentCellChanged(object sender, GridViewCurrentCellChangedEventArgs e)
        {
            DRADANIX.DebugLogging.Log.AddEntry("Process View", "Column cell clicked");
            if (e.NewCell == null) return;
            var col = e.NewCell.Column as GridViewDataColumn;
            Select(col);
        }

        #endregion

        #region Step Button Event Handlers

        /// <summary>
        /// With MultiStepLoad set, the view moves within the rows it already holds. Without it, the
        /// run's own First, Previous, Next or Last method is called instead.
        /// </summary>
        private void FirstStepButton_Click(object sender, RoutedEventArgs e)
        {
            DRADANIX.DebugLogging.Log.AddEntry("Process View", "First Step Clicked");
            if (Log.MultiStepLoad)
                SelectRow(Log.Rows[0]);
            else
                Log.First();
        }

        /// <summary>
        /// Queued through BeginInvoke so it can be called from any thread. The flag is therefore
        /// set a little after this returns, not at once.
        /// </summary>
        private void StartBusy()
        {
            this.Dispatcher.BeginInvoke(new Action(() => Log.IsBusy.Value = true));
        }

        /// <summary>
        /// Clears the run's busy flag about one second later. A pool thread sleeps for that second
        /// and then queues the change onto the dispatcher.
        /// </summary>
        private void EndBusy()
        {
            ThreadPool.QueueUserWorkItem(o =>
            {
                Thread.Sleep(1000);
                this.Dispatcher.BeginInvoke(new Action(() => Log.IsBusy.Value = false));
            });
        }

        /// <summary>
        /// Everything inside runs on the dispatcher, so the navigation scans can call this from
        /// pool threads. EndBusy is passed as the callback of the asynchronous scroll, so the busy
        /// flag clears one second after the scroll completes.
        /// </summary>
        private void SelectRow(ProcessRow row)
        {
            DRADANIX.DebugLogging.Log.AddEntry("Process View", "Selecting Row");
            
            this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Log.IsBusy.Value = true;

                    SelectedRow = row;
                    SetRowData();
                    MainGrid.ScrollIntoViewAsync(SelectedRow, f => EndBusy());
                    MainGrid.Focus();
                }));
        }

        private void PreviousStepButton_Click(object sender, RoutedEventArgs e)
        {
            DRADANIX.DebugLogging.Log.AddEntry("Process View", "Previous button clicked");
            if (Log.MultiStepLoad)
            {
                // Indexes into MainGrid.Items are used as indexes into Log.Rows, so the two are
                // taken to be in the same order. With no selection, i starts at 1, so the loop
                // looks only at row 0.
                var i = SelectedRow == null ? 1 : MainGrid.Items.IndexOf(SelectedRow);
                
                var log = Log.Rows;
                
                StartBusy();
                
                // Steps back to the nearest earlier row whose Type equals SetValueName, ignoring
                // case. For example, with the selection at 5 and set-value rows at 2 and 4, row 4
                // is chosen. With none earlier, the loop stops at 0 and row 0 is selected. A
                // selection missing from the grid gives -1 and just ends the busy state.
                ThreadPool.QueueUserWorkItem(o =>
                    {
                        while (i > 0)
                        {
                            i--;
                            if (string.Compare(log[i].Type, Properties.Resources.SetValueName, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                break;
                            }
                        }

                        if (i > -1 && i < log.Count)
                            SelectRow(log[i]);
                        else
                            EndBusy();

                    });

            }
            else
                Log.Previous();

        }

        private void JumpStepButton_Click(object sender, RoutedEventArgs e)
        {
            DRADANIX.DebugLogging.Log.AddEntry("Process View", "Jump step button clicked");
            if (Log.MultiStepLoad)
            {
                var log = Log.Rows;
                var i = (int)StepSelector.Value;
                
                StartBusy();
                
                ThreadPool.QueueUserWorkItem(o =>
                {
                    // TakeWhile counts the rows before the first one whose step number matches,
                    // and rows without a step are skipped. For example, with steps null, 1, 1, 2
                    // and a target of 2, the index is 3. With no match the count equals log.Count,
                    // and only the busy state ends.
                    var index = log.TakeWhile(row => row.Step == null || row.Step.GetStepNumber() != i).Count();
                    if (index > -1 && index < log.Count) SelectRow(log[index]); else EndBusy();
                });
            }
        }

        private void NextStepButton_Click(object sender, RoutedEventArgs e)
        {
            DRADANIX.DebugLogging.Log.AddEntry("Process View", "Next step button clicked");
            if (Log.MultiStepLoad)
            {
                var log = Log.Rows;
                // The search starts at the row after the selection, or at row 0 when nothing is
                // selected.
                var i = SelectedRow == null ? 0 : MainGrid.Items.IndexOf(SelectedRow) + 1;

                StartBusy();
                
                // Selects the first set-value row at or after i. When the scan runs off the end, i
                // equals log.Count and only the busy state ends.
                ThreadPool.QueueUserWorkItem(o =>
                {
                    while (i < log.Count)
                    {
                        if (string.Compare(log[i].Type, Properties.Resources.SetValueName, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            break;
                        }
                        i++;
                    }
                    if (i > -1 && i < log.Count) SelectRow(log[i]); else EndBusy();
                });
            }
            else
                Log.Next();
        }

        private void LastStepButton_Click(object sender, RoutedEventArgs e)
        {
            DRADANIX.DebugLogging.Log.AddEntry("Process View", "Last step button clicked");
            if (Log.MultiStepLoad)
            {
                var log = Log.Rows;


                StartBusy();
                
                // Scans back from the last row for the final set-value row. EndBusy is queued
                // whether or not a row was found, in addition to the one SelectRow queues after
                // its scroll.
                ThreadPool.QueueUserWorkItem(o =>
                {
                    for (var i = log.Count - 1; i >= 0; i--)
                    {
                        if (string.Compare(log[i].Type, Properties.Resources.SetValueName, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            SelectRow(log[i]);
                            break;
                        }

                    }
                    EndBusy();
                });
            }
            else
                Log.Last();
        }

        /// <summary>
        /// Searches forward from the current row for the first value of the selected parameter that
        /// lies outside the band from setpoint minus SetpointMinus to setpoint plus SetpointPlus.
        /// The setpoint is taken from the latest set-value row before that value. When nothing is
        /// outside the band, the current row is selected again.
        /// </summary>
        private void FindButton_Click(object sender, RoutedEventArgs e)
        {
            DRADANIX.DebugLogging.Log.AddEntry("Process View", "Find button clicked");

            if (Log == null || Log.SelectedParameter == null) return;

            var log = Log.Rows;
            var i = SelectedRow == null ? 0 : MainGrid.Items.IndexOf(SelectedRow);
            // Nothing to search from in an empty log or from a row the grid no longer holds.
            if (log.Count == 0 || i < 0) return;
            // The parameter index into each row's Values, together with the band limits, is read
            // on the dispatcher thread before the scan starts on a pool thread.
            var parameter = Log.SelectedParameter.Value;
            var min = SetpointMinus.Value;
            var max = SetpointPlus.Value;

            StartBusy();
            
            ThreadPool.QueueUserWorkItem(o =>
            {
                var start = i;
                // Backs up to the nearest set-value row at or before the current one, so the first
                // values compared already have a setpoint. If that scan reaches row 0 without
                // finding one, the setpoint starts at 0.
                while (start > 0 && string.Compare(log[start].Type, Properties.Resources.SetValueName, StringComparison.OrdinalIgnoreCase) != 0)
                    start--;

                double setpoint = 0;
                for (var row = start; row < log.Count; row++)
                {
                    if (string.Compare(log[row].Type, Properties.Resources.SetValueName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // Values are parsed with the invariant culture. A value that cannot be
                        // parsed counts as 0, whether it is a setpoint or a reading.
                        if (!double.TryParse(log[row].Values[parameter].ToString(), NumberStyles.Any, 
                            CultureInfo.InvariantCulture, out setpoint)) setpoint = 0;
                    }
                    else
                    {
                        double value;
                        if (!double.TryParse(log[row].Values[parameter].ToString(), NumberStyles.Any, 
                            CultureInfo.InvariantCulture, out value)) value = 0;
                        // Rows up to and including the current one only update the setpoint. For
                        // example, with setpoint 100, SetpointMinus 5 and SetpointPlus 5, a value
                        // of 106 matches because 105 < 106, while 95 and 105 do not.
                        if (row > i && (setpoint - min > value || setpoint + max < value))
                        {
                            i = row;
                            break;
                        }
                    }
                }

                SelectRow(log[i]);
            });
        }

        /// <summary>
        /// Only the time-of-day part of the entry is compared with each row's time, so rows from
        /// different dates that share a time of day count as equal.
        /// </summary>
        private void JumpToTimeButton_Click(object sender, RoutedEventArgs e)
        {
            if (!SearchDateTimeEntry.SelectedValue.HasValue) return;
            if (Log.Rows.Count == 0) return;

            var t = SearchDateTimeEntry.SelectedTime.Value;

            StartBusy();

            var log = Log.Rows;
            
            ThreadPool.QueueUserWorkItem(o =>
            {
                // This picks the latest row whose time of day is at or before the target, and it
                // stops at the first later row, so the rows are taken as in time order. If even
                // the first row is later than the target, the first row stays selected. Because
                // rowTime < t2 is strict, the first of several rows with equal times wins.
                var row = log[0];
                var rowTime = row.Time.TimeOfDay;

                var i = 0;
                for (; i < log.Count; i++)
                {
                    var t2 = log[i].Time.TimeOfDay;
                    if (rowTime < t2 && t2 <= t)
                    {
                        row = log[i];
                        rowTime = t2;
                    }
                    if (t2 > t) break;
                }
                SelectRow(row);
            });
        }

        #endregion

        #region Graph Button Handling
        /// <summary>
        /// How a parameter can be graphed. Numeric parameters are plotted as traces, text fields
        /// are offered as annotations on a single axis, and anything else gets no graph menu.
        /// </summary>
        public enum PlotType
        {
            NotPlottable,
            Plottable,
            Annotatable
        }

        /// <summary>
        /// Works on the parameter named in the ParameterSelection box. The graph button menu relies
        /// on this overload.
        /// </summary>
        public PlotType IsGraphable()
        {
            return IsGraphable(ParameterSelection.Text);
        }

        public PlotType IsGraphable(GridViewColumn column)
        {
            return IsGraphable( column.Header.ToString());
        }

        //Determines if a Parameter is in an appropriate form for graph plotting. The return value is an enumerated type which indcates the type of graphabilty
        private PlotType IsGraphable(string parameterName)
        {
            // ProcessParameter decides numeric or text from the values.
            var parameter = Log.Parameters.GetParameter(parameterName);
            if (parameter != null && parameter.IsNumeric)
                return PlotType.Plottable;
            if (parameter != null && parameter.TextField)
                return PlotType.Annotatable;
            return PlotType.NotPlottable;
        }

        //Determine if the parameter is already being graphed on the current graph, if so whether it is using the left or right axis (dependent on  bool parameter)

        public bool IsOnGraph(int graph, bool leftAxis)
        {
            return IsOnGraph(ParameterSelection.Text, graph, leftAxis);
        }

        public bool IsOnGraph(GridViewColumn column, int graph, bool leftAxis)
        {
            var name = column.Header.ToString();

            return IsOnGraph(name, graph, leftAxis);
        }

        /// <summary>
        /// Each graph owns two bits of the parameter's Selected value, bits 0 and 1 for graph 1 and
        /// bits 2 and 3 for graph 2. A low bit alone means the left axis, and both bits mean the
        /// right axis. For example, graph 3 has shift 4, a left pattern of 16 and a both-bits
        /// pattern of 48. A value of 48 is on the right, 16 is on the left, and 32 matches neither.
        /// </summary>
        private bool IsOnGraph(string parameterName, int graph, bool leftAxis)
        {
            var shift = (graph-1)*2;
            var displayedLHS = 1 << (shift);
            var displayed = 3 << (shift);
            var parameter = Log.Parameters.GetParameter(parameterName);
            if (parameter != null)
            {
                var value = parameter.Selected.Value;
                if (leftAxis) return (displayed & value) == displayedLHS;
                else return (displayed & value) == displayed;

            }
            else
                return false;
        }


        //Display a parameter as a trace on a graph.
        public void Display(GridViewColumn column, int graph, bool leftAxis)
        {
            // Selects the parameter whose name matches the header, ignoring case, then asks the
            // run to plot it on the given graph. Axis 1 means left and axis 2 means right, and the
            // current graph mode and derivative window are passed along. An unknown name does
            // nothing.
            var name = column.Header.ToString();

            DRADANIX.DebugLogging.Log.AddEntry("Process View", "Displaying parameter {0}", name);

            for (var index = 0; index < Log.Parameters.Count; index++)
                if (string.Compare(Log.Parameters[index].Field.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    Log.SelectedParameter.Value = index;
                    Log.GraphParameter(graph, leftAxis ? 1 : 2, GraphMode, DerivativeWindow.Value);
                    return;
                }
        }

        public ProcessParameter GetParameter(GridViewColumn column)
        {
            return Log.Parameters.GetParameter(column.Header.ToString());
        }

        /// <summary>
        /// Removes the parameter from the whole graph, whichever axis it was on. An unknown header
        /// does nothing.
        /// </summary>
        public void DeleteTrace(GridViewColumn column, int graph)
        {
            var name = column.Header.ToString();

            DRADANIX.DebugLogging.Log.AddEntry("Process View", "Deleting trace of {0}", name);

            var parameter = Log.Parameters.GetParameter(name);
            if (parameter != null)
                Log.RemoveGraphParameter(graph, parameter);
        }

        #endregion

        #region Export Grid
        /// <summary>
        /// FilterIndex is 1-based and follows the order of ExportGridFilter: 1 for text, 2 for
        /// HTML, 3 for CSV. Any other index leaves the export options' default format in place. The
        /// using block closes the chosen file once the grid has written it.
        /// </summary>
        public void ExportGridButton_Click(object sender, RoutedEventArgs e)
        {
            DRADANIX.DebugLogging.Log.AddEntry("Process View", "Exporting Grid");
            
            var dlg = new SaveFileDialog()
            {
                DefaultExt = Properties.Resources.ExportGridDefaultExtension, // Default file extension
                Filter = Properties.Resources.ExportGridFilter, // Filter files by extension 
                FilterIndex = 1
            };

            // ShowDialog returns a nullable bool, and null is treated the same as cancel.
            if (!(dlg.ShowDialog() ?? false)) return;

            using (var stream = dlg.OpenFile())
            {
                var fileExportOptions = new GridViewExportOptions()
                {
                    ShowColumnHeaders = true
                };

                switch (dlg.FilterIndex)
                {
                    case 1:
                        fileExportOptions.Format = Telerik.Windows.Controls.ExportFormat.Text;
                        break;

                    case 2:
                        fileExportOptions.Format = Telerik.Windows.Controls.ExportFormat.Html;
                        break;
                    case 3:
                        fileExportOptions.Format = Telerik.Windows.Controls.ExportFormat.Csv;
                        break;
                }

                MainGrid.Export(stream, fileExportOptions);

            }
        }
        #endregion

        #region Column Store and Restore

        /// <summary>
        /// Every column move or width change writes the layout to this run's file at once, unless a
        /// layout load is in progress.
        /// </summary>
        private void MainGrid_ColumnReordered(object sender, GridViewColumnEventArgs e)
        {
            MainGrid_ColumnsSave();
        }

        private void MainGrid_ColumnWidthChanged(object sender, ColumnWidthChangedEventArgs e)
        {
            MainGrid_ColumnsSave();
        }

        /// <summary>
        /// Per-run file in a fixed folder under the roaming application data folder. Chamber,
        /// unique ID and extra text are joined with no separator. For example, RunMode 2, chamber
        /// "A", ID "17" and extra "Tolerances" give "ProcessView 2 A17Tolerances.dat". A null extra
        /// adds nothing.
        /// </summary>
        private string GetStorageFilename(string extraData = null)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "Contoso Labs", "Log Viewer", string.Format("ProcessView {0} {1}{2}{3}.dat", (int)Log.RunMode, Log.Recipe.Chamber, Log.UniqueID, extraData));
        }

        /// <summary>
        /// Shared by all runs. It is used for the tolerance colours, which are not tied to any one
        /// run.
        /// </summary>
        private string GetStandardFilename(string extraData)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "Contoso Labs", "Log Viewer", string.Format("{0}.dat", extraData));
        }

        /// <summary>
        /// Saves the current grid layout to the given file, or to this run's own file when none is
        /// given. It does nothing without a run and recipe, or while _loading is set, so a layout
        /// being applied is not written back halfway through. A failure is published and reported
        /// to the user in a message box.
        /// </summary>
        private void MainGrid_ColumnsSave(string filename = null)
        {
            try
            {
                DRADANIX.DebugLogging.Log.AddEntry("Process View", "Saving Columns to column file");
                if (Log == null || Log.Recipe == null || _loading) return;
                var path = string.IsNullOrEmpty(filename) ? GetStorageFilename() : filename;

                SerialiserFactory.SaveGridColumns(MainGrid, path);
            }
            catch (Exception Ex)
            {
                ExceptionManager.Publish(Ex);
                MessageBox.Show(Properties.Resources.StoreColumnsOperationFailedMessage, Properties.Resources.StoreColumnsOperationFailedTitle);
            }
        }

        /// <summary>
        /// True only while MainGrid_ColumnsLoad is applying a layout file. MainGrid_ColumnsSave and
        /// ApplyButton_Click both check it.
        /// </summary>
        private bool _loading = false;
        /// <summary>
        /// Holds the filter text while a name filter is active. Empty or null means the unfiltered
        /// layout is the one in use.
        /// </summary>
        private string _oldFilter = string.Empty;

        /// <summary>
        /// Loads from the given file, or from this run's own file when none is given. A missing
        /// file is skipped without any message. After an explicit file is loaded, it is saved again
        /// as this run's layout. addToMRU lets the filter restore skip the recent list.
        /// </summary>
        private void MainGrid_ColumnsLoad(string filename = null, bool addToMRU = true)
        {
            DRADANIX.DebugLogging.Log.AddEntry("Process View", "Loading Columns from column file");
            try
            {
                if (Log == null || Log.Recipe == null) return;
                _loading = true;
                var path = string.IsNullOrEmpty(filename) ? GetStorageFilename() : filename;

                if (File.Exists(path))
                {
                    SerialiserFactory.LoadGridColumns(MainGrid, path);
                    if (!string.IsNullOrEmpty(filename))
                    {
                        // A layout loaded from an explicit file is saved at once into this run's
                        // own file, so it is restored next time. It is fully applied by now.
                        _loading = false;
                        MainGrid_ColumnsSave();
                        // filename is already known to be non-empty here, so only addToMRU decides
                        // whether the path joins the recent list.
                        if (filename != null && addToMRU)
                        {
                            RecentColumnFiles.Add(path);
                            RecentColumnFiles.Save("RecentColumnFiles.dat");
                        }
                    }
                }
            }
            catch (Exception Ex)
            {                
                ExceptionManager.Publish(Ex);
                MessageBox.Show(Properties.Resources.RestoreOperationFailedMessage, Properties.Resources.RestoreOperationFailedTitle);
            }
            // Cleared after both the normal path and the catch block. An early return above
            // happens before the flag is set.
            _loading = false;
        }
        
        /// <summary>
        /// Writes the layout to a file the user picks. The file is not added to the recent list;
        /// that only happens when a layout is loaded.
        /// </summary>
        private void ButtonSaveColumns_Click(object sender, RoutedEventArgs e)
        {
            DRADANIX.DebugLogging.Log.AddEntry("Process View", "Save columns button clicked");
            
            var dlg = new SaveFileDialog() { Filter = Properties.Resources.ColumnOptionsFilter };
            if (dlg.ShowDialog() ?? false)
            {
                MainGrid_ColumnsSave(dlg.FileName);
            }
        }

        private void ButtonLoadColumns_Click(object sender, RoutedEventArgs e)
        {
            DRADANIX.DebugLogging.Log.AddEntry("Process View", "Load columns button clicked");
            
            var dlg = new OpenFileDialog() { Filter = Properties.Resources.ColumnOptionsFilter };
            if (dlg.ShowDialog() ?? false)
            {
                MainGrid_ColumnsLoad(dlg.FileName);
            }
        }

        #endregion

        #region Hyperlinks for Load Trace Button
        /// <summary>
        /// Applies a recent layout file straight to the grid and closes the drop-down. Unlike the
        /// Load Columns dialog, this path does not set _loading, copy the layout into the run's own
        /// file or update the recent list.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            DRADANIX.DebugLogging.Log.AddEntry("Process View", "MRU Column Hyperlink clicked");
            SerialiserFactory.LoadGridColumns(MainGrid, e.Uri.LocalPath);
            LoadColumnsButton.IsOpen = false;
        }
        #endregion

        #region Load Trace Button

        /// <summary>
        /// Hands the recent selection file's local path to the run's load command, then rebinds the
        /// grid so its cells are refreshed after the load.
        /// </summary>
        private void PlotHyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            DRADANIX.DebugLogging.Log.AddEntry("Process View", "MRU Plot Selection Hyperlink clicked");
            Log.LoadParameterGraphSelection.Execute(e.Uri.LocalPath);
            MainGrid.Rebind();
            LoadTraceButton.IsOpen = false;
        }

        private void LoadTraceButton_Click(object sender, RoutedEventArgs e)
        {
            DRADANIX.DebugLogging.Log.AddEntry("Process View", "Plot Selection Clicked");
            // Runs the same command with no path.
            Log.LoadParameterGraphSelection.Execute(null);
            MainGrid.Rebind();
        }

        #endregion

        #region Graph Button

        /// <summary>
        /// The menu items are rebuilt on each opening, so check and enable states reflect the
        /// current graphs. A non-graphable parameter closes the menu straight away. A text
        /// parameter gets one item per graph, and a numeric one gets a left and a right item per
        /// graph. Each axis item is disabled while the parameter sits on the other axis of that
        /// graph.
        /// </summary>
        private void OnButtonMenuOpened(object sender, RoutedEventArgs e)
        {
            DRADANIX.DebugLogging.Log.AddEntry("Process View", "Graph Button clicked");
            
            var menu = (RadContextMenu)sender;
            menu.Items.Clear();
            
            var plottable = IsGraphable();

            if (plottable == PlotType.NotPlottable)
            {
                menu.IsOpen = false;
            }
            else
            {
                // Four graphs use eight bits of the Selected mask in IsOnGraph.
                const int maxGraph = 4;

                for (int n = 1; n <= maxGraph; n++)
                {
                    switch (plottable)
                    {
                        case PlotType.Annotatable:
                            var item = new RadMenuItem()
                            {
                                Header = string.Format("Graph {0}", n),
                                Tag = n,
                                IsCheckable = true,
                                IsChecked = IsOnGraph(n, false),
                                IsEnabled = (!IsOnGraph(n, true))
                            };
                            menu.Items.Add(item);
                            break;
                        default:
                            item = new RadMenuItem()
                            {
                                Header = string.Format("Graph {0}, Left Axis", n),
                                Tag = n,
                                IsCheckable = true,
                                IsChecked = IsOnGraph(n, true),
                                IsEnabled = (!IsOnGraph(n, false))
                            };
                            menu.Items.Add(item);

                            item = new RadMenuItem()
                            {
                                Header = string.Format("Graph {0}, Right Axis", n),
                                Tag = n,
                                IsCheckable = true,
                                IsChecked = IsOnGraph(n, false),
                                IsEnabled = (!IsOnGraph(n, true))
                            };
                            menu.Items.Add(item);
                            break;
                    }
                }
            }
        }

        private void OnButtonMenuItemClick(object sender, RoutedEventArgs e)
        {
            DRADANIX.DebugLogging.Log.AddEntry("Process View", "Graph Options menu clicked");
            var menuClicked = e.OriginalSource as RadMenuItem;
            // Clicks on items nested under another menu item are ignored, as are sources that are
            // not menu items.
            if (menuClicked == null || menuClicked.Parent is RadMenuItem) return;
            var curSelection = ParameterSelection.Text;

            GridViewColumn selectedColumn = null;
            bool found = false;
            for (var i = 0; i < MainGrid.Columns.Count; i++)
            {
                selectedColumn = MainGrid.Columns[i];

                // The column is found by comparing its header with the selected parameter's name,
                // ignoring case.
                if (String.Compare(selectedColumn.Header.ToString(), curSelection, true) == 0)
                {
                    found = true;
                    break;
                }
            }

            if (found)
            {
                // Tag holds the graph number, and IsChecked is read as the item's new state:
                // checked plots the parameter, unchecked removes it. The axis is taken from
                // whether the item header contains "Left", so annotation items, whose headers lack
                // it, go to the right axis.
                var graph = (int)menuClicked.Tag;
                if (menuClicked.IsChecked)
                    Display(selectedColumn, graph, menuClicked.Header.ToString().Contains("Left"));
                else
                    DeleteTrace(selectedColumn, graph);
            }
        }

        private RadContextMenu _buttonMenu;

        private void GraphButton_Click(object sender, RoutedEventArgs e)
        {
            DRADANIX.DebugLogging.Log.AddEntry("Process View", "Graph Button Clicked");
            // A left click opens the button's context menu by sending a synthetic right mouse-up,
            // sourced from the button, into the input manager. The click is marked handled first.
            if (!_buttonMenu.IsOpen)
            {
                e.Handled = true;
                var args = new MouseButtonEventArgs(Mouse.PrimaryDevice, Environment.TickCount, MouseButton.Right)
                {
                    RoutedEvent = Mouse.MouseUpEvent,
                    Source = sender
                };
                InputManager.Current.ProcessInput(args);
            }
        }

        #endregion

        #region Graph Tolerances Button

        /// <summary>
        /// Applies the chosen tolerance type to ProcessGraph by casting the list index back to the
        /// enum.
        /// </summary>
        private void GraphTolerances_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ProcessGraph.ToleranceLogType = (GraphToleranceEnum)GraphToleranceValue.Value;
        }

        /// <summary>
        /// Saves all tolerance bands to this run's Tolerances file, then applies the active
        /// parameter's tolerance. The grid is then rebound so the cell style selector is applied
        /// again. Failures reuse the column-store error text.
        /// </summary>
        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DRADANIX.DebugLogging.Log.AddEntry("Process View", "Tolerances Apply button clicked");
                if (Log == null || Log.Recipe == null || _loading) return;

                SerialiserFactory.SaveToleranceBands(Log, GetStorageFilename("Tolerances"));

                Log.ActiveParameter.Value.Tolerance.Apply();
                MainGrid.Rebind();
            }
            catch (Exception Ex)
            {
                ExceptionManager.Publish(Ex);
                MessageBox.Show(Properties.Resources.StoreColumnsOperationFailedMessage, Properties.Resources.StoreColumnsOperationFailedTitle);
            }

        }

        #endregion

        #region Filter Buttons

        private void ButtonFilterColumns_Click(object sender, RoutedEventArgs e)
        {
            // Before the first filter, the unfiltered layout is saved to this run's Filter file so
            // that clearing the filter can restore it.
            if (string.IsNullOrWhiteSpace(_oldFilter) && !string.IsNullOrWhiteSpace(FilterText.Value))
            {
                MainGrid_ColumnsSave(GetStorageFilename("Filter"));
                _oldFilter = FilterText.Value;
            }



            // An empty filter restores that saved layout without adding the Filter file to the
            // recent list, and marks the view as unfiltered again.
            if (string.IsNullOrWhiteSpace(FilterText.Value))
            {
                MainGrid_ColumnsLoad(GetStorageFilename("Filter"), false);
                _oldFilter = null;
            }
            else
            {
                foreach (var p in Log.Parameters)
                {
                    // A parameter is shown when its name contains the filter text, ignoring case.
                    // For example, "temp" matches "Chamber Temp". Each parameter column then takes
                    // its visibility from the parameter's IsVisible value.
                    if (p.Field.Name.IndexOf(FilterText.Value, 0, StringComparison.CurrentCultureIgnoreCase) != -1)
                        p.VisibilityOption.Value = VisibilityOptions.Show;
                    else
                        p.VisibilityOption.Value = VisibilityOptions.Hide;
                }
                foreach (var col in MainGrid.Columns)
                {
                    var epcol = col as ExtGridViewDataColumn;
                    if (epcol != null) epcol.IsVisible = epcol.Parameter.IsVisible.Value;
                }
            }
        }

        /// <summary>
        /// Shows a parameter when its ReadParType shares a bit with the run mode. For example,
        /// ReadParType 6 with RunMode 2 gives 2 &amp; 6 = 2, so it is shown, while ReadParType 4 is
        /// hidden. The result is saved as this run's layout.
        /// </summary>
        public void ButtonDefaultColumns_Click(object sender, RoutedEventArgs e)
        {
            foreach (var p in Log.Parameters)
            {
                if (((int)p.Field.ReadParType & (int)Log.RunMode) > 0)
                    p.VisibilityOption.Value = VisibilityOptions.Show;
                else
                    p.VisibilityOption.Value = VisibilityOptions.Hide;
            }
            foreach (var col in MainGrid.Columns)
            {
                var epcol = col as ExtGridViewDataColumn;
                if (epcol != null) epcol.IsVisible = epcol.Parameter.IsVisible.Value;
            }
            MainGrid_ColumnsSave();
        }

        /// <summary>
        /// Every column is shown, including Type and Logged At, and the layout is saved.
        /// </summary>
        private void ButtonShowColumns_Click(object sender, RoutedEventArgs e)
        {
            foreach (var p in Log.Parameters)
                p.VisibilityOption.Value = VisibilityOptions.Show;
            
            foreach (var col in MainGrid.Columns)
                col.IsVisible = true;

            MainGrid_ColumnsSave();
        }

        /// <summary>
        /// Only parameter columns are hidden, so Type and Logged At stay visible. The layout is
        /// then saved.
        /// </summary>
        private void ButtonHideColumns_Click(object sender, RoutedEventArgs e)
        {
            foreach (var p in Log.Parameters)
                p.VisibilityOption.Value = VisibilityOptions.Hide;

            foreach (var col in MainGrid.Columns)
                if (col is ExtGridViewDataColumn) col.IsVisible = false;

            MainGrid_ColumnsSave();
        }

        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            // Saves only when no filter is active, so a filtered view does not replace the run's
            // normal layout.
            if (string.IsNullOrWhiteSpace(_oldFilter)) MainGrid_ColumnsSave();
        }



        #endregion
        #region Events
        /// <summary>
        /// The run raises this with the row to select as sender. Anything that is not a ProcessRow
        /// is ignored.
        /// </summary>
        void RowSelected(object sender, EventArgs e)
        {
            var row = sender as ProcessRow;
            if (row == null) return;
            SelectRow(row);
            
        }

        
        void BeforeDataUpdate(object sender, EventArgs e)
        {

        }


        /// <summary>
        /// The update may come from another thread, so the call is marshalled to the dispatcher.
        /// When FollowData is on, the grid scrolls to the bottom after each update, keeping the
        /// last rows in view.
        /// </summary>
        void AfterDataUpdate(object sender, EventArgs e)
        {
            if (this.Dispatcher != null && !this.Dispatcher.CheckAccess())
                this.Dispatcher.Invoke((Action)(() => AfterDataUpdate(sender, e)));
            else
            {
                if (_scrollViewer == null)
                    _scrollViewer = MainGrid.ChildrenOfType<GridViewScrollViewer>().FirstOrDefault();

                if (_scrollViewer != null)
                    if (FollowData.Value)
                        _scrollViewer.ScrollToBottom();
            }
        }

        #endregion

        /// <summary>
        /// Scrolls the grid sideways to the selected parameter's column, keeping row 0 as the row
        /// to bring into view. Unlike Select, the header match here is case-sensitive.
        /// </summary>
        private void ParameterSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string paramName = Log.Parameters[Log.SelectedParameter.Value].Field.Name;

            foreach (var c in MainGrid.Columns)
            {
                if (string.Compare(c.Header.ToString(), paramName) == 0)
                    MainGrid.ScrollIndexIntoViewAsync(0, c, null, null);
            }
        }



    }
}
