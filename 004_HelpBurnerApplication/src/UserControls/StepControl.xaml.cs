/*
 * A step control with a StepIndex that notifies on change. Its delete handler hides the control,
 * writes "Step N" into Tag and pushes it onto UndoStack instead of removing it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using HelpBurnerApplication.Controls;

namespace HelpBurnerApplication.UserControls
{
  public partial class StepControl : UserControl, INotifyPropertyChanged
  {
    public StepControl()
    {
      InitializeComponent();
    }
    protected virtual void Changed(String propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }
    #region INotifyPropertyChanged (et al.) Members

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion INotifyPropertyChanged (et al.) Members
    int _stepIndex = 0;
    public int StepIndex
    {
      get { return _stepIndex; }
      set
      {
        // Changed fires only when the value differs, so setting the same index twice raises one
        // notification.
        if (_stepIndex != value)
        {
          _stepIndex = value;
          Changed("StepIndex");
        }
      }
    }

    private void DeleteStep(object sender, MouseButtonEventArgs e)
    {
      base.Visibility = System.Windows.Visibility.Collapsed;
      // For StepIndex 3 the Tag becomes "Step 3", and it is set before the control goes onto
      // UndoStack.
      base.Tag = "Step " + StepIndex.ToString();

      UndoStack.Add(this);
    }
  }
}
