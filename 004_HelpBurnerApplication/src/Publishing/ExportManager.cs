/*
 * Turns an XML project or single topic into a Project model and hands it to an exporter for HTML,
 * PDF or a MetaWeblog endpoint. BuildDataModel must run first: it stores the settings and the
 * model that Export later reads. Topics are loaded from isolated storage by their ID attribute.
 * For HTML, Export first picks an output folder, either through a shell folder dialog or a default
 * one, and writes it into settings.OutputFolder before the exporter runs. The MetaWeblog path also
 * needs MetaWebLogAccount and MetaWebLogCategory set beforehand.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using System.IO;
using System.Xml.Linq;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.InteropServices.Automation;

using C1.Silverlight;
using C1.Silverlight.Zip;
using C1.Silverlight.SpellChecker;
using C1.Silverlight.Imaging;
using C1.Silverlight.RichTextBox;
using C1.Silverlight.Pdf;
using HelpBurnerApplication.ViewModel;
using HelpBurnerApplication.Publishing.Wordpress;

namespace HelpBurnerApplication.Publishing
{
    public class ExportManager
    {
        /// <summary>
        /// Null until BuildDataModel reaches a branch that builds a model; Export returns false
        /// while it is null or empty.
        /// </summary>
        private Project projectmodel;
        private PublishSettings settings;
        /// <summary>
        /// Read only for the "metaweblog" format, where its Url, UserName and Password are used
        /// without a null check.
        /// </summary>
        public Account MetaWebLogAccount;
        public CategoryInfo MetaWebLogCategory;

        /// <summary>
        /// The settings are stored before any early return. When settings is null, or both project
        /// and topic are null, any model from an earlier call is kept.
        /// </summary>
        public void BuildDataModel(XElement project, XElement topic, PublishSettings _settings)
        {
            settings = _settings;

            if (settings == null)
                return;

            if (project == null && topic == null)
                return;

            // Changes the caller's settings object, so the switch to topic mode is still in effect
            // when Export runs.
            if (project == null && settings._WhatToPublishIndex == ExportType.ExportProject)
                settings._WhatToPublishIndex = ExportType.ExportTopic;

            // Topic mode produces a model with one entry in Topics, no categories and a null name.
            if (settings._WhatToPublishIndex == ExportType.ExportTopic && topic != null)
            {
                // given topic lets create a project model
                projectmodel = new Project();
                projectmodel.Name = null;
                projectmodel.Link = null;
                Topic loadedTopic = Storage.LoadFromIsolated(topic.Attribute("ID") != null && topic.Attribute("ID").Value != null ? topic.Attribute("ID").Value : null);

                // The model has already been replaced at this point, so a failed load leaves an
                // empty model and Export returns false.
                if (loadedTopic == null)
                    return;

                projectmodel.Topics.Add(loadedTopic);
                return;
            }
            else if (project != null)
            {
                // given a project 
                projectmodel = new Project();
                projectmodel.Name = project.Attribute("Name") != null ? project.Attribute("Name").Value : string.Empty;
                projectmodel.Link = null;
                // The category counter advances for every Category element, including ones later
                // dropped for having no topics. For example, an empty first category followed by a
                // filled one gives the kept category Number 2.
                int categoryNumber = 1;

                // Descendants includes nested Category elements, and each category's
                // Descendants("Topic") includes topics of categories nested inside it.
                var cats = from c in project.Descendants("Category")
                           select c;

                foreach (XElement cat in cats)
                {
                    Category category = new Category();
                    category.Name = cat.Attribute("Name") != null ? cat.Attribute("Name").Value : string.Empty;
                    category.Number = categoryNumber++;

                    int topicNumber = 1;
                    var topics = from c in cat.Descendants("Topic")
                                 select c;

                    foreach (XElement topicX in topics)
                    {
                        Topic loadedTopic = Storage.LoadFromIsolated(topicX.Attribute("ID") != null ? topicX.Attribute("ID").Value : null);
                        if (loadedTopic != null)
                        {
                            // we dont want to export the draft if drafs are not included
                            if (!loadedTopic.Draft || (loadedTopic.Draft && settings._Drafts))
                            {
                                // Numbering restarts at 1 in each category and counts only
                                // included topics. For example, if the first topic is an excluded
                                // draft, the next included topic gets 1.
                                loadedTopic.Number = topicNumber++;
                                category.Topics.Add(loadedTopic);
                            }
                        }
                    }

                    // we dont want to add categories that have no topics
                    if (category != null && category.Topics.Count > 0)
                        projectmodel.Categories.Add(category);
                }
            }            
        }

        /// <summary>
        /// Returns false for a missing or empty model, or when an exporter's Initialize or
        /// StartProject fails. Format names are compared in lower case.
        /// </summary>
        public bool Export(string format, string templatePath)
        {
            if (projectmodel == null)
                return false;

            if (projectmodel.Topics.Count <= 0 && projectmodel.Categories.Count <= 0)
                return false;

            if (format.ToLower() == "html")
            {
                // Create a unique folder for every project/topic published that has the same name
                var outputFolder = Storage.GetHelpBurnerFolder();
                string exportFolder = null;

                // The shell folder dialog is only tried out of browser with elevated permissions
                // and COM automation available, and never when copying to the clipboard.
                if (AutomationFactory.IsAvailable && Application.Current.IsRunningOutOfBrowser && Application.Current.HasElevatedPermissions && !settings.CopyToClipboard)
                {
                    try
                    {
                        dynamic app = AutomationFactory.CreateObject("Shell.Application");

                        dynamic folder = app.BrowseForFolder(0, "Select the folder to save the export", 17, outputFolder);
                        try
                        {
                            exportFolder = Path.Combine(outputFolder, folder.Self.Path);
                        }
                        catch
                        {
                            // If reading the chosen folder's path throws, the whole export is
                            // abandoned.
                            return false;
                        }
                    }
                    catch { }
                }

                if (exportFolder == null)
                {
                    exportFolder = Path.Combine(outputFolder, "HelpBurner");
                    if (settings.CopyToClipboard)
                        exportFolder = Path.Combine(outputFolder, "Clipboard");
                }

                // In topic mode the folder is named after the single topic; otherwise, or when a
                // topic request fell through to the project branch, it is named after the project.
                var title = (settings._WhatToPublishIndex != ExportType.ExportTopic || projectmodel.Topics.Count == 0) ? projectmodel.Name : projectmodel.Topics[0].Title;
                // Directory.CreateDirectory does nothing when the folder exists, so exporting the
                // same title again writes into the same subfolder.
                exportFolder = Path.Combine(exportFolder, title.MakeWebSafe());
                Directory.CreateDirectory(exportFolder);

                // Set only on the HTML path; other formats see whatever OutputFolder already
                // holds.
                settings.OutputFolder = exportFolder;
            }

            if (format.ToLower() == "html")
            {
                var exporter = new HtmlPreviewExport();
                if (!exporter.Initialize(format, settings))
                    return false;

                // Each exporter gets the same template name with the caller's path, and Initialize
                // must succeed before StartProject is called.
                if (!exporter.StartProject(projectmodel, new Template() { Name = "Good Looking", Path = templatePath }))
                    return false;
            }
            else if (format.ToLower() == "pdf")
            {
                var exporter = new PDFExport();
                if (!exporter.Initialize(format, settings))
                    return false;

                if (!exporter.StartProject(projectmodel, new Template() { Name = "Good Looking", Path = templatePath }))
                    return false;
            }
            else if (format.ToLower() == "metaweblog")
            {
                var exporter = new WordpressExport();

                // The XML-RPC endpoint is the account URL with "/xmlrpc.php" appended.
                exporter.XmlRpcUri = MetaWebLogAccount.Url + "/xmlrpc.php";
                exporter.Username = MetaWebLogAccount.UserName;
                exporter.Password = MetaWebLogAccount.Password;
                exporter.MetaWebLogAccount = MetaWebLogAccount;
                exporter.MetaWebLogCategory = MetaWebLogCategory;

                if (!exporter.Initialize(format, settings))
                   return false;

                if (!exporter.StartProject(projectmodel, new Template() { Name = "Good Looking", Path = templatePath }))
                    return false;
            }

            // Also returned for a format matching none of the branches, in which case nothing is
            // exported.
            return true;
        }
    }
}
