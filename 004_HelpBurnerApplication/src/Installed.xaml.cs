using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace HelpBurnerApplication 
{
	public partial class Installed : UserControl 
	{
		//**********************************************************************
		public Installed() 
		{
			// Builds LayoutRoot from Installed.xaml; it must run before any named element is used.
			this.InitializeComponent();
		} // end of Constructor
	} // end of Class: Installed
} // end of Namespace: HelpBurnerApplication
