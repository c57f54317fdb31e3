/*
 * Provides a property grid editor for properties whose type implements IList, shown as a window
 * around a CollectionEditorControl. The constructor builds that inner control, copies editor and
 * attribute lists from the parent grid, and binds the control's styles and add, remove and sort
 * flags to this object's dependency properties. Attach binds the control's ItemsSource to the
 * property, subscribes to its changes and sets a window style whose header names the member;
 * Detach removes that subscription. Inner changes are raised again as ValueChanged with the
 * attached member's name, and opening the window reloads the items first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using C1.Silverlight;
using C1.Silverlight.Extended;

namespace C1.Silverlight.Extended.PropertyGrid
{
	/// <summary>
	/// Used to edit <see cref="IList"/> instances.
	/// </summary>
	public class CollectionEditor : AdvancedEditor, ITypeEditorControl
	{
		public System.Windows.Style EditorStyle
		{
			get { return (System.Windows.Style)GetValue(EditorStyleProperty); }
			set { SetValue(EditorStyleProperty, value); }
		}

		public static readonly DependencyProperty EditorStyleProperty =
			DependencyProperty.Register("EditorStyle", typeof(System.Windows.Style), typeof(CollectionEditor), null);

		public System.Windows.Style SelectorStyle
		{
			get { return (System.Windows.Style)GetValue(SelectorStyleProperty); }
			set { SetValue(SelectorStyleProperty, value); }
		}

		public static readonly DependencyProperty SelectorStyleProperty =
			DependencyProperty.Register("SelectorStyle", typeof(System.Windows.Style), typeof(CollectionEditor), null);

		public bool CanUserAddItems
		{
			get { return (bool)GetValue(CanUserAddItemsProperty); }
			set { SetValue(CanUserAddItemsProperty, value); }
		}

		public static readonly DependencyProperty CanUserAddItemsProperty =
			DependencyProperty.Register("CanUserAddItems", typeof(bool), typeof(CollectionEditor), new PropertyMetadata(true));

		public bool CanUserRemoveItems
		{
			get { return (bool)GetValue(CanUserRemoveItemsProperty); }
			set { SetValue(CanUserRemoveItemsProperty, value); }
		}

		public static readonly DependencyProperty CanUserRemoveItemsProperty =
			DependencyProperty.Register("CanUserRemoveItems", typeof(bool), typeof(CollectionEditor), new PropertyMetadata(true));

		public bool CanUserSortItems
		{
			get { return (bool)GetValue(CanUserSortItemsProperty); }
			set { SetValue(CanUserSortItemsProperty, value); }
		}

		public static readonly DependencyProperty CanUserSortItemsProperty =
			DependencyProperty.Register("CanUserSortItems", typeof(bool), typeof(CollectionEditor), new PropertyMetadata(true));

		public event PropertyChangedEventHandler ValueChanged;

		/// <summary>
		/// Supplies the editor and attribute lists handed to the inner control, and is passed on to
		/// copies made by Create.
		/// </summary>
		C1PropertyGrid _parent;
		/// <summary>
		/// Set by Attach; OnValueChanged reads its MemberName, so it must be set before the inner
		/// control reports a change.
		/// </summary>
		PropertyAttribute _selectedProperty;

		private void innerEditor_ValueChanged(object sender, EventArgs e)
		{
			OnValueChanged();
		}

		public CollectionEditor(C1PropertyGrid parent)
		{
			_parent = parent;

			CollectionEditorControl ed = new CollectionEditorControl();

			ed.AvailableEditors = _parent.AvailableEditors;
			ed.PropertyAttributes = _parent.PropertyAttributes;
			ed.MethodAttributes = _parent.MethodAttributes;

			// With this editor as the binding source, values set after construction, such as the
			// flags copied in Create, still reach the inner control.
			ed.SetBinding(CollectionEditorControl.EditorStyleProperty, new Binding("EditorStyle") { Source = this });
			ed.SetBinding(CollectionEditorControl.SelectorStyleProperty, new Binding("SelectorStyle") { Source = this });

			ed.SetBinding(CollectionEditorControl.CanUserAddItemsProperty, new Binding("CanUserAddItems") { Source = this });
			ed.SetBinding(CollectionEditorControl.CanUserRemoveItemsProperty, new Binding("CanUserRemoveItems") { Source = this });
			ed.SetBinding(CollectionEditorControl.CanUserSortItemsProperty, new Binding("CanUserSortItems") { Source = this });

			Label = C1.Silverlight.Resources.C1_Silverlight_Extended.AdvancedEditor_Collection;
			Editor = ed;
		}

		#region ITypeEditorControl Members

		/// <summary>
		/// Only the three permission flags are copied; EditorStyle and SelectorStyle keep their
		/// defaults on the new instance, which also builds its own inner control.
		/// </summary>
		public virtual ITypeEditorControl Create()
		{
			return new CollectionEditor(_parent)
			{
				CanUserAddItems = CanUserAddItems,
				CanUserRemoveItems = CanUserRemoveItems,
				CanUserSortItems = CanUserSortItems
			};
		}

		public virtual bool Supports(PropertyAttribute Property)
		{
			// Matches any declared type assignable to the non-generic IList, such as List<string>
			// or an array, but not a type that implements only IList<T>.
			return typeof(IList).IsAssignableFrom(Property.PropertyInfo.PropertyType);
		}

		public virtual void Attach(PropertyAttribute property)
		{
			_selectedProperty = property;
			// Subscribed here, not once in the constructor, so a Detach and Attach pair (a reset) keeps notifying.
			((CollectionEditorControl)Editor).ValueChanged += new EventHandler(innerEditor_ValueChanged);

			BindingHelper.BindEditor((CollectionEditorControl)Editor, CollectionEditorControl.ItemsSourceProperty, property, null);

			// set window header
			string header = string.Format("{0}: {1}", C1.Silverlight.Resources.C1_Silverlight_Extended.AdvancedEditor_CollectionEditor, property.MemberName);

			// A new style is built on each Attach so the header names the current member: for a
			// member named Items it reads the collection editor caption followed by ": Items". The
			// minimum width is fixed at 400.
			Style style = new Style();
			style.TargetType = typeof(C1Window);
			style.Setters.Add(new Setter(C1Window.HeaderProperty, header));
			style.Setters.Add(new Setter(MinWidthProperty, 400));
			WindowStyle = style;
		}

		public virtual void Detach(PropertyAttribute property)
		{
			// free support for notification
			var editor = Editor as CollectionEditorControl;
			if(editor != null)
				editor.ValueChanged -= new EventHandler(innerEditor_ValueChanged);
		}

		#endregion

		#region Notification support

		protected void OnValueChanged()
		{
			if (ValueChanged != null)
				ValueChanged(this, new PropertyChangedEventArgs(_selectedProperty.MemberName));
		}

		#endregion

		protected override void OnOpenButtonClick(object sender, RoutedEventArgs e)
		{
			var editor = Editor as CollectionEditorControl;
			// Items are reloaded before the base opens the window, so the editor shows the
			// collection's current contents rather than those loaded earlier.
			if (editor != null)
				editor.ReloadItems();

			base.OnOpenButtonClick(sender, e);
		}
	}
}
