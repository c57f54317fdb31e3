using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using HelpBurnerApplication.ViewModel;
using HelpBurnerApplication.Publishing.Wordpress;

namespace HelpBurnerApplication.Publishing
{
    /// <summary>
    /// Blog publisher over MetaWeblog XML-RPC: each topic's html from the HTML export, its images
    /// uploaded with newMediaObject, then one post per topic, edited when the library already holds
    /// the topic's post on this account.
    /// </summary>
    public class WordpressExport : HtmlPreviewExport
    {
        public string XmlRpcUri;
        public string Username;
        public string Password;
        public Account MetaWebLogAccount;
        public CategoryInfo MetaWebLogCategory;

        /// <summary>
        /// Filled by GetCategories before its success callback runs.
        /// </summary>
        public List<CategoryInfo> Categories = new List<CategoryInfo>();

        private WordpressAPI api;
        private string blogid;
        // set when an image of the topic being published could not be uploaded
        private bool imageFailed;

        public WordpressExport()
        {
            sExportType = "METAWEBLOG";
        }

        public void CanLogin(Action cb, Action err)
        {
            GetBlog(new WordpressAPI(XmlRpcUri), id => cb(), err);
        }

        public void GetCategories(Action success, Action fail)
        {
            WordpressAPI categoriesApi = new WordpressAPI(XmlRpcUri);
            GetBlog(categoriesApi, id => categoriesApi.getCategories(id, Username, Password, () =>
                {
                    Categories = categoriesApi.Categories;
                    success();
                }, fail), fail);
        }

        /// <summary>
        /// Starts the posts and returns; they go up one topic after another. Returns false only for
        /// a null project or one with no topic to publish.
        /// </summary>
        public override bool StartProject(Project project, Template template)
        {
            if (project == null)
            {
                return false;
            }

            // single-topic mode publishes the first topic, otherwise every topic of every category
            List<Topic> topics = settings._WhatToPublishIndex == ExportType.ExportTopic ? project.Topics.Take(1).ToList() : project.Categories.SelectMany(c => c.Topics).ToList();
            if (topics.Count == 0)
            {
                return false;
            }

            api = new WordpressAPI(XmlRpcUri);
            GetBlog(api, id =>
                {
                    blogid = id;
                    PublishTopic(topics, 0);
                }, () => Failed("publishing failed: could not log in to " + XmlRpcUri));
            return true;
        }

        // upload a topic's image; the uploaded file's address comes later through success
        //
        public override string GetImageUri(Topic topic, string exportPath, int count, Action<string, int> success)
        {
            // same name as the HTML export's copy: "setup-2.png" for image 2 of "setup.html"
            string imageFile = Path.GetFileNameWithoutExtension(GetFilename(topic)) + "-" + count.ToString() + Path.GetExtension(exportPath);
            MediaObject media = new MediaObject() { name = imageFile, type = "image/png", bits = File.ReadAllBytes(exportPath) };

            // A failed upload still counts as done, so the wait for the topic's images ends; the
            // post is then held back.
            api.newMediaObject(blogid, Username, Password, media, count, success, () =>
                {
                    imageFailed = true;
                    success(null, count);
                });

            // null leaves the place holder for the success callback to fill
            return null;
        }

        private void PublishTopic(List<Topic> topics, int index)
        {
            if (index >= topics.Count)
            {
                return;
            }
            Topic topic = topics[index];

            ProgressHelper.ShowPublishProgress("publishing " + topic.Title + "...");

            imageFailed = false;
            GenerateHtml(topic, IsBlog: true, success: html =>
                {
                    if (imageFailed)
                    {
                        Failed("publishing " + topic.Title + " failed: an image could not be uploaded");
                        return;
                    }

                    // In metaWeblog the category goes by name. A draft topic goes up unpublished.
                    Post post = new Post()
                    {
                        title = topic.Title,
                        description = html,
                        categories = MetaWebLogCategory.categoryName != null ? new string[] { MetaWebLogCategory.categoryName } : new string[0],
                        mt_keywords = string.Join(",", topic.Tags)
                    };

                    XElement xtopic = Library.GetTopic(topic.Folder);
                    Action posted = () =>
                        {
                            // the library keeps the account and post id, so the next publish edits the post
                            Library.UpdateTopicBlogPostID(xtopic, MetaWebLogAccount.ID, api.newPostID);
                            PublishTopic(topics, index + 1);
                        };
                    Action fail = () => Failed("publishing " + topic.Title + " failed");

                    // A post id counts only for the account it was made on.
                    string postid = xtopic != null && (string)xtopic.Attribute("BlogID") == MetaWebLogAccount.ID ? (string)xtopic.Attribute("BlogPostID") : null;
                    if (!string.IsNullOrEmpty(postid))
                    {
                        api.editPost(postid, Username, Password, post, !topic.Draft, posted, fail);
                    }
                    else
                    {
                        api.newPost(blogid, Username, Password, post, !topic.Draft, posted, fail);
                    }
                });
        }

        // ask the endpoint for the user's blogs and hand on the first one's id; any failure calls fail
        //
        private void GetBlog(WordpressAPI blogApi, Action<string> success, Action fail)
        {
            try
            {
                // blogger.getUsersBlogs takes an application key first, which the blog ignores
                blogApi.getUserBlogs("", Username, Password, () =>
                    {
                        if (blogApi.Blogs != null && blogApi.Blogs.Count > 0)
                        {
                            success(blogApi.Blogs[0].blogid);
                        }
                        else
                        {
                            fail();
                        }
                    }, fail);
            }
            catch
            {
                // an address that is not an absolute http address throws before any request
                Deployment.Current.Dispatcher.BeginInvoke(fail);
            }
        }

        // the message stays up with the Done button
        //
        private void Failed(string message)
        {
            ProgressHelper.ShowPublishProgress(message);
            ProgressHelper.HidePublishProgress();
        }
    }
}
