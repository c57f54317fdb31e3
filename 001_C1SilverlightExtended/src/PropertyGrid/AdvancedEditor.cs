using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using C1.Silverlight;
using C1.Silverlight.Extended;

namespace C1.Silverlight.Extended.PropertyGrid
{
    /// <summary>
    /// Represents a control that encapsulates other control having own window, used for editing objects.
    /// </summary>
    [TemplatePart(Name = OpenButtonElementName, Type = typeof(Button))]
    [StyleTypedProperty(Property = "ButtonStyle", StyleTargetType = typeof(Button))]
    [StyleTypedProperty(Property = "WindowStyle", StyleTargetType = typeof(C1Window))]
    public class AdvancedEditor : Control
    {

        #region public methods
        /// <summary>
        /// AdvancedEditor represent a control containing other control in a window.
        /// </summary>
        public AdvancedEditor()
        {
            DefaultStyleKey = typeof(AdvancedEditor);
        }
        #endregion
        #region public properties
        /// <summary>
        /// Gets or sets label of a control.
        /// </summary>
        public string Label
        {
            get
            {
                return (string)this.GetValue(LabelProperty);
            }
            set
            {
                this.SetValue(LabelProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the content of a control.
        /// </summary>
        public object Editor 
        { 
            get 
            {
                return this.GetValue(EditorProperty);
            }
            set
            {
                this.SetValue(EditorProperty, value);
            }
        }

        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
        private static void OnEditorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast uses "as", so a callback from any other DependencyObject would fail with a
            // null reference; the property is registered only on AdvancedEditor, so d is always
            // one.
            AdvancedEditor editor = d as AdvancedEditor;
            object oldValue = e.OldValue;
            editor.OnEditorChanged(oldValue);
        }

        /// <summary>
        /// Gets or sets a style of a window to which the editor belongs.
        /// </summary>
        public Style WindowStyle
        {
            get
            {
                return (Style)this.GetValue(WindowStyleProperty);
            }
            set
            {
                this.SetValue(WindowStyleProperty, value);
            }
        }

        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
        private static void OnWindowStylePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AdvancedEditor editor = d as AdvancedEditor;
            Style oldValue = (Style)e.OldValue;
            editor.OnWindowStyleChanged(oldValue);
        }
        /// <summary>
        /// Gets or sets style of a button which opens window with editor.
        /// </summary>
        public Style ButtonStyle
        {
            get
            {
                return (Style)this.GetValue(ButtonStyleProperty);
            }
            set
            {
                this.SetValue(ButtonStyleProperty, value);
            }
        }

        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
        private static void OnButtonStylePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AdvancedEditor editor = d as AdvancedEditor;
            Style oldValue = (Style)e.OldValue;
            editor.OnButtonStyleChanged(oldValue);
        }
        #endregion
        #region public events
        /// <summary>
        /// Occurs when a window is opening.
        /// </summary>
        public event EventHandler WindowOpened;
        #endregion

        #region Dependency Properties static definitions
        /// <summary>
        /// Identifies label property.
        /// </summary>
        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register("Label", typeof(string), typeof(AdvancedEditor), null);

        /// <summary>
        /// Identifies editor property.
        /// </summary>
        public static readonly DependencyProperty EditorProperty =
            DependencyProperty.Register("Editor", typeof(object), typeof(AdvancedEditor), new PropertyMetadata(new PropertyChangedCallback(OnEditorPropertyChanged)));
        /// <summary>
        /// Identifies window style property.
        /// </summary>
        public static readonly DependencyProperty WindowStyleProperty =
            DependencyProperty.Register("WindowStyle", typeof(Style), typeof(AdvancedEditor), new PropertyMetadata(new PropertyChangedCallback(OnWindowStylePropertyChanged)));
        /// <summary>
        /// Identifies button style property.
        /// </summary>
        public static readonly DependencyProperty ButtonStyleProperty =
            DependencyProperty.Register("ButtonStyle", typeof(Style), typeof(AdvancedEditor), new PropertyMetadata(new PropertyChangedCallback(OnButtonStylePropertyChanged)));
        #endregion

        #region private and protected methods
        /// <summary>
        /// On template apply.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Template part lookups append their problems to this string; an empty string at the
            // end means every required part was found.
            var errors = string.Empty;
            base.OnApplyTemplate();
            // Set before the part lookup so later ButtonStyle changes apply to the button; when
            // this template fails in the designer, OnButtonStyleChanged finds no button to style.
            _isLoaded = true;
            _elementOpenButton = GetTemplateChild<Button>(OpenButtonElementName, true, ref errors);
            if (!string.IsNullOrEmpty(errors))
            {
                // In the designer a broken template is tolerated silently so the control can still
                // be drawn; at run time it throws with the collected details.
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
                // Only runs when the open button was found, because OnAfterApplyTemplate
                // subscribes to its Click without a null check.
                OnAfterApplyTemplate();
            }
        }

        /// <summary>
        /// Gets the Template child with the specified name.
        /// </summary>
        private T GetTemplateChild<T>(string childName, bool required, ref string errors)
            where T : class
        {
            var child = GetTemplateChild(childName);
            // Records a message in errors when a required child is missing or of the wrong type;
            // the "as" cast then returns null rather than throwing.
            ApplyTemplateHelper.VerifyTemplateChild(typeof(T), "template part", childName, child, required, ref errors);
            return child as T;
        }

        /// <summary>
        /// Gets the Template resource with the specified name.
        /// </summary>
        private static T GetTemplateChildResource<T>(FrameworkElement root, string resourceName, bool required, ref string errors)
            where T : class
        {
            var resource = root.Resources[resourceName];
            ApplyTemplateHelper.VerifyTemplateChild(typeof(T), "resource", resourceName, resource, required, ref errors);
            return resource as T;

        }

        /// <summary>
        /// Gets the storyboard Resource with the specified name.
        /// </summary>
        private static Storyboard GetTemplateChildResource(FrameworkElement root, string resourceName, bool required, ref string errors)
        {
            return GetTemplateChildResource<Storyboard>(root, resourceName, required, ref errors);
        }

        /// <summary>
        /// Method is executed when value in Editor property is changed.
        /// </summary>
        private void OnEditorChanged(object oldContent)
        {
            // Before the first click no window exists, so a new Editor is only stored;
            // CreateWindow later calls this method to move it into the window.
            if (_elementWindow != null)
            {
                // The editor takes its theme from this control each time it is placed, so a
                // replacement editor matches the current look.
                BindingHelper.BindThemeProperties(Editor, this);
                _elementWindow.Content = Editor;
            }
        }

        /// <summary>
        /// Method is executed when value in WindowStyle property is changed.
        /// </summary>
        private void OnWindowStyleChanged(Style oldValue)
        {
            // The window is created lazily, so a style set before the first open is applied from
            // CreateWindow instead.
            if (_isLoaded && _elementWindow != null)
            {
                _elementWindow.Style = WindowStyle;
            }
        }

        /// <summary>
        /// Method is executed when value of ButtonStyle property is changed.
        /// </summary>
        private void OnButtonStyleChanged(Style oldValue)
        {
            // Without these checks a style set before the template is applied, or on a template
            // without the button, would dereference a null button.
            if (_isLoaded && _elementOpenButton != null)
            {
                _elementOpenButton.Style = ButtonStyle;
            }
        }
        #endregion
        #region private and protected methods

        /// <summary>
        /// Method is executed after control template is applied.
        /// </summary>
        private void OnAfterApplyTemplate()
        {
            _elementOpenButton.Click += new RoutedEventHandler(OnOpenButtonClick);
            // Pushes a ButtonStyle set before the template existed onto the newly found button.
            OnButtonStyleChanged(null);
        }

        /// <summary>
        /// Method creates window and binds appropriate properties.
        /// </summary>
        private void CreateWindow()
        {
            // The window is built once and reused; closing only hides it, so later opens keep the
            // same editor and size.
            if (_elementWindow == null)
            {
                _elementWindow = new C1Window();
                // Style is applied before the editor content and theme bindings, so the bindings
                // set afterwards take precedence over values the style sets on the same
                // properties.
                OnWindowStyleChanged(null);
                OnEditorChanged(null);
                BindingHelper.BindThemeProperties(_elementWindow, this);
                BindHeaderThemeProperties();
                // The editor window is a fixed modal dialog, so only its close button is offered.
                _elementWindow.ShowMaximizeButton = false;
                _elementWindow.ShowMinimizeButton = false;
                _elementWindow.Closing += new CancelEventHandler(_elementWindow_Closing);
                _elementWindow.SizeChanged += new SizeChangedEventHandler(Window_SizeChanged);
            }
        }

        /// <summary>
        /// Method binds header properties of the window.
        /// </summary>
        private void BindHeaderThemeProperties()
        {
            // Header font and colours follow this control's values through bindings, so later
            // changes to the editor's fonts also reach the window header.
            _elementWindow.SetBinding(C1HeaderedContentControl.HeaderFontFamilyProperty, this, "FontFamily");
            _elementWindow.SetBinding(C1HeaderedContentControl.HeaderFontSizeProperty, this, "FontSize");
            _elementWindow.SetBinding(C1HeaderedContentControl.HeaderFontStretchProperty, this, "FontStretch");
            _elementWindow.SetBinding(C1HeaderedContentControl.HeaderFontStyleProperty, this, "FontStyle");
            _elementWindow.SetBinding(C1HeaderedContentControl.HeaderFontWeightProperty, this, "FontWeight");
            _elementWindow.SetBinding(C1HeaderedContentControl.HeaderForegroundProperty, this, "Foreground");
            _elementWindow.SetBinding(C1HeaderedContentControl.HeaderBackgroundProperty, this, "Background");
        }

        /// <summary>
        /// Method is executed when window is resized.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Writes the measured size back as explicit Width and Height, so the window keeps that
            // size when it is hidden and shown again.
            _elementWindow.Width = e.NewSize.Width;
            _elementWindow.Height = e.NewSize.Height;
        }

        /// <summary>
        /// Method is executed when window is closing.
        /// </summary>
        private void _elementWindow_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling the close and hiding instead keeps the window and its editor alive for
            // reuse by the next click.
            e.Cancel = true;
            _elementWindow.Hide();
        }

        /// <summary>
        /// Method is executed when editor button for opening a window is clicked.
        /// </summary>
        protected virtual void OnOpenButtonClick(object sender, RoutedEventArgs e)
        {
            CreateWindow();
            // The position is taken relative to the application root so the window opens with its
            // top-left corner on this control; for example a control at (120, 40) inside the page
            // gives Left 120 and Top 40.
            var transform = TransformToVisual(Application.Current.RootVisual);
            var p = transform.Transform(new Point());
            _elementWindow.Top = p.Y;
            _elementWindow.Left = p.X;
            _elementWindow.ShowModal();
            // Raised after ShowModal returns control, so handlers see the window already shown.
            if (WindowOpened != null)
            {
                WindowOpened(this, new EventArgs());
            }
        }
        #endregion

        #region internal fields
        /// <summary>
        /// Defines part name of the button which opens window with an editor.
        /// </summary>
        internal const string OpenButtonElementName = "OpenButton";
        /// <summary>
        /// Defines whether control is loaded.
        /// </summary>
        internal bool _isLoaded;
        /// <summary>
        /// Represent a button which is used for opening a window with an editor.
        /// </summary>
        internal Button _elementOpenButton;
        /// <summary>
        /// Represent a window which has an editor as its content.
        /// </summary>
        private C1Window _elementWindow;
        #endregion
    }
}
