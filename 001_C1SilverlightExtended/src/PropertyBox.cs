namespace C1.Silverlight.Extended {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;
    using C1.Silverlight.Extended.PropertyGrid;

    /// <summary>
    /// Represents a control that loads the appropriate type editor for a property.
    /// </summary>
    [TemplateVisualState(Name = "MouseOver", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Disabled", GroupName = "CommonStates")]
    
    [TemplateVisualState(Name = "Focused", GroupName = "FocusStates")]
    [TemplateVisualState(Name = "Unfocused", GroupName = "FocusStates")]
    [TemplateVisualState(Name = "ResetButtonHidden", GroupName = "ResetButtonStates")]
    [TemplateVisualState(Name = "ResetButtonShown", GroupName = "ResetButtonStates")]
    [TemplatePart(Name = LabelElementName, Type = typeof(TextBlock))]
    [TemplatePart(Name = RootElementName, Type = typeof(Grid))]
    [TemplatePart(Name = ResetButtonElementName, Type = typeof(Button))]
    [TemplatePart(Name = EditorBorderElementName, Type = typeof(Border))]
    [StyleTypedProperty(Property = "LabelStyle", StyleTargetType = typeof(TextBlock))]
    public class PropertyBox : Control {
        /// <summary>
        /// The name of the label template part.
        /// </summary>
        internal const string LabelElementName = "Label";

        /// <summary>
        /// The name of the editor border template part.
        /// </summary>
        internal const string EditorBorderElementName = "EditorBorder";

        /// <summary>
        /// The name of the root template part.
        /// </summary>
        internal const string RootElementName = "Root";

        /// <summary>
        /// The name of the reset button template part.
        /// </summary>
        internal const string ResetButtonElementName = "ResetButton";

        /// <summary>
        /// Identifies the LabelWidth dependency property.
        /// </summary>
        public static readonly DependencyProperty LabelWidthProperty = 
            DependencyProperty.Register("LabelWidth", typeof(double), typeof(PropertyBox), new PropertyMetadata(new PropertyChangedCallback(OnLabelWidthPropertyChanged)));

        /// <summary>
        /// Identifies the EditorWdith dependency property.
        /// </summary>
        public static readonly DependencyProperty EditorWidthProperty =
            DependencyProperty.Register("EditorWidth", typeof(double), typeof(PropertyBox), new PropertyMetadata(new PropertyChangedCallback(OnEditorWidthPropertyChanged)));
     
        /// <summary>
        /// Identifies the <see cref="PropertyAttribute"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PropertyAttributeProperty = 
            DependencyProperty.Register("PropertyAttribute", typeof(PropertyAttribute), typeof(PropertyBox), new PropertyMetadata(new PropertyChangedCallback(OnPropertyAttributePropertyChanged)));

        /// <summary>
        /// Identifies the LabelStyle dependency property.
        /// </summary>
        public static readonly DependencyProperty LabelStyleProperty = 
            DependencyProperty.Register("LabelStyle", typeof(System.Windows.Style), typeof(PropertyBox), null);

        /// <summary>
        /// Identifies the ShowResetButton dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowResetButtonProperty =
            DependencyProperty.Register("ShowResetButton", typeof(bool), typeof(PropertyBox), new PropertyMetadata(false, new PropertyChangedCallback(OnShowResetButtonPropertyChanged)));

        /// <summary>
        /// Identifies the CurrentLabelWidth dependency property.
        /// </summary>
        internal static readonly DependencyProperty CurrentLabelWidthProperty =
            DependencyProperty.Register("CurrentLabelWidth", typeof(double), typeof(PropertyBox), new PropertyMetadata(new PropertyChangedCallback(OnCurrentLabelWidthPropertyChanged)));
    
        /// <summary>
        /// Identifies the FocusCuesVisibility dependency property.
        /// </summary>
        public static readonly DependencyProperty FocusCuesVisibilityProperty =
            DependencyProperty.Register("FocusCuesVisibility", typeof(Visibility), typeof(PropertyBox), new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Identifies the DisabledCuesVisibility dependency property.
        /// </summary>
        public static readonly DependencyProperty DisabledCuesVisibilityProperty =
            DependencyProperty.Register("DisabledCuesVisibility", typeof(Visibility), typeof(PropertyBox), new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Identifies the IsMouseOver dependency property.
        /// </summary>
        public static readonly DependencyProperty IsMouseOverProperty =
            DependencyProperty.Register("IsMouseOver", typeof(bool), typeof(PropertyBox), new PropertyMetadata(new PropertyChangedCallback(OnIsMouseOverPropertyChanged)));

        /// <summary>
        /// Identifies the IsFocused dependency property.
        /// </summary>
        public static readonly DependencyProperty IsFocusedProperty =
            DependencyProperty.Register("IsFocused", typeof(bool), typeof(PropertyBox), new PropertyMetadata(new PropertyChangedCallback(OnIsFocusedPropertyChanged)));

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyBox"/> class.
        /// </summary>
        public PropertyBox() {
            // This must stay true for IsMouseOverChanged to be raised. The visual state is updated
            // either way.
            _throwIsMouseOverChanged = true;
            DefaultStyleKey = typeof(PropertyBox);
            // Enabling or disabling the box switches between Disabled and the other common states.
            IsEnabledChanged += (s, a) => ChangeVisualStateCommon(true);
            GotFocus += C1Control_GotFocus;
            LostFocus += C1Control_LostFocus;
            MouseEnter += new MouseEventHandler(C1Control_MouseEnter);
            MouseLeave += new MouseEventHandler(C1Control_MouseLeave);
            SetCustomDefaultValues();
        }

        /// <summary>
        /// Builds the visual tree for the PropertyBox control 
        /// when a new template is applied.
        /// </summary>
        public override void OnApplyTemplate() {
            string errors = string.Empty;
            base.OnApplyTemplate();

            // This flag lets DetachEditor and AttachEditor touch the editor. It is set before the
            // parts are looked up.
            _isLoaded = true;

            _elementLabel = GetTemplateChild<TextBlock>(LabelElementName, true, ref errors);
            _elementEditorBorder = GetTemplateChild<Border>(EditorBorderElementName, true, ref errors);
            _elementRoot = GetTemplateChild<Grid>(RootElementName, true, ref errors);
            // The reset button is optional. Without it, no error is recorded and a reset is only
            // possible through ResetValue.
            _elementResetButton = GetTemplateChild<Button>(ResetButtonElementName, false, ref errors);

            if (_elementResetButton != null) {
                InitializeResetButtonPart();
            }            

            // Missing or wrongly typed required parts throw only at run time. In the designer the
            // control keeps no visual states and gets no editor.
            if (!String.IsNullOrEmpty(errors)) {
                if (!DesignerProperties.GetIsInDesignMode(this)) {
                    throw new InvalidOperationException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Template cannot be applied to {0}.\nDetails: {1}", this.GetType().Name, errors));
                }
            }
            else {
                // The initial states are set only after every required part was found.
                ChangeVisualStateResetButton(true);
                ChangeVisualStateCommon(true);
                ChangeVisualStateFocus(true);

                OnAfterApplyTemplate();
            }
        }

        /// <summary>
        /// Gets a control part.
        /// </summary>
        /// <typeparam name="T">
        /// A class that derives from <see cref="DependencyObject"/>.
        /// </typeparam>
        /// <param name="childName">
        /// The name of the child control to get.
        /// </param>
        /// <param name="required">
        /// <c>true</c> if the child is required; <c>false</c> otherwise.
        /// </param>
        /// <param name="errors">
        /// String in which errors are reported.
        /// </param>
        /// <returns>
        /// A <typeparamref name="T"/> instance if the specified control is found in the visual tree;
        /// <c>null</c> otherwise.
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "Strange warning")]
        private T GetTemplateChild<T>(string childName, bool required, ref string errors) where T : class {
            var childPart = GetTemplateChild(childName);
            // Problems are reported through the errors string. A part of the wrong type is
            // returned as null by the cast.
            ApplyTemplateHelper.VerifyTemplateChild(typeof(T), "template part", childName, childPart, required, ref errors);
            return childPart as T;
        }

        /// <summary>
        /// Gets a brush from the resources of a control.
        /// </summary>
        /// <typeparam name="T">
        /// Cannot be changed.
        /// </typeparam>
        /// <param name="root">
        /// The control from which to get the brush.
        /// </param>
        /// <param name="resourceName">
        /// The name of the brush to get.
        /// </param>
        /// <param name="required">
        /// <c>true</c> if the brush is required; <c>false</c> otherwise.
        /// </param>
        /// <param name="errors">
        /// String in which errors are reported.
        /// </param>
        /// <returns>
        /// A reference to the <see cref="Brush"/> instance.
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Strange warning")]
        private static T GetTemplateChildResource<T>(FrameworkElement root, string resourceName, bool required, ref string errors) where T : class {
            // Only the root's own Resources dictionary is searched.
            var resource = root.Resources[resourceName];
            ApplyTemplateHelper.VerifyTemplateChild(typeof(T), "resource", resourceName, resource, required, ref errors);
            return resource as T;
        }

        /// <summary>
        /// Gets a storyboard from the resources of a control.
        /// </summary>
        /// <param name="root">
        /// The control from which to get the brush.
        /// </param>
        /// <param name="resourceName">
        /// The name of the brush to get.
        /// </param>
        /// <param name="required">
        /// <c>true</c> if the brush is required; <c>false</c> otherwise.
        /// </param>
        /// <param name="errors">
        /// String in which errors are reported.
        /// </param>
        /// <returns>
        /// A reference to the <see cref="Storyboard"/> instance.
        /// </returns>
        private static Storyboard GetTemplateChildResource(FrameworkElement root, string resourceName, bool required, ref string errors) {
            return GetTemplateChildResource<Storyboard>(root, resourceName, required, ref errors);
        }

        /// <summary>
        /// Represents a handler for <see cref="PropertyResetting"/> and <see cref="PropertyReset"/> event.
        /// </summary>
        public event PropertyBoxChangedEventHandler PropertyResetting;

        /// <summary>
        /// Represents a handler for <see cref="PropertyResetting"/> and <see cref="PropertyReset"/> event.
        /// </summary>
        public event PropertyBoxChangedEventHandler PropertyReset;

        /// <summary>
        /// Collections that describes the editors that are available for this PropertyBox.
        /// </summary>
        public List<ITypeEditorControl> AvailableEditors { get; internal set; }

        /// <summary>
        /// Gets or sets the <see cref="PropertyAttribute"/> for this PropertyBox control.
        /// </summary>
        public PropertyAttribute PropertyAttribute {
            get {
                return (PropertyAttribute)GetValue(PropertyAttributeProperty);
            }

            set {
                SetValue(PropertyAttributeProperty, value);
            }
        }

        /// <summary>
        /// Handles changes to the <see cref="PropertyAttribute"/> property.
        /// </summary>
        /// <param name="d">
        /// The <see cref="DependencyObject"/> on which <see cref="PropertyAttribute"/> property value is changing.
        /// </param>
        /// <param name="e">
        /// <see cref="DependencyPropertyChangedEventArgs"/> that contains the event data.
        /// </param>
        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
        private static void OnPropertyAttributePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            PropertyBox c = d as PropertyBox;
            PropertyAttribute oldValue = (PropertyAttribute)e.OldValue;
            PropertyAttribute newValue = (PropertyAttribute)d.GetValue(PropertyAttributeProperty);
            // Refresh reads the current attribute, so the old value passed along is not used.
            c.OnPropertyAttributeChanged(oldValue);
        }

        /// <summary>
        /// Gets or sets into LabelWidth dependency property to width Label part.
        /// </summary>
        public double LabelWidth {
            get {
                return (double)GetValue(LabelWidthProperty);
            }

            set {
                SetValue(LabelWidthProperty, value);
            }
        }

        /// <summary>
        /// Handles changes to the <see cref="LabelWidth"/> property.
        /// </summary>
        /// <param name="d">
        /// The <see cref="DependencyObject"/> on which <see cref="LabelWidth"/> property value is changing.
        /// </param>
        /// <param name="e">
        /// <see cref="DependencyPropertyChangedEventArgs"/> that contains the event data.
        /// </param>
        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
        private static void OnLabelWidthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            PropertyBox c = d as PropertyBox;
            double oldValue = (double)e.OldValue;
            double newValue = (double)d.GetValue(PropertyBox.LabelWidthProperty);
            c.OnLabelWidthChanged(oldValue);
        }

        /// <summary>
        /// Gets or sets into EditorWidth dependency property to width editor part.
        /// </summary>
        public double EditorWidth {
            get {
                return (double)GetValue(EditorWidthProperty);
            }

            set {
                SetValue(EditorWidthProperty, value);
            }
        }

        /// <summary>
        /// Handles changes to the <see cref="EditorWidth"/> property.
        /// </summary>
        /// <param name="d">
        /// The <see cref="DependencyObject"/> on which <see cref="EditorWidth"/> property value is changing.
        /// </param>
        /// <param name="e">
        /// <see cref="DependencyPropertyChangedEventArgs"/> that contains the event data.
        /// </param>
        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
        private static void OnEditorWidthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            PropertyBox c = d as PropertyBox;
            double oldValue = (double)e.OldValue;
            double newValue = (double)d.GetValue(PropertyBox.EditorWidthProperty);
            c.OnEditorWidthChanged(oldValue);
        }

        /// <summary>
        /// Gets or sets into LabelStyle dependency property to label style.
        /// </summary>
        public System.Windows.Style LabelStyle {
            get {
                return (System.Windows.Style)GetValue(LabelStyleProperty);
            }

            set {
                SetValue(LabelStyleProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets into ShowResetButton dependency property to show or not reset button for the current property.
        /// </summary>
        public bool ShowResetButton {
            get {
                return (bool)GetValue(ShowResetButtonProperty);
            }

            set {
                SetValue(ShowResetButtonProperty, value);
            }
        }

        /// <summary>
        /// Handles changes to the <see cref="ShowResetButton"/> property.
        /// </summary>
        /// <param name="d">
        /// The <see cref="DependencyObject"/> on which <see cref="ShowResetButton"/> property value is changing.
        /// </param>
        /// <param name="e">
        /// <see cref="DependencyPropertyChangedEventArgs"/> that contains the event data.
        /// </param>
        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
        private static void OnShowResetButtonPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            PropertyBox c = d as PropertyBox;
            c.ChangeVisualStateResetButton(true);
        }

          /// <summary>
        /// Gets or sets into CurrentLabelWidth dependency property the maximum of desired label width value for all labels
        /// between all PropertyBox instances for current PropertyGrid.
        /// </summary>
        internal double CurrentLabelWidth {
            get {
                return (double)GetValue(CurrentLabelWidthProperty);
            }

            set {
                SetValue(CurrentLabelWidthProperty, value);
            }
        }

        /// <summary>
        /// Handles changes to the <see cref="CurrentLabelWidth"/> property.
        /// </summary>
        /// <param name="d">
        /// The <see cref="DependencyObject"/> on which <see cref="CurrentLabelWidth"/> property value is changing.
        /// </param>
        /// <param name="e">
        /// <see cref="DependencyPropertyChangedEventArgs"/> that contains the event data.
        /// </param>
        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
        private static void OnCurrentLabelWidthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            PropertyBox c = d as PropertyBox;
            double oldValue = (double)e.OldValue;
            double newValue = (double)d.GetValue(PropertyBox.CurrentLabelWidthProperty);
            c.OnCurrentLabelWidthChanged(oldValue);
        }

        /// <summary>
        /// Occurs when the value edited by the current editor changes.
        /// </summary>
        public event PropertyChangedEventHandler ValueChanged;

        /// <summary>
        /// Gets or sets the activated (current) editor.
        /// </summary>
        /// <value>
        /// The current editor.
        /// </value>
        /// <seealso cref="ITypeEditorControl"/>
        public ITypeEditorControl CurrentEditor {
            get {
                // Returns null when the border is empty or holds a child that is not an
                // ITypeEditorControl.
                return _elementEditorBorder.Child as ITypeEditorControl;
            }

            set {
                // A non-null value that is not a UIElement is ignored and the current editor
                // stays, because only a UIElement can be the border's child.
                if (value == null || value is UIElement) {
                    if (CurrentEditor != null) {
                        // The old editor is released from the attribute and unsubscribed before it
                        // is replaced, so it no longer forwards ValueChanged.
                        CurrentEditor.Detach(PropertyAttribute);
                        CurrentEditor.ValueChanged -= OnValueChanged;
                    }

                    _elementEditorBorder.Child = value as UIElement;

                    if (value != null) {
                        // Theme binding and Attach come before the subscription. Changes the new
                        // editor raises while attaching are not forwarded.
                        BindEditorThemeProperties(value);
                        value.Attach(PropertyAttribute);
                        value.ValueChanged += OnValueChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Gets a <see cref="TextBlock"/> that represents the label of the property box.
        /// </summary>
        /// <value>
        /// A <see cref="TextBlock"/> that represents the label of the property box.
        /// </value>
        public TextBlock Label {
            get {
                return _elementLabel;
            }
        }

        /// <summary>
        /// Gets a <see cref="Grid"/> that represents the containing panel of the property box.
        /// </summary>
        /// <value>
        /// A <see cref="Grid"/> that represents the containing panel of the property box.
        /// </value>
        public Grid Panel {
            get {
                return _elementRoot;
            }
        }

        /// <summary>
        /// Gets a <see cref="Button"/> that represents the reset button for the property box.
        /// </summary>
        /// <value>
        /// A <see cref="Button"/> that represents the reset button for the property box.
        /// </value>
        public Button ResetButton {
            get {
                return _elementResetButton;
            }
        }

        /// <summary>
        /// Gets or sets the value of the <see cref="LabelWidth"/> of property box.
        /// </summary>
        /// <value>The actual value of the <see cref="LabelWidth"/> of property box.</value>
        internal double DesiredLabelWidth {
            get;
            set;
        } 

        #region Member fields
        /// <summary>
        /// Represents a <see cref="bool"/> value indicating whether the editor changes are suppressed.
        /// </summary>
        private bool _isEditorDetached;

        /// <summary>
        /// Represents a <see cref="bool"/> value indicating whether the IsMouseOverChanged event is raised.
        /// </summary>
        private bool _throwIsMouseOverChanged;

        internal bool _isLoaded;

        internal TextBlock _elementLabel;
        internal Border _elementEditorBorder;
        internal Grid _elementRoot;
        internal Button _elementResetButton;

        /// <summary>
        /// Handles the PropertyBoxChangedEventArgsEvent to resets the property value.
        /// </summary>
        /// <param name="force">
        /// <c>true</c> to reset value even the property type supports <see cref="INotifyPropertyChanged"/> interface; <c>false</c> otherwise.
        /// </param>
        private void ResetPropertyValue(bool force) {
            // Nothing is reset when no default value is declared or the property has no setter.
            if (PropertyAttribute.DefaultValue != null && PropertyAttribute.PropertyInfo.CanWrite) {
                bool hasValue = false;

                if (PropertyAttribute.PropertyInfo.CanRead) {
                    hasValue = PropertyAttribute.PropertyInfo.GetValue(PropertyAttribute.SelectedObject, null) != null;
                }

                // With force false, only a null current value is replaced. A value-type property's
                // boxed value is never null, so such a property is left alone. A property that
                // cannot be read counts as having no value and is always written.
                if (force || !hasValue) {
                    bool isReset = false;
                    // Any failure to convert or assign is swallowed. isReset then stays false, and
                    // the editor is left attached as it was.
                    try {
                        Type propertyType = PropertyAttribute.PropertyInfo.PropertyType.GetNonNullableType();
                        // The declared default is converted to the type GetNonNullableType returns
                        // before it is written.
                        object defaultValue = ConvertDefaultValue(PropertyAttribute.DefaultValue, propertyType);

                        PropertyAttribute.PropertyInfo.SetValue(
                            PropertyAttribute.SelectedObject,
                            defaultValue,
                            null);

                        isReset = true;
                    }
                    catch {
                    }

                    // A successful write is pushed into the editor by detaching and reattaching
                    // it, unless the selected object implements INotifyPropertyChanged and can
                    // announce the change itself. Reattaching without a refresh keeps the current
                    // editor. A refresh would create a new editor and run this method again.
                    if (isReset && !(PropertyAttribute.SelectedObject is INotifyPropertyChanged)) {
                        DetachEditor();
                        AttachEditor(false);
                    }
                }
            }
        }
        #endregion
        
        /// <summary>
        /// Converts the specified default value.
        /// </summary>
        /// <param name="value">The default value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <returns>The system-level representation of the value.</returns>
        private object ConvertDefaultValue(object value, Type targetType) {
            // The branch is chosen by the target type, so the order decides which rule wins.
            // Enumerations are matched before the numeric check.
            if (targetType == typeof(bool)) {
                // Convert.ToBoolean accepts "True" or "false" in any case, and any nonzero number
                // gives true.
                return System.Convert.ToBoolean(value);
            }
            else if (targetType == typeof(Brush)) {
                // A property typed exactly as Brush receives a SolidColorBrush of the color parsed
                // from the default's text.
                return new SolidColorBrush(WebColor.ToColor(value.ToString()));
            }
            else if (targetType == typeof(Color)) {
                return WebColor.ToColor(value.ToString());
            }
            else if (targetType == typeof(ColorPalette)) {
                return FindPalette(value.ToString());
            }
            else if (targetType.IsEnum) {
                // Parsing ignores case, so "collapsed" sets Visibility.Collapsed on a Visibility
                // property.
                return Enum.Parse(targetType, value.ToString(), true);
            }
            else if (targetType == typeof(ImageSource)) {
                return new BitmapImage(value.ToString().GetAbsoluteUri());
            }
            else if (targetType.IsNumeric()) {
                // With a null format provider, string defaults are parsed with the current
                // culture.
                return System.Convert.ChangeType(value, targetType, null);
            }
            else if (targetType == typeof(Uri)) {
                return value.ToString().GetAbsoluteUri();
            }

            // A type with no conversion throws here, and ResetPropertyValue catches it.
            return System.Convert.ChangeType(value, targetType, null);
        }

        /// <summary>
        /// Finds the palette instance by palette name.
        /// </summary>
        /// <param name="paletteName">Name of the palette.</param>
        /// <returns>The <see cref="ColorPalette"/> instance if either found; <c>null</c> otherwise.</returns>
        private ColorPalette FindPalette(string paletteName) {
            // Every Office2007ColorTheme value is tried in turn until a palette's ThemeName
            // matches.
            foreach (Office2007ColorTheme colorTheme in Extensions.GetEnumValues<Office2007ColorTheme>(typeof(Office2007ColorTheme))) {
                ColorPalette palette = ColorPalette.GetColorPalette(colorTheme);

                // The comparison is case-sensitive. When no theme matches, null is returned and
                // written to the property.
                if (palette.ThemeName.Equals(paletteName)) {
                    return palette;
                }
            }

            return null;
        }

        /// <summary>
        /// Raises the <see cref="PropertyResetting"/> event.
        /// </summary>
        private void OnPropertyResetting() {
            PropertyBoxChangedEventHandler handler = PropertyResetting;
            if (handler != null) {
                handler(this, new PropertyBoxChangedEventArgs(this));
            }
        }

        /// <summary>
        /// Raises the <see cref="PropertyReset"/> event.
        /// </summary>
        private void OnPropertyReset() {
            PropertyBoxChangedEventHandler handler = PropertyReset;
            if (handler != null) {
                handler(this, new PropertyBoxChangedEventArgs(this));
            }
        }

        /// <summary>
        /// Resets the property value.
        /// </summary>
        private void InitializeResetButtonPart() {
            // Bind theme properties.
            BindingHelper.BindThemeProperties(_elementResetButton, this);

            // Hook event handlers.
            _elementResetButton.Click += (s, e) => {
                // PropertyResetting comes before the write and PropertyReset after it.
                // PropertyReset is raised even when the conversion failed, because
                // ResetPropertyValue swallows errors.
                OnPropertyResetting();
                // force true replaces a non-null value too.
                ResetPropertyValue(true);
                OnPropertyReset();
            };
        }

        /// <summary>
        /// Applies editor for the <see cref="PropertyAttribute"/>.
        /// </summary>
        private void Refresh() {
            // ignore refreshing when loading Layout.
            if (_elementLabel == null || _elementEditorBorder == null) {
                // Parts are null until OnApplyTemplate. OnAfterApplyTemplate refreshes again once
                // they exist, so an attribute set earlier is not lost.
                return;
            }

            // ignore refreshing when editor is detached.
            if (_isEditorDetached) {
                // While detached, attribute changes do not rebuild the editor. AttachEditor()
                // refreshes once the editor is reattached.
                return;
            }

            // set visibility
            Visibility = PropertyAttribute.Browsable ? Visibility.Visible : Visibility.Collapsed;            

            // Set label text.
            _elementLabel.Text = PropertyAttribute.DisplayName;

            // Create the editor.
            if (PropertyAttribute.Editor != null) {
                // An editor named on the attribute takes precedence over AvailableEditors.
                CurrentEditor = PropertyAttribute.Editor.Create();
            }
            else {
                // The first editor whose Supports accepts the attribute wins, so list order is the
                // priority. The list entry only supplies Create; the new instance goes into the
                // tree.
                ITypeEditorControl ed = AvailableEditors.FirstOrDefault(editor => { return editor.Supports(PropertyAttribute); });
                // With no matching editor, a StringEditor is used. Next, a null value is filled
                // from the default; this must follow the assignment because the reset detaches and
                // reattaches CurrentEditor. Last, the editor is enabled only when the attribute is
                // not ReadOnly and the property is writable or currently holds an IList.
                CurrentEditor = ed != null ? ed.Create() : new C1.Silverlight.Extended.PropertyGrid.StringEditor();
            }

            // Try to reset property value when property value is null.
            ResetPropertyValue(false);

            // Determine whether editable.
            if (CurrentEditor is Control) {
                (CurrentEditor as Control).IsEnabled = !PropertyAttribute.ReadOnly && (PropertyAttribute.PropertyInfo.CanWrite || IsCollection(PropertyAttribute));
            }
       }

        /// <summary>
        /// Determines whether the property is a collection.
        /// </summary>
        /// <param name="property">
        /// The source property.
        /// </param>
        /// <returns>
        /// <c>true</c> if the value of the underlying property is <see cref="IList"/>; <c>false</c> otherwise.
        /// </returns>
        private bool IsCollection(PropertyAttribute property) {
            try {
                // A getter that throws is treated as not holding a collection.
                var collection = PropertyAttribute.PropertyInfo.GetValue(PropertyAttribute.SelectedObject, null);
                return collection is System.Collections.IList;
            }
            catch {
            }

            return false;
        }

        /// <summary>
        /// Handles the value changed evnet.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="args">The instance containing the event data.</param>
        private void OnValueChanged(object sender, PropertyChangedEventArgs args) {
            // The editor's event is forwarded with this box as sender and the editor's arguments
            // unchanged.
            if (ValueChanged != null) {
                ValueChanged(this, args);
            }
        }

        /// <summary>
        /// Handles changes to the <see cref="PropertyAttribute"/> property.
        /// </summary>
        /// <param name="oldValue">
        /// The old value.
        /// </param>
        private void OnPropertyAttributeChanged(PropertyAttribute oldValue) {
            this.Refresh();
        }

        /// <summary>
        /// Handles changes to <see cref="LabelWidth"/> property.
        /// </summary>
        /// <param name="oldValue">
        /// The old value.
        /// </param>
        private void OnLabelWidthChanged(double oldValue) {
            AdjustLabelWidth(LabelWidth); 
        }

        /// <summary>
        /// Handles adjustment of label width.
        /// </summary>
        /// <param name="width">
        /// The value of width to set.
        /// </param>
        private void AdjustLabelWidth(double width) {
            // A width of zero or less is ignored, so the default 0 leaves the label sized by the
            // template. Column 0 is set to Auto so that it follows the label's explicit width.
            if (_elementLabel != null && width > 0) {
                if (_elementRoot.ColumnDefinitions != null && _elementRoot.ColumnDefinitions.Count > 0) {
                    _elementRoot.ColumnDefinitions[0].Width = GridLength.Auto;
                }

                _elementLabel.Width = width;
            }
        }

        /// <summary>
        /// Handles changes to <see cref="EditorWidth"/> property.
        /// </summary>
        /// <param name="oldValue">
        /// The old value.
        /// </param>
        private void OnEditorWidthChanged(double oldValue) {
            // A width of zero or less is ignored. Column 1 is set to Auto so that it follows the
            // editor border's explicit width.
            if (_elementEditorBorder != null && EditorWidth > 0) {
                if (_elementRoot.ColumnDefinitions != null && _elementRoot.ColumnDefinitions.Count > 1) {
                    _elementRoot.ColumnDefinitions[1].Width = GridLength.Auto;
                }

                _elementEditorBorder.Width = EditorWidth;
            }
        }

        /// <summary>
        /// Performs logic after the template was applied.
        /// </summary>
        private void OnAfterApplyTemplate() {
            if (LabelStyle != null) {
                Label.Style = LabelStyle;
            }
            // Width changes made before the template existed were dropped by the null checks, so
            // they are applied here. The argument is the unused old value.
            OnEditorWidthChanged(0);
            OnLabelWidthChanged(0);
            // Refresh runs last, so the editor is created once the parts exist and the widths are
            // set.
            this.Refresh();
        }

        /// <summary>
        /// Handles changes to <see cref="CurrentLabelWidth"/> property.
        /// </summary>
        /// <param name="oldValue">
        /// The old value.
        /// </param>
        private void OnCurrentLabelWidthChanged(double oldValue) {
            // The shared width applies only while LabelWidth is unset. With LabelWidth 0 and
            // CurrentLabelWidth 120, the label becomes 120 wide; with LabelWidth 80,
            // CurrentLabelWidth is ignored.
            if (CurrentLabelWidth > 0 && LabelWidth <= 0) {
                AdjustLabelWidth(CurrentLabelWidth);
            }
        }

        #region Helper methods
        /// <summary>
        /// Suppresses the editor changes.
        /// </summary>
        internal void DetachEditor() {
            // The flag is set even before the template is applied, so Refresh is blocked from then
            // on. The editor itself is only detached once the template is loaded.
            _isEditorDetached = true;

            if (_isLoaded) {
                CurrentEditor.Detach(PropertyAttribute);
            }
        }

        /// <summary>
        /// Enables the editor changes.
        /// </summary>
        internal void AttachEditor() {
            AttachEditor(true);
        }

        /// <summary>
        /// Enables the editor changes.
        /// </summary>
        /// <param name="refresh">
        /// <c>true</c> to refresh this PropertyBox; <c>false</c> otherwise.
        /// </param>
        private void AttachEditor(bool refresh) {
            // Clearing the flag lets Refresh rebuild the editor again.
            _isEditorDetached = false;

            if (_isLoaded) {
                // Theme properties are bound again on every attach.
                BindEditorThemeProperties(CurrentEditor);
                CurrentEditor.Attach(PropertyAttribute);

                // The reset path passes false and keeps the current editor. The internal overload
                // passes true and rebuilds it.
                if (refresh) {
                    this.Refresh();
                }
            }
        }

        /// <summary>
        /// Explicitly reset value to its default value.
        /// </summary>
        public void ResetValue() {
            // Unlike the reset button, this raises neither PropertyResetting nor PropertyReset.
            ResetPropertyValue(true);
        }

        /// <summary>
        /// Sets necessary properties with default values.
        /// </summary>
        private void SetCustomDefaultValues() {
            // Pressing the mouse on the box focuses it, so GotFocus sets IsFocused and the Focused
            // state follows.
            MouseLeftButtonDown += (s, e) => Focus();

            // The list starts empty. Until editors are added, Refresh uses the attribute's editor
            // or a StringEditor.
            AvailableEditors = new List<ITypeEditorControl>();
        }

        /// <summary>
        /// Binds theme properties to specific editor.
        /// </summary>
        /// <param name="editor">Target editor.</param>
        private void BindEditorThemeProperties(object editor) {
            Collection<string> exceptedProperties = null;

            // Background is excluded for C1TextBoxBase editors, so they keep their own background
            // instead of the box's.
            if (editor is C1TextBoxBase) {
                exceptedProperties = new Collection<string> { "Background" };
            }

            BindingHelper.BindThemeProperties(editor, this, exceptedProperties);
        }
        #endregion

        /// <summary>
        /// When overridden in a derived class, measures the size in layout required by child elements 
        /// and determines a size for the <see cref="T:System.Windows.FrameworkElement"/>-derived class.
        /// </summary>
        /// <param name="availableSize">
        /// The available size that parent elements can give to child elements.
        /// </param>
        /// <returns>The size that this element determines it needs during layout, based on its calculations of child element sizes.</returns>
        /// <exception cref="T:System.OutOfMemoryException">There is not enough memory available to create the object.</exception>
        protected override Size MeasureOverride(Size availableSize) {
            // Measuring with infinite space gives the label's unconstrained width, independent of
            // the column it sits in.
            _elementLabel.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Size result = _elementLabel.DesiredSize;
            // DesiredLabelWidth only grows. A label measured at 90 and later at 70 keeps 90.
            if (result.Width > DesiredLabelWidth) {
                DesiredLabelWidth = result.Width;
            }           

            return base.MeasureOverride(availableSize);
        }

        #region VisualStateGroup ResetButtonStates

        /// <summary>
        /// Describes the reset button state.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1820:TestForEmptyStringsUsingStringLength")]
        protected void ChangeVisualStateResetButton(bool useTransitions) {
            // Exactly one of the two states is entered. The default false gives ResetButtonHidden.
            if (!ShowResetButton) {
                VisualStateHelper.GoToState(this, "ResetButtonHidden", useTransitions);
            }
            if (ShowResetButton) {
                VisualStateHelper.GoToState(this, "ResetButtonShown", useTransitions);
            }
        }
        #endregion

        #region VisualStateGroup CommonStates

        /// <summary>
        /// Describes the mouse over state.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1820:TestForEmptyStringsUsingStringLength")]
        protected void ChangeVisualStateCommon(bool useTransitions) {
            // The three conditions exclude each other, and Disabled wins over MouseOver. A
            // disabled box under the mouse stays Disabled.
            if (IsEnabled && !IsMouseOver) {
                VisualStateHelper.GoToState(this, "Normal", useTransitions);
            }

            if (!IsEnabled) {
                VisualStateHelper.GoToState(this, "Disabled", useTransitions);
            }

            if (IsEnabled && IsMouseOver) {
                VisualStateHelper.GoToState(this, "MouseOver", useTransitions);
            }
        }

        /// <summary>
        /// Gets or sets FocusCuesVisibility dependency property.
        /// </summary>
        public Visibility FocusCuesVisibility {
            get {
                return (Visibility)GetValue(FocusCuesVisibilityProperty);
            }

            set {
                SetValue(FocusCuesVisibilityProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets DisabledCuesVisibility dependency propety.
        /// </summary>
        public Visibility DisabledCuesVisibility {
            get {
                return (Visibility)GetValue(DisabledCuesVisibilityProperty);
            }

            set {
                SetValue(DisabledCuesVisibilityProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether mouse over this instance of the control.
        /// </summary>
        public bool IsMouseOver {
            get {
                return (bool)GetValue(IsMouseOverProperty);
            }

            internal set {
                SetValue(IsMouseOverProperty, value);
            }
        }

        // Occurs when the IsMouseOver property value changes.
        public event EventHandler<PropertyChangedEventArgs<bool>> IsMouseOverChanged;
        
        /// <summary>
        /// Handles changes to the <see cref="IsMouseOver"/> property.
        /// </summary>
        /// <param name="d">
        /// The <see cref="DependencyObject"/> on which <see cref="IsMouseOver"/> property value is changing.
        /// </param>
        /// <param name="e">
        /// <see cref="DependencyPropertyChangedEventArgs"/> that contains the event data.
        /// </param>
        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
        private static void OnIsMouseOverPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            PropertyBox c = d as PropertyBox;
            // The event is raised only when handlers exist and the flag is set. The visual state
            // is updated either way.
            if (c.IsMouseOverChanged != null && c._throwIsMouseOverChanged) {
                c.IsMouseOverChanged(c, new PropertyChangedEventArgs<bool> {
                    OldValue = (bool)e.OldValue,
                    NewValue = (bool)d.GetValue(IsMouseOverProperty)
                });
            }

            c.ChangeVisualStateCommon(true);
        }

        #endregion

        #region VisualStateGroup FocusStates

        /// <summary>
        /// Describes the focus state.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1820:TestForEmptyStringsUsingStringLength")]
        protected void ChangeVisualStateFocus(bool useTransitions) {
            // Exactly one of the two states is entered.
            if (!IsFocused) {
                VisualStateHelper.GoToState(this, "Unfocused", useTransitions);
            }
            if (IsFocused) {
                VisualStateHelper.GoToState(this, "Focused", useTransitions);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the control has focus.
        /// </summary>
        public bool IsFocused {
            get {
                return (bool)GetValue(IsFocusedProperty);
            }

            internal set {
                SetValue(IsFocusedProperty, value);
            }
        }
        
        /// <summary>
        /// Handles changes to the <see cref="IsFocused"/> property.
        /// </summary>
        /// <param name="d">
        /// The <see cref="DependencyObject"/> on which <see cref="IsFocused"/> property value is changing.
        /// </param>
        /// <param name="e">
        /// <see cref="DependencyPropertyChangedEventArgs"/> that contains the event data.
        /// </param>
        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
        private static void OnIsFocusedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            PropertyBox c = d as PropertyBox;
            c.ChangeVisualStateFocus(true);
        }

        private void C1Control_LostFocus(object sender, RoutedEventArgs e) {
            IsFocused = false;
        }

        private void C1Control_GotFocus(object sender, RoutedEventArgs e) {
            IsFocused = true;
        }

        private void C1Control_MouseLeave(object sender, MouseEventArgs e) {
            IsMouseOver = false;
        }

        private void C1Control_MouseEnter(object sender, MouseEventArgs e) {
            IsMouseOver = true;
        }

        #endregion
    }
}
