using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace HelpBurnerApplication.UserControls 
{
	public partial class CreateTopicControl : UserControl 
	{
		public event EventHandler Cancel;
		public event EventHandler Create;

		public CreateTopicControl() 
		{
			this.InitializeComponent();
		} // end of Constructor

		public void Clear()
		{
			TitleBox.Text = "";
			// Refocus so the next title can be typed at once; focus fails while the control is
			// hidden.
			TitleBox.Focus();
		} // end of Clear

		/// <summary>
		/// Acts on key release; any other key only edits the title.
		/// </summary>
		private void TitleBox_KeyUp(object sender, KeyEventArgs e)
		{
			if(e.Key == Key.Enter)
			{
				if(Create != null)
				{
					// Events pass null args, so handlers must not read e. An empty title still
					// raises Create.
					Create(this, null);
				} // end if
			} // end if
			else if(e.Key == Key.Escape)
			{
				if(Cancel != null)
				{
					Cancel(this, null);
				} // end if
			} // end if
		} // end of TitleBox_KeyUp

		private void CancelButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if(Cancel != null)
			{
				Cancel(this, null);
			} // end if
		} // end of CancelButton_MouseLeftButtonUp

		private void CreateButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if(Create != null)
			{
				Create(this, null);
			} // end if
		} // end of CreateButton_MouseLeftButtonUp
	} // end of Class: CreateTopicControl
} // end of Namespace: HelpBurnerApplication.UserControls
