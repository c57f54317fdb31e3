// Stand-in for Silverlight's InkPresenter: a Canvas that holds ink strokes (they are not drawn).
using System.Windows.Ink;

namespace System.Windows.Controls
{
    public class InkPresenter : Canvas
    {
        public StrokeCollection Strokes { get; set; }
    }
}
