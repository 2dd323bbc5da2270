/*
 * Carries which graph a process parameter should be removed from, together with that parameter,
 * for event handlers; both values are set once at construction.
 */
using System;
using System.Windows.Controls;

namespace LogFileViewer.Models
{
    public class ProcessParameterSelectedForRemovalEventArgs : EventArgs
    {
        public int Graph { get; private set; }
        public ProcessParameter Parameter { get; private set; }

        public ProcessParameterSelectedForRemovalEventArgs(int graph, ProcessParameter p)
            : base()
        {
            this.Graph = graph;
            this.Parameter = p;
        }
    }
}
