using System;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.IO;
using System.Xml.Linq;
using System.Windows.Graphics;
using System.Runtime.InteropServices.Automation;
using System.Windows.Automation;
using HelpBurnerApplication.UserControls.Annotations;
using Liquid;
using C1.Silverlight;
using ImageTools;


namespace HelpBurnerApplication.UserControls {
    public partial class ImageEditorControl : UserControl {
        public BaseElementHelper element;
        bool _selected;

        string xmlnsString = "http://schemas.microsoft.com/client/2007";

        public ImageEditorControl() {
            Border = 2;
            InitializeComponent();
        }

        public int Border { get; set; }
        public ImageTools.Image img { get; set;}

        Point _resized = new Point(0, 0);
        public Point Resized { get { return _resized; } set { _resized = value; } }
        /// <summary>
        /// ActualWidth and ActualHeight are zero until layout has run, and while the area is
        /// collapsed.
        /// </summary>
        public Point SizeIncludingBorders { get { return new Point(AnnotationOwner.ActualWidth, AnnotationOwner.ActualHeight); } }

        public bool Selected {
            get { return _selected; }
            set {
                if ( _selected != value ) {
                    _selected = value;
                }
            }
        }


        public event EventHandler VisibilityChanged;
        /// <summary>
        /// This hides the base property rather than overriding it. The event is raised only when
        /// the value is set through a reference typed as ImageEditorControl.
        /// </summary>
        public new Visibility Visibility {
            get { return base.Visibility; }
            set {
                base.Visibility = value;
                if ( VisibilityChanged != null )
                    VisibilityChanged(this, null);
            }
        }

        private void Button_Click( object sender, RoutedEventArgs e ) {
            CaptureImage();
        }

        private void ImportButton_Click_1( object sender, RoutedEventArgs e ) {
            ImportImage();
        }

        public void LoadImage(Stream stream, BitmapImage source) {
            if ( stream != null ) {
                // Rewinds the stream so that a stream which has already been read decodes from its
                // start. The source argument is used only when no stream is given.
                stream.Position = 0;
                source = new BitmapImage();
                source.SetSource(stream);
                image.Source = source;
            }

            WriteableBitmap w = new WriteableBitmap(source);
            // img keeps the pixel size that ResizeImage and IsEmpty read.
            img = w.ToImage();


            image.Width = source.PixelWidth;
            image.Height = source.PixelHeight;
            this.ResizeImage((int)image.Width, (int)image.Height);

            NoImageArea.Visibility = Visibility.Collapsed;
            AnnotationOwner.Visibility = Visibility.Visible;
            // The toolbar is collapsed and the property editor closed after each load. The toolbar
            // comes back on the next MouseEnter.
            Toolbar.Visibility = Visibility.Collapsed;
            PropEditor.IsOpen = false;
        }

        public void CaptureImage() {
            // COM automation is available only out of browser with elevated permissions, so
            // capture stops here otherwise.
            if ( !Application.Current.IsRunningOutOfBrowser || !Application.Current.HasElevatedPermissions || !AutomationFactory.IsAvailable ) {
                MessageBox.Show("To capture imaages, first run HelpBurner using the shortcut on your desktop or in your start-menu.");
                return;
            }

            // HOLD CTRL TO CAPTURE WITHOUT MINIMIZING
            ModifierKeys mods = Keyboard.Modifiers;
            // Holding Ctrl keeps the window in its current state while the screen is captured.
            bool hideWindow = ((mods & ModifierKeys.Control) == 0);

            // MINIMIZE WINDOW
            WindowState previousState = Application.Current.MainWindow.WindowState;
            if ( hideWindow ) Application.Current.MainWindow.WindowState = WindowState.Minimized;

            // CALL COMPONENT USING COM AUTOMATION
            try {
                dynamic shell = AutomationFactory.CreateObject("HelpBurner.ScreenCapture");
                dynamic filename = shell.TakeShot();

                // IF THE FILE DOESN'T EXIST
                if ( !File.Exists(filename) ) {

                    // IF IMAGE EXISTS SHOW IMAGE, ELSE SHOW UPLOAD
                    if ( IsEmpty() ) {
                        NoImageArea.Visibility = Visibility.Visible;
                        AnnotationOwner.Visibility = Visibility.Collapsed;
                    }
                    // The window state is restored on this early return and again after the try
                    // block, so every path ends in the state it started in.
                    if ( hideWindow ) Application.Current.MainWindow.WindowState = previousState;
                    return;
                }


                // OTHERWISE LOAD FILE FROM DISK
                FileInfo file = new FileInfo(filename);
                if ( file.Exists ) {
                    using ( Stream f2 = file.OpenRead() )
                        this.LoadImage(f2, null);
                }
            } catch ( Exception ) {
                MessageBox.Show("You need to install the free HelpBurner Screen Capture plug-in from http://www.capture-plugin.example/install/CaptureSetup.msi");

                // IF IMAGE EXISTS SHOW IMAGE, ELSE SHOW UPLOAD
                if ( IsEmpty() ) {
                    NoImageArea.Visibility = Visibility.Visible;
                    AnnotationOwner.Visibility = Visibility.Collapsed;
                }
            } 

            if ( hideWindow ) Application.Current.MainWindow.WindowState = previousState;
        }

        public void ImportImage() {
            try {
                // IMPORT IMAGE FROM FILE
                
                OpenFileDialog openFile = new OpenFileDialog();
                openFile.Filter = "Image files (*.png;*.jpg;*.jpeg)|*.png;*.jpg;*.jpeg";
                openFile.Multiselect = false;

                if ( openFile.ShowDialog() == true ) {
                    using ( Stream f = openFile.File.OpenRead() )
                        this.LoadImage(f, null);
                }
            } catch {
                // IF IMAGE EXISTS SHOW IMAGE, ELSE SHOW UPLOAD
                if ( IsEmpty() ) {
                    NoImageArea.Visibility = Visibility.Visible;
                    AnnotationOwner.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Load the image from isolated storage.
        /// </summary>
        /// <param name="path"></param>
        public void LoadImageFromIsolatedStorage( string path ) {
            Stream istream = Storage.GetIsolatedStream(path, FileMode.Open);

            // IF IMAGE IS FOUND
            if ( istream != null ) {
                using ( istream )
                    this.LoadImage(istream, null);
                return;
            }

            // IF IMAGE EXISTS SHOW IMAGE, ELSE SHOW UPLOAD
            NoImageArea.Visibility = Visibility.Visible;
            AnnotationOwner.Visibility = Visibility.Collapsed;
        }

        public bool IsEmpty() {
            // img is null until the first load. A width of zero also counts as empty.
            return  img == null || (img.Width <= 0);
        }

        public bool IsVisible() {
            return AnnotationOwner.Visibility == Visibility.Visible;
        }

        string _imagePath;
        public string ImagePath { get { return _imagePath; } set { if ( _imagePath != value ) _imagePath = value; } }


        string _exportImagePath;
        public string ExportImagePath { get { return _exportImagePath; } set { if ( _exportImagePath != value ) _exportImagePath = value; } }

        public XElement GetAnnotationXML() {
            XElement xannotations = new XElement("Annotations");

            // While the editor area is hidden, an empty Annotations element is returned rather
            // than null.
            if ( !IsVisible() ) return xannotations;

            foreach ( var c in AnnotationCanvas.Children ) {
                // Only visible annotation children are written. Collapsed ones are left out of the
                // saved XML.
                if ( c is IAnnotation && c.Visibility == Visibility.Visible )
                    xannotations.Add((c as IAnnotation).GetXAML());
            }

            return xannotations;
        }

        public void SetAnnotationXML( XElement xannotations ) {
            if ( xannotations == null ) return;

            // Descendants matches Annotation elements at any depth. Type is compared in lower
            // case, so "Step" and "STEP" both match. Unknown types are skipped. An entry that
            // throws, such as one with no Type attribute, is dropped without stopping the rest.
            foreach ( XElement annotation in xannotations.Descendants("Annotation") ) {
                try {
                    // CREATE A NEW VISUAL FROM XAML
                    string type = annotation.Attribute("Type").Value.ToLower();

                    // HANDLE STEP
                    if ( type == "step" ) {
                        StepAnnotation a = new StepAnnotation();
                        a.SetXAML(annotation);
                        // Each loaded step advances the counter, so new steps continue the
                        // numbering. For example, with the counter at 1, three loaded steps make
                        // the next placed step number 4.
                        this.stepCount++;
                        SetupAnnotation(a);
                        // HANDLE PARAGRAPH
                    } else if ( type == "text" ) {
                        ParagraphAnnotation p = new ParagraphAnnotation();
                        p.SetXAML(annotation);
                        SetupAnnotation(p);
                    }
                } catch { }
            }
        }

        public XElement ConvertPathToXaml(InkPresenter drawObject) {
            return null;
        }

        private StrokeCollection CreateWPFStrokeCollectionfromXAML( XElement xmlElem ) {
            return null;
        }


        void SetupAnnotation( FrameworkElement annotation ) {
            if ( annotation == null ) return;

            // add change handlers for moving
            annotation.MouseLeftButtonDown += new MouseButtonEventHandler(Shape_MouseLeftButtonDown);
            annotation.MouseMove += new MouseEventHandler(Shape_MouseMove);
            annotation.MouseLeftButtonUp += new MouseButtonEventHandler(Shape_MouseLeftButtonUp);

            annotation.MouseLeftButtonDown += ( s, ee ) => {
                this.ActivatePropertyEditor((FrameworkElement)s);
            };

            annotation.GotFocus += ( s, ee ) => {
                this.ActivatePropertyEditor((FrameworkElement)s);
            };

            annotation.LostFocus += new RoutedEventHandler(annotation_LostFocus);

            // add to the annotation canvas
            AnnotationCanvas.Children.Add(annotation);
        }

        private void AnnotationCanvas_MouseLeftButtonUp( object sender, MouseButtonEventArgs e ) {
            // DON'T HANDLE PATH ANNOTATIONS HERE
            if ( currentAnnotation == ImageAnnotation.AnnotationPath )
                return;

            // The counter rises before the switch, so a new annotation starts above every earlier
            // one. It also rises when nothing is created.
            zIndex++;

            // HIDE POPUP IF THE USER IS HIDDING
            if ( currentAnnotation == ImageAnnotation.AnnotationNone )
                HidePopups();

            switch ( currentAnnotation ) {
                case ImageAnnotation.AnnotationSteps:
                    StepAnnotation step = new StepAnnotation();
                    // Positions are taken relative to the image. The canvas shares its grid cell
                    // with the image, so these are the canvas coordinates of the click.
                    step.SetValue(Canvas.LeftProperty, e.GetPosition(image).X);
                    step.SetValue(Canvas.TopProperty, e.GetPosition(image).Y);
                    step.SetValue(Canvas.ZIndexProperty, zIndex);
                    step.color = AnotToolbar.BackPicker.SelectedColor;
                    step.count = this.stepCount;

                    this.stepCount++;
                    this.SetupAnnotation(step);
                    this.ActivatePropertyEditor(step);
                    // Handled keeps the page's root from closing the property editor just opened.
                    e.Handled = true;
                    break;
                case ImageAnnotation.AnnotationText:
                    ParagraphAnnotation text = new ParagraphAnnotation();
                    text.SetValue(Canvas.LeftProperty, e.GetPosition(image).X);
                    text.SetValue(Canvas.TopProperty, e.GetPosition(image).Y);
                    text.SetValue(Canvas.ZIndexProperty, zIndex);
                    text.color = new SolidColorBrush().FromString("#FFFFF38C");
                    text.textcolor = new SolidColorBrush(Colors.Black);
                    this.SetupAnnotation(text);
                    this.ActivatePropertyEditor(text);
                    e.Handled = true;
                    break;
            }
        }

        private void ActivatePropertyEditor( FrameworkElement annotation ) {
            if ( annotation == null ) return;

            AnotToolbar.SetAnnotation(annotation);
            PropEditor.IsOpen = true;
            // The property editor opens to the right of a step, and below a paragraph so it does
            // not cover the text.
            PropEditor.Margin = new Thickness(
                (double)annotation.GetValue(Canvas.LeftProperty) + annotation.ActualWidth,
                (double)annotation.GetValue(Canvas.TopProperty), 0, 0);

            // comments are now at the bottom
            if ( annotation is ParagraphAnnotation ) {
                PropEditor.Margin = new Thickness(
                    (double)annotation.GetValue(Canvas.LeftProperty),
                    (double)annotation.GetValue(Canvas.TopProperty) + annotation.ActualHeight, 0, 0);
            }
        }

        private void annotation_LostFocus( object sender, RoutedEventArgs e ) {
            AnotToolbar.SetAnnotation(null);
            PropEditor.IsOpen = false;
        }

        private void Shape_MouseLeftButtonUp( object sender, MouseButtonEventArgs e ) {
            UIElement obj = sender as UIElement;

            isMouseCaptured = false;
            obj.ReleaseMouseCapture();
            // -1 marks that no drag is in progress.
            mouseY = -1;
            mouseX = -1;

            this.ActivatePropertyEditor(sender as FrameworkElement);
            // Marking the release as handled keeps it from bubbling to AnnotationCanvas, which
            // would otherwise place a new annotation on every click on an existing one.
            e.Handled = true;
        }

        /// <summary>
        /// Deltas are measured in root coordinates and the last position is stored after each step,
        /// so each move adds only the distance since the previous event. For example, a press at
        /// (100, 50) and a move to (110, 55) shift the element 10 right and 5 down.
        /// </summary>
        void Shape_MouseMove( object sender, MouseEventArgs e ) {
            if ( isMouseCaptured ) {
                UIElement sh = sender as UIElement;
                double deltaV = e.GetPosition(null).Y - mouseY;
                double deltaH = e.GetPosition(null).X - mouseX;
                double newTop = deltaV + (double)sh.GetValue(Canvas.TopProperty);
                double newLeft = deltaH + (double)sh.GetValue(Canvas.LeftProperty);
                sh.SetValue(Canvas.TopProperty, newTop);
                sh.SetValue(Canvas.LeftProperty, newLeft);

                mouseY = e.GetPosition(null).Y;
                mouseX = e.GetPosition(null).X;
            }
        }

        void Shape_MouseLeftButtonDown( object sender, MouseButtonEventArgs e ) {
            UIElement obj = sender as UIElement;
            mouseY = (double)e.GetPosition(null).Y;
            mouseX = (double)e.GetPosition(null).X;
            isMouseCaptured = true;
            // Capturing the mouse keeps move events coming to this element when a fast drag leaves
            // its bounds. The release handler gives the capture back.
            obj.CaptureMouse();

            zIndex++;
            // Each press raises the counter and gives the element the new value, so the last
            // annotation touched sits above all others.
            obj.SetValue(Canvas.ZIndexProperty, zIndex);
            e.Handled = true;
        }

        bool isMouseCaptured;
        double mouseX;
        double mouseY;
        ImageAnnotation currentAnnotation;

        int zIndex = 1000;
        int stepCount = 1;

        private void HidePopups() {
            resizePopup.IsOpen = false;
            borderPopup.IsOpen = false;
            annotationPopup.IsOpen = false;
            PropEditor.IsOpen = false;
        }

        private void Button_Click_1( object sender, RoutedEventArgs e ) {
            // Each menu button toggles its own popup and closes the other two, so only one menu is
            // open at a time.
            resizePopup.IsOpen = !resizePopup.IsOpen;
            borderPopup.IsOpen = false;
            annotationPopup.IsOpen = false;
        }

        private void BorderButton_Click( object sender, RoutedEventArgs e ) {
            resizePopup.IsOpen = false;
            annotationPopup.IsOpen = false;
            borderPopup.IsOpen = !borderPopup.IsOpen;
        }

        private void AnnotationButton_Click( object sender, RoutedEventArgs e ) {
            resizePopup.IsOpen = false;
            borderPopup.IsOpen = false;
            annotationPopup.IsOpen = !annotationPopup.IsOpen;
        }

        private void ColorButton_Click( object sender, RoutedEventArgs e ) {
            resizePopup.IsOpen = false;
            borderPopup.IsOpen = false;
            annotationPopup.IsOpen = false;
        }

        /// <summary>
        /// Sizes the image by one axis only: the width for landscape images, the height otherwise,
        /// including square ones. Both are cleared to NaN first so a size set by an earlier call on
        /// the other axis does not linger. Uniform stretch then derives the other side. A zero
        /// argument means the pixel size of img.
        /// </summary>
        public void ResizeImage( int width, int height ) {
            image.Width = double.NaN;
            image.Height = double.NaN;

            if ( img.Width > img.Height ) {
                image.Width = (width == 0 ? img.Width : width);
                // Resized holds the resulting display size. For example, a 1200x800 image at width
                // 600 gives (600, 400); an 800x1200 image at height 450 gives (300, 450). When the
                // view box has a MaxWidth below that width, the width is capped and the height is
                // scaled by the same ratio.
                _resized = new Point(image.Width, (image.Width / img.Width) * img.Height);
                if ( image.Width > ImageViewBox.MaxWidth ) {
                    _resized = new Point(ImageViewBox.MaxWidth, (ImageViewBox.MaxWidth / img.Width) * img.Height);
                }
            } else {
                image.Height = (height == 0 ? img.Height : height);
                _resized = new Point((image.Height / img.Height) * img.Width, image.Height);
                if ( _resized.X > ImageViewBox.MaxWidth ) {
                    _resized = new Point(ImageViewBox.MaxWidth, (ImageViewBox.MaxWidth / img.Width) * img.Height);
                }
            }
        }

        private void resizePopupMenu_ItemSelected( object sender, MenuEventArgs e ) {
            resizePopup.IsOpen = false;
            e.Cancel = true;
            // Each preset passes the same number for width and height, and ResizeImage uses only
            // one of them, so the longer side of the image ends up at 300, 450 or 600.
            switch ( e.Tag.ToString() ) {
                case "small":
                    ResizeImage(300, 300);
                    break;
                case "medium":
                    ResizeImage(450, 450);
                    break;
                case "large":
                    ResizeImage(600, 600);
                    break;
                case "custom":
                    break;
                case "none":
                    ResizeImage(0, 0);
                    break;
            }
        }

        public void SetBorder() {
            // Every style part is reset first so that switching styles leaves nothing behind from
            // the previous one. A value of 0, or one outside 1 to 5, leaves the image without a
            // border.
            ImageDropShadow.Opacity = 0;
            ImageBorder.BorderThickness = new Thickness(0);
            ImageInnerBorder.BorderThickness = new Thickness(0);
            ImageInnerBorder.Margin = new Thickness(0);
            image.Margin = new Thickness(0);

            switch ( Border ) {
                case (1):
                    ImageDropShadow.Opacity = 0.6;
                    ImageDropShadow.Direction = 315;
                    ImageDropShadow.BlurRadius = 5;
                    ImageDropShadow.Color = new SolidColorBrush().FromString("#FF414141").Color;
                    ImageDropShadow.ShadowDepth = 5;
                    image.Margin = new Thickness(0, 0, 8, 8);
                    break;
                case (2):
                    ImageDropShadow.Opacity = 1;
                    ImageDropShadow.Direction = 0;
                    ImageDropShadow.BlurRadius = 20;
                    ImageDropShadow.Color = Colors.LightGray;
                    ImageDropShadow.ShadowDepth = 0;
                    ImageInnerBorder.BorderThickness = new Thickness(1);
                    ImageInnerBorder.Margin = new Thickness(8);
                    break;
                case (3):
                    image.Margin = new Thickness(8);
                    ImageBorder.BorderThickness = new Thickness(1);
                    ImageBorder.BorderBrush = new SolidColorBrush(Colors.LightGray);
                    break;
                case (4):
                    ImageBorder.BorderThickness = new Thickness(1);
                    ImageBorder.BorderBrush = new SolidColorBrush(Colors.Black);
                    break;
                case (5):
                    ImageBorder.BorderThickness = new Thickness(3);
                    ImageBorder.BorderBrush = new SolidColorBrush(Colors.Black);
                    break;

            }
        }

        private void borderPopupMenu_ItemSelected( object sender, MenuEventArgs e ) {
            if ( ImageDropShadow == null ) return;

            // Menu IDs map to the style numbers used by SetBorder. An unknown ID keeps the current
            // number but still reapplies it.
            switch ( e.Tag.ToString() ) {
                case "none":
                    Border = 0;
                    break;
                case "drop":
                    Border = 1;
                    break;
                case "glow":
                    Border = 2;
                    break;
                case "photo":
                    Border = 3;
                    break;
                case "thin":
                    Border = 4;
                    break;
                case "wide":
                    Border = 5;
                    break;
            }

            SetBorder();
            borderPopup.IsOpen = false;
            e.Cancel = true;
        }

        private enum ImageAnnotation { AnnotationNone, AnnotationSteps, AnnotationText, AnnotationRectangle, AnnotationEllipse, AnnotationLine, AnnotationPath, AnnotationsDelete }

        private void annotationPopupMenu_ItemSelected( object sender, MenuEventArgs e ) {
            e.Cancel = true;
            switch ( e.Tag.ToString() ) {
                case "none":
                    currentAnnotation = ImageAnnotation.AnnotationNone;
                    break;

                case "steps":
                    currentAnnotation = ImageAnnotation.AnnotationSteps;
                    break;

                case "text":
                    currentAnnotation = ImageAnnotation.AnnotationText;
                    break;

                case "rectangle":
                    currentAnnotation = ImageAnnotation.AnnotationRectangle;
                    break;

                case "ellipse":
                    currentAnnotation = ImageAnnotation.AnnotationEllipse;
                    break;

                case "line":
                    currentAnnotation = ImageAnnotation.AnnotationLine;
                    break;

                // Unknown menu IDs fall back to placing nothing.
                default:
                    currentAnnotation = ImageAnnotation.AnnotationNone;
                    break;

            }
            annotationPopup.IsOpen = false;
            e.Cancel = true;
        }

        private void LayoutRoot_MouseLeave( object sender, MouseEventArgs e ) {
            Toolbar.Visibility = Visibility.Collapsed;
        }

        private void LayoutRoot_MouseEnter( object sender, MouseEventArgs e ) {
            // The toolbar shows only while the pointer is over the control.
            Toolbar.Visibility = Visibility.Visible;
        }

        public void HideMenus() {
            HidePopups();
        }
    }
}
