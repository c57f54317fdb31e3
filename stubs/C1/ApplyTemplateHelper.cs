// Stands in for C1.Silverlight's ApplyTemplateHelper: checks a template part or resource and notes what is wrong with it.
using System;
using System.Globalization;

namespace C1.Silverlight
{
    public static class ApplyTemplateHelper
    {
        // A missing child is an error only when required; a child of another type always is.
        public static void VerifyTemplateChild(Type type, string kind, string name, object child, bool required, ref string errors)
        {
            if (child == null)
            {
                if (required) errors += string.Format(CultureInfo.InvariantCulture, "Missing {0} '{1}' of type {2}.\n", kind, name, type.Name);
            }
            else if (!type.IsInstanceOfType(child))
            {
                errors += string.Format(CultureInfo.InvariantCulture, "The {0} '{1}' is a {2}, not a {3}.\n", kind, name, child.GetType().Name, type.Name);
            }
        }
    }
}
