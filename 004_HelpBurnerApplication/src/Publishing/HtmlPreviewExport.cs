using System;
using System.Windows.Controls;
using System.Linq;

using System.IO;
using System.IO.IsolatedStorage;
using System.Xml.Linq;
using System.Windows.Browser;
using System.Windows.Resources;

using System.Windows;
using System.Text;

using System.Windows.Ink;

using System.Windows.Printing;
using System.Runtime.InteropServices.Automation;
using ImageTools;
using ImageTools.IO.Png;
using C1.Silverlight;
using HelpBurnerApplication.Controls;

namespace HelpBurnerApplication.Publishing
{
    /// <summary>
    /// HTML publisher with options:
    /// 1.  To Path
    /// 2.  Use Template
    /// </summary>
    public class HtmlPreviewExport : IExport
    {
        /// <summary>
        /// Export type name. Initialize matches it ignoring case, so "html" is accepted too.
        /// </summary>
        protected string sExportType = "HTML";

        protected PublishSettings settings;

        // the text tag parser
        protected TextTemplateParser parser = new TextTemplateParser();
        
        // after each export set this to the start of the next page
        protected int PageNumber = 1;

        // export may be many topics so accumulate them in here
        protected HtmlDocument html = new HtmlDocument();

        public string RegisterExportType()
        {
            return sExportType;
        }

        /// <summary>
        /// Settings are stored even when the type does not match. The return value only says
        /// whether this exporter handles exportType.
        /// </summary>
        public bool Initialize(string exportType, PublishSettings _settings)
        {
            this.settings = _settings;
            return string.Compare(exportType, sExportType, StringComparison.OrdinalIgnoreCase) == 0;
        }

        public bool Finalize()
        {
            return true;
        }

        public virtual Uri exportSuccessful()
        {
            return null;
        }

        /// <summary>
        /// Returns false only for a null project or template, or in single-topic mode with no
        /// topics. A topic that fails to write does not change the result.
        /// </summary>
        public virtual bool StartProject(Project project, Template template)
        {
            if (project == null || template == null)
            {
                return false;
            }

            // Page numbering restarts at 1 for every project.
            PageNumber = 1;

            string path = null;
            // always output something
            if (settings._WhatToPublishIndex == ExportType.ExportTopic)
            {
                // Single-topic mode publishes only the first entry of project.Topics.
                Topic topic = project.Topics.Count > 0 ? project.Topics.First() : null;
                if (topic == null)
                {
                    return false;
                }
                // no category or no topic information will work
                project.Name = "Documentation";
                // This overwrites Name and Link on the caller's project object itself.
                project.Link = "";
                StartTopic(project, null, topic, template);
                path = Path.Combine(settings.OutputFolder, GetFilename(topic));
            }
            else
            {
                // previous carries across categories, so the first topic of a category links back
                // to the last topic of the one before. Next links stay within the category.
                Topic previous = null;
                // otherwise go through every category and topic and produce a link to each topic
                foreach (Category category in project.Categories)
                {
                    html.AddCategory(category.Name);
                    foreach (Topic topic in category.Topics)
                    {
                        // perform special parsing immediately before each StartTopic to remove any previous values
                        parser.ClearTags();

                        parser.AddTag("[%PROJECT_NAME%]", project.Name);
                        parser.AddTag("[%PROJECT_LINK%]", project.Link != null ? project.Link : string.Empty);

                        // tags for Next and Previous topic navigation links
                        if (previous != null)
                        {
                            parser.AddTag("[%PREVIOUS_TOPIC_LINK%]", GetFilename(previous));
                            parser.AddTag("[%PREVIOUS_TOPIC_NAME%]", previous.Title != null ? previous.Title : "Previous Topic");
                        }
                        // The last topic of a category gets no NEXT tags.
                        int pos = category.Topics.IndexOf(topic);
                        if (pos >= 0 && pos < category.Topics.Count - 1)
                        {
                            Topic next = category.Topics[pos + 1];
                            if (next != null)
                            {
                                parser.AddTag("[%NEXT_TOPIC_LINK%]", GetFilename(next));
                                parser.AddTag("[%NEXT_TOPIC_NAME%]", next.Title != null ? next.Title : "Next Topic");
                            }
                        }
                        StartTopic(project, category, topic, template);
                        // path is the first written page, and that is the page opened in the
                        // browser afterwards.
                        if (previous == null)
                        {
                            path = Path.Combine(settings.OutputFolder, GetFilename(topic));
                        }
                        previous = topic;
                    }
                }

            }
            // open the result in a browser to make sure we succeeded
            if(Application.Current.IsRunningOutOfBrowser && Application.Current.HasElevatedPermissions &&
                AutomationFactory.IsAvailable && path != null)
            {
                // Opening needs out-of-browser, elevated trust and COM automation. Any failure is
                // swallowed so publishing still succeeds.
                try
                {
                    new MyHyperlink("file://"+path);
                }
                catch
                {
                }
            }

            return true;
        }

        public bool EndProject()
        {          
            return true;
        }

        // return the html file name for a topic
        protected string GetFilename(Topic topic)
        {
            if (topic == null)
            {
                return string.Empty;
            }
            // A null or empty title gives "index.html". Topics whose titles make the same web-safe
            // name write the same file, and the last one wins.
            string title = topic.Title != null && topic.Title.Length > 0 ? topic.Title : "index";
            return title.MakeWebSafe() + ".html";
        }

        private bool StartTopic(Project project, Category category, Topic topic, Template template)
        {
            if (topic == null)
            {
                return false;
            }

            ProgressHelper.ShowPublishProgress("publishing " + topic.Title+"...");

            html.subTitle = topic.SubTitle;

            // update with titles
            html.RenderTitle(topic.Title);
            html.RenderSubTitle(topic.SubTitle);

            // read the template - return if none
            string sTemplate = GetTemplateString(template);
            if (sTemplate == null)
            {
                return false;
            }

            // replace variables in the passed in template with the topic's contents
            // return the populated template, replace the placeholders to before writing
            PopulateParserVariables(project, category, topic, sTemplate);
            // The parser holds tags from StartProject and PopulateParserVariables, so both sets
            // must be added before this call.
            string sResult = parser.ParseTemplateString(sTemplate);

            // copy images and stylesheet to the output folder - not the topic and project html
            Directory.EnumerateFiles(template.Path, "*").ToList().ForEach(f =>
                {
                    // The template folder is copied again for every topic, so overwrite is on. Any
                    // name containing "topic." or "project." (any case) is skipped.
                    string fi = f.ToLower();
                    if (!fi.Contains("topic.") && !fi.Contains("project."))
                    {
                        File.Copy(f, Path.Combine(settings.OutputFolder, Path.GetFileName(f)), true);
                    }
                });

            // write out the result
            string sPath = Path.Combine(settings.OutputFolder, GetFilename(topic));
            // FileMode.Create truncates an existing page. Encoding.UTF8.GetBytes writes no
            // byte-order mark.
            var file = new FileStream(sPath, FileMode.Create);

            if (file != null)
            {
                byte[] buffer = Encoding.UTF8.GetBytes(sResult);
                file.Write(buffer, 0, buffer.Length);
                file.Close();
                return true;
            }
            return false;
        }

        /////////////////////////////////////////////////////////////////////////

        // load a string from a given template's topic file - topic.html, topic.txt etc.
        //
        protected string GetTemplateString(Template template)
        {
            if (template == null)
            {
                return null;
            }
            string sPath = template.Path;
            // Project mode prefers project.html and falls back to topic.html. For any other mode
            // sPath is the folder itself, File.Exists is false for it, and null is returned.
            if (settings._WhatToPublishIndex == ExportType.ExportProject)
            {
                sPath = Path.Combine(sPath, "project.html");
                if (!File.Exists(sPath))
                {
                    // use a topic template if there is one for a project
                    sPath = Path.Combine(template.Path, "topic.html");
                }
            }
            else if (settings._WhatToPublishIndex == ExportType.ExportTopic)
            {
                sPath = Path.Combine(sPath, "topic.html");
            }
            if (!File.Exists(sPath))
            {
                return null;
            }

            var file = File.OpenText(sPath);
            if (file == null)
            {
                return null;
            }
            string sTemplate = file.ReadToEnd();
            file.Close();
            return sTemplate;
        }

        // given a project, topic and a html template string populate all the template's tags
        //
        protected void PopulateParserVariables(Project project, Category category, Topic topic, string sTemplate)
        {
            // Project "Guide" with topic "Setup" gives "Guide > Setup". A null project name gives
            // just the topic title.
            string sTitle = project.Name != null ? project.Name + " > " + topic.Title : topic.Title;
            string sCategory = category != null ? category.Name : string.Empty;

            // add tags - manual tags
            parser.AddTag("[%TITLE%]", sTitle);
            parser.AddTag("[%PROJECT_NAME%]", project.Name);
            parser.AddTag("[%PROJECT_LINK%]", project.Link);
            parser.AddTag("[%CATEGORY_NAME%]", sCategory);

            // topic information
            parser.AddTag("[%TOPIC_TITLE%]", topic.Title);
            parser.AddTag("[%SUBTITLE%]", topic.SubTitle);
            parser.AddTag("[%INTRODUCTION%]", topic.Html);
            parser.AddTag("[%META_KEYWORDS%]", string.Join(", ", topic.Tags));
            parser.AddTag("[%TOPIC_CONTENT%]", GenerateHtml(topic, IsBlog:false));

            // page number - increment after every topic export
            parser.AddTag("[%PAGE_NUMBER%]", PageNumber);
            // a project keeps its topics in the categories
            parser.AddTag("[%PAGE_TOTAL%]", project.Topics.Count + project.Categories.Sum(c => c.Topics.Count));
            PageNumber++;

            // data for lists
            string sLinks = string.Empty;
            // Anchors "#Number" match the id written on each h3 in GenerateHtml. Title Number 2,
            // "Setup" gives <li><a href="#2">Setup</a></li>.
            topic.Elements.Where(e => e.elementType == ElementType.etTitle).ToList().ForEach(e =>
            {
                sLinks += string.Format("  <li><a href=\"{0}\">{1}</a></li>\r\n", "#" + e.Number, e.Title);
            });
            // The list tags wrap the items only when there is at least one title.
            if(sLinks.Length > 0)
            {
                sLinks = string.Format("<ol>\r\n{0}</ol>\r\n", sLinks);
            }
            parser.AddTag("[%PAGE_TITLE_LINKS%]", sLinks);

            // related topics
            string sRelated = string.Empty;
            topic.RelatedTopics.ForEach(r =>
            {
                // A draft related topic is listed only when drafts are included in the settings.
                if(r.Draft == false || (r.Draft == true && settings._Drafts == true))
                {
                    sRelated += string.Format("  <li><a href=\"{0}\">{1}</a></li>\r\n", r.WebSafeFileName, r.Title);
                }
            });
            if(sRelated.Length > 0)
            {
                sRelated = string.Format("<ol>\r\n{0}</ol>\r\n", sRelated);
            }
            parser.AddTag("[%RELATED_TOPIC_LINKS%]", sRelated);

            // links to every topic in the project - more or less a table of contents
            //
            string sCatTopicLinks = string.Empty;
            project.Categories.ForEach(c =>
            {
                // Each category opens its own ul with its name as bare text, even when it has no
                // topics. These links use t.Link, not GetFilename.
                sCatTopicLinks += string.Format("<ul>{0}\r\n", c.Name);
                c.Topics.ForEach((Topic t) =>
                    {
                        sCatTopicLinks += string.Format("  <li><a href=\"{0}\">{1}</a></li>\r\n", t.Link, t.Title);
                    });
                sCatTopicLinks += "</ul>\r\n";
            });
            // every topic in the project - more or less a table of contents
            //
            string sTopicLinks = string.Empty;
            project.Topics.ForEach(t =>
            {
                sTopicLinks += string.Format("  <li><a href=\"{0}\">{1}</a></li>\r\n", t.Link, t.Title);
            });
            if (sTopicLinks.Length > 0)
            {
                sTopicLinks = string.Format("<ul>\r\n{0}</ul>\r\n", sTopicLinks);
            }
            parser.AddTag("[%TOPIC_LINKS%]", sTopicLinks);
            parser.AddTag("[%CATEGORY_AND_TOPIC_LINKS%]", sCatTopicLinks);
        }

        // copy a topic's image to the output folder and return its file name
        //
        public virtual string GetImageUri(Topic topic, string exportPath, int count, Action<string, int> success)
        {
            // destination file name based on topic
            string filename = GetFilename(topic);

            // For file "setup.html", count 2 and export path "a.png", this gives "setup-2.png".
            // count is the topic's 1-based image number.
            string imageFile = Path.GetFileNameWithoutExtension(filename) + "-" + count.ToString() + Path.GetExtension(exportPath);
            string sPath = Path.Combine(settings.OutputFolder, imageFile);
            
            // Copy the file to the destination
            Storage.CopyFileFrom(exportPath, sPath);

            if (success != null)
            {
                // The callback is queued on the UI thread, so it runs after this method returns
                // and after the caller has used the returned name.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        success(Path.GetFileName(imageFile), count);
                    });
            }

            // return file name only for relative path
            return Path.GetFileName(imageFile);
        }

        // html for each element
        protected string GenerateHtml(Topic topic, bool IsBlog, Action<string> success = null)
        {
            StringBuilder html = new StringBuilder();
            if (!IsBlog)
            {
                // add topic title
                html.AppendLine(string.Format("<h1>{0}</h1>", topic.Title));
            }

            // add topic subtitle
            if (topic.SubTitle.Length > 0)
            {
                html.AppendLine(string.Format("<h2>{0}</h2>", topic.SubTitle));
            }

            // add topic introduction - from a rich text control
            if (topic.Html.Length > 0)
            {
                html.AppendLine(
                    string.Format("<p>{0}</p>", System.HtmlExtensions.GetExportHtml(topic.Html, 0)));
            }

            var uploader = new ImagePublisher(success);
            
            // iterate through all elements
            int heading = 1;
            foreach (Element e in topic.Elements)
            {
                // add little titles
                if (e.elementType == ElementType.etTitle)
                {
                    html.AppendLine(string.Format("<h3 id=\"{1}\">{0}</h3>", e.Title, e.Number));
                }

                if (e.elementType == ElementType.etRichText)
                {
                    html.AppendLine(string.Format("<p>{0}</p>", System.HtmlExtensions.GetExportHtml(e.Html, heading++)));
                }

                // export images
                if (e.elementType == ElementType.etImage)
                {
                    if (e.Image != null && e.Image.ExportPath.Length > 0)
                    {
                        // count images - used for sorting
                        uploader.TotalImages++;

                        // add placeholde image
                        html.AppendLine(string.Format("<img src=\"IMAGE-PLACE-HOLDER-{0}\" alt=\"{1}\"/>", uploader.TotalImages, ""));

                        // get the image from the export Uri - returns empty for web
                        // return destination Uri for web - 
                        string sUri = GetImageUri(topic, e.Image.ExportPath, uploader.TotalImages, (uri, number) =>
                            {
                                // replace the image place holder with the given image's path; the closing quote
                                // keeps placeholder 1 from matching the start of placeholder 10
                                html.Replace("IMAGE-PLACE-HOLDER-" + number + "\"", uri + "\"");
                                uploader.Html = html.ToString();
                                uploader.PublishedImages++;
                            });
                        // The synchronous replacement fills the placeholder. The later callback
                        // finds nothing left to replace but still updates uploader.Html and
                        // PublishedImages.
                        if (sUri != null)
                        {
                            html.Replace("IMAGE-PLACE-HOLDER-" + uploader.TotalImages, sUri);
                        }
                    }
                }
            }

            // wait for the images once all of them are queued; with none, BLOG below calls back.
            if (uploader.TotalImages > 0)
                uploader.Start();

            // BLOG - only notify for images - may be none - so call back now
            if (IsBlog && uploader.TotalImages == 0 && success != null)
            {
                // With no images in a blog export, success is queued rather than called directly,
                // so it still arrives after this method returns.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        success(html.ToString());
                    });
            }
            return html.ToString();
        }
    }

}
