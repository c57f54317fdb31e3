// Stand-in for Silverlight 5's System.Windows.Media basics: colours, brushes, fonts, transforms, geometry, effects.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Media.Effects;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public static Color FromArgb(byte a, byte r, byte g, byte b) { return new Color { A = a, R = r, G = g, B = b }; }
        public static bool operator ==(Color x, Color y) { return x.A == y.A && x.R == y.R && x.G == y.G && x.B == y.B; }
        public static bool operator !=(Color x, Color y) { return !(x == y); }
        public override bool Equals(object o) { return o is Color c && c == this; }
        public override int GetHashCode() { return (A << 24) | (R << 16) | (G << 8) | B; }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B); }

        // Parses "#RGB", "#ARGB", "#RRGGBB", "#AARRGGBB" or a named colour (used by the XAML loader).
        internal static Color Parse(string s)
        {
            s = s.Trim();
            if (s.StartsWith("#"))
            {
                var h = s.Substring(1);
                if (h.Length == 3 || h.Length == 4)
                {
                    var e = "";
                    foreach (var ch in h) e += new string(ch, 2);
                    h = e;
                }
                if (h.Length == 6) h = "FF" + h;
                uint v = uint.Parse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                return FromArgb((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            }
            var named = System.Drawing.Color.FromName(s);
            if (!named.IsKnownColor) throw new FormatException("Unknown colour " + s);
            return FromArgb(named.A, named.R, named.G, named.B);
        }
    }

    public static class Colors
    {
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
        public static Color Blue { get { return Color.FromArgb(255, 0, 0, 255); } }
        public static Color Brown { get { return Color.FromArgb(255, 165, 42, 42); } }
        public static Color Cyan { get { return Color.FromArgb(255, 0, 255, 255); } }
        public static Color DarkGray { get { return Color.FromArgb(255, 169, 169, 169); } }
        public static Color Gray { get { return Color.FromArgb(255, 128, 128, 128); } }
        public static Color Green { get { return Color.FromArgb(255, 0, 128, 0); } }
        public static Color LightGray { get { return Color.FromArgb(255, 211, 211, 211); } }
        public static Color Magenta { get { return Color.FromArgb(255, 255, 0, 255); } }
        public static Color Orange { get { return Color.FromArgb(255, 255, 165, 0); } }
        public static Color Purple { get { return Color.FromArgb(255, 128, 0, 128); } }
        public static Color Red { get { return Color.FromArgb(255, 255, 0, 0); } }
        public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
        public static Color Yellow { get { return Color.FromArgb(255, 255, 255, 0); } }
    }

    public abstract class Brush : DependencyObject
    {
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity", typeof(double), typeof(Brush), new PropertyMetadata(1.0));
        public double Opacity { get { return (double)GetValue(OpacityProperty); } set { SetValue(OpacityProperty, value); } }
        public Transform Transform { get; set; }
        public Transform RelativeTransform { get; set; }
    }

    public sealed class SolidColorBrush : Brush
    {
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Color), typeof(SolidColorBrush), null);
        public SolidColorBrush() { }
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get { return (Color)GetValue(ColorProperty); } set { SetValue(ColorProperty, value); } }
        public override string ToString() { return Color.ToString(); }
    }

    public sealed class GradientStop : DependencyObject
    {
        public Color Color { get; set; }
        public double Offset { get; set; }
    }

    public sealed class GradientStopCollection : Collection<GradientStop> { }

    public enum BrushMappingMode { Absolute, RelativeToBoundingBox }
    public enum ColorInterpolationMode { ScRgbLinearInterpolation, SRgbLinearInterpolation }
    public enum GradientSpreadMethod { Pad, Reflect, Repeat }

    public abstract class GradientBrush : Brush
    {
        GradientStopCollection _stops = new GradientStopCollection();
        public GradientStopCollection GradientStops { get { return _stops; } set { _stops = value; } }
        /// <summary>
        /// MappingMode starts at Absolute here, the first enum member, while Silverlight starts
        /// gradient brushes at RelativeToBoundingBox, so the default end point (1,1) here would be
        /// read as device units rather than the far corner of the filled shape.
        /// </summary>
        public BrushMappingMode MappingMode { get; set; }
        public GradientSpreadMethod SpreadMethod { get; set; }
    }

    public sealed class LinearGradientBrush : GradientBrush
    {
        public LinearGradientBrush() { EndPoint = new Point(1, 1); }
        /// <summary>
        /// The angle is ignored here and the brush keeps its default span from (0,0) to (1,1);
        /// Silverlight derives EndPoint from the angle.
        /// </summary>
        public LinearGradientBrush(GradientStopCollection stops, double angle) : this() { GradientStops = stops; }
        public Point StartPoint { get; set; }
        public Point EndPoint { get; set; }
    }

    public enum Stretch { None, Fill, Uniform, UniformToFill }
    public enum AlignmentX { Left, Center, Right }
    public enum AlignmentY { Top, Center, Bottom }

    public abstract class TileBrush : Brush
    {
        /// <summary>
        /// Stretch starts at None and the alignments at Left and Top here, the first enum members;
        /// Silverlight starts tile brushes at Fill and centred.
        /// </summary>
        public Stretch Stretch { get; set; }
        public AlignmentX AlignmentX { get; set; }
        public AlignmentY AlignmentY { get; set; }
    }

    public sealed class ImageBrush : TileBrush
    {
        public ImageSource ImageSource { get; set; }
    }

    public abstract class ImageSource : DependencyObject { }

    public class FontFamily
    {
        public FontFamily(string familyName) { Source = familyName; }
        public string Source { get; private set; }
        public static bool operator ==(FontFamily a, FontFamily b) { return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b); }
        public static bool operator !=(FontFamily a, FontFamily b) { return !(a == b); }
        public override bool Equals(object o) { return o is FontFamily f && f.Source == Source; }
        public override int GetHashCode() { return Source == null ? 0 : Source.GetHashCode(); }
        public override string ToString() { return Source; }
    }

    public struct Matrix
    {
        public Matrix(double m11, double m12, double m21, double m22, double offsetX, double offsetY) { M11 = m11; M12 = m12; M21 = m21; M22 = m22; OffsetX = offsetX; OffsetY = offsetY; }
        public double M11 { get; set; }
        public double M12 { get; set; }
        public double M21 { get; set; }
        public double M22 { get; set; }
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
        public static Matrix Identity { get { return new Matrix(1, 0, 0, 1, 0, 0); } }
        public bool IsIdentity { get { return this == Identity; } }
        public Point Transform(Point p) { return new Point(p.X * M11 + p.Y * M21 + OffsetX, p.X * M12 + p.Y * M22 + OffsetY); }
        internal static Matrix Multiply(Matrix a, Matrix b)
        {
            return new Matrix(a.M11 * b.M11 + a.M12 * b.M21, a.M11 * b.M12 + a.M12 * b.M22,
                              a.M21 * b.M11 + a.M22 * b.M21, a.M21 * b.M12 + a.M22 * b.M22,
                              a.OffsetX * b.M11 + a.OffsetY * b.M21 + b.OffsetX, a.OffsetX * b.M12 + a.OffsetY * b.M22 + b.OffsetY);
        }
        internal Matrix Inverted()
        {
            double det = M11 * M22 - M12 * M21;
            if (det == 0) return Identity;
            return new Matrix(M22 / det, -M12 / det, -M21 / det, M11 / det, (M21 * OffsetY - M22 * OffsetX) / det, (M12 * OffsetX - M11 * OffsetY) / det);
        }
        public static bool operator ==(Matrix a, Matrix b) { return a.M11 == b.M11 && a.M12 == b.M12 && a.M21 == b.M21 && a.M22 == b.M22 && a.OffsetX == b.OffsetX && a.OffsetY == b.OffsetY; }
        public static bool operator !=(Matrix a, Matrix b) { return !(a == b); }
        public override bool Equals(object o) { return o is Matrix m && m == this; }
        public override int GetHashCode() { return M11.GetHashCode() ^ OffsetX.GetHashCode() ^ OffsetY.GetHashCode(); }
    }

    public abstract class GeneralTransform : DependencyObject
    {
        public abstract GeneralTransform Inverse { get; }
        public abstract bool TryTransform(Point inPoint, out Point outPoint);
        public Point Transform(Point point) { Point p; TryTransform(point, out p); return p; }
        /// <summary>
        /// Only the top-left and bottom-right corners are mapped here, whereas Silverlight bounds
        /// all four: a 45-degree RotateTransform turns the unit square's corners (0,0) and (1,1)
        /// into (0,0) and about (0,1.41), a box of zero width, where Silverlight gives about
        /// (-0.71,0) to (0.71,1.41).
        /// </summary>
        public Rect TransformBounds(Rect rect)
        {
            var a = Transform(new Point(rect.Left, rect.Top));
            var b = Transform(new Point(rect.Right, rect.Bottom));
            return new Rect(a, b);
        }
    }

    public abstract class Transform : GeneralTransform
    {
        internal abstract Matrix Value { get; }
        /// <summary>
        /// A singular matrix gets an identity inverse here, through Inverted; Silverlight gives
        /// null when a transform has no inverse.
        /// </summary>
        public override GeneralTransform Inverse { get { return new MatrixTransform { Matrix = Value.Inverted() }; } }
        public override bool TryTransform(Point inPoint, out Point outPoint) { outPoint = Value.Transform(inPoint); return true; }
    }

    public sealed class MatrixTransform : Transform
    {
        public static readonly DependencyProperty MatrixProperty = DependencyProperty.Register("Matrix", typeof(Matrix), typeof(MatrixTransform), new PropertyMetadata(Matrix.Identity));
        public Matrix Matrix { get { return (Matrix)GetValue(MatrixProperty); } set { SetValue(MatrixProperty, value); } }
        internal override Matrix Value { get { return Matrix; } }
    }

    public sealed class TranslateTransform : Transform
    {
        public static readonly DependencyProperty XProperty = DependencyProperty.Register("X", typeof(double), typeof(TranslateTransform), null);
        public static readonly DependencyProperty YProperty = DependencyProperty.Register("Y", typeof(double), typeof(TranslateTransform), null);
        public double X { get { return (double)GetValue(XProperty); } set { SetValue(XProperty, value); } }
        public double Y { get { return (double)GetValue(YProperty); } set { SetValue(YProperty, value); } }
        internal override Matrix Value { get { return new Matrix(1, 0, 0, 1, X, Y); } }
    }

    public sealed class ScaleTransform : Transform
    {
        public static readonly DependencyProperty ScaleXProperty = DependencyProperty.Register("ScaleX", typeof(double), typeof(ScaleTransform), new PropertyMetadata(1.0));
        public static readonly DependencyProperty ScaleYProperty = DependencyProperty.Register("ScaleY", typeof(double), typeof(ScaleTransform), new PropertyMetadata(1.0));
        public static readonly DependencyProperty CenterXProperty = DependencyProperty.Register("CenterX", typeof(double), typeof(ScaleTransform), null);
        public static readonly DependencyProperty CenterYProperty = DependencyProperty.Register("CenterY", typeof(double), typeof(ScaleTransform), null);
        public double ScaleX { get { return (double)GetValue(ScaleXProperty); } set { SetValue(ScaleXProperty, value); } }
        public double ScaleY { get { return (double)GetValue(ScaleYProperty); } set { SetValue(ScaleYProperty, value); } }
        public double CenterX { get { return (double)GetValue(CenterXProperty); } set { SetValue(CenterXProperty, value); } }
        public double CenterY { get { return (double)GetValue(CenterYProperty); } set { SetValue(CenterYProperty, value); } }
        internal override Matrix Value { get { return new Matrix(ScaleX, 0, 0, ScaleY, CenterX - ScaleX * CenterX, CenterY - ScaleY * CenterY); } }
    }

    public sealed class RotateTransform : Transform
    {
        public static readonly DependencyProperty AngleProperty = DependencyProperty.Register("Angle", typeof(double), typeof(RotateTransform), null);
        public static readonly DependencyProperty CenterXProperty = DependencyProperty.Register("CenterX", typeof(double), typeof(RotateTransform), null);
        public static readonly DependencyProperty CenterYProperty = DependencyProperty.Register("CenterY", typeof(double), typeof(RotateTransform), null);
        public double Angle { get { return (double)GetValue(AngleProperty); } set { SetValue(AngleProperty, value); } }
        public double CenterX { get { return (double)GetValue(CenterXProperty); } set { SetValue(CenterXProperty, value); } }
        public double CenterY { get { return (double)GetValue(CenterYProperty); } set { SetValue(CenterYProperty, value); } }
        internal override Matrix Value
        {
            get
            {
                double r = Angle * Math.PI / 180, c = Math.Cos(r), s = Math.Sin(r);
                return new Matrix(c, s, -s, c, CenterX - c * CenterX + s * CenterY, CenterY - s * CenterX - c * CenterY);
            }
        }
    }

    public sealed class TransformCollection : Collection<Transform> { }

    public sealed class TransformGroup : Transform
    {
        TransformCollection _children = new TransformCollection();
        public TransformCollection Children { get { return _children; } set { _children = value; } }
        internal override Matrix Value
        {
            get
            {
                var m = Matrix.Identity;
                foreach (var t in _children) m = Matrix.Multiply(m, t.Value);
                return m;
            }
        }
    }

    public abstract class Projection : DependencyObject { }

    public abstract class Geometry : DependencyObject
    {
        public Transform Transform { get; set; }
        public virtual Rect Bounds { get { return Rect.Empty; } }
    }

    public sealed class RectangleGeometry : Geometry
    {
        public Rect Rect { get; set; }
        public double RadiusX { get; set; }
        public double RadiusY { get; set; }
        public override Rect Bounds { get { return Rect; } }
    }

}

namespace System.Windows.Media.Effects
{
    public abstract class Effect : DependencyObject { }

    /// <summary>
    /// Every property here starts at zero, with Color as transparent black; Silverlight starts with
    /// BlurRadius 5, Direction 315, ShadowDepth 5, Opacity 1 and black.
    /// </summary>
    public sealed class DropShadowEffect : Effect
    {
        public double BlurRadius { get; set; }
        public Color Color { get; set; }
        public double Direction { get; set; }
        public double Opacity { get; set; }
        public double ShadowDepth { get; set; }
    }

}
