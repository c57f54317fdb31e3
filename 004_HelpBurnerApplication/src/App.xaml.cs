/*
 * Sets up the application and picks its first screen. Startup loads the spell checker dictionaries
 * and, when running out of browser, starts an update check whose result can slide in a
 * notification on the main page. The root visual depends on install state. In browser, an
 * installed app shows Installed, and an uninstalled one records the screen size and shows
 * Installer. Out of browser, it shows MainPage, then prepares the HelpBurner folders in My
 * Documents and unpacks the bundled HTML templates there. On exit it saves the user dictionary
 * and, out of browser, the window size.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Json;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Resources;
using C1.C1Zip;
using C1.Silverlight.RichTextBox;
using C1.Silverlight.SpellChecker;
using HelpBurnerApplication.Publishing;
using HelpBurnerApplication.UserControls;

namespace HelpBurnerApplication {
	public partial class App : Application {
		Activity progressIndicator;
		public Library2Control LibraryControl;
		public EditTopicControl editTopic;
		public C1SpellChecker spell;

		public App() {
			InitializeComponent();
		}

		/// <summary>
		/// Any failure while loading the dictionaries is swallowed. If the constructor itself
		/// throws, spell stays null, and the save in Application_Exit then throws inside that
		/// method's own catch.
		/// </summary>
		private void Application_Startup( object sender, StartupEventArgs e ) {
			try {
				spell = new C1SpellChecker();
				Uri uri = new Uri( "C1Spell_en-US.dct", UriKind.Relative );
				StreamResourceInfo sri = Application.GetResourceStream( uri );
				spell.MainDictionary.Load( sri.Stream );
				spell.UserDictionary.LoadFromIsolatedStorage("Custom.dct");
			} catch {}

			// The update check runs in the background. Its completion handler fires after
			// InitializeRootVisual has already set the root visual.
			if( Application.Current.IsRunningOutOfBrowser ) {
				CheckAndDownloadUpdateCompleted += new CheckAndDownloadUpdateCompletedEventHandler( App_CheckAndDownloadUpdateCompleted );
				CheckAndDownloadUpdateAsync();
			}
			// Load the main control here
			InitializeRootVisual();

		}

		/// <summary>
		/// The notification is shown only when the root visual is a MainPage; the as-cast yields
		/// null for Installed or Installer.
		/// </summary>
		void App_CheckAndDownloadUpdateCompleted( object sender, CheckAndDownloadUpdateCompletedEventArgs e ) {
			if( e.UpdateAvailable ) {
				MainPage page = ( RootVisual as MainPage );
				if( page != null ) {
					page.NotificationPanel.Visibility = Visibility.Visible;
					page.SlideInNotification.Begin();
				}
			}
		}

		/// <summary>
		/// The checks run in order: installed but opened in the browser, then any other in-browser
		/// run, and only an out-of-browser run reaches MainPage.
		/// </summary>
		protected virtual void InitializeRootVisual() {
			if( Application.Current.InstallState == InstallState.Installed && ! Application.Current.IsRunningOutOfBrowser ) {
				RootVisual = new Installed();
				return;
			}
			if( !Application.Current.IsRunningOutOfBrowser ) {
				if( IsolatedStorageSettings.ApplicationSettings != null ) {
					try {
						// The sizes are read from the host page through JavaScript and stored as
						// strings. A failed Eval or Save is ignored, and the Installer still
						// loads.
						IsolatedStorageSettings.ApplicationSettings["screen-width"] = HtmlPage.Window.Eval( "screen.width" ).ToString();
						IsolatedStorageSettings.ApplicationSettings["screen-height"] = HtmlPage.Window.Eval( "screen.height" ).ToString();
						IsolatedStorageSettings.ApplicationSettings.Save();
					} catch { }
				}
				RootVisual = new Installer();
				return;
			}

			RootVisual = new MainPage();
			PerformInstallationTasks();
		}

		void PerformInstallationTasks() {
			if( !Application.Current.IsRunningOutOfBrowser ) return;
			var myDocumentsPath = Environment.GetFolderPath( Environment.SpecialFolder.MyDocuments );
			var helpBurnerFolder = Path.Combine(myDocumentsPath, "HelpBurner" );
			var storageFolder = Path.Combine( helpBurnerFolder, "Topics" );
			System.IO.Directory.CreateDirectory( helpBurnerFolder );
			System.IO.Directory.CreateDirectory( storageFolder );
			// copy templates folder	
			string shared = Path.Combine( helpBurnerFolder, "Templates" );
			System.IO.Directory.CreateDirectory( shared );
			try {
				string file = Path.Combine( shared, "HTML.zip" );
				var sri = Application.GetResourceStream( new Uri( "HTML.zip", UriKind.Relative ) );
				// The template zip is rewritten only when it is missing or its length differs from
				// the embedded resource. A file of equal length counts as current and is not
				// re-extracted.
				if( !File.Exists( file ) || IOExtensions.FileSize( file ) != sri.Stream.Length ) {
					Storage.CopyStream( sri.Stream, new FileStream( file, FileMode.Create ) );
					var f = new C1ZipFile();
					f.Open( file );
					foreach( C1ZipEntry entry in f.Entries ) {
						try {
							// Directory entries are skipped, and parent folders are created as
							// each file needs them. A failing entry is skipped while the rest
							// still extract.
							if( !( entry.Attributes.HasFlag( FileAttributes.Directory ) ) ) {
								var dest = Path.Combine( shared, entry.FileName );
								if( !Directory.Exists( Path.GetDirectoryName( dest ) ) ) Directory.CreateDirectory( Path.GetDirectoryName( dest ) );
								entry.Extract( dest );
							}
						} catch { }
					}
				}
			} catch { }
		}

		/// <summary>
		/// With a debugger attached the exception is left unhandled, so the debugger breaks on it
		/// instead of opening an ErrorWindow.
		/// </summary>
		private void Application_UnhandledException( object sender, ApplicationUnhandledExceptionEventArgs e ) {
			if( !Debugger.IsAttached ) {
				e.Handled = true;
				ErrorWindow.CreateNew( e.ExceptionObject );
			}
		}

		/// <summary>
		/// Window size is stored only out of browser, and every failure here is ignored.
		/// </summary>
		private void Application_Exit( object sender, EventArgs e ) {
			try {
				spell.UserDictionary.SaveToIsolatedStorage( "Custom.dct" );
				if( Application.Current.IsRunningOutOfBrowser ) {
					if( IsolatedStorageSettings.ApplicationSettings != null ) {
						IsolatedStorageSettings.ApplicationSettings["window-width"] = Application.Current.MainWindow.Width;
						IsolatedStorageSettings.ApplicationSettings["window-height"] = Application.Current.MainWindow.Height;
						IsolatedStorageSettings.ApplicationSettings.Save();
					}
				}
			} catch { } // nothing we can do
		}
	}
}
