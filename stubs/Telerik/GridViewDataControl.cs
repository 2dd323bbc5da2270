// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls.GridView): the grid base, its cells,
// scroll viewer and event arguments.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;

namespace Telerik.Windows.Controls.GridView
{
    /// <summary>
    /// Base of RadGridView and RadTreeListView: a WPF DataGrid showing each Telerik column of
    /// Columns through the DataGrid column that column owns.
    /// </summary>
    public class GridViewDataControl : DataGrid
    {
        // The DataGrid template with its scroll viewer typed as GridViewScrollViewer, so that
        // ChildrenOfType<GridViewScrollViewer>() finds it.
        private static readonly Lazy<ControlTemplate> _template = new Lazy<ControlTemplate>(() => (ControlTemplate)XamlReader.Parse(
@"<ControlTemplate TargetType='DataGrid' xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'
 xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' xmlns:g='clr-namespace:Telerik.Windows.Controls.GridView;assembly=Stubs'>
<Border Background='{TemplateBinding Background}' BorderBrush='{TemplateBinding BorderBrush}' BorderThickness='{TemplateBinding BorderThickness}'>
<g:GridViewScrollViewer x:Name='DG_ScrollViewer' Focusable='False'>
<g:GridViewScrollViewer.Template><ControlTemplate TargetType='ScrollViewer'><Grid>
 <Grid.ColumnDefinitions><ColumnDefinition Width='Auto'/><ColumnDefinition/><ColumnDefinition Width='Auto'/></Grid.ColumnDefinitions>
 <Grid.RowDefinitions><RowDefinition Height='Auto'/><RowDefinition/><RowDefinition Height='Auto'/></Grid.RowDefinitions>
 <Border Width='{Binding CellsPanelHorizontalOffset, RelativeSource={RelativeSource AncestorType=DataGrid}}'/>
 <DataGridColumnHeadersPresenter x:Name='PART_ColumnHeadersPresenter' Grid.Column='1'/>
 <ScrollContentPresenter x:Name='PART_ScrollContentPresenter' Grid.Row='1' Grid.ColumnSpan='2' CanContentScroll='{TemplateBinding CanContentScroll}'/>
 <ScrollBar x:Name='PART_VerticalScrollBar' Grid.Row='1' Grid.Column='2' Maximum='{TemplateBinding ScrollableHeight}' ViewportSize='{TemplateBinding ViewportHeight}'
  Visibility='{TemplateBinding ComputedVerticalScrollBarVisibility}' Value='{Binding VerticalOffset, Mode=OneWay, RelativeSource={RelativeSource TemplatedParent}}'/>
 <ScrollBar x:Name='PART_HorizontalScrollBar' Grid.Row='2' Grid.Column='1' Orientation='Horizontal' Maximum='{TemplateBinding ScrollableWidth}' ViewportSize='{TemplateBinding ViewportWidth}'
  Visibility='{TemplateBinding ComputedHorizontalScrollBarVisibility}' Value='{Binding HorizontalOffset, Mode=OneWay, RelativeSource={RelativeSource TemplatedParent}}'/>
</Grid></ControlTemplate></g:GridViewScrollViewer.Template>
<ItemsPresenter/>
</g:GridViewScrollViewer></Border></ControlTemplate>"));

        private int _deferrals;
        private bool _rebindPending;

        public GridViewDataControl()
        {
            Columns = new GridViewColumnCollection(this);
            Template = _template.Value;
            CanUserAddRows = false;
            // A drag of a header gripper is the user resizing a column.
            AddHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler((s, e) =>
            {
                if ((e.OriginalSource as Thumb)?.TemplatedParent is DataGridColumnHeader)
                    ColumnWidthChanged?.Invoke(this, new ColumnWidthChangedEventArgs());
            }), true);
        }

        public new GridViewColumnCollection Columns { get; }

        internal ObservableCollection<DataGridColumn> DataGridColumns
        {
            get { return base.Columns; }
        }

        public new GridViewColumn CurrentColumn
        {
            get { return ColumnOf(base.CurrentColumn); }
        }

        public new GridViewCellBase CurrentCell
        {
            get { return base.CurrentCell.Column == null ? null : new GridViewCellBase { Column = ColumnOf(base.CurrentCell.Column) }; }
        }

        public new event EventHandler<GridViewColumnEventArgs> ColumnReordered;

        public event EventHandler<ColumnWidthChangedEventArgs> ColumnWidthChanged;

        public new event EventHandler<GridViewCurrentCellChangedEventArgs> CurrentCellChanged;

        public event EventHandler<RowEventArgs> RowActivated;

        // Raised by the filtering popup, which this stand-in does not have, so it never fires.
        public event EventHandler<GridViewDistinctValuesLoadingEventArgs> DistinctValuesLoading { add { } remove { } }

        /// <summary>
        /// Refreshes the rows, so cells are rebuilt and their styles chosen again. Inside a
        /// DeferRefresh block the refresh waits until the block ends.
        /// </summary>
        public void Rebind()
        {
            if (_deferrals > 0)
                _rebindPending = true;
            else
                Items.Refresh();
        }

        public IDisposable DeferRefresh()
        {
            _deferrals++;
            return new Deferral(() =>
            {
                if (--_deferrals == 0 && _rebindPending)
                {
                    _rebindPending = false;
                    Rebind();
                }
            });
        }

        /// <summary>
        /// Scrolls to the item, then calls back with its row once layout has run. An item that
        /// is not among the rows gets no call back.
        /// </summary>
        public void ScrollIntoViewAsync(object item, Action<FrameworkElement> scrollFinishedCallback)
        {
            ScrollAsync(item, null, scrollFinishedCallback, null);
        }

        public void ScrollIndexIntoViewAsync(int rowIndex, GridViewColumn column, Action<FrameworkElement> scrollFinishedCallback, Action scrollFailedCallback)
        {
            ScrollAsync(rowIndex >= 0 && rowIndex < Items.Count ? Items[rowIndex] : null, column, scrollFinishedCallback, scrollFailedCallback);
        }

        // A flat grid has no hierarchy; RadTreeListView expands the item's children.
        public virtual void ExpandHierarchyItem(object item)
        {
        }

        /// <summary>
        /// Writes the visible columns, in display order, as tab-separated text, CSV or an HTML
        /// table: the header row when asked, then each row's bound cell values as shown.
        /// </summary>
        public void Export(Stream stream, GridViewExportOptions options)
        {
            var columns = Columns.Where(c => c.IsVisible).OrderBy(c => c.DisplayIndex).ToList();
            var probe = new TextBlock();
            var html = options.Format == ExportFormat.Html;
            using (var writer = new StreamWriter(stream, Encoding.UTF8, 4096, true))
            {
                Action<IEnumerable<string>, string> writeRow = (cells, tag) => writer.WriteLine(
                    html ? "<tr>" + string.Concat(cells.Select(t => "<" + tag + ">" + WebUtility.HtmlEncode(t) + "</" + tag + ">")) + "</tr>"
                    : options.Format == ExportFormat.Csv ? string.Join(",", cells.Select(t => t.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? t : "\"" + t.Replace("\"", "\"\"") + "\""))
                    : string.Join("\t", cells));
                if (html) writer.WriteLine("<table>");
                if (options.ShowColumnHeaders) writeRow(columns.Select(c => Convert.ToString(c.Header)), "th");
                foreach (var item in Items)
                {
                    writeRow(columns.Select(c => c is GridViewDataColumn d && d.DataMemberBinding != null
                        ? (string)Evaluate(probe, TextBlock.TextProperty, d.DataMemberBinding, item, d.DataFormatString) : string.Empty), "td");
                }
                if (html) writer.WriteLine("</table>");
            }
        }

        protected override void OnColumnReordered(DataGridColumnEventArgs e)
        {
            base.OnColumnReordered(e);
            ColumnReordered?.Invoke(this, new GridViewColumnEventArgs());
        }

        protected override void OnCurrentCellChanged(EventArgs e)
        {
            base.OnCurrentCellChanged(e);
            CurrentCellChanged?.Invoke(this, new GridViewCurrentCellChangedEventArgs { NewCell = CurrentCell });
        }

        // A double-click on a row activates it.
        protected override void OnMouseDoubleClick(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (ContainerFromElement(this, e.OriginalSource as DependencyObject) is DataGridRow)
                RowActivated?.Invoke(this, new RowEventArgs());
        }

        // Reads a binding's value for one item through a property of a scratch element.
        internal static object Evaluate(FrameworkElement target, DependencyProperty property, Binding binding, object item, string format = null)
        {
            target.SetBinding(property, CopyBinding(binding, format, item));
            return target.GetValue(property);
        }

        internal static Binding CopyBinding(Binding binding, string format, object source = null)
        {
            var copy = new Binding { Path = binding.Path, Converter = binding.Converter, StringFormat = format ?? binding.StringFormat };
            if (source != null) copy.Source = source;
            return copy;
        }

        private static GridViewColumn ColumnOf(DataGridColumn column)
        {
            return (column as GridViewColumn.Host)?.Owner;
        }

        private void ScrollAsync(object item, GridViewColumn column, Action<FrameworkElement> finished, Action failed)
        {
            if (item == null || Items.IndexOf(item) < 0)
            {
                failed?.Invoke();
                return;
            }
            if (column == null)
                ScrollIntoView(item);
            else
                ScrollIntoView(item, column.Inner);
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
                finished?.Invoke(ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement)));
        }

        private sealed class Deferral : IDisposable
        {
            private Action _end;

            public Deferral(Action end) { _end = end; }

            public void Dispose() { _end?.Invoke(); _end = null; }
        }
    }

    /// <summary>
    /// A header or data cell of a column. It paints its Background, so a style chosen by the
    /// column's CellStyleSelector (applied to this element) colours the cell.
    /// </summary>
    public class GridViewCellBase : ContentControl
    {
        static GridViewCellBase()
        {
            BackgroundProperty.OverrideMetadata(typeof(GridViewCellBase), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        }

        public GridViewColumn Column { get; internal set; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(Background ?? Brushes.Transparent, null, new Rect(RenderSize));
        }
    }

    public class GridViewScrollViewer : ScrollViewer
    {
    }

    public class GridViewCurrentCellChangedEventArgs : EventArgs
    {
        public GridViewCellBase NewCell { get; internal set; }
    }

    public class GridViewColumnEventArgs : EventArgs
    {
    }

    public class ColumnWidthChangedEventArgs : EventArgs
    {
    }

    public class RowEventArgs : EventArgs
    {
    }

    public class GridViewDistinctValuesLoadingEventArgs : EventArgs
    {
        public GridViewColumn Column { get; internal set; }

        public IEnumerable ItemsSource { get; set; }
    }
}
