// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls): grid columns and their collection.
// Each column keeps its header, width, visibility and display index in a WPF DataGridTextColumn.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Telerik.Windows.Controls.GridView;

namespace Telerik.Windows.Controls
{
    public class GridViewColumn : DependencyObject, INotifyPropertyChanged
    {
        internal readonly Host Inner;
        private readonly GridViewCellBase _headerCell;

        public GridViewColumn()
        {
            _headerCell = new GridViewCellBase { Column = this };
            Inner = new Host(this) { Header = _headerCell };
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public object Header
        {
            get { return _headerCell.Content; }
            set { _headerCell.Content = value; OnPropertyChanged("Header"); }
        }

        // Width in pixels; before the first layout an unsized column reads 0.
        public double Width
        {
            get { return Inner.Width.IsAbsolute ? Inner.Width.Value : Inner.ActualWidth; }
            set { Inner.Width = value; OnPropertyChanged("Width"); }
        }

        public bool IsVisible
        {
            get { return Inner.Visibility == Visibility.Visible; }
            set { Inner.Visibility = value ? Visibility.Visible : Visibility.Collapsed; OnPropertyChanged("IsVisible"); }
        }

        public int DisplayIndex
        {
            get { return Inner.DisplayIndex; }
            set { Inner.DisplayIndex = value; OnPropertyChanged("DisplayIndex"); }
        }

        public object Tag { get; set; }

        // The grid whose Columns hold this column, or null.
        public GridViewDataControl Parent { get; internal set; }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The DataGrid column shown for a Telerik column. Each cell's text sits in a
        /// GridViewCellBase that carries the column's alignment, background and selected style.
        /// </summary>
        internal sealed class Host : DataGridTextColumn
        {
            internal readonly GridViewColumn Owner;

            internal Host(GridViewColumn owner)
            {
                Owner = owner;
            }

            protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
            {
                var text = (TextBlock)base.GenerateElement(cell, dataItem);
                var cellBase = new GridViewCellBase { Column = Owner, Content = text };
                var column = Owner as GridViewDataColumn;
                if (column != null)
                {
                    text.TextAlignment = column.TextAlignment;
                    if (column.Background != null) cellBase.Background = column.Background;
                    var style = column.CellStyleSelector?.SelectStyle(dataItem, cellBase);
                    if (style != null) cellBase.Style = style;
                }
                return cellBase;
            }
        }
    }

    public class GridViewDataColumn : GridViewColumn
    {
        private Binding _dataMemberBinding;
        private string _dataFormatString;

        public Binding DataMemberBinding
        {
            get { return _dataMemberBinding; }
            set { _dataMemberBinding = value; ShowBinding(); }
        }

        // A composite format such as "{0:HH:mm:ss}", applied to the shown and exported values.
        public string DataFormatString
        {
            get { return _dataFormatString; }
            set { _dataFormatString = value; ShowBinding(); }
        }

        public TextAlignment TextAlignment { get; set; }

        public Brush Background { get; set; }

        // Chooses each cell's style, which is applied to the cell's GridViewCellBase.
        public StyleSelector CellStyleSelector { get; set; }

        private void ShowBinding()
        {
            Inner.Binding = _dataMemberBinding == null || _dataFormatString == null
                ? _dataMemberBinding
                : GridViewDataControl.CopyBinding(_dataMemberBinding, _dataFormatString);
        }
    }

    /// <summary>
    /// The grid's columns; adding or removing one adds or removes its DataGrid column.
    /// </summary>
    public class GridViewColumnCollection : Collection<GridViewColumn>
    {
        private readonly GridViewDataControl _owner;

        internal GridViewColumnCollection(GridViewDataControl owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, GridViewColumn item)
        {
            base.InsertItem(index, item);
            item.Parent = _owner;
            _owner.DataGridColumns.Add(item.Inner);
        }

        protected override void RemoveItem(int index)
        {
            Detach(this[index]);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var column in this) Detach(column);
            base.ClearItems();
        }

        private void Detach(GridViewColumn column)
        {
            _owner.DataGridColumns.Remove(column.Inner);
            column.Parent = null;
        }
    }
}
