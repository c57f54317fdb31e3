using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Generic;

namespace C1.Silverlight.Extended.Primitives
{
    /// <summary>
    /// A 'magic' panel used to host a UIElement (like a Cube Control or the like)
    /// which can be rotated by manipulating it's 3d properties.
    /// </summary>
    public class C1CubePanel : Panel
    {
        #region objects and vars

        /// <summary>
        /// A face seen exactly edge-on has zero area. In the unrotated cube, corners 4 and 0 of the
        /// left face fall on the same point. A small positive threshold hides such a face rather
        /// than building a matrix that squashes its child to a line.
        /// </summary>
        private const double MyEpsilon = 1.0E-07;

        internal bool _isLoaded = false;

        private Rect _bounds = new Rect();



        /// <summary>
        /// Corners of a cube centred on the origin with edges of length 2. Indices 0-3 lie at z =
        /// -1 and 4-7 at z = +1.
        /// </summary>
        private static readonly Point3D[] _cubePoints = new Point3D[]{
      new Point3D(-1, -1, -1),
      new Point3D(1, -1, -1),
      new Point3D(1, 1, -1),
      new Point3D(-1, 1, -1),
      new Point3D(-1, -1, 1),
      new Point3D(1, -1, 1),
      new Point3D(1, 1, 1),
      new Point3D(-1, 1, 1),
    };

        /// <summary>
        /// For each face, the first to second corner gives the child's local X axis and the second
        /// to third corner gives its local Y axis. The order also fixes the winding that
        /// PointsIsVisible tests, so reordering the indices mirrors or hides a face.
        /// </summary>
        private static readonly Dictionary<CubeFace, int[]> _cubeFaces = new Dictionary<CubeFace, int[]>
    {
      { CubeFace.Front, new [] {0,1,2} },
      { CubeFace.Left, new [] {4,0,3} },
      { CubeFace.Top, new [] {4,5,1} },
      { CubeFace.Back, new [] {5,4,7} },
      { CubeFace.Right, new [] {1,5,6} },
      { CubeFace.Bottom, new [] {3,2,6} },
    };

        #endregion

        #region RotationX/Y/Z
        /// <summary>
        /// RotationX Dependency Property
        /// </summary>
        public static readonly DependencyProperty RotationXProperty =
            DependencyProperty.Register(
                "RotationX",
                typeof(double),
                typeof(C1CubePanel),
                new PropertyMetadata(OnRotationXPropertyChanged));

        public double RotationX
        {
            get { return (double)GetValue(RotationXProperty); }
            set { SetValue(RotationXProperty, value); }
        }

        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
        private static void OnRotationXPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var rotatablePanel = d as C1CubePanel;
            var oldValue = (double)e.OldValue;
            var newValue = (double)e.NewValue;
            // Only a real change invalidates layout, so setting the same angle again does nothing.
            if (newValue != oldValue)
            {
                rotatablePanel.InvalidateMeasure();
            }
        }

        /// <summary>
        /// RotationY Dependency Property
        /// </summary>
        public static readonly DependencyProperty RotationYProperty =
            DependencyProperty.Register(
                "RotationY",
                typeof(double),
                typeof(C1CubePanel),
                new PropertyMetadata(OnRotationYPropertyChanged));

        public double RotationY
        {
            get { return (double)GetValue(RotationYProperty); }
            set { SetValue(RotationYProperty, value); }
        }

        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
        private static void OnRotationYPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var rotatablePanel = d as C1CubePanel;
            var oldValue = (double)e.OldValue;
            var newValue = (double)e.NewValue;
            if (newValue != oldValue)
            {
                rotatablePanel.InvalidateMeasure();
            }
        }

        /// <summary>
        /// RotationZ Dependency Property
        /// </summary>
        public static readonly DependencyProperty RotationZProperty =
            DependencyProperty.Register(
                "RotationZ",
                typeof(double),
                typeof(C1CubePanel),
                new PropertyMetadata(OnRotationZPropertyChanged));

        public double RotationZ
        {
            get { return (double)GetValue(RotationZProperty); }
            set { SetValue(RotationZProperty, value); }
        }

        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
        private static void OnRotationZPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var rotatablePanel = d as C1CubePanel;
            var oldValue = (double)e.OldValue;
            var newValue = (double)e.NewValue;
            if (newValue != oldValue)
            {
                rotatablePanel.InvalidateMeasure();
            }
        }

        #endregion RotationX/Y/Z

        /// <summary>
        /// Rect is a struct, so callers get a copy. It holds the screen box of all eight projected
        /// corners from the latest arrange, and keeps its initial value before the first arrange.
        /// </summary>
        public Rect GetBounds()
        {
            return _bounds;
        }

        // calculate the difference between the current position and
        // the new position desired, then rotate the panel accordingly
        public void Rotate(double rotationX, double rotationY, double rotationZ)
        {
            var q1 = EulerToQuaternion(RotationX * (Math.PI / 180), RotationY * (Math.PI / 180), RotationZ * (Math.PI / 180));
            var q2 = EulerToQuaternion(rotationX * (Math.PI / 180), rotationY * (Math.PI / 180), rotationZ * (Math.PI / 180));
            double rotX;
            double rotY;
            double rotZ;
            // q2 * q1 applies the requested rotation on top of the current orientation, so the
            // arguments are a relative step, not absolute angles. Each of the three setters below
            // can invalidate measure on its own.
            QuaternionToEuler(q2 * q1, out rotX, out rotY, out rotZ);
            RotationX = rotX * 180 / Math.PI;
            RotationY = rotY * 180 / Math.PI;
            RotationZ = rotZ * 180 / Math.PI;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            if (Children.Count == 0) return new Size();

            // Children are measured in a square of the smaller available side. The panel asks for
            // a square of the largest child dimension, never more than that side.
            var min = Math.Min(availableSize.Width, availableSize.Height);
            availableSize = new Size(min, min);
            var max = 0.0;

            foreach (UIElement element in Children)
            {
                element.Measure(availableSize);

                max = Math.Max(max, Math.Max(element.DesiredSize.Width, element.DesiredSize.Height));
            }

            max = Math.Min(min, max);
            return new Size(max, max);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double canvasSize = Math.Min(finalSize.Width, finalSize.Height);

            Point[] cp = PointsTransform(_cubePoints, canvasSize);

            // save the calculated bounds
            _bounds.X = cp.Min(p => p.X);
            _bounds.Y = cp.Min(p => p.Y);
            _bounds.Width = cp.Max(p => p.X) - _bounds.X;
            _bounds.Height = cp.Max(p => p.Y) - _bounds.Y;

            // loop to orientate each cube face
            foreach (var cubeFace in _cubeFaces.Keys)
            {
                var faceCorner = _cubeFaces[cubeFace];

                var p1 = cp[faceCorner[0]];
                var p2 = cp[faceCorner[1]];
                var p3 = cp[faceCorner[2]];

                // need to hide the face from view if our rotation 
                // sees the face from the back
                if (!PointsIsVisible(p1, p2, p3))
                {
                    // A hidden face is collapsed and keeps its old transform. A later arrange that
                    // sees the face again makes it Visible. Every child mapped to the same face
                    // gets the same transform, so such children overlap.
                    foreach (UIElement face in Children)
                    {
                        if (C1Cube.GetFace(face) == cubeFace)
                        {
                            face.Visibility = Visibility.Collapsed;
                        }
                    }
                    continue;
                }

                var ft = FaceTransform(p1, p2, p3, canvasSize);

                foreach (UIElement face in Children)
                {
                    if (C1Cube.GetFace(face) == cubeFace)
                    {
                        face.Visibility = Visibility.Visible;

                        face.RenderTransform = new MatrixTransform
                        {
                            Matrix = ft
                        };

                        // The arrange rect is always at the origin, so the RenderTransform alone
                        // places the face on screen.
                        face.Arrange(new Rect(0, 0, canvasSize, canvasSize));
                    }
                }
            }

            return new Size(canvasSize, canvasSize);
        }

        private Point[] PointsTransform(Point3D[] tripoints, double size)
        {
            // a quaternion is a 3 dimensional analogue of the imaginary
            // plane, which is normally 2 dimensional. We use quaternions
            // because they avoid a problem called gimbal-lock which is a
            // loss of object orientation when you manipulate( euler ) the
            // object on more than one axis at the action instant.

            Projection projection;
            projection = new Projection();

            projection.size = size;

            var startq = EulerToQuaternion(RotationX * (Math.PI / 180), RotationY * (Math.PI / 180), RotationZ * (Math.PI / 180));

            // now turn the current quaternion into a matrix, as we
            // started with euler angle values because we found their
            // easier to use with the slider controls
            //
            // so now start with the current quaternion values
            // qx,qy,qz and qw  and create :

            // q11   q12   q13   for the transformation matrix of
            // q21   q22   q23   our euler angles.

            double qw = startq.w;
            double qx = startq.x;
            double qy = startq.y;
            double qz = startq.z;

            // These are the first two rows of the rotation matrix of a unit quaternion. No third
            // row is needed because Transform drops depth and projects straight onto the screen.
            // With all angles zero the quaternion is w=1, x=y=z=0, and these rows form the
            // identity.
            projection.q11 = qw * qw + qx * qx - qy * qy - qz * qz;
            projection.q12 = 2 * qx * qy - 2 * qw * qz;
            projection.q13 = 2 * qx * qz + 2 * qw * qy;

            projection.q21 = 2 * qx * qy + 2 * qw * qz;
            projection.q22 = qw * qw - qx * qx + qy * qy - qz * qz;
            projection.q23 = 2 * qy * qz - 2 * qw * qx;

            // The points are enumerated only by ToArray below, because Select is lazy, so
            // Transform sees this halved value. Corner coordinates of +-1 then scale to +-size/2
            // and are shifted by size/2, so an unrotated cube spans 0..size. At size 200, corner
            // (-1,-1,-1) lands at (0,0).
            projection.size /= 2;

            var points = tripoints.Select(projection.Transform);

            return points.ToArray();
        }

        private struct Point3D
        {
            public double x, y, z;
            public Point3D(double x1, double y1, double z1)
            {
                x = x1;
                y = y1;
                z = z1;
            }
        }

        private sealed class Projection
        {
            public double q11;
            public double q12;
            public double q13;
            public double q21;
            public double q22;
            public double q23;
            public double size;

            public Point Transform(Point3D point)
            {
                var px = point.x * size;
                var py = point.y * size;
                var pz = point.z * size;
                var tx = q11 * px + q12 * py + q13 * pz;
                var ty = q21 * px + q22 * py + q23 * pz;
                return new Point(tx + size, ty + size);
            }
        }

        /// <summary>
        /// Maps the child's size x size local square onto the face. Its origin goes to a, its X
        /// edge to a-&gt;b and its Y edge to b-&gt;c. Dividing by size matches the full canvasSize
        /// rect each face is arranged in. For the unrotated front face at size 200, a=(0,0),
        /// b=(200,0) and c=(200,200) give the identity matrix.
        /// </summary>
        private static Matrix FaceTransform(Point a, Point b, Point c, double size)
        {
            // so now know we know our transformed 3d points lie on a plane
            // to turn this plane so the whole cube is located in the space
            // above using the 2 dimensional xy grid

            Matrix m = new Matrix();

            m.OffsetX = a.X;
            m.OffsetY = a.Y;

            m.M11 = (b.X - a.X) / size;
            m.M12 = (b.Y - a.Y) / size;

            m.M21 = (c.X - b.X) / size;
            m.M22 = (c.Y - b.Y) / size;

            return m;
        }

        /// <summary>
        /// Twice the signed screen area of the triangle a, b, c, taken as the z part of the cross
        /// product of (b - a) and (c - a). Y points down, so a positive value means the corners run
        /// clockwise on screen. With the corner table this means the face points at the viewer.
        /// Unrotated at size 200, the front face gives 200 * 200 - 0 = 40000 and is shown, while
        /// the back face gives -40000 and is hidden.
        /// </summary>
        private static bool PointsIsVisible(Point a, Point b, Point c)
        {
            //http://mathworld.wolfram.com/CrossProduct.html
            return (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X) > MyEpsilon;//simplified cross product
        }

        #region quaternion

        private struct Quaternion
        {
            public double x, y, z, w;

            public static Quaternion operator *(Quaternion q1, Quaternion q2)
            {
                Quaternion q;

                q = new Quaternion();
                q.w = q1.w * q2.w - q1.x * q2.x - q1.y * q2.y - q1.z * q2.z;
                q.x = q1.x * q2.w + q1.w * q2.x + q1.y * q2.z - q1.z * q2.y;
                q.y = q1.w * q2.y - q1.x * q2.z + q1.y * q2.w + q1.z * q2.x;
                q.z = q1.w * q2.z + q1.x * q2.y - q1.y * q2.x + q1.z * q2.w;

                return q;
            }
        }

        /// <summary>
        /// Converts a set of three Euler angles (X, Y, Z) to a quaternion.
        /// </summary>
        /// <param name="rotx">Rotation around the X axis, in radians.</param>
        /// <param name="roty">Rotation around the Y axis, in radians.</param>
        /// <param name="rotz">Rotation around the Z axis, in radians.</param>
        private static Quaternion EulerToQuaternion(double rotx, double roty, double rotz)
        {
            var cx = Math.Cos(rotz / 2);
            var cy = Math.Cos(roty / 2);
            var cz = Math.Cos(rotx / 2);
            var sx = Math.Sin(rotz / 2);
            var sy = Math.Sin(roty / 2);
            var sz = Math.Sin(rotx / 2);

            var q = new Quaternion();
            q.w = cx * cy * cz - sx * sy * sz;
            q.x = sx * sy * cz + cx * cy * sz;
            q.y = sx * cy * cz + cx * sy * sz;
            q.z = cx * sy * cz - sx * cy * sz;

            return q;
        }

        /// <summary>
        /// Converts a quaternion to a set of three Euler angles (X, Y, Z).
        /// </summary>
        /// <param name="q1">The quaternion to convert.</param>
        /// <param name="rotx">Rotation around the X axis, in radians.</param>
        /// <param name="roty">Rotation around the Y axis, in radians.</param>
        /// <param name="rotz">Rotation around the Z axis, in radians.</param>
        private static void QuaternionToEuler(Quaternion q1, out double rotx, out double roty, out double rotz)
        {
            var test = q1.x * q1.y + q1.z * q1.w;
            // When test nears +-0.5, Y sits at +-90 degrees and X and Z turn about the same axis.
            // X is then fixed at 0 and the whole turn goes into Z. The 0.49999 margin also keeps
            // rounding from pushing the Asin argument past +-1.
            if (test > 0.49999)
            {
                // singularity at north pole
                rotz = 2 * Math.Atan2(q1.x, q1.w);
                roty = Math.PI / 2;
                rotx = 0;
                return;
            }

            if (test < -0.49999)
            {
                // singularity at south pole
                rotz = -2 * Math.Atan2(q1.x, q1.w);
                roty = -Math.PI / 2;
                rotx = 0;
                return;
            }

            var sqx = q1.x * q1.x;
            var sqy = q1.y * q1.y;
            var sqz = q1.z * q1.z;
            rotz = Math.Atan2(2 * q1.y * q1.w - 2 * q1.x * q1.z, 1 - 2 * sqy - 2 * sqz);
            // test is within +-0.49999 here, so 2 * test stays inside [-1, 1].
            roty = Math.Asin(2 * test);
            rotx = Math.Atan2(2 * q1.x * q1.w - 2 * q1.y * q1.z, 1 - 2 * sqx - 2 * sqz);
        }

        #endregion //quaternion
    }
}
