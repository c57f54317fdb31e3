// Stand-in for Silverlight 5's plug-in settings (Application.Current.Host.Settings): the stand-in's page hosts the
// plug-in windowless, so HTML can be shown over it.
namespace System.Windows.Interop
{
    public sealed class Settings
    {
        internal Settings() { }
        public bool Windowless { get { return true; } }
    }
}
