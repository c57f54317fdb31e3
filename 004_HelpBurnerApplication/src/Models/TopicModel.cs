/*
 * Presents one EditTopicControl as a read-only topic. IDs and dates come from attributes of its
 * XTopic element. Titles, the HTML body, tags and related-topic IDs are read from the control's
 * child controls on each access. The constructor also wraps each of the control's Elements in an
 * ElementModel and keeps them in elementList in the same order. A missing attribute gives null for
 * string IDs and DateTime.MinValue for dates.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Collections.Generic; 
using System.Collections.ObjectModel;
using System.ComponentModel;
using HelpBurnerApplication.UserControls;

namespace HelpBurnerApplication.Models
{
  public class TopicModel : INotifyPropertyChanged
  {

    private EditTopicControl _post;

    public TopicModel(EditTopicControl post)
    {
      // A null post is rejected before any work, so a model is never built without its control.
      if (post == null)
      {
        throw new NullReferenceException("Post object not set for Topic model.");
      }
      // Elements are read only once here, so controls added to the post later do not appear in
      // elementList.
      var elements = post.Elements;

      foreach (var item in elements)
      {
        var element = new ElementModel(item);
        elementList.Add(element);
      }

      _post = post;
    }

    #region Properties 

    public string BlogID
    {
      get {
        if (_post == null || _post.XTopic == null || _post.XTopic
          .Attribute("BlogID") == null)
        {
          return null;
        }
        return _post.XTopic.Attribute("BlogID").Value;
      }
    }


    public string BlogPostID
    {
      get {
        if (_post == null || _post.XTopic == null || _post.XTopic
          .Attribute("BlogPostID") == null)
        {
          return null;
        }
        return _post.XTopic.Attribute("BlogPostID").Value;
      }
    }


    public DateTime CreatedDate
    {
      get {
        if (_post == null || _post.XTopic == null || _post.XTopic
          .Attribute("CreatedDate") == null)
        { return DateTime.MinValue; }
        // The attribute text goes through DateTime.Parse, which throws FormatException on text it
        // cannot read as a date; only a missing attribute maps to MinValue.
        return DateTime.Parse(_post.XTopic.Attribute("CreatedDate").Value);
      }
    }
    public DateTime OpenDate
    {
      get {
        if (_post == null || _post.XTopic == null || _post.XTopic
          .Attribute("OpenDate") == null)
        { return DateTime.MinValue; }
        return DateTime.Parse(_post.XTopic.Attribute("OpenDate").Value);
      }
    }

    public DateTime ModifiedDate
    {
      get {
        if (_post == null || _post.XTopic == null || _post.XTopic
          .Attribute("ModifiedDate") == null)
        { return DateTime.MinValue; }
        return DateTime.Parse(_post.XTopic.Attribute("ModifiedDate").Value);
      }
    }

    public DateTime PublishDate
    {
      get {
        if (_post == null || _post.XTopic == null || _post.XTopic
          .Attribute("PublishDate") == null)
        { return DateTime.MinValue; }
        return DateTime.Parse(_post.XTopic.Attribute("PublishDate").Value);
      }
    }

    /// <summary>
    /// The topic counts as active when any one of the title box, subtitle box or rich editor is
    /// Visible; all three hidden gives false.
    /// </summary>
    public bool Active
    {
      get {
        if (_post == null)
        {
          return false;
        }
        return _post.TitleTextBox.Visibility == Visibility.Visible ||
              _post.SubTitleTextBox.Visibility == Visibility.Visible ||
              _post.richEdit.Visibility == Visibility.Visible;
      }
    }

    public string ID
    {
      get
      {
        if (_post == null)
        {
          throw new ArgumentNullException("_post");
        }
        return _post.ID;
      }
    }


    public string Title 
    { 
      get 
      { 
        if (_post != null)
        {
          return _post.TitleTextBox.Text;
        }
        else
        {
          return string.Empty;
        }
      } 
    }


    public string SubTitle
    {
      get
      {
        if (_post != null)
        {
          // When the subtitle box reports Empty, an empty string is returned without reading its
          // Text.
          if (!_post.SubTitleTextBox.Empty)
          {
            return _post.SubTitleTextBox.Text;
          }
          return "";
        }
        else
        {
          return string.Empty;
        }
      }
    }

    public string HtmlText
    {
      get
      {
        if (_post != null)
        {
          // An Empty editor yields an empty string instead of its HtmlText, so a blank editor
          // contributes no markup.
          return _post.richEdit.Empty ? "" : _post.richEdit.HtmlText;
        }
        else
        {
          return string.Empty;
        }
      }
    }

    #endregion

    #region methods 

    public List<string> Tags()
    {
      if (_post != null)
      {
        return _post.Tags.Tags();
      }
      return new List<string>();
    }

    public List<string> Related()
    {
      if (_post != null)
      {
        var Related = new List<string>();

        // foreach casts every item to RelatedTopicData, so an item of any other type throws
        // InvalidCastException.
        foreach (RelatedTopicData tr in _post.RelatedTopicsList.Items)
        {
          // An item without an ID attribute contributes an empty string, and the Contains check
          // keeps only the first copy of each ID: items A, none, A, none give [A, ""].
          var xrelated = (tr.XElem.Attribute("ID") != null) ?
            tr.XElem.Attribute("ID").Value : "";
          if (!Related.Contains(xrelated)) 
            { Related.Add(xrelated); }
        }

        return Related;
      }
      return new List<string>();
    }


    #endregion

    /// <summary>
    /// Filled once by the constructor with one ElementModel per element of the post, in the same
    /// order.
    /// </summary>
    public ObservableCollection<ElementModel> elementList
      = new ObservableCollection<ElementModel>(); 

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
