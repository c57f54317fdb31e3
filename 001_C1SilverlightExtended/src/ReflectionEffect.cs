using System.Windows;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;

namespace C1.Silverlight.Extended
{
    /// <summary>
    /// An effect that draws a reflection of projected content. <see cref="C1Reflector"/> keeps its values in step
    /// with the content's projection; they are in units of the content width.
    /// </summary>
    public class ReflectionEffect : Effect
    {
        /// <summary>
        /// Gets or sets the model matrix of the reflected content.
        /// </summary>
        public Matrix3D Matrix { get; set; }

        /// <summary>
        /// Gets or sets the height of the plane the content is reflected about.
        /// </summary>
        public double ReflectionPlane { get; set; }

        /// <summary>
        /// Gets or sets the position of the eye looking at the content.
        /// </summary>
        public Point Eye { get; set; }
    }
}
