using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.ComponentModel;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Windows.Browser;
using System.Windows.Documents;
using Liquid.RichText;
using System.Threading;
using System.Windows.Threading;
using C1.Silverlight.RichTextBox.Documents;
using C1.Silverlight.RichTextBox;
using C1.Silverlight.RichTextBox.Unsupported;

namespace HelpBurnerApplication.UserControls
{
    public partial class C1RichEditControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Element under edit
        /// </summary>
        public BaseElementHelper element;

        #region Fields

        /// <summary>
        /// Selected state
        /// </summary>
        private bool _selected = false;

        SolidColorBrush bg = new SolidColorBrush(Colors.Transparent);
        SolidColorBrush bgSelected = new SolidColorBrush(Color.FromArgb(255, 240, 240, 240));

        /// <summary>
        /// Visibility Changed handlers
        /// </summary>
        private EventHandler _visibilityChanged;

        /// <summary>
        /// Font Weight
        /// </summary>
        private FontWeight _fontWeight = FontWeights.Normal;

        /// <summary>
        /// Watermark text
        /// </summary>
        private string _watermarkText = "Watermark";

        /// <summary>
        /// Watermark foreground
        /// </summary>
        private Brush _watermarkForeground = new SolidColorBrush(Colors.LightGray);

        /// <summary>
        /// Foreground for non-watermark state
        /// </summary>
        private Brush _standardForeground = new SolidColorBrush(Colors.Black);

        /// <summary>
        /// Property changed handlers
        /// </summary>
        private PropertyChangedEventHandler _propertyChanged;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public C1RichEditControl()
        {
            InitializeComponent();

            // Runs on every Loaded, not once, so the toolbar target and spell checker are
            // reassigned each time the control re-enters the visual tree.
            this.Loaded += new RoutedEventHandler(WatermarkRichTextArea_Loaded);

            richTextBox.GotFocus += new RoutedEventHandler(richTextBox_GotFocus);
            richTextBox.LostFocus += new RoutedEventHandler(richTextBox_LostFocus);
            // The toolbar's link button opens the page's link popup for this editor.
            Toolbar.LinkButton.Click += (s, e) => ((MainPage)Application.Current.RootVisual).ShowAddLink(richTextBox, GetHyperlinkAtCursor());

            richTextBox.Document.LineHeight = 2;
        }
        #endregion

        #region Properties

        public bool Selected
        {
            get
            {
                return _selected;
            }
            set
            {
                if (_selected != value)
                {
                    _selected = value;

                    this.LayoutRoot.Background = _selected ? bgSelected : bg;
                    this.richTextBox.Background = _selected ? bgSelected : bg;

                    // Forces a synchronous layout pass so the new background shows before the
                    // setter returns.
                    this.UpdateLayout();
                }
            }
        }

        /// <summary>
        /// Property Changed event handler
        /// </summary>
        /// <param name="propertyName"></param>
        protected virtual void Changed(string propertyName)
        {
            //Invoke Property Changed event
            if (_propertyChanged != null)
            {
                _propertyChanged(this,
                   new PropertyChangedEventArgs(
                   propertyName));
            }
        }
        #endregion

        #region   Snippet: WatermarkTextArea
        /// <summary>
        /// Event handler for the UI loaded event.
        /// </summary>
        /// <param name="sender">
        /// Automatic parameter from UI
        /// </param>
        /// <param name="e">
        /// Automatic parameter from UI
        /// </param>
        public void WatermarkRichTextArea_Loaded(object sender, RoutedEventArgs e)
        {
            Toolbar.TargetRichEdit = this.richTextBox;

            // Spell checking is attached only out of browser and only when the application has
            // created a checker; in the browser the editor has none.
            if (Application.Current.IsRunningOutOfBrowser && ((App)Application.Current).spell != null)
            {
                this.richTextBox.SpellChecker = ((App)Application.Current).spell;
            }
        }
        #endregion

        #region Visibility Changed event
        /// <summary>
        /// Visibility Changed event handler
        /// </summary>
        public event EventHandler VisibilityChanged
        {
            add
            {
                EventHandler origvisibilityChanged = this._visibilityChanged;
                EventHandler newvisibilityChanged;
                EventHandler currvisibilityChanged = origvisibilityChanged;

                // Lock-free subscribe: if another thread swapped the field between the read and
                // CompareExchange, retry against the value it left. Delegate.Combine keeps
                // duplicates, so subscribing twice raises the handler twice.
                do
                {
                    origvisibilityChanged = currvisibilityChanged;
                    newvisibilityChanged = (EventHandler)Delegate.Combine(
                        origvisibilityChanged, value);
                    currvisibilityChanged =
                        System.Threading.Interlocked.
                        CompareExchange<EventHandler>(
                        ref this._visibilityChanged, newvisibilityChanged,
                        origvisibilityChanged);
                }
                while (currvisibilityChanged != origvisibilityChanged);
            }

            remove
            {
                EventHandler origvisibilityChanged = this._visibilityChanged;
                EventHandler newvisibilityChanged;
                EventHandler currvisibilityChanged = origvisibilityChanged;

                // Same retry loop as add. Delegate.Remove drops one occurrence, and removing a
                // handler that was never added leaves the list unchanged.
                do
                {
                    origvisibilityChanged = currvisibilityChanged;
                    newvisibilityChanged = (EventHandler)Delegate.Remove(
                        origvisibilityChanged, value);
                    currvisibilityChanged =
                        System.Threading.Interlocked.
                        CompareExchange<EventHandler>(
                        ref this._visibilityChanged, newvisibilityChanged,
                        origvisibilityChanged);
                }
                while (currvisibilityChanged != origvisibilityChanged);
            }
        }

        /// <summary>
        /// Visibility property that hides the base one to raise event
        /// </summary>
        public new Visibility Visibility
        {
            // This hides the base property with 'new', so setting Visibility through a UIElement
            // or base-typed reference skips this setter and raises no event.
            set
            {
                //super
                base.Visibility = value;

                //raise event
                if (_visibilityChanged != null)
                {
                    // Raised on every set, even when the value is unchanged, and with null args,
                    // so handlers must not read e.
                    _visibilityChanged(this, null);
                }
            }

            get { return base.Visibility; }
        }
        #endregion

        #region Rich Text Editor Customization

        /// <summary>
        /// Default FontWeight
        /// </summary>
        public FontWeight DefaultFontWeight
        {
            get
            { return _fontWeight; }
            set
            {
                if (_fontWeight != value)
                {
                    _fontWeight = value;
                    richTextBox.FontWeight = _fontWeight;
                }
            }
        }
        public double MinRichEditHeight
        {
            get
            { return this.richTextBox.MinHeight; }
            set
            {
                if (this.richTextBox.MinHeight != value)
                {
                    this.richTextBox.MinHeight = value;
                }
            }
        }

        public bool Empty
        {
            get
            {
                // Text equal to the watermark counts as empty, so a user who types exactly the
                // watermark text is treated as having entered nothing.
                return Text == "" || Text == WatermarkText;
            }
        }
        /// <summary>
        /// Text of Rich Editor
        /// </summary>
        public string Text
        {
            get
            { return richTextBox.Text; }
            set
            {
                richTextBox.Text = value;
            }
        }

        /// <summary>
        /// Property to set/get the HtmlContent of Rich Editor
        /// </summary>
        public string HtmlText
        {
            // Reads back as XHTML, so the result can differ in markup from the string last
            // assigned.
            get
            { return richTextBox.GetHtml(HtmlEncoding.Xhtml); }
            set
            {
                // A null value is ignored and the current content stays.
                if (value != null)
                {
                    try
                    {
                        // If the parsed document does not serialize back to the same string, it is
                        // assigned one more time. There is no further retry, and parse errors are
                        // swallowed, so callers get no failure signal.
                        richTextBox.Html = value;
                        if (richTextBox.Html != value)
                            richTextBox.Html = value;
                    }
                    catch
                    {
                    }
                }
            }
        }
        /// <summary>
        /// WatermarkText
        /// </summary>
        public string WatermarkText
        {
            get
            { return _watermarkText; }
            set
            {
                if (_watermarkText != value)
                {
                    // Replace the shown text only while it is empty or still the old watermark, so
                    // user text is never overwritten. This must run before _watermarkText is
                    // updated, because it compares against the old value.
                    if (string.IsNullOrEmpty(Text) || Text == _watermarkText)
                    {
                        richTextBox.Text = value;
                    }

                    _watermarkText = value;
                    Changed("WatermarkText");
                }
            }
        }
        /// <summary>
        /// Watermark Foreground
        /// </summary>
        public Brush WatermarkForeground
        {
            get
            { return _watermarkForeground; }
            set
            {
                if (_watermarkForeground != value)
                {
                    _watermarkForeground = value;
                    Changed("WatermarkForeground");
                }
            }
        }

        /// <summary>
        /// Standard (non-watermark) Foreground
        /// </summary>
        public Brush StandardForeground
        {
            get
            { return _standardForeground; }
            set
            {
                if (_standardForeground != value)
                {
                    _standardForeground = value;
                    Changed("StandardForeground");
                }
            }
        }

        /// <summary>
        /// Set standard attribute
        /// </summary>
        private void SetStandard()
        {
            try
            {
                this.Foreground = StandardForeground;
            }
            catch
            {
            }
        }

        public void richTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (PropEditor != null)
            {
                this.PropEditor.IsOpen = true;
            }

            // The watermark is text in the box, so it goes before the user types.
            if (Text == WatermarkText) Text = "";
            this.LayoutBorder.BorderBrush = new SolidColorBrush().FromString("#FFDFDFDF");
        }

        public void richTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Focus moving to a Button, such as a toolbar command, keeps the property popup open
            // so formatting clicks do not close it.
            if (FocusManager.GetFocusedElement() is Button)
            {
                return;
            }

            this.PropEditor.IsOpen = false;
            this.LayoutBorder.BorderBrush = new SolidColorBrush(Colors.White);
            ApplyWatermark();
        }

        /// <summary>
        /// Sets the text property to watermark, if applicable
        /// </summary>
        public void ApplyWatermark()
        {
            // Acts only when the box is empty or still shows the watermark. Only Bold is kept; any
            // other DefaultFontWeight is reset to Normal here.
            if (string.IsNullOrEmpty(Text) ||
                Text == WatermarkText)
            {
                //Restore correct settings

                if (_fontWeight == FontWeights.Bold)
                {
                    richTextBox.FontWeight = FontWeights.Bold;
                    richTextBox.Text = _watermarkText;
                }
                else
                {
                    richTextBox.FontWeight = FontWeights.Normal;
                    richTextBox.Text = _watermarkText;
                }
                // The border is visible only while the watermark is shown and transparent once
                // real text is present.
                richTextBox.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 74, 74, 74));
            }
            else
            {
                richTextBox.BorderBrush = new SolidColorBrush(Colors.Transparent);
            }
        }


        #endregion

        #region PropertyChanged

        /// <summary>
        /// Property Changed event handler
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler origPropChanged = this._propertyChanged;
                PropertyChangedEventHandler newPropChanged;
                PropertyChangedEventHandler currPropChanged = origPropChanged;

                do
                {
                    origPropChanged = currPropChanged;
                    newPropChanged = (PropertyChangedEventHandler)Delegate.Combine(
                        origPropChanged, value);
                    currPropChanged =
                        System.Threading.Interlocked.
                        CompareExchange<PropertyChangedEventHandler>(
                        ref this._propertyChanged, newPropChanged,
                        origPropChanged);
                }
                while (currPropChanged != origPropChanged);
            }

            remove
            {
                PropertyChangedEventHandler origPropChanged = this._propertyChanged;
                PropertyChangedEventHandler newPropChanged;
                PropertyChangedEventHandler currPropChanged = origPropChanged;
                do
                {
                    origPropChanged = currPropChanged;
                    newPropChanged = (PropertyChangedEventHandler)Delegate.Remove(
                        origPropChanged, value);
                    currPropChanged =
                        System.Threading.Interlocked.
                        CompareExchange<PropertyChangedEventHandler>(
                        ref this._propertyChanged, newPropChanged,
                        origPropChanged);
                }
                while (currPropChanged != origPropChanged);
            }
        }
        #endregion

        private void richTextBox_MouseEnter(object sender, MouseEventArgs e)
        {
            // The tooltip is set on the whole editor and is not cleared on leave, so the last link
            // address stays until another link replaces it.
            var r = GetHyperlink(sender);
            if (r != null && r.NavigateUri != null)
            { ToolTipService.SetToolTip(this.richTextBox, r.NavigateUri.ToString()); }

        }

        private void richTextBox_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private C1Hyperlink GetHyperlink(object sender)
        {
            C1TextElement el = sender as C1TextElement;
            if (el == null)
                return null;
            // get parents, up to hyperlink
            return el.GetParents().Concat(new C1TextElement[] { el }).LastOrDefault(item => item is C1Hyperlink) as C1Hyperlink;
        }
        C1Hyperlink currentLink;

        private void richTextBox_ElementMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var r = GetHyperlink(sender);
            // Overwritten on every click, including with null off a link, so GetHyperlinkAtCursor
            // reports the link under the last click, not the caret after keyboard moves.
            currentLink = r;
        }

        public C1Hyperlink GetHyperlinkAtCursor()
        {
            return currentLink;
        }

        /// <summary>
        /// The shortcuts toggle on key release. The Control test masks one bit, so Ctrl+Shift+B and
        /// similar combinations also toggle.
        /// </summary>
        private void richTextBox_KeyUp(object sender, KeyEventArgs e)
        {
                //bold
                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.B)
                {
                    var v = this.richTextBox.Selection.FontWeight;
                    // Any weight other than Bold, including a mixed selection, becomes Bold.
                    this.richTextBox.Selection.FontWeight = (v == FontWeights.Bold ? FontWeights.Normal : FontWeights.Bold);
                }

                // italic
                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.I)
                {
                    var v = this.richTextBox.Selection.FontStyle;
                    this.richTextBox.Selection.FontStyle = (v == FontStyles.Italic ? FontStyles.Normal : FontStyles.Italic);
                }
                // underline
                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.U)
                {
                    var v = this.richTextBox.Selection.TextDecorations == C1TextDecorations.Underline;
                    // Any decoration other than exactly Underline is replaced by Underline, and
                    // toggling off clears all decorations, not just the underline.
                    this.richTextBox.Selection.TextDecorations = v ? null : C1TextDecorations.Underline;
                }
        }

        private void richTextBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A click in the text closes the toolbar colour popups, which otherwise stay open.
            this.Toolbar.foreColorPopup.IsOpen = false;
            this.Toolbar.backColorPopup.IsOpen = false;
        }

    }
}
