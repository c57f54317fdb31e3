// Stand-in for Silverlight 5's ObjectAnimationUsingKeyFrames and DiscreteObjectKeyFrame: only the last key frame's Value
// matters (the value left on the target; a string converts to the target property's type).
using System.Collections.ObjectModel;
using System.Windows.Markup;

namespace System.Windows.Media.Animation
{
    [ContentProperty("KeyFrames")]
    public sealed class ObjectAnimationUsingKeyFrames : Timeline
    {
        readonly ObjectKeyFrameCollection _keyFrames = new ObjectKeyFrameCollection();

        public ObjectKeyFrameCollection KeyFrames { get { return _keyFrames; } }

        internal override object EndValue(object current) { return _keyFrames.Count == 0 ? current : _keyFrames[_keyFrames.Count - 1].Value; }
    }

    public abstract class ObjectKeyFrame : DependencyObject
    {
        public object Value { get; set; }
    }

    public sealed class DiscreteObjectKeyFrame : ObjectKeyFrame { }

    public sealed class ObjectKeyFrameCollection : Collection<ObjectKeyFrame> { }
}
