using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Globalization;

namespace C1.Silverlight.Extended
{
    /// <summary>
    /// C1AccordionItem class represents a single item in C1Acordion control.
    /// </summary>
    public class C1AccordionItem : C1Expander
    {
        /// <summary>
        /// C1AccordionItem default constructor.
        /// </summary>
        public C1AccordionItem()
        {
            DefaultStyleKey = typeof(C1AccordionItem);
        }

        #region private and protected methods
        /// <summary>
        /// Method is executed when template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Nothing here adds to errors, so the else branch always runs; a broken template is
            // already reported by the base class, which throws outside the designer.
            var errors = string.Empty;
            base.OnApplyTemplate();
            if (!string.IsNullOrEmpty(errors))
            {
                if (!DesignerProperties.GetIsInDesignMode(this))
                {
                    throw new InvalidOperationException(
                        string.Format(CultureInfo.InvariantCulture,
                        "Template cannot be applied to {0}.\nDetails: {1}",
                        GetType().Name, errors));
                }
            }
            else
            {
                // Calls this class's private method, not the one in C1Expander, which the base
                // OnApplyTemplate has already run.
                OnAfterApplyTemplate();
            }
        }

        /// <summary>
        /// Method with routines that make sense after the control is instantiated from the XAML --  
        /// i.e. all the unencumbered ctor work that requires the template to be bound.
        /// </summary>
        private void OnAfterApplyTemplate()
        {
        } 
        #endregion
    }
}
