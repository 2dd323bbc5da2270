/*
 * Groups what belongs to one plotted ProcessParameter: the graph annotation and line annotation
 * lists supplied by the caller, plus a list of OxyPlot series that starts empty.
 */
#region Using Directives

using System.Collections.Generic;
using LogFileViewer.Models;
using OxyPlot.Annotations;
using OxyPlot.Series;

#endregion

namespace LogFileViewer.Models
{
    public class SeriesDataLink
    {
        public SeriesDataLink(
            ObservableBindingList<GraphAnnotation> graphAnnotations,
            ObservableBindingList<LineAnnotation> annotations,
            ProcessParameter p)
        {
            // Only LinkedSeries is created here; the two annotation properties hold the caller's
            // own list instances.
            LinkedSeries = new List<Series>();
            AttachedAnnotations = graphAnnotations;
            Annotations = annotations;
            Parameter = p;
        }

        public ObservableBindingList<LineAnnotation> Annotations { get; private set; }

        public ObservableBindingList<GraphAnnotation> AttachedAnnotations { get; private set; }

        public ProcessParameter Parameter { get; private set; }

        public List<Series> LinkedSeries { get; private set; }
    }
}
