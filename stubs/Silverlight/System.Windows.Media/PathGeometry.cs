// Stand-in for Silverlight 5's path geometry (PathGeometry, PathFigure, PolyLineSegment): figures kept, bounds from their points.
using System.Collections.ObjectModel;

namespace System.Windows.Media
{
    public sealed class PathGeometry : Geometry
    {
        public PathFigureCollection Figures { get; set; }

        public override Rect Bounds
        {
            get
            {
                var r = Rect.Empty;
                if (Figures == null) return r;
                foreach (var f in Figures)
                {
                    r.Union(new Rect(f.StartPoint, new Size()));
                    if (f.Segments == null) continue;
                    foreach (var s in f.Segments)
                    {
                        // Only the start points and PolyLineSegment points count towards these
                        // bounds; other segment kinds add nothing. In Silverlight, every segment
                        // counts.
                        var poly = s as PolyLineSegment;
                        if (poly != null && poly.Points != null) foreach (var p in poly.Points) r.Union(new Rect(p, new Size()));
                    }
                }
                return r;
            }
        }
    }

    public sealed class PathFigure : DependencyObject
    {
        public Point StartPoint { get; set; }
        public bool IsClosed { get; set; }
        public PathSegmentCollection Segments { get; set; }
    }

    public abstract class PathSegment : DependencyObject { }

    public sealed class PolyLineSegment : PathSegment
    {
        public PointCollection Points { get; set; }
    }

    public sealed class PathFigureCollection : Collection<PathFigure> { }
    public sealed class PathSegmentCollection : Collection<PathSegment> { }
}
