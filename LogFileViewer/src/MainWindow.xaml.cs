/*
 * Main window of a log viewer. The constructor builds the system, process and transfer log models
 * and, at the Full capability level, a statistical analyser, on a thread pool worker, then wires
 * their events back to handlers here. When either log's synchronise option is on, a change to its
 * start or end time reloads the other log over the same range. The _updating and _loading flags
 * keep those reloads from bouncing back and forth, and keep them from firing while a directory
 * change reloads both. The licence decides the capability level and which panels are visible. The
 * graph check boxes resize the rows of the graph grid, and the export stacks the ticked graphs
 * into one PNG.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LogFileViewer.Controls;
using LogFileViewer.Models;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using DRADANIX.Common;
using DRADANIX.DebugLogging;
using DRADANIX.ParameterModels.Models;
using DRADANIX.Licensing;
using License = DRADANIX.Licensing.License;
using LogFileViewer.Properties;
using DRADANIX.Licensing.Implementation;
using OxyPlot.Axes;

namespace LogFileViewer
{
#pragma warning disable 1591
  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class MainWindow : Window, INotifyPropertyChanged
  {
    /// <summary>
    /// Set in the constructor and replaced only through the Indexer setter; the window-closing
    /// handler terminates it.
    /// </summary>
    private ProcessLogIndexer _indexer;
    private SystemLogs _systemLogs;
    private ProcessLogs _processLogs;
    private TransferLog _transferLogs;
    private StatisticalAnalyser _analyser;
    /// <summary>
    /// Kept only to hand on: ConfigureCapabilities reads its ProductFeatures, and the security
    /// button passes it and _licenseFailures to the licensing window.
    /// </summary>
    private License _license;
    private IEnumerable<IValidationFailure> _licenseFailures;

    /// <summary>
    /// _updatingProcessLogs is true only while SystemLogsTimeChange reloads ProcessLogs, so
    /// ProcessLogsTimeChange ignores the time changes that reload causes; _updatingSystemLogs is
    /// the mirror for the other direction.
    /// </summary>
    private bool _updatingProcessLogs;
    private bool _updatingSystemLogs;
    /// <summary>
    /// Set by ChangeDirectory and cleared by the matching LoadComplete handler; while either is
    /// true, neither time-change handler synchronises.
    /// </summary>
    private bool _loadingSystem;
    private bool _loadingProcess;

    #region Tool selection
    /// <summary>
    /// Created in the constructor; its SelectionChanged drives ChangeDirectory, and the worker
    /// falls back to its current selection's directory.
    /// </summary>
    public ToolSelector Tool { get; private set; }
    #endregion

    #region Private function
    /// <summary>
    /// Notify any interested parties/those who've subscribed, that the property <paramref name="name"/> has been changed.
    /// </summary>
    /// <param name="name">The property which has been changed.</param>
    private void NotifyPropertyChanged(string name)
    {
      // Models are assigned on the constructor's worker thread, so the event is raised again on
      // the UI thread through a blocking Invoke before any binding sees it.
      if (!Dispatcher.CheckAccess()) { Dispatcher.Invoke((Action)(() => NotifyPropertyChanged(name))); return; }

      // Copying the delegate to a local means a handler removed between the check and the call
      // cannot leave a null to invoke.
      var handle = PropertyChanged;
      if (handle != null)
        handle(this, new PropertyChangedEventArgs(name));
    }  // NotifyPropertyChanged
    #endregion

    #region Database Indexer
    public ProcessLogIndexer Indexer
    {
      get { return _indexer; }
      set
      {
        if (_indexer != value)
        {
          _indexer = value;
          NotifyPropertyChanged("Indexer");
          // IndexerBusy depends on which instance is held, so it is raised with Indexer; later
          // Busy changes arrive through Indexer_PropertyChanged.
          NotifyPropertyChanged("IndexerBusy");
        }  // if
      }
    }

    public bool IndexerBusy
    {
      // False while no indexer is set.
      get { return Indexer != null && Indexer.Busy; }
    }
    #endregion

    #region System logs
    public SystemLogs SystemLogs
    {
      get { return _systemLogs; }
      // Set once from the constructor's worker thread; the value stays null until then.
      private set
      {
        if (_systemLogs != value)
        {
          _systemLogs = value;
          NotifyPropertyChanged("SystemLogs");
        }  // if
      }
    }
    #endregion

    #region Recipe Logs
    public ProcessLogs ProcessLogs
    {
      get { return _processLogs; }

      private set
      {
        if (_processLogs != value)
        {
          _processLogs = value;
          NotifyPropertyChanged("ProcessLogs");
        }  // if
      }
    }
    #endregion

    #region Transfer Logs
    public TransferLog TransferLogs
    {
      get { return _transferLogs; }

      private set
      {
        if (_transferLogs != value)
        {
          _transferLogs = value;
          NotifyPropertyChanged("TransferLogs");
        }  // if
      }
    }
    #endregion

    #region Statistical analyser
    /// <summary>
    /// Stays null unless the capability level was Full when the worker ran.
    /// </summary>
    public StatisticalAnalyser Analyser
    {
      get { return _analyser; }

      private set
      {
        if (_analyser != value)
        {
          _analyser = value;
          NotifyPropertyChanged("Analyser");
        }  // if
      }
    }
    #endregion

    #region Tab selector
    /// <summary>
    /// Tab index: 0 system logs, 1 process logs, 2 data, 3 graph, 5 statistics, as
    /// ProcessLogs_OnDisplayRequested maps them.
    /// </summary>
    public IntParameterModel SelectedTab { get; private set; }
    #endregion

    #region Statistics visibility
    /// <summary>
    /// Model for the statistics visibility
    /// </summary>
    public EnumParameterModel<Visibility> StatisticsVisibility { get; private set; }
    #endregion

    #region DTE visibility
    /// <summary>
    /// Model for the dte visibility
    /// </summary>
    public EnumParameterModel<Visibility> TransferLogVisibility { get; private set; }
    #endregion

    #region MultipleGraphs visibility
    /// <summary>
    /// Model for the multiple graph visibility
    /// </summary>
    public EnumParameterModel<Visibility> MultipleGraphs { get; private set; }
    #endregion

    /// <summary>
    /// Width is the widest ticked image and height the sum of their heights. For example, images of
    /// 800x300 and 600x300 give an 800x600 bitmap, with the narrower one drawn against the left
    /// edge.
    /// </summary>
    public void ExportGraphs_Click(object sender, RoutedEventArgs e)
    {
      var dialog = new Microsoft.Win32.SaveFileDialog() { Filter = LogFileViewer.Properties.Resources.ExportAllGraphsFilter };
      var result = dialog.ShowDialog();
      // ShowDialog returns a nullable bool; only an explicit true, from pressing Save, goes on.
      if (result.HasValue && result.Value)
      {
        // add all the images to a list to process, so we are only producing one image
        var images = new List<BitmapSource>();
        // The one-based index of the chosen filter, passed with the count to each GetImage call.
        var exportFilterType = dialog.FilterIndex;
        // Counted before any image is fetched because every GetImage call receives the total.
        int imgCount = 0;

        // count how many images
        if (Graph1.IsChecked.GetValueOrDefault()) imgCount++;
        if (Graph2.IsChecked.GetValueOrDefault()) imgCount++;
        if (Graph3.IsChecked.GetValueOrDefault()) imgCount++;
        if (Graph4.IsChecked.GetValueOrDefault()) imgCount++;
        // With no graph ticked there is nothing to draw, and a 0x0 bitmap cannot be made.
        if (imgCount == 0) return;

        if (Graph1.IsChecked.GetValueOrDefault()) images.Add(G1.GetImage(exportFilterType, imgCount));
        if (Graph2.IsChecked.GetValueOrDefault()) images.Add(G2.GetImage(exportFilterType, imgCount));
        if (Graph3.IsChecked.GetValueOrDefault()) images.Add(G3.GetImage(exportFilterType, imgCount));
        if (Graph4.IsChecked.GetValueOrDefault()) images.Add(G4.GetImage(exportFilterType, imgCount));

        // determine final image sizes
        double width = 0;
        double height = 0;
        foreach (var image in images)
        {
          if (image.Width > width) width = image.Width;
          height += image.Height;
        }

        // draw the images to a drawing visual
        var drawingVisual = new DrawingVisual();
        double x = 0;
        double y = 0;
        // The drawing is committed when the context is closed by the using, so it must end before
        // Render.
        using (var drawingContext = drawingVisual.RenderOpen())
        {
          foreach (var image in images)
          {
            if (image != null)
            {
              drawingContext.DrawImage(image, new Rect(x, y, image.Width, image.Height));
              // x stays 0 and y grows by each height, so the images sit one under another in tick
              // order.
              y += image.Height;
            }
          }
        }        
        // Sizes are truncated to whole pixels at 96 DPI.
        var renderTargetBitmap = new RenderTargetBitmap((int)width, (int)height, 96, 96, PixelFormats.Pbgra32);
        renderTargetBitmap.Render(drawingVisual);
        var pngBitmapEncoder = new PngBitmapEncoder();
        pngBitmapEncoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));
        // File.Create replaces any existing file at the chosen path.
        using (Stream s = File.Create(dialog.FileName))
        {
          pngBitmapEncoder.Save(s);
        }
      }
    }

    /// <summary>
    /// Whenever we have finished loading the process logs, reset the loading process flag.
    /// </summary>
    private void ProcessLogs_LoadComplete(object sender, EventArgs e)
    {
      // Ends the directory-change window opened in ChangeDirectory, after which time changes
      // synchronise again.
      _loadingProcess = false;
    }

    private void SystemLogs_LoadComplete(object sender, EventArgs e)
    {
      _loadingSystem = false;
    }

    /// <summary>
    /// Whenever the time within the process logs has changed, update the system logs too, if synchronized.
    /// </summary>
    private void ProcessLogsTimeChange(object sender, EventArgs e)
    {
      // Example: the user moves the process start time; this handler sets _updatingSystemLogs and
      // reloads SystemLogs; SystemLogs then raises its own time changes, and SystemLogsTimeChange
      // returns at its first line, so the loop stops.
      if (_updatingProcessLogs || _loadingProcess || _loadingSystem) return;
      // Only the process log's own synchronise setting decides whether its changes are pushed
      // across.
      if (ProcessLogs.SynchroniseTimes.Value)
      {
        _updatingSystemLogs = true;
        SystemLogs.Load(ProcessLogs.StartTime.Value, ProcessLogs.EndTime.Value);
        // The flag covers only what happens during the Load call itself.
        _updatingSystemLogs = false;
      }
    }

    private void SystemLogsTimeChange(object sender, EventArgs e)
    {
      if (_updatingSystemLogs || _loadingProcess || _loadingSystem) return;
      if (SystemLogs.SynchroniseTimes.Value)
      {
        _updatingProcessLogs = true;
        ProcessLogs.Load(SystemLogs.StartTime.Value, SystemLogs.EndTime.Value);
        _updatingProcessLogs = false;
      }
    }

    /// <summary>
    /// Order matters here: the visibility models must exist before ConfigureCapabilities sets them,
    /// and Capabilities must be set before the worker decides whether to build the analyser. The
    /// log models come from a thread pool thread while InitializeComponent runs on this thread, so
    /// they can still be null after the window is built; ChangeDirectory checks each for null
    /// before use.
    /// </summary>
    public MainWindow(License license, IEnumerable<IValidationFailure> failures = null)
    {
      Log.AddEntry("Main Window", "Creating Main Window");
      _license = license;
      _licenseFailures = failures;
      
      // Bindings in the XAML resolve against this window's properties and update through
      // PropertyChanged.
      DataContext = this;

      // Statistics and multiple graphs stay hidden and the transfer log collapsed until the
      // licence or the records reveal them.
      StatisticsVisibility = new EnumParameterModel<Visibility>(Visibility.Hidden, false);
      TransferLogVisibility = new EnumParameterModel<Visibility>(Visibility.Collapsed, false);
      MultipleGraphs = new EnumParameterModel<Visibility>(Visibility.Hidden, false);
      // Opens on the system log tab only when the command line requires it, else on the process
      // log tab.
      SelectedTab = new IntParameterModel(CommandLineOptions.Options.SystemLogRequired ? 0 : 1, false);

      Tool = new ToolSelector();
      // Subscribed before any log exists, which is why ChangeDirectory tolerates null models.
      Tool.SelectionChanged += ChangeDirectory;
      ConfigureCapabilities();

      Indexer = new ProcessLogIndexer(Dispatcher, Tool);
      Indexer.PropertyChanged += Indexer_PropertyChanged;

      ThreadPool.QueueUserWorkItem(o =>
      {
        try
        {
          // If the command-line directory is missing, the selected tool's directory is used; with
          // no selection the missing path is kept.
          string logPath = CommandLineOptions.Options.LogDirectory;
          if (!Directory.Exists(logPath))
            if (Tool != null && Tool.CurrentSelection != null)
              logPath = Tool.CurrentSelection.DirectoryName.Value;
          Log.AddEntry("Main Window", "Loading log files from {0}", logPath);
          // Empty when no tool is selected.
          string toolName = (Tool != null && Tool.CurrentSelection != null) ? Tool.CurrentSelection.ToolName.Value : string.Empty;
          SystemLogs = new SystemLogs(Dispatcher, 0, logPath, toolName, DateTime.Now, DateTime.Now, findLatest: true);
          ProcessLogs = new ProcessLogs(Dispatcher, 1, logPath, toolName, DateTime.Now, DateTime.Now, findLatest: true);
          TransferLogs = new TransferLog(Dispatcher, DateTime.Now, DateTime.Now, logPath);
          // The transfer log is shown only if records exist at start; ChangeDirectory recomputes
          // this for each new directory.
          if (TransferLogs.AnyRecords()) TransferLogVisibility.Value = Visibility.Visible;

          // Handlers are attached after the models are built, so time values set during
          // construction never reach them.
          SystemLogs.StartTime.ValueChanged += SystemLogsTimeChange;
          SystemLogs.EndTime.ValueChanged += SystemLogsTimeChange;
          SystemLogs.LoadComplete += SystemLogs_LoadComplete;
          SystemLogs.OnRequestLoad += SystemLogs_OnRequestLoad;
          ProcessLogs.StartTime.ValueChanged += ProcessLogsTimeChange;
          ProcessLogs.EndTime.ValueChanged += ProcessLogsTimeChange;

          // Shares the page-switching handler with the handlers attached to G1 to G4 below.
          ProcessLogs.OnDisplayRequested += ProcessLogs_OnDisplayRequested;
          ProcessLogs.LoadComplete += ProcessLogs_LoadComplete;

          //Statistics will be hidden by default so no point in initialising the analyser if we are not going to be able to view it anyway
          if (CommandLineOptions.Options.Capabilities == CommandLineOptions.CapabilityLevels.Full)
          {
            Analyser = new StatisticalAnalyser(Dispatcher, logPath);
            Analyser.OnRecipeRequested += Analyser_OnRecipeRequested;
          }
        }
        catch (Exception ex)
        {
          // The message box needs the UI thread, so it is shown through Invoke, which blocks the
          // worker until it is closed; the exception is then published and logged.
          Dispatcher.Invoke((Action)(() =>
                                     {
                                       var display = new ExceptionMessageBox(ex,
                                         "A problem has occurred within the log viewer\nPlease forward the log files (from 'C:\\Dorlezo\\LogViewer logfiles') and/or the error (copied to the clipboard and pasted into the e-mail) to DRADANIX");
                                       display.ShowDialog();
                                     }));
          ExceptionManager.Publish(ex);
          Log.AddException(ex);
        }
      });

      // Named XAML elements are assigned only by InitializeComponent, so the event wiring on them
      // below must follow it.
      InitializeComponent();

      FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
      // The title shows the entry assembly's product version.
      Title = string.Format("Log Viewer v{0}", fvi.ProductVersion);

      G1.OnDisplayRequested += ProcessLogs_OnDisplayRequested;
      G1.HasPlots.ValueChanged += HasPlotsG1_ValueChanged;
      G2.OnDisplayRequested += ProcessLogs_OnDisplayRequested;
      G2.HasPlots.ValueChanged += HasPlotsG2_ValueChanged;
      G3.OnDisplayRequested += ProcessLogs_OnDisplayRequested;
      G3.HasPlots.ValueChanged += HasPlotsG3_ValueChanged;
      G4.OnDisplayRequested += ProcessLogs_OnDisplayRequested;
      G4.HasPlots.ValueChanged += HasPlotsG4_ValueChanged;
    }

    private void SystemLogs_OnRequestLoad(object sender, SystemLogRequestingFileLoadEventArgs e)
    {
      // Forwards the system log's request unchanged to the process log loader.
      ProcessLogs.Load(e);
    }

    private void Indexer_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Turns the indexer's Busy change into IndexerBusy, the name the window exposes.
      if (e.PropertyName == "Busy") NotifyPropertyChanged("IndexerBusy");
    }

    /// <summary>
    /// Confirm/Set the capabilities
    /// </summary>
    private void ConfigureCapabilities()
    {
      // The level starts at Standard and is raised from the licence's Version feature: Normal and
      // Enhanced give Enhanced, while Full and Statistics give Full with statistics shown. Any
      // Version value, known or not, shows multiple graphs; a licence without a Version feature
      // leaves them hidden.
      CommandLineOptions.Options.Capabilities = CommandLineOptions.CapabilityLevels.Standard;
      if (_license.ProductFeatures.Contains("Version"))
      {
        string version = _license.ProductFeatures.Get("Version");
        switch (version)
        {
          case "Normal":
            {
              CommandLineOptions.Options.Capabilities = CommandLineOptions.CapabilityLevels.Enhanced;
              MultipleGraphs.Value = Visibility.Visible;
            }
            break;
          case "Enhanced":
            {
              CommandLineOptions.Options.Capabilities = CommandLineOptions.CapabilityLevels.Enhanced;
              MultipleGraphs.Value = Visibility.Visible;
            }
            break;
          case "Full":
            {
              CommandLineOptions.Options.Capabilities = CommandLineOptions.CapabilityLevels.Full;
              MultipleGraphs.Value = Visibility.Visible;
              StatisticsVisibility.Value = Visibility.Visible;
            }
            break;
          case "Statistics":
            {
              CommandLineOptions.Options.Capabilities = CommandLineOptions.CapabilityLevels.Full;
              MultipleGraphs.Value = Visibility.Visible;
              StatisticsVisibility.Value = Visibility.Visible;
            }
            break;
          default:
            CommandLineOptions.Options.Capabilities = CommandLineOptions.CapabilityLevels.Standard;
            MultipleGraphs.Value = Visibility.Visible;
            break;
        }
      }
    }

    private void HasPlotsG1_ValueChanged(object sender, EventArgs e)
    {
      // Ticks the box and reruns Graph_Click, as if it had been clicked, when G1.HasPlots turns
      // true while the box is unticked; when HasPlots turns false the box is left ticked.
      if (G1.HasPlots.Value && !Graph1.IsChecked.Value)
      {
        Graph1.IsChecked = true;
        Graph_Click(Graph1, new RoutedEventArgs());
      }
    }

    private void HasPlotsG2_ValueChanged(object sender, EventArgs e)
    {
      if (G2.HasPlots.Value && !Graph2.IsChecked.Value)
      {
        Graph2.IsChecked = true;
        Graph_Click(Graph2, new RoutedEventArgs());
      }
    }

    private void HasPlotsG3_ValueChanged(object sender, EventArgs e)
    {
      if (G3.HasPlots.Value && !Graph3.IsChecked.Value)
      {
        Graph3.IsChecked = true;
        Graph_Click(Graph3, new RoutedEventArgs());
      }
    }

    private void HasPlotsG4_ValueChanged(object sender, EventArgs e)
    {
      if (G4.HasPlots.Value && !Graph4.IsChecked.Value)
      {
        Graph4.IsChecked = true;
        Graph_Click(Graph4, new RoutedEventArgs());
      }
    }

    /// <summary>
    /// A request to open a recipe, from the statistical analyser.
    /// </summary>
    private void Analyser_OnRecipeRequested(object sender, RecipeLoadRequest e)
    {
      ProcessLogs.Load(e);
    }

    private void ChangeDirectory(object sender, ToolSelectorEventArgs e)
    {
      try
      {
        // A null event or selection changes nothing.
        if ((e != null) && (e.Selected != null))
        {
          // The loading flags of the logs that exist are set before the directories change, so
          // the time changes the reload causes are not synchronised across. They are cleared
          // again by the LoadComplete handlers.
          _loadingProcess = ProcessLogs != null;
          _loadingSystem = SystemLogs != null;

          if (SystemLogs != null)
            SystemLogs.ChangeLogDirectory(e.Selected.DirectoryName.Value, e.Selected.ToolName.Value);
          if (ProcessLogs != null)
            ProcessLogs.ChangeLogDirectory(e.Selected.DirectoryName.Value, e.Selected.ToolName.Value);
          if (TransferLogs != null)
          {
            TransferLogs.ChangeDirectory(true, e.Selected.DirectoryName.Value);
            // Recomputed for every directory, so the tab can also be hidden again.
            TransferLogVisibility.Value = TransferLogs.AnyRecords()
                                                              ? Visibility.Visible
                                                              : Visibility.Collapsed;
          }
          if (Analyser != null) Analyser.ChangeDirectory(e.Selected.DirectoryName.Value, e.Selected.ToolName.Value);
        }
      }
      catch (Exception ex)
      {
        // A change that failed may start no load, so no LoadComplete would clear the flags.
        _loadingProcess = _loadingSystem = false;
        ExceptionManager.Publish(ex);
      }
    }

    /// <summary>
    /// A request to open a different tab (e.g. from the statistical analyser to the graph page) or re-display a different step
    /// </summary>
    private void ProcessLogs_OnDisplayRequested(object sender, PageRequestEventArgs e)
    {
      // Requests can come from other threads, so the handler reruns itself on the UI thread before
      // touching SelectedTab.
      if (!Dispatcher.CheckAccess()) { Dispatcher.Invoke((Action)(() => ProcessLogs_OnDisplayRequested(sender, e))); return; }
      switch (e.Request)
      {
        case PageRequestEventArgs.PageRequest.SystemLogs:
          SelectedTab.Value = 0;
          break;
        case PageRequestEventArgs.PageRequest.ProcessLogs:
          SelectedTab.Value = 1;
          break;
        case PageRequestEventArgs.PageRequest.DataPage:
          SelectedTab.Value = 2;
          break;
        case PageRequestEventArgs.PageRequest.GraphPage:
          SelectedTab.Value = 3;
          break;
        case PageRequestEventArgs.PageRequest.StatisticsPage:
          // The payload is cast with as, so anything other than a ProcessStepDataEntry reaches
          // Select as null.
          SelectedTab.Value = 5;
          Analyser.Select(e.Payload as ProcessStepDataEntry);
          break;
      }

    }  // ProcessLogs_OnDisplayRequested

    /// <summary>
    /// Only ExtLinearAxis reports a zoom state; every other axis type counts as default zoom.
    /// </summary>
    private bool IsDefaultZoom(Axis axis)
    {
      var lAxis = axis as Models.ExtLinearAxis;
      if (lAxis != null) return lAxis.IsDefaultZoom;
      return true;
    }  // IsDefaultZoom

    /// <summary>
    /// Needs at least three axes on the model. Layout is updated only when axes 0, 1 and 2 all
    /// report default zoom; the redraw and the data refresh from InvalidatePlot(true) happen either
    /// way.
    /// </summary>
    private void RedisplayChart(bool enabled, ProcessGraph gr)
    {
      if (!enabled) 
        return;

      if (IsDefaultZoom(gr.Plotter.Model.Axes[0]) && IsDefaultZoom(gr.Plotter.Model.Axes[1]) && IsDefaultZoom(gr.Plotter.Model.Axes[2]))
        gr.Plotter.UpdateLayout();

      gr.Plotter.InvalidateVisual();
      gr.InvalidateVisual();
      gr.Plotter.InvalidatePlot(true);
    }  // RedisplayChart

    #region Display Graph button
    /// <summary>
    /// Shares 100 star units among the ticked rows 1 to 4, with index 0 of enabled unused so
    /// indexes match rows. Example: three ticked gives 100 / 3 = 33 stars each, 0 for the unticked
    /// row and a 0-pixel row 5. With none ticked, rows 1 to 4 get 0 pixels and row 5 takes all the
    /// space.
    /// </summary>
    private void Graph_Click(object sender, RoutedEventArgs e)
    {
      Log.AddEntry("Main Window", "Display Graph Button Clicked");
      int total = 100;
      int count = 0;
      int i = 0;
      bool[] enabled = new[] { false, (Graph1.IsChecked == true), (Graph2.IsChecked == true), (Graph3.IsChecked == true), (Graph4.IsChecked == true) };
      for (i = 1; i < 5; i++) if (enabled[i]) count++;

      if (count == 0)
      {
        for (i = 1; i < 5; i++)
          GraphGrid.RowDefinitions[i].Height = new GridLength(0);
        GraphGrid.RowDefinitions[5].Height = new GridLength(100, GridUnitType.Star);
      }
      else
      {
        total = total / count;
        GraphGrid.RowDefinitions[1].Height = new GridLength(total, GridUnitType.Star);
        for (i = 1; i < 5; i++) GraphGrid.RowDefinitions[i].Height = new GridLength(enabled[i] ? total : 0, GridUnitType.Star);
        GraphGrid.RowDefinitions[5].Height = new GridLength(0);
      }

      // Unticked graphs are collapsed so they take no layout space.
      G1.Visibility = (Graph1.IsChecked == true) ? Visibility.Visible : Visibility.Collapsed;
      G2.Visibility = (Graph2.IsChecked == true) ? Visibility.Visible : Visibility.Collapsed;
      G3.Visibility = (Graph3.IsChecked == true) ? Visibility.Visible : Visibility.Collapsed;
      G4.Visibility = (Graph4.IsChecked == true) ? Visibility.Visible : Visibility.Collapsed;

      // The redraw runs on the UI thread about a second after the click, using the ticked states
      // captured at click time rather than current ones.
      ThreadPool.QueueUserWorkItem(o =>
      {
        Thread.Sleep(1000);
        Dispatcher.BeginInvoke((Action) (() =>
        {
          RedisplayChart(enabled[1], G1);
          RedisplayChart(enabled[2], G2);
          RedisplayChart(enabled[3], G3);
          RedisplayChart(enabled[4], G4);
        }));
      });
    }
    #endregion

    #region Edit Tool
    private void Button_Click(object sender, RoutedEventArgs e)
    {
      Log.AddEntry("Main Window", "Edit of tool entries clicked");
      // The editor works on the same ToolSelector instance this window listens to.
      var editor = new ToolEntryEditor(Tool);
      editor.ShowDialog();
    }
    #endregion
    private void SecurityButton_Click(object sender, RoutedEventArgs e)
    {
      Log.AddEntry("Main Window", "Opening Licensing Window");
      // Shown modally with the licence and failures given to the constructor.
      var modal = new LicensingWindow(_license, _licenseFailures);
      modal.ShowDialog();
    }

    private void ClearGraphs_Click(object sender, RoutedEventArgs e)
    {
      // All four are cleared whether or not they are ticked.
      G1.ClearPlots();
      G2.ClearPlots();
      G3.ClearPlots();
      G4.ClearPlots();
    }  // ClearGraphs_Click

    #region INotifyPropertyChanged members

    public event PropertyChangedEventHandler PropertyChanged;
    #endregion

    private void MainLogWindow_Closing(object sender, CancelEventArgs e)
    {
      // Lets the indexer stop before the window closes; nothing is done when none was created.
      if (Indexer != null) Indexer.Terminate();
    }

    private void ShowHelp_Click(object sender, RoutedEventArgs e)
    {
      // Each click flips the popup between open and closed.
      GraphHelpPopup.IsOpen = !GraphHelpPopup.IsOpen;
    }
  }
#pragma warning restore 1591
}
