using System.Windows.Controls;

namespace HelpBurnerApplication
{
    /// <summary>
    /// The progress indicator App keeps a field for. The progress itself is shown on MainPage by
    /// ProgressHelper.
    /// </summary>
    public class Activity : ContentControl
    {
    }
}
