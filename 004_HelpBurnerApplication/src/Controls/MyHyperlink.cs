using System;
using System.Windows.Controls;

namespace HelpBurnerApplication.Controls
{
    /// <summary>
    /// Opens an address in a new browser window as soon as it is made, by clicking a hyperlink
    /// button that is never shown.
    /// </summary>
    public class MyHyperlink : HyperlinkButton
    {
        public MyHyperlink(string url)
        {
            NavigateUri = new Uri(url);
            TargetName = "_blank";
            OnClick();
        }
    }
}
