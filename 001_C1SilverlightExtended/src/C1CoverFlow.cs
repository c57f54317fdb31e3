/*
 * An items control that lays its items out as a row of 3D-projected covers, with the selected
 * cover facing the viewer and the others turned aside and pushed back. Property changes, item
 * changes, size changes and clicks all funnel into StartAnimation, which hooks StepAnimation to
 * the per-frame rendering event. Each frame eases every cover's angle and position, and a shared
 * horizontal eye position, toward targets from CalcCoverX. UpdateItemsPositions then turns those
 * values into projection matrices, visibility, clipping and z-order. The handler unhooks itself
 * once nothing moved in a frame.
 */
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;
using System;
using System.Linq;
using System.Windows.Input;

namespace C1.Silverlight.Extended
{
    /// <summary>
    /// The template needs a Panel named Covers, and OnApplyTemplate throws outside design mode when
    /// it is missing. The optional CoversMask and Scroll parts add a fading opacity mask and a
    /// scrollbar bound to SelectedIndex.
    /// </summary>
    [TemplatePart(Name = ScrollElementName, Type = typeof(System.Windows.Controls.Primitives.ScrollBar))]
    [TemplateVisualState(Name = "MouseOver", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Disabled", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
    [TemplatePart(Name = "Covers", Type = typeof(Panel))]
    [TemplatePart(Name = "CoversMask", Type = typeof(FrameworkElement))]
    [StyleTypedProperty(Property = "ItemContainerStyle", StyleTargetType = typeof(C1CoverFlowItem))]
    public class C1CoverFlow : ItemsControl
    {
        internal const string CoversElementName = "Covers";
        internal const string CoversMaskElementName = "CoversMask";
        internal const string ScrollElementName = "Scroll";

        /// <summary>
        /// Template parts found in OnApplyTemplate. The code checks each for null before use,
        /// because only the covers panel is required and the template may not be applied yet.
        /// </summary>
        internal Panel _elementCovers;
        internal FrameworkElement _elementCoversMask;
        internal ScrollBar _elementScroll;

        /// <summary>
        /// These gate the SelectedIndexChanged and IsMouseOverChanged events; the internal
        /// reactions to those changes run whatever their values.
        /// </summary>
        private bool _throwSelectedIndexChanged;
        private bool _throwIsMouseOverChanged;        
        /// <summary>
        /// Current horizontal camera position in the same pixel units as CalcCoverX. StepAnimation
        /// eases it toward the selected cover's X, and UpdateItemsPositions shows covers relative
        /// to it.
        /// </summary>
        private double _eye;

        [SuppressMessage("Microsoft.Performance", "CA1820:TestForEmptyStringsUsingStringLength")]
        protected void ChangeVisualStateCommon(bool useTransitions)
        {
            // The three conditions exclude one another, so each call enters exactly one of Normal,
            // Disabled or MouseOver.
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

        /// <summary>
        /// Indicates the zero-based index of the selected item.
        /// </summary>
        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        /// <summary>
        /// This event is raised after the SelectedIndex property has changed.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs<int>> SelectedIndexChanged;

        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
        private static void OnSelectedIndexPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = d as C1CoverFlow;
            int oldValue = (int)e.OldValue;
            // The control's own reaction (scrollbar sync and animation restart) runs before
            // subscribers hear of the change.
            c.OnSelectedIndexChanged(oldValue);
            if (c.SelectedIndexChanged != null  && c._throwSelectedIndexChanged)
            {
                c.SelectedIndexChanged(c, new PropertyChangedEventArgs<int>
                {
                    OldValue = (int)e.OldValue,
                    NewValue = (int)e.NewValue
                });
            }
        }

        /// <summary>
        /// Eye distance
        /// </summary>
        public double EyeDistance
        {
            get { return (double)GetValue(EyeDistanceProperty); }
            set { SetValue(EyeDistanceProperty, value); }
        }

        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
        private static void OnEyeDistancePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = d as C1CoverFlow;
            double oldValue = (double)e.OldValue;
            c.OnEyeDistanceChanged(oldValue);
        }

        /// <summary>
        /// Number of visible items
        /// </summary>
        public int ItemsVisible
        {
            get { return (int)GetValue(ItemsVisibleProperty); }
            set { SetValue(ItemsVisibleProperty, value); }
        }

        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
        private static void OnItemsVisiblePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = d as C1CoverFlow;
            int oldValue = (int)e.OldValue;
            c.OnItemsVisibleChanged(oldValue);
        }

        /// <summary>
        /// Item distance
        /// </summary>
        public double ItemDistance
        {
            get { return (double)GetValue(ItemDistanceProperty); }
            set { SetValue(ItemDistanceProperty, value); }
        }

        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
        private static void OnItemDistancePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = d as C1CoverFlow;
            double oldValue = (double)e.OldValue;
            c.OnItemDistanceChanged(oldValue);
        }

        /// <summary>
        /// Selected item distance
        /// </summary>
        public double SelectedItemDistance
        {
            get { return (double)GetValue(SelectedItemDistanceProperty); }
            set { SetValue(SelectedItemDistanceProperty, value); }
        }

        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
        private static void OnSelectedItemDistancePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = d as C1CoverFlow;
            double oldValue = (double)e.OldValue;
            c.OnSelectedItemDistanceChanged(oldValue);
        }

        /// <summary>
        /// Angle of the outer covers
        /// </summary>
        public double ItemAngle
        {
            get { return (double)GetValue(ItemAngleProperty); }
            set { SetValue(ItemAngleProperty, value); }
        }

        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
        private static void OnItemAnglePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = d as C1CoverFlow;
            double oldValue = (double)e.OldValue;
            c.OnItemAngleChanged(oldValue);
        }

        /// <summary>
        /// Center cover offset for z-indexing
        /// </summary>
        public double SelectedItemOffset
        {
            get { return (double)GetValue(SelectedItemOffsetProperty); }
            set { SetValue(SelectedItemOffsetProperty, value); }
        }

        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
        private static void OnSelectedItemOffsetPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = d as C1CoverFlow;
            double oldValue = (double)e.OldValue;
            c.OnSelectedItemOffsetChanged(oldValue);
        }

        /// <summary>
        /// Speed of the item angle animation
        /// </summary>
        public double ItemAngleSpeed
        {
            get { return (double)GetValue(ItemAngleSpeedProperty); }
            set { SetValue(ItemAngleSpeedProperty, value); }
        }

        /// <summary>
        /// Speed of the item animation
        /// </summary>
        public double ItemSpeed
        {
            get { return (double)GetValue(ItemSpeedProperty); }
            set { SetValue(ItemSpeedProperty, value); }
        }

        /// <summary>
        /// Speed of the eye animation
        /// </summary>
        public double EyeSpeed
        {
            get { return (double)GetValue(EyeSpeedProperty); }
            set { SetValue(EyeSpeedProperty, value); }
        }        

        /// <summary>
        /// Item style
        /// </summary>
        public Style ItemContainerStyle
        {
            get { return (Style)GetValue(ItemContainerStyleProperty); }
            set { SetValue(ItemContainerStyleProperty, value); }
        }

        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
        private static void OnItemContainerStylePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = d as C1CoverFlow;
            Style oldValue = (Style)e.OldValue;
            c.OnItemContainerStyleChanged(oldValue);
        }        

        /// <summary>
        /// Eye height relative to the view height
        /// </summary>
        public double EyeHeight
        {
            get { return (double)GetValue(EyeHeightProperty); }
            set { SetValue(EyeHeightProperty, value); }
        }

        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
        private static void OnEyeHeightPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = d as C1CoverFlow;
            double oldValue = (double)e.OldValue;
            c.OnEyeHeightChanged(oldValue);
        }
        

        /// <summary>
        /// Gets whether the mouse is currently over the control.
        /// </summary>
        public bool IsMouseOver
        {
            get { return (bool)GetValue(IsMouseOverProperty); }
            internal set { SetValue(IsMouseOverProperty, value); }
        }
        /// <summary>
        /// This event is raised after the IsMouseOver property has changed.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs<bool>> IsMouseOverChanged;

        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
        private static void OnIsMouseOverPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = d as C1CoverFlow;
            if (c.IsMouseOverChanged != null  &&  c._throwIsMouseOverChanged)
            {
                c.IsMouseOverChanged(c, new PropertyChangedEventArgs<bool>
                {
                    OldValue = (bool)e.OldValue,
                    NewValue = (bool)e.NewValue
                });
            }
            c.ChangeVisualStateCommon(true);
        }

        /// <summary>
        /// These handlers keep IsMouseOver in step with the pointer, and its change callback
        /// refreshes the visual state.
        /// </summary>
        void C1Control_MouseLeave(object sender, MouseEventArgs e)
        {
            IsMouseOver = false;
        }

        void C1Control_MouseEnter(object sender, MouseEventArgs e)
        {
            IsMouseOver = true;
        }

        /// <summary>
        /// Initializes a new instance of the cover flow control.
        /// </summary>
        public C1CoverFlow()
        {
            // The event-raising flags are set before anything else so any change made later raises
            // its event.
            _throwSelectedIndexChanged = true;
            _throwIsMouseOverChanged = true;

            this.DefaultStyleKey = typeof(C1CoverFlow);
            this.IsEnabledChanged += (s, a) =>
            {
                ChangeVisualStateCommon(true);
            }; MouseEnter += new MouseEventHandler(C1Control_MouseEnter); MouseLeave += new MouseEventHandler(C1Control_MouseLeave);
            // Starts the animation loop at once and restarts it on every resize, since cover
            // spacing scales with the view height.
            SetCustomDefaultValues();
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes call System.Windows.FrameworkElement.ApplyTemplate().
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Missing or mistyped parts add text to this string through the helper instead of
            // throwing one at a time, so one exception can report every problem.
            var errors = string.Empty;

            // Apply template first:
            base.OnApplyTemplate();

            // Find parts:
            _elementCovers = GetTemplateChild<Panel>(C1CoverFlow.CoversElementName, true, ref errors);
            // Only the covers panel is required; a template without a mask or scrollbar still
            // applies.
            _elementCoversMask = GetTemplateChild<FrameworkElement>(C1CoverFlow.CoversMaskElementName, false, ref errors);
            _elementScroll = GetTemplateChild<ScrollBar>(C1CoverFlow.ScrollElementName, false, ref errors);
            // In design mode a broken template is tolerated silently, and the visual-state update
            // and scrollbar wiring are then skipped.
            if (!string.IsNullOrEmpty(errors))
            {
                if (!DesignerProperties.GetIsInDesignMode(this))
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Template cannot be applied to {0}.\nDetails: {1}", GetType().Name, errors));
                }
            } 
            else
            {
                // Update visual state:
                ChangeVisualStateCommon(true);
                // Custom code:
                OnAfterApplyTemplate();
            }
        }

        #region ApplyTemplateHelpers

        // Utility methods for C1Control derived classes.

        private T GetTemplateChild<T>(string childName, bool required, ref string errors) where T : class
        {
            // Looks up the named element in the applied template, records an error if it is
            // missing (when required) or of the wrong type, and returns it cast to T, or null.
            DependencyObject child = GetTemplateChild(childName);
            ApplyTemplateHelper.VerifyTemplateChild(typeof(T), "template part", childName, child, required, ref errors);
            return child as T;
        }

        private static T GetTemplateChildResource<T>(FrameworkElement root, string resourceName, bool required, ref string errors) where T : class
        {
            // Same check as for template parts, but the object comes from the root element's
            // resource dictionary by key.
            object resource = root.Resources[resourceName];
            ApplyTemplateHelper.VerifyTemplateChild(typeof(T), "resource", resourceName, resource, required, ref errors);
            return resource as T;
        }

        private static Storyboard GetTemplateChildResource(FrameworkElement root, string resourceName, bool required, ref string errors)
        {
            return GetTemplateChildResource<Storyboard>(root, resourceName, required, ref errors);
        }


        #endregion

        #region me

        /// <summary>
        /// Nothing here sets property defaults; those come from the registrations at the end of the
        /// class. This runs the first animation pass and keeps the layout rebuilt on resize.
        /// </summary>
        private void SetCustomDefaultValues()
        {
            StartAnimation();

            SizeChanged += (s, e) => { StartAnimation(); };
        }

        private void OnAfterApplyTemplate()
        {
            if (_elementScroll != null)
            {
                // Bounds are set before the value so the thumb can reach the current index.
                UpdateScrollBounds();
                // A selection made before the template existed is shown by the thumb too.
                _elementScroll.Value = SelectedIndex;
                // The handler is attached after the initial value is set, so that set does not
                // feed back into SelectedIndex. The cast truncates, so a value of 3.7 selects
                // index 3.
                _elementScroll.ValueChanged += (s, e) =>
                {
                    SelectedIndex = (int)_elementScroll.Value;
                };
            }

            StartAnimation();
        }

        private void OnSelectedIndexChanged(int old)
        {
            // Writing the scrollbar only when it differs keeps the
            // scrollbar-to-SelectedIndex-to-scrollbar round trip from looping.
            if (_elementScroll != null && SelectedIndex != _elementScroll.Value)
            {
                _elementScroll.Value = SelectedIndex;
            }
            StartAnimation();
        }        

        private void OnEyeDistanceChanged(double old)
        {
            StartAnimation();
        }

        private void OnEyeHeightChanged(double old)
        {
            StartAnimation();
        }

        private void OnItemSizeChanged(double old)
        {
            StartAnimation();
        }

        /// <summary>
        /// ItemsVisible sets the scrollbar page size and the width of the visible window, so both
        /// are refreshed.
        /// </summary>
        private void OnItemsVisibleChanged(int old)
        {
            UpdateScrollBounds();
            StartAnimation();
        }

        private void OnItemDistanceChanged(double old)
        {
            StartAnimation();
        }

        private void OnSelectedItemDistanceChanged(double old)
        {
            StartAnimation();
        }

        private void OnItemAngleChanged(double old)
        {
            StartAnimation();
        }        

        private void OnSelectedItemOffsetChanged(double old)
        {
            StartAnimation();
        }

        private void OnItemContainerStyleChanged(Style old)
        {
            // Only containers that already exist are restyled here; ones created later get the
            // style in PrepareContainerForItemOverride.
            for (int i = 0; i < Items.Count; i++)
            {
                var item = ItemContainerGenerator.ContainerFromIndex(i) as C1CoverFlowItem;
                if(item != null)
                    item.Style = ItemContainerStyle;
            }
        }

        /// <summary>
        /// Any add, remove or reset changes the scroll range and the cover targets, so both are
        /// recomputed.
        /// </summary>
        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            UpdateScrollBounds();
            StartAnimation();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Items that are already C1CoverFlowItem instances are shown as they are; any other
            // item gets a new container.
            return item is C1CoverFlowItem;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new C1CoverFlowItem();
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            var container = element as C1CoverFlowItem;

            if (container != null)
            {
                // New containers start hidden until UpdateItemsPositions decides whether they fall
                // inside the visible window. The size and click handlers attached here are removed
                // again in ClearContainerForItemOverride.
                container.Visibility = Visibility.Collapsed;
                container.Style = ItemContainerStyle;
                container.SizeChanged += ContainerSizeChanged;
                container.MouseLeftButtonDown += ContainerMouseLeftButtonDown;
            }
        }

        void ContainerMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking a cover selects it by asking the generator for the container's index, which
            // drives the scrollbar and animation through the SelectedIndex callback.
            SelectedIndex = ItemContainerGenerator.IndexFromContainer(sender as DependencyObject);
        }

        void ContainerSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A cover's new size changes its projection offsets, so the frame loop has to run
            // again.
            StartAnimation();
        }

        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            var container = element as C1CoverFlowItem;
            if (container != null)
            {
                container.SizeChanged -= ContainerSizeChanged;
                container.MouseLeftButtonDown -= ContainerMouseLeftButtonDown;
            }
        }

        private void StartAnimation()
        {
            // Removing before adding keeps exactly one subscription however often this is called,
            // because both delegates wrap the same instance method. Calling it while the loop is
            // running just keeps it running.
            CompositionTarget.Rendering -= new EventHandler(StepAnimation);
            CompositionTarget.Rendering += new EventHandler(StepAnimation);
        }

        private void UpdateScrollBounds()
        {
            if (_elementScroll != null)
            {
                // Maps scrollbar values onto item indices 0 to Count-1, and a page jump moves by
                // one screenful of covers.
                _elementScroll.Maximum = Items.Count - 1;
                _elementScroll.LargeChange = ItemsVisible;
            }
        }

        private void StepAnimation(object s, EventArgs args)
        {
            // Becomes true if any cover or the eye changed this frame. When every value has
            // reached its target the handler unsubscribes, so an idle control costs nothing per
            // frame.
            var schedule = false;

            // Non-selected covers are moved back in depth by this many pixels. With height 200 and
            // the default 0.6 that is 120.
            var centerOffset = View.Height * Math.Abs(SelectedItemOffset);
            var itemAngle = Math.Abs(ItemAngle);
            for (int i = 0; i < Items.Count; i++)
            {
                var container = ItemContainerGenerator.ContainerFromIndex(i) as C1CoverFlowItem;
                if (container == null)
                    continue;

                // Covers left of the selection turn by -ItemAngle, covers to the right by
                // +ItemAngle, and the selected cover faces front at 0.
                var toAngle = i == SelectedIndex ? 0 : i < SelectedIndex ? -itemAngle : itemAngle;                
                // Position.X is the cover's place along the row, and Position.Y is used as depth
                // by the projection. The selected cover sits at 0 and the rest at -centerOffset.
                var toPosition = new Point(CalcCoverX(i), SelectedIndex == i ? 0 : -centerOffset);

                var angle = Lerp(container.Angle, toAngle, ItemAngleSpeed);
                schedule = schedule || angle != container.Angle;
                container.Angle = angle;

                // Both coordinates move the same fraction, so a cover travels in a straight line
                // toward its target.
                var position = new Point(Lerp(container.Position.X, toPosition.X, ItemSpeed), Lerp(container.Position.Y, toPosition.Y, ItemSpeed));
                schedule = schedule || position != container.Position;
                container.Position = position;
            }

            // The eye follows the selected cover on its own speed, so the camera can lag behind
            // the covers as they settle.
            double eyeTarget = CalcCoverX(SelectedIndex);
            var eye = Lerp(_eye, eyeTarget, EyeSpeed);
            schedule = schedule || eye != _eye;
            _eye = eye;


            // Projection and z-order are rebuilt every frame, including the last one, so the
            // settled layout is always drawn.
            UpdateItemsPositions();

            if (!schedule)
                CompositionTarget.Rendering -= new EventHandler(StepAnimation);
        }

        /// <summary>
        /// Gives a cover's X along the row in pixels, scaled by View.Height. Inside the visible
        /// window, neighbours are spaced `space` apart. The selected cover gets `selectedSpace` on
        /// each side, and each edge of the window adds an extra `coverSpace` gap. Example with
        /// height 200 and the defaults (space 50, selectedSpace 180, coverSpace 200), SelectedIndex
        /// 10 and ItemsVisible 17: index=1 gives 50, index=2 gives 250, index=9 gives 600, index=10
        /// gives 780 and index=11 gives 960.
        /// </summary>
        private double CalcCoverX(int index)
        {
            var space = View.Height * Math.Abs(ItemDistance);
            var coverSpace = View.Height;
            var selectedSpace = View.Height * Math.Abs(SelectedItemDistance);
            // When ItemsVisible is even, the extra slot goes before the selection. With
            // ItemsVisible 4 that gives two covers before and one after.
            var itemsBefore = (ItemsVisible - 1) / 2 + (ItemsVisible - 1) % 2;
            var itemsAfter = (ItemsVisible - 1) / 2;
            var firstVisible = Math.Max(0, SelectedIndex - itemsBefore);
            var afterLastVisible = SelectedIndex + itemsAfter + 1;
            // Covers left of the visible window keep plain spacing, capped at firstVisible - 1
            // gaps. With no hidden covers on the left this term is 0.
            var result = space * Math.Min(index, Math.Max(firstVisible - 1, 0));
            if (index >= firstVisible)
            {
                // Entering the window adds one coverSpace gap, then plain spacing up to the cover
                // just before the selection.
                result += coverSpace + space * (Math.Min(index, Math.Max(SelectedIndex - 1, 0)) - firstVisible);
                if (index >= SelectedIndex)
                {
                    result += selectedSpace;
                    if (index > SelectedIndex)
                    {
                        // Past the selection comes a second selectedSpace gap, then plain spacing
                        // up to the window's last cover, and finally another coverSpace gap and
                        // plain spacing for covers beyond the window.
                        result += selectedSpace + space * (Math.Min(index, afterLastVisible - 1) - (SelectedIndex + 1));
                        if (index >= afterLastVisible)
                        {
                            result += coverSpace + space * (index - afterLastVisible);
                        }
                    }
                }
            }
            return result;
        }

        private double Lerp(double x, double y, double lerp)
        {
            // Moves a fraction lerp of the way from x to y. A lerp of 0 never moves and a lerp of
            // 1 jumps straight to the target.
            var value = x * (1.0 - lerp) + y * lerp;
            // Results within 1 of the target snap to it, so repeated steps end exactly on y and
            // the frame loop can stop. With x 0, y 60 and lerp 0.5, the steps are 30, 45, 52.5,
            // 56.25, 58.125, then 59.06, which snaps to 60.
            return Math.Abs(value - y) < 1 ? y : value;
        }

        private void UpdateItemsPositions()
        {
            if (_elementCovers == null)
                return;


            // Without the template's covers panel there is nothing to project onto, so the whole
            // frame update is skipped.
            var itemsAfter = (ItemsVisible - 1) / 2;

            // Window width is twice the distance from the selected cover to the last cover after
            // it, plus one cover, capped at the panel width. With the defaults, height 200 and
            // SelectedIndex 10, that is (1310 - 780) * 2 + 200 = 1260.
            var width = Math.Min((CalcCoverX(SelectedIndex + itemsAfter) - CalcCoverX(SelectedIndex)) * 2.0 + View.Height, _elementCovers.ActualWidth);


            if (_elementCoversMask != null && _elementCoversMask.OpacityMask is LinearGradientBrush)
            {
                var brush = _elementCoversMask.OpacityMask as LinearGradientBrush;
                // Scaling the gradient by width / ActualWidth and shifting it by half the leftover
                // keeps the fade centred on the visible window, in the brush's relative
                // coordinates.
                var maskScale = width / _elementCovers.ActualWidth;
                brush.RelativeTransform = new TransformGroup()
                {
                    Children = { 
                        new ScaleTransform() { ScaleX = maskScale },
                        new TranslateTransform() { X = (1 - maskScale) / 2 }
                    }
                };
            }

            // The clip is the same centred window, so covers outside it are cut off even while
            // they are still visible.
            _elementCovers.Clip = new RectangleGeometry()
            {
                Rect = new Rect(Math.Max(_elementCovers.ActualWidth - width, 0) / 2, 0, Math.Min(width, _elementCovers.ActualWidth), _elementCovers.ActualHeight)
            };

            var size = View;
            var covers = new System.Collections.Generic.List<C1CoverFlowItem>();
            // One camera transform is shared by all covers: shift by the eye height and step back
            // EyeDistance view heights, apply perspective, scale to the view, and undo the
            // vertical shift. The half-angle's tangent is 0.5 / EyeDistance, half a view height
            // over the eye's distance in view heights.
            var matrix = MatrixUtil.Translation(0, -size.Height * EyeHeight, -EyeDistance * size.Height)
                * MatrixUtil.PerspectiveFovRH(Math.Atan(0.5 / EyeDistance) * 2, size.Width / size.Height, 1, Math.Max(size.Width, size.Height) * 2)
                * MatrixUtil.Scale(size.Width / 2, size.Height / 2, 1)
                * MatrixUtil.Translation(0, size.Height * EyeHeight, 0);

            for (var i = 0; i < Items.Count; i++)
            {
                var el = ItemContainerGenerator.ContainerFromIndex(i) as C1CoverFlowItem;
                if (el == null)
                    continue;

                // A cover is shown when its horizontal extent, taken as one view height wide
                // around Position.X, overlaps the window centred on the eye.
                if (el.Position.X + View.Height / 2 > _eye - width / 2 &&
                    el.Position.X - View.Height / 2 < _eye + width / 2)
                {
                    // One Matrix3DProjection is created per container and reused on later frames.
                    var proj = el.ContentProjection as Matrix3DProjection;
                    if (proj == null)
                    {
                        proj = new Matrix3DProjection();
                        el.ContentProjection = proj;
                    }

                    // m1 moves the cover so its horizontal centre is at the origin and its bottom
                    // edge at the view's bottom, turns it by its angle, and places it by its
                    // offset from the eye and its depth. m2 undoes the first offset afterwards.
                    var m1 = MatrixUtil.Translation(-el.ActualWidth / 2, size.Height - el.ActualHeight, 0)
                        * MatrixUtil.RotationY(el.Angle)
                        * MatrixUtil.Translation(el.Position.X - _eye, 0, el.Position.Y);
                    var m2 = MatrixUtil.Translation(el.ActualWidth / 2, -size.Height + el.ActualHeight, 0);
                    // The model matrix, without perspective, is stored separately on the
                    // projection through this attached property, next to the full projection
                    // matrix.
                    proj.SetValue(C1Reflector.ModelMatrixProperty, m1 * m2);
                    proj.ProjectionMatrix = m1 * matrix * m2;

                    el.Visibility = Visibility.Visible;
                    covers.Add(el);
                }
                else
                    el.Visibility = Visibility.Collapsed;
            }

            if(covers.Any())
            {
                var value = 0;
                // Covers are sorted so the ones that should be behind come first, and get
                // increasing z-indexes in that order. The largest depth is passed in to identify
                // the front cover.
                foreach(var cover in covers.OrderBy(el => el, new CoverComparer(covers.Max(e => e.Position.Y))))
                {
                    Canvas.SetZIndex(cover, value++);
                }
            }
        }

        /// <summary>
        /// Cover geometry is scaled by the size of the first container's visual parent. Before
        /// containers exist or are in the tree, a 200 by 200 size is used, which is the height
        /// behind the numbers in CalcCoverX's example.
        /// </summary>
        Size View
        {
            get
            {
                if (Items.Count > 0)
                {
                    var el = ItemContainerGenerator.ContainerFromIndex(0) as FrameworkElement;
                    if (el != null && VisualTreeHelper.GetParent(el) is FrameworkElement)
                    {
                        var p = VisualTreeHelper.GetParent(el) as FrameworkElement;
                        return new Size(p.ActualWidth, p.ActualHeight);
                    }
                }
                return new Size(200, 200);
            }
        }

        class CoverComparer : System.Collections.Generic.IComparer<C1CoverFlowItem>
        {
            private double _maxY;

            public CoverComparer(double maxY)
            {
                _maxY = maxY;
            }

            public int Compare(C1CoverFlowItem cover1, C1CoverFlowItem cover2)
            {
                // On the same side, covers nearer the centre sort later and so draw on top.
                // Right-side covers (positive angle) with larger X sort first, and the sign flips
                // this for the left side. Two covers with angle 0 compare equal.
                if (Math.Sign(cover1.Angle) == Math.Sign(cover2.Angle))
                    return cover2.Position.X.CompareTo(cover1.Position.X) * Math.Sign(cover1.Angle);

                // Across sides, the cover at the greatest depth (the selected one once settled)
                // always sorts last and draws over everything.
                if (cover1.Position.Y == _maxY)
                {
                    return 1;
                }
                if (cover2.Position.Y == _maxY)
                {
                    return -1;
                }
                
                // Otherwise a left-turned cover sorts after, and so draws above, a right-turned
                // one.
                return Math.Sign(cover2.Angle).CompareTo(Math.Sign(cover1.Angle));
            }
        }
        #endregion                

        /// <summary>
        /// SelectedIndex defaults to 0. The layout defaults are ratios of the view height, except
        /// ItemsVisible (a count) and ItemAngle (passed straight to the Y rotation).
        /// </summary>
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(System.Int32), typeof(C1CoverFlow), new PropertyMetadata(new PropertyChangedCallback(OnSelectedIndexPropertyChanged)));
        public static readonly DependencyProperty EyeDistanceProperty = DependencyProperty.Register("EyeDistance", typeof(System.Double), typeof(C1CoverFlow), new PropertyMetadata(1.5, new PropertyChangedCallback(OnEyeDistancePropertyChanged)));
        public static readonly DependencyProperty ItemsVisibleProperty = DependencyProperty.Register("ItemsVisible", typeof(System.Int32), typeof(C1CoverFlow), new PropertyMetadata(17, new PropertyChangedCallback(OnItemsVisiblePropertyChanged)));
        public static readonly DependencyProperty ItemDistanceProperty = DependencyProperty.Register("ItemDistance", typeof(System.Double), typeof(C1CoverFlow), new PropertyMetadata(0.25, new PropertyChangedCallback(OnItemDistancePropertyChanged)));
        public static readonly DependencyProperty SelectedItemDistanceProperty = DependencyProperty.Register("SelectedItemDistance", typeof(System.Double), typeof(C1CoverFlow), new PropertyMetadata(0.9, new PropertyChangedCallback(OnSelectedItemDistancePropertyChanged)));
        public static readonly DependencyProperty ItemAngleProperty = DependencyProperty.Register("ItemAngle", typeof(System.Double), typeof(C1CoverFlow), new PropertyMetadata(60.0, new PropertyChangedCallback(OnItemAnglePropertyChanged)));
        public static readonly DependencyProperty SelectedItemOffsetProperty = DependencyProperty.Register("SelectedItemOffset", typeof(System.Double), typeof(C1CoverFlow), new PropertyMetadata(0.6, new PropertyChangedCallback(OnSelectedItemOffsetPropertyChanged)));
        /// <summary>
        /// The three speed properties have no change callback. StepAnimation reads them every
        /// frame, so a new speed takes effect only while an animation is running.
        /// </summary>
        public static readonly DependencyProperty ItemAngleSpeedProperty = DependencyProperty.Register("ItemAngleSpeed", typeof(System.Double), typeof(C1CoverFlow), new PropertyMetadata(0.5));
        public static readonly DependencyProperty ItemSpeedProperty = DependencyProperty.Register("ItemSpeed", typeof(System.Double), typeof(C1CoverFlow), new PropertyMetadata(0.4));
        public static readonly DependencyProperty EyeSpeedProperty = DependencyProperty.Register("EyeSpeed", typeof(System.Double), typeof(C1CoverFlow), new PropertyMetadata(0.25));
        public static readonly DependencyProperty ItemContainerStyleProperty = DependencyProperty.Register("ItemContainerStyle", typeof(System.Windows.Style), typeof(C1CoverFlow), new PropertyMetadata(new PropertyChangedCallback(OnItemContainerStylePropertyChanged)));
        public static readonly DependencyProperty EyeHeightProperty = DependencyProperty.Register("EyeHeight", typeof(System.Double), typeof(C1CoverFlow), new PropertyMetadata(0.25, new PropertyChangedCallback(OnEyeHeightPropertyChanged)));
        /// <summary>
        /// IsMouseOver defaults to false and is set only from the control's own MouseEnter and
        /// MouseLeave handlers.
        /// </summary>
        public static readonly DependencyProperty IsMouseOverProperty = DependencyProperty.Register("IsMouseOver", typeof(bool), typeof(C1CoverFlow), new PropertyMetadata(new PropertyChangedCallback(OnIsMouseOverPropertyChanged)));
    }
}
