/*
 * A WPF Style for a given target type that also carries the ProcessParameter it was created for.
 */
using System;
using System.Windows;
using LogFileViewer.Models;

namespace LogFileViewer.Controls
{
    public class ColumnStyle : Style
    {
        public ProcessParameter Parameter { get; private set; }

        public ColumnStyle(Type t, ProcessParameter p) : base(t)
        {
            Parameter = p;
        }
    }
}
