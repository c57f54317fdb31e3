// Stand-in for ImageTools' ImageTools.Utils: a namespace that Storage.cs imports; nothing in it is called.
namespace ImageTools.Utils
{
    internal static class NamespaceHolder { }
}
