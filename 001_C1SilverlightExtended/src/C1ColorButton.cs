/*
 * Tracks hover and selection in two dependency properties and maps them, together with IsEnabled,
 * to one of four CommonStates visual states. The mouse enter and leave handlers set IsMouseOver,
 * while IsSelected is set from outside. A change to either property follows the same path: update
 * the z-index, raise the matching changed event, then recompute the visual state. A left mouse
 * press raises Click. Applying the template sets the loaded flag and shows the state for the
 * current values.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace C1.Silverlight.Extended
{
	/// <summary>
	/// Represents a button that can host any content.
	/// </summary>
	[TemplateVisualState(Name="Selected", GroupName="CommonStates")]
	[TemplateVisualState(Name="Disabled", GroupName="CommonStates")]
	[TemplateVisualState(Name="Normal", GroupName="CommonStates")]
	[TemplateVisualState(Name="MouseOver", GroupName="CommonStates")]
	public class C1ColorButton : ContentControl
	{
		/// <summary>
		/// Gates the IsSelectedChanged event. While it is false, the property still changes and the
		/// z-index and visual state still update; only the event is withheld.
		/// </summary>
		private bool _throwIsSelectedChanged = true;
		private bool _throwIsMouseOverChanged = true;

		/// <summary>
		/// Initializes a new instance of the C1ColorButton class.
		/// </summary>
		public C1ColorButton()
		{
			// Standard constructor code
			DefaultStyleKey = typeof(C1ColorButton);
			// Enabling or disabling reruns the state mapping, so the Disabled state is entered or
			// left at once.
			IsEnabledChanged += (s, a) => ChangeVisualStateCommon(true);
			MouseEnter += new MouseEventHandler(C1Control_MouseEnter);
			MouseLeave += new MouseEventHandler(C1Control_MouseLeave);

			SetCustomDefaultValues();
		}

		#region Initialization

		private void SetCustomDefaultValues()
		{
			IsEnabled = true;
			// Click is raised on the left button press itself, not on release, with this button as
			// sender. With no subscribers, nothing happens.
			MouseLeftButtonDown += (s, a) => { if (Click != null){ Click(this, new RoutedEventArgs());}};
		}

		#endregion Initialization

		#region Visual parts

		/// <summary>
		/// Called before the System.Windows.Controls.ContentControl.ContentTemplate is applied.
		/// </summary>
		public override void OnApplyTemplate()
		{
			string errors = string.Empty;
			base.OnApplyTemplate();

			_isLoaded = true;

			if (!string.IsNullOrEmpty(errors))
			{
				if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
					throw new InvalidOperationException(
						string.Format(System.Globalization.CultureInfo.InvariantCulture, "Template cannot be applied to {0}.\nDetails: {1}",
							GetType().Name, errors));
			}
			else
			{
				// Applies the state matching the current IsEnabled, IsSelected and IsMouseOver
				// values once the template's states exist.
				ChangeVisualStateCommon(true);
			}
		}

		/// <summary>
		/// Occurs when the user clicks on the button.
		/// </summary>
		public event RoutedEventHandler Click;

		#endregion Visual parts

		#region Cached template parts and template resources

		internal bool _isLoaded;

		#region Visual state methods

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1820:TestForEmptyStringsUsingStringLength")]
		protected void ChangeVisualStateCommon(bool useTransitions)
		{
			// The four tests are mutually exclusive, so exactly one state is entered. Disabled
			// wins over everything, then Selected over MouseOver. Example: enabled, selected and
			// hovered gives Selected, while enabled, hovered and not selected gives MouseOver.
			if (!IsEnabled)
			{
				VisualStateHelper.GoToState(this, "Disabled", useTransitions);
			}
			if (IsEnabled && !IsMouseOver && !IsSelected)
			{
				VisualStateHelper.GoToState(this, "Normal", useTransitions);
			}
			if (IsEnabled && IsSelected)
			{
				VisualStateHelper.GoToState(this, "Selected", useTransitions);
			}
			if (IsEnabled && IsMouseOver && !IsSelected)
			{
				VisualStateHelper.GoToState(this, "MouseOver", useTransitions);
			}
		}

		#endregion
		#endregion

		#region Dependency Properties

		#region IsSelected Dependency Property

		/// <summary>
		/// Gets or sets wether the control is selected or not.
		/// </summary>
		public bool IsSelected
		{
			get { return (bool)GetValue(IsSelectedProperty); }
			set { SetValue(IsSelectedProperty, value); }
		}

		/// <summary>
		/// Identifies the IsSelected dependency property.
		/// </summary>
		public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
			"IsSelected",
            typeof(bool),
			typeof(C1ColorButton),
			new PropertyMetadata(false, OnIsSelectedPropertyChanged));

		#region infrastructure (do not modify or move this code)

		// Handles changes to the IsSelected property.
		public event EventHandler<PropertyChangedEventArgs<bool>> IsSelectedChanged; // requires helper structure (<bool>)
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
		private static void OnIsSelectedPropertyChanged(
			DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var ctl = d as C1ColorButton;
			var oldvalue = (bool)e.OldValue;
			// The z-index is updated before the event is raised, so handlers already see the
			// button raised or lowered.
			ctl.OnIsSelectedChanged(oldvalue);
			if (ctl.IsSelectedChanged != null && ctl._throwIsSelectedChanged)
			{
				ctl.IsSelectedChanged(ctl, new PropertyChangedEventArgs<bool> { OldValue = (bool)e.OldValue, NewValue = (bool)e.NewValue });
			}
			// The state is recomputed after the handlers run, from the current property values, so
			// it reflects any change a handler made.
			ctl.ChangeVisualStateCommon(true);
		}

		#endregion

		#endregion

		#region IsMouseOver Dependency Property

		/// <summary>
		/// Returns whether the mouse is hovering over the control.
		/// </summary>
		public bool IsMouseOver
		{
			get { return (bool)GetValue(IsMouseOverProperty); }
			set { SetValue(IsMouseOverProperty, value); }
		}

		/// <summary>
		/// Identifies the IsMouseOver dependency property.
		/// </summary>
		public static readonly DependencyProperty IsMouseOverProperty = DependencyProperty.Register(
			"IsMouseOver",
			typeof(bool),
			typeof(C1ColorButton),
			new PropertyMetadata(OnIsMouseOverPropertyChanged));

		#region infrastructure (do not modify or move this code)

		// Handles changes to the IsMouseOver property.
		public event EventHandler<PropertyChangedEventArgs<bool>> IsMouseOverChanged; // requires helper structure (<bool>)
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
		private static void OnIsMouseOverPropertyChanged(
			DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var ctl = d as C1ColorButton;
			var oldvalue = (bool)e.OldValue;
			// Same order as for IsSelected: z-index first, then the event if enabled by its flag,
			// then the visual state.
			ctl.OnIsMouseOverChanged(oldvalue);
			if (ctl.IsMouseOverChanged != null && ctl._throwIsMouseOverChanged)
			{
				ctl.IsMouseOverChanged(ctl, new PropertyChangedEventArgs<bool> { OldValue = (bool)e.OldValue, NewValue = (bool)e.NewValue });
			}
			ctl.ChangeVisualStateCommon(true);
		}
		#endregion
		#endregion

		#region Color Dependency Property

		/// <summary>
		/// Gets or sets the color represented by the control.
		/// </summary>
		public Color Color
		{
			get { return (Color)GetValue(ColorProperty); }
			set { SetValue(ColorProperty, value); }
		}

		/// <summary>
		/// Identifies the Color dependency property.
		/// </summary>
		public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(
			"Color",
            typeof(Color),
			typeof(C1ColorButton),
			new PropertyMetadata(Colors.Transparent));
		#endregion

		#endregion
		#region OnBase... handlers

		
		private void OnIsSelectedChanged(bool oldValue)
		{
			UpdateZIndex();
		}

		private void OnIsMouseOverChanged(bool oldValue)
		{
			UpdateZIndex();
		}

		private void UpdateZIndex()
		{
			// Example: a hovered, unselected button gets 1 and draws above siblings left at 0. On
			// mouse leave it drops back to 0 unless it is still selected.
			Canvas.SetZIndex(
				this,
				IsSelected || IsMouseOver ? 1 : 0);
		}
		#endregion

		#region eventHandler
		/// <summary>
		/// Entering and leaving only flip IsMouseOver; its change callback does the z-index, event
		/// and visual state work.
		/// </summary>
		private void C1Control_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			IsMouseOver = false;
		}

		private void C1Control_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			IsMouseOver = true;
		}
		#endregion
	}
}
