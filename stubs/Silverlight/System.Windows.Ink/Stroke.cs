// Stand-in for Silverlight's ink strokes (System.Windows.Ink): a stroke's points, and a collection of strokes.
using System.Collections.ObjectModel;

namespace System.Windows.Ink
{
    public class Stroke
    {
        public Stroke(StylusPointCollection stylusPoints) { StylusPoints = stylusPoints; }
        public StylusPointCollection StylusPoints { get; private set; }
    }

    public sealed class StrokeCollection : Collection<Stroke> { }
}
