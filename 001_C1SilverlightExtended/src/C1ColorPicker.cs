using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace C1.Silverlight.Extended
{
	/// <summary>
	/// Lets the user pick a color. A <see cref="C1ColorButton"/> shows the selected color and opens a drop-down
	/// holding a button for each color of the <see cref="Palette"/> (the basic part) and a <see cref="C1HexColorBox"/>
	/// (the advanced part); <see cref="Mode"/> says which parts are shown.
	/// </summary>
	public class C1ColorPicker : ContentControl
	{
		private C1ColorButton _dropDownButton;
		private StackPanel _paletteButtons;
		private C1HexColorBox _hexBox;
		private Popup _dropDown;

		/// <summary>
		/// Initializes a new instance of the <see cref="C1ColorPicker"/> class.
		/// </summary>
		public C1ColorPicker()
		{
			_dropDownButton = new C1ColorButton { Name = "DropDownButton", Width = 24, Height = 16 };
			_dropDownButton.Click += (s, e) => IsDropDownOpen = !IsDropDownOpen;
			_paletteButtons = new StackPanel { Name = "PaletteButtons", Orientation = Orientation.Horizontal };
			_hexBox = new C1HexColorBox { Name = "HexBox" };
			_hexBox.ColorChanged += (s, e) => SelectedColor = e.NewValue;
			_dropDown = new Popup
			{
				Name = "DropDown",
				Child = new Border
				{
					Background = new SolidColorBrush(Colors.White),
					Child = new StackPanel { Children = { _paletteButtons, _hexBox } }
				}
			};
			Content = new StackPanel { Children = { _dropDownButton, _dropDown } };
			OnPaletteChanged();
			OnModeChanged();
			OnSelectedColorChanged();
		}

		#region SelectedColor

		/// <summary>
		/// Gets or sets the selected color.
		/// </summary>
		public Color SelectedColor
		{
			get { return (Color)GetValue(SelectedColorProperty); }
			set { SetValue(SelectedColorProperty, value); }
		}

		/// <summary>
		/// Identifies the SelectedColor dependency property.
		/// </summary>
		public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
			"SelectedColor", typeof(Color), typeof(C1ColorPicker), new PropertyMetadata(Colors.Black, OnSelectedColorPropertyChanged));

		/// <summary>
		/// Occurs when the selected color changes.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs<Color>> SelectedColorChanged;

		private static void OnSelectedColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var picker = (C1ColorPicker)d;
			picker.OnSelectedColorChanged();
			if (picker.SelectedColorChanged != null)
			{
				picker.SelectedColorChanged(picker, new PropertyChangedEventArgs<Color> { OldValue = (Color)e.OldValue, NewValue = (Color)e.NewValue });
			}
		}

		private void OnSelectedColorChanged()
		{
			_dropDownButton.Color = SelectedColor;
			_dropDownButton.Background = new SolidColorBrush(SelectedColor);
			_hexBox.Color = SelectedColor;
			foreach (C1ColorButton button in _paletteButtons.Children)
			{
				button.IsSelected = button.Color == SelectedColor;
			}
		}

		#endregion

		#region Palette

		/// <summary>
		/// Gets or sets the colors offered in the drop-down; null offers the Office theme.
		/// </summary>
		public ColorPalette Palette
		{
			get { return (ColorPalette)GetValue(PaletteProperty); }
			set { SetValue(PaletteProperty, value); }
		}

		/// <summary>
		/// Identifies the Palette dependency property.
		/// </summary>
		public static readonly DependencyProperty PaletteProperty = DependencyProperty.Register(
			"Palette", typeof(ColorPalette), typeof(C1ColorPicker), new PropertyMetadata((d, e) => ((C1ColorPicker)d).OnPaletteChanged()));

		private void OnPaletteChanged()
		{
			_paletteButtons.Children.Clear();
			foreach (ColorPaletteEntry entry in Palette ?? ColorPalette.GetColorPalette(Office2007ColorTheme.Office))
			{
				var button = new C1ColorButton { Color = entry.Color, Background = new SolidColorBrush(entry.Color), Width = 16, Height = 16, IsSelected = entry.Color == SelectedColor };
				button.Click += (s, e) =>
				{
					SelectedColor = button.Color;
					IsDropDownOpen = false;
				};
				_paletteButtons.Children.Add(button);
			}
		}

		#endregion

		#region Mode

		/// <summary>
		/// Gets or sets which parts the drop-down shows: the palette (Basic), the hex box (Advanced) or both.
		/// </summary>
		public C1ColorPickerMode Mode
		{
			get { return (C1ColorPickerMode)GetValue(ModeProperty); }
			set { SetValue(ModeProperty, value); }
		}

		/// <summary>
		/// Identifies the Mode dependency property.
		/// </summary>
		public static readonly DependencyProperty ModeProperty = DependencyProperty.Register(
			"Mode", typeof(C1ColorPickerMode), typeof(C1ColorPicker), new PropertyMetadata(C1ColorPickerMode.Both, (d, e) => ((C1ColorPicker)d).OnModeChanged()));

		private void OnModeChanged()
		{
			_paletteButtons.Visibility = Mode != C1ColorPickerMode.Advanced ? Visibility.Visible : Visibility.Collapsed;
			_hexBox.Visibility = Mode != C1ColorPickerMode.Basic ? Visibility.Visible : Visibility.Collapsed;
		}

		#endregion

		#region IsDropDownOpen

		/// <summary>
		/// Gets or sets whether the drop-down is open.
		/// </summary>
		public bool IsDropDownOpen
		{
			get { return (bool)GetValue(IsDropDownOpenProperty); }
			set { SetValue(IsDropDownOpenProperty, value); }
		}

		/// <summary>
		/// Identifies the IsDropDownOpen dependency property.
		/// </summary>
		public static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.Register(
			"IsDropDownOpen", typeof(bool), typeof(C1ColorPicker), new PropertyMetadata(false, (d, e) => ((C1ColorPicker)d)._dropDown.IsOpen = (bool)e.NewValue));

		#endregion
	}
}
