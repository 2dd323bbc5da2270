// Stand-in for Telerik UI for WPF (Telerik.Windows.Data, Telerik.Windows.Controls.Data.DataFilter):
// the filter model and the RadDataFilter control holding it. No filter editor is drawn.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls.Data.DataFilter;

namespace Telerik.Windows.Data
{
    public enum FilterOperator
    {
        IsLessThan,
        IsLessThanOrEqualTo,
        IsEqualTo,
        IsNotEqualTo,
        IsGreaterThanOrEqualTo,
        IsGreaterThan,
        StartsWith,
        EndsWith,
        Contains,
        DoesNotContain,
        IsContainedIn,
        IsNotContainedIn,
        IsNull,
        IsNotNull,
        IsEmpty,
        IsNotEmpty
    }

    public enum FilterCompositionLogicalOperator
    {
        And,
        Or
    }
}

namespace Telerik.Windows.Controls.Data.DataFilter
{
    /// <summary>
    /// One node of a filter: a composite of nested filters or a simple member condition.
    /// </summary>
    public class FilterViewModel
    {
        public bool IsComposite
        {
            get { return CompositeFilter != null; }
        }

        public CompositeFilterViewModel CompositeFilter { get; set; }

        public SimpleFilterViewModel SimpleFilter { get; set; }
    }

    public class CompositeFilterViewModel
    {
        public ObservableCollection<FilterViewModel> Filters { get; } = new ObservableCollection<FilterViewModel>();

        public Telerik.Windows.Data.FilterCompositionLogicalOperator LogicalOperator { get; set; }
    }

    public class SimpleFilterViewModel
    {
        public string Member { get; set; }

        public Telerik.Windows.Data.FilterOperator Operator { get; set; }

        public object Value { get; set; }

        public object SecondValue { get; set; }
    }
}

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Holds a filter model. ViewModel reads as this control's own empty composite filter
    /// unless a non-null one is set or bound, so a OneWayToSource binding hands that out.
    /// </summary>
    public class RadDataFilter : Control
    {
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(FilterViewModel), typeof(RadDataFilter),
                new FrameworkPropertyMetadata(null, null, (d, value) => value ?? ((RadDataFilter)d)._root));

        private readonly FilterViewModel _root = new FilterViewModel { CompositeFilter = new CompositeFilterViewModel() };

        public RadDataFilter()
        {
            CoerceValue(ViewModelProperty);
        }

        public FilterViewModel ViewModel
        {
            get { return (FilterViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }
    }
}
