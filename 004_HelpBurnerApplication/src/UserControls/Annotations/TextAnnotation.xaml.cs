/*
 * Converts a text annotation placed on a Canvas to an Annotation XElement and back, so GetXAML and
 * SetXAML must use the same attribute names. Position and stacking order come from the Canvas
 * Left, Top and ZIndex attached properties. The color property fills the shape parts with the
 * chosen brush and outlines them with a darker shade. The textcolor property sets only the text's
 * foreground. Both setters store the last brush they were given in a private field, and GetXAML
 * reads those fields back.
 */
using System;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace HelpBurnerApplication.UserControls.Annotations
{
    public partial class TextAnnotation : UserControl,IAnnotation
    {
        #region Constructors

        public TextAnnotation()
        {
            InitializeComponent();
        }
        #endregion

        #region IAnnotation Members

        /// <summary>
        /// Both color and textcolor must have been assigned first, since their backing fields start
        /// null and are read here.
        /// </summary>
        public XElement GetXAML()
        {
            return new XElement("Annotation",
                    new XAttribute("Type", "Text"),
                    new XAttribute("Brush", _brush.Color.ToString()),
                    new XAttribute("Foreground", _textcolor.Color.ToString()),
                    new XAttribute("Text", text.Text),
                    new XAttribute("X", GetValue(Canvas.LeftProperty).ToString()),
                    new XAttribute("Y", GetValue(Canvas.TopProperty).ToString()),
                    new XAttribute("ZIndex", GetValue(Canvas.ZIndexProperty).ToString()));
        }

        public void SetXAML(XElement annotation)
        {
            if (annotation == null)
                return;

            // Assigning through the properties rather than the fields is what repaints the shapes
            // and the text.
            this.color = new SolidColorBrush().FromString(annotation.Attribute("Brush").Value);
            this.textcolor = new SolidColorBrush().FromString(annotation.Attribute("Foreground").Value);
            this.text.Text = annotation.Attribute("Text").Value != null ? annotation.Attribute("Text").Value : "";

            // Each position value is applied only if it parses; otherwise the control keeps its
            // current value.
            double left;
            if (double.TryParse(annotation.Attribute("X").Value, out left))
                SetValue(Canvas.LeftProperty, left);

            double top;
            if (double.TryParse(annotation.Attribute("Y").Value, out top))
                SetValue(Canvas.TopProperty, top);

            int zindex;
            if (int.TryParse(annotation.Attribute("ZIndex").Value, out zindex))
                SetValue(Canvas.ZIndexProperty, zindex);
        }

        public SolidColorBrush color
        {
            set
            {
                // Assigning the same brush instance again skips the repaint, but a different
                // instance with an equal color still repaints.
                if (!object.ReferenceEquals(_brush, value))
                {
                    _brush = value;
                    // Each part gets its own new brush built from the color, so no part shares the
                    // assigned instance.
                    MainRect.Fill = new SolidColorBrush(value.Color);
                    OutlineFill.Fill = new SolidColorBrush(value.Color);
                    OutlineEndErase.Fill = new SolidColorBrush(value.Color);
                    byte off = 50;
                    byte red, blue, green;

                    red = _brush.Color.R;
                    green = _brush.Color.G;
                    blue = _brush.Color.B;

                    // Each channel is darkened by 50 only when the result stays above zero: R=200
                    // becomes 150, while R=50 or R=30 stays unchanged.
                    if (_brush.Color.R - off > 0)
                        red = (byte)(_brush.Color.R - off);
                    if (_brush.Color.G - off > 0)
                        green = (byte)(_brush.Color.G - off);
                    if (_brush.Color.B - off > 0)
                        blue = (byte)(_brush.Color.B - off);

                    // Alpha is fixed at 255, so the outline is opaque whatever the fill brush's
                    // alpha is.
                    SolidColorBrush highlight = new SolidColorBrush(Color.FromArgb(255, red, green, blue));

                    MainRect.Stroke = new SolidColorBrush(highlight.Color);
                    OutlineFill.Stroke = new SolidColorBrush(highlight.Color);
                    Line1.Stroke = new SolidColorBrush(highlight.Color);
                    Line2.Stroke = new SolidColorBrush(highlight.Color);
                    Line3.Stroke = new SolidColorBrush(highlight.Color);
                    ellipse.Stroke = new SolidColorBrush(highlight.Color);
                }
            }
            get
            {
                return _brush;
            }
        }

        public SolidColorBrush textcolor
        {
            set
            {
                if (!object.ReferenceEquals(_textcolor, value))
                {
                    _textcolor = value;
                    text.Foreground = new SolidColorBrush(value.Color);
                }
            }
            get
            {
                return _textcolor;
            }
        }
        #endregion
        /// <summary>
        /// These hold the last brushes passed to the property setters; GetXAML writes their colors
        /// out.
        /// </summary>
        SolidColorBrush _brush;
        SolidColorBrush _textcolor;
    }
}
