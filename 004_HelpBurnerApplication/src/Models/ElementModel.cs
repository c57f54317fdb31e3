/*
 * Wraps one editor user control and exposes its content as read-only properties, choosing each
 * value by the control's runtime type. Title comes from a SubTitleControl, HtmlText from a
 * C1RichEditControl, and the image path, border and size from an ImageEditorControl. Any other
 * control type, or a null control, yields an empty string or zero. Each access reads the control
 * directly, so the values track its current state.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using C1.Silverlight;
using C1.Silverlight.RichTextBox;
using C1.Silverlight.RichTextBox.Documents;
using System.Xml.Linq;
using System.Net.NetworkInformation;
using ImageTools;
using C1.Silverlight.Imaging;
using ImageTools.IO.Png;
using HelpBurnerApplication.UserControls;

namespace HelpBurnerApplication.Models
{
  public class ElementModel : INotifyPropertyChanged
  {
    private System.Windows.Controls.UserControl _element;
    public ElementModel(System.Windows.Controls.UserControl element)
    {
      // A null element leaves _element null, so every property returns its empty or zero default
      // instead of throwing.
      if (element == null) { return; }
      _element = element;
    }

    #region Properties
    
    public System.Windows.Controls.UserControl Control
    {
      get { return _element; } 
    }
    /// <summary>
    /// True only when a control is wrapped and its Visibility is Visible; Collapsed or no control
    /// gives false.
    /// </summary>
    public bool Active
    {
      get { return (_element != null && _element.Visibility == Visibility.Visible); }
    }

    public string Title
    {
      get { if (_element != null && 
                _element is SubTitleControl)
            { return ((SubTitleControl)_element).SubTitleTextBox.Text; } 
            return string.Empty; }
    }

    public string HtmlText
    {
      get { if (_element != null && 
                _element is C1RichEditControl)
            { return ((C1RichEditControl)_element).HtmlText; }
            return string.Empty; }
    }

    public string ImagePath
    {
      get
      {
        if (_element != null &&
            _element is ImageEditorControl)
        { return ((ImageEditorControl)_element).ImagePath; }
        return string.Empty;
      }
    }

    public string ExportImagePath
    {
      get
      {
        if (_element != null &&
            _element is ImageEditorControl)
        { return ((ImageEditorControl)_element).ExportImagePath; }
        return string.Empty;
      }
    }

    public int ImageBorder
    {
      get
      {
        if (_element != null &&
            _element is ImageEditorControl)
        { return ((ImageEditorControl)_element).Border; }
        return 0;
      }
    }
    public int ImageWidth
    {
      get
      {
        // The cast to int drops any fractional part of Resized.X, so 120.9 becomes 120.
        if (_element != null &&
            _element is ImageEditorControl)
        { return (int)((ImageEditorControl)_element).Resized.X; }
        return 0;
      }
    }
    public int ImageHeight
    {
      get
      {
        if (_element != null &&
            _element is ImageEditorControl)
        { return (int)((ImageEditorControl)_element).Resized.Y; }
        return 0;
      }
    }


    #endregion

    /// <summary>
    /// Raises PropertyChanged only when at least one handler is attached, which avoids invoking a
    /// null delegate.
    /// </summary>
    void RaisePropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

  }
}
