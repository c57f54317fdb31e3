using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Runtime.CompilerServices;

namespace C1.Silverlight.Extended
{
    /// <summary>
    /// Represents a control that creates the illusion of a turning page with 
    /// drop shadows and highlights.
    /// </summary>
    [TemplatePart(Name = RootElementName, Type = typeof(Grid))]
    [TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "MouseOver", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Disabled", GroupName = "CommonStates")]
    public class C1Book : ItemsControl
    {
        #region Private Fields:
        internal const string RootElementName = "Root";
        internal bool _isLoaded;
        internal Grid _elementRoot;
        private bool _throwIsMouseOverChanged;
        private bool _dragging;
        private Point _dragLastPosition;
        private Point _dragStartPosition;
        private bool _forward;
        private TranslateTransform _ttPage;
        private TranslateTransform _ttLeftShadow;
        private TranslateTransform _ttRightShadow;
        private RotateTransform _rtPage;
        private RotateTransform _rtLeftShadow;
        private RotateTransform _rtRightShadow;
        private ScaleTransform _stLeftShadow;
        private ScaleTransform _stRightShadow;
        private TransformGroup _pageTurnTransformation;
        private TransformGroup _shadowLeftTransformation;
        private TransformGroup _shadowRightTransformation;
        private Size _pageSize;
        private Canvas _itemHost;
        private int _maxShadowWidth = 8;
        private BookZonesManager _bookZonesManager;
        private BookMovementsManager _bookMovementsManager;
        private bool _needsReload;
        private bool _avoidShowFold;
        #endregion Private Fields


        #region Shared Visual States Management
        /// <summary>
        /// Change to the correct visual state for the Control.
        /// </summary>
        /// <param name="useTransitions"> 
        /// true to use transitions when updating the visual state, false to 
        /// snap directly to the new visual state.
        /// </param>
        [SuppressMessage("Microsoft.Performance", "CA1820:TestForEmptyStringsUsingStringLength")]
        protected void ChangeVisualStateCommon(bool useTransitions)
        {
            // CommonState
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

        #endregion Shared Visual States Management


        #region Dependency Properties:



        #region Dependency Property CurrentPage


        /// <summary>
        /// Gets or sets the index of the first (leftmost) page.
        /// </summary>
        /// <value>
        /// The index of the first (leftmost) visible page in the control. 
        /// This value should be a even number (0, 2, 4, etc).
        /// </value>
        public int CurrentPage
        {
            get
            {
                return (int)GetValue(CurrentPageProperty);
            }
            set
            {
                SetValue(CurrentPageProperty, value);
            }
        }

        /// <summary>
        /// Identifies the <see cref="C1Book.CurrentPage"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CurrentPageProperty =
            DependencyProperty.Register(
                "CurrentPage",
                typeof(int),
                typeof(C1Book),
                new PropertyMetadata(OnCurrentPagePropertyChanged));
        /// <summary>
        /// Handles changes to the CurrentPage property.
        /// </summary>
        /// <param name="d">
        /// <see cref="DependencyObject"/> that fired the event.
        /// </param>
        /// <param name="e">
        /// A <see cref="DependencyPropertyChangedEventArgs"/> that contains 
        /// the event data.
        /// </param>
        [SuppressMessage(
            "Microsoft.Performance",
            "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
        private static void OnCurrentPagePropertyChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            C1Book ctl = d as C1Book;
            int oldValue = (int)e.OldValue;
            ctl.OnCurrentPageChanged(oldValue);
        }
        #endregion Dependency Property CurrentPage


        #region Dependency Property ShowInnerShadows


        /// <summary>
        /// Gets or sets whether to display or hide the shadows between the pages.
        /// </summary>
        /// <value>
        /// true to display the shadows between the pages, false to hide them.
        /// </value>
        public bool ShowInnerShadows
        {
            get
            {
                return (bool)GetValue(ShowInnerShadowsProperty);
            }
            set
            {
                SetValue(ShowInnerShadowsProperty, value);
            }
        }

        /// <summary>
        /// Identifies the <see cref="C1Book.ShowInnerShadows"/> dependency 
        /// property.
        /// </summary>
        public static readonly DependencyProperty ShowInnerShadowsProperty =
            DependencyProperty.Register(
                "ShowInnerShadows",
                typeof(bool),
                typeof(C1Book),
                new PropertyMetadata(true, OnShowInnerShadowsPropertyChanged));
        /// <summary>
        /// Handles changes to the ShowInnerShadows property.
        /// </summary>
        /// <param name="d">
        /// <see cref="DependencyObject"/> that fired the event.
        /// </param>
        /// <param name="e">
        /// A <see cref="DependencyPropertyChangedEventArgs"/> that contains 
        /// the event data.
        /// </param>
        [SuppressMessage(
            "Microsoft.Performance",
            "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
        private static void OnShowInnerShadowsPropertyChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            C1Book ctl = d as C1Book;
            bool oldValue = (bool)e.OldValue;
            ctl.OnShowInnerShadowsChanged(oldValue);
        }
        #endregion Dependency Property ShowInnerShadows


        #region Dependency Property ShowOuterShadows


        /// <summary>
        /// Gets or sets whether to show or hide the shadows outside the pages.
        /// </summary>
        /// <value>
        /// true to show the shadows outside the pages, false to hide them.
        /// </value>
        public bool ShowOuterShadows
        {
            get
            {
                return (bool)GetValue(ShowOuterShadowsProperty);
            }
            set
            {
                SetValue(ShowOuterShadowsProperty, value);
            }
        }

        /// <summary>
        /// Identifies the <see cref="C1Book.ShowOuterShadows"/> dependency 
        /// property.
        /// </summary>
        public static readonly DependencyProperty ShowOuterShadowsProperty =
            DependencyProperty.Register(
                "ShowOuterShadows",
                typeof(bool),
                typeof(C1Book),
                new PropertyMetadata(true, OnShowOuterShadowsPropertyChanged));
        /// <summary>
        /// Handles changes to the ShowOuterShadows property.
        /// </summary>
        /// <param name="d">
        /// <see cref="DependencyObject"/> that fired the event.
        /// </param>
        /// <param name="e">
        /// A <see cref="DependencyPropertyChangedEventArgs"/> that contains 
        /// the event data.
        /// </param>
        [SuppressMessage(
            "Microsoft.Performance",
            "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
        private static void OnShowOuterShadowsPropertyChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            C1Book ctl = d as C1Book;
            bool oldValue = (bool)e.OldValue;
            ctl.OnShowOuterShadowsChanged(oldValue);
        }
        #endregion Dependency Property ShowOuterShadows


        #region Dependency Property LeftPageTemplate


        /// <summary>
        /// Gets or sets the <see cref="ControlTemplate"/> for the left pages.
        /// </summary>
        /// <value>
        /// The template to apply to the left pages.
        /// </value>
        public ControlTemplate LeftPageTemplate
        {
            get
            {
                return (ControlTemplate)GetValue(LeftPageTemplateProperty);
            }
            set
            {
                SetValue(LeftPageTemplateProperty, value);
            }
        }

        /// <summary>
        /// Identifies the <see cref="C1Book.LeftPageTemplate"/> dependency 
        /// property.
        /// </summary>
        public static readonly DependencyProperty LeftPageTemplateProperty =
            DependencyProperty.Register(
                "LeftPageTemplate",
                typeof(ControlTemplate),
                typeof(C1Book),
                null);
        #endregion Dependency Property LeftPageTemplate


        #region Dependency Property RightPageTemplate


        /// <summary>
        /// Gets or sets the <see cref="ControlTemplate"/> for the right pages.
        /// </summary>
        /// <value>
        /// The template to apply to the right pages.
        /// </value>
        public ControlTemplate RightPageTemplate
        {
            get
            {
                return (ControlTemplate)GetValue(RightPageTemplateProperty);
            }
            set
            {
                SetValue(RightPageTemplateProperty, value);
            }
        }

        /// <summary>
        /// Identifies the <see cref="C1Book.RightPageTemplate"/> dependency 
        /// property.
        /// </summary>
        public static readonly DependencyProperty RightPageTemplateProperty =
            DependencyProperty.Register(
                "RightPageTemplate",
                typeof(ControlTemplate),
                typeof(C1Book),
                null);
        #endregion Dependency Property RightPageTemplate


        #region Dependency Property IsFirstPageOnTheRight


        /// <summary>
        /// Gets or sets whether the first page is left page or right page.
        /// </summary>
        /// <value>
        /// (Optional) True to display the first page on the right, false to 
        /// display the first page on the left. The default value is false.
        /// </value>
        public bool IsFirstPageOnTheRight
        {
            get
            {
                return (bool)GetValue(IsFirstPageOnTheRightProperty);
            }
            set
            {
                SetValue(IsFirstPageOnTheRightProperty, value);
            }
        }

        /// <summary>
        /// Identifies the <see cref="C1Book.IsFirstPageOnTheRight"/> dependency 
        /// property.
        /// </summary>
        public static readonly DependencyProperty IsFirstPageOnTheRightProperty =
            DependencyProperty.Register(
                "IsFirstPageOnTheRight",
                typeof(bool),
                typeof(C1Book),
                new PropertyMetadata(OnIsFirstPageOnTheRightPropertyChanged));
        /// <summary>
        /// Handles changes to the IsFirstPageOnTheRight property.
        /// </summary>
        /// <param name="d">
        /// <see cref="DependencyObject"/> that fired the event.
        /// </param>
        /// <param name="e">
        /// A <see cref="DependencyPropertyChangedEventArgs"/> that contains 
        /// the event data.
        /// </param>
        [SuppressMessage(
            "Microsoft.Performance",
            "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
        private static void OnIsFirstPageOnTheRightPropertyChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            C1Book ctl = d as C1Book;
            bool oldValue = (bool)e.OldValue;
            ctl.OnIsFirstPageOnTheRightChanged(oldValue);
        }
        #endregion Dependency Property IsFirstPageOnTheRight


        #region Dependency Property ShowPageFold


        /// <summary>
        /// Gets or sets when to display the page fold.
        /// </summary>
        /// <value>
        /// A <see cref="PageFoldVisibility"/> enumeration value that indicates when 
        /// to display the page fold.
        /// </value>
        public PageFoldVisibility ShowPageFold
        {
            get
            {
                return (PageFoldVisibility)GetValue(ShowPageFoldProperty);
            }
            set
            {
                SetValue(ShowPageFoldProperty, value);
            }
        }

        /// <summary>
        /// Identifies the <see cref="C1Book.ShowPageFold"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowPageFoldProperty =
            DependencyProperty.Register(
                "ShowPageFold",
                typeof(PageFoldVisibility),
                typeof(C1Book),
                new PropertyMetadata(
                    PageFoldVisibility.OnMouseOver,
                    OnShowPageFoldPropertyChanged));
        /// <summary>
        /// Handles changes to the ShowPageFold property.
        /// </summary>
        /// <param name="d">
        /// <see cref="DependencyObject"/> that fired the event.
        /// </param>
        /// <param name="e">
        /// A <see cref="DependencyPropertyChangedEventArgs"/> that contains 
        /// the event data.
        /// </param>
        [SuppressMessage(
            "Microsoft.Performance",
            "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
        private static void OnShowPageFoldPropertyChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            C1Book ctl = d as C1Book;
            PageFoldVisibility oldValue = (PageFoldVisibility)e.OldValue;
            ctl.OnShowPageFoldChanged(oldValue);
        }
        #endregion Dependency Property ShowPageFold


        #region Dependency Property FoldSize


        /// <summary>
        /// Gets or sets the size of the fold zone.
        /// </summary>
        /// <value>
        /// The value of the fold zone size.
        /// </value>
        public double FoldSize
        {
            get
            {
                return (double)GetValue(FoldSizeProperty);
            }
            set
            {
                SetValue(FoldSizeProperty, value);
            }
        }

        /// <summary>
        /// Identifies the <see cref="C1Book.FoldSize"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty FoldSizeProperty =
            DependencyProperty.Register(
                "FoldSize",
                typeof(double),
                typeof(C1Book),
                new PropertyMetadata(40d, OnFoldSizePropertyChanged));
        /// <summary>
        /// Handles changes to the FoldSize property.
        /// </summary>
        /// <param name="d">
        /// <see cref="DependencyObject"/> that fired the event.
        /// </param>
        /// <param name="e">
        /// A <see cref="DependencyPropertyChangedEventArgs"/> that contains 
        /// the event data.
        /// </param>
        [SuppressMessage(
            "Microsoft.Performance",
            "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
        private static void OnFoldSizePropertyChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            C1Book ctl = d as C1Book;
            double oldValue = (double)e.OldValue;
            ctl.OnFoldSizeChanged(oldValue);
        }
        #endregion Dependency Property FoldSize


        #region Dependency Property TurnInterval


        /// <summary>
        /// Gets or sets how long it takes to turn the page.
        /// </summary>
        /// <value>
        /// (Optional) The time, in milliseconds, it takes to perform the turning 
        /// page animation. The default value is 300.
        /// </value>
        public int TurnInterval
        {
            get
            {
                return (int)GetValue(TurnIntervalProperty);
            }
            set
            {
                SetValue(TurnIntervalProperty, value);
            }
        }

        /// <summary>
        /// Identifies the <see cref="C1Book.TurnInterval"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TurnIntervalProperty =
            DependencyProperty.Register(
                "TurnInterval",
                typeof(int),
                typeof(C1Book),
                new PropertyMetadata(300));
        #endregion Dependency Property TurnInterval


        #region Dependency Property PageFoldAction


        /// <summary>
        /// Gets or sets what action to perform when a user clicks on a page fold.
        /// </summary>
        /// <value>
        /// A <see cref="PageFoldAction"/> enumeration value that indicates what 
        /// action to perform when the user clicks on a page fold.
        /// </value>
        public PageFoldAction PageFoldAction
        {
            get
            {
                return (PageFoldAction)GetValue(PageFoldActionProperty);
            }
            set
            {
                SetValue(PageFoldActionProperty, value);
            }
        }

        /// <summary>
        /// Identifies the <see cref="C1Book.PageFoldAction"/> dependency 
        /// property.
        /// </summary>
        public static readonly DependencyProperty PageFoldActionProperty =
            DependencyProperty.Register(
                "PageFoldAction",
                typeof(PageFoldAction),
                typeof(C1Book),
                new PropertyMetadata(C1.Silverlight.Extended.PageFoldAction.TurnPageOnClick));
        #endregion Dependency Property PageFoldAction


        #region Dependency Property IsMouseOver


        /// <summary>
        /// Gets a value that indicates whether the mouse pointer is over this element.
        /// </summary>
        /// <value>
        /// true if the mouse pointer is over the element, false otherwise.
        /// </value>
        public bool IsMouseOver
        {
            get
            {
                return (bool)GetValue(IsMouseOverProperty);
            }
            internal set
            {
                SetValue(IsMouseOverProperty, value);
            }
        }

        /// <summary>
        /// Identifies the <see cref="C1Book.IsMouseOver"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsMouseOverProperty =
            DependencyProperty.Register(
                "IsMouseOver",
                typeof(bool),
                typeof(C1Book),
                new PropertyMetadata(OnIsMouseOverPropertyChanged));

        /// <summary>
        /// Occurs after the IsMouseOver property has been set.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs<bool>> IsMouseOverChanged;
        /// <summary>
        /// Handles changes to the IsMouseOver property.
        /// </summary>
        /// <param name="d">
        /// <see cref="DependencyObject"/> that fired the event.
        /// </param>
        /// <param name="e">
        /// A <see cref="DependencyPropertyChangedEventArgs"/> that contains 
        /// the event data.
        /// </param>
        [SuppressMessage(
            "Microsoft.Performance",
            "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
        private static void OnIsMouseOverPropertyChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            C1Book ctl = d as C1Book;
            // The event is raised only while _throwIsMouseOverChanged is set, but the visual state
            // is updated in every case.
            if (ctl.IsMouseOverChanged != null && ctl._throwIsMouseOverChanged)
            {
                ctl.IsMouseOverChanged(ctl,
                    new PropertyChangedEventArgs<bool>
                    {
                        OldValue = (bool)e.OldValue,
                        NewValue = (bool)e.NewValue
                    });
            }
            ctl.ChangeVisualStateCommon(true);
        }
        #endregion Dependency Property IsMouseOver


        /// <summary>
        /// Represents the ApplyPageTemplate 
        /// dependency property.
        /// </summary>
        public static readonly DependencyProperty ApplyPageTemplateProperty =
            DependencyProperty.RegisterAttached(
                "ApplyPageTemplate",
                typeof(ApplyPageTemplate),
                typeof(C1Book),
                new PropertyMetadata(OnApplyPageTemplatePropertyChanged));
        
        /// <summary>
        /// Gets a value that determines if the C1Book should apply
        /// the page templates.
        /// </summary>
        /// <param name="element">
        /// An element that is the inner child of the C1Book.
        /// </param>
        /// <returns>
        /// The ApplyPageTemplate value for the element.
        /// </returns>
        public static ApplyPageTemplate GetApplyPageTemplate(DependencyObject element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            return (ApplyPageTemplate)element.GetValue(ApplyPageTemplateProperty);
        }
        /// <summary>
        /// Sets a value that determines if the C1Book should apply
        /// the page templates.
        /// </summary>
        /// <param name="element">
        /// A child of the C1Book.
        /// </param>
        /// <param name="value">
        /// True if the C1Book should apply the page
        /// templates. False otherwise.
        /// </param>
        public static void SetApplyPageTemplate(
            DependencyObject element, ApplyPageTemplate value)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            element.SetValue(ApplyPageTemplateProperty, value);
        }
        private static void OnApplyPageTemplatePropertyChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion Dependency Properties


        // ---------------------------------------------------------------------
        // MOUSE

        /// <summary>
        /// Handles the MouseLeave event of the book control.
        /// </summary>
        /// <param name="sender">The object that fired the event.</param>
        /// <param name="e">The event data.</param>
        private void C1Control_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            IsMouseOver = false;
        }

        /// <summary>
        /// Handles the MouseEnter event of the book control.
        /// </summary>
        /// <param name="sender">The object that fired the event.</param>
        /// <param name="e">The event data.</param>
        private void C1Control_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            IsMouseOver = true;
        }

        #region Construction:
        /// <summary>
        /// Initializes a new instance of the C1Book class.
        /// </summary>
        public C1Book()
        {
            _throwIsMouseOverChanged = true;
            _forward = true;

            DefaultStyleKey = typeof(C1Book);
            IsEnabledChanged += (s, a) => ChangeVisualStateCommon(true);

            // Mouse enter/leave
            MouseEnter += new MouseEventHandler(C1Control_MouseEnter);
            MouseLeave += new MouseEventHandler(C1Control_MouseLeave);

            SetCustomDefaultValues();
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or 
        /// internal processes (such as a rebuilding layout pass) call 
        /// ApplyTemplate().
        /// </summary>
        public override void OnApplyTemplate()
        {
            string missingParts = string.Empty;

            base.OnApplyTemplate();
            _isLoaded = true;
            // Missing parts are collected into a message instead of stopping the lookup; outside
            // design mode this ends in an exception.
            _elementRoot = this.GetTemplateChild<Grid>(RootElementName, true, ref missingParts);

            if (_elementRoot != null)
            {
                InitializeRootPart();
            }

            if (!string.IsNullOrEmpty(missingParts))
            {
                if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
                {
                    throw new InvalidOperationException(string.Format(
                        System.Globalization.CultureInfo.InvariantCulture,
                        "Template cannot be applied to {0}.\nDetails: {1}",
                        GetType().Name,
                        missingParts));
                }
            }
            else
            {
                ChangeVisualStateCommon(true);
                OnAfterApplyTemplate();
            }

        }
        /// <summary>
        /// This method is a faster alternative to 
        /// GetTemplateChild() overriden method.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the object to return.
        /// </typeparam>
        /// <param name="childName">
        /// Name of missing child.
        /// </param>
        /// <param name="required">
        /// Indicates whether to throw an exception if the control is not
        /// found.
        /// </param>
        /// <param name="errors">
        /// The string with the errors.
        /// </param>
        /// <returns>
        /// The template part found with the specified name and type. 
        /// </returns>
        private T GetTemplateChild<T>(string childName, bool required, ref string errors) where T : class
        {
            DependencyObject root = GetTemplateChild(childName);
            ApplyTemplateHelper.VerifyTemplateChild(
                typeof(T), "template part", childName, root, required, ref errors);
            return root as T;
        }
        /// <summary>
        /// Gets the object with the specified name from the resources in scope 
        /// for this element.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the object to get.
        /// </typeparam>
        /// <param name="root">
        /// The element to start from.
        /// </param>
        /// <param name="resourceName">
        /// The resource name to search for.
        /// </param>
        /// <param name="required">
        /// Indicates whether to throw an exception if the resource is not
        /// found.
        /// </param>
        /// <param name="errors">
        /// Errors that might ocurr while searching for the resource.
        /// </param>
        /// <returns>
        /// The object with the matching name.
        /// </returns>
        private static T GetTemplateChildResource<T>(
            FrameworkElement root, string resourceName, bool required, ref string errors) where T : class
        {
            object resource = root.Resources[resourceName];
            ApplyTemplateHelper.VerifyTemplateChild(
                typeof(T), "resource", resourceName, resource, required, ref errors);
            return resource as T;
        }
        /// <summary>
        /// Gets the <see cref="Storyboard"/> with the specified name from the 
        /// resources in scope for this element.
        /// </summary>
        /// <param name="root">
        /// The element to start from.
        /// </param>
        /// <param name="resourceName">
        /// The resource name to search for.
        /// </param>
        /// <param name="required">
        /// Indicates whether to throw an exception if the resource is not
        /// found.
        /// </param>
        /// <param name="errors">
        /// Errors that might ocurr while searching for the resource.
        /// </param>
        /// <returns>
        /// The <see cref="Storyboard"/> with the matching name.
        /// </returns>
        private static Storyboard GetTemplateChildResource(
            FrameworkElement root, string resourceName, bool required, ref string errors)
        {
            return GetTemplateChildResource<Storyboard>(
                root, resourceName, required, ref errors);
        }
        /// <summary>
        /// Sets all default values that are neccessary but due to the technical
        /// limitations cannot be set from XAML part.
        /// </summary>
        private void SetCustomDefaultValues()
        {
            _bookMovementsManager = new BookMovementsManager(this);
            SizeChanged += new SizeChangedEventHandler(C1PageTurner_SizeChanged);
            // Key navigation
            IsTabStop = true;
            KeyDown += new KeyEventHandler(OnKeyDown);
        }
        /// <summary>
        /// Performs additional actions after template had been successfully
        /// re-applied.
        /// </summary>
        void OnAfterApplyTemplate()
        {
        }

        private void C1PageTurner_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Refresh();
        }

        #endregion Construction.


        #region Template Parts Helpers

        private void InitializeRootPart()
        {
            // Zone and mouse handlers are attached to the root part each time a template is
            // applied.
            _bookZonesManager = new BookZonesManager(_elementRoot);
            _bookZonesManager.FoldSize = FoldSize;
            _bookZonesManager.BottomRightZoneEnter += new EventHandler<EventArgs>(bookZonesManager_BottomRightZoneEnter);
            _bookZonesManager.BottomRightZoneLeave += new EventHandler<EventArgs>(bookZonesManager_BottomRightZoneLeave);
            _bookZonesManager.TopRightZoneEnter += new EventHandler<EventArgs>(bookZonesManager_TopRightZoneEnter);
            _bookZonesManager.TopRightZoneLeave += new EventHandler<EventArgs>(bookZonesManager_TopRightZoneLeave);
            _bookZonesManager.BottomLeftZoneEnter += new EventHandler<EventArgs>(bookZonesManager_BottomLeftZoneEnter);
            _bookZonesManager.BottomLeftZoneLeave += new EventHandler<EventArgs>(bookZonesManager_BottomLeftZoneLeave);
            _bookZonesManager.TopLeftZoneEnter += new EventHandler<EventArgs>(bookZonesManager_TopLeftZoneEnter);
            _bookZonesManager.TopLeftZoneLeave += new EventHandler<EventArgs>(bookZonesManager_TopLeftZoneLeave);
            _bookZonesManager.DragStart += new EventHandler<MouseDragEventArgs>(bookZonesManager_DragStart);
            _bookZonesManager.DragMove += new EventHandler<MouseDragEventArgs>(bookZonesManager_DragMove);
            _bookZonesManager.DragCompleted += new EventHandler<MouseDragEventArgs>(bookZonesManager_DragCompleted);
            _bookZonesManager.CurrentZoneChanged += (s, e) => OnCurrentZoneChanged(e);

            C1MouseHelper rootHelper = new C1MouseHelper(_elementRoot);
            rootHelper.MouseClick += new MouseEventHandler(
                rootHelper_MouseClick);
            rootHelper.MouseDoubleClick += new MouseEventHandler(
                rootHelper_MouseDoubleClick);

            _ttPage = new TranslateTransform();
            _rtPage = new RotateTransform();
            _pageTurnTransformation = new TransformGroup();
            _pageTurnTransformation.Children.Add(_rtPage);
            _pageTurnTransformation.Children.Add(_ttPage);

            _ttLeftShadow = new TranslateTransform();
            _rtLeftShadow = new RotateTransform();
            _stLeftShadow = new ScaleTransform();
            // The shadows are stretched to twice the height so their ends stay covered when
            // rotated; the centre is reset to half the page height on each turn update.
            _stLeftShadow.ScaleY = 2;
            _stLeftShadow.CenterY = 200;

            _shadowLeftTransformation = new TransformGroup();
            _shadowLeftTransformation.Children.Add(_stLeftShadow);
            _shadowLeftTransformation.Children.Add(_rtLeftShadow);
            _shadowLeftTransformation.Children.Add(_ttLeftShadow);

            _ttRightShadow = new TranslateTransform();
            _rtRightShadow = new RotateTransform();
            _stRightShadow = new ScaleTransform();
            _stRightShadow.ScaleY = 2;
            _stRightShadow.CenterY = 200;

            _shadowRightTransformation = new TransformGroup();
            _shadowRightTransformation.Children.Add(_stRightShadow);
            _shadowRightTransformation.Children.Add(_rtRightShadow);
            _shadowRightTransformation.Children.Add(_ttRightShadow);
        }

        #endregion Template Parts Helpers


        #region Public Events

        #region Event CurrentZoneChanged
        internal void OnCurrentZoneChanged(PropertyChangedEventArgs<BookZone> e)
        {
            if (CurrentZoneChanged != null)
            {
                CurrentZoneChanged(this, e);
            }
        }
        /// <summary>
        /// Occurs when the zone currently under the pointer has changed.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs<BookZone>> CurrentZoneChanged;
        #endregion

        #region Event CurrentPageChanged

        [SuppressMessage(
            "Microsoft.Usage",
            "CA1801", Justification = "oldValue is required by the generated code")]
        private void OnCurrentPageChanged(int oldValue)
        {
            // Any running turn animation is stopped first so it does not draw over the new page.
            _bookMovementsManager.Stop();

            // Odd values are rounded down to the even page before it; setting the property again
            // re-enters this handler, so the return stops the first call from refreshing twice.
            if (CurrentPage % 2 != 0)
            {
                CurrentPage -= 1;
                return;
            }
            // Out of range values are kept but cause no refresh or event.
            if (CurrentPage >= 0 && CurrentPage <= Items.Count)
            {
                Refresh();

                if (CurrentPageChanged != null)
                    CurrentPageChanged(this, new EventArgs());
            }
        }
        /// <summary>
        /// Occurs when the <see cref="C1Book.CurrentPage"/> property 
        /// changes.
        /// </summary>
        public event EventHandler<EventArgs> CurrentPageChanged;
        #endregion Event CurrentPageChanged


        #region Event DragPageStarted
        internal void OnDragPageStarted()
        {
            if (DragPageStarted != null)
            {
                DragPageStarted(this, new EventArgs());
            }
        }

        /// <summary>
        /// Occurs when the user starts dragging page corner.
        /// </summary>
        public event EventHandler DragPageStarted;
        #endregion Event DragPageStarted


        #region Event ShowPageFoldChanged

        [SuppressMessage("Microsoft.Usage", "CA1801", Justification = "oldValue is required by the generated code")]
        private void OnShowPageFoldChanged(PageFoldVisibility oldValue)
        {
            Refresh();
        }
        #endregion Event ShowPageFoldChanged


        #region Event FoldSizeChanged

        [SuppressMessage(
            "Microsoft.Usage",
            "CA1801", Justification = "oldValue is required by the generated code")]
        private void OnFoldSizeChanged(double oldValue)
        {
            if (_bookZonesManager != null)
            {
                _bookZonesManager.FoldSize = FoldSize;
            }
        }
        #endregion Event FoldSizeChanged


        #region Event IsFirstPageOnTheRightChanged

        [SuppressMessage(
            "Microsoft.Usage",
            "CA1801", Justification = "oldValue is required by the generated code")]
        private void OnIsFirstPageOnTheRightChanged(bool oldValue)
        {
            Refresh();
        }
        #endregion Event IsFirstPageOnTheRightChanged


        #region Event ShowInnerShadowsChanged

        [SuppressMessage(
            "Microsoft.Usage",
            "CA1801", Justification = "oldValue is required by the generated code")]
        private void OnShowInnerShadowsChanged(bool oldValue)
        {
            Refresh();
        }
        #endregion Event ShowInnerShadowsChanged


        #region Event ShowOuterShadowsChanged

        [SuppressMessage(
            "Microsoft.Usage",
            "CA1801", Justification = "oldValue is required by the generated code")]
        private void OnShowOuterShadowsChanged(bool oldValue)
        {
            Refresh();
        }

        #endregion Event ShowOuterShadowsChanged

        #region Event DragPageFinished
        internal void OnDragPageFinished(int targetPage)
        {
            if (DragPageFinished != null)
            {
                DragPageFinished(this, new BookDragPageFinishedEventArgs(targetPage));
            }
        }

        /// <summary>
        /// Occurs when the user finished dragging page corner.
        /// </summary>
        public event EventHandler<BookDragPageFinishedEventArgs> DragPageFinished;
        #endregion Event DragPageFinished

        #endregion Public Events

        #region Properties

        /// <summary>
        /// Gets zone currently under the pointer.
        /// </summary>
        public BookZone CurrentZone
        {
            get
            {
                // Throws before the template has been applied, because the zones manager is
                // created only then.
                return _bookZonesManager.CurrentZone;
            }
        }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Turns one page to left or right and changes <see cref="CurrentPage"/>.
        /// </summary>
        /// <param name="forward">If true turns page forward (to right).  If false
        /// turns page backwards (to left).</param>
        /// <returns> True if the page is turned.  Returns false if the page cannot
        /// be turned in that direction or if page turning was skipped due to
        /// busy state.
        /// </returns>
        public bool TurnPage(bool forward)
        {
            // Busy is checked after the direction check, so an impossible turn and a turn during
            // an animation both return false.
            if (CanTurnPage(forward))
            {
                if (_bookMovementsManager.IsBusy)
                    return false;

                double width = _pageSize.Width;
                double height = _pageSize.Height;
                Point target;
                Point edgeTarget;
                if (forward)
                {
                    // The corner is animated from an edge point and the whole page slides to the
                    // opposite side, one page width past the spine.
                    edgeTarget = new Point(width, height / 3);
                    target = new Point(-width, 0);
                }
                else
                {
                    edgeTarget = new Point(-width, height / 4);
                    target = new Point(width, 0);
                }
                _bookMovementsManager.TurnPage(new PageTurnParams(
                    target, edgeTarget, target, forward, true, false, true, false));
                return true;
            }
            return false;
        }
        #endregion Public Methods

        #region Private Methods

        #region bookZonesManager_DragStart
        /// <summary>
        /// A drag is refused while an animation runs, so a turn in progress is never interrupted.
        /// </summary>
        void bookZonesManager_DragStart(object sender, MouseDragEventArgs e)
        {
            if (_bookMovementsManager.IsBusy)
                return;

            Point pt = e.GetPosition(_elementRoot);
            // Point is moved into spine-relative coordinates; positive X is the right page.
            pt.X -= _pageSize.Width;


            if (CanTurnPage(pt.X > 0)) //mouse is over right half of the book
            {
                OnDragPageStarted();

                _dragging = true;
                _dragStartPosition = pt;
                _dragLastPosition = pt;
                _forward = pt.X > 0;

                // The immediate refresh with the fold suppressed clears any hover fold before the
                // drag geometry is drawn.
                Refresh(true);

                UpdatePageTurn(GetEdgePoint(pt), pt, _forward);
            }
        }
        #endregion bookZonesManager_DragStart

        #region bookZonesManager_DragMove
        /// <summary>
        /// Index is the position of the current left page in the item list. Going back needs a page
        /// before it; going forward needs at least three items from it on. For example with 6 items
        /// and CurrentPage 2 the index is 2, 2 &lt; 4, so a forward turn is allowed; at CurrentPage
        /// 4 it is not.
        /// </summary>
        bool CanTurnPage(bool forward)
        {
            int index = CurrentPage - (IsFirstPageOnTheRight ? 1 : 0);
            return (!forward && index > 0) || (forward && index < Items.Count - 2);
        }

        /// <summary>
        /// Maps the pointer's height into a range 20 pixels taller than the page at each end, at
        /// the outer edge. For height 400, Y = 0 gives -20 and Y = 400 gives 420.
        /// </summary>
        Point GetEdgePoint(Point pt)
        {
            return new Point(_pageSize.Width,
                (_pageSize.Height + 40) * pt.Y / _pageSize.Height - 20);
        }

        void bookZonesManager_DragMove(object sender, MouseDragEventArgs e)
        {
            if (!_dragging)
                return;

            Point pt = e.GetPosition(_elementRoot);
            pt.X -= (_pageSize.Width);

            _dragLastPosition = pt;

            UpdatePageTurn(GetEdgePoint(_dragStartPosition), pt, _forward);
        }

        #endregion bookZonesManager_DragMove

        #region bookZonesManager_DragCompleted
        void bookZonesManager_DragCompleted(object sender, MouseDragEventArgs e)
        {
            if (!_dragging)
                return;

            Point pt = e.GetPosition(_elementRoot);
            // On release the page is sent fully to the side the pointer was last on, keeping the
            // start height.
            Point target = _dragLastPosition.X > 0
                ? new Point(_pageSize.Width, _dragStartPosition.Y) //forward
                : new Point(-_pageSize.Width, _dragStartPosition.Y);
            //backward

            _bookMovementsManager.TurnPage(new PageTurnParams(
                target, _dragLastPosition, target, _forward, false, true, true, false));

            _dragging = false;

            // The reported page is where the turn will land: it changes only when the pointer
            // ended on the other side from where the drag began. CurrentPage is not set here.
            int newPage = CurrentPage;
            if (_dragLastPosition.X < 0 && _forward)
                newPage += 2;
            if (_dragLastPosition.X > 0 && !_forward)
                newPage -= 2;

            OnDragPageFinished(newPage);
        }
        #endregion bookZonesManager_DragCompleted

        #region Zones events
        void bookZonesManager_TopRightZoneEnter(object sender, EventArgs e)
        {
            if (ShowPageFold == PageFoldVisibility.OnMouseOver && !_dragging)
            {
                ShowTopRightFold();
            } //if (ShowPageFold == PageFoldVisibility.OnMouseOver && !_dragging)
        }

        void bookZonesManager_TopRightZoneLeave(object sender, EventArgs e)
        {
            if (ShowPageFold == PageFoldVisibility.OnMouseOver && !_dragging)
            {
                HideTopRightFold();
            } //if (ShowPageFold == PageFoldVisibility.OnMouseOver && !_dragging)
        }

        void bookZonesManager_BottomRightZoneEnter(object sender, EventArgs e)
        {
            if (ShowPageFold == PageFoldVisibility.OnMouseOver && !_dragging)
            {
                ShowBottomRightFold();
            } //if (ShowPageFold == PageFoldVisibility.OnMouseOver && !_dragging)
        }

        void bookZonesManager_BottomRightZoneLeave(object sender, EventArgs e)
        {
            if (ShowPageFold == PageFoldVisibility.OnMouseOver && !_dragging)
            {
                HideBottomRightFold();
            } //if (ShowPageFold == PageFoldVisibility.OnMouseOver && !_dragging)
        }

        void bookZonesManager_TopLeftZoneEnter(object sender, EventArgs e)
        {
            if (ShowPageFold == PageFoldVisibility.OnMouseOver && !_dragging)
            {
                ShowTopLeftFold();
            } //if (ShowPageFold == PageFoldVisibility.OnMouseOver && !_dragging)
        }

        void bookZonesManager_TopLeftZoneLeave(object sender, EventArgs e)
        {
            if (ShowPageFold == PageFoldVisibility.OnMouseOver && !_dragging)
            {
                HideTopLeftFold();
            } //if (ShowPageFold == PageFoldVisibility.OnMouseOver && !_dragging)
        }

        void bookZonesManager_BottomLeftZoneEnter(object sender, EventArgs e)
        {
            if (ShowPageFold == PageFoldVisibility.OnMouseOver && !_dragging)
            {
                ShowBottomLeftFold();
            } //if (ShowPageFold == PageFoldVisibility.OnMouseOver && !_dragging)
        }

        void bookZonesManager_BottomLeftZoneLeave(object sender, EventArgs e)
        {
            if (ShowPageFold == PageFoldVisibility.OnMouseOver && !_dragging)
            {
                HideBottomLeftFold();
            } //if (ShowPageFold == PageFoldVisibility.OnMouseOver && !_dragging)
        }

        #region Displaying and hiding page folds

        void ShowTopRightFold()
        {
            if (!CanTurnPage(true))
                return;

            _bookMovementsManager.TurnPage(new PageTurnParams(
                new Point(_pageSize.Width, 0),
                new Point(_pageSize.Width, 0),
                new Point(_pageSize.Width - FoldSize, FoldSize),
                true, false, false, true, true));
        }

        void HideTopRightFold()
        {
            if (!CanTurnPage(true))
                return;

            _bookMovementsManager.TurnPage(new PageTurnParams(
                new Point(_pageSize.Width, 0),
                new Point(_pageSize.Width - FoldSize, FoldSize),
                new Point(_pageSize.Width, 0),
                true, false, true, true, true));
        }

        void ShowBottomRightFold()
        {
            if (!CanTurnPage(true))
                return;

            // The hover folds move a corner inward by FoldSize on the right, but by only a third
            // of it on the left.
            _bookMovementsManager.TurnPage(new PageTurnParams(
                new Point(_pageSize.Width, _pageSize.Height),
                new Point(_pageSize.Width, _pageSize.Height),
                new Point(_pageSize.Width - FoldSize, _pageSize.Height - FoldSize),
                true, true, false, true, true, true));
        }

        void HideBottomRightFold()
        {
            if (!CanTurnPage(true))
                return;

            _bookMovementsManager.TurnPage(new PageTurnParams(
                new Point(_pageSize.Width, _pageSize.Height),
                new Point(_pageSize.Width - FoldSize, _pageSize.Height - FoldSize),
                new Point(_pageSize.Width, _pageSize.Height),
                true, false, true, true, true));
        }

        void ShowTopLeftFold()
        {
            if (!CanTurnPage(false))
                return;

            _bookMovementsManager.TurnPage(new PageTurnParams(
                new Point(-_pageSize.Width, 0),
                new Point(-_pageSize.Width, 0),
                new Point(-_pageSize.Width + FoldSize / 3, FoldSize / 3),
                false, false, false, true, true));
        }

        void HideTopLeftFold()
        {
            if (!CanTurnPage(false))
                return;

            _bookMovementsManager.TurnPage(new PageTurnParams(
                new Point(-_pageSize.Width, 0),
                new Point(-_pageSize.Width + FoldSize / 3, FoldSize / 3),
                new Point(-_pageSize.Width, 0),
                false, false, true, true, true));
        }

        void ShowBottomLeftFold()
        {
            if (!CanTurnPage(false))
                return;

            _bookMovementsManager.TurnPage(new PageTurnParams(
                new Point(-_pageSize.Width, _pageSize.Height),
                new Point(-_pageSize.Width, _pageSize.Height),
                new Point(-_pageSize.Width + FoldSize / 3, _pageSize.Height - FoldSize / 3),
                false, false, false, true, true));
        }

        void HideBottomLeftFold()
        {
            if (!CanTurnPage(false))
                return;

            _bookMovementsManager.TurnPage(new PageTurnParams(
                new Point(-_pageSize.Width, _pageSize.Height),
                new Point(-_pageSize.Width + FoldSize / 3, _pageSize.Height - FoldSize / 3),
                new Point(-_pageSize.Width, _pageSize.Height),
                false, false, true, true, true));
        }
        #endregion Displaying and hiding page folds

        #endregion Zones events

        #region KeyBoard events
        void OnKeyDown(object sender, KeyEventArgs e)
        {
            // PageDown turns backward and PageUp forward.
            if (e.Key == Key.PageDown) //page left
            {
                TurnPage(false);
            } //if (e.Key == Key.PageDown) //page left
            else
                if (e.Key == Key.PageUp) //page right
                {
                    TurnPage(true);
                } //if (e.Key == Key.PageUp) //page right
        }


        #endregion KeyBoard

        #region Mouse events
        void rootHelper_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if ((PageFoldAction == PageFoldAction.TurnPageOnDoubleClick))
            {
                if ((_bookZonesManager.CurrentZone == BookZone.BottomRight) || (_bookZonesManager.CurrentZone == BookZone.TopRight))
                {
                    TurnPage(true); //forward
                } //if ((_bookZonesManager.CurrentZone == BookZone.BottomRight) | (_bookZonesManager.CurrentZone == BookZone.TopRight))
                else if ((_bookZonesManager.CurrentZone == BookZone.BottomLeft) || (_bookZonesManager.CurrentZone == BookZone.TopLeft))
                {
                    TurnPage(false); //back
                } //else if ((_bookZonesManager.CurrentZone == BookZone.BottomLeft) || (_bookZonesManager.CurrentZone == BookZone.TopLeft))
            } //if ((PageFoldAction == PageFoldAction.TurnPageOnDoubleClick))
        }

        void rootHelper_MouseClick(object sender, MouseEventArgs e)
        {
            if (PageFoldAction == PageFoldAction.TurnPageOnClick)
            {
                if ((_bookZonesManager.CurrentZone == BookZone.BottomRight) || (_bookZonesManager.CurrentZone == BookZone.TopRight))
                {
                    TurnPage(true); //forward
                } //if ((_bookZonesManager.CurrentZone == BookZone.BottomRight) | (_bookZonesManager.CurrentZone == BookZone.TopRight))
                else if ((_bookZonesManager.CurrentZone == BookZone.BottomLeft) || (_bookZonesManager.CurrentZone == BookZone.TopLeft))
                {
                    TurnPage(false); //back
                } //else if ((_bookZonesManager.CurrentZone == BookZone.BottomLeft) || (_bookZonesManager.CurrentZone == BookZone.TopLeft))
            } //if (PageFoldAction == PageFoldAction.TurnPageOnClick)
        }
        #endregion Mouse events

        /// <summary>
        /// Positions the turning page, its clips and shadows for a drag or animation frame. Both
        /// points are relative to the spine, since callers subtract one page width from X; positive
        /// X is the right half. The four pages used are the left and right under pages and the two
        /// faces of the sheet being turned, counted from CurrentPage, shifted back two pages for a
        /// backward turn.
        /// </summary>
        internal void UpdatePageTurn(Point pointOfReference, Point target, bool forward)
        {
            // Y is made relative to the point of reference, so all later geometry measures the
            // fold from the grabbed corner's height, not from the top of the book.
            target.Y -= pointOfReference.Y;

            double width = _pageSize.Width;
            double height = _pageSize.Height;

            // A zero Y would make the fold angle b zero and Z below divide by Sin(0), so a one
            // pixel offset is forced.
            if (target.Y == 0)
                target.Y = 1;

            // portion of page that is going to be rotated
            double d = Math.Sqrt(target.X * target.X + target.Y * target.Y);
            // The turned corner cannot move further than one page width from the spine, like a
            // real sheet hinged there. For example with width 300 and target (400, 300), d is 500,
            // so the target is scaled by 0.6 to (240, 180).
            if (d > width)
            {
                target.X *= width / d;
                target.Y *= width / d;
            }

            // t is the horizontal distance from the corner's rest position to the target and dz
            // the vertical one; b is the angle of that movement, forced off zero so the Cos and
            // Sin divisions stay finite.
            double t = width - target.X;
            double dz = target.Y;
            double b = Math.Atan2(dz, t);
            if (b == 0)
                b = 0.00001;
            // z is half the distance moved, so the fold line is the perpendicular bisector of that
            // movement. h is where the fold cuts the top or bottom edge, measured from the outer
            // edge, and Z is where it cuts the outer vertical edge. For t = 100 and dz =
            // 0.00001-ish, b is tiny, z is 50, h is about 50 and Z becomes very large, giving a
            // nearly vertical fold.
            double z = Math.Sqrt(t * t + dz * dz) / 2;
            double h = z / Math.Cos(b);
            double Z;
            Z = (z) / Math.Sin(b);
            // Same page offset as in CanTurnPage; a backward turn starts two pages earlier so the
            // sheet being lifted is the one to the left of the spine.
            int firstPageIndex = CurrentPage - (IsFirstPageOnTheRight ? 1 : 0)
                + (forward ? 0 : -2);
            BookPage leftPageUnder = GetPage(firstPageIndex);
            BookPage rightPageOver = GetPage(firstPageIndex + 1);
            BookPage leftPageOver = GetPage(firstPageIndex + 2);
            BookPage rightPageUnder = GetPage(firstPageIndex + 3);

            // Make correct visible
            if (rightPageOver != null)
            {
                rightPageOver.Visibility = Visibility.Visible;
                rightPageOver.ShowOuterShadows = ShowOuterShadows;
            } //if (rightPageOver != null)
            if (leftPageOver != null)
            {
                leftPageOver.Visibility = Visibility.Visible;
                leftPageOver.ShowOuterShadows = ShowOuterShadows;
            } //if (leftPageOver != null)
            if (leftPageUnder != null)
                leftPageUnder.ShowOuterShadows = ShowOuterShadows;
            // The width check keeps the opacity division away from zero before the first layout
            // gives the host a size.
            if (rightPageUnder != null && _pageSize.Width > 0)
            {
                rightPageUnder.ShowOuterShadows = ShowOuterShadows;
                // The under page's inner shadow fades in over the first quarter page of travel
                // from the left edge; at target.X = -width it is 0 and it reaches 1 when target.X
                // = -3/4 width, values above 1 just staying opaque.
                rightPageUnder.innerShadowRightPage.Opacity =
                    (target.X + _pageSize.Width) / (_pageSize.Width / 4);
                if (ShowOuterShadows)
                {
                    rightPageUnder.ShowOuterShadows = true;
                }
            }

            // Non-negative Y means the corner is dragged from above its reference, so the fold
            // runs from the top edge; otherwise the else branch mirrors every clip against the
            // bottom edge.
            if (target.Y >= 0)
            {
                // leftPageOver
                if (leftPageOver != null)
                {
                    // When Z is shorter than the page the fold cuts the outer edge and the visible
                    // flap is a triangle; otherwise it leaves through the bottom edge and the flap
                    // becomes a trapezoid whose bottom corner is h scaled by (Z - height) / Z.
                    if (Z < height)
                    {
                        leftPageOver.innerGrid.Clip = BuildPathGeometry(
                            new Point(0, 0), new Point(h, 0), new Point(0, Z));

                        // Each outer shadow clip is the page clip widened by _maxShadowWidth on
                        // the outer sides, so the shadow shows only around the visible part of the
                        // page.
                        leftPageOver.outerShadowsGrid.Clip = BuildPathGeometry(
                            new Point(-_maxShadowWidth, -_maxShadowWidth),
                            new Point(h, -_maxShadowWidth),
                            new Point(h, 0),
                            new Point(0, 0), new Point(0, Z),
                            new Point(-_maxShadowWidth, Z));
                    }
                    else
                    {
                        leftPageOver.innerGrid.Clip = BuildPathGeometry(
                            new Point(0, 0), new Point(h, 0),
                            new Point(h * (Z - height) / Z, height),
                            new Point(0, height));

                        leftPageOver.outerShadowsGrid.Clip = BuildPathGeometry(
                            new Point(-_maxShadowWidth, -_maxShadowWidth),
                            new Point(h, -_maxShadowWidth),
                            new Point(h, 0),
                            new Point(h * (Z - height) / Z, height),
                            new Point(h * (Z - height) / Z, height + _maxShadowWidth),
                            new Point(-_maxShadowWidth, height + _maxShadowWidth));
                    } //else if (Z < height)
                } //if (leftPageOver != null)


                // rightPageOver
                if (rightPageOver != null)
                {
                    rightPageOver.innerGrid.Clip = BuildPathGeometry(
                        new Point(0, 0), new Point(width - h, 0),
                        new Point(width, Z), new Point(width, height),
                        new Point(0, height));

                    rightPageOver.outerShadowsGrid.Clip = BuildPathGeometry(
                        new Point(-_maxShadowWidth, -_maxShadowWidth),
                        new Point(width - h, -_maxShadowWidth),
                        new Point(width - h, 0),
                        new Point(width, Z),
                        new Point(width + _maxShadowWidth, Z),
                        new Point(width + _maxShadowWidth, height + _maxShadowWidth),
                        new Point(-_maxShadowWidth, height + _maxShadowWidth));
                } //if (rightPageOver != null)

                // rightPageUnder
                if (rightPageUnder != null)
                {
                    rightPageUnder.outerShadowsGrid.Clip = BuildPathGeometry(
                     new Point(width - h, -_maxShadowWidth),
                     new Point(width - h, 0),
                     new Point(width, Z),
                     new Point(width + _maxShadowWidth, Z),
                     new Point(width + _maxShadowWidth, -_maxShadowWidth));
                } //if (rightPageUnder != null)
            }
            else
            {
                // In the bottom case Z comes out negative, so its magnitude is used as the
                // distance up from the bottom edge.
                double zx = -Z;
                if (zx < height)
                {
                    // leftPageOver
                    if (leftPageOver != null)
                    {
                        leftPageOver.innerGrid.Clip = BuildPathGeometry(
                            new Point(0, height - zx), new Point(0, height),
                            new Point(h, height));

                        leftPageOver.outerShadowsGrid.Clip = BuildPathGeometry(
                               new Point(-_maxShadowWidth, height - zx),
                               new Point(0, height - zx),
                               new Point(0, height),
                               new Point(h, height),
                               new Point(h, height + _maxShadowWidth),
                               new Point(-_maxShadowWidth, height + _maxShadowWidth));
                    } //if (leftPageOver != null)

                    // rightPageOver
                    if (rightPageOver != null)
                    {
                        rightPageOver.innerGrid.Clip = BuildPathGeometry(
                            new Point(0, height), new Point(width - h, height),
                            new Point(width, height - zx), new Point(width, 0),
                            new Point(0, 0));

                        rightPageOver.outerShadowsGrid.Clip = BuildPathGeometry(
                                      new Point(-_maxShadowWidth, height + _maxShadowWidth),
                                      new Point(width - h, height + _maxShadowWidth),
                                            new Point(width - h, height),
                                     new Point(width, height - zx),
                         new Point(width + _maxShadowWidth, height - zx),
                         new Point(width + _maxShadowWidth, -_maxShadowWidth),
                         new Point(-_maxShadowWidth, -_maxShadowWidth));
                    } //if (rightPageOver != null)

                    // rightPageUnder
                    if (rightPageUnder != null)
                    {
                        rightPageUnder.outerShadowsGrid.Clip = BuildPathGeometry(
                            new Point(width - h, height + _maxShadowWidth),
                            new Point(width - h, height),
                                  new Point(width, height - zx),
                      new Point(width + _maxShadowWidth, height - zx),
                      new Point(width + _maxShadowWidth, height + _maxShadowWidth));
                    } //if (rightPageUnder != null)
                } //if (zx < height)
                else
                {
                    // leftPageOver
                    if (leftPageOver != null)
                    {
                        leftPageOver.innerGrid.Clip = BuildPathGeometry(
                            new Point(0, height), new Point(h, height),
                            new Point(h * (zx - height) / zx, 0), new Point(0, 0));

                        leftPageOver.outerShadowsGrid.Clip = BuildPathGeometry(
                          new Point(-_maxShadowWidth, height + _maxShadowWidth),
                          new Point(h, height + _maxShadowWidth),
                          new Point(h, height), new Point(h * (zx - height) / zx, 0),
                          new Point(h * (zx - height) / zx, -_maxShadowWidth),
                          new Point(-_maxShadowWidth, -_maxShadowWidth));
                    } //if (leftPageOver != null)

                    // rightPageOver
                    if (rightPageOver != null)
                    {
                        rightPageOver.innerGrid.Clip = BuildPathGeometry(
                            new Point(0, height), new Point(width - h, height),
                            new Point(width - (h * (zx - height) / zx), 0),
                            new Point(0, 0));

                        rightPageOver.outerShadowsGrid.Clip = BuildPathGeometry(
                        new Point(-_maxShadowWidth, height + _maxShadowWidth),
                        new Point(width - h, height + _maxShadowWidth),
                          new Point(width - h, height),
                          new Point(width - h * (zx - height) / zx, 0),
                          new Point(width - h * (zx - height) / zx, -_maxShadowWidth),
                          new Point(-_maxShadowWidth, -_maxShadowWidth));
                    } //if (rightPageOver != null)

                    // rightPageUnder
                    if (rightPageUnder != null)
                    {
                        rightPageUnder.outerShadowsGrid.Clip = BuildPathGeometry(
                            new Point(width - h, height + _maxShadowWidth),
                            new Point(width - h, height),
                            new Point(width - (h * (zx - height) / zx), 0),
                            new Point(width - (h * (zx - height) / zx), -_maxShadowWidth),
                            new Point(width + _maxShadowWidth, -_maxShadowWidth),
                     new Point(width + _maxShadowWidth, height + _maxShadowWidth));
                    } //if (rightPageUnder != null)
                } //else if (zx < height)
            }

            // The under page is shown whole and only its shadow follows the fold, so its clip is
            // reset to its full size each frame.
            if (rightPageUnder != null)
            {
                rightPageUnder.innerGrid.Clip = new RectangleGeometry
                {
                    Rect = new Rect(0, 0,
                    rightPageUnder.ActualWidth, rightPageUnder.ActualHeight)
                };
                rightPageUnder.innerShadowRightPage.RenderTransform =
                    _shadowRightTransformation;
            }
            // The page is translated back into host coordinates by adding one page width, matching
            // the width subtracted by the callers.
            _ttPage.X = target.X + _pageSize.Width;
            _ttPage.Y = target.Y;
            _ttLeftShadow.X = -(width - h);
            _ttRightShadow.X = width - h;

            // The rotation pivots at the top edge for a top fold and at the bottom edge for a
            // bottom fold.
            double r = target.Y > 0 ? 0 : height;
            double a = Math.Atan2(t, Z - target.Y) * 180 / Math.PI;


            // Below the reference the page is flipped by 180 degrees so the same angle formula
            // works for a bottom fold.
            _rtPage.Angle = (target.Y >= 0) ? -a : 180 - a;
            _rtPage.CenterY = r;

            // The two inner shadows turn half the page angle, in opposite directions, so they lie
            // along the fold line between page and flap.
            _rtLeftShadow.Angle = -(_rtPage.Angle / 2);
            _rtLeftShadow.CenterY = r;
            _stLeftShadow.CenterY = _pageSize.Height / 2;

            _rtRightShadow.Angle = _rtPage.Angle / 2;
            _rtRightShadow.CenterY = r;
            _stRightShadow.CenterY = _pageSize.Height / 2;

            if (leftPageOver != null)
            {
                leftPageOver.RenderTransform = _pageTurnTransformation;
                leftPageOver.innerShadowLeftPage.RenderTransform = _shadowLeftTransformation;
            }
        }

        /// <summary>
        /// Returns null for any index outside the host's children, including negatives from a
        /// backward turn at the start and a missing page past the end; callers must check for null.
        /// </summary>
        BookPage GetPage(int index)
        {
            if (index <= -1 || index >= _itemHost.Children.Count)
                return null;
            return _itemHost.Children[index] as BookPage;
        }

        /// <summary>
        /// Builds a closed polygon from the given points in order; at least one point is required
        /// because the first is used as the start point.
        /// </summary>
        static PathGeometry BuildPathGeometry(params Point[] points)
        {
            PolyLineSegment polyLineSegment = new PolyLineSegment();
            polyLineSegment.Points = new PointCollection();
            foreach (Point point in points)
            {
                polyLineSegment.Points.Add(point);
            }
            PathFigure pathFigure = new PathFigure();
            pathFigure.IsClosed = true;
            pathFigure.StartPoint = points[0];
            pathFigure.Segments = new PathSegmentCollection();
            pathFigure.Segments.Add(polyLineSegment);
            PathGeometry pathGeometry = new PathGeometry();
            pathGeometry.Figures = new PathFigureCollection();
            pathGeometry.Figures.Add(pathFigure);
            return pathGeometry;
        }

        internal void Refresh()
        {
            Refresh(false, true);
        }

        /// <summary>
        /// Schedule reloading.
        /// </summary>
        internal void Refresh(bool avoidShowFold, bool deferred)
        {
            // Deferred refreshes are merged: any number of calls before the dispatcher runs
            // produce one reload, and a request to avoid the fold from any of them is kept. In
            // design mode the refresh runs at once.
            if (deferred && !System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                _needsReload = true;
                _avoidShowFold |= avoidShowFold;
                PlatformIndependent.C1BeginInvoke(this, () =>
                    {
                        // The flag is checked again because a direct Refresh in the meantime has
                        // already reloaded and cleared it.
                        if (_needsReload)
                        {
                            Refresh(_avoidShowFold);
                        }
                    });
            }
            else
            {
                Refresh(avoidShowFold);
            }
        }

        /// <summary>
        /// Lays out every page and resets all turn transforms, clips and shadows to the resting
        /// state. A pending deferred reload is consumed here so its queued callback does nothing.
        /// </summary>
        internal void Refresh(bool avoidShowFold)
        {
            if (_needsReload)
            {
                _needsReload = false;
                avoidShowFold |= _avoidShowFold;
                _avoidShowFold = false;
            }

            if (_itemHost != null)
            {
                // Each page is half the host's width, because two pages face each other across the
                // spine.
                _pageSize = new Size(_itemHost.ActualWidth / 2,
                    _itemHost.ActualHeight);

                for (int i = 0; i < _itemHost.Children.Count; i++)
                {
                    BookPage item = _itemHost.Children[i] as BookPage;

                    item.ShowInnerShadows = ShowInnerShadows;

                    item.Height = _itemHost.ActualHeight;
                    item.Width = _itemHost.ActualWidth / 2;
                    item.IsFirstPage = (i == 0);
                    item.IsLastPage = (i == _itemHost.Children.Count - 1);

                    // With the first page on the right, every item is shifted by one, so item 0
                    // gets index 1 and lands on the right.
                    int index = i + (IsFirstPageOnTheRight ? 1 : 0);
                    if (index % 2 == 0) //left page
                    {
                        item.SetValue(Canvas.LeftProperty, 0.0);
                        // Left pages stack with rising z order and right pages with falling z
                        // order, so the page nearest the current spread is on top on each side.
                        item.SetValue(Canvas.ZIndexProperty, index);
                        item.IsLeftPage = true;
                        // Only up to five sheets on each side of the current spread stay visible;
                        // farther pages are collapsed.
                        item.Visibility = (index <= CurrentPage && index > CurrentPage - 10)
                            ? Visibility.Visible
                            : Visibility.Collapsed;
                        item.ShowOuterShadows = (index == CurrentPage)
                            && ShowOuterShadows;
                    } //if (index % 2 == 0) //left page
                    else
                    {
                        item.SetValue(Canvas.LeftProperty, _itemHost.ActualWidth / 2);
                        item.SetValue(Canvas.ZIndexProperty, -index);
                        item.IsLeftPage = false;
                        item.Visibility = (index > CurrentPage && index < CurrentPage + 10)
                            ? Visibility.Visible
                            : Visibility.Collapsed;
                        item.ShowOuterShadows = (index == CurrentPage + 1)
                            && ShowOuterShadows;
                    }

                    item.RenderTransform = null;
                    item.innerShadowRightPage.RenderTransform = null;
                    item.innerShadowRightPage.Opacity = 0;
                    item.innerShadowLeftPage.RenderTransform = null;
                    item.innerShadowLeftPage.Opacity = 1;

                    item.innerGrid.Clip = null;
                    item.outerShadowsGrid.Clip = null;
                }
            }

            // With the fold always shown it is redrawn after each reset unless the caller, such as
            // the start of a drag, asked to avoid it.
            if (ShowPageFold == PageFoldVisibility.Always && !avoidShowFold)
            {
                ShowBottomRightFold();
            }
        }
        #endregion Private Methods

        #region Overrides
        /// <summary>
        /// Called when the <see cref="ItemsControl.Items"/> collection changes.
        /// </summary>
        /// <param name="e">
        /// A <see cref="NotifyCollectionChangedEventArgs"/> that indicates 
        /// details of the changed collection. 
        /// </param>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            // When items are removed beyond the current page, the page is pulled back; the
            // property change handler will round it to even and refresh, so no refresh is needed
            // here.
            if (Items.Count > 0 && CurrentPage >= Items.Count)
            {
                CurrentPage = Items.Count - 1;
                return;
            }
            Refresh();
        }

        /// <summary>
        /// When implemented in a derived class, returns class-specific 
        /// <see cref="DependencyObject"/> instances that are used to indicate 
        /// to the generator that each item is already its own container.
        /// </summary>
        /// <param name="item">
        /// Specified item to check.
        /// </param>
        /// <returns>
        /// true if the item is by definition its own container; 
        /// otherwise, false.
        /// </returns>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return false;
        }

        /// <summary>
        /// When overridden in a derived class, creates or identifies the element 
        /// that is used to display the given item.
        /// </summary>
        /// <returns>
        /// The element that is used to display the given item.
        /// </returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            BookPage page = new BookPage();

            page.innerGrid.Background = this.Background;


            return page;
        }

        /// <summary>
        /// Prepares the specified element to display the specified item. This 
        /// method is called by the <see cref="ItemsControl"/> infrastructure 
        /// for each item being displayed. 
        /// </summary>
        /// <param name="element">
        /// Element that will display the item.
        /// </param>
        /// <param name="item">
        /// Item to display.
        /// </param>
        protected override void PrepareContainerForItemOverride(
            DependencyObject element, object item)
        {
            BookPage page = element as BookPage;

            // Cache the host
            if (_itemHost == null)
            {
                // The page's parent is taken as the item host, so the items panel must be a Canvas
                // or this cast throws.
                _itemHost = (Canvas)VisualTreeHelper.GetParent(page);
            }

            // Determine whether to apply page template
            UIElement elementItem = item as UIElement;
            // Items that are not elements always get the page templates; elements get them only
            // when their attached ApplyPageTemplate value is True.
            if (elementItem == null 
                || (elementItem != null 
                    && (ApplyPageTemplate)elementItem.GetValue(ApplyPageTemplateProperty) 
                        == ApplyPageTemplate.True))
            {
                page.LeftPageTemplate = PlatformIndependent.AdjustContentControlTemplate(this.LeftPageTemplate);
                page.RightPageTemplate = PlatformIndependent.AdjustContentControlTemplate(this.RightPageTemplate);
            }

            // Set the content
            if (elementItem == null)
            {
                // Non-element items are shown by loading ItemTemplate, so an ItemTemplate must be
                // set when items are not elements. The page's DataContext hands the item to it.
                page.DataContext = item;
                page.PageContent.Content = this.ItemTemplate.LoadContent();
            }
            else
            {
                page.PageContent.Content = item;
            }
        }

        #endregion Overrides
    }
}
