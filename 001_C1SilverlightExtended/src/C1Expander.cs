using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media.Animation;
using System.Globalization;
using C1.Silverlight;

namespace C1.Silverlight.Extended
{
    /// <summary>
    /// Represents a control that can be expanded or collapsed revealing its content.
    /// </summary>
    [TemplateVisualState(Name = "Expanded", GroupName = "ExpansionStates")]
    [TemplateVisualState(Name = "Collapsed", GroupName = "ExpansionStates")]
    [TemplateVisualState(Name = "Down", GroupName = "DirectionStates")]
    [TemplateVisualState(Name = "Left", GroupName = "DirectionStates")]
    [TemplateVisualState(Name = "Right", GroupName = "DirectionStates")]
    [TemplateVisualState(Name = "Up", GroupName = "DirectionStates")]
    [TemplatePart(Name = C1Expander.ExpandButtonElementName, Type = typeof(ToggleButton))]
    public class C1Expander : C1HeaderedContentControl
    {
         /// <summary>
        /// Identifies part name of the element expanding control.
        /// </summary>
        internal const string ExpandButtonElementName = "ExpandButton";
        /// <summary>
        /// Determines whether the IsExpandedChanged event is raised.
        /// </summary>
        private bool _throwIsExpandedChanged = true;

        /// <summary>
        /// Represent a control which is visible and is used for expanding.
        /// </summary>
        internal ToggleButton _elementExpandButton;

        /// <summary>
        /// Exactly one of the two states applies, because IsExpanded is either true or false.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1820:TestForEmptyStringsUsingStringLength")]
        protected void ChangeVisualStateExpansion(bool useTransitions)
       {
          if (!IsExpanded)
          {
             VisualStateHelper.GoToState(this, "Collapsed", useTransitions);
          }
          if (IsExpanded)
          {
             VisualStateHelper.GoToState(this, "Expanded", useTransitions);
          }
       }


[System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1820:TestForEmptyStringsUsingStringLength")]
protected void ChangeVisualStateDirection(bool useTransitions)
{
    // Each direction maps to the visual state of the same name in the "DirectionStates" group; a
    // value outside the four leaves the current state unchanged.
    if (this.ExpandDirection == ExpandDirection.Left)
    {  
       VisualStateHelper.GoToState(this, "Left", useTransitions);
    }
    if (this.ExpandDirection == ExpandDirection.Right)
    {
       VisualStateHelper.GoToState(this, "Right", useTransitions);
    }
    if (this.ExpandDirection == ExpandDirection.Up)
    {
       VisualStateHelper.GoToState(this, "Up", useTransitions);
    }
    if (this.ExpandDirection == ExpandDirection.Down)
    {
       VisualStateHelper.GoToState(this, "Down", useTransitions);
    }
}
        /// <summary>
        /// Constructor for creating a control.
        /// </summary>
        public C1Expander()
        {
            DefaultStyleKey = typeof(C1Expander);
        }

        #region public properties

        /// <summary>
        /// Gets or sets the Boolean value determining whether the control should expand or collapse. 
        /// </summary>
        public bool IsExpanded 
        {
            get
            {
                return (bool)this.GetValue(IsExpandedProperty);
            }
            set
            { 
                this.SetValue(IsExpandedProperty, value);
            }
        }

        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
        private static void OnIsExpandedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            C1Expander expander = d as C1Expander;
            bool oldValue = (bool)e.OldValue;
            expander.OnIsExpandedChanged(oldValue);
            // _throwIsExpandedChanged lets IsExpanded change without raising the event while still
            // updating the button and visual state.
            if (expander.IsExpandedChanged != null && expander._throwIsExpandedChanged)
            {
                expander.IsExpandedChanged(expander, new PropertyChangedEventArgs<bool>() { OldValue = (bool)e.OldValue, NewValue=(bool)e.NewValue });
            }
            // The visual state is changed after the event, so handlers run before the expand or
            // collapse transition starts.
            expander.ChangeVisualStateExpansion(true);
        }

        /// <summary>
        /// Gets or sets the Boolean value determining whether the control can be expanded or not. 
        /// </summary>
        public bool IsExpandable
        {
            get
            {
                return (bool)this.GetValue(IsExpandableProperty);
            }
            set
            {
                this.SetValue(IsExpandableProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the value indicating in which direction the control can be expanded or collapsed.
        /// </summary>
        public ExpandDirection ExpandDirection
        {
            get
            {
                return (ExpandDirection)this.GetValue(ExpandDirectionProperty);
            }
            set
            {
                this.SetValue(ExpandDirectionProperty, value);
            }
        }

        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
        private static void OnExpandDirectionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            C1Expander expander = d as C1Expander;
            expander.ChangeVisualStateDirection(true);
        }
        #endregion
        #region public events
        /// <summary>
        /// Occurs when IsExpanded property value is changed.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs<bool>> IsExpandedChanged;

        #endregion

        #region Dependency Properties static definitions
        /// <summary>
        /// Identifies IsExpanded property.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register("IsExpanded", typeof(bool), typeof(C1Expander), 
            new PropertyMetadata(new PropertyChangedCallback(OnIsExpandedPropertyChanged)));
        /// <summary>
        /// Identifies IsExpandable property.
        /// </summary>
        public static readonly DependencyProperty IsExpandableProperty =
            DependencyProperty.Register("IsExpandable", typeof(bool), typeof(C1Expander), 
            new PropertyMetadata(true));

        /// <summary>
        /// Identifies ExpandDirection property.
        /// </summary>
        public static readonly DependencyProperty ExpandDirectionProperty =
            DependencyProperty.Register("ExpandDirection", typeof(ExpandDirection),
            typeof(C1Expander), new PropertyMetadata(ExpandDirection.Down, OnExpandDirectionPropertyChanged));
        #endregion

        #region private and protected methods
        /// <summary>
        /// Method is executed when template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Clears the Content binding from the button of a previous template before a new
            // template is applied, so the old part no longer follows Header.
            OnBeforeApplyTemplate();
            var errors = string.Empty;
            base.OnApplyTemplate();
            _elementExpandButton = GetTemplateChild<ToggleButton>(ExpandButtonElementName, true, ref errors);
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
                // Initial states are entered only when the required button exists; ExpandDirection
                // defaults to Down, so a default control goes to the Down state.
                ChangeVisualStateExpansion(true);
                ChangeVisualStateDirection(true);
                OnAfterApplyTemplate();
            }             
        }
        
        /// <summary>
        /// Method gets the Template child with the specified name.
        /// </summary>
        private T GetTemplateChild<T>(string childName, bool required, ref string errors)
            where T : class
        {
            var child = GetTemplateChild(childName);
            ApplyTemplateHelper.VerifyTemplateChild(typeof(T), "template part", childName, child, required, ref errors);
            return child as T;
        }

        /// <summary>
        /// Method gets the Template resource with the specified name.
        /// </summary>
        private static T GetTemplateChildResource<T>(FrameworkElement root, string resourceName, bool required, ref string errors)
            where T : class
        {
            var resource = root.Resources[resourceName];
            ApplyTemplateHelper.VerifyTemplateChild(typeof(T), "resource", resourceName, resource, required, ref errors);
            return resource as T;

        }

        /// <summary>
        /// Method gets the storyboard Resource with the specified name.
        /// </summary>
        private static Storyboard GetTemplateChildResource(FrameworkElement root, string resourceName, bool required, ref string errors)
        {
            return GetTemplateChildResource<Storyboard>(root, resourceName, required, ref errors);
        }

        /// <summary>
        /// Method is executed before control template is applied.
        /// </summary>
        private void OnBeforeApplyTemplate()
        {
            if (_elementExpandButton != null)
            {
                _elementExpandButton.ClearValue(ContentControl.ContentProperty);
            }
        }

        /// <summary>
        /// Method with routines that make sense after the control is instantiated from the XAML --  
        /// i.e. all the unencumbered ctor work that requires the template to be bound.
        /// </summary>
        private void OnAfterApplyTemplate()
        {
            // The toggle button shows the header, so clicking the header is what expands or
            // collapses the panel.
            _elementExpandButton.SetBinding(ContentControl.ContentProperty, new Binding("Header") { Source = this });
            _elementExpandButton.Click += (s, e) => 
            { 
                // When IsExpandable is false, a click toggles the button's own check but
                // IsExpanded stays as it was; the button is brought back in line at the next
                // IsExpanded change.
                if (IsExpandable) 
                {
                    // A three-state button can report null; that case leaves IsExpanded unchanged.
                    if (_elementExpandButton.IsChecked != null)
                    {
                        IsExpanded = _elementExpandButton.IsChecked.Value; 
                    }
                }
            }; 
            // Syncs the new button's check state with the current IsExpanded; the old-value
            // argument is not used.
            OnIsExpandedChanged(false);
        }

        /// <summary>
        /// Method is executed when value in IsExpanded property is changed.
        /// </summary>
        private void OnIsExpandedChanged(bool oldValue)
        {
            // IsExpanded may be set before the template is applied, when the button does not exist
            // yet; OnAfterApplyTemplate syncs it later.
            if (_elementExpandButton != null)
            {
                _elementExpandButton.IsChecked = IsExpanded;
            }
        }
       

        #endregion
    }
}
