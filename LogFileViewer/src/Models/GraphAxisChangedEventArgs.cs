/*
 * Event data that pairs a graph number with the OxyPlot axis that changed on it; both are fixed
 * when the event is created.
 */
using OxyPlot.Axes;
using System;

namespace LogFileViewer.Models
{
    #region Axis Changed

    public class GraphAxisChangedEventArgs : EventArgs
    {
        #region Constructors

        public GraphAxisChangedEventArgs(int graph, Axis axis)
        {
            Graph = graph;
            Axis = axis;
        }

        #endregion

        #region Getters / Setters

        public int Graph { get; private set; }
        public Axis Axis { get; private set; }

        #endregion
    }

    #endregion
}
