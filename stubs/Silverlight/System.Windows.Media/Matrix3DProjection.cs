// Stand-in for Silverlight 5's Matrix3DProjection: the projection matrix is kept (nothing is drawn).
using System.Windows.Media.Media3D;

namespace System.Windows.Media
{
    public sealed class Matrix3DProjection : Projection
    {
        public static readonly DependencyProperty ProjectionMatrixProperty = DependencyProperty.Register("ProjectionMatrix", typeof(Matrix3D), typeof(Matrix3DProjection), new PropertyMetadata(Matrix3D.Identity));
        public Matrix3D ProjectionMatrix { get { return (Matrix3D)GetValue(ProjectionMatrixProperty); } set { SetValue(ProjectionMatrixProperty, value); } }
    }
}
