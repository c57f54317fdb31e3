/*
 * Lets an annotation write itself out as an XAML XElement and load itself back from one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using HelpBurnerApplication.UserControls.Annotations;

namespace HelpBurnerApplication.UserControls.Annotations
{
    public interface IAnnotation
    {
        XElement GetXAML();
        void SetXAML(XElement value);
    }
}
