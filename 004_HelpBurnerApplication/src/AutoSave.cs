using System;
using System.IO;
using System.Windows;
using HelpBurnerApplication.UserControls;

namespace HelpBurnerApplication
{
    /// <summary>
    /// Saves the topic being edited to the auto-save file (Storage.sAutoSaveFilename under the
    /// HelpBurner folder) whenever a bound control loses focus. An empty topic is not saved.
    /// </summary>
    public static class AutoSave
    {
        public static void BindUIChange(UIElement control, EditTopicControl post)
        {
            control.LostFocus += (s, e) => Save(post);
        }

        private static void Save(EditTopicControl post)
        {
            if (post.IsTopicEmpty())
            {
                return;
            }
            try
            {
                string file = Path.Combine(Storage.GetHelpBurnerFolder(), Storage.sAutoSaveFilename);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                using (FileStream stream = new FileStream(file, FileMode.Create))
                {
                    Storage.SaveToXML(post, stream);
                }
            }
            catch
            {
            }
        }
    }
}
