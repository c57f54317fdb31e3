// Stands in for C1.Silverlight's C1MenuItem: an item of a C1ContextMenu with a Header; a click raises Click and closes the menu.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace C1.Silverlight
{
    public class C1MenuItem : ItemsControl
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(C1MenuItem), null);

        public object Header { get { return GetValue(HeaderProperty); } set { SetValue(HeaderProperty, value); } }

        public event RoutedEventHandler Click;

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            e.Handled = true;
            var menu = ItemsControlFromItemContainer(this) as C1ContextMenu;
            if (menu != null) menu.Hide();
            if (Click != null) Click(this, new RoutedEventArgs());
        }
    }
}
