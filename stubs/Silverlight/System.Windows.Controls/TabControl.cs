// Stand-in for the Silverlight SDK's TabControl and TabItem: the items are the tabs, the first is selected when none is,
// and clicking a tab selects it (every tab's content stays in the tree).
using System.Collections.Specialized;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace System.Windows.Controls
{
    public class TabControl : Selector
    {
        protected override bool IsItemItsOwnContainerOverride(object item) { return item is TabItem; }
        protected override DependencyObject GetContainerForItemOverride() { return new TabItem(); }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (SelectedIndex < 0 && ItemsList.Count > 0) SelectedIndex = 0;
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            var items = ItemsList;
            for (int i = 0; i < items.Count; i++)
            {
                var tab = items[i] as TabItem;
                if (tab != null) tab.IsSelected = i == SelectedIndex;
            }
            base.OnSelectionChanged(e);
        }
    }

    public class TabItem : ContentControl
    {
        public object Header { get; set; }
        public bool IsSelected { get; set; }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            var owner = Parent as TabControl;
            if (owner != null) { owner.SelectContainer(this); e.Handled = true; }
        }
    }
}
