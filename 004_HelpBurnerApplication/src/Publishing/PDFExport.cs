using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using C1.Silverlight.Pdf;
using C1.Silverlight.RichTextBox;

namespace HelpBurnerApplication.Publishing
{
    /// <summary>
    /// Renders topics through RichTextPDFExporter into one C1PdfDocument, then asks the user where
    /// to save it.
    /// </summary>
    public class PDFExport : IExport
    {
        public string sExportType = "PDF";
        private PublishSettings settings = null;
        private C1PdfDocument pdf = null;
        private RichTextPDFExporter exporter = null;

        /// <summary>
        /// Registers what type of export this plugin handles.
        /// </summary>
        /// <returns>type of exporter this plugin support</returns>
        public string RegisterExportType()
        {
            return sExportType;
        }

        /// <summary>
        /// Are we able to handle this exportType.
        /// </summary>
        /// <param name="exportType">exporttype to inspect</param>
        /// <returns>true if we can handle this type</returns>
        public bool Initialize(string exportType, PublishSettings _settings)
        {
            settings = _settings;
            // Settings are kept even when the type does not match; the comparison ignores case, so
            // "pdf" matches.
            return String.Compare(exportType, sExportType, StringComparison.OrdinalIgnoreCase) == 0;
        }
        /// <summary>
        /// We are done, do any last things before we finally finish.
        /// </summary>
        /// <returns>false if we cannot finish</returns>
        public bool Finalize()
        {
            return true;
        }
        /// <summary>
        /// Tell the caller what the url is after the export is done.
        /// </summary>
        /// <returns>a url to the result of the export</returns>
        public Uri exportSuccessful()
        {
            return null;
        }

        /// <summary>
        /// Start exporting a project
        /// </summary>
        /// <param name="project">project</param>
        /// <returns>succeeded</returns>
        public bool StartProject(Project project, Template template)
        {
            var retval = false;

            // A fresh document and exporter per call; StartTopic writes through these fields, so
            // they must exist first.
            pdf = new C1PdfDocument();
            exporter = new RichTextPDFExporter(pdf);

            List<string> tags = new List<string>();

            // Topic mode exports only the first topic; an empty project returns false before any
            // save dialog.
            if (settings._WhatToPublishIndex == ExportType.ExportTopic)
            {
                // only publish the first topic
                Topic topic = project.Topics.Count > 0 ? project.Topics.First() : null;

                if (topic == null)
                    return false;

                pdf.DocumentInfo.Title = topic.Title;

                exporter.project = false;
                exporter.title = topic.Title;

                if (topic.Tags != null)
                    tags.AddRange(topic.Tags);

                retval = StartTopic(project, null, topic, template);
            }
            else
            {
                // export multiple topics, a whole project or current chapter
                exporter.project = true;
                exporter.title = project.Name;

                pdf.DocumentInfo.Title = project.Name;

                int catindex = 0;
                int topicindex = 0;
                foreach (Category cat in project.Categories)
                {
                    topicindex = 0;

                    // Make a chapter
                    exporter.AddCategory(cat);

                    foreach (Topic topic in cat.Topics)
                    {
                        // The result is ignored, so this branch reports success whatever each
                        // topic returns.
                        StartTopic(project, cat, topic, template);

                        if (topic.Tags != null)
                            tags.AddRange(topic.Tags);

                        // Render related topics
                        exporter.AddRelatedTopics(topic, settings._Drafts);
                        topicindex++;

                        // Make a new page if there are more topics
                        if (topicindex < cat.Topics.Count)
                            exporter.NewPage();
                    }

                    catindex++;
                    // Make a new page if there are more categories
                    if (catindex < project.Categories.Count)
                        exporter.NewPage();

                }

                retval = true;
            }

            if (settings._Contents)
            {
                // Clears the subtitle the last topic left on the exporter before the contents are
                // added.
                exporter.subTitle = null;
                if (settings._WhatToPublishIndex == ExportType.ExportProject )
                    exporter.title = project.Name;

                exporter.AddContents(project, settings);
            }

            if (settings._Cover)
            {
                exporter.subTitle = null;
                if (settings._WhatToPublishIndex == ExportType.ExportProject)
                    exporter.title = project.Name;
                exporter.AddCoverPage();
            }

            pdf.DocumentInfo.CreationDate = DateTime.Now;
            pdf.DocumentInfo.Producer = pdf.DocumentInfo.Creator = "HelpBurner - http://www.producer.example";
            // tags is never null here. Duplicates are dropped with case-sensitive matching:
            // ["a","b","a"] gives "a,b"; no tags gives an empty string.
            pdf.DocumentInfo.Keywords = (tags != null)
                ? String.Join(",", tags.ToArray().Distinct().ToArray())
                : "";

            pdf.ViewerPreferences.FitWindow = true;


            try
            {
                // ShowDialog throws unless called from a user-initiated event; that, or a failure
                // to open or write the file, leaves it unsaved and returns false.
                SaveFileDialog sfd = new SaveFileDialog()
                {
                    DefaultExt = "pdf",
                    Filter = "pdf files (*.pdf)|*.pdf|All files (*.*)|*.*",
                    FilterIndex = 1
                };

                // Cancelling saves nothing but still returns retval, so true does not prove a file
                // was written.
                if (sfd.ShowDialog() == true)
                {
                    // SafeFileName holds only the name without a path, so no folder is recorded.
                    settings.OutputFolder = null;
                    settings.OutputFile = sfd.SafeFileName;
                    using (System.IO.Stream fs = sfd.OpenFile())
                    {
                        pdf.Save(fs);
                        fs.Close();
                    }
                }
            }
            catch { retval = false; }

            return retval;
        }
        /// <summary>
        /// Finish exporting a project
        /// </summary>
        /// <returns>succeeded</returns>
        public bool EndProject()
        {
            return true;
        }

        /// <summary>
        /// start exporting a topic with its title, subtitle, html and elements.
        /// </summary>
        /// <param name="project">project this topic is in</param>
        /// <param name="category">category this topic is in</param>
        /// <param name="topic">toptic object to export</param>
        /// <returns>true to indicate process was succesful</returns>
        private bool StartTopic(Project project, Category category, Topic topic, Template template)
        {
            if (topic == null)
                return false;

            ProgressHelper.ShowPublishProgress("publishing " + topic.Title + "...");

            exporter.NewTopic();
            exporter.id = topic.Folder;
            exporter.subTitle = topic.SubTitle;
            exporter.RenderTitle(topic.Title);
            exporter.RenderSubTitle(topic.SubTitle);

            // use ctrl to get easy acces to the document html
            // document can just be exported to richtextbox
            C1.Silverlight.RichTextBox.C1RichTextBox ctrl = new C1.Silverlight.RichTextBox.C1RichTextBox();

            // export main topic html element
            ctrl.Html = topic.Html;
            exporter.Export(ctrl.Document);

            var elements = topic.Elements;
            // Elements render in list order; an element of any other type is skipped.
            foreach (var element in elements)
            {
                if (element.elementType == ElementType.etTitle)
                {
                    exporter.RenderElementTitle(element.Title);
                }

                if (element.elementType == ElementType.etImage)
                {
                    exporter.RenderImage(element.Image.ExportPath, element.Image.Size);
                }

                if (element.elementType == ElementType.etRichText)
                {
                    ctrl.Html = element.Html;
                    exporter.Export(ctrl.Document);
                }

            }
            return true;
        }
        /// <summary>
        /// end exporting a topic. Other element may have been exported before
        /// this call.
        /// </summary>
        /// <returns>true to indicate process was succesful</returns>
        public bool EndTopic()
        {
            return true;
        }
    }
}
