using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace C1.Silverlight.Extended
{
    /// <summary>
    /// An expanding button that displays an arrow indicating its direction.
    /// </summary>
    [TemplateVisualState(Name = "Right", GroupName = "DirectionStates")]
    [TemplateVisualState(Name = "Up", GroupName = "DirectionStates")]
    [TemplateVisualState(Name = "Down", GroupName = "DirectionStates")]
    [TemplateVisualState(Name = "Left", GroupName = "DirectionStates")]
    public class C1ExpanderButton : ToggleButton
    {
        /// <summary>
        /// Dependency property for the ExpandDirection property of the C1ExpanderButton.
        /// </summary>
        public static readonly DependencyProperty ExpandDirectionProperty =
            DependencyProperty.Register("ExpandDirection", typeof(ExpandDirection), typeof(C1ExpanderButton),
            new PropertyMetadata(ExpandDirection.Down, new PropertyChangedCallback(OnExpandDirectionPropertyChanged)));

        /// <summary>
        /// Set once the template has been applied; nothing here reads it, so it only reports that
        /// OnApplyTemplate has run at least once.
        /// </summary>
        internal bool _isLoaded = false;

        /// <summary>
        /// Changes the visual direction of the ExpandDirection arrow according to the useTransitions parameter
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1820:TestForEmptyStringsUsingStringLength")]
        protected void ChangeVisualStateDirection(bool useTransitions)
        {
            // Each check is independent, so exactly one state is entered for the four defined enum
            // values; any other value leaves the current state unchanged.
            if (ExpandDirection == ExpandDirection.Left)
                VisualStateHelper.GoToState(this, "Left", useTransitions);

            if (ExpandDirection == ExpandDirection.Right)
                VisualStateHelper.GoToState(this, "Right", useTransitions);

            if (ExpandDirection == ExpandDirection.Up)
                VisualStateHelper.GoToState(this, "Up", useTransitions);

            if (ExpandDirection == ExpandDirection.Down)
                VisualStateHelper.GoToState(this, "Down", useTransitions);
        }

        /// <summary>
        /// Gets or sets the direction that the button expands in.
        /// </summary>
        /// <value>The expand direction.</value>
        public ExpandDirection ExpandDirection
        {
            get { return (ExpandDirection)GetValue(ExpandDirectionProperty); }
            set { SetValue(ExpandDirectionProperty, value); }
        }

        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
        private static void OnExpandDirectionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The property is registered on C1ExpanderButton, so d is always this type here and
            // the cast does not yield null.
            C1ExpanderButton button = d as C1ExpanderButton;
            // Transitions are used even on a change made before the template exists; the state
            // change simply has no target parts until the template is applied.
            button.ChangeVisualStateDirection(true);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="C1ExpanderButton"/> class.
        /// </summary>
        public C1ExpanderButton()
            : base()
        {
            // The default style is looked up by this type, so the theme must supply a style keyed
            // to C1ExpanderButton.
            DefaultStyleKey = typeof(C1ExpanderButton);
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes
        /// (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"></see>.
        /// In simplest terms, this means the method is called just before a UI element displays in an application.
        /// For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Stays empty, so the throw branch below is never taken and the direction state is
            // always applied.
            string exceptionDetail = string.Empty;

            base.OnApplyTemplate();

            _isLoaded = true;

            if (!string.IsNullOrEmpty(exceptionDetail))
            {
                if (!DesignerProperties.GetIsInDesignMode(this))
                    throw new InvalidOperationException(
                       string.Format(CultureInfo.InvariantCulture, "Template cannot be applied to {0}.\nDetails: {1}", GetType().Name, exceptionDetail));
                else
                {
                    // do a nothing here so the designer doesn't crash
                }
            }
            else
            {
                // Reapplies the direction after every template load, because states entered before
                // the template existed are not kept by the new visual tree.
                ChangeVisualStateDirection(true);
            }
        }
    }
}
