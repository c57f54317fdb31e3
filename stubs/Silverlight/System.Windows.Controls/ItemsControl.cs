// Stand-in for Silverlight 5's ItemsControl family: Items/ItemsSource, containers made through the container overrides,
// ItemsPanel/ItemsPresenter, ItemTemplate; Selector, ListBox, ComboBox.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace System.Windows.Controls
{
    /// <summary>
    /// Copies ItemsSource into Items and rebuilds every container from scratch on any change to the
    /// items, the item template, the panel or the source, but only after the control's template
    /// step has run. Containers live in an items panel that is built on first use and placed either
    /// in the ItemsPresenter or directly under the control. Selector keeps SelectedIndex and
    /// SelectedItem in step through a reentrancy flag and resets ListBoxItem.IsSelected on every
    /// selection update.
    /// </summary>
    public sealed class ItemCollection : ObservableCollection<object> { }

    public sealed class ItemContainerGenerator
    {
        readonly ItemsControl _owner;
        internal ItemContainerGenerator(ItemsControl owner) { _owner = owner; }
        /// <summary>
        /// Only lookups by index and by container exist here; Silverlight's generator also offers
        /// ContainerFromItem and ItemFromContainer, which this stub lacks.
        /// </summary>
        public DependencyObject ContainerFromIndex(int index) { return index >= 0 && index < _owner.Containers.Count ? _owner.Containers[index] : null; }
        public int IndexFromContainer(DependencyObject container) { return _owner.Containers.IndexOf(container); }
    }

    public class ItemsPresenter : FrameworkElement
    {
        internal Panel Host;
        public ItemsPresenter()
        {
            var owner = Markup.XamlLoader.CurrentTemplatedParent as ItemsControl;
            if (owner != null) { owner.Presenter = this; TemplatedParent = owner; }
        }
        internal void SetHost(Panel panel)
        {
            if (Host != null) RemoveVisualChild(Host);
            Host = panel;
            AddVisualChild(panel);
        }
        internal override IEnumerable<UIElement> VisualChildren { get { if (Host != null) yield return Host; } }
    }

    public class ItemsControl : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ItemsControl), new PropertyMetadata(null, OnItemsSourceChanged));
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(ItemsControl), new PropertyMetadata(null, OnRegenerate));
        public static readonly DependencyProperty ItemsPanelProperty = DependencyProperty.Register("ItemsPanel", typeof(ItemsPanelTemplate), typeof(ItemsControl), new PropertyMetadata(null, OnPanelChanged));
        public static readonly DependencyProperty DisplayMemberPathProperty = DependencyProperty.Register("DisplayMemberPath", typeof(string), typeof(ItemsControl), new PropertyMetadata(null, OnRegenerate));

        readonly ItemCollection _items = new ItemCollection();
        internal readonly List<DependencyObject> Containers = new List<DependencyObject>();
        readonly List<object> _preparedItems = new List<object>(); // the item each container was prepared for
        internal ItemsPresenter Presenter;
        Panel _panel;
        INotifyCollectionChanged _observed;
        bool _syncingItems, _templateDone;
        ItemContainerGenerator _generator;

        public ItemsControl()
        {
            // Silverlight throws InvalidOperationException when Items is changed while ItemsSource
            // is set; here the change is accepted, and the control ignores it until the next sync
            // from the source clears it.
            _items.CollectionChanged += (s, e) => { if (ItemsSource == null && !_syncingItems) ItemsChanged(e); };
        }

        public ItemCollection Items { get { return _items; } }
        public IEnumerable ItemsSource { get { return (IEnumerable)GetValue(ItemsSourceProperty); } set { SetValue(ItemsSourceProperty, value); } }
        public DataTemplate ItemTemplate { get { return (DataTemplate)GetValue(ItemTemplateProperty); } set { SetValue(ItemTemplateProperty, value); } }
        public ItemsPanelTemplate ItemsPanel { get { return (ItemsPanelTemplate)GetValue(ItemsPanelProperty); } set { SetValue(ItemsPanelProperty, value); } }
        public string DisplayMemberPath { get { return (string)GetValue(DisplayMemberPathProperty); } set { SetValue(DisplayMemberPathProperty, value); } }
        public ItemContainerGenerator ItemContainerGenerator { get { return _generator ?? (_generator = new ItemContainerGenerator(this)); } }

        internal IList<object> ItemsList { get { return ItemsSource == null ? (IList<object>)_items : ItemsSource.Cast<object>().ToList(); } }

        public static ItemsControl ItemsControlFromItemContainer(DependencyObject container)
        {
            var fe = container as FrameworkElement;
            return fe == null ? null : fe.Parent as ItemsControl;
        }

        static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = (ItemsControl)d;
            if (c._observed != null) c._observed.CollectionChanged -= c.OnSourceCollectionChanged;
            c._observed = e.NewValue as INotifyCollectionChanged;
            if (c._observed != null) c._observed.CollectionChanged += c.OnSourceCollectionChanged;
            c.SyncItems();
            c.ItemsChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) { SyncItems(); ItemsChanged(e); }

        // Items shows the ItemsSource's items, as in Silverlight.
        void SyncItems()
        {
            _syncingItems = true;
            try
            {
                _items.Clear();
                if (ItemsSource != null) foreach (var item in ItemsSource) _items.Add(item);
            }
            finally { _syncingItems = false; }
        }

        static void OnRegenerate(DependencyObject d, DependencyPropertyChangedEventArgs e) { ((ItemsControl)d).Regenerate(); }
        static void OnPanelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { var c = (ItemsControl)d; c.ClearPanel(); c.Regenerate(); }

        void ItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            Regenerate();
            OnItemsChanged(e);
        }

        protected virtual void OnItemsChanged(NotifyCollectionChangedEventArgs e) { }
        protected virtual DependencyObject GetContainerForItemOverride() { return new ContentPresenter(); }
        protected virtual bool IsItemItsOwnContainerOverride(object item) { return item is UIElement; }

        protected virtual void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            var cc = element as ContentControl;
            var cp = element as ContentPresenter;
            if (element == item) return;
            if (cc != null)
            {
                if (ItemTemplate != null && cc.ContentTemplate == null) cc.ContentTemplate = ItemTemplate;
                if (DisplayMemberPath != null) cc.SetBinding(ContentControl.ContentProperty, new Data.Binding(DisplayMemberPath) { Source = item });
                else cc.Content = item;
                cc.DataContext = item;
            }
            else if (cp != null)
            {
                if (ItemTemplate != null) cp.ContentTemplate = ItemTemplate;
                if (DisplayMemberPath != null) cp.SetBinding(ContentPresenter.ContentProperty, new Data.Binding(DisplayMemberPath) { Source = item });
                else cp.Content = item;
                cp.DataContext = item;
            }
        }

        protected virtual void ClearContainerForItemOverride(DependencyObject element, object item) { }

        internal Panel ItemsHost
        {
            get
            {
                if (_panel == null)
                {
                    _panel = (ItemsPanel != null ? ItemsPanel.Build(this) as Panel : null) ?? new StackPanel();
                    _panel.IsItemsHost = true;
                    if (Presenter != null) Presenter.SetHost(_panel);
                    else if (TemplateRoot == null) AddVisualChild(_panel);
                }
                return _panel;
            }
        }

        void ClearPanel()
        {
            if (_panel == null) return;
            _panel.Children.Clear();
            if (_panel.VisualParent != null) _panel.VisualParent.RemoveVisualChild(_panel);
            _panel = null;
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get
            {
                if (TemplateRoot != null) yield return TemplateRoot;
                else if (_panel != null) yield return _panel;
            }
        }

        internal override void OnNoTemplate() { _templateDone = true; Regenerate(); }

        internal override void OnTemplateApplied()
        {
            _templateDone = true;
            if (_panel != null && _panel.VisualParent == this) RemoveVisualChild(_panel);
            var p = _panel;
            _panel = null;
            if (p != null) p.Children.Clear();
            Regenerate();
        }

        // Rebuilds every container from the current items.
        internal void Regenerate()
        {
            // As in Silverlight, containers are made in the items panel once the template is applied.
            if (!_templateDone) return;
            var items = ItemsList;
            var host = ItemsHost;
            for (int i = 0; i < Containers.Count; i++) ClearContainerForItemOverride(Containers[i], _preparedItems[i]);
            host.Children.Clear();
            foreach (var c in Containers)
            {
                var fe = c as FrameworkElement;
                if (fe != null && fe.Parent == this) fe.SetLogicalParent(null);
            }
            Containers.Clear();
            _preparedItems.Clear();
            foreach (var item in items)
            {
                DependencyObject container = IsItemItsOwnContainerOverride(item) ? (DependencyObject)item : GetContainerForItemOverride();
                Containers.Add(container);
                _preparedItems.Add(item);
                var u = container as UIElement;
                if (u != null)
                {
                    if (u.VisualParent != null)
                    {
                        var pp = u.VisualParent as Panel;
                        if (pp != null) pp.Children.Remove(u); else u.VisualParent.RemoveVisualChild(u);
                    }
                    host.Children.Add(u);
                    var fe = u as FrameworkElement;
                    if (fe != null) fe.SetLogicalParent(this);
                }
                PrepareContainerForItemOverride(container, item);
            }
        }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems) { RemovedItems = removedItems; AddedItems = addedItems; }
        public IList AddedItems { get; private set; }
        public IList RemovedItems { get; private set; }
    }
}

namespace System.Windows.Controls.Primitives
{
    public abstract class Selector : ItemsControl
    {
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(Selector), new PropertyMetadata(-1, OnSelectedIndexChanged));
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(Selector), new PropertyMetadata(null, OnSelectedItemChanged));

        bool _syncing;

        public int SelectedIndex { get { return (int)GetValue(SelectedIndexProperty); } set { SetValue(SelectedIndexProperty, value); } }
        public object SelectedItem { get { return GetValue(SelectedItemProperty); } set { SetValue(SelectedItemProperty, value); } }

        public event SelectionChangedEventHandler SelectionChanged;

        static void OnSelectedIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var s = (Selector)d;
            if (s._syncing) return;
            var items = s.ItemsList;
            int i = (int)e.NewValue;
            var oldItem = s.SelectedItem;
            s._syncing = true;
            try { s.SelectedItem = i >= 0 && i < items.Count ? items[i] : null; }
            finally { s._syncing = false; }
            s.RaiseSelectionChanged(oldItem, s.SelectedItem);
        }

        static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var s = (Selector)d;
            if (s._syncing) return;
            s._syncing = true;
            try { s.SelectedIndex = s.ItemsList.IndexOf(e.NewValue); }
            finally { s._syncing = false; }
            s.RaiseSelectionChanged(e.OldValue, e.NewValue);
        }

        void RaiseSelectionChanged(object oldItem, object newItem)
        {
            for (int i = 0; i < Containers.Count; i++)
            {
                var li = Containers[i] as ListBoxItem;
                if (li != null) li.IsSelected = i == SelectedIndex;
            }
            if (Equals(oldItem, newItem) && oldItem != null) return;
            var removed = oldItem == null ? new List<object>() : new List<object> { oldItem };
            var added = newItem == null ? new List<object>() : new List<object> { newItem };
            OnSelectionChanged(new SelectionChangedEventArgs(removed, added) { OriginalSource = this });
        }

        protected virtual void OnSelectionChanged(SelectionChangedEventArgs e) { if (SelectionChanged != null) SelectionChanged(this, e); }

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            var items = ItemsList;
            var sel = SelectedItem;
            if (sel != null && !items.Contains(sel)) SelectedItem = null;
            else if (sel != null) { _syncing = true; try { SelectedIndex = items.IndexOf(sel); } finally { _syncing = false; } }
        }

        // A container was clicked.
        internal void SelectContainer(DependencyObject container)
        {
            int i = Containers.IndexOf(container);
            if (i >= 0) SelectedIndex = i;
        }
    }
}

namespace System.Windows.Controls
{
    public class ListBoxItem : ContentControl
    {
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(ListBoxItem), null);
        public bool IsSelected { get { return (bool)GetValue(IsSelectedProperty); } set { SetValue(IsSelectedProperty, value); } }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            var owner = Parent as Selector;
            if (owner != null) { owner.SelectContainer(this); e.Handled = true; }
        }
    }

    /// <summary>
    /// Only single selection exists here; Silverlight's ListBox also has SelectionMode and
    /// SelectedItems, which this stub does not provide.
    /// </summary>
    public class ListBox : Selector
    {
        protected override DependencyObject GetContainerForItemOverride() { return new ListBoxItem(); }
        protected override bool IsItemItsOwnContainerOverride(object item) { return item is ListBoxItem; }
    }

    public class ComboBoxItem : ListBoxItem { }

    /// <summary>
    /// Unlike Silverlight's ComboBox, this one has no drop-down and no IsDropDownOpen; it selects
    /// the same way as a ListBox.
    /// </summary>
    public class ComboBox : Selector
    {
        protected override DependencyObject GetContainerForItemOverride() { return new ComboBoxItem(); }
        protected override bool IsItemItsOwnContainerOverride(object item) { return item is ComboBoxItem; }
    }
}
