/*
 * Displays its content together with a mirrored copy drawn in a template panel, and keeps that
 * copy in step with the content's size, projection and effects. The C1VisualImageSource attached
 * to a private ImageBrush renders the content element into a new WriteableBitmap on rendering
 * frames, but only while it is marked dirty. Each layout pass of the C1Reflector runs
 * UpdateContent, which picks up newly presented content, and then UpdateReflection, which sizes
 * the mirror panel and gives it a projection flipped from the content's own. Properties of the
 * content's projection are bound to private dependency properties whose change callbacks call
 * UpdateProjection, so any rotation or offset change re-mirrors the reflection. ReflectionEffects
 * are applied through a chain of nested grids, and each ReflectionEffect among them receives the
 * mirror geometry.
 */
namespace C1.Silverlight.Extended
{
    using System;
    using System.Collections.ObjectModel;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Imaging;
    using System.Windows.Media.Media3D;

    #region C1Reflection

    /// <summary>
    /// The template must contain a Panel named by ReflectionElementName; outside design mode,
    /// OnApplyTemplate throws when it is missing.
    /// </summary>
    [TemplatePart(Name = ReflectionElementName, Type = typeof(Panel))]
    public class C1Reflector : ContentControl
    {
        internal const string ReflectionElementName = "Reflection";

        // Properties
        public static readonly DependencyProperty ReflectionBackgroundProperty = DependencyProperty.Register(
          "ReflectionBackground",
          typeof(System.Windows.Media.Brush),
          typeof(C1Reflector),
          new PropertyMetadata(OnReflectionBackgroundPropertyChanged));

        /// <summary>
        /// Defaults to true; changes are passed to the image source attached to the reflection
        /// brush, if there is one yet.
        /// </summary>
        public static readonly DependencyProperty AutoUpdateProperty = DependencyProperty.Register(
          "AutoUpdate",
          typeof(bool),
          typeof(C1Reflector),
          new PropertyMetadata(true, OnAutoUpdatePropertyChanged));

        /// <summary>
        /// Mirror panel taken from the template; it stays null until OnApplyTemplate runs, and
        /// UpdateEffects rebuilds its children.
        /// </summary>
        internal Panel _elementReflection;
        internal bool _isLoaded;

        public Brush ReflectionBackground
        {
            get { return (Brush)GetValue(ReflectionBackgroundProperty); }
            set { SetValue(ReflectionBackgroundProperty, value); }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
        static void OnReflectionBackgroundPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var reflection = d as C1Reflector;
            var oldValue = (Brush)e.OldValue;
            reflection.OnReflectionBackgroundChanged(oldValue);
        }

        public bool AutoUpdate
        {
            get { return (bool)GetValue(AutoUpdateProperty); }
            set { SetValue(AutoUpdateProperty, value); }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
        static void OnAutoUpdatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var reflection = d as C1Reflector;
            var oldValue = (bool)e.OldValue;
            reflection.OnAutoUpdateChanged(oldValue);
        }

        // Content projection
        const double _planeProjectionFov = 56.0 / 180.0 * Math.PI;
        /// <summary>
        /// Eye distance for a view one unit wide: 0.5 / tan(28°) ≈ 0.5 / 0.5317 ≈ 0.94, which is
        /// later handed to each ReflectionEffect as the eye's X.
        /// </summary>
        static readonly double _normalizedEyeDistance = 0.5 / Math.Tan(_planeProjectionFov / 2.0);

        /// <summary>
        /// First visual child of the content presenter, captured in UpdateContent; it is the
        /// element that is rendered, projected and mirrored.
        /// </summary>
        FrameworkElement _content;
        /// <summary>
        /// Maps each projection property name to a private double or Matrix3D property;
        /// UpdateProjection binds each one to the same-named property of the content's projection.
        /// </summary>
        static Dictionary<string, DependencyProperty> ProjectionProperties = new Dictionary<string, DependencyProperty>();

        public static readonly DependencyProperty ContentProjectionProperty =
          DependencyProperty.Register("ContentProjection", typeof(Projection), typeof(C1Reflector), new PropertyMetadata(OnContentProjectionPropertyChanged));

        public Projection ContentProjection
        {
            get { return (Projection)GetValue(ContentProjectionProperty); }
            set { SetValue(ContentProjectionProperty, value); }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
        static void OnContentProjectionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var reflection = d as C1Reflector;
            var oldValue = (Projection)e.OldValue;
            reflection.OnContentProjectionChanged(oldValue);
        }

        /// <summary>
        /// The projection currently being mirrored; it falls back to a fresh PlaneProjection when
        /// the content has none.
        /// </summary>
        Projection _contentProjection;
        /// <summary>
        /// Bound to the content's Projection property, so replacing that projection object triggers
        /// UpdateProjection.
        /// </summary>
        static readonly DependencyProperty InternalContentProjection = DependencyProperty.Register("InternalContentProjection", typeof(Projection), typeof(C1Reflector),
          new PropertyMetadata((s, e) => ((C1Reflector)s).UpdateProjection()));

        /// <summary>
        /// Attached to a Matrix3DProjection to supply the model matrix that UpdateReflection hands
        /// to the effects; identity when never set.
        /// </summary>
        internal static readonly DependencyProperty ModelMatrixProperty = DependencyProperty.RegisterAttached("ModelMatrix", typeof(Matrix3D), typeof(C1Reflector),
          new PropertyMetadata(Matrix3D.Identity));

        static C1Reflector()
        {
            // Names match PlaneProjection properties; each mirror property is registered with
            // default 0.0.
            string[] properties = new[] { "CenterOfRotationX", "CenterOfRotationY", "CenterOfRotationZ", "GlobalOffsetX", "GlobalOffsetY", "GlobalOffsetZ", "LocalOffsetX", "LocalOffsetY", "LocalOffsetZ", "RotationX", "RotationY", "RotationZ" };
            foreach (string property in properties)
            {
                ProjectionProperties.Add(property, DependencyProperty.Register(property, typeof(double), typeof(C1Reflector), new PropertyMetadata(0.0, (s, e) => ((C1Reflector)s).UpdateProjection())));
            }

            // Only a projection type that has a ProjectionMatrix property, such as
            // Matrix3DProjection, gets this binding; UpdateProjection checks this through
            // reflection.
            ProjectionProperties.Add("ProjectionMatrix", DependencyProperty.Register(
              "ProjectionMatrix",
              typeof(Matrix3D),
              typeof(C1Reflector),
              new PropertyMetadata(Matrix3D.Identity, (s, e) => ((C1Reflector)s).UpdateProjection())));
        }

        public C1Reflector()
        {
            // Gives UpdateReflection a PlaneProjection to mirror before any content has appeared.
            _contentProjection = new PlaneProjection();
            // Stretch.None draws the captured bitmap at its rendered size instead of scaling it to
            // the panel.
            _reflectionBrush = new ImageBrush { Stretch = Stretch.None };
            this.DefaultStyleKey = typeof(C1Reflector);
            SetCustomDefaultValues();
        }

        /// <summary>
        /// Backed by an ObservableCollection; each add, remove or replace rebuilds the effect chain
        /// and reapplies the geometry.
        /// </summary>
        public Collection<Effect> ReflectionEffects { get; private set; }

        /// <summary>
        /// Forces an immediate capture whatever the dirty flag is; it does nothing until
        /// UpdateContent has attached an image source, which only happens when ContentTemplate is
        /// null.
        /// </summary>
        public void Update()
        {
            var visual = C1VisualImageSource.GetSource(_reflectionBrush);
            if (visual != null)
            {
                visual.Update();
            }
        }

        private void SetCustomDefaultValues()
        {
            // LayoutUpdated drives all content detection and geometry updates; without it the
            // reflection would never follow the content's size.
            this.LayoutUpdated += OnLayoutUpdated;
            // The image source captures on every rendered frame only while this control is shown.
            this.Loaded += (s, e) => OnShownChanged(true);
            // Stopping on unload detaches the per-frame handler; Loaded reattaches it.
            this.Unloaded += (s, e) => OnShownChanged(false);

            ObservableCollection<System.Windows.Media.Effects.Effect> effects = new ObservableCollection<Effect>();
            this.ReflectionEffects = effects;
            // Rebuilding first and then updating means newly added ReflectionEffect instances get
            // the current matrix at once.
            effects.CollectionChanged += (s, e) =>
            {
                UpdateEffects();
                UpdateReflection();
            };
        }

        ContentPresenter _contentPresenter;

        public override void OnApplyTemplate()
        {
            string templateErrors = string.Empty;
            base.OnApplyTemplate();
            _isLoaded = true;

            // Because the part is required, a missing or mistyped part adds text to templateErrors
            // and triggers the check below.
            _elementReflection = GetTemplateChild<Panel>(ReflectionElementName, /*isRequired*/ true, ref templateErrors);

            if (!string.IsNullOrEmpty(templateErrors))
            {
                if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
                {
                    return; // fail silently at design time, so that users targeting templates aren't stopped
                }
                else
                {
                    throw new InvalidOperationException(
                      string.Format(CultureInfo.InvariantCulture, "Template cannot be applied to {0}.\nDetails: {1}", this.GetType().Name, templateErrors));
                }
            }

            // Runs only after the template check has passed.
            OnAfterApplyTemplate();
        }

        /// <summary>
        /// Returns null when the part is missing or of another type; VerifyTemplateChild records
        /// the problem in errors.
        /// </summary>
        T GetTemplateChild<T>(string childName, bool required, ref string errors) where T: class
        {
            DependencyObject obj = base.GetTemplateChild(childName);
            ApplyTemplateHelper.VerifyTemplateChild(typeof(T), "template part", childName, obj, required, ref errors);
            return obj as T;
        }

        /// <summary>
        /// Looks the named object up in the root's resource dictionary and verifies its type in the
        /// same way as template parts.
        /// </summary>
        static T GetTemplateChildResource<T>(FrameworkElement root, string resourceName, bool required, ref string errors) where T: class
        {
            object obj = root.Resources[resourceName];
            ApplyTemplateHelper.VerifyTemplateChild(typeof(T), "resource", resourceName, obj, required, ref errors);
            return obj as T;
        }

        static Storyboard GetTemplateChildResource(FrameworkElement root, string resourceName, bool required, ref string errors)
        {
            return GetTemplateChildResource<Storyboard>(root, resourceName, required, ref errors);
        }

        private void OnAfterApplyTemplate()
        {
            // The presenter found here is the one whose size and first child the reflection
            // follows.
            _contentPresenter = Extensions.FindChild(this, c => c is ContentPresenter) as ContentPresenter;

            if (_contentPresenter == null)
            {
                return;
            }

            // Without a presenter, nothing is built here and OnLayoutUpdated also returns early,
            // so no reflection is shown.
            UpdateEffects();
        }

        void OnLayoutUpdated(object sender, EventArgs e)
        {
            // Both the presenter and the mirror panel are needed before any content or geometry
            // work can be done.
            if (_contentPresenter == null || _elementReflection == null)
            {
                return;
            }

            // Content is refreshed first so that new content has its image source and projection
            // bindings before the geometry is computed.
            UpdateContent();
            UpdateReflection();
        }

        #region Background and Projection Update

        void OnReflectionBackgroundChanged(Brush old)
        {
            UpdateEffects();
        }

        /// <summary>
        /// UpdateContent also calls this with null to bind newly found content. A non-null
        /// ContentProjection is bound onto the content's Projection, which in turn feeds
        /// InternalContentProjection and UpdateProjection.
        /// </summary>
        void OnContentProjectionChanged(Projection old)
        {
            if (old != null && _content != null)
            {
                // Drops the binding or value the old projection left on the content.
                _content.Projection = null;
            }

            if (ContentProjection != null && _content != null)
            {
                _content.SetBinding(FrameworkElement.ProjectionProperty, new Binding("ContentProjection") { Source = this });
            }
        }

        void OnAutoUpdateChanged(bool old)
        {
            var visual = C1VisualImageSource.GetSource(_reflectionBrush);
            if (visual != null)
            {
                visual.AutoUpdate = this.AutoUpdate;
            }
        }

        /// <summary>
        /// Starts or stops the per-frame capture handler of the attached image source.
        /// </summary>
        void OnShownChanged(bool shown)
        {
            var visual = C1VisualImageSource.GetSource(_reflectionBrush);
            if (visual != null)
            {
                if (shown) visual.StartRendering(); else visual.StopRendering();
            }
        }

        #endregion

        #region Update reflection and image brush

        /// <summary>
        /// Builds one nested Grid per effect, because an element carries only one Effect. With
        /// effects E1 and E2, the chain is panel &gt; Grid(E1) &gt; Grid(E2) &gt; innermost Grid,
        /// and the innermost Grid holds the mirrored image or content.
        /// </summary>
        void UpdateEffects()
        {
            if (_elementReflection == null)
            {
                return;
            }

            // Discards the previous chain so that effects are never stacked twice.
            _elementReflection.Children.Clear();

            _elementReflection.Effect = null;
            _elementReflection.Background = this.ReflectionBackground;

            _elementReflection.Children.Add(new Grid());
            // The grid that was just added is the only child, so First() returns it.
            var child = _elementReflection.Children.First() as Panel;

            foreach (var effect in ReflectionEffects)
            {
                child.Effect = effect;
                child.Children.Add(new Grid());

                child = child.Children.First() as Panel;
            }

            // With no template, the innermost grid is painted with the captured bitmap. With a
            // template, a second templated copy of the content is shown instead, and UpdateContent
            // clears the brush's image source.
            if (ContentTemplate == null)
            {
                child.Background = _reflectionBrush;
            }
            else
            {
                var presenter = new ContentControl();
                presenter.SetBinding(ContentControl.ContentProperty, new Binding("Content") { Source = this });
                presenter.SetBinding(ContentControl.ContentTemplateProperty, new Binding("ContentTemplate") { Source = this });

                child.Children.Add(presenter);
            }
        }

        /// <summary>
        /// Receives the bitmaps written by the attached C1VisualImageSource; it is created once in
        /// the constructor and reused across content changes.
        /// </summary>
        ImageBrush _reflectionBrush;

        void UpdateContent()
        {
            ContentPresenter presenter = _contentPresenter;
            // Takes the presenter's first visual child, or null when it has none or when that
            // child is not a FrameworkElement.
            FrameworkElement content = (VisualTreeHelper.GetChildrenCount(presenter) == 0) ? null : VisualTreeHelper.GetChild(presenter, 0) as FrameworkElement;

            // Only a new non-null element is handled; if the presenter empties, _content keeps the
            // previous element.
            if (_content != content && content != null)
            {
                _content = content;

                OnContentProjectionChanged(null);

                if (ContentTemplate == null)
                {
                    // Each new content gets its own image source; the Source change callback stops
                    // the previous one and starts the new one rendering.
                    C1VisualImageSource.SetSource(_reflectionBrush, new C1VisualImageSource { Element = _content, AutoUpdate = this.AutoUpdate });
                }
                else
                {
                    _reflectionBrush.ClearValue(C1VisualImageSource.SourceProperty);
                }

                // Setting this binding runs the InternalContentProjection callback, which calls
                // UpdateProjection for the new content.
                this.SetBinding(InternalContentProjection, new Binding("Projection") { Source = _content });
            }
        }
        #endregion

        #region Update Projection

        void UpdateProjection()
        {
            Projection old = _contentProjection;
            _contentProjection = (_content != null) ? _content.Projection : null;

            if (_contentProjection == null)
            {
                _contentProjection = new PlaneProjection();
            }

            // Bindings are rebuilt only when the projection object itself changed. Names the type
            // lacks are skipped: a PlaneProjection gets the rotation and offset bindings but not
            // ProjectionMatrix.
            if (_contentProjection != old)
            {
                foreach (KeyValuePair<string, DependencyProperty> projectionProperty in ProjectionProperties)
                {
                    if (_contentProjection.GetType().GetProperty(projectionProperty.Key) != null)
                    {
                        this.SetBinding(projectionProperty.Value, new Binding(projectionProperty.Key) { Source = _contentProjection });
                    }
                }
            }

            // Runs even when the projection object is unchanged, because a property value on it
            // may have changed.
            this.UpdateReflection();
        }

        void UpdateReflection()
        {
            // A zero size would make normalizedScale divide by zero, so nothing is computed until
            // the presenter has been measured.
            if (_contentPresenter == null || _contentPresenter.ActualWidth == 0 || _contentPresenter.ActualHeight == 0)
            {
                return;
            }

            double width = _contentPresenter.ActualWidth;
            double height = _contentPresenter.ActualHeight;
            // Normalizes so that the content width is 1. For example, at 200×100 the scale is
            // 0.005 and the reflection plane becomes 100 × 0.005 = 0.5.
            double normalizedScale = 1.0 / width;
            double reflectionPlane = height;

            _elementReflection.Width = width;
            _elementReflection.Height = height;

            Matrix3D elementMatrix = Matrix3D.Identity;

            if (_contentProjection is PlaneProjection)
            {
                PlaneProjection p = _contentProjection as PlaneProjection;
                // Folds the centre of rotation into the offsets and zeroes it, negates RotationX
                // and RotationZ, and adds 180° to RotationX to turn the copy over. For a 200×100
                // content with all centres 0.5, RotationX 30 and zero offsets: GlobalOffsetX 100,
                // GlobalOffsetY 200 − 0 − 50 = 150, RotationX 150, LocalOffsetX −100, LocalOffsetY
                // −50.
                PlaneProjection p2 = new PlaneProjection()
                {
                    GlobalOffsetX = p.GlobalOffsetX + (p.CenterOfRotationX * width),
                    GlobalOffsetY = (2 * height) - p.GlobalOffsetY - (p.CenterOfRotationY * height),
                    GlobalOffsetZ = p.GlobalOffsetZ + p.CenterOfRotationZ,

                    RotationX = -p.RotationX + 180.0,
                    RotationY = p.RotationY,
                    RotationZ = -p.RotationZ,

                    LocalOffsetX = p.LocalOffsetX - (p.CenterOfRotationX * width),
                    LocalOffsetY = p.LocalOffsetY - (p.CenterOfRotationY * height),
                    LocalOffsetZ = -p.LocalOffsetZ + p.CenterOfRotationZ,

                    CenterOfRotationX = 0,
                    CenterOfRotationY = 0,
                    CenterOfRotationZ = 0
                };

                _elementReflection.Projection = p2;
                // The matrix MatrixUtil builds from the mirrored projection at this size is what
                // the effects receive.
                elementMatrix = MatrixUtil.ProjectionMatrix(p2, new Size(width, height));
            }
            else if (_contentProjection is Matrix3DProjection)
            {
                Matrix3DProjection matrixProj = _contentProjection as Matrix3DProjection;
                // Translate by −height, scale Y by −1, then translate by +height. As composed, y
                // becomes 2·height − y, so y = 0 maps to 2·height and y = height stays at height,
                // placing the mirror directly below the content.
                Matrix3D yFlipMatrix = MatrixUtil.Translation(0, -height, 0) * MatrixUtil.Scale(1, -1, 1) * MatrixUtil.Translation(0, height, 0);
                // The flip is applied to the projection's attached ModelMatrix, which is identity
                // unless it was set on that projection.
                elementMatrix = yFlipMatrix * (Matrix3D)matrixProj.GetValue(ModelMatrixProperty);
                _elementReflection.Projection = new Matrix3DProjection { ProjectionMatrix = yFlipMatrix * matrixProj.ProjectionMatrix };
            }

            // Scales the unit element up to pixels, applies the mirror matrix, then divides every
            // axis by the width, so the effects work in units where width = 1.
            elementMatrix = MatrixUtil.Scale(width, height, 1) * elementMatrix * MatrixUtil.Scale(normalizedScale, normalizedScale, normalizedScale);

            // Only effects of type ReflectionEffect receive geometry; any other effect is applied
            // through the nesting alone.
            foreach (ReflectionEffect reflectionEffect in ReflectionEffects.OfType<ReflectionEffect>())
            {
                reflectionEffect.Matrix = elementMatrix;
                reflectionEffect.ReflectionPlane = reflectionPlane * normalizedScale;
                // For 200×100 the eye is at (0.94, 100 × 0.005 × 0.5 = 0.25).
                reflectionEffect.Eye = new Point(_normalizedEyeDistance, height * normalizedScale * 0.5);
            }
        }
        #endregion
    }
    #endregion

    #region C1VisualImageSource

    /// <summary>
    /// Captures the rendering of UIElement An updates on element layout.
    /// </summary>
    public class C1VisualImageSource : FrameworkElement
    {
        #region Private Fields

        /// <summary>
        /// The brush this source writes into; OnSourceChanged sets it and clears it when the source
        /// is replaced.
        /// </summary>
        private ImageBrush _target;
        /// <summary>
        /// Starts true so that the first rendered frame after attaching produces a bitmap.
        /// </summary>
        private bool _dirty = true;

        #endregion //  Private Fields

        #region Object Model

        #region Element Property

        /// <summary>
        /// UIElement to use as image source.
        /// </summary>
        public static readonly DependencyProperty ElementProperty =
          DependencyProperty.Register("Element", typeof(FrameworkElement), typeof(C1VisualImageSource),
                                      new PropertyMetadata(OnElementPropertyChanged));

        /// <summary>
        /// Gets or Sets an UIElement to use as image source
        /// </summary>
        public FrameworkElement Element
        {
            get
            {
                return (FrameworkElement)GetValue(ElementProperty);
            }
            set
            {
                SetValue(ElementProperty, value);
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
        private static void OnElementPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The change is passed on so that the LayoutUpdated subscription moves from the old
            // element to the new one.
            var visual = d as C1VisualImageSource;
            var oldValue = (FrameworkElement)e.OldValue;
            visual.OnElementChanged(oldValue);
        }

        #endregion //  Element Property

        #region AutoUpdate Property

        /// <summary>
        /// Flag that determines if reflection updates on element layout update.
        /// </summary>
        public static readonly DependencyProperty AutoUpdateProperty = DependencyProperty.Register(
          "AutoUpdate",
          typeof(bool),
          typeof(C1VisualImageSource),
          new PropertyMetadata(true, OnAutoUpdatePropertyChanged));

        /// <summary>
        /// Gets or sets a flag that determines if reflection updates on element layout update.
        /// </summary>
        public bool AutoUpdate
        {
            get { return (bool)GetValue(AutoUpdateProperty); }
            set { SetValue(AutoUpdateProperty, value); }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
        static void OnAutoUpdatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var visual = d as C1VisualImageSource;
            var oldValue = (bool)e.OldValue;
            visual.OnAutoUpdateChanged(oldValue);
        }

        #endregion //  AutoUpdate Property

        #region Source Attached Property

        /// <summary>
        /// An attached property to ImageBrush to use ReflectionSource as a reflection source.
        /// </summary>
        public static readonly DependencyProperty SourceProperty = DependencyProperty.RegisterAttached(
          "Source",
          typeof(C1VisualImageSource),
          typeof(C1VisualImageSource),
          new PropertyMetadata(OnSourcePropertyChanged));

        /// <summary>
        /// An attached property to ImageBrush to use ReflectionSource as a reflection source.
        /// </summary>
        public static C1VisualImageSource GetSource(DependencyObject element)
        {
            // C1Reflector always passes its own brush, which the constructor creates, so this
            // check does not fire for it.
            if (element == null) throw new ArgumentNullException("element");
            return (C1VisualImageSource)element.GetValue(SourceProperty);
        }

        /// <summary>
        /// An attached property to ImageBrush to use ReflectionSource as a reflection source.
        /// </summary>
        public static void SetSource(DependencyObject element, C1VisualImageSource value)
        {
            if (element == null) throw new ArgumentNullException("element");
            element.SetValue(SourceProperty, value);
        }

        static void OnSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OnSourceChanged(d, (C1VisualImageSource)e.OldValue);
        }

        #endregion //  Source Attached Property

        /// <summary>
        /// Force element rendering.
        /// </summary>
        public void Update()
        {
            // Captures at once instead of waiting for the next frame; it still needs a target
            // brush and an element.
            _dirty = true;
            OnRendering(null, null);
        }

        #endregion //  Object Model

        #region Worker

        #region Helpers

        /// <summary>
        /// Stops the old source and detaches it from the brush before checking the target, so a
        /// non-ImageBrush target throws after the old source has already stopped.
        /// </summary>
        private static void OnSourceChanged(DependencyObject sender, C1VisualImageSource oldValue)
        {
            if (oldValue != null)
            {
                oldValue.StopRendering();
                oldValue._target = null;
            }

            var brush = sender as ImageBrush;

            if (brush == null)
            {
                throw new ArgumentException("C1VisualImageSource.Source attached property should only be set in an ImageBrush");
            }

            // Only the old value is passed in, so the new one is read back from the brush.
            var visual = brush.GetValue(SourceProperty) as C1VisualImageSource;

            if (visual != null)
            {
                visual._target = brush;
                visual.StartRendering();
            }
        }

        private void OnElementChanged(FrameworkElement old)
        {
            if (old != null)
            {
                // A new delegate for the same instance and method compares equal, so this removes
                // the earlier subscription.
                old.LayoutUpdated -= new EventHandler(this.ElementLayoutUpdated);
            }
            if (this.Element != null)
            {
                this.Element.LayoutUpdated += new EventHandler(this.ElementLayoutUpdated);
            }
        }

        /// <summary>
        /// Turning AutoUpdate on resumes the frame handler and captures at once; turning it off
        /// stops captures until it is re-enabled or Update is called.
        /// </summary>
        private void OnAutoUpdateChanged(bool old)
        {
            if (AutoUpdate)
            {
                StartRendering();
                Update();
            }
            else
            {
                StopRendering();
            }
        }

        private void ElementLayoutUpdated(object sender, EventArgs e)
        {
            // The flag is only set when AutoUpdate is on; with AutoUpdate off, a layout change
            // clears any pending capture.
            _dirty = this.AutoUpdate;
        }

        internal void StartRendering()
        {
            // Removing first ensures that repeated starts from Loaded, OnSourceChanged and
            // AutoUpdate leave a single subscription.
            CompositionTarget.Rendering -= new EventHandler(OnRendering);
            CompositionTarget.Rendering += new EventHandler(OnRendering);
        }

        internal void StopRendering()
        {
            CompositionTarget.Rendering -= new EventHandler(OnRendering);
        }

        /// <summary>
        /// Updates reflection source if it has been invalidated
        /// </summary>
        private void OnRendering(object sender, EventArgs args)
        {
            // Nothing is rendered until there is a dirty flag, a target brush and an element.
            if (_dirty && _target != null && this.Element != null)
            {
                try
                {
                    // Each capture renders the element with no transform into a new bitmap and
                    // replaces the brush's image.
                    _target.ImageSource = new WriteableBitmap(this.Element, null);
                    _dirty = false;
                }
                catch (ArgumentException) { }
            }
        }

        #endregion Helpers

        #endregion //  Worker
    }

    #endregion // ReflectionSource
}
