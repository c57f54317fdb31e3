using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;

namespace C1.Silverlight.Extended
{
	/// <summary>
	/// Displays the hex (hexadecimal) value of a background color in a textbox.
	/// </summary>	
	public class C1HexColorBox : TextBox
	{

		/// <summary>
		/// Identifies the Color dependency property.
		/// </summary>
		/// <value>The Color DependencyProperty</value>
		public static readonly DependencyProperty ColorProperty =
			DependencyProperty.Register("Color", typeof(System.Windows.Media.Color), typeof(C1HexColorBox),
				new PropertyMetadata(new PropertyChangedCallback(OnColorPropertyChanged)));

		/// <summary>
		/// Identifies the ShowAlphaChannel dependency property.
		/// </summary>
		/// <value>The ShowAlphaChannel DependencyProperty</value>
		public static readonly DependencyProperty ShowAlphaChannelProperty =
			DependencyProperty.Register("ShowAlphaChannel", typeof(bool), typeof(C1HexColorBox),
				new PropertyMetadata(true, new PropertyChangedCallback(OnShowAlphaChannelPropertyChanged)));

		/// <summary>
		/// Identifies the ShowSharpPrefix dependency property.
		/// </summary>
		/// <value>The ShowSharpPrefix DependencyProperty</value>
		public static readonly DependencyProperty ShowSharpPrefixProperty =
			DependencyProperty.Register("ShowSharpPrefix", typeof(bool), typeof(C1HexColorBox),
				new PropertyMetadata(false, new PropertyChangedCallback(OnShowSharpPrefixPropertyChanged)));

        /// <summary>
        /// Gets or sets the Color of the HexColorBox.
        /// </summary>
        /// <value>The Color.</value>
		public System.Windows.Media.Color Color
		{
			get { return (System.Windows.Media.Color)GetValue(ColorProperty); }
			set { SetValue(ColorProperty, value); }
		}

        private EventHandler<PropertyChangedEventArgs<System.Windows.Media.Color>> _colorChanged;
		private bool _throwColorChanged = true;

		/// <summary>
		/// Occurs when the selected Color property changes.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs<System.Windows.Media.Color>> ColorChanged
		{
			// Synchronized accessors lock the instance while the delegate list is combined or
			// removed, so concurrent subscribers do not overwrite each other.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { _colorChanged = (EventHandler<PropertyChangedEventArgs<System.Windows.Media.Color>>)Delegate.Combine(_colorChanged, value); }

			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { _colorChanged = (EventHandler<PropertyChangedEventArgs<System.Windows.Media.Color>>)Delegate.Remove(_colorChanged, value); }
		}

		[SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
		private static void OnColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			C1HexColorBox ctl = d as C1HexColorBox;
			System.Windows.Media.Color oldColor = (System.Windows.Media.Color)e.OldValue;

			ctl.OnColorChanged(oldColor);

			// While _throwColorChanged is false, the public event is suppressed, but the text is
			// still updated by OnColorChanged.
			if (ctl._colorChanged != null && ctl._throwColorChanged)
			{
				ctl._colorChanged(ctl, new PropertyChangedEventArgs<System.Windows.Media.Color>
				{
					OldValue = (System.Windows.Media.Color)e.OldValue,
					NewValue = (System.Windows.Media.Color)e.NewValue
				});
			}
		}

        /// <summary>
        /// Gets or sets if the alpha channel should be shown for the HexColorBox.
        /// </summary>
        /// <value>if the alpha channel should be shown for the HexColorBox.</value>
		public bool ShowAlphaChannel
		{
			get { return (bool)GetValue(ShowAlphaChannelProperty); }
			set { SetValue(ShowAlphaChannelProperty, value); }
		}

		[SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
		private static void OnShowAlphaChannelPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			C1HexColorBox ctl = d as C1HexColorBox;
			bool oldValue = (bool)e.OldValue;

			ctl.OnShowAlphaChannelChanged(oldValue);
		}

        /// <summary>
        /// Gets or sets if the # prefix should be shown for the HexColorBox.
        /// </summary>
        /// <value>if the # prefix should be shown for the HexColorBox.</value>
		public bool ShowSharpPrefix
		{
			get { return (bool)GetValue(ShowSharpPrefixProperty); }
			set { SetValue(ShowSharpPrefixProperty, value); }
		}

		[SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
		private static void OnShowSharpPrefixPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			C1HexColorBox ctl = d as C1HexColorBox;
			bool oldValue = (bool)e.OldValue;

			ctl.OnShowSharpPrefixChanged(oldValue);
		}

		private byte _alpha = 0xFF;

		/// <summary>
		/// Initializes a new instance of the <see cref="C1HexColorBox"/> class.
		/// </summary>
		public C1HexColorBox()
		{
			// The default style is looked up by the TextBox type, so the control takes the plain
			// TextBox look.
			DefaultStyleKey = typeof(TextBox);
		}

		/// <summary>
		/// When overridden in a derived class, is invoked whenever application code or internal processes
		/// (such as a rebuilding layout pass) call ApplyTemplate.
		/// In simplest terms, this means the method is called just before a UI element displays in an application.
		/// For more information, see <see cref="OnApplyTemplate"/>
		/// </summary>
		public override void OnApplyTemplate()
		{
			string exceptionDetail = string.Empty;

			base.OnApplyTemplate();

			if (!string.IsNullOrEmpty(exceptionDetail))
			{
				if (!DesignerProperties.GetIsInDesignMode(this))
					throw new InvalidOperationException(
					   string.Format(CultureInfo.InvariantCulture, "Template cannot be applied to {0}.\nDetails: {1}", GetType().Name, exceptionDetail));
				else
				{
					// do a nothing here so the designer doesn't crash
				}
			}
			else
			{
				OnAfterApplyTemplate();
			}
		}

		private void OnAfterApplyTemplate()
		{
			UpdateText();
			// These handlers are attached on every template application without being removed, so
			// applying the template again adds them a second time.
			TextChanged += new TextChangedEventHandler(C1HexColorBox_TextChanged);
			LostFocus += new RoutedEventHandler(C1HexColorBox_LostFocus);
		}

		private void OnColorChanged(System.Windows.Media.Color oldValue)
		{
			// Caches the alpha so that a six-digit entry made while alpha is hidden keeps the
			// current transparency instead of becoming opaque.
			_alpha = Color.A;
			UpdateText();
		}

		private void OnShowAlphaChannelChanged(bool oldValue)
		{
			UpdateText();
		}

		private void OnShowSharpPrefixChanged(bool oldValue)
		{
			UpdateText();
		}

		private void C1HexColorBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Trimming and upper-casing let lower-case hex digits pass the A to F filter below.
			string newText = Text.Trim().ToUpper();

			// filter
			string filteredText = "";
			bool allowSharpPrefix = true;
			foreach (char ch in newText.ToCharArray())
			{
				if (((ch >= '0') && (ch <= '9'))
					|| ((ch >= 'A') && (ch <= 'F'))
					|| ((ch == '#') && ShowSharpPrefix && allowSharpPrefix))
				{
					filteredText += ch;
					// This clears after any accepted character, so a sharp sign is kept only in
					// first position; "1#2" filters to "12".
					allowSharpPrefix = false;
				}
			}
			if (ShowSharpPrefix && !filteredText.StartsWith("#"))
			{
				filteredText = "#" + filteredText;
			}
			// Four bytes with alpha or three without, plus one for the prefix. For example, the
			// prefix with alpha gives 9, and no prefix without alpha gives 6.
			int maxLen = (ShowSharpPrefix ? 1 : 0) + (ShowAlphaChannel ? 8 : 6);
			if (filteredText.Length > maxLen)
			{
				filteredText = filteredText.Substring(0, maxLen);
			}

			// Writing Text raises TextChanged again. The second pass finds the text already
			// filtered and falls through to the length check, so a rewrite and a color update
			// never happen in the same pass.
			if (Text != filteredText)
			{
				int selectionStart = SelectionStart;
				Text = filteredText;
				// Keeps the caret after the sharp sign and within the limit. For example, with the
				// prefix shown and alpha on, a caret at 12 becomes 9 and a caret at 0 becomes 1.
				SelectionStart = Math.Max(ShowSharpPrefix ? 1 : 0, Math.Min(maxLen, selectionStart));
			}
			else if (Text.Length == maxLen)
			{
				// Only a text of full length becomes a color. The alpha passed in is the one from
				// the last Color change; whether WebColor uses it when the text carries its own
				// alpha is not shown here.
				Color = WebColor.ToColor(Text, this._alpha);
			}
		}

		private void UpdateText()
		{
			Text = FormatColor(Color, ShowSharpPrefix, ShowAlphaChannel);
		}

		private void C1HexColorBox_LostFocus(object sender, RoutedEventArgs e)
		{
			// On losing focus, a partial or rejected entry is discarded and the text is rebuilt
			// from the current Color.
			UpdateText();
		}

		private static string FormatColor(System.Windows.Media.Color color, bool showSharpPrefix, bool showAlphaChannel)
		{
			// Colors are written as AARRGGBB or RRGGBB in upper-case hex. For example, opaque red
			// with the prefix and alpha gives "#FFFF0000".
			return (showSharpPrefix ? "#" : "")
				+ (showAlphaChannel ? string.Format("{0:X2}", color.A) : "")
				+ string.Format("{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
		}
	}
}
