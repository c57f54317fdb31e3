/*
 * Keeps the user's settings (name, company, email, output folder, default image size and logo
 * path) in IsolatedStorageSettings. Load reads each value into a field, substituting a default
 * when a value is missing or unreadable. It then raises one notice for all properties. Property
 * setters change only the fields; nothing is stored until Save writes all six values and persists
 * them. The logo is kept as a PNG file, and only its path is stored as a setting.
 */
using System;
using System.IO.IsolatedStorage;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ImageTools;

namespace HelpBurnerApplication.ViewModel
{
    public class SettingsViewModel : INotifyPropertyChanged
    {
        #region Fields (6) 

        /// <summary>
        /// Each key constant also equals its property's name, so the setters pass it as the
        /// PropertyChanged name too.
        /// </summary>
        private const string YOURNAME = "YourName";
        private string _YourName = "";
        private string _CompanyName;
        private const string COMPANYNAME = "CompanyName";
        private const string EMAIL = "Email";
        private string _Email = "";
        private const string LOCATION = "HelpBurnerLocation";
        private string _Location = "";
        private const string IMAGESIZE = "DefaultImageSize";
        /// <summary>
        /// 320 is the one fallback size, used here, in Load and in the DefaultImageSize getter.
        /// </summary>
        private int? _ImageSize = 320;
        private const string LOGOSOURCE = "LogoSource";
        private string _LogoSource = "";

        #endregion Fields 

        #region Methods (6) 

        // Public Methods (5) 

        public void Load()
        {
            // The indexer throws when a key was never stored, so each setting has its own try
            // block and falls back to empty (or 320) without stopping the others.
            try { _YourName = IsolatedStorageSettings.ApplicationSettings[YOURNAME] != null ? IsolatedStorageSettings.ApplicationSettings[YOURNAME] as string : string.Empty; }
            catch { _YourName = ""; }

            try { _CompanyName = IsolatedStorageSettings.ApplicationSettings[COMPANYNAME] != null ? IsolatedStorageSettings.ApplicationSettings[COMPANYNAME] as string : string.Empty; }
            catch { _CompanyName = ""; }

            try { _Email = IsolatedStorageSettings.ApplicationSettings[EMAIL] != null ? IsolatedStorageSettings.ApplicationSettings[EMAIL] as string : string.Empty; }
            catch { _Email = ""; }

            try { _Location = IsolatedStorageSettings.ApplicationSettings[LOCATION] != null ? IsolatedStorageSettings.ApplicationSettings[LOCATION] as string : string.Empty; }
            catch { _Location = ""; }

            // A stored value of another type gives null through as int?, and the getter then reads
            // that null as 320.
            try { _ImageSize = IsolatedStorageSettings.ApplicationSettings[IMAGESIZE] != null ? IsolatedStorageSettings.ApplicationSettings[IMAGESIZE] as int? : 320; }
            catch { _ImageSize = 320; }

            try { _LogoSource = IsolatedStorageSettings.ApplicationSettings[LOGOSOURCE] != null ? IsolatedStorageSettings.ApplicationSettings[LOGOSOURCE] as string : string.Empty; }
            catch { _LogoSource = ""; }

            // the fields were set directly, so an open view is told that every setting changed
            RaisePropertyChanged(string.Empty);
        }

        public void Save()
        {
            // Any exception is caught here, so Save itself never throws, even if some values were
            // written and persisting failed.
            try
            {
                IsolatedStorageSettings.ApplicationSettings[YOURNAME] = _YourName;
                IsolatedStorageSettings.ApplicationSettings[COMPANYNAME] = _CompanyName;
                IsolatedStorageSettings.ApplicationSettings[EMAIL] = _Email;
                IsolatedStorageSettings.ApplicationSettings[LOCATION] = _Location;
                IsolatedStorageSettings.ApplicationSettings[IMAGESIZE] = _ImageSize;
                IsolatedStorageSettings.ApplicationSettings[LOGOSOURCE] = _LogoSource;
                IsolatedStorageSettings.ApplicationSettings.Save();
            }
            catch { }
        }
        // Private Methods (1) 

        private void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public string YourName
        {
            get { return _YourName; }
            set
            {
                if (_YourName != value)
                {
                    _YourName = value;
                    RaisePropertyChanged(YOURNAME);
                }
            }
        }

        public string CompanyName
        {
            get { return _CompanyName; }
            set
            {
                if (_CompanyName != value)
                {
                    _CompanyName = value;
                    RaisePropertyChanged(COMPANYNAME);
                }
            }
        }

        public string Email
        {
            get { return _Email; }
            set
            {
                if (_Email != value)
                {
                    _Email = value;
                    RaisePropertyChanged(EMAIL);
                }
            }
        }

        /// <summary>
        /// With no stored path, the getter builds MyDocuments\HelpBurner and keeps it in the field,
        /// so a following Save stores that default; the property has no setter.
        /// </summary>
        public string HelpBurnerLocation
        {
            get 
            {
                if (_Location == null || _Location == string.Empty)
                {
                    string mydocs = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                    string help = System.IO.Path.Combine(mydocs, "HelpBurner");

                    _Location = help;
                }
                
                return _Location; 
            }
        }

        /// <summary>
        /// The getter has its own fallback: null, 0 or below, and above 1000 read back as 320.
        /// So a stored 1000 reads as 1000, while 60 reads as 60.
        /// </summary>
        [Range(50, 1000, ErrorMessage = "Must be a number between 50 and 1000")]
        public int DefaultImageSize
        {
            get 
            {
                if (_ImageSize == null || _ImageSize.Value <= 0 || _ImageSize.Value > 1000)
                    return 320;

                return _ImageSize.Value; 
            }
            // Stores any value as given. For example, setting 1500 keeps and saves 1500, but the
            // getter returns 320; no change notice is raised.
            set { _ImageSize = value; }
        }

        /// <summary>
        /// Encodes the image as PNG through ImageTools into yourlogo.png under My Documents,
        /// replacing any file of that name. On success the field holds that path and listeners are
        /// told LogoSource changed; on failure the path is cleared. A null image changes nothing.
        /// </summary>
        public void SetLogoSource(System.Windows.Media.Imaging.BitmapImage image)
        {
            if (image == null)
                return;

            try
            {
                string mydocs = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                string file = System.IO.Path.Combine(mydocs, "yourlogo.png");

                using (System.IO.FileStream stream = new System.IO.FileStream(file, System.IO.FileMode.Create))
                if (stream != null)
                {
                    ImageTools.IO.Png.PngEncoder encoder = new ImageTools.IO.Png.PngEncoder();

                    // Wrapping the image in a WriteableBitmap gives ToImage the pixels, which it
                    // turns into the ImageTools Image type the encoder takes.
                    System.Windows.Media.Imaging.WriteableBitmap bmp = new System.Windows.Media.Imaging.WriteableBitmap(image);
                    ImageTools.Image t = bmp.ToImage();

                    encoder.Encode(t, stream);

                    stream.Close();

                    _LogoSource = file;
                    RaisePropertyChanged(LOGOSOURCE);
                    
                }
            }
            catch { _LogoSource = ""; }
        }

        /// <summary>
        /// Each read opens the file and builds a new BitmapImage. Null is returned when no path is
        /// set, when the file does not exist or when loading fails.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage LogoSource
        {
            get
            {
                try
                {
                    if (_LogoSource != null && System.IO.File.Exists(_LogoSource) == true)
                    {
                        using (System.IO.Stream stream = new System.IO.FileStream(_LogoSource, System.IO.FileMode.Open))
                        {
                            System.Windows.Media.Imaging.BitmapImage image = new System.Windows.Media.Imaging.BitmapImage();
                            image.SetSource(stream);
                            return image;
                        }
                    }
                }
                catch { }

                return null;
            }
        }
        #endregion Methods 

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

    }
}
