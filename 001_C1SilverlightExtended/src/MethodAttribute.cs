/*
 * Describes a method to show in the PropertyGrid by its name, parameter types and argument values.
 * The method is looked up again by reflection on the selected object whenever MethodInfo is read.
 */
using System;
using System.Linq;
using System.Reflection;

namespace C1.Silverlight.Extended
{
    /// <summary>
    /// Attribute that can be used to add methods dynamically.
    /// </summary>
    public class MethodAttribute : MemberAttribute
    { 
        /// <summary>
        /// Gets or sets the method's parameters.
        /// </summary>
        public Type[] Parameters
        {
            get;
            set;
        }

        /// <summary>
        /// The parameter values to pass into the method.
        /// </summary>
        public object[] ParameterValues
        {
            get;
            set;
        }

        public MethodInfo MethodInfo
        {
            get
            {
                // Matches by MemberName and the exact Parameters types; with no selected object
                // the result is null.
                return SelectedObject == null ? null : SelectedObject.GetType().GetMethod(MemberName, Parameters);
            }
        }

        public MethodAttribute()
        {
            // An empty array, rather than null, lets the lookup find a parameterless overload.
            Parameters = new Type[0];
        }

        internal MethodAttribute(object SelectedObject, MethodInfo info)
            :this()
        {
            if (info != null)
            {
                DisplayName = MemberName = info.Name;
                Browsable = true;
                // ParameterValues gets one slot per parameter, each starting as null.
                Parameters = info.GetParameters().Select(pi => pi.ParameterType).ToArray();
                ParameterValues = new object[Parameters.Count()];
                this.SelectedObject = SelectedObject;
            }
        }

        internal override void Merge(MemberAttribute attribute)
        {
            base.Merge(attribute);
            MethodAttribute attr = attribute as MethodAttribute;
            if (attr != null)
            {
                // The arrays are assigned by reference, so both attributes share them afterward.
                Parameters = attr.Parameters;
                ParameterValues = attr.ParameterValues;
            }
        }
    }
}
