// Stand-in for Silverlight 5's AutomationFactory (COM automation): out of browser with elevated trust, a ProgID makes
// the stand-in class of that full name (see Com/).
using System.Windows;

namespace System.Runtime.InteropServices.Automation
{
    public static class AutomationFactory
    {
        public static bool IsAvailable
        {
            get { var app = Application.Current; return app != null && app.IsRunningOutOfBrowser && app.HasElevatedPermissions; }
        }

        public static dynamic CreateObject(string progID)
        {
            if (!IsAvailable) throw new NotSupportedException("COM automation is not available.");
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                var t = a.GetType(progID, false);
                if (t != null) return Activator.CreateInstance(t);
            }
            throw new Exception("Failed to create an object instance for the specified ProgID: " + progID);
        }
    }
}
