using System;
using C1.Silverlight;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Globalization;
using C1.Silverlight.Extended.Utilities;
using System.Linq;

namespace C1.Silverlight.Extended
{
    /// <summary>
    /// Control that wraps an HTML element in a Silverlight control that allow you to specify an URL, or some HTML content to display.
    /// </summary>
    /// <remarks>
    /// At the contractary of a <see cref="StackPanel" />, a <see cref="C1HtmlHost"/> support positionning and zIndex.
    /// It also support manipulating the displayed HTML in JavaScript.
    /// To use this control, you must:
    /// <ol>
    /// <li>Set the SourceUri property to an accessible URI (same domain as the Silverlight app) to dispplay an existing web page.</li>
    /// <li>OR Set the SourceHtml property to some HTML or Text Content</li>
    /// <li>AND Set the Windowless parameter to true on the HTML object tag of the host HTML page</li>
    /// </ol>
    /// </remarks>
    public class C1HtmlHost : Panel, IDisposable
    {
        private const string ERR_MUSTBEWINDOWLESS = "To use this control the Silverlight plugin must have its 'windowless' parameter set to true.";

        public static readonly DependencyProperty SourceHtmlProperty = DependencyProperty.Register(
          "SourceHtml",
          typeof(string),
          typeof(C1HtmlHost),
          new PropertyMetadata(OnSourceHtmlPropertyChanged));

        /// <summary>
        /// Gets or sets the content of this control.
        /// </summary>
        public string SourceHtml
        {
            get { return (string)GetValue(SourceHtmlProperty); }
            set { SetValue(SourceHtmlProperty, value); }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
        private static void OnSourceHtmlPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // These callbacks are registered only for C1HtmlHost, so the cast always yields an
            // instance.
            var c = d as C1HtmlHost;
            string oldValue = (string)e.OldValue;
            c.OnSourceHtmlChanged(oldValue);
        }

        public static readonly DependencyProperty SourceUriProperty = DependencyProperty.Register(
          "SourceUri",
          typeof(Uri),
          typeof(C1HtmlHost),
          new PropertyMetadata(OnSourceUriPropertyChanged));

        /// <summary>
        /// Gets or sets the URI of the page to represent this control.
        /// </summary>
        [System.ComponentModel.TypeConverter(typeof(System.UriTypeConverter))]
        public Uri SourceUri
        {
            get { return (Uri)GetValue(SourceUriProperty); }
            set { SetValue(SourceUriProperty, value); }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
        private static void OnSourceUriPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = d as C1HtmlHost;
            var oldValue = (Uri)e.OldValue;
            c.OnSourceUriChanged(oldValue);
        }

        private enum HtmlHostMode
        {
            None,
            Uri,
            Content,
        }

        /// <summary>
        /// The "f" prefix and the removed dashes make the name a valid JavaScript identifier,
        /// because a GUID string can start with a digit and contains dashes. The name is unique per
        /// instance, so several hosts can register onload handlers on the shared C1HtmlHost object
        /// without colliding.
        /// </summary>
        private string _onloadname = "f" + Guid.NewGuid().ToString().Replace("-", "");
        private Size _lastMeasure;
        private bool _isWindowless;
        private HtmlHostMode _mode;
        internal HtmlElement _element;

        /// <summary>
        /// Creates a new instance of this control.
        /// </summary>
        public C1HtmlHost()
        {
            SetCustomDefaultValues();
        }

        internal C1HtmlHost(bool checkWindowless)
        {
            SetCustomDefaultValues(checkWindowless);
        }

        internal void SetCustomDefaultValues(params bool[] checkWindowless)
        {
            this.FrameBorder = true;

            if (HtmlPage.IsEnabled)
            {
                // With no argument, params gives an empty array, and the check defaults to on.
                var mustBeWindowless = checkWindowless.Length > 0 ? checkWindowless[0] : true;
                // Passing false to the internal constructor skips the windowless check, so the
                // overlay is built even when the plugin is windowed.
                _isWindowless = Application.Current.Host.Settings.Windowless || !mustBeWindowless;
                if (_isWindowless)
                {
                    _element = HtmlPage.Document.CreateElement("div");
                    _element.SetStyleAttribute("position", "absolute");
                    int zindex;
                    // If the plugin has no numeric zIndex, TryParse leaves 0, so the overlay gets
                    // 1. In every case it sits one level above the plugin.
                    int.TryParse(HtmlPage.Plugin.GetStyleAttribute("zIndex"), out zindex);
                    _element.SetStyleAttribute("zIndex", (zindex + 1).ToString()); // Set the zindex to the value configured in the page
                    _element.SetStyleAttribute("width", "0px");
                    _element.SetStyleAttribute("height", "0px");
                    _element.SetStyleAttribute("left", "0px");
                    _element.SetStyleAttribute("top", "0px");
                    _element.SetStyleAttribute("overflow", "hidden");
                    LayoutUpdated += (s, e) =>
                                         {
                                             // Positioning is deferred to the dispatcher so it
                                             // reads ActualWidth and transforms after the current
                                             // layout pass has finished.
                                             Dispatcher.BeginInvoke(() => OnLayoutUpdated());
                                         };
                    UpdateContent();
                }
                else
                {
                    // Without windowless mode the HTML cannot be drawn over the plugin, so the
                    // control shows an explanation instead.
                    this.DisplayMessage(ERR_MUSTBEWINDOWLESS);
                }
            }
            else
            {
                // This text appears when the HTML bridge is unavailable, such as outside a browser
                // page.
                this.DisplayMessage("HTML Host");
            }
        }

        private void DisplayMessage(string message)
        {
            Children.Clear();
            Children.Add(new Border
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    Background = new SolidColorBrush(Colors.White),
                    Child = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap }
                });
        }

        /// <summary>
        /// Finalizes an instance of the C1HtmlHost class.
        /// Cleans the host and removes the content from the DOM.
        /// </summary>
        ~C1HtmlHost()
        {
            if (_element != null && HtmlPage.IsEnabled)
            {
                // A finalizer runs off the UI thread, and the DOM can only be touched through the
                // dispatcher. Any failure during that late cleanup is swallowed.
                this.Dispatcher.BeginInvoke(() =>
                     {
                         try
                         {
                             CleanHtml();
                         }
                         catch { }
                     });
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// Cleans the html content and removes it from the DOM.
        /// </summary>
        public void Dispose()
        {
            // Explicit disposal cleans up the DOM directly, so the finalizer pass is no longer
            // needed.
            GC.SuppressFinalize(this);
            if (_element != null && HtmlPage.IsEnabled)
            {
                CleanHtml();
                // Clearing the field makes a second Dispose call, and any later layout callback, a
                // no-op.
                _element = null;
            }
        }

        /// <summary>
        /// Gets the HtmlElement hosted and wrapped by this control.
        /// </summary>
        public HtmlElement HtmlElement
        {
            // This returns the first child of the overlay div, which is the content wrapper div or
            // the iframe. The property assumes the overlay was created and filled.
            get { return _element.Children[0] as HtmlElement; }
        }

        /// <summary>
        /// Occurs when the URI of this pages has been fully loaded
        /// </summary>
        public event EventHandler UriLoaded;

        /// <summary>
        /// Gets or sets a value indicating whether the IFRAME should display a border.
        /// </summary>
        public Boolean FrameBorder { get; set; }

        private void OnSourceHtmlChanged(string oldValue)
        {
            // A non-empty SourceHtml always switches to content mode. Clearing it falls back to
            // the uri if one is set, and otherwise to None.
            if (!string.IsNullOrEmpty(this.SourceHtml))
            {
                _mode = HtmlHostMode.Content;
            }
            else if (_mode == HtmlHostMode.Content)
            {
                if (this.SourceUri != null)
                {
                    _mode = HtmlHostMode.Uri;
                }
                else
                {
                    _mode = HtmlHostMode.None;
                }
            }
            // Whichever property changed last decides the mode when both are set.
            UpdateContent();
        }

        private void OnSourceUriChanged(Uri oldValue)
        {
            // A non-null SourceUri always switches to uri mode. Clearing it falls back to
            // SourceHtml if that is non-empty, and otherwise to None.
            if (this.SourceUri != null)
            {
                _mode = HtmlHostMode.Uri;
            }
            else if (_mode == HtmlHostMode.Uri)
            {
                if (!string.IsNullOrEmpty(this.SourceHtml))
                {
                    _mode = HtmlHostMode.Content;
                }
                else
                {
                    _mode = HtmlHostMode.None;
                }
            }
            UpdateContent();
        }

        private void OnLayoutUpdated()
        {
            if (_element == null)
            {
                return;
            }
            Point p = DomUtil.SilverlightLocation;
            var rootOffset = new Point(0, 0);

            // if this element has no width/height, or not all parents are visible, don't show it:
            bool measure = this.ActualWidth != 0 || this.ActualHeight != 0;
            var parents = this.GetAllParents();
            parents.Insert(0, this);
            var rootElm = parents.Last();
            // The overlay is shown only if this element and every ancestor are Visible and it has
            // a non-zero size. Collapsing any ancestor therefore hides the HTML.
            measure &= parents.All(e => e.Visibility == Visibility.Visible);

            // if our root element is the root visual of the application, measure relative 
            // to it (this is more accurate, particularly in transformations):
            bool popup = rootElm == Application.Current.RootVisual || rootElm.Parent is Popup && (rootElm.Parent as Popup).IsOpen;
            if (measure)
            {
                if (popup)
                {
                    try
                    {
                        // The offset is taken relative to RootVisual and then added to the
                        // plugin's page location below.
                        rootOffset = this.C1TransformToVisual(Application.Current.RootVisual).Transform(new Point(0, 0));
                    }
                    catch (ArgumentException)
                    {
                        // element may not share a common ancestor with RootVisual, transformation would fail...
                        // in this case, don't measure relative to RootVisual
                        // this may happen when we are loaded in a popup not yet inserted in the RootVisual:
                        popup = measure = false;
                    }
                }
            }
            var clip = this.GetAccumulatedClip(rootOffset);
            // CSS rect takes top, right, bottom, left. Top and left are rounded up while right and
            // bottom are truncated, so a clip of 0.4..99.6 gives rect(1px 99px ... 1px).
            _element.SetStyleAttribute("clip", string.Format(CultureInfo.InvariantCulture, "rect({0}px {1}px {2}px {3}px)", (int)Math.Ceiling(clip.Top), (int)clip.Right, (int)clip.Bottom, (int)Math.Ceiling(clip.Left)));
            _element.SetStyleAttribute("left", (int)(p.X + rootOffset.X) + "px");
            _element.SetStyleAttribute("top", (int)(p.Y + rootOffset.Y) + "px");
            // The outer div is sized to the clip's right and bottom edges, so content outside the
            // clipped area is not shown.
            _element.SetStyleAttribute("width", (int)Math.Ceiling(clip.Right) + "px");
            _element.SetStyleAttribute("height", (int)Math.Ceiling(clip.Bottom) + "px");

            // if the element can be placed relative to the RootVisual, attach it to the DOM, otherwise don't (to prevent
            // browsers fighting to get focus for the HTML element):
            if (popup && !HtmlPage.Document.Body.Children.Contains(_element))
            {
                HtmlPage.Document.Body.AppendChild(_element);
            }
            else if (!popup && HtmlPage.Document.Body.Children.Contains(_element))
            {
                HtmlPage.Document.Body.RemoveChild(_element);
            }

            _element.SetStyleAttribute("display", measure ? "block" : "none");
            // in some circumstances, HTML browsers set scroll to the value of active elements...keep element at
            // default scroll position to display correctly:
            _element.SetProperty("scrollTop", 0);
            _element.SetProperty("scrollLeft", 0);

            // The first child is the wrapper div or the iframe written by UpdateContent. It always
            // gets the control's full size, while the outer div clips it.
            var child = (HtmlElement)_element.GetProperty("firstChild");
            child.SetStyleAttribute("width", (int)Math.Ceiling(this.ActualWidth) + "px");
            child.SetStyleAttribute("height", (int)Math.Ceiling(this.ActualHeight) + "px");
        }

        /// <summary>
        /// Arranges the children of this control.
        /// </summary>
        /// <param name="finalSize">The final area within the parent that this object should use to arrange itself and its children.</param>
        /// <returns>The actual size that is used after the element is arranged in layout.</returns>
        protected override System.Windows.Size ArrangeOverride(System.Windows.Size finalSize)
        {
            if (!HtmlPage.IsEnabled || !_isWindowless)
            {
                foreach (var child in Children)
                {
                    // Only the message border is arranged. In windowless mode there are no
                    // Silverlight children, because the content lives in the DOM overlay.
                    child.Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));
                }
            }
            return finalSize;
        }

        /// <summary>
        /// Measure the size of this control
        /// </summary>
        /// <param name="availableSize">Available size for the element</param>
        /// <returns>Desired size</returns>
        protected override System.Windows.Size MeasureOverride(System.Windows.Size availableSize)
        {
            if (HtmlPage.IsEnabled && !string.IsNullOrEmpty(this.SourceHtml) && _isWindowless)
            {
                // When the wrapper holds exactly one tagged element, that element is measured.
                // Otherwise the outer div is measured. A NaN measurement counts as 0.
                var elMeasure = DomUtil.Measure(HtmlElement.Children.Count == 1 && (HtmlElement.Children[0] as HtmlElement).TagName != "" ? HtmlElement : _element, availableSize.Width);
                // An explicit Width or Height overrides the measured size, and both are capped at
                // the available size.
                return _lastMeasure = new Size(
                    Math.Min(double.IsNaN(Width) ? (double.IsNaN(elMeasure.Width) ? 0 : elMeasure.Width) : Width, availableSize.Width),
                    Math.Min(double.IsNaN(Height) ? (double.IsNaN(elMeasure.Height) ? 0 : elMeasure.Height) : Height, availableSize.Height));
            }
            else
            {
                // In uri or message mode there is no natural size, so an unbounded dimension falls
                // back to 300 pixels.
                return _lastMeasure = new Size(
                    double.IsInfinity(availableSize.Width) ? 300 : availableSize.Width,
                    double.IsInfinity(availableSize.Height) ? 300 : availableSize.Height);
            }
        }

        private void CleanHtml()
        {
            if (HtmlPage.Document.Body.Children.Contains(_element))
                HtmlPage.Document.Body.RemoveChild(_element);
            // This removes only this instance's handler from the shared object and leaves the
            // other hosts' handlers in place.
            HtmlPage.Window.Eval(string.Format(CultureInfo.InvariantCulture, @"if(this['C1HtmlHost'] && C1HtmlHost.{0}) delete C1HtmlHost.{0}", this._onloadname));
        }

        private void UpdateContent()
        {
            if (HtmlPage.IsEnabled)
            {
                if (this._element == null)
                {
                    return; // Must be a popup
                }
                object scriptObjectOrloadHandler;
                if (_mode == HtmlHostMode.Uri)
                {
                    // The callback captures only a weak reference, so the script handler does not
                    // keep this control reachable and the finalizer can still run.
                    var weakThis = new WeakReference(this);
                    // The evaluated array holds a factory function. It returns a closure that
                    // resets the scroll of the div, calls back into managed code, and then
                    // replaces its own entry with an empty function. Both onload and
                    // onreadystatechange call that entry, so UriLoaded is raised once per page
                    // rather than once per event.
                    scriptObjectOrloadHandler = ((((HtmlPage.Window.Eval(@"[
                        function(el, f) {
                            return function() {
                                el.scrollTop = el.scrollLeft=0
                                f()
                                C1HtmlHost." + _onloadname + @" = function() {}
                            }
                        }]") as ScriptObject).GetProperty(0)) as ScriptObject).InvokeSelf(_element,
                        new Action(() => OnUriLoaded(weakThis))));
                    // Temporary solution to have the onload callback
                    if ((HtmlPage.Window as ScriptObject).GetProperty("C1HtmlHost") == null)
                    {
                        // Every instance shares one global C1HtmlHost object, which is created
                        // only when it is first needed.
                        HtmlPage.Window.Eval(@"C1HtmlHost={}");
                    }
                    ((HtmlPage.Window as ScriptObject).GetProperty("C1HtmlHost") as ScriptObject).SetProperty(this._onloadname, scriptObjectOrloadHandler);
                    _element.SetProperty("innerHTML", string.Format(CultureInfo.InvariantCulture, @"<iframe width=""100%"" height=""100%"" src=""{0}"" onload=""C1HtmlHost.{1}();"" onreadystatechange=""C1HtmlHost.{1}();"" frameborder=""{2}""/>", SourceUri.OriginalString, _onloadname, this.FrameBorder ? "1" : "0"));
                }
                else if (_mode == HtmlHostMode.Content)
                {
                    // SourceHtml is wrapped in a div so that HtmlElement always finds a single
                    // child element to return.
                    _element.SetProperty("innerHTML", string.Format(CultureInfo.InvariantCulture, @"<div>{0}</div>", SourceHtml));
                }
                else
                {
                    // An empty div keeps HtmlElement and the firstChild lookup in layout working
                    // in None mode.
                    _element.SetProperty("innerHTML", @"<div></div>");
                }
                // New content can change the measured HTML size, so layout is requested again.
                this.InvalidateMeasure();
            }
            else
            {
                if (_mode == HtmlHostMode.Uri)
                {
                    // Without HTML access, uri mode shows the absolute address as plain text in
                    // place of the page.
                    DisplayMessage(SourceUri.AbsoluteUri);
                }
            }
        }

        private static void OnUriLoaded(WeakReference weakThis)
        {
            var c = weakThis.Target as C1HtmlHost;
            if (c != null && c.UriLoaded != null)
            {
                c.UriLoaded(c, new EventArgs());
            }
        }
    }
}
