/*
 * Builds a two-column editor for an IList in code. The left column holds a list box showing a
 * snapshot copy of the items, with a row of Add, Remove, Up and Down buttons beneath it. The right
 * column hosts a property grid for the selected item. Every change is made straight on
 * ItemsSource; Reload then rebuilds the snapshot, restores the selection and the button
 * visibility, and ValueChanged is raised. The property grid is created on the first selection and
 * reused for all later items, and edits in it also raise ValueChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using C1.Silverlight;
using C1.Silverlight.Extended;

namespace C1.Silverlight.Extended.PropertyGrid
{
	/// <summary>
	/// Edits the items of a list: a selector lists them, a <see cref="C1PropertyGrid"/> edits the selected one, and
	/// buttons add, remove and move items as the CanUser flags allow.
	/// </summary>
	public class CollectionEditorControl : ContentControl
	{
		ListBox _selector;
		Border _editorHost;
		C1PropertyGrid _editor;
		Button _addButton, _removeButton, _upButton, _downButton;

		public CollectionEditorControl()
		{
			_selector = new ListBox { Name = "Items" };
			_selector.SelectionChanged += (s, e) => ShowSelectedItem();
			_addButton = NewButton("AddButton", "Add", AddItem);
			_removeButton = NewButton("RemoveButton", "Remove", RemoveItem);
			_upButton = NewButton("UpButton", "Up", () => MoveItem(-1));
			_downButton = NewButton("DownButton", "Down", () => MoveItem(1));
			_editorHost = new Border();
			Grid.SetColumn(_editorHost, 1);
			Content = new Grid
			{
				ColumnDefinitions = { new ColumnDefinition(), new ColumnDefinition() },
				Children =
				{
					new StackPanel { Children = { _selector, new StackPanel { Orientation = Orientation.Horizontal, Children = { _addButton, _removeButton, _upButton, _downButton } } } },
					_editorHost
				}
			};
			// Runs before any ItemsSource is set, so all four buttons start collapsed.
			UpdateButtons();
		}

		/// <summary>
		/// These three lists are copied to the item editor only when it is first created; setting
		/// them afterwards does not reach an editor already made.
		/// </summary>
		public List<ITypeEditorControl> AvailableEditors { get; set; }
		public List<PropertyAttribute> PropertyAttributes { get; set; }
		public List<MethodAttribute> MethodAttributes { get; set; }

		/// <summary>
		/// Occurs when an item is added, removed, moved or edited.
		/// </summary>
		public event EventHandler ValueChanged;

		public Style EditorStyle
		{
			get { return (Style)GetValue(EditorStyleProperty); }
			set { SetValue(EditorStyleProperty, value); }
		}

		/// <summary>
		/// Changing either style reapplies both through ApplyStyles; the editor style is also
		/// applied when the editor is created.
		/// </summary>
		public static readonly DependencyProperty EditorStyleProperty =
			DependencyProperty.Register("EditorStyle", typeof(Style), typeof(CollectionEditorControl), new PropertyMetadata((d, e) => ((CollectionEditorControl)d).ApplyStyles()));

		public Style SelectorStyle
		{
			get { return (Style)GetValue(SelectorStyleProperty); }
			set { SetValue(SelectorStyleProperty, value); }
		}

		public static readonly DependencyProperty SelectorStyleProperty =
			DependencyProperty.Register("SelectorStyle", typeof(Style), typeof(CollectionEditorControl), new PropertyMetadata((d, e) => ((CollectionEditorControl)d).ApplyStyles()));

		public bool CanUserAddItems
		{
			get { return (bool)GetValue(CanUserAddItemsProperty); }
			set { SetValue(CanUserAddItemsProperty, value); }
		}

		public static readonly DependencyProperty CanUserAddItemsProperty =
			DependencyProperty.Register("CanUserAddItems", typeof(bool), typeof(CollectionEditorControl), new PropertyMetadata(true, (d, e) => ((CollectionEditorControl)d).UpdateButtons()));

		public bool CanUserRemoveItems
		{
			get { return (bool)GetValue(CanUserRemoveItemsProperty); }
			set { SetValue(CanUserRemoveItemsProperty, value); }
		}

		public static readonly DependencyProperty CanUserRemoveItemsProperty =
			DependencyProperty.Register("CanUserRemoveItems", typeof(bool), typeof(CollectionEditorControl), new PropertyMetadata(true, (d, e) => ((CollectionEditorControl)d).UpdateButtons()));

		public bool CanUserSortItems
		{
			get { return (bool)GetValue(CanUserSortItemsProperty); }
			set { SetValue(CanUserSortItemsProperty, value); }
		}

		public static readonly DependencyProperty CanUserSortItemsProperty =
			DependencyProperty.Register("CanUserSortItems", typeof(bool), typeof(CollectionEditorControl), new PropertyMetadata(true, (d, e) => ((CollectionEditorControl)d).UpdateButtons()));

		/// <summary>
		/// Gets or sets the list whose items are edited.
		/// </summary>
		public IList ItemsSource
		{
			get { return (IList)GetValue(ItemsSourceProperty); }
			set { SetValue(ItemsSourceProperty, value); }
		}

		/// <summary>
		/// A new list reloads at the old selected index, clamped to the new count. Changes other
		/// code makes to the list are not seen until ReloadItems is called, because the selector
		/// holds a copy.
		/// </summary>
		public static readonly DependencyProperty ItemsSourceProperty =
			DependencyProperty.Register("ItemsSource", typeof(IList), typeof(CollectionEditorControl), new PropertyMetadata((d, e) => ((CollectionEditorControl)d).ReloadItems()));

		/// <summary>
		/// Lists the items again, keeping the selection where it was.
		/// </summary>
		public void ReloadItems()
		{
			Reload(_selector.SelectedIndex);
		}

		void Reload(int selectedIndex)
		{
			// The selector gets a new List copy each time, so its items are a snapshot; a null
			// source shows an empty list.
			var items = ItemsSource == null ? new List<object>() : ItemsSource.Cast<object>().ToList();
			_selector.ItemsSource = items;
			// Clamps the selection to the last item: with 3 items and index 5 it selects 2. With
			// no items, Math.Min gives -1, which clears the selection.
			_selector.SelectedIndex = Math.Min(selectedIndex, items.Count - 1);
			UpdateButtons();
		}

		static Button NewButton(string name, string text, Action click)
		{
			var button = new Button { Name = name, Content = text };
			button.Click += (s, e) => click();
			return button;
		}

		void UpdateButtons()
		{
			// Add and Remove need a list that can change size. Up and Down only swap entries, so
			// they also show for fixed-size lists such as arrays.
			bool resizable = ItemsSource != null && !ItemsSource.IsFixedSize && !ItemsSource.IsReadOnly;
			_addButton.Visibility = CanUserAddItems && resizable ? Visibility.Visible : Visibility.Collapsed;
			_removeButton.Visibility = CanUserRemoveItems && resizable ? Visibility.Visible : Visibility.Collapsed;
			_upButton.Visibility = _downButton.Visibility = CanUserSortItems && ItemsSource != null ? Visibility.Visible : Visibility.Collapsed;
		}

		void ApplyStyles()
		{
			_selector.Style = SelectorStyle;
			if (_editor != null)
			{
				_editor.Style = EditorStyle;
			}
		}

		/// <summary>
		/// Adds a new item of the list's item type (made by its parameterless constructor) and selects it.
		/// </summary>
		void AddItem()
		{
			// The item type comes from the list's IList<T> interface: for a List<PageSettings> it
			// is PageSettings, and a non-generic list falls back to object. Strings get an empty
			// string, because string has no parameterless constructor.
			var type = ItemsSource.GetType().GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>))
				.Select(i => i.GetGenericArguments()[0]).FirstOrDefault() ?? typeof(object);
			ItemsSource.Add(type == typeof(string) ? "" : type.New<object>());
			// Selects the new last item, which also puts it in the editor.
			Reload(ItemsSource.Count - 1);
			OnValueChanged();
		}

		void RemoveItem()
		{
			int index = _selector.SelectedIndex;
			if (index < 0)
			{
				return;
			}
			ItemsSource.RemoveAt(index);
			// Keeps the selection at the same position, or on the new last item when the last one
			// was removed. Removing index 2 of 3 selects 1; removing the only item selects
			// nothing.
			Reload(Math.Min(index, ItemsSource.Count - 1));
			OnValueChanged();
		}

		/// <summary>
		/// Swaps the selected item with the one offset places away, when that is in the list.
		/// </summary>
		void MoveItem(int offset)
		{
			// The offset is -1 for Up and 1 for Down. At either end of the list the move is
			// ignored; otherwise the selection follows the moved item.
			int index = _selector.SelectedIndex, other = index + offset;
			if (index < 0 || other < 0 || other >= ItemsSource.Count)
			{
				return;
			}
			var item = ItemsSource[index];
			ItemsSource[index] = ItemsSource[other];
			ItemsSource[other] = item;
			Reload(other);
			OnValueChanged();
		}

		void ShowSelectedItem()
		{
			var item = _selector.SelectedItem;
			// The editor is built once, at the first selection of an item, and reused for every
			// later item.
			if (item != null && _editor == null)
			{
				_editor = new C1PropertyGrid { Name = "ItemEditor", Style = EditorStyle };
				if (AvailableEditors != null) _editor.AvailableEditors = AvailableEditors;
				if (PropertyAttributes != null) _editor.PropertyAttributes = PropertyAttributes;
				if (MethodAttributes != null) _editor.MethodAttributes = MethodAttributes;
				// Every property box the editor creates forwards its ValueChanged, so editing any
				// field of the selected item raises this control's ValueChanged.
				_editor.PropertyBoxCreated += (s, e) => e.PropertyBox.ValueChanged += (s2, e2) => OnValueChanged();
			}
			if (_editor != null)
			{
				_editor.SelectedObject = item;
			}
			// With no selection, the editor leaves the view but is kept for reuse.
			_editorHost.Child = item == null ? null : _editor;
		}

		void OnValueChanged()
		{
			if (ValueChanged != null)
			{
				ValueChanged(this, EventArgs.Empty);
			}
		}
	}
}
