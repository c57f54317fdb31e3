using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using C1.Silverlight.Extended.Primitives;

namespace C1.Silverlight.Extended
{
    /// <summary>
    /// Represents a square side of a cube.
    /// </summary>
    public enum CubeFace
    {
        /// <summary>
        /// Shows the front side of the cube.
        /// </summary>
        Front,
        /// <summary>
        /// Shows the back side of the cube.
        /// </summary>
        Back,
        /// <summary>
        /// Shows the left side of the cube.
        /// </summary>
        Left,
        /// <summary>
        /// Shows the right side of the cube.
        /// </summary>
        Right,
        /// <summary>
        /// Shows the top side of the cube.
        /// </summary>
        Top,
        /// <summary>
        /// Shows the bottom side of the cube.
        /// </summary>
        Bottom
    }

    /// <summary>
    /// Represents a cube control.
    /// </summary>
    [TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Disabled", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "MouseOver", GroupName = "CommonStates")]
    [TemplatePart(Name = "Drag", Type = typeof(FrameworkElement))]
    public class C1Cube : ItemsControl
    {
        private C1CubePanel _itemsHost;
        /// <summary>
        /// Target angles per face, in the X, Y, Z order that RotateTo takes. Y is always 0. The
        /// side faces turn about Z in steps of 90 degrees, and top and bottom turn about X.
        /// </summary>
        private static readonly Dictionary<CubeFace, double[]> _faceRotation = new Dictionary<CubeFace, double[]>
        {
            {
                CubeFace.Front, new double[]
                {
                    0, 0, 0
                }
            },
            {
                CubeFace.Back, new double[]
                {
                    0, 0, 180
                }
            },
            {
                CubeFace.Left, new double[]
                {
                    0, 0, 270
                }
            },
            {
                CubeFace.Right, new double[]
                {
                    0, 0, 90
                }
            },
            {
                CubeFace.Top, new double[]
                {
                    90, 0, 0
                }
            },
            {
                CubeFace.Bottom, new double[]
                {
                    270, 0, 0
                }
            }
        };
        #region Properties.Animation
        /// <summary>
        /// Replaced by every RotateTo call. The FaceTime callback always invokes the latest one, so
        /// a storyboard still running from an earlier call drives the newest target values.
        /// </summary>
        private Action<double> OnFaceTimePropertyChanged;

        /// <summary>
        /// Registered under the name "FaceTime" because that is the path the storyboard in RotateTo
        /// animates.
        /// </summary>
        private static readonly DependencyProperty ChangeFaceTimeProperty = DependencyProperty.Register("FaceTime",
            typeof(double),
            typeof(C1Cube),
            new PropertyMetadata(delegate(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
                (d as C1Cube).OnFaceTimePropertyChanged((double)e.NewValue);
            }));

        /// <summary>
        /// Maps each item to its prepared container. It is filled in
        /// PrepareContainerForItemOverride and emptied in ClearContainerForItemOverride, so
        /// ShowItem can find the face an item sits on.
        /// </summary>
        private Dictionary<object, DependencyObject> _itemElements = new Dictionary<object, DependencyObject>();
        #endregion

        #region Properties.Delay Animation
        /// <summary>
        /// Item passed to ShowItem before its container existed. Only the latest request is kept.
        /// ShowFace clears it, so an explicit face request wins over a pending item.
        /// </summary>
        private object _delayShowItem = null;
        #endregion

        #region Properties.Internal
        internal const string DragElementName = "Drag";
        internal bool _isLoaded;
        internal FrameworkElement _elementDrag;
        #endregion

        #region Properties.RotationX
        /// <summary>
        /// Identifies the RotationX dependency property.
        /// </summary>
        public static readonly DependencyProperty RotationXProperty = DependencyProperty.Register("RotationX", 
            typeof(double), 
            typeof(C1Cube), 
            new PropertyMetadata(OnRotationXPropertyChanged));

        /// <summary>
        /// Gets or sets a visual rotation about the X axis.
        /// </summary>
        /// <value>A double indicating the visual rotation about the X axis (in degrees).</value>
        public double RotationX
        {
            get { return (double)GetValue(RotationXProperty); }
            set { SetValue(RotationXProperty, value); }
        }

        private EventHandler<PropertyChangedEventArgs<double>> _rotationXChanged;
        /// <summary>
        /// Occurs when the RotationX property changes.
        /// </summary>
		public event EventHandler<PropertyChangedEventArgs<double>> RotationXChanged
        {
            add { _rotationXChanged += value; }
            remove { _rotationXChanged -= value; }
        }

        private bool _throwRotationXChanged = true;
        /// <summary>
        /// Performs logic when the RotationX property changes.
        /// </summary>
        /// <param name="d">DependencyObject</param>
        /// <param name="e">DependencyPropertyChangedEventArgs</param>
		[SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
        private static void OnRotationXPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback only fires for instances of C1Cube, the type the property is registered
            // on.
            var sender = d as C1Cube;
            var oldValue = (double)e.OldValue;
            var newValue = (double)e.NewValue;
            
			// The panel and the drag area are updated before handlers are told, so handlers see
			// the panel already turned.
			sender.OnRotationXChanged(oldValue);
            
			if ((sender._rotationXChanged != null) && sender._throwRotationXChanged)
            {
                sender._rotationXChanged(sender, new PropertyChangedEventArgs<double>
                {
                    OldValue = (double)e.OldValue,
                    NewValue = (double)e.NewValue
                });
            }
        }
        #endregion

        #region Properties.RotationY
        /// <summary>
        /// Identifies the RotationY dependency property.
        /// </summary>
        public static readonly DependencyProperty RotationYProperty = DependencyProperty.Register("RotationY", 
            typeof(double), 
            typeof(C1Cube), 
            new PropertyMetadata(OnRotationYPropertyChanged));

        /// <summary>
        /// Gets or sets a visual rotation about the Y axis.
        /// </summary>
        /// <value>A double indicating the visual rotation about the Y axis (in degrees).</value>
        public double RotationY
        {
            get { return (double)GetValue(RotationYProperty); }
            set { SetValue(RotationYProperty, value); }
        }

        private EventHandler<PropertyChangedEventArgs<double>> _rotationYChanged;
        /// <summary>
        /// Occurs when the RotationY property changes.
        /// </summary>
		public event EventHandler<PropertyChangedEventArgs<double>> RotationYChanged
        {
            add { _rotationYChanged += value; }
            remove { _rotationYChanged -= value; }
        }

        private bool _throwRotationYChanged = true;
        /// <summary>
        /// Performs logic when the RotationY property changes.
        /// </summary>
        /// <param name="d">DependencyObject</param>
        /// <param name="e">DependencyPropertyChangedEventArgs</param>
		[SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
        private static void OnRotationYPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sender = d as C1Cube;
            var oldValue = (double)e.OldValue;
            var newValue = (double)e.NewValue;
            
			sender.OnRotationYChanged(oldValue);
            
			if ((sender._rotationYChanged != null) && sender._throwRotationYChanged)
            {
                sender._rotationYChanged(sender, new PropertyChangedEventArgs<double>
                {
                    OldValue = (double)e.OldValue,
                    NewValue = (double)e.NewValue
                });
            }
        }
        #endregion

        #region Properties.RotationZ
        /// <summary>
        /// Identifies the RotationZ dependency property.
        /// </summary>
        public static readonly DependencyProperty RotationZProperty = DependencyProperty.Register("RotationZ", 
            typeof(double), 
            typeof(C1Cube), 
            new PropertyMetadata(OnRotationZPropertyChanged));

        /// <summary>
        /// Gets or sets a visual rotation about the Z axis.
        /// </summary>
        /// <value>A double indicating the visual rotation about the Z axis (in degrees).</value>
        public double RotationZ
        {
            get { return (double)GetValue(RotationZProperty); }
            set { SetValue(RotationZProperty, value); }
        }

        private EventHandler<PropertyChangedEventArgs<double>> _rotationZChanged;
        /// <summary>
        /// Occurs when the RotationZ property changes.
        /// </summary>
		public event EventHandler<PropertyChangedEventArgs<double>> RotationZChanged
        {
            add { _rotationZChanged += value; }
            remove { _rotationZChanged -= value; }
        }

        private bool _throwRotationZChanged = true;
        /// <summary>
        /// Performs logic when the RotationZ property changes.
        /// </summary>
        /// <param name="d">DependencyObject</param>
        /// <param name="e">DependencyPropertyChangedEventArgs</param>
		[SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
        private static void OnRotationZPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sender = d as C1Cube;
            var oldValue = (double)e.OldValue;
            var newValue = (double)e.NewValue;
            
			sender.OnRotationZChanged(oldValue);
            
			if ((sender._rotationZChanged != null) && sender._throwRotationZChanged)
            {
                sender._rotationZChanged(sender, new PropertyChangedEventArgs<double>
                {
                    OldValue = (double)e.OldValue,
                    NewValue = (double)e.NewValue
                });
            }
        }
        #endregion

        #region Properties.ShowFaceDelay
        /// <summary>
        /// Identifies the ShowFaceDelay dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowFaceDelayProperty = DependencyProperty.Register("ShowFaceDelay", 
            typeof(double), 
            typeof(C1Cube),
            new PropertyMetadata(0.5));

        /// <summary>
        /// Gets or sets how long the rotation takes.
        /// </summary>
        /// <value>A double indicating how long the rotation takes.</value>
        public double ShowFaceDelay
        {
            get { return (double)GetValue(ShowFaceDelayProperty); }
            set { SetValue(ShowFaceDelayProperty, value); }
        }
        #endregion

        #region Properties.IsDraggable
        /// <summary>
        /// Identifies the IsDraggable dependency property.
        /// </summary>
        public static readonly DependencyProperty IsDraggableProperty = DependencyProperty.Register("IsDraggable", 
            typeof(bool), 
            typeof(C1Cube), 
            null);

        /// <summary>
        /// Gets or sets a value indicating whether the cube can be rotated using drag gesture.
        /// </summary>
        /// <value>A bool indicating whether the cube can be rotated using drag gesture.</value>
        public bool IsDraggable
        {
            get { return (bool)GetValue(IsDraggableProperty); }
            set { SetValue(IsDraggableProperty, value); }
        }
        #endregion

        #region Properties.IsMouseOver
        /// <summary>
        /// Identifies the IsMouseOver dependency property.
        /// </summary>
        public static readonly DependencyProperty IsMouseOverProperty = DependencyProperty.Register("IsMouseOver", 
            typeof(bool), 
            typeof(C1Cube), 
            new PropertyMetadata(OnIsMouseOverPropertyChanged));

        /// <summary>
        /// Gets a value indicating whether the mouse is over the C1Cube control.
        /// </summary>
        /// <value>A bool indicating whether the mouse is over the C1Cube control.</value>
        public bool IsMouseOver
        {
            get { return (bool)GetValue(IsMouseOverProperty); }
            internal set { SetValue(IsMouseOverProperty, value); }
        }

        private EventHandler<PropertyChangedEventArgs<bool>> _isMouseOverChanged;
        /// <summary>
        /// Occurs when the IsMouseOver property changes.
        /// </summary>
		public event EventHandler<PropertyChangedEventArgs<bool>> IsMouseOverChanged
        {
            add { _isMouseOverChanged += value; }
            remove { _isMouseOverChanged -= value; }
        }

        private bool _throwIsMouseOverChanged = true;
        /// <summary>
        /// Performs logic when the IsMouseOver property changes.
        /// </summary>
        /// <param name="d">DependencyObject</param>
        /// <param name="e">DependencyPropertyChangedEventArgs</param>
		[SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
        private static void OnIsMouseOverPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sender = d as C1Cube;

			if ((sender._isMouseOverChanged != null) && sender._throwIsMouseOverChanged)
            {
                sender._isMouseOverChanged(sender, new PropertyChangedEventArgs<bool>
                {
                    OldValue = (bool)e.OldValue,
                    NewValue = (bool)e.NewValue
                });
            }

            // The visual state is refreshed on every change, after the event is raised.
            sender.ChangeVisualStateCommon(true);
        }
        #endregion

        #region Properties.Face
        /// <summary>
        /// Identifies the Face attached property.
        /// </summary>
        public static readonly DependencyProperty FaceProperty = DependencyProperty.RegisterAttached("Face",
            typeof(CubeFace),
            typeof(C1Cube),
            new PropertyMetadata(OnFacePropertyChanged));

        /// <summary>
        /// Gets the face of the cube on which the element is shown.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The face of the cube.</returns>
        public static CubeFace GetFace(DependencyObject element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            return (CubeFace)element.GetValue(FaceProperty);
        }

        /// <summary>
        /// Sets the face of the cube on which the element is shown.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="value">The face of the cube.</param>
        public static void SetFace(DependencyObject element, CubeFace value)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            element.SetValue(FaceProperty, value);
        }
        #endregion Properties

        #region Methods.Logic
        private void SetCustomDefaultValues()
        { }

        private void InitializeDragPart()
        {
            // Vertical drag turns the cube about X, and horizontal drag turns it about Z with the
            // sign flipped. Each unit of delta becomes one degree, since Rotate takes degrees.
            new C1MouseHelper(_elementDrag).MouseDragMove += (s, e) => Rotate(e.DeltaY, 0, -e.DeltaX);

            FixDragSize();
        }

        /// <summary>
        /// Rotates the cube.
        /// </summary>
        /// <param name="rotationX">A visual rotation about the X axis (in degrees).</param>
        /// <param name="rotationY">A visual rotation about the Y axis (in degrees).</param>
        /// <param name="rotationZ">A visual rotation about the Z axis (in degrees).</param>
        public void Rotate(double rotationX, double rotationY, double rotationZ)
        {
            // Until a container has found its panel there is nothing to rotate, so the call is
            // ignored.
            if (_itemsHost != null)
            {
                _itemsHost.Rotate(rotationX, rotationY, rotationZ);
                // The panel accumulates the deltas. Copying its totals back keeps the properties
                // in step, and each copy pushes the same value back to the panel through
                // OnRotationXChanged and its siblings.
                RotationX = _itemsHost.RotationX;
                RotationY = _itemsHost.RotationY;
                RotationZ = _itemsHost.RotationZ;
            }
        }

        /// <summary>
        /// Shows the face of the cube.
        /// </summary>
        /// <param name="face">The face of the cube to show.</param>
        public void ShowFace(CubeFace face)
        {
            // A CubeFace value cast from an integer outside the defined faces has no entry, and
            // the indexer throws KeyNotFoundException.
            var rotation = _faceRotation[face];
            // Drops any pending ShowItem request, so it cannot later override this face when its
            // container is prepared.
            _delayShowItem = null;
            RotateTo(rotation[0], rotation[1], rotation[2], ShowFaceDelay);
        }

        /// <summary>
        /// Gradually rotates the cube.
        /// </summary>
        /// <param name="rotationX">A visual rotation about the X axis (in degrees).</param>
        /// <param name="rotationY">A visual rotation about the Y axis (in degrees).</param>
        /// <param name="rotationZ">A visual rotation about the Z axis (in degrees).</param>
        /// <param name="delay">How long the rotation takes (in seconds).</param>
        public void RotateTo(double rotationX, double rotationY, double rotationZ, double delay)
        {
			// The % operator keeps the sign of the left operand, so -90 % 360 is -90 and 720 % 360
			// is 0. Start and end angles can therefore be negative.
			double startx = RotationX % 360;
		    double starty = RotationY % 360;
		    double startz = RotationZ % 360;

		    double endx = rotationX % 360;
		    double endy = rotationY % 360;
		    double endz = rotationZ % 360;

			// Angles that are equal after reducing modulo 360 need no animation. A RotationX of
			// 360 with a target of 0 returns at once and leaves the previous FaceTime delegate in
			// place.
			if (startx == endx && starty == endy && startz == endz)
				return;

			// Only the start is ever moved, and only down by 360, when that gives a shorter path.
			// For a start of 350 and an end of 10, |10 - 350| = 340 is more than |10 - (-10)| =
			// 20. The animation then runs from -10 to 10 instead of sweeping 340 degrees.
			if (Math.Abs(endx - startx) > Math.Abs(endx - (startx - 360)))
				startx -= 360;

			if (Math.Abs(endy - starty) > Math.Abs(endy - (starty - 360)))
				starty -= 360;

			if (Math.Abs(endz - startz) > Math.Abs(endz - (startz - 360)))
				startz -= 360;

			// Linear blend driven by FaceTime going from 0 to 1. With a start of -10 and an end of
			// 10, t = 0.5 gives 0. Each axis is written separately, so every tick can raise up to
			// three rotation change events.
			OnFaceTimePropertyChanged = delegate(double t)
            {
                RotationX = endx * t + startx * (1 - t);
                RotationY = endy * t + starty * (1 - t);
                RotationZ = endz * t + startz * (1 - t);
            };

            // A zero delay jumps straight to the end values (t = 1) and starts no
            // storyboard.
            if (delay == 0)
            {
                OnFaceTimePropertyChanged(1);
                return;
            }

            // The animation targets this control itself. FaceTime has no other writer in this
            // class, so its change callback fires only from here.
            Storyboard storyboard = new Storyboard();
            storyboard.Children.Add(new DoubleAnimation
            {
                From = 0,
                To = 1,
                Duration = new Duration(TimeSpan.FromSeconds(delay)),
            });

            Storyboard.SetTarget(storyboard, this);
            Storyboard.SetTargetProperty(storyboard, new PropertyPath("FaceTime"));
            storyboard.Begin();
        }

        /// <summary>
        /// Show an item from the Items collection.
        /// </summary>
        /// <param name="item">An object from the Items collection to show.</param>
        public void ShowItem(object item)
        {
            // Items not in the collection throw. Items without a container yet are remembered and
            // shown once prepared.
            if (!Items.Contains(item))
            {
                throw new InvalidOperationException("The item parameter must be in the Items collection");
            }

            DependencyObject container;
            if (_itemElements.TryGetValue(item, out container))
            {
                ShowFace(GetFace(container));
                return;
            }

            _delayShowItem = item;
        }

        private void OnRotationXChanged(double oldValue)
        {
            if (_itemsHost != null)
            {
                _itemsHost.RotationX = RotationX;
            }

            FixDragSize();
        }

        private void OnRotationYChanged(double oldValue)
        {
            if (_itemsHost != null)
            {
                _itemsHost.RotationY = RotationY;
            }
            
            FixDragSize();
        }

        private void OnRotationZChanged(double oldValue)
        {
            if (_itemsHost != null)
            {
                _itemsHost.RotationZ = RotationZ;
            }
            
            FixDragSize();
        }

        /// <summary>
        /// Prepares the item for display.
        /// </summary>
        /// <param name="element">The container item to show.</param>
        /// <param name="item">The item data to show.</param>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            _itemElements[item] = element;
            // Reference comparison. A ShowItem call that came before this item's container existed
            // is honoured as soon as the container is prepared.
            if (_delayShowItem == item)
            {
                ShowFace(GetFace(element));
            }

            if (_itemsHost != null)
            {
                return;
            }

            var elementFE = element as FrameworkElement;
            if (elementFE != null)
            {
                // The panel is taken from the first container whose visual parent is a
                // C1CubePanel. Until one is found, each new container tries again. Afterwards the
                // return above skips this search.
                _itemsHost = VisualTreeHelper.GetParent(elementFE) as C1CubePanel;
                if (_itemsHost != null)
                {
                    // Rotation set before the panel existed only reached the dependency
                    // properties, so it is copied over now.
                    _itemsHost.RotationX = RotationX;
                    _itemsHost.RotationY = RotationY;
                    _itemsHost.RotationZ = RotationZ;
                    FixDragSize();
                    // Subscribed once, because this block runs only while _itemsHost is still
                    // null.
                    _itemsHost.SizeChanged += (s, e) => FixDragSize();
                }
            }
        }

        /// <summary>
        /// Undoes the effects of <see cref="M:System.Windows.Controls.ItemsControl.PrepareContainerForItemOverride(System.Windows.DependencyObject,System.Object)"/> for the specified item.
        /// </summary>
        /// <param name="element">The container element for the item.</param>
        /// <param name="item">The item.</param>
        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            base.ClearContainerForItemOverride(element, item);
            _itemElements.Remove(item);
        }

        private static void OnFacePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        { }

        #endregion Methods

        #region Methods.Layout
        /// <summary>
        /// Sizes and places the drag element over the panel's current bounds, in this control's
        /// coordinates. The bounds depend on the rotation, so this runs after each rotation change
        /// and each panel size change.
        /// </summary>
        private void FixDragSize()
        {
            if (_itemsHost == null || _elementDrag == null)
            {
                return;
            }

            var bounds = _itemsHost.GetBounds();

            var point = _itemsHost.C1TransformToVisual(this).Transform(new Point(bounds.X, bounds.Y));
            _elementDrag.RenderTransform = new TransformGroup
            {
                Children = 
                {
                    new ScaleTransform 
                    {
                        // Bounds 200 wide over a drag element 100 wide give a ScaleX of 2. While
                        // ActualWidth or ActualHeight is still 0, the double division yields
                        // Infinity or NaN rather than throwing.
                        ScaleX = bounds.Width / _elementDrag.ActualWidth,
                        ScaleY = bounds.Height / _elementDrag.ActualHeight,
                    },
                    new TranslateTransform
                    {
                        X = point.X,
                        Y = point.Y,
                    }
                }
            };
        }
        #endregion Methods

        #region Methods.VisualState
        [SuppressMessage("Microsoft.Performance", "CA1820:TestForEmptyStringsUsingStringLength")]
        protected void ChangeVisualStateCommon(bool useTransitions)
        {
            // The three conditions are exclusive, so exactly one state is chosen, and Disabled
            // takes precedence over MouseOver.
            if (IsEnabled && !IsMouseOver) // Normal
            {
                VisualStateHelper.GoToState(this, "Normal", useTransitions);
            }
            if (!IsEnabled) // Disabled
            {
                VisualStateHelper.GoToState(this, "Disabled", useTransitions);
            }
            if (IsEnabled && IsMouseOver) //MouseOver
            {
                VisualStateHelper.GoToState(this, "MouseOver", useTransitions);
            }
        }
        #endregion Methods

        #region Methods.Declaration

        private void C1Control_MouseLeave(object sender, MouseEventArgs e)
        {
            // IsMouseOver is only ever set from these enter and leave handlers.
            this.IsMouseOver = false;
        }

        private void C1Control_MouseEnter(object sender, MouseEventArgs e)
        {
            this.IsMouseOver = true;
        }
        #endregion Methods

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="C1Cube"/> control.
        /// </summary>
        public C1Cube()
        {
            // Lets the default style for C1Cube, and with it the template, be found.
            DefaultStyleKey = typeof(C1Cube);
			IsEnabledChanged += new DependencyPropertyChangedEventHandler(delegate(object s, DependencyPropertyChangedEventArgs a)
			{
                ChangeVisualStateCommon(true);
			});
            MouseEnter += new MouseEventHandler(this.C1Control_MouseEnter);
            MouseLeave += new MouseEventHandler(this.C1Control_MouseLeave);
            SetCustomDefaultValues();
        }

        #endregion Constructor

        #region OnApplyTemplate

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application 
        /// code or internal processes (such as a rebuilding layout pass) call 
        /// <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. 
        /// In simplest terms, this means the method is called just before 
        /// a UI element displays in an application. For more information, 
        /// see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            string errors = String.Empty;

            base.OnApplyTemplate();

            // Set before the parts are fetched, even if the template later fails.
            _isLoaded = true;

            // get parts from template 
            _elementDrag = GetTemplateChild<FrameworkElement>(DragElementName, false, ref errors);

            // The Drag part is fetched with required set to false. Without it, dragging is simply
            // not wired up.
            if (_elementDrag != null)
                InitializeDragPart();

            // Template errors throw only outside the designer. In design mode they are ignored and
            // the visual state is not set.
            if (!String.IsNullOrEmpty(errors))
            {
                if (!DesignerProperties.GetIsInDesignMode(this))
                    throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture, "Template cannot be applied to {0}.\nDetails: {1}", GetType().Name, errors));
            }
            else
            {
                ChangeVisualStateCommon(true);
            }
        }

        /// <summary>
        /// If using custom control authoring conventions, returns the templated 
        /// child element with the specified name and type, if present in the 
        /// visual tree after the control's <see 
        /// cref="M:System.Windows.Controls.Control.ApplyTemplate"/> implementation 
        /// is called.
        /// </summary>
        private T GetTemplateChild<T>(string childName, bool required, ref string errors) where T : class
        {
            // Returns null when the part is absent or is not a T.
            DependencyObject child = GetTemplateChild(childName);

            ApplyTemplateHelper.VerifyTemplateChild(typeof(T), "template part", childName, child, required, ref errors);

            return child as T;
        }

        /// <summary>
        /// Gets the specified resource from the specified element's Resources collection.
        /// </summary>
        /// <typeparam name="T">The expected return type for the resource.</typeparam>
        /// <param name="root">The element whose Resources collection is to be checked.</param>
        /// <param name="resourceName">The name of the resource</param>
        /// <param name="required">Whether or not the resource is required.</param>
        /// <param name="errors">The collection of error messages to report if the resource is required and is not found.</param>
        /// <returns>The resource, or null if it is not found</returns>
        private static T GetTemplateChildResource<T>(FrameworkElement root, string resourceName, bool required, ref string errors) where T : class
        {
            object resource = root.Resources[resourceName];

            ApplyTemplateHelper.VerifyTemplateChild(typeof(T), "resource", resourceName, resource, required, ref errors);

            return resource as T;
        }

        /// <summary>
        /// Gets the specified resource from the specified element's Resources collection.
        /// </summary>
        /// <param name="root">The element whose Resources collection is to be checked.</param>
        /// <param name="resourceName">The name of the resource</param>
        /// <param name="required">Whether or not the resource is required.</param>
        /// <param name="errors">The collection of error messages to report if the resource is required and is not found.</param>
        /// <returns>The resource, or null if it is not found</returns>
        private static Storyboard GetTemplateChildResource(FrameworkElement root, string resourceName, bool required, ref string errors)
        {
            return GetTemplateChildResource<Storyboard>(root, resourceName, required, ref errors);
        }

        #endregion OnApplyTemplate
    }
}
