// Stand-in for Silverlight 5's DoubleAnimation: only its end value matters (To, else From or the current value plus By).
namespace System.Windows.Media.Animation
{
    public sealed class DoubleAnimation : Timeline
    {
        public double? From { get; set; }
        public double? To { get; set; }
        public double? By { get; set; }

        internal override object EndValue(object current)
        {
            if (To != null) return To.Value;
            return (From ?? (current is double ? (double)current : 0)) + (By ?? 0);
        }
    }
}
