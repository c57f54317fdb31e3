// Stand-in for Silverlight 5's PlaneProjection: its rotation, centre and offset properties (nothing is drawn).
namespace System.Windows.Media
{
    /// <summary>
    /// Setting these properties changes nothing about how an element is drawn here. Silverlight
    /// projects the element in 3D from the same rotation, centre and offset values.
    /// </summary>
    public sealed class PlaneProjection : Projection
    {
        public static readonly DependencyProperty CenterOfRotationXProperty = Register("CenterOfRotationX", 0.5);
        public static readonly DependencyProperty CenterOfRotationYProperty = Register("CenterOfRotationY", 0.5);
        public static readonly DependencyProperty CenterOfRotationZProperty = Register("CenterOfRotationZ", 0.0);
        public static readonly DependencyProperty GlobalOffsetXProperty = Register("GlobalOffsetX", 0.0);
        public static readonly DependencyProperty GlobalOffsetYProperty = Register("GlobalOffsetY", 0.0);
        public static readonly DependencyProperty GlobalOffsetZProperty = Register("GlobalOffsetZ", 0.0);
        public static readonly DependencyProperty LocalOffsetXProperty = Register("LocalOffsetX", 0.0);
        public static readonly DependencyProperty LocalOffsetYProperty = Register("LocalOffsetY", 0.0);
        public static readonly DependencyProperty LocalOffsetZProperty = Register("LocalOffsetZ", 0.0);
        public static readonly DependencyProperty RotationXProperty = Register("RotationX", 0.0);
        public static readonly DependencyProperty RotationYProperty = Register("RotationY", 0.0);
        public static readonly DependencyProperty RotationZProperty = Register("RotationZ", 0.0);

        static DependencyProperty Register(string name, double defaultValue)
        {
            return DependencyProperty.Register(name, typeof(double), typeof(PlaneProjection), new PropertyMetadata(defaultValue));
        }

        public double CenterOfRotationX { get { return (double)GetValue(CenterOfRotationXProperty); } set { SetValue(CenterOfRotationXProperty, value); } }
        public double CenterOfRotationY { get { return (double)GetValue(CenterOfRotationYProperty); } set { SetValue(CenterOfRotationYProperty, value); } }
        public double CenterOfRotationZ { get { return (double)GetValue(CenterOfRotationZProperty); } set { SetValue(CenterOfRotationZProperty, value); } }
        public double GlobalOffsetX { get { return (double)GetValue(GlobalOffsetXProperty); } set { SetValue(GlobalOffsetXProperty, value); } }
        public double GlobalOffsetY { get { return (double)GetValue(GlobalOffsetYProperty); } set { SetValue(GlobalOffsetYProperty, value); } }
        public double GlobalOffsetZ { get { return (double)GetValue(GlobalOffsetZProperty); } set { SetValue(GlobalOffsetZProperty, value); } }
        public double LocalOffsetX { get { return (double)GetValue(LocalOffsetXProperty); } set { SetValue(LocalOffsetXProperty, value); } }
        public double LocalOffsetY { get { return (double)GetValue(LocalOffsetYProperty); } set { SetValue(LocalOffsetYProperty, value); } }
        public double LocalOffsetZ { get { return (double)GetValue(LocalOffsetZProperty); } set { SetValue(LocalOffsetZProperty, value); } }
        public double RotationX { get { return (double)GetValue(RotationXProperty); } set { SetValue(RotationXProperty, value); } }
        public double RotationY { get { return (double)GetValue(RotationYProperty); } set { SetValue(RotationYProperty, value); } }
        public double RotationZ { get { return (double)GetValue(RotationZProperty); } set { SetValue(RotationZProperty, value); } }
    }
}
