using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Reflection;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace C1.Silverlight.Extended
{
	/// <summary>
	/// Provides an abstraction of a method within a System.Windows.Controls.PropertyGrid.
	/// </summary>
	[TemplateVisualState(Name = "Unfocused", GroupName = "FocusStates")]
	[TemplatePart(Name = MethodBox.ActionButtonElementName, Type = typeof(Button))]
	[TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
	[TemplateVisualState(Name = "Disabled", GroupName = "CommonStates")]
	[TemplateVisualState(Name = "Focused", GroupName = "FocusStates")]
	[TemplateVisualState(Name = "MouseOver", GroupName = "CommonStates")]
	public class MethodBox : Control
	{
		#region Constructor

		/// <summary>
		/// Initializes a new instance of the MethodBox class.
		/// </summary>
		public MethodBox()
		{
			// Standard constructor code
			DefaultStyleKey = typeof(MethodBox);
			// Any change of IsEnabled re-picks the common visual state, so the Disabled look
			// follows without a template trigger.
			IsEnabledChanged += (s, a) => ChangeVisualStateCommon(true);
			GotFocus += new RoutedEventHandler(C1Control_GotFocus);
			LostFocus += new RoutedEventHandler(C1Control_LostFocus);
			MouseEnter += new MouseEventHandler(C1Control_MouseEnter);
			MouseLeave += new MouseEventHandler(C1Control_MouseLeave);

			// Hooks MethodAttributeChanged here so the button caption follows every later
			// assignment of MethodAttribute.
			SetCustomDefaultValues();
		}

		#endregion

		#region Initialization

		private void SetCustomDefaultValues()
		{
			// This can fire before a template exists; Refresh returns early then, and
			// OnAfterApplyTemplate sets the caption later.
			MethodAttributeChanged += (s, e) => 
			{
				Refresh();
			};
		}
		#endregion Initialization

		#region Visual parts
		internal const string ActionButtonElementName = "ActionButton";
		internal Button _elementActionButton;

		public override void OnApplyTemplate()
		{
			// Collects one message per missing or mistyped template part; empty means every
			// required part was found.
			string errors = string.Empty;
			base.OnApplyTemplate();

			// Required, so a template without an ActionButton of type Button adds to errors.
			_elementActionButton = GetTemplateChild<Button>(ActionButtonElementName, true, ref errors);
	
			if (!string.IsNullOrEmpty(errors))
			{
				// In the designer a broken template is tolerated so the control still renders;
				// states are then not set and no click handler is attached.
				if (!DesignerProperties.GetIsInDesignMode(this))
					throw new InvalidOperationException(
						string.Format(CultureInfo.InvariantCulture, "Template cannot be applied to {0}.\nDetails: {1}",
							GetType().Name, errors));
			}
			else
			{
				// Runs only when all parts were found, so OnAfterApplyTemplate can use
				// _elementActionButton without a null check.
				ChangeVisualStateCommon(true);
				ChangeVisualStateFocus(true);
				OnAfterApplyTemplate();
			}

		}
		#endregion event handling code


		#region overridable code used to attach event to children

		private void OnAfterApplyTemplate()
		{
			// The inner button takes this control's font and colours, so the caption matches the
			// host's theme.
			PropertyGrid.BindingHelper.BindThemeProperties(_elementActionButton, this);
			_elementActionButton.Click += new RoutedEventHandler(_elementActionButton_Click);
			// MethodAttribute may have been set before the template existed, when Refresh had
			// nothing to update.
			Refresh();
		}

		private void Refresh()
		{
			// No button before the template is applied; the caption is set later from
			// OnAfterApplyTemplate.
			if (_elementActionButton == null)
			{
				return;
			}
			_elementActionButton.Content = MethodAttribute == null ? null : MethodAttribute.DisplayName;
		}

		/// <summary>
		/// Runs the method by reflection on SelectedObject; ParameterValues must match the method's
		/// parameters in count and type for the call to go through.
		/// </summary>
		private void _elementActionButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				MethodAttribute.MethodInfo.Invoke(MethodAttribute.SelectedObject, MethodAttribute.ParameterValues);
			}
			catch
			{
			}
		}
		#endregion

		#region Cached template parts and template resources

		#region Visual state methods

		[SuppressMessage("Microsoft.Performance", "CA1820:TestForEmptyStringsUsingStringLength")]
		protected void ChangeVisualStateCommon(bool useTransitions)
		{
			// The three tests cover every IsEnabled/IsMouseOver pair exactly once, so one state is
			// entered per call and Disabled wins over MouseOver.
			if (IsEnabled && !IsMouseOver)
			{
				VisualStateHelper.GoToState(this, "Normal", useTransitions);
			}
			if (!IsEnabled)
			{
				VisualStateHelper.GoToState(this, "Disabled", useTransitions);
			}
			if (IsEnabled && IsMouseOver)
			{
				VisualStateHelper.GoToState(this, "MouseOver", useTransitions);
			}
		}

		[SuppressMessage("Microsoft.Performance", "CA1820:TestForEmptyStringsUsingStringLength")]
		protected void ChangeVisualStateFocus(bool useTransitions)
		{
			// The focus group is separate from the common group, so e.g. MouseOver and Focused can
			// be active together.
			if (!IsFocused)
			{
				VisualStateHelper.GoToState(this, "Unfocused", useTransitions);
			}
			if (IsFocused)
			{
				VisualStateHelper.GoToState(this, "Focused", useTransitions);
			}
		}

		#endregion

		#region Private Helper Methods

		// Helper methods that access elements defined in the ControlTemplate and the resources used in the ControlTemplate
		private T GetTemplateChild<T>(string childName, bool required, ref string errors)
			where T : class
		{
			// "as T" yields null when the part is missing or of another type, so callers must
			// check errors before using the result.
			DependencyObject child = GetTemplateChild(childName);
			ApplyTemplateHelper.VerifyTemplateChild(typeof(T), "template part", childName, child, required, ref errors);
			return child as T;
		}

		private static T GetTemplateChildResource<T>(FrameworkElement root, string resourceName, bool required, ref string errors) where T : class
		{
			object resource = root.Resources[resourceName];
			ApplyTemplateHelper.VerifyTemplateChild(typeof(T), "resource", resourceName, resource, required, ref errors);
			return resource as T;
		}

		/// <summary>
		/// Shortcut for the common case of a Storyboard resource.
		/// </summary>
		private static Storyboard GetTemplateChildResource(FrameworkElement root, string resourceName, bool required, ref string errors)
		{
			return GetTemplateChildResource<Storyboard>(root, resourceName, required, ref errors);
		}

		#endregion Private Helper Methods
		#endregion

		#region Source Dependency Property

		/// <summary>
		/// The change callback raises MethodAttributeChanged, which relabels the button.
		/// </summary>
		public static readonly DependencyProperty MethodAttributeProperty = DependencyProperty.Register("MethodAttribute", typeof(MethodAttribute), typeof(MethodBox), new PropertyMetadata(OnMethodAttributePropertyChanged));
		public MethodAttribute MethodAttribute
		{
			get { return (MethodAttribute)GetValue(MethodAttributeProperty); }
			set { SetValue(MethodAttributeProperty, value); }
		}

		#region infrastructure (do not modify or move this code)

		/// <summary>
		/// Gates MethodAttributeChanged; it starts true, so every change is raised.
		/// </summary>
		bool _throwMethodAttributeChanged = true;
		[SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
		private static void OnMethodAttributePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// The callback only runs for instances of the owner type MethodBox, so the cast
			// succeeds.
			MethodBox ctl = d as MethodBox;
			if (ctl.MethodAttributeChanged != null && ctl._throwMethodAttributeChanged)
			{
				ctl.MethodAttributeChanged(ctl, new PropertyChangedEventArgs<MethodAttribute> { OldValue = (MethodAttribute)e.OldValue, NewValue = (MethodAttribute)e.NewValue });
			}

		}
		public event EventHandler<PropertyChangedEventArgs<MethodAttribute>> MethodAttributeChanged;
		#endregion

		#endregion Source Dependency Property

		#region FocusCuesVisibility Dependency Property

		/// <summary>
		/// Gets or sets wether the the FocusVisual should be shown.
		/// </summary>
		/// <remarks>
		/// In the case of some UserControls, the FocusVisual will show even if there are no child controls. This dependency
		/// will allow the user to hide it manually. 
		/// </remarks>
		/// <example>
		/// <code lang="C#" region="Sample01" source=".\Examples\PropertyGridExamples.cs"/>
		/// </example>
		public Visibility FocusCuesVisibility
		{
			get { return (Visibility)GetValue(FocusCuesVisibilityProperty); }
			set { SetValue(FocusCuesVisibilityProperty, value); }
		}

		/// <summary>
		/// Identifies the FocusCuesVisibility dependency property.
		/// </summary>
		public static readonly DependencyProperty FocusCuesVisibilityProperty = DependencyProperty.Register(
			"FocusCuesVisibility",
            typeof(Visibility),
			typeof(MethodBox),
			new PropertyMetadata(Visibility.Visible));
		#endregion

		#region DisabledCuesVisibility Dependency Property

		/// <summary>
		/// Gets or sets wether the disabled visual should be shown.
		/// </summary>
		/// <example>
		/// <code lang="C#" region="Sample01" source=".\Examples\PropertyGridExamples.cs"/>
		/// </example>
		public Visibility DisabledCuesVisibility
		{
			get { return (Visibility)GetValue(DisabledCuesVisibilityProperty); }
			set { SetValue(DisabledCuesVisibilityProperty, value); }
		}

		/// <summary>
		/// Identifies the DisabledCuesVisibility dependency property.
		/// </summary>
		public static readonly DependencyProperty DisabledCuesVisibilityProperty = DependencyProperty.Register(
			"DisabledCuesVisibility",
            typeof(Visibility),
			typeof(MethodBox),
			new PropertyMetadata(Visibility.Visible));
		#endregion

		#region IsMouseOver Dependency Property

		/// <summary>
		/// Gets wether the mouse is over the control.
		/// </summary>
		/// <example>
		/// <code lang="C#" region="Sample01" source=".\Examples\PropertyGridExamples.cs"/>
		/// </example>
		public bool IsMouseOver
		{
			get { return (bool)GetValue(IsMouseOverProperty); }
			// Internal setter: only the mouse handlers below drive it, and outside code can only
			// read it.
			internal set { SetValue(IsMouseOverProperty, value); }
		}

		/// <summary>
		/// Identifies the IsMouseOver dependency property.
		/// </summary>
		public static readonly DependencyProperty IsMouseOverProperty = DependencyProperty.Register(
			"IsMouseOver",
            typeof(bool),
			typeof(MethodBox),
			new PropertyMetadata(OnIsMouseOverPropertyChanged));

		#region infrastructure (do not modify or move this code)

		// Handles changes to the IsMouseOver property.
		bool _throwIsMouseOverChanged = true;
		[SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
		private static void OnIsMouseOverPropertyChanged(
			DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			MethodBox ctl = d as MethodBox;
			if (ctl.IsMouseOverChanged != null && ctl._throwIsMouseOverChanged)
			{
				ctl.IsMouseOverChanged(ctl, new PropertyChangedEventArgs<bool> { OldValue = (bool)e.OldValue, NewValue = (bool)e.NewValue });
			}
			// The visual state is updated whether or not anyone subscribes to IsMouseOverChanged.
			ctl.ChangeVisualStateCommon(true);
		}
		public event EventHandler<PropertyChangedEventArgs<bool>> IsMouseOverChanged;
		#endregion
		#endregion

		#region IsFocused Dependency Property

		/// <summary>
		/// Gets wether the control has keyboard focus.
		/// </summary>
		/// <example>
		/// <code lang="C#" region="Sample01" source=".\Examples\PropertyGridExamples.cs"/>
		/// </example>
		public bool IsFocused
		{
			get { return (bool)GetValue(IsFocusedProperty); }
			internal set { SetValue(IsFocusedProperty, value); }
		}

		/// <summary>
		/// Identifies the IsFocused dependency property.
		/// </summary>
		public static readonly DependencyProperty IsFocusedProperty = DependencyProperty.Register(
			"IsFocused",
            typeof(bool),
			typeof(MethodBox),
			new PropertyMetadata(OnIsFocusedPropertyChanged));

		/// <summary>
		/// Handles changes to the IsFocused property.
		/// </summary>
		/// <remarks>This void implement Dependency Change Notifications. For more information about 
		/// Dependency Change Notification, see Read-Time Change Notifiations and Coercing Values in the 
		/// Windows Presentation Foundation Custom Dependency Properties Documentation at 
		/// http://go.microsoft.com/fwlink/?LinkID=87330</remarks>
		[SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
		private static void OnIsFocusedPropertyChanged(
			DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			MethodBox ctl = d as MethodBox;
			// Focus only changes the visual state; unlike IsMouseOver no event is raised.
			ctl.ChangeVisualStateFocus(true);
		}
		#endregion

		#region eventHandler
		private void C1Control_LostFocus(object sender, System.Windows.RoutedEventArgs e)
		{
			// GotFocus and LostFocus bubble, so focus on the inner button also counts as focus on
			// this control.
			IsFocused = false;
		}

		private void C1Control_GotFocus(object sender, System.Windows.RoutedEventArgs e)
		{
			IsFocused = true;
		}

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
