/*
 * Ties a formatting toolbar to a C1RichTextBox: assigning TargetRichEdit subscribes to that
 * editor's SelectionChanged, and each selection change repaints the buttons to show the styles in
 * effect. The button backgrounds double as toggle state, since the bold, italic, underline and
 * list click handlers read a button's current brush to decide whether to switch the style on or
 * off. Each click goes through ExecuteFormatting, which changes the selection, returns focus to
 * the editor and repaints the buttons at once. While no editor is attached, the toolbar is dimmed
 * and every click handler returns without acting.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Resources;
using System.Windows.Media.Animation;
using Liquid;
using C1.Silverlight.RichTextBox;
using C1.Silverlight.RichTextBox.Documents;

namespace HelpBurnerApplication.UserControls
{
    public partial class RichEditToolbarControl : UserControl
    {
        // Private
        //########################################################################
        private SolidColorBrush _buttonFillStyleNotApplied;
        /// <summary>
        /// The highlight brush for a style that is active on the selection. Click handlers compare
        /// a button's Background against these two brush instances, so buttons must only ever be
        /// given these two objects.
        /// </summary>
        private SolidColorBrush _buttonFillStyleApplied;
        /// <summary>
        /// The editor being formatted. Null means no editor is attached, and every handler checks
        /// for it.
        /// </summary>
        private C1RichTextBox _targetRichEdit;

        // Constructor
        //########################################################################
        public RichEditToolbarControl()
        {
            // Both brushes are created once, before InitializeComponent, and then reused. This
            // keeps the Background comparisons in the click handlers matching the same objects on
            // every call.
            _buttonFillStyleNotApplied = new SolidColorBrush(Colors.Transparent);
            _buttonFillStyleApplied = new SolidColorBrush(Color.FromArgb(255, 240, 240, 240));
            InitializeComponent();
            Loaded += (s, e) =>
                {
                    // This runs the setter so the toolbar starts dimmed. Loaded comes again each
                    // time the editor's popup opens, so the editor set by then is kept.
                    TargetRichEdit = _targetRichEdit;
                };
        }

        // TargetRichEdit Property
        //########################################################################
        public C1RichTextBox TargetRichEdit
        {
            get { return _targetRichEdit; }
            set
            {
                // Assigning the same editor again skips the event wiring, so the handler is never
                // attached twice to one editor.
                if (_targetRichEdit != value)
                {
                    // The old editor is detached first, so its selection changes no longer repaint
                    // this toolbar.
                    if (_targetRichEdit != null)
                        _targetRichEdit.SelectionChanged -= new EventHandler(TargetRichEdit_SelectionChanged);
                    _targetRichEdit = value;
                    if (_targetRichEdit != null)
                        _targetRichEdit.SelectionChanged += new EventHandler(TargetRichEdit_SelectionChanged);
                }
                // This runs even when the value is unchanged, so the reassignment at load sets the
                // opacity: 30% without an editor. Buttons stay clickable while dimmed, and each click
                // handler returns early instead.
                this.Opacity = (_targetRichEdit == null) ? 0.3 : 1.0;
            }
        }

        // TargetRichEdit_SelectionChanged
        //########################################################################
        public void TargetRichEdit_SelectionChanged(object sender, EventArgs e)
        {
            // The handler is public and can be called with no editor attached, so it needs its own
            // guard.
            if (_targetRichEdit == null)
                return;
            // All eight highlights are cleared first, so only the styles found below end up lit
            // and none carries over from the last selection.
            BoldButton.Background = _buttonFillStyleNotApplied;
            ItalicButton.Background = _buttonFillStyleNotApplied;
            UnderlineButton.Background = _buttonFillStyleNotApplied;
            LeftAlignButton.Background = _buttonFillStyleNotApplied;
            CenterAlignButton.Background = _buttonFillStyleNotApplied;
            RightAlignButton.Background = _buttonFillStyleNotApplied;
            ListBulletButton.Background = _buttonFillStyleNotApplied;
            ListNumberButton.Background = _buttonFillStyleNotApplied;
            // A selection of mixed formats leaves bold, italic and underline unhighlighted.
            if (_targetRichEdit.Selection.FontWeight == FontWeights.Bold)
                BoldButton.Background = _buttonFillStyleApplied;
            if (_targetRichEdit.Selection.FontStyle == FontStyles.Italic)
                ItalicButton.Background = _buttonFillStyleApplied;
            if (_targetRichEdit.Selection.TextDecorations == C1TextDecorations.Underline)
                UnderlineButton.Background = _buttonFillStyleApplied;
            // The else-if chain lights at most one of the three alignment buttons. Any other
            // alignment value leaves all three clear.
            if (_targetRichEdit.Selection.TextAlignment == C1TextAlignment.Left)
                LeftAlignButton.Background = _buttonFillStyleApplied;
            else if (_targetRichEdit.Selection.TextAlignment == C1TextAlignment.Center)
                CenterAlignButton.Background = _buttonFillStyleApplied;
            else if (_targetRichEdit.Selection.TextAlignment == C1TextAlignment.Right)
                RightAlignButton.Background = _buttonFillStyleApplied;
            // Any other list marker leaves both list buttons clear.
            if (_targetRichEdit.Selection.ListMarkerStyle == TextMarkerStyle.Disc)
                ListBulletButton.Background = _buttonFillStyleApplied;
            else if (_targetRichEdit.Selection.ListMarkerStyle == TextMarkerStyle.Decimal)
                ListNumberButton.Background = _buttonFillStyleApplied;
        }

        // ExecuteFormatting
        //########################################################################
        void ExecuteFormatting(Formatting format, object param)
        {
            // There is no null check here, so callers must confirm an editor is attached.
            // Focus goes back to the editor after the toolbar button took it. An indent step is 20 pixels.
            var selection = _targetRichEdit.Selection;
            // Each Formatting value sets one property on the selection. Values with no case leave
            // the selection as it was, but focus and highlights are still refreshed below.
            switch (format)
            {
                case Formatting.Bold: selection.FontWeight = FontWeights.Bold; break;
                case Formatting.BoldOff: selection.FontWeight = FontWeights.Normal; break;
                case Formatting.Italic: selection.FontStyle = FontStyles.Italic; break;
                case Formatting.ItalicOff: selection.FontStyle = FontStyles.Normal; break;
                case Formatting.Underline: selection.TextDecorations = C1TextDecorations.Underline; break;
                // Setting the decorations to null removes the underline and any other decoration
                // on the selection.
                case Formatting.UnderlineOff: selection.TextDecorations = null; break;
                case Formatting.AlignLeft: selection.TextAlignment = C1TextAlignment.Left; break;
                case Formatting.AlignCenter: selection.TextAlignment = C1TextAlignment.Center; break;
                case Formatting.AlignRight: selection.TextAlignment = C1TextAlignment.Right; break;
                case Formatting.IndentIncrease: selection.ChangeIndent(20); break;
                case Formatting.IndentDecrease: selection.ChangeIndent(-20); break;
                case Formatting.ListBullet: selection.ListMarkerStyle = TextMarkerStyle.Disc; break;
                case Formatting.ListNumber: selection.ListMarkerStyle = TextMarkerStyle.Decimal; break;
                // Both "off" values clear the marker, so turning off either list button removes
                // whichever list style is present.
                case Formatting.ListBulletOff: case Formatting.ListNumberOff: selection.ListMarkerStyle = null; break;
            }
            _targetRichEdit.Focus();
            // The highlights are recomputed directly, so the buttons match the new formatting
            // without waiting for the editor to raise SelectionChanged.
            TargetRichEdit_SelectionChanged(_targetRichEdit, EventArgs.Empty);
        }

        // Event Handlers
        //########################################################################
        private void BoldButton_Click(object sender, RoutedEventArgs e)
        {
            if (_targetRichEdit == null)
                return;
            // The button's highlight decides the direction. For example, with bold text selected
            // the button holds the applied brush, so the click sends BoldOff. A button holding any
            // brush other than the not-applied one also leads to BoldOff.
            Formatting format = (BoldButton.Background == _buttonFillStyleNotApplied) ? Formatting.Bold : Formatting.BoldOff;
            ExecuteFormatting(format, null);
        }

        private void ItalicButton_Click(object sender, RoutedEventArgs e)
        {
            if (_targetRichEdit == null)
                return;
            // Same toggle rule as bold: a clear button turns italic on, and a highlighted one
            // turns it off.
            Formatting format = (ItalicButton.Background == _buttonFillStyleNotApplied) ? Formatting.Italic : Formatting.ItalicOff;
            ExecuteFormatting(format, null);
        }

        private void UnderlineButton_Click(object sender, RoutedEventArgs e)
        {
            if (_targetRichEdit == null)
                return;
            // A clear button applies underline. A highlighted one sends UnderlineOff, which
            // removes all decorations.
            Formatting format = (UnderlineButton.Background == _buttonFillStyleNotApplied) ? Formatting.Underline : Formatting.UnderlineOff;
            ExecuteFormatting(format, null);
        }

        /// <summary>
        /// The alignment buttons do not toggle. Clicking the alignment already in effect applies it
        /// again.
        /// </summary>
        private void LeftAlignButton_Click(object sender, RoutedEventArgs e)
        {
            if (_targetRichEdit == null)
                return;
            ExecuteFormatting(Formatting.AlignLeft, null);
        }

        private void CenterAlignButton_Click(object sender, RoutedEventArgs e)
        {
            if (_targetRichEdit == null)
                return;
            ExecuteFormatting(Formatting.AlignCenter, null);
        }

        private void RightAlignButton_Click(object sender, RoutedEventArgs e)
        {
            if (_targetRichEdit == null)
                return;
            ExecuteFormatting(Formatting.AlignRight, null);
        }

        /// <summary>
        /// Each click moves the selection one 20-pixel step inward. Repeated clicks add up, for
        /// example three clicks give 60 pixels.
        /// </summary>
        private void IndentButton_Click(object sender, RoutedEventArgs e)
        {
            if (_targetRichEdit == null)
                return;
            ExecuteFormatting(Formatting.IndentIncrease, null);
        }

        /// <summary>
        /// Moves the selection back by 20 pixels. What happens when the indent is already zero is
        /// left to the editor's ChangeIndent.
        /// </summary>
        private void OutdentButton_Click(object sender, RoutedEventArgs e)
        {
            if (_targetRichEdit == null)
                return;
            ExecuteFormatting(Formatting.IndentDecrease, null);
        }

        private void ListBulletButton_Click(object sender, RoutedEventArgs e)
        {
            if (_targetRichEdit == null)
                return;
            // With a numbered list selected, the bullet button is clear, so a click sets the Disc
            // marker and replaces the numbering rather than removing the list.
            Formatting format = (ListBulletButton.Background == _buttonFillStyleNotApplied) ? Formatting.ListBullet : Formatting.ListBulletOff;
            ExecuteFormatting(format, null);
        }

        private void ListNumberButton_Click(object sender, RoutedEventArgs e)
        {
            if (_targetRichEdit == null)
                return;
            // The mirror of the bullet case: a selected bullet list becomes numbered, and an
            // already numbered one loses its marker.
            Formatting format = (ListNumberButton.Background == _buttonFillStyleNotApplied) ? Formatting.ListNumber : Formatting.ListNumberOff;
            ExecuteFormatting(format, null);
        }

        private void ColorButton_Click(object sender, RoutedEventArgs e)
        {

        }

    }
}
