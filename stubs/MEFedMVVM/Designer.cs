// Stand-in for MEFedMVVM (MEF-based MVVM library): MEFedMVVM.Common.Designer, only IsInDesignMode.
using System.ComponentModel;
using System.Windows;

namespace MEFedMVVM.Common
{
    public static class Designer
    {
        /// <summary>
        /// True when the code runs inside a XAML designer, which sets the default of WPF's design
        /// mode property.
        /// </summary>
        public static bool IsInDesignMode
        {
            get { return (bool)DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue; }
        }
    }
}
