using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using C1.Silverlight.Extended.PropertyGrid;

namespace C1.Silverlight.Extended
{
    /// <summary>
    /// Shows the properties of an object, each in a <see cref="PropertyBox"/> with its editor, grouped by category in
    /// <see cref="C1Expander"/>s, followed by its parameterless methods, each in a <see cref="MethodBox"/>.
    /// </summary>
    public class C1PropertyGrid : ContentControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="C1PropertyGrid"/> class with the built-in editors.
        /// </summary>
        public C1PropertyGrid()
        {
            AvailableEditors = new List<ITypeEditorControl> { new StringEditor(), new ColorEditor(), new ColorPaletteEditor(), new UriEditor() };
            PropertyAttributes = new List<PropertyAttribute>();
            MethodAttributes = new List<MethodAttribute>();
            // The collection editor reads the lists above when it is made.
            AvailableEditors.Add(new CollectionEditor(this));
        }

        /// <summary>
        /// Gets or sets the editors a property is offered, in order: the first that supports it is used.
        /// </summary>
        public List<ITypeEditorControl> AvailableEditors { get; set; }

        /// <summary>
        /// Gets or sets attributes that replace those read from the shown object's properties, matched by member name.
        /// </summary>
        public List<PropertyAttribute> PropertyAttributes { get; set; }

        /// <summary>
        /// Gets or sets attributes that replace those read from the shown object's methods, matched by member name.
        /// </summary>
        public List<MethodAttribute> MethodAttributes { get; set; }

        /// <summary>
        /// Occurs when a <see cref="PropertyBox"/> has been made for a property.
        /// </summary>
        public event PropertyBoxChangedEventHandler PropertyBoxCreated;

        /// <summary>
        /// Occurs when the container of a category has been made.
        /// </summary>
        public event CategoryContainerChangedEventHandler CategoryContainerCreated;

        /// <summary>
        /// Gets or sets the object whose properties and methods are shown.
        /// </summary>
        public object SelectedObject
        {
            get { return GetValue(SelectedObjectProperty); }
            set { SetValue(SelectedObjectProperty, value); }
        }

        /// <summary>
        /// Identifies the SelectedObject dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedObjectProperty =
            DependencyProperty.Register("SelectedObject", typeof(object), typeof(C1PropertyGrid), new PropertyMetadata((d, e) => ((C1PropertyGrid)d).Refresh()));

        /// <summary>
        /// Rebuilds the boxes for the current object: categories in name order, properties by display index and name.
        /// </summary>
        private void Refresh()
        {
            var panel = new StackPanel();
            var selected = SelectedObject;
            if (selected != null)
            {
                var properties = selected.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                    .Select(p => Merge(new PropertyAttribute(selected, p), PropertyAttributes))
                    .OrderBy(a => a.DisplayIndex).ThenBy(a => a.DisplayName);
                foreach (var category in properties.GroupBy(a => a.Category ?? "Misc").OrderBy(g => g.Key))
                {
                    var boxes = new StackPanel();
                    foreach (var attribute in category)
                    {
                        var box = new PropertyBox { AvailableEditors = AvailableEditors, PropertyAttribute = attribute };
                        boxes.Children.Add(box);
                        if (PropertyBoxCreated != null)
                        {
                            PropertyBoxCreated(this, new PropertyBoxChangedEventArgs(box));
                        }
                    }
                    AddCategory(panel, category.Key, boxes);
                }

                var methods = selected.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                    .Where(m => !m.IsSpecialName && m.GetParameters().Length == 0)
                    .Select(m => Merge(new MethodAttribute(selected, m), MethodAttributes))
                    .Where(a => a.Browsable)
                    .OrderBy(a => a.DisplayName);
                var methodBoxes = new StackPanel();
                foreach (var attribute in methods)
                {
                    methodBoxes.Children.Add(new MethodBox { MethodAttribute = attribute });
                }
                if (methodBoxes.Children.Count > 0)
                {
                    AddCategory(panel, "Methods", methodBoxes);
                }
            }
            Content = panel;
        }

        private static T Merge<T>(T attribute, IEnumerable<T> replacements) where T : MemberAttribute
        {
            var replacement = replacements.FirstOrDefault(r => r.MemberName == attribute.MemberName);
            if (replacement != null)
            {
                attribute.Merge(replacement);
            }
            return attribute;
        }

        private void AddCategory(Panel panel, string name, UIElement content)
        {
            var container = new C1Expander { Header = name, IsExpanded = true, Content = content };
            panel.Children.Add(container);
            if (CategoryContainerCreated != null)
            {
                CategoryContainerCreated(this, new CategoryContainerChangedEventArgs(container));
            }
        }
    }
}
