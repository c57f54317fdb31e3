using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace C1.Silverlight.Extended
{
    /// <summary>
    /// Represents a control that displays items of <see cref="T:C1CoverFlowItem" />.
    /// </summary>
    [TemplatePart(Name = ReflectorElementName, Type = typeof(C1Reflector))]
    public class C1CoverFlowItem : ContentControl
    {
        #region Field

        /// <summary>
        /// Specifies the name for the element reflector.
        /// </summary>
        internal const string ReflectorElementName = "Reflector";

        internal bool _isLoaded;
        internal C1Reflector _elementReflector;

        #endregion

        #region Ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="T:C1CoverFlowItem" /> class.
        /// </summary>
        public C1CoverFlowItem() : base()
        {
            // Points the control at its default style so the theme's template is found for this
            // type.
            this.DefaultStyleKey = typeof(C1CoverFlowItem);
        }

        #endregion

        #region Property

        /// <summary>
        /// Occurs when the template for the control is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Collects template problems from each lookup so they can be reported together once
            // setup has run.
            string error = string.Empty;
            base.OnApplyTemplate();
            _isLoaded = true;

            // Passed false as required; because the cast yields null for a missing part or one of
            // another type, every use of _elementReflector checks for null.
            _elementReflector = GetTemplateChild<C1Reflector>(ReflectorElementName,
                false, ref error);
            if (null != _elementReflector)
            {
                // Copies AutoUpdateReflection into the part now, since changes made before the
                // template existed had no reflector to reach.
                InitializeReflectorPart();
            }

            // Errors are thrown only outside design mode, so a designer can still show a control
            // whose template is incomplete.
            if (!string.IsNullOrEmpty(error)
                && !DesignerProperties.GetIsInDesignMode(this))
            {
                throw new InvalidOperationException(string.Format(
                    CultureInfo.InvariantCulture,
                    "Template cannot be applied to {0}.\nDetails: {1}",
                    GetType().Name,
                    error));
            }
        }

        /// <summary>
        /// Gets or sets the projection applied to the item's content.
        /// </summary>
        public Projection ContentProjection
        {
            get { return (Projection)GetValue(ContentProjectionProperty); }
            set { SetValue(ContentProjectionProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="C1CoverFlowItem.ContentProjection" />
        /// dependency property.
        /// </summary>
        public static readonly DependencyProperty ContentProjectionProperty =
                DependencyProperty.Register("ContentProjection",
                    typeof(Projection),
                    typeof(C1CoverFlowItem),
                    null);

        /// <summary>
        /// Gets or sets the brush used to render the reflection effect's background.
        /// </summary>
        /// <value>
        /// The applied brush. The default value is <see langword="null" />.
        /// </value>
        public Brush ReflectionBackground
        {
            get { return (Brush)GetValue(ReflectionBackgroundProperty); }
            set { SetValue(ReflectionBackgroundProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="C1CoverFlowItem.ReflectionBackground" />
        /// dependency property.
        /// </summary>
        public static readonly DependencyProperty ReflectionBackgroundProperty =
                DependencyProperty.Register("ReflectionBackground",
                    typeof(Brush),
                    typeof(C1CoverFlowItem),
                    null);

        /// <summary>
        /// Gets or sets a value indicating whether the reflection
        /// should update automatically.
        /// </summary>
        public bool AutoUpdateReflection
        {
            // Defaults to true through the property metadata.
            get { return (bool)GetValue(AutoUpdateReflectionProperty); }
            set { SetValue(AutoUpdateReflectionProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="AutoUpdateReflection" /> dependency
        /// property.
        /// </summary>
        public static readonly DependencyProperty AutoUpdateReflectionProperty =
            DependencyProperty.Register("AutoUpdateReflection",
                typeof(bool),
                typeof(C1CoverFlowItem),
                new PropertyMetadata(true, OnAutoUpdateReflectionPropertyChanged));

        internal double Angle { get; set; }

        internal Point Position { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Instructs the edit element to refresh reflection.
        /// </summary>
        public void UpdateReflection()
        {
            // Does nothing until a template with a Reflector part has been applied.
            if (null != _elementReflector)
            {
                _elementReflector.Update();
            }
        }

        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
        private static void OnAutoUpdateReflectionPropertyChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            // The callback is registered only on this type, so d is always a C1CoverFlowItem here.
            C1CoverFlowItem item = d as C1CoverFlowItem;
            bool oldValue = (bool)e.OldValue;

            item.OnAutoUpdateReflectionChanged(oldValue);
        }

        private void OnAutoUpdateReflectionChanged(bool old)
        {
            if (null != _elementReflector)
            {
                _elementReflector.AutoUpdate = AutoUpdateReflection;
            }
        }

        private void InitializeReflectorPart()
        {
            _elementReflector.AutoUpdate = AutoUpdateReflection;
        }

        #endregion Methods

        #region Reflector elements

        private T GetTemplateChild<T>(string childName, bool required, ref string errors) where T : class
        {
            DependencyObject templateChild = GetTemplateChild(childName);
            ApplyTemplateHelper.VerifyTemplateChild(
                typeof(T), "template part", childName, templateChild, required, ref errors);
            // Returns null when the part is missing or not a T, whatever the helper recorded in
            // errors.
            return templateChild as T;
        }

        private static T GetTemplateChildResource<T>(FrameworkElement root, string resourceName, bool required, ref string errors) where T : class
        {
            // Reads the root's dictionary directly rather than searching resources further up the
            // tree.
            object res = root.Resources[resourceName];
            ApplyTemplateHelper.VerifyTemplateChild(
                typeof(T), "resource", resourceName, res, required, ref errors);
            return res as T;
        }

        private static Storyboard GetTemplateChildResource(FrameworkElement root, string resourceName, bool required, ref string errors)
        {
            return GetTemplateChildResource<Storyboard>(root, resourceName, required, ref errors);
        }

        #endregion
    }
}
