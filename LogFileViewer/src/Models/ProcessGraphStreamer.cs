/*
 * Saves and reloads OxyPlot graph definitions in a line-based text format, and exports plots and
 * data to image and text files. Each series block is a title line, an A,R,G,B colour line and a
 * semicolon header. With data, a block also has a step-time flag, a step time, X,Y point lines and
 * an '@' terminator, and a '@@' line then starts annotation blocks of text, colour and X,Y. Load
 * either rebuilds series and annotations from the file through AddData and ReadAnnotation, or
 * treats the blocks as a template whose titles are matched to the run's parameters and passed to
 * caller callbacks. Every file operation catches any exception, publishes it and shows a failure
 * message instead of rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using LogFileViewer.Controls;
using LogFileViewer.Properties;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Series;

namespace LogFileViewer.Models
{
    public sealed class ProcessGraphStreamer
    {
        /// <summary>
        /// Parses an A,R,G,B string such as 255,10,20,30 into an opaque colour from the last three
        /// parts (10,20,30); the first part is not used. Returns null unless there are exactly four
        /// parts and each colour part parses as a byte from 0 to 255.
        /// </summary>
        public static OxyColor? GetColourFromString(String colour)
        {
            String[] BitsAndPieces = colour.Split(new char[] { ',' });
            byte Blue;
            byte Red;
            byte Green;

            if (
                (BitsAndPieces.Length == 4) &&
                byte.TryParse(BitsAndPieces[1], out Red) &&
                byte.TryParse(BitsAndPieces[2], out Green) &&
                byte.TryParse(BitsAndPieces[3], out Blue)
                )
                    return OxyColor.FromRgb(Red, Green, Blue);
            else
                return null;
        }

        /// <summary>
        /// Calls the setter only for a non-empty string that parses, so otherwise the target keeps
        /// its current colour.
        /// </summary>
        public static void AssignColour(Action<OxyColor> action, String colourStr)
        {
            if (!String.IsNullOrEmpty(colourStr))
            {
                var newColour = GetColourFromString(colourStr);

                if (newColour != null)
                    action(newColour.Value);
            }
        }

        /// <summary>
        /// Builds a title of the form title,type and numbers it until no series in the collection
        /// has it: with Temp,MV and Temp #1,MV already present, the result is Temp #2,MV. The new
        /// series is not added to the collection.
        /// </summary>
        public static T CreateNewSeries<T>(String title, String type, ElementCollection<Series> series)
            where T : Series, new()
        {
            var Count = 1;
            String uniqueName;

            uniqueName = String.Format("{0},{1}", title, type);

            while (series.Any(f => f.Title == uniqueName))
                uniqueName = String.Format("{0} #{1},{2}", title, Count++, type);

            return new T() { Title = uniqueName };
        }

        /// <summary>
        /// Gives the series the same unique title as the generic overload, then copies the display
        /// settings onto it; the caller adds it to the plot.
        /// </summary>
        public static ExtLineSeries CreateNewSeries(
            String title,
            String type,
            ElementCollection<Series> series,
            Boolean isTolerance,
            Boolean xAxisAsTime,
            Int32 decimalPlaces,
            Int32 derivativeWindow)
        {
            var result = CreateNewSeries<ExtLineSeries>(title, type, series);

            result.MaxDecimalPlaces = decimalPlaces;
            result.IsTolerance = isTolerance;
            result.XAxisAsTime = xAxisAsTime;
            result.DerivativeWindow = derivativeWindow;

            return result;
        }

        /// <summary>
        /// Reads one annotation block after its title and colour lines: a single X,Y line that
        /// becomes a vertical line annotation, red unless the colour line parses.
        /// </summary>
        private static void ReadAnnotation(
            StreamReader reader,
            String title,
            String colour,
            ElementCollection<Annotation> annotations)
        {
            if (annotations == null)
                return;

            var newAnnotation = new LineAnnotation
                                    {
                                        Text = title,
                                        Type = LineAnnotationType.Vertical,
                                        Color = OxyColors.Red,
                                        TextVerticalAlignment = VerticalAlignment.Bottom
                                    };

            AssignColour(c => newAnnotation.Color = c, colour);

            if (!reader.EndOfStream)
            {
                var timeDetails = reader.ReadLine();

                // An empty time line ends the block with no annotation added.
                if (String.IsNullOrEmpty(timeDetails))
                    return;

                var bits = timeDetails.Split(new char[] { ',' });

                // A two-field line always adds the annotation, but X is set only when both fields
                // parse; Y is parsed and then not used.
                if (bits.Length == 2)
                {
                    double Time;
                    double Dummy;

                    if (
                        Double.TryParse(bits[0], NumberStyles.Any, CultureInfo.InvariantCulture, out Time) &&
                        Double.TryParse(bits[1], NumberStyles.Any, CultureInfo.InvariantCulture, out Dummy)
                        )
                            newAnnotation.X = Time;
                
                    annotations.Add(newAnnotation);
                }
            }
        }

        private static void AddData(
            StreamReader reader,
            String title,
            String colour,
            ElementCollection<Series> seriesList,
            ObservableCollection<Series> storedSeries,
            Boolean xAxisAsTime,
            Int32 decimalPlaces)
        {
            // A title ending in MV or SV, such as "name,MV", is split into its base name and type,
            // without the comma. Any other title keeps its full text and is typed as MV.
            var type = "MV";
            if (title.EndsWith("MV") || title.EndsWith("SV"))
            {
                var Pos = title.Length - 2;
                type = title.Substring(Pos, 2);
                title = title.Remove(Pos, 2).TrimEnd(',');
            }

            // Series built from the file are never tolerance series and have no derivative window;
            // their name is made unique against the plot's series.
            var lineSeries = CreateNewSeries(title, type, seriesList, false, xAxisAsTime, decimalPlaces, 0);

            if (!reader.EndOfStream)
            {
                var header = reader.ReadLine();

                if (!String.IsNullOrEmpty(header))
                {
                    var Bits = header.Split(new Char[] { ';' });

                    // The first header field is the Y axis key. The fourth, which Save writes from
                    // IsTolerance, switches the line to dashed when it parses as true.
                    lineSeries.YAxisKey = Bits[0];

                    var stepLine = false;
                    if (Bits.Length > 3)
                        Boolean.TryParse(Bits[3], out stepLine);

                    if (stepLine)
                        lineSeries.LineStyle = OxyPlot.LineStyle.Dash;
                }
            }

            // The step-time flag and step-time lines that Save writes are read only to move past
            // them; their values are dropped.
            if (!reader.EndOfStream)
                Boolean.TryParse(reader.ReadLine(), out Boolean dummy);
            
            if (!reader.EndOfStream)
                TimeSpan.TryParse(reader.ReadLine(), out TimeSpan dummy2);

            AssignColour(c => lineSeries.Color = c, colour);
            

            // Points run until an '@' line or the end of the file; blank lines and lines without
            // exactly two comma fields are skipped.
            while (!reader.EndOfStream)
            {
                var line = reader.ReadLine();

                if (String.IsNullOrEmpty(line))
                    continue;

                if (line.StartsWith("@"))
                    break;

                var bits = line.Split(new char[] { ',' });

                if (bits.Length == 2)
                {
                    double X, Y;

                    // Points are parsed with the invariant culture that Save writes them in, so the
                    // comma only ever separates the two values.
                    if (Double.TryParse(bits[0], NumberStyles.Any, CultureInfo.InvariantCulture, out X) &&
                        Double.TryParse(bits[1], NumberStyles.Any, CultureInfo.InvariantCulture, out Y))
                        lineSeries.Points.Add(new DataPoint(X, Y));
                }                
            }

            // The finished series goes both onto the plot and into the caller's stored list.
            seriesList.Add(lineSeries);
            storedSeries.Add(lineSeries);
        }

        /// <summary>
        /// Reads a graph file in one of two modes. With loadData set, series and annotations are
        /// rebuilt from the file. Otherwise each block is a template of title, colour and header
        /// lines, as Save writes them without data, and its title is matched to one of the run's
        /// parameters so the callbacks can build the series from the run's own values.
        /// </summary>
        public static void Load(
            String graphTitle,
            String filename,
            bool loadData,
            ProcessRun log,
            ElementCollection<Series> seriesList,
            ObservableCollection<Series> storedSeries,
            ElementCollection<Annotation> annotations,
            Action<String, Int32, ProcessParameter, Boolean, GraphModeEnum, Int32, LoadRecord, ObservableBindingList<GraphAnnotation>, string> action,
            Action<String, Int32, ProcessParameter, Boolean, LoadRecord, string> setAction,
            Boolean xAxisAsTime,
            Int32 decimalPlaces)
        {
            try
            {
                // Once the '@@' marker is seen, every later block is read as an annotation.
                Boolean readingAnnotations = false;

                using (var reader = new StreamReader(filename))
                {
                    while (!reader.EndOfStream)
                    {
                        var title = reader.ReadLine();

                        if (title == "@@")
                        {
                            readingAnnotations = true;
                            title = reader.ReadLine();
                            
                            // Save writes no annotation section for a template, so in template
                            // mode the marker ends the load.
                            if (!loadData)
                                return;
                        }
                        
                        var colour = reader.ReadLine();

                        if (loadData)
                        {
                            // Each reader consumes the rest of its block, leaving the stream on
                            // the next title line.
                            if (readingAnnotations)                            
                                ReadAnnotation(reader, title, colour, annotations);
                            else
                                AddData(reader, title, colour, seriesList, storedSeries, xAxisAsTime, decimalPlaces);

                            continue;
                        }
                        
                        // Step and iteration default to 1 when the header is missing or has fewer
                        // than three fields. A field that is present but does not parse sets its
                        // value to 0, since TryParse writes 0 on failure. For example,
                        // 3;10.5;2;x;2 gives step 3 and iteration 2.
                        var stepNumber = 1;
                        var iteration = 1;
                        var amberStep = 0.0;
                        var amberTime = 0.0;
                        var header = reader.ReadLine();

                        if (!String.IsNullOrEmpty(header))
                        {
                            var Bits = header.Split(new Char[] { ';' });

                            if (Bits.Length > 2)
                            {
                                int.TryParse(Bits[0], out stepNumber);
                                double.TryParse(Bits[1], NumberStyles.Any, CultureInfo.InvariantCulture, out amberTime);
                                double.TryParse(Bits[2], NumberStyles.Any, CultureInfo.InvariantCulture, out amberStep);

                                if (Bits.Length > 4)
                                    int.TryParse(Bits[4], out iteration);
                            }
                        }
                        
                        // The suffix picks the kind of series and is cut off: SV or MV loses two
                        // characters, Diff four and Derivative ten. With three or more comma
                        // parts, the third names the parameter, cut before its last ' in ', so
                        // A,B,Pressure in Torr,MV gives Pressure. Otherwise the text after the
                        // first comma is used, so Step 2,Pressure gives Pressure.
                        var isSV = false;
                        var isDiff = false;
                        var isDerivative = false;
                        if (!String.IsNullOrEmpty(title))
                        {
                            isSV = title.EndsWith("SV");
                            isDiff = title.EndsWith("Diff");
                            isDerivative = title.EndsWith("Derivative");

                            if (title.EndsWith("MV") || isSV)
                                title = title.Substring(0, title.Length - 2).Trim();
                            else if (isDiff)
                                title = title.Substring(0, title.Length - 4).Trim();
                            else if (isDerivative)
                                title = title.Substring(0, title.Length - 10).Trim();

                            var bits = title.Split(new Char[] { ',' });

                            if (bits.Length > 2)
                            {
                                title = bits[2];
                                var pos = title.LastIndexOf(" in ");

                                if (pos != -1)
                                    title = title.Substring(0, pos).Trim();
                            }
                            else
                            {
                                var pos = title.IndexOf(",", StringComparison.Ordinal);

                                if (pos != -1)
                                    title = title.Substring(pos + 1).Trim();
                            }
                        }

                        // The name is matched without regard to case and the first match wins; a
                        // title with no matching parameter is skipped without any message.
                        var param = log.Parameters.Where(ps => String.Compare(ps.Field.Name, title.Trim(), StringComparison.OrdinalIgnoreCase) == 0).FirstOrDefault();
                        // SV titles go to setAction, which takes no mode, iteration or
                        // annotations. All others go to action with mode DiffSVMV for Diff,
                        // Derivative for Derivative and OnlyMV otherwise.
                        var mode = GraphModeEnum.OnlyMV;
                        
                        if (isDiff)
                            mode = GraphModeEnum.DiffSVMV;
                        else if (isDerivative)
                            mode = GraphModeEnum.Derivative;

                        if (param != null)
                            if (isSV)
                                setAction(graphTitle, stepNumber, param, log.StepTimeCountsDown, log.LoadRecord, colour);
                            else
                                action(
                                    graphTitle, 
                                    stepNumber, 
                                    param, 
                                    log.StepTimeCountsDown, 
                                    mode, 
                                    iteration, 
                                    log.LoadRecord,
                                    log.Annotations,
                                    colour);
                    }
                }
            }
            catch (Exception ex)
            {
                // Series and annotations added before the failure stay on the plot.
                ExceptionManager.Publish(ex);

                System.Windows.MessageBox.Show(
                    Resources.LoadOperationFailedMessage,
                    Resources.LoadOperationFailedTitle);
            }
        }

        /// <summary>
        /// Writes the plot's line series in the format Load reads. Without saveData it writes a
        /// template: only the title, colour and header of each series, no tolerance series, and
        /// only the first series per parameter name. With saveData it also writes the step-time
        /// flag, step time and points of every series, then the annotations.
        /// </summary>
        public static void Save(
            String filename,
            Boolean saveData,
            ProcessRun log,
            ElementCollection<Series> seriesList,
            ElementCollection<Annotation> annotations)
        {
            try
            {
                using (var writer = new StreamWriter(filename))
                {
                    TimeSpan Time = new TimeSpan();

                    // The step time is the run's set value read as a TimeSpan and written in
                    // seconds, so 00:01:30 gives 90; a missing or unparsed value gives 0.
                    if ((log != null) && (log.StepTime != null))
                        TimeSpan.TryParse(log.StepTime.SetValue, out Time);

                    var StepTime = Time.TotalSeconds;
                    var headers = new HashSet<String>();

                    foreach (var series in seriesList)
                    {
                        var extLine = series as ExtLineSeries;

                        if (extLine == null)
                            continue;

                        if (!saveData && extLine.IsTolerance)
                            continue;

                        var save = true;

                        // Template mode keeps one block per parameter name, so any later series
                        // with the same parameter name is left out.
                        if (!saveData)
                        {
                            if (headers.Contains(extLine.Parameter.Field.Name))
                                save = false;
                            else
                                headers.Add(extLine.Parameter.Field.Name);
                        }

                        if (!save)
                            continue;

                        writer.WriteLine(extLine.Title);
                        writer.WriteLine(extLine.ActualColor.ToByteString());
                        // The header fields are Y axis key; upper band; lower band; tolerance
                        // flag; derivative window, all written in the invariant culture.
                        writer.WriteLine(String.Format(CultureInfo.InvariantCulture, "{0};{1};{2};{3};{4}", extLine.YAxisKey, extLine.UpperBand, extLine.LowerBand, extLine.IsTolerance, extLine.DerivativeWindow));
                        
                        if (saveData)
                        {
                            writer.WriteLine((log != null) && log.StepTimeCountsDown);
                            writer.WriteLine(StepTime);

                            foreach (var point in extLine.Points)
                                writer.WriteLine(String.Format(CultureInfo.InvariantCulture, "{0},{1}", point.X, point.Y));

                            // The '@' line is the terminator that AddData stops at.
                            writer.WriteLine("@");
                        }
                    }

                    if (saveData)
                    {
                        // '@@' starts the annotation section; each annotation is its text, its
                        // colour and an X,Y line, which ReadAnnotation reads back.
                        writer.WriteLine("@@");

                        foreach (LineAnnotation anno in annotations.Cast<LineAnnotation>())
                        {
                            writer.WriteLine(anno.Text);
                            writer.WriteLine(anno.Color.ToByteString());
                            writer.WriteLine(String.Format(CultureInfo.InvariantCulture, "{0},{1}", anno.X, anno.Y));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);

                System.Windows.MessageBox.Show(
                    Resources.SaveOperationFailedMessage,
                    Resources.SaveOperationFailedTitle);
            }
        }

        /// <summary>
        /// Renders the model to an in-memory PNG bitmap sized for stacking graphCount graphs.
        /// Filter 1 uses a width of 1920 and splits a height of 1600 between the graphs, so four
        /// graphs are 400 high each. Filter 2 uses the primary screen size, split the same way. Any
        /// other filter returns null.
        /// </summary>
        public static System.Windows.Media.Imaging.BitmapSource ExportToBitmap(PlotModel model, int exportFilterType, int graphCount)
        {
            switch (exportFilterType)
            {
                case 1:
                    var ep = new OxyPlot.Wpf.PngExporter
                    {
                        Width = 1920,
                        Height = 1600 / graphCount
                    };
                    return ep.ExportToBitmap(model);

                case 2:
                    var pngExporter = new OxyPlot.Wpf.PngExporter
                                          {
                                              Width = (Int32)System.Windows.SystemParameters.PrimaryScreenWidth,
                                              Height = (Int32)(System.Windows.SystemParameters.PrimaryScreenHeight / graphCount)
                                          };
                    return pngExporter.ExportToBitmap(model);
            }

            return null;
        }

        /// <summary>
        /// Writes the model to a file: filter 2 as a 1920 by 1600 PNG, 3 as a PNG at the primary
        /// screen size and 4 as a 1920 by 1600 SVG. The file is created before the filter is
        /// checked, so any other value leaves it empty.
        /// </summary>
        public static void ExportToPicture(String filename, PlotModel model, int exportFilterType)
        {
            try
            {
                using (var stream = File.Create(filename))
                {
                    switch (exportFilterType)
                    {
                        case 2:
                            var pngExporter = new OxyPlot.Wpf.PngExporter
                                                  {
                                                      Width = 1920,
                                                      Height = 1600
                                                  };
                            pngExporter.Export(model, stream);

                            break;

                        case 3:
                            pngExporter = new OxyPlot.Wpf.PngExporter
                                              {
                                                  Width = (Int32)System.Windows.SystemParameters.PrimaryScreenWidth,
                                                  Height = (Int32)System.Windows.SystemParameters.PrimaryScreenHeight
                                              };
                            pngExporter.Export(model, stream);

                            break;

                        case 4:
                            var svgExporter = new OxyPlot.Wpf.SvgExporter
                                                  {
                                                      Width = 1920,
                                                      Height = 1600
                                                  };
                            svgExporter.Export(model, stream);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);

                System.Windows.MessageBox.Show(
                    Resources.ExportFailedMessage,
                    Resources.ExportFailedTitle);
            }
        }

        /// <summary>
        /// Writes one row per run with the shared run columns and five statistics per parameter.
        /// The row count is the length of the longest parameter list; a parameter with fewer
        /// entries gets five empty cells in the later rows.
        /// </summary>
        public static void ExportToCSV(String filename, Dictionary<string, StatisticalAnalysisParameter> parameters)
        {
            try
            {
                using (var writer = new StreamWriter(filename))
                {
                    writer.Write("Time,Recipe,Step,Step Length,Batch,Lot,Source,Comment");
                    var count = 0;

                    foreach (var param in parameters)
                    {
                        writer.Write(",{0} Min,{0} Max,{0} Range,{0} Mean,{0} StdDev", param.Key);

                        if (param.Value.Count > count)
                            count = param.Value.Count;
                    }

                    writer.WriteLine();

                    for (var index = 0; index < count; index++)
                    {
                        var first = true;

                        foreach (var list in parameters.Values)
                        {
                            // The shared run columns come from the first parameter's list; the
                            // analyser gives every list one entry per run, in the same order.
                            if (first)
                            {
                                first = false;

                                // Recipe, step, batch, lot, source and comment are quoted so that
                                // embedded commas stay within their column; time and step length
                                // are written bare.
                                writer.Write(
                                "{0},\"{1}\",\"{2}\",{3},\"{4}\",\"{5}\",\"{6}\",\"{7}\"",
                                    list[index].StartTime, 
                                    list[index].Recipe, 
                                    list[index].Step,
                                    list[index].StepLength,
                                    list[index].Batch, 
                                    list[index].Lot, 
                                    list[index].Source,
                                    list[index].Comment
                                );
                            }

                            if (list.Count > index)
                                writer.Write(",{0},{1},{2},{3},{4}", list[index].Min, list[index].Max, list[index].Range, list[index].Mean, list[index].StdDev);
                            else
                                writer.Write(",,,,,");
                        }

                        writer.WriteLine();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);

                System.Windows.MessageBox.Show(
                    Resources.ExportFailedMessage,
                    Resources.ExportFailedTitle);
            }
        }

        /// <summary>
        /// Exports the part of each line series that lies within the range of the plot's third
        /// axis, as Time and value column pairs side by side. Each series has its own read index,
        /// so series with different X values are stepped through independently, one point per row.
        /// </summary>
        public static void ExportToCSV(String filename, ElementCollection<Series> seriesList)
        {
            try
            {
                using (var writer = new StreamWriter(filename))
                {
                    var first = true;
                    var indices = new int[seriesList.Count];
                    var seriesNum = 0;

                    foreach (var s in seriesList.Cast<LineSeries>())
                    {
                        if (first)
                            first = false;
                        else
                            writer.Write(",");

                        writer.Write("Time,\"{0}\"", s.Title);

                        // The start index is the first point at or past the axis minimum; with
                        // fewer than three axes, or with no such point, it stays at 0.
                        for (var j = 0; j < s.Points.Count; j++)
                            if ((s.PlotModel.Axes.Count > 2) && (s.Points[j].X >= s.PlotModel.Axes[2].ActualMinimum))
                            {
                                indices[seriesNum] = j;
                                break;
                            }

                        seriesNum++;
                    }

                    writer.WriteLine();

                    var i = 0;
                    var allDone = false;

                    // Each row takes the next point of every series that is still within the axis
                    // maximum, or an empty pair that keeps the columns aligned. The loop ends
                    // after a row in which no series wrote a point. For example, with an axis
                    // range of 5 to 7 and points at X 0 to 10, a series writes X 5, 6 and 7 and
                    // then only empty pairs.
                    while (!allDone)
                    {
                        first = true;
                        allDone = true;

                        var seriesNum2 = 0;

                        foreach (var s in seriesList.Cast<LineSeries>())
                        {
                            if (first)
                                first = false;
                            else
                                writer.Write(",");

                            if (s.Points.Count > indices[seriesNum2])
                            {
                                if ((s.PlotModel.Axes.Count < 3) ||
                                    (s.Points[indices[seriesNum2]].X <= s.PlotModel.Axes[2].ActualMaximum))
                                {
                                    allDone = false;
                                    writer.Write("{0},{1}", s.Points[indices[seriesNum2]].X,
                                        s.Points[indices[seriesNum2]].Y);
                                }
                                else
                                    writer.Write(",");

                                // The index moves on even when the point is past the maximum, so
                                // each row consumes one point per series.
                                indices[seriesNum2]++;
                            }
                            else
                                writer.Write(",");

                            seriesNum2++;
                        }

                        writer.WriteLine();
                        i++;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);

                System.Windows.MessageBox.Show(
                    Resources.ExportFailedMessage,
                    Resources.ExportFailedTitle);
            }
        }

        /// <summary>
        /// Writes each scatter series as a title followed by its points. The first point shares the
        /// title's row, as Title,x,y, and each further point starts a row with an empty first cell.
        /// </summary>
        public static void ExportScatterToCSV(String filename, ElementCollection<Series> seriesList)
        {
            try
            {
                using (var writer = new StreamWriter(filename))
                {
                    var ScatterList = seriesList.Cast<ExtScatterSeries>();
                    
                    writer.WriteLine("Header,X,Y");

                    foreach (var s in ScatterList)
                    {
                        writer.Write(s.Title);

                        foreach (var point in s.Points)
                            writer.WriteLine(String.Format(",{0},{1}", point.X, point.Y));
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);

                System.Windows.MessageBox.Show(
                    Resources.ExportFailedMessage,
                    Resources.ExportFailedTitle);
            }
        }

        /// <summary>
        /// Writes one step's end-point detection data as plain text: a description line, the
        /// detection parameters, the normalisation and end-point times cut to whole numbers (12.9
        /// gives 12), the etch rate, then one space-separated row per raw value.
        /// </summary>
        public static void ExportEPDData(
            String filename,
            ProcessStepDataEntry step,
            String epdParameters,
            float normalisationTime,
            float endpointTime,
            float etchRate,
            ProcessParameter stepTime,
            ProcessParameter raw,
            ProcessParameter signal,
            ProcessParameter derivative
            )
        {
            try
            {
                using (var writer = new StreamWriter(filename))
                {
                    String chamberName;

                    // Uses the chamber's name from the command line when one was given; otherwise
                    // writes Chamber followed by its number.
                    if (!CommandLineOptions.Options.ChamberNames.TryGetValue(
                        step.Chamber, 
                        out chamberName))
                        chamberName = 
                            String.Format("Chamber {0}", step.Chamber);

                    writer.WriteLine("Step '{0}' in '{1}', batch '{2}' on {3} at {4}", step.Text, step.Parent.Text, step.Batch, chamberName, step.LogTime);
                    writer.WriteLine(epdParameters);

                    writer.WriteLine("{0} {1}", (long)normalisationTime, (long)endpointTime);
                    writer.WriteLine("{0}", etchRate);

                    // The row count follows the raw values; step time, signal and derivative write
                    // 0 where they have no value at that index.
                    for (var index = 0; index < raw.Values.Count; ++index)
                        writer.WriteLine("{0} {1} {2} {3}",
                            (stepTime != null) && (stepTime.Values.Count > index) ? stepTime.Values[index] : "0",
                            (raw != null) && (raw.Values.Count > index) ? raw.Values[index] : "0",
                            (signal != null) && (signal.Values.Count > index) ? signal.Values[index] : "0",
                            (derivative != null) && (derivative.Values.Count > index) ? derivative.Values[index] : "0"
                            );
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);

                System.Windows.MessageBox.Show(
                    Resources.ExportFailedMessage,
                    Resources.ExportFailedTitle);
            }
        }
    }
}
