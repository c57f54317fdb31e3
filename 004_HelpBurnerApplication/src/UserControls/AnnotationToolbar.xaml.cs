using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using HelpBurnerApplication.UserControls.Annotations;

namespace HelpBurnerApplication.UserControls
{
    /// <summary>
    /// The property editor of an image annotation: BackPicker's colour is the one new steps take,
    /// and picking a swatch also recolours the step being edited.
    /// </summary>
    public partial class AnnotationToolbar : UserControl
    {
        private FrameworkElement _annotation;

        public AnnotationToolbar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The annotation the toolbar edits; null when none has focus.
        /// </summary>
        public void SetAnnotation(FrameworkElement annotation)
        {
            _annotation = annotation;
        }

        private void Swatch_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            BackPicker.SelectedColor = (SolidColorBrush)((Border)sender).Background;

            // Only a step has a settable colour; a text note keeps its own.
            StepAnnotation step = _annotation as StepAnnotation;
            if (step != null)
            {
                step.color = BackPicker.SelectedColor;
            }
        }
    }

    /// <summary>
    /// A row of colour swatches; SelectedColor is the last one picked.
    /// </summary>
    public class ColorSwatchPanel : StackPanel
    {
        public SolidColorBrush SelectedColor { get; set; }
    }
}
