// Stand-in for Silverlight 5's Matrix3D: a 4x4 matrix over row vectors (offsets in the fourth row), with product.
namespace System.Windows.Media.Media3D
{
    public struct Matrix3D
    {
        public Matrix3D(double m11, double m12, double m13, double m14, double m21, double m22, double m23, double m24,
                        double m31, double m32, double m33, double m34, double offsetX, double offsetY, double offsetZ, double m44) : this()
        {
            M11 = m11; M12 = m12; M13 = m13; M14 = m14;
            M21 = m21; M22 = m22; M23 = m23; M24 = m24;
            M31 = m31; M32 = m32; M33 = m33; M34 = m34;
            OffsetX = offsetX; OffsetY = offsetY; OffsetZ = offsetZ; M44 = m44;
        }

        public double M11 { get; set; }
        public double M12 { get; set; }
        public double M13 { get; set; }
        public double M14 { get; set; }
        public double M21 { get; set; }
        public double M22 { get; set; }
        public double M23 { get; set; }
        public double M24 { get; set; }
        public double M31 { get; set; }
        public double M32 { get; set; }
        public double M33 { get; set; }
        public double M34 { get; set; }
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
        public double OffsetZ { get; set; }
        public double M44 { get; set; }

        public static Matrix3D Identity { get { return new Matrix3D(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1); } }
        public bool IsIdentity { get { return Equals(Identity); } }

        double[] Cells() { return new[] { M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, OffsetX, OffsetY, OffsetZ, M44 }; }

        public static Matrix3D operator *(Matrix3D matrix1, Matrix3D matrix2)
        {
            double[] a = matrix1.Cells(), b = matrix2.Cells(), c = new double[16];
            for (int r = 0; r < 4; r++)
                for (int k = 0; k < 4; k++)
                    for (int i = 0; i < 4; i++) c[r * 4 + k] += a[r * 4 + i] * b[i * 4 + k];
            return new Matrix3D(c[0], c[1], c[2], c[3], c[4], c[5], c[6], c[7], c[8], c[9], c[10], c[11], c[12], c[13], c[14], c[15]);
        }
    }
}
