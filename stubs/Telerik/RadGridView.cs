// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls): RadGridView, RadTreeListView with its
// child table definitions, and the grid export options.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Threading;
using Telerik.Windows.Controls.GridView;

namespace Telerik.Windows.Controls
{
    public class RadGridView : GridViewDataControl
    {
    }

    /// <summary>
    /// A grid over a tree. ItemsSource gives the top-level items; the children of an item at
    /// level n come from the ItemsSource binding of the definition n steps down the
    /// ChildTableDefinitions nesting (the deepest serves all lower levels). The rows are the
    /// top-level items, each expanded item followed by its children; a row header shows + or −,
    /// indented by level, and a click on it expands or collapses the row. Items gives only the
    /// top-level items, so Columns is the XAML content property.
    /// </summary>
    [ContentProperty("Columns")]
    public class RadTreeListView : GridViewDataControl
    {
        private readonly RowList _rows = new RowList();
        private readonly HashSet<object> _expanded = new HashSet<object>();
        private readonly Dictionary<object, int> _levels = new Dictionary<object, int>();
        private readonly List<INotifyCollectionChanged> _watched = new List<INotifyCollectionChanged>();
        private readonly TextBlock _probe = new TextBlock();
        private IEnumerable _roots;
        private bool _rebuildQueued;

        static RadTreeListView()
        {
            SelectedItemProperty.OverrideMetadata(typeof(RadTreeListView),
                new FrameworkPropertyMetadata(null, null, (d, value) => ((RadTreeListView)d).Reveal(value)));
        }

        public RadTreeListView()
        {
            LoadingRow += (s, e) => e.Row.Header = Glyph(e.Row.Item);
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnRowHeaderClick));
        }

        public Collection<TreeListViewTableDefinition> ChildTableDefinitions { get; } = new Collection<TreeListViewTableDefinition>();

        public new IEnumerable Items
        {
            get { return _roots ?? new object[0]; }
        }

        // Raised when new items have been taken in and shown.
        public event EventHandler DataLoaded;

        public override void ExpandHierarchyItem(object item)
        {
            if (item != null && _expanded.Add(item)) Rebuild();
        }

        public void ExpandAllHierarchyItems()
        {
            ExpandAll(_roots, 0);
            Rebuild();
        }

        public void CollapseAllHierarchyItems()
        {
            _expanded.Clear();
            Rebuild();
        }

        // The bound top-level items are kept and the grid is shown the flattened rows instead.
        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            if (newValue == _rows) return;
            _roots = newValue;
            _expanded.Clear();
            Rebuild();
            SetCurrentValue(ItemsSourceProperty, _rows);
            DataLoaded?.Invoke(this, EventArgs.Empty);
        }

        // An item about to be selected is shown first, by expanding the items above it; an item
        // found nowhere in the tree is refused, as by any selector.
        private object Reveal(object item)
        {
            if (item != null && !_levels.ContainsKey(item) && ExpandPathTo(item, _roots, 0)) Rebuild();
            return item == null || _levels.ContainsKey(item) ? item : DependencyProperty.UnsetValue;
        }

        private bool ExpandPathTo(object target, IEnumerable items, int level)
        {
            foreach (var item in items ?? new object[0])
            {
                if (Equals(item, target)) return true;
                if (!ExpandPathTo(target, Children(item, level), level + 1)) continue;
                _expanded.Add(item);
                return true;
            }
            return false;
        }

        // The item's children, or null when it has none.
        private IEnumerable Children(object item, int level)
        {
            var definition = ChildTableDefinitions.FirstOrDefault();
            for (var i = 0; i < level && definition != null && definition.ChildTableDefinitions.Count > 0; i++)
                definition = definition.ChildTableDefinitions[0];
            var binding = definition?.ItemsSource as Binding;
            var children = binding == null ? null : Evaluate(_probe, TagProperty, binding, item) as IEnumerable;
            return children != null && children.Cast<object>().Any() ? children : null;
        }

        private void ExpandAll(IEnumerable items, int level)
        {
            foreach (var item in items ?? new object[0])
            {
                var children = Children(item, level);
                if (children == null) continue;
                _expanded.Add(item);
                ExpandAll(children, level + 1);
            }
        }

        private void Rebuild()
        {
            foreach (var collection in _watched) collection.CollectionChanged -= OnSourceChanged;
            _watched.Clear();
            _levels.Clear();
            var rows = new List<object>();
            AddRows(rows, _roots, 0);
            _rows.Reset(rows);
        }

        private void AddRows(List<object> rows, IEnumerable items, int level)
        {
            if (items == null) return;
            var collection = items as INotifyCollectionChanged;
            if (collection != null)
            {
                collection.CollectionChanged += OnSourceChanged;
                _watched.Add(collection);
            }
            foreach (var item in items)
            {
                rows.Add(item);
                _levels[item] = level;
                if (_expanded.Contains(item)) AddRows(rows, Children(item, level), level + 1);
            }
        }

        // Changes to the shown collections are gathered into one rebuild on the UI thread.
        private void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_rebuildQueued) return;
            _rebuildQueued = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                _rebuildQueued = false;
                Rebuild();
                DataLoaded?.Invoke(this, EventArgs.Empty);
            }));
        }

        private string Glyph(object item)
        {
            int level;
            _levels.TryGetValue(item, out level);
            var mark = Children(item, level) == null ? " " : _expanded.Contains(item) ? "−" : "+";
            return new string(' ', 3 * level) + mark;
        }

        private void OnRowHeaderClick(object sender, RoutedEventArgs e)
        {
            int level;
            var item = (e.OriginalSource as DataGridRowHeader)?.DataContext;
            if (item == null || !_levels.TryGetValue(item, out level) || Children(item, level) == null) return;
            if (!_expanded.Remove(item)) _expanded.Add(item);
            Rebuild();
        }

        private sealed class RowList : ObservableCollection<object>
        {
            public void Reset(List<object> rows)
            {
                Items.Clear();
                foreach (var row in rows) Items.Add(row);
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }
    }

    /// <summary>
    /// Names, as a binding applied to an item, the collection holding that item's children;
    /// its own ChildTableDefinitions serve the level below.
    /// </summary>
    public class TreeListViewTableDefinition
    {
        public BindingBase ItemsSource { get; set; }

        public Collection<TreeListViewTableDefinition> ChildTableDefinitions { get; } = new Collection<TreeListViewTableDefinition>();
    }

    public class GridViewExportOptions
    {
        public bool ShowColumnHeaders { get; set; }

        public ExportFormat Format { get; set; }
    }

    public enum ExportFormat
    {
        Text,
        Html,
        Csv
    }
}
