/*
 * Moves a DataField's data binding from its TextBox content onto another control. The TextBox.Text
 * binding is copied, optionally adjusted by a callback, and bound to the chosen property, and then
 * the new control replaces the content.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace HelpBurnerApplication
{
    public static class DataFieldExtensions
    {
        public static void ReplaceTextBox(this DataField field, FrameworkElement newControl, DependencyProperty dataBindingProperty)
        {
            // The empty callback leaves the copied binding unchanged.
            field.ReplaceTextBox(newControl, dataBindingProperty, binding => 
            {
                //  Do nothing
            });
        }
        public static void ReplaceTextBox(this DataField field, FrameworkElement newControl, DependencyProperty dataBindingProperty, Action<Binding> bindingSetupFunction)
        {
            Binding binding = field.Content.GetBindingExpression(TextBox.TextProperty).ParentBinding.CreateCopy();

            bindingSetupFunction(binding);
            newControl.SetBinding(dataBindingProperty, binding);

            field.Content = newControl;
        }
    }
}
