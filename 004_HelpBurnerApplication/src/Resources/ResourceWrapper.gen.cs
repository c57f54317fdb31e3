/*
 * Declares an empty sealed class whose only member is a parameterless constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace HelpBurnerApplication.Resources
{
    public sealed class ResourceWrapper
    {

        public ResourceWrapper()
        {

        }
    }
}
