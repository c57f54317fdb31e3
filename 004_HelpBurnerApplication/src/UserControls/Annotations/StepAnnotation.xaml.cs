/*
 * A step marker for a canvas: a filled ellipse with a number or label inside it, which can be
 * saved to and restored from an Annotation XML element. GetXAML writes the brush color, count,
 * label text, Canvas position and z-order as string attributes. SetXAML reads the same attributes
 * back through the color and count properties, so the ellipse fill and the label update as each
 * value is assigned.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;

namespace HelpBurnerApplication.UserControls.Annotations {
    public partial class StepAnnotation : UserControl, IAnnotation {
        private SolidColorBrush _brush;
        private int _count;

        public StepAnnotation() {
            InitializeComponent();
        }

        public XElement GetXAML() {
            return new XElement("Annotation",
                new XAttribute("Type", "Step"),
                new XAttribute("Brush", _brush.Color.ToString()),
                new XAttribute("Count", _count.ToString()),
                new XAttribute("Text", text.Text),
                new XAttribute("X", GetValue(Canvas.LeftProperty).ToString()),
                new XAttribute("Y", GetValue(Canvas.TopProperty).ToString()),
                new XAttribute("ZIndex", GetValue(Canvas.ZIndexProperty).ToString())
            );                      
        }

        public void SetXAML(XElement annotation) {
            if (annotation == null) return;
            // The color setter compares by reference, so any newly built brush counts as a change
            // and repaints the ellipse.
            color = new SolidColorBrush().FromString(annotation.Attribute("Brush").Value);
            int value;
            count = int.TryParse(annotation.Attribute("Count").Value, out value) ? value : 0;
            // Count is applied before the label, so a saved Text attribute overrides the number
            // that the count setter just wrote. Without one the label shows the count: Count="3"
            // and no Text gives 3.
            text.Text = annotation.Attribute("Text") != null ? annotation.Attribute("Text").Value : count.ToString();
            double _x, _y;
            // A coordinate that fails to parse leaves the current Canvas position unchanged.
            if (double.TryParse(annotation.Attribute("X").Value, out _x)) this.SetValue(Canvas.LeftProperty, _x);
            if (double.TryParse(annotation.Attribute("Y").Value, out _y)) this.SetValue(Canvas.TopProperty, _y);
            int _zIndex;
            if (int.TryParse(annotation.Attribute("ZIndex").Value, out _zIndex)) this.SetValue(Canvas.ZIndexProperty, _zIndex);
        }

        public SolidColorBrush color {
            get { return _brush; }
            set {
                if (_brush != value) {
                    _brush = value;
                    // The ellipse gets its own brush built from the color, not the stored
                    // instance.
                    ellipse.Fill = new SolidColorBrush(value.Color);
                }
            }
        }

        public int count {
            get { return _count; }
            set {
                if (_count != value) {
                    _count = value;
                    text.Text = _count.ToString();
                }
            }
        }
    }
}
