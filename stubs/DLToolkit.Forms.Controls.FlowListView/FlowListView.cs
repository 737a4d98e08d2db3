// Stand-in for DLToolkit.Forms.Controls.FlowListView (not the real library): a ListView that realises
// one cell per item of FlowItemsSource from FlowColumnTemplate; columns are not laid out.
using System;
using System.Collections;
using Xamarin.Forms;

namespace DLToolkit.Forms.Controls
{
    public class FlowListView : ListView
    {
        public static readonly BindableProperty FlowItemsSourceProperty = BindableProperty.Create(nameof(FlowItemsSource), typeof(IList), typeof(FlowListView), null, BindingMode.OneWay,
            (b, o, n) => ((FlowListView)b).ItemsSource = (IList)n);
        public static readonly BindableProperty FlowColumnTemplateProperty = BindableProperty.Create(nameof(FlowColumnTemplate), typeof(DataTemplate), typeof(FlowListView), null, BindingMode.OneWay,
            (b, o, n) => ((FlowListView)b).ItemTemplate = (DataTemplate)n);

        public FlowListView() { ItemTapped += (s, e) => FlowItemTapped?.Invoke(s, e); }

        public IList FlowItemsSource { get => (IList)GetValue(FlowItemsSourceProperty); set => SetValue(FlowItemsSourceProperty, value); }
        public DataTemplate FlowColumnTemplate { get => (DataTemplate)GetValue(FlowColumnTemplateProperty); set => SetValue(FlowColumnTemplateProperty, value); }
        /// <summary>
        /// Never read in this stub, so each item gets its own row; the real FlowListView puts this
        /// many items in each row.
        /// </summary>
        public int FlowColumnCount { get; set; } = 1;

        public event EventHandler<ItemTappedEventArgs> FlowItemTapped;
    }
}
