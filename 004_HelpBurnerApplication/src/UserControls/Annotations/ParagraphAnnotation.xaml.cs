/*
 * Stores a text annotation placed on a canvas as an "Annotation" XML element and restores it from
 * one. The element has Type "Text" and holds the text, the canvas left and top offsets, and the
 * z-order. GetXAML and SetXAML use the same attribute names, so one's output can be fed back into
 * the other.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Linq;

namespace HelpBurnerApplication.UserControls.Annotations {
    public partial class ParagraphAnnotation : UserControl, IAnnotation {
        private SolidColorBrush _brush = new SolidColorBrush(Colors.Black);

        /// <summary>
        /// The setter discards any value, so the brush always stays black.
        /// </summary>
        public SolidColorBrush color {
            get { return _brush; }
            set { }
        }

        private SolidColorBrush _textcolor = new SolidColorBrush(Colors.White);

        public SolidColorBrush textcolor {
            get { return _textcolor; }
            set { }
        }

        public ParagraphAnnotation() {
            InitializeComponent();
        }


        public XElement GetXAML() {
            XElement _xaml = new XElement("Annotation");
            _xaml.Add(new XAttribute("Type", "Text"));
            _xaml.Add(new XAttribute("Text", text.Text));
            // The boxed double is formatted with the current culture, which is the same culture
            // SetXAML's TryParse reads it back with.
            _xaml.Add(new XAttribute("X", GetValue(Canvas.LeftProperty).ToString()));
            _xaml.Add(new XAttribute("Y", GetValue(Canvas.TopProperty).ToString()));
            _xaml.Add(new XAttribute("ZIndex", GetValue(Canvas.ZIndexProperty).ToString()));
            return _xaml;
        }

        public void SetXAML(XElement annotation) {
            if (annotation == null)
                return;

            // If the Text attribute is missing, the text becomes empty.
            text.Text = annotation.Attribute("Text") != null ? annotation.Attribute("Text").Value : "";

            double x, y;
            int z;
            // The X, Y and ZIndex attributes must be present. A value that fails to parse leaves
            // that property unchanged.
            if (Double.TryParse(annotation.Attribute("X").Value, out x))
                SetValue(Canvas.LeftProperty, x);
            if (Double.TryParse(annotation.Attribute("Y").Value, out y))
                SetValue(Canvas.TopProperty, y);
            if (int.TryParse(annotation.Attribute("ZIndex").Value, out z))
                SetValue(Canvas.ZIndexProperty, z);
        }
    }
}
