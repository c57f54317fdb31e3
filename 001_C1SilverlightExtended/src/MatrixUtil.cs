/*
 * Builds 4x4 matrices for rotations, translation, scaling and a right-handed perspective
 * projection, and combines them to match a PlaneProjection's settings. Each builder fills the
 * constructor's sixteen values row by row, with translation in the fourth row, so the matrices act
 * on row vectors. ProjectionMatrix multiplies builders in sequence, and the leftmost factor acts
 * first.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;


namespace C1.Silverlight.Extended
{
    /// <summary>
    /// Provides methods for creating and combining different Matrix3D instances.
    /// </summary>
    internal static class MatrixUtil
    {
        public static Matrix3D RotationX(double ang)
        {
            // The angle arrives in degrees and is turned into radians, so 90 becomes π/2, giving
            // cos 0 and sin 1.
            ang = ang * Math.PI / 180;
            double a = Math.Cos(ang);
            double b = Math.Sin(ang);
            return new Matrix3D(1, 0, 0, 0, 0, a, -b, 0, 0, b, a, 0, 0, 0, 0, 1);
        }

        public static Matrix3D RotationY(double ang)
        {
            ang = ang * Math.PI / 180;
            double a = Math.Cos(ang);
            double b = Math.Sin(ang);
            return new Matrix3D(a, 0, b, 0, 0, 1, 0, 0, -b, 0, a, 0, 0, 0, 0, 1);
        }

        public static Matrix3D RotationZ(double ang)
        {
            ang = ang * Math.PI / 180;
            double a = Math.Cos(ang);
            double b = Math.Sin(ang);
            return new Matrix3D(a, -b, 0, 0, b, a, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);
        }

        public static Matrix3D Translation(double x, double y, double z)
        {
            return new Matrix3D(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, x, y, z, 1);
        }

        public static Matrix3D Scale(double x, double y, double z)
        {
            return new Matrix3D(x, 0, 0, 0, 0, y, 0, 0, 0, 0, z, 0, 0, 0, 0, 1);
        }

        /// <summary>
        /// Unlike the rotations, fieldOfViewY is taken in radians without conversion.
        /// </summary>
        public static Matrix3D PerspectiveFovRH(double fieldOfViewY, double aspectRatio, double zNearPlane, double zFarPlane)
        {
            // With fieldOfViewY π/2, tan(π/4) is 1, so yScale is 1; an aspectRatio of 2 then gives
            // xScale 0.5.
            double yScale = 1.0 / System.Math.Tan(fieldOfViewY / 2);
            double xScale = yScale / aspectRatio;
            // Negative whenever near is less than far: near 1 and far 11 give -10, so M33 and
            // OffsetZ are both -1.1.
            double depthRange = zNearPlane - zFarPlane;
            return new Matrix3D(xScale, 0, 0, 0, 0, yScale, 0, 0, 0, 0, zFarPlane / depthRange, -1, 0, 0, zNearPlane * zFarPlane / depthRange, 0);
        }

        /// <summary>
        /// Center X and Y are scaled by size as fractions; a 200 width with CenterOfRotationX 0.5
        /// shifts by -100, rotates, then shifts back by +100 plus the global offset.
        /// </summary>
        public static Matrix3D ProjectionMatrix(PlaneProjection proj, Size size)
        {
            return 
                Translation(proj.LocalOffsetX - proj.CenterOfRotationX * size.Width, proj.LocalOffsetY - proj.CenterOfRotationY * size.Height, proj.LocalOffsetZ - proj.CenterOfRotationZ) *
                RotationX(proj.RotationX) *
                RotationY(proj.RotationY) * 
                RotationZ(proj.RotationZ) * 
                Translation(proj.GlobalOffsetX + proj.CenterOfRotationX * size.Width, proj.GlobalOffsetY + proj.CenterOfRotationY * size.Height, proj.GlobalOffsetZ + proj.CenterOfRotationZ);
        }
    }
}
