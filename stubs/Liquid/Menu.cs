// Stands in for Liquid's Menu, MenuItem and MenuEventArgs: a menu whose items, when clicked, raise ItemSelected with the
// item's ID (or its Tag when it has no ID). The host's "select MENU INDEX" clicks the item at INDEX.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Liquid
{
    public class Menu : Selector
    {
        public event EventHandler<MenuEventArgs> ItemSelected;

        internal void Raise(MenuItem item)
        {
            if (ItemSelected != null) ItemSelected(this, new MenuEventArgs { Tag = item.ID ?? item.Tag });
        }
    }

    public class MenuItem : Control
    {
        public string Text { get; set; }
        public string ID { get; set; }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            var menu = ItemsControl.ItemsControlFromItemContainer(this) as Menu;
            if (menu == null || !IsEnabled) return;
            e.Handled = true;
            menu.Raise(this);
        }
    }

    public class MenuEventArgs : EventArgs
    {
        public object Tag { get; set; }
        public bool Cancel { get; set; }
    }
}
