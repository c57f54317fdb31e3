/*
 * Keeps HelpBurner's data as files under a HelpBurner folder in the user's Documents folder.
 * Links, accounts and the library are single XML files there, and each topic gets a numbered
 * folder under Topics that holds topic.xml and PNG images. Saving a topic runs through
 * SaveToIsolated: it encodes each shown image to disk, stores the new paths on the image controls,
 * and then SaveToXML writes topic.xml from those controls. Loading reads topic.xml back. One path
 * refills an editor control. The other builds a Topic, taking draft state and related topics from
 * Library. Most methods catch every exception and report failure as false or null, or leave output
 * partly filled.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows.Controls.Navigation;

using HelpBurnerApplication.UserControls;
using HelpBurnerApplication.Models;
using HelpBurnerApplication.Publishing;

using ImageTools;
using ImageTools.IO.Png;
using ImageTools.Utils;

namespace HelpBurnerApplication
{
    /// <summary>
    /// Static and stateless apart from the file-name fields; every path is rebuilt from the
    /// Documents folder on each call, so nothing is cached between calls.
    /// </summary>
    public static class Storage
    {
        // file paths
        static string sAutoSavePath = "AutoSave";
        /// <summary>
        /// A relative path, for example AutoSave\lastpost.xml on Windows; unlike the library and
        /// links names it is not joined to the HelpBurner folder here.
        /// </summary>
        internal static string sAutoSaveFilename = Path.Combine(sAutoSavePath, "lastpost.xml");
        /// <summary>
        /// Joined to GetHelpBurnerFolder() by LoadLibrary, SaveLibrary and RemoveLibrary.
        /// </summary>
        static string sLibraryFilename = "library.xml";
        /// <summary>
        /// Joined to GetHelpBurnerFolder() by LoadLinks and SaveLinks.
        /// </summary>
        static string sLinkFileName = "links.xml";

        // create and manage files
        public static bool CopyFileFrom(string from, string to)
        {
            // The whole source is read into memory and written in one call. The source is opened
            // first, so a missing source fails before the target is created or truncated.
            // FileMode.Create overwrites an existing target. Any exception gives false.
            try
            {
                // Open file for Read\Write
                using (System.IO.FileStream inFileStream = new System.IO.FileStream(from, System.IO.FileMode.Open))
                {
                    using (System.IO.FileStream outFileStream = new System.IO.FileStream(to, System.IO.FileMode.Create))
                    {
                        using (BinaryReader inReader = new System.IO.BinaryReader(inFileStream))
                        {
                            using (BinaryWriter outWriter = new System.IO.BinaryWriter(outFileStream))
                            {
                                //Copy the contents of the file
                                byte[] buffer = null;
                                // Convert.ToInt32 throws OverflowException for files over
                                // int.MaxValue bytes, which the catch turns into false.
                                buffer = inReader.ReadBytes(Convert.ToInt32(inReader.BaseStream.Length));
                                outWriter.Write(buffer);
                                inReader.Close();
                                // Closing the writer flushes the bytes before true is reported.
                                outWriter.Close();
                                return true; // success
                            }
                        }
                    }
                }
            }
            catch
            {
                //The file could not be copied
            }
            return false;
        }
        /// <summary>
        /// Copies from the source's current position up to Length bytes into the target. Disposing
        /// the BinaryReader and BinaryWriter closes both streams, so callers cannot use either
        /// stream afterwards.
        /// </summary>
        public static bool CopyStream(Stream from, Stream to)
        {
            // Null streams are rejected before either stream is wrapped, so they are left open.
            if (from == null || to == null)
            {
                return false;
            }
            try
            {
                using (BinaryReader inReader = new System.IO.BinaryReader(from))
                {
                    using (BinaryWriter outWriter = new System.IO.BinaryWriter(to))
                    {
                        //Copy the contents of the file
                        byte[] buffer = null;
                        // Reading Length needs a seekable stream. A stream that cannot seek throws
                        // NotSupportedException, which becomes false.
                        buffer = inReader.ReadBytes(Convert.ToInt32(inReader.BaseStream.Length));
                        outWriter.Write(buffer);
                        inReader.Close();
                        outWriter.Close();
                        return true; // success
                    }
                }
            }
            catch
            {
                //The file could not be copied
            }
            return false;
        }
        /// <summary>
        /// Gives true only when the file existed and was deleted. A missing file, or a delete that
        /// throws, gives false.
        /// </summary>
        public static bool DeleteFile(string path)
        {
            try
            {
                // delete file
                if (File.Exists(path))
                {
                    File.Delete(path);
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }
        /// <summary>
        /// Opens a plain disk FileStream. The caller owns the returned stream and must close it.
        /// Any failure gives null, for example a missing file with FileMode.Open.
        /// </summary>
        public static FileStream GetIsolatedStream(string path, FileMode filemode)
        {
            try
            {
                FileStream stream = new FileStream(path, filemode);
                return stream;
            }
            catch
            {
            }
            return null;
        }
        /// <summary>
        /// A missing or unreadable links file gives null here. Accounts and library fall back to a
        /// default document when their file is missing.
        /// </summary>
        public static XDocument LoadLinks()
        {
            try
            {
                using (FileStream stream = new FileStream(Path.Combine(Storage.GetHelpBurnerFolder(), sLinkFileName), FileMode.Open))
                {
                    System.Xml.Linq.XDocument myData = new System.Xml.Linq.XDocument();
                    // The empty document created on the line above is replaced by the loaded one.
                    myData = System.Xml.Linq.XDocument.Load(stream);
                    stream.Close();
                    return myData;
                }
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// A null document is ignored. FileMode.Create replaces any existing links file. FileStream
        /// does not create folders, so if the HelpBurner folder is missing the write throws and
        /// nothing is saved, silently.
        /// </summary>
        public static void SaveLinks(System.Xml.Linq.XDocument links)
        {
            if (links == null)
            {
                return;
            }
            try
            {
                using (System.IO.FileStream stream = new System.IO.FileStream(Path.Combine(GetHelpBurnerFolder(), sLinkFileName), FileMode.Create))
                {
                    
                    links.Save(stream);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// A missing accounts file yields an empty Accounts root. One that exists but cannot be
        /// read gives null, so it is never overwritten.
        /// </summary>
        public static XDocument LoadAccounts()
        {
            try
            {
                using (FileStream stream = new FileStream(Path.Combine(Storage.GetHelpBurnerFolder(), Accounts.sAccountsFilename), FileMode.Open))
                {
                    System.Xml.Linq.XDocument myData = new System.Xml.Linq.XDocument();
                    myData = System.Xml.Linq.XDocument.Load(stream);
                    stream.Close();
                    return myData;
                }
            }
            catch
            {
                // A read failure is told apart from a missing file by checking existence after the
                // exception.
                if (File.Exists(Path.Combine(Storage.GetHelpBurnerFolder(), Accounts.sAccountsFilename)))
                    return null;
                // The default document is only returned in memory; it reaches disk only if a
                // caller passes it to SaveAccounts.
                String sData = @"<?xml version=""1.0""?>
                    <Accounts>
                    </Accounts>";
                System.Xml.Linq.XDocument myData = System.Xml.Linq.XDocument.Parse(sData);
                return myData;
            }
        }
        /// <summary>
        /// Same rules as SaveLinks: null is ignored, the file is replaced, and errors are
        /// swallowed.
        /// </summary>
        public static void SaveAccounts(System.Xml.Linq.XDocument accounts)
        {
            if (accounts == null)
            {
                return;
            }
            try
            {
                using (System.IO.FileStream stream = new System.IO.FileStream(Path.Combine(GetHelpBurnerFolder(), Accounts.sAccountsFilename), FileMode.Create))
                {
                    accounts.Save(stream);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Unlike the other methods here this has no try/catch, so I/O errors reach the caller.
        /// After it succeeds, the next LoadLibrary returns the default single-project library.
        /// </summary>
        public static void RemoveLibrary()
        {
            File.Delete(Path.Combine(GetHelpBurnerFolder(), sLibraryFilename));
        }
        /// <summary>
        /// A missing file yields a library with one "Unassigned" project and no topics. One that
        /// exists but cannot be read gives null, so it is never overwritten.
        /// </summary>
        public static XDocument LoadLibrary()
        {
            try
            {
                using (FileStream stream = new FileStream(Path.Combine(GetHelpBurnerFolder(), sLibraryFilename), FileMode.Open))
                {
                    System.Xml.Linq.XDocument myData = new System.Xml.Linq.XDocument();
                    myData = System.Xml.Linq.XDocument.Load(stream);
                    stream.Close();
                    return myData;
                }
            }
            catch
            {
                if (File.Exists(Path.Combine(GetHelpBurnerFolder(), sLibraryFilename)))
                    return null;
                // The in-memory default is written only when a caller saves it with SaveLibrary.
                String sData = @"<?xml version=""1.0""?>
                    <Projects>
                        <Project Name=""Unassigned"">
                            <Topics>
                            </Topics>
                        </Project>
                    </Projects>";
                System.Xml.Linq.XDocument myData = System.Xml.Linq.XDocument.Parse(sData);
                return myData;
            }
        }
        /// <summary>
        /// Same rules as SaveLinks: null is ignored, the file is replaced, and errors are
        /// swallowed.
        /// </summary>
        public static void SaveLibrary(System.Xml.Linq.XDocument library)
        {
            if (library == null)
            {
                return;
            }
            try
            {
                using (System.IO.FileStream stream = new System.IO.FileStream(Path.Combine(GetHelpBurnerFolder(), sLibraryFilename), FileMode.Create))
                {
                    library.Save(stream);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Picks the smallest positive number with no folder yet. With folders 1, 2 and 4 it
        /// returns 3, so gaps are reused. The folder, and the Topics folder if needed, is created
        /// before the bare number is returned. The check and the create are separate steps.
        /// </summary>
        public static String GetTopicFolderName()
        {
            String sFolder = GetHelpBurnerTopicFolder();
            int n = 1;
            while (Directory.Exists(Path.Combine(sFolder, n.ToString())) == true)
            {
                n++;
            }
            Directory.CreateDirectory(Path.Combine(sFolder, n.ToString()));
            return n.ToString();
        }
        /// <summary>
        /// Duplicates a topic folder under a new number and returns that number, or null if the
        /// source is missing or the new folder is not there.
        /// </summary>
        public static String CopyTopic(String ID)
        {
            String sSource = Path.Combine(GetHelpBurnerTopicFolder(), ID);
            if (!Directory.Exists(sSource))
            {
                return null;
            }
            String sNewTopicName = GetTopicFolderName();
            String sNewTopicFolder = Path.Combine(GetHelpBurnerTopicFolder(), sNewTopicName);
            if (!Directory.Exists(sNewTopicFolder))
            {
                return null;
            }
            // Only top-level files are copied; Directory.GetFiles does not descend into
            // subfolders. A file that fails to copy is skipped, because the result of CopyFileFrom
            // is ignored.
            foreach (String sFile in Directory.GetFiles(sSource))
            {
                CopyFileFrom(sFile, Path.Combine(sNewTopicFolder, Path.GetFileName(sFile)));
            }
            // the copy's topic.xml names its own folder and images
            try
            {
                String sTopicFile = Path.Combine(sNewTopicFolder, "topic.xml");
                XDocument xTopic = XDocument.Load(sTopicFile);
                foreach (XElement p in xTopic.Descendants("Post"))
                {
                    // SetElementValue replaces, or adds, the ID child of each Post, so the copy
                    // loads under its own folder name.
                    p.SetElementValue("ID", sNewTopicName);
                }
                foreach (XElement e in xTopic.Descendants("ImagePath").Concat(xTopic.Descendants("ExportImagePath")))
                {
                    // Plain string replacement of the full source folder path. For example
                    // ...\Topics\3\image1.png becomes ...\Topics\7\image1.png when the copy is
                    // folder 7.
                    e.Value = e.Value.Replace(sSource, sNewTopicFolder);
                }
                // If topic.xml is missing or unreadable the copy keeps the original's ID and image
                // paths, yet the new name is still returned.
                xTopic.Save(sTopicFile);
            }
            catch
            {
            }
            return sNewTopicName;
        }
        public static String GetHelpBurnerFolder()
        {
            // The HelpBurner folder itself is not created here; writers that open files inside it
            // need it to exist already.
            string sDocuments = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            // The trailing separator is kept. Combining "Topics" with it gives
            // .../HelpBurner/Topics/.
            String sFolder = System.IO.Path.Combine(sDocuments, "HelpBurner" + System.IO.Path.DirectorySeparatorChar);
            return sFolder;
        }
        public static String GetHelpBurnerTopicFolder()
        {
            // Gives Documents/HelpBurner/Topics/ with a trailing separator, so Path.Combine with a
            // topic number yields the topic folder.
            return System.IO.Path.Combine(GetHelpBurnerFolder(), "Topics" + System.IO.Path.DirectorySeparatorChar);
        }
        /// <summary>
        /// True when the topic's folder exists, whether or not it holds a topic.xml; false for a
        /// null control or ID, or when the path check throws.
        /// </summary>
        public static bool SaveExists(EditTopicControl post)
        {
            if (post == null || post.ID == null)
            {
                return false;
            }
            try
            {
                String topicFolder = Path.Combine(GetHelpBurnerTopicFolder(), post.ID);
                return Directory.Exists(topicFolder);
            }
            catch
            {
            }
            return false;
        }
        // loading functions
        public static Visibility VisibilityFromString(string visibility)
        {
            if (visibility != null && visibility.Length > 0 && visibility.ToLower() == "visible")
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }
        /// <summary>
        /// Builds a read-only Topic from a topic.xml stream. The result is non-null whenever the
        /// stream is non-null. A parse error or a missing required element ends reading at that
        /// point, and the partly filled Topic is returned. If several Post elements exist, the
        /// scalar fields take the last one's values, while tags and elements accumulate.
        /// </summary>
        public static Topic LoadFromXML(System.IO.Stream stream)
        {
            if (stream == null)
            {
                return null;
            }
            Topic t = new Topic();
            try
            {
                System.Xml.Linq.XDocument myData = System.Xml.Linq.XDocument.Load(stream);

                foreach (XElement p in myData.Descendants("Post"))
                {
                    t.Number = 1;
                    // A missing ID leaves Folder null, which skips the library lookups below.
                    t.Folder = p.Element("ID") != null ? p.Element("ID").Value : null;
                    // Title, Sub-Title and HtmlText are required; a missing one throws
                    // NullReferenceException, and the outer catch returns the Topic as filled so
                    // far.
                    t.Title = p.Element("Title").Value;
                    t.SubTitle = p.Element("Sub-Title").Value;
                    t.Html = p.Element("HtmlText").Value;
                    // Value is never null, so only an empty title falls back. A title becomes its
                    // MakeWebSafe form plus ".html"; an empty one becomes "index.html".
                    t.Link = (t.Title != null && t.Title.Length > 0) ? t.Title.MakeWebSafe() + ".html" : "index.html";

                    // get tags
                    foreach (XElement w in p.Descendants("Tags"))
                    {
                        foreach (XElement tag in w.Descendants("Tag"))
                        {
                            t.Tags.Add(tag.Value);
                        }
                    }

                    // get related topics
                    if (t.Folder != null)
                    {
                        List<XElement> related = new List<XElement>();
                        // Draft state and the related list come from the library entry for this
                        // folder, not from topic.xml.
                        XElement topic = Library.GetTopic(t.Folder);
                        related = Library.GetRelatedTopics(topic);
                        t.Draft = Library.IsTopicDraft(topic);

                        if (related != null)
                        {
                            foreach (XElement r in related)
                            {
                                // Related entries without an ID attribute, or whose ID is not
                                // found in the library, are skipped.
                                String sFolder = r.Attribute("ID") != null ? r.Attribute("ID").Value : null; // if valid, folder is same as the XML attribute ID
                                XElement libTopic = Library.GetTopic(sFolder);
                                if (sFolder != null && libTopic != null)
                                {
                                    try
                                    {
                                        XElement xTopic = Library.GetTopic(sFolder);
                                        // The title and file name come from the library entry's
                                        // Name attribute. A missing Name throws, and the inner
                                        // catch drops only that related topic.
                                        t.RelatedTopics.Add(new RelatedTopic
                                        {
                                            Folder = sFolder,
                                            Title = libTopic.Attribute("Name").Value,
                                            WebSafeFileName = libTopic.Attribute("Name").Value.MakeWebSafe() + ".html",
                                            Draft = (xTopic != null) ? Library.IsTopicDraft(xTopic) : false
                                        });
                                    }
                                    catch
                                    { 
                                    }
                                }
                            }
                        }
                    }
                    // Only title elements that are kept get numbers, counting 1, 2, 3 in order;
                    // others get 0. For Title, text, hidden Title, Title the numbers are 1, 0, 2,
                    // since the hidden one never reaches the increment.
                    int headercount = 1;
                    var query = from e in p.Descendants("Element")
                                select e;
                    foreach (XElement e in query)
                    {
                        // XElement.Value is never null, so each of these tests only whether the
                        // child element exists.
                        String Title = (e.Element("Title") != null && e.Element("Title").Value != null) ? e.Element("Title").Value : null;
                        String HtmlText = (e.Element("HtmlText") != null && e.Element("HtmlText").Value != null) ? e.Element("HtmlText").Value : null;
                        String ImagePath = (e.Element("ImagePath") != null && e.Element("ImagePath").Value != null) ? e.Element("ImagePath").Value : null;
                        String ExportImagePath = (e.Element("ExportImagePath") != null && e.Element("ExportImagePath").Value != null) ? e.Element("ExportImagePath").Value : null;
                        Element element = new Element();
                        Visibility visibility = Visibility.Visible;

                        // Checks run in order Title, HtmlText, ImagePath. An element that has both
                        // a Title and HtmlText is treated as a title, and its HtmlText is ignored.
                        if (!String.IsNullOrEmpty(Title))
                        {
                            element.Title = Title;
                            element.elementType = HelpBurnerApplication.Publishing.ElementType.etTitle;
                            // A Title or HtmlText with no Visible attribute throws here, and the
                            // outer catch ends the whole load, returning only the elements read so
                            // far.
                            visibility = Storage.VisibilityFromString(e.Element("Title").Attribute("Visible").Value);
                        }
                        else if (!String.IsNullOrEmpty(HtmlText))
                        {
                            element.Html = HtmlText;
                            element.elementType = HelpBurnerApplication.Publishing.ElementType.etRichText;
                            visibility = Storage.VisibilityFromString(e.Element("HtmlText").Attribute("Visible").Value);
                        }
                        else if (!String.IsNullOrEmpty(ImagePath))
                        {
                            element.Image.Path = ImagePath;
                            element.Image.ExportPath = ExportImagePath;
                            element.elementType = HelpBurnerApplication.Publishing.ElementType.etImage;
                            // Images are not filtered by visibility here; hidden ones are blanked
                            // at save time instead.
                            visibility = Visibility.Visible;
                            try
                            {
                                int Width;
                                int Height;
                                // TryParse leaves 0 when the text is not a number. A missing
                                // ImageWidth or ImageHeight element throws, and the local catch
                                // keeps the element with no size set.
                                int.TryParse(e.Element("ImageWidth").Value, out Width);
                                int.TryParse(e.Element("ImageHeight").Value, out Height);
                                element.Image.Size = new System.Windows.Point();
                                element.Image.Size.X = Width;
                                element.Image.Size.Y = Height;
                            }
                            catch
                            {
                            }
                        }
                        // An element with no title, text or image path stays etUnknown and is
                        // dropped. SaveToXML writes an empty ImagePath for an image that is not
                        // IsVisible, so such images disappear on the next load.
                        if (element.elementType != HelpBurnerApplication.Publishing.ElementType.etUnknown && visibility == Visibility.Visible)
                        {
                            element.Number = (element.elementType == HelpBurnerApplication.Publishing.ElementType.etTitle) ? headercount++ : 0 ;
                            t.Elements.Add(element);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return t;
        }
        /// <summary>
        /// Refills an editor control from a topic.xml stream. Unlike the Topic overload, hidden
        /// elements are kept as collapsed controls instead of being dropped. Errors stop the load
        /// part way, and the control keeps whatever was applied before the failure.
        /// </summary>
        public static void LoadFromXML(EditTopicControl post, System.IO.Stream stream)
        {
            if (post == null || stream == null)
            {
                return;
            }
            try
            {
                System.Xml.Linq.XDocument myData = System.Xml.Linq.XDocument.Load(stream);

                foreach (XElement p in myData.Descendants("Post"))
                {
                    post.ID = p.Element("ID") != null ? p.Element("ID").Value : null;
                    post.TitleTextBox.Text = p.Element("Title").Value;
                    // A missing Visible attribute on Title, Sub-Title or HtmlText throws and ends
                    // the load before tags and elements are added.
                    post.TitleTextBox.Visibility = Storage.VisibilityFromString(p.Element("Title").Attribute("Visible").Value);
                    post.SubTitleTextBox.Text = p.Element("Sub-Title").Value;
                    post.SubTitleTextBox.Visibility = Storage.VisibilityFromString(p.Element("Sub-Title").Attribute("Visible").Value);
                    post.richEdit.HtmlText = p.Element("HtmlText").Value;
                    post.richEdit.Visibility = Storage.VisibilityFromString(p.Element("HtmlText").Attribute("Visible").Value);

                    // get tags
                    foreach (XElement w in p.Descendants("Tags"))
                    {
                        foreach (XElement tag in w.Descendants("Tag"))
                        {
                            post.Tags.AddTag(tag.Value);
                        }
                    }

                    var query = from e in p.Descendants("Element")
                                select e;
                    foreach (XElement e in query)
                    {
                        String Title = (e.Element("Title") != null && e.Element("Title").Value != null) ? e.Element("Title").Value : null;
                        String HtmlText = (e.Element("HtmlText") != null && e.Element("HtmlText").Value != null) ? e.Element("HtmlText").Value : null;
                        String ImagePath = (e.Element("ImagePath") != null && e.Element("ImagePath").Value != null) ? e.Element("ImagePath").Value: null;
                        String ExportImagePath = (e.Element("ExportImagePath") != null && e.Element("ExportImagePath").Value != null) ? e.Element("ExportImagePath").Value : null;
                        // The control is created before its kind is tested, and all three values
                        // are passed. Below, only an ImageEditorControl gets image settings.
                        System.Windows.Controls.UserControl c = post.AddElement(Title, HtmlText, ImagePath);
                        
                        
                        if (!String.IsNullOrEmpty(Title))
                        {
                            c.Visibility = Storage.VisibilityFromString(e.Element("Title").Attribute("Visible").Value);
                        }
                        else if (!String.IsNullOrEmpty(HtmlText))
                        {
                            c.Visibility = Storage.VisibilityFromString(e.Element("HtmlText").Attribute("Visible").Value);
                        }
                        else if (!String.IsNullOrEmpty(ImagePath))
                        {
                            try
                            {
                                ImageEditorControl imageEditor = c as ImageEditorControl;
                                if (imageEditor != null)
                                { 
                                    // The image is loaded from the stored file path, either
                                    // image<n>.png written by SaveToIsolated or the path rewritten
                                    // by CopyTopic.
                                    imageEditor.LoadImageFromIsolatedStorage(e.Element("ImagePath").Value);
                                    imageEditor.ExportImagePath = ExportImagePath;
                                    int Width;
                                    int Height;
                                    int border = 0;
                                    int.TryParse(e.Element("ImageWidth").Value, out Width);
                                    int.TryParse(e.Element("ImageHeight").Value, out Height);
                                    // The size is applied first. A missing ImageBorder or
                                    // Annotations element throws after the resize, and the local
                                    // catch leaves that image without its border or annotations.
                                    // Unparsable sizes arrive here as 0.
                                    imageEditor.ResizeImage(Width, Height);
                                    int.TryParse(e.Element("ImageBorder").Value, out border);
                                    imageEditor.Border = border;
                                    imageEditor.SetBorder();
                                    imageEditor.SetAnnotationXML(e.Element("Annotations"));
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Serialises the editor into a Post document, writes it to the stream if one is given, and
        /// returns the XML text even when the stream is null or the write fails. Element controls
        /// that are not Visible are left out entirely. Because of this, every saved Element carries
        /// Visible="Visible", and only the Post-level fields record a collapsed state.
        /// </summary>
        public static String SaveToXML(EditTopicControl post, System.IO.Stream stream)
        {
            TopicModel t = new TopicModel(post);
            XElement Elements = new XElement("Elements");
            foreach (ElementModel e in t.elementList)
            {
                if (e.Control.Visibility == System.Windows.Visibility.Visible)
                {
                    // Controls of any type other than these three are not saved.
                    if (e.Control is SubTitleControl)
                    {
                        Elements.Add(
                                        new XElement("Element",
                                            new XElement("Title", e.Title, new XAttribute("Visible", e.Control.Visibility))));
                    }
                    else if(e.Control is C1RichEditControl)
                    {
                        Elements.Add(
                                        new XElement("Element",
                                            new XElement("HtmlText", e.HtmlText, new XAttribute("Visible", e.Control.Visibility))));
                    }
                    else if (e.Control is ImageEditorControl)
                    {
                        // Content given as null, such as a null result from GetAnnotationXML, is
                        // ignored by the XElement constructor.
                        Elements.Add(
                                        new XElement("Element",
                                            new XElement("ImagePath", (e.Control as ImageEditorControl).IsVisible() ? e.ImagePath : ""),
                                            new XElement("ExportImagePath", (e.Control as ImageEditorControl).IsVisible() ? e.ExportImagePath : ""),
                                            new XElement("ImageBorder", e.ImageBorder),
                                            new XElement("ImageWidth", e.ImageWidth),
                                            new XElement("ImageHeight", e.ImageHeight),
                                            (e.Control as ImageEditorControl).GetAnnotationXML()
                                )
                            );
                    }
                }
            }
        
            XElement Tags = new XElement("Tags");
            foreach (String s in t.Tags())
            {
                Tags.Add(new XElement("Tag",s));
            }
            // The element names here must match those read by both LoadFromXML overloads: ID,
            // Title, Sub-Title, HtmlText, Tags/Tag and Elements/Element.
            XDocument xDoc = new XDocument(
                                    new XElement("Post",
                                        new XComment("Created by HelpBurner on " + DateTime.Now.ToShortDateString()),
                                        new XElement("ID", post.ID),
                                        new XElement("Title", t.Title, new XAttribute("Visible", post.TitleTextBox.Visibility)),
                                        new XElement("Sub-Title", t.SubTitle, new XAttribute("Visible", post.SubTitleTextBox.Visibility)),
                                        new XElement("HtmlText", t.HtmlText, new XAttribute("Visible", post.richEdit.Visibility)),
                                        Tags, 
                                        Elements
                                    )
                                );
            if (stream != null)
            {
                try
                {
                    xDoc.Save(stream);
                }
                catch
                {
                }
            }
            // XDocument.ToString omits the XML declaration, so the returned text can differ from
            // the bytes written to the stream.
            return xDoc.ToString();
        }

        /// <summary>
        /// Loads Topics/&lt;folder&gt;/topic.xml into a Topic. A null folder or a file that cannot
        /// be opened gives null. A file that opens but cannot be parsed still gives a Topic,
        /// because LoadFromXML catches its own errors.
        /// </summary>
        public static Topic LoadFromIsolated(String sFolder)
        {
            if (sFolder == null)
            {
                return null;
            }
            try
            {
                using (FileStream stream = new FileStream(Path.Combine(GetHelpBurnerTopicFolder(), sFolder, "topic.xml"), FileMode.Open))
                {
                    Topic t = Storage.LoadFromXML(stream);
                    stream.Close();
                    return t;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }
        /// <summary>
        /// A null post.ID makes Path.Combine throw ArgumentNullException, which is not caught here.
        /// A missing topic.xml leaves the control unchanged.
        /// </summary>
        public static void LoadFromIsolated(EditTopicControl post)
        {
            if (post == null)
            {
                return;
            }
            String sFolder = Path.Combine(GetHelpBurnerTopicFolder(), post.ID);
            Stream stream = Storage.GetIsolatedStream(Path.Combine(sFolder, @"topic.xml"), FileMode.Open);
            if (stream != null)
            {
                Storage.LoadFromXML(post, stream);
                stream.Close();
            }
        }
        /// <summary>
        /// Only reads post.ID and creates nothing, so the topic folder must already exist before
        /// SaveToIsolated runs, for example from GetTopicFolderName.
        /// </summary>
        public static void CreateOutputFolder(EditTopicControl post)
        {
            if (post == null)
            {
                return;
            }
            try
            {

                String topicfolder = post.ID;
            }
            catch
            {
            }
        }
        /// <summary>
        /// Images are written before topic.xml because encoding stores the new file paths on each
        /// image control, and SaveToXML then reads those paths through the TopicModel it builds.
        /// Only images that are non-empty and visible are written.
        /// </summary>
        public static void SaveToIsolated(EditTopicControl post)
        {
            if (post == null)
            {
                return;
            }
            try
            {
                String sFolder = Path.Combine(GetHelpBurnerTopicFolder(), post.ID);
                Storage.CreateOutputFolder(post);


                // save the images
                var Images = from image in post.Elements
                            where image is ImageEditorControl && !(image as ImageEditorControl).IsEmpty() && (image as ImageEditorControl).IsVisible()
                            select image;
                // Files are numbered by position among the saved images: image1.png, image2.png
                // and so on. After an earlier image is removed, later ones move down a number.
                // Higher-numbered files left over from an earlier save stay in the folder.
                int n = 1;
                foreach (ImageEditorControl c in Images)
                {
                    try
                    {
                        PngEncoder encoder = new PngEncoder();
                        String sImageName = Path.Combine(sFolder, "image" + n.ToString() + ".png");
                        using (FileStream stream = new FileStream(sImageName, FileMode.Create))
                        {
                            // The path is stored before encoding. If encoding or the export below
                            // throws, n is not advanced, so the next image reuses the same file
                            // names.
                            c.ImagePath = sImageName;
                            encoder.Encode(c.img, stream);
                            stream.Close();
                        }
                        sImageName = Path.Combine(sFolder, "exportimage" + n.ToString() + ".png");
                        using (FileStream stream = new FileStream(sImageName, FileMode.Create))
                        {
                            // The toolbar is collapsed and the property editor closed before the
                            // render; neither is restored here.
                            c.Toolbar.Visibility = Visibility.Collapsed;
                            c.PropEditor.IsOpen = false;

                            c.ExportImagePath = sImageName;
                            // Renders AnnotationOwner as it is currently shown, annotations
                            // included, and converts it with ImageTools so the same PNG encoder
                            // can write it.
                            WriteableBitmap bitmap = new WriteableBitmap(c.AnnotationOwner, new System.Windows.Media.MatrixTransform());
                            ImageTools.Image image = bitmap.ToImage();
                            encoder.Encode(image, stream);

                            stream.Close();
                        }
                        n++;
                    }
                    catch
                    {
                    }
                }
                // Written last and even if some images failed. A missing topic folder makes this
                // FileStream throw, and the outer catch swallows it, so nothing is saved and no
                // error is reported.
                using (FileStream stream = new FileStream(Path.Combine(sFolder, @"topic.xml"), FileMode.Create))
                {
                    Storage.SaveToXML(post, stream);
                    stream.Close();
                }
            }
            catch
            {
            }
        }
    }
}
