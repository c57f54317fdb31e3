// Stand-in for Silverlight 5's DoubleAnimation: only its start (From) and end value matter (To, else the start plus By).
namespace System.Windows.Media.Animation
{
    public sealed class DoubleAnimation : Timeline
    {
        public double? From { get; set; }
        public double? To { get; set; }
        public double? By { get; set; }

        internal override object StartValue(object current) { return From ?? current; }

        internal override object EndValue(object current)
        {
            if (To != null) return To.Value;
            return (From ?? (current is double ? (double)current : 0)) + (By ?? 0);
        }
    }
}
