/*
 * Wraps a blog's XML-RPC endpoint. Each public method builds an XmlRpcRequest on the shared
 * service, attaches a completion handler and calls Execute, returning before the reply arrives.
 * The handler checks the reply for a Fault. On success it stores the result in a public field
 * (Blogs, Categories, newPostID or ImageInfo) and then queues the success callback on the UI
 * dispatcher; otherwise it queues fail. Callers should therefore read those fields inside their
 * callbacks, not right after the call. The fields belong to the instance, so two overlapping calls
 * of the same kind overwrite each other's results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using HelpBurnerApplication.Publishing.Helpers;
using System.Windows.Threading;


namespace HelpBurnerApplication.Publishing.Wordpress
{
    /// <summary>
    /// <see cref="http://codex.wordpress.org/XML-RPC_wp"/>
    /// </summary>
    public class WordpressAPI
    {
        /// <summary>
        /// Created once from the URI given to the constructor; every request this class makes goes
        /// through it.
        /// </summary>
        XmlRpcService service;

        /// <summary>
        /// Id of the post last created by newPost or edited by editPost; set to null after either
        /// one fails.
        /// </summary>
        public string newPostID;
        /// <summary>
        /// Result of the last media upload; on a failed upload it is reset to a default value whose
        /// url is null.
        /// </summary>
        public MediaObjectInfo ImageInfo;
        /// <summary>
        /// Replaced, not refilled, when getUserBlogs succeeds, so a reference taken before the call
        /// keeps pointing at the old, emptied list.
        /// </summary>
        public List<UserBlog> Blogs = new List<UserBlog>();
        /// <summary>
        /// Works like Blogs: emptied when getCategories starts and swapped for a new list on
        /// success.
        /// </summary>
        public List<CategoryInfo> Categories = new List<CategoryInfo>();

        public WordpressAPI(string uri)
        {
            service = new XmlRpcService(uri);
        }

        public void getUserBlogs(string blogid, string username, string password, Action success = null, Action fail = null)
        {
            // Emptied up front, so after a fault Blogs is empty rather than holding earlier
            // results.
            Blogs.Clear();

            XmlRpcRequest req = new XmlRpcRequest(
            service, "blogger.getUsersBlogs",
            new object[] { blogid, username, password });
            req.XmlRpcCallCompleteHandler += (response, userState) =>
            {
                Fault f = ResponseFault(response, userState);
                if (f == null)
                {
                    // The list is assigned before the callback is queued, so a success handler
                    // running on the dispatcher already sees the new Blogs.
                    Blogs = (List<UserBlog>)response.TryCast(typeof(List<UserBlog>));
                    if (success != null)
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            success();
                        });
                    }
                }
                else
                {
                    if (fail != null)
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            fail();
                        });
                    }
                }
            };
            // The handler is attached before Execute so that it is in place whenever the reply
            // comes back.
            req.Execute();
        }
		
		
		public void getCategories(string blogid, string username, string password, Action success = null, Action fail = null)
        {
            // As in getUserBlogs, callers see an empty list if this request fails.
            Categories.Clear();

            XmlRpcRequest req = new XmlRpcRequest(
            service, "metaWeblog.getCategories",
            new object[] { blogid, username, password });
            req.XmlRpcCallCompleteHandler += (response, userState) =>
            {
                Fault f = ResponseFault(response, userState);
                if (f == null)
                {
                    Categories = (List<CategoryInfo>)response.TryCast(typeof(List<CategoryInfo>));
                    if (success != null)
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            success();
                        });
                    }
                }
                else
                {
                    if (fail != null)
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            fail();
                        });
                    }
                }
            };
            req.Execute();
        }

        /// <summary>
        /// Creates a new post in the specified user's blog.  To publish a post to WordPress, the "publish" field in "content" is
        /// a boolean true/false.
        /// </summary>
        /// <param name="success"></param>
        /// <param name="fail"></param>
        public void newPost(string blogid, string username, string password, Post content, bool publish, Action success = null, Action fail=null)
        {
            // The publish flag travels as its own parameter after content, because Post has no
            // field for it.
            XmlRpcRequest req = new XmlRpcRequest(
            service, "metaWeblog.newPost",
            new object[] { blogid, username, password, content, publish });
            req.XmlRpcCallCompleteHandler += new XmlRpcCallComplete(req_XmlRpcCallCompleteHandler);
            req.XmlRpcCallCompleteHandler += (response, userState) =>
            {
                // Progress is hidden before the fault check, so it disappears whether the post
                // succeeded or failed.
                ProgressHelper.HidePublishProgress();
                Fault f = ResponseFault(response, userState);
                if (f == null)
                {
                    // On success the reply is the new post's id, read as a string.
                    newPostID = (string)response.TryCast(typeof(string));
                    if (success != null)
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            success();
                        });
                    }
                }
                else
                {
                    // Cleared on a fault, so a stale id from an earlier post is not taken for this
                    // one.
                    newPostID = null;
                    if (fail != null)
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            fail();
                        });
                    }
                }
            };
            req.Execute();
        }

        /// <summary>
        /// Fetches a specified post (via id) from the user's blog in its latest form.
        /// </summary>
        /// <param name="postid"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        public void getPost(string postid, string username, string password, Action success = null, Action fail=null)
        {
            XmlRpcRequest req = new XmlRpcRequest(
            service, "metaWeblog.getPost",
            new object[] { postid, username, password });
            req.XmlRpcCallCompleteHandler += (response, userState) =>
            {
                Fault f = ResponseFault(response, userState);
                if (f == null)
                {
                    // The returned post is not stored anywhere; success only tells the caller that
                    // no fault came back.
                    if (success != null)
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            success();
                        });
                    }
                }
                else
                {
                    if (fail != null)
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            fail();
                        });
                    }
                }
            };
            req.Execute();
        }

        /// <summary>
        /// Edits a specified post in the blog.  To publish a post to WordPress, the "publish" field in "content" is
        /// a boolean true/false.
        /// </summary>
        /// <param name="postid"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="content"></param>
        /// <param name="success"></param>
        /// <param name="fail"></param>
        public void editPost(string postid, string username, string password, Post content, bool publish, Action success = null, Action fail=null)
        {
            // Names an existing post by postid rather than a blog by blogid.
            XmlRpcRequest req = new XmlRpcRequest(
            service, "metaWeblog.editPost",
            new object[] { postid, username, password, content, publish });
            req.XmlRpcCallCompleteHandler += new XmlRpcCallComplete(req_XmlRpcCallCompleteHandler);
            req.XmlRpcCallCompleteHandler += (response, userState) =>
            {
                ProgressHelper.HidePublishProgress();
                Fault f = ResponseFault(response, userState);
                if (f == null)
                {
                    // The id is taken from the postid argument, not from the reply, so callers can
                    // read newPostID the same way after newPost or editPost.
                    newPostID = postid;
                    if (success != null)
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            success();
                        });
                    }
                }
                else
                {
                    newPostID = null;
                    if (fail != null)
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            fail();
                        });
                    }
                }
            };
            req.Execute();
        }

        /// <summary>
        /// Uploads a file to the site's webserver.
        /// </summary>
        /// <remarks>
        /// <para>No standards for security or file size are defined here.</para>
        /// <para>Common return files are "upload failed" or "Invalid filename".</para>
        /// </remarks>
        public void newMediaObject(string blogid, string username, string password, MediaObject mediaObject, int imageNumber, Action<string,int> success = null, Action fail = null)
        {
            // imageNumber is not sent to the server; it is only handed back to success, so the
            // caller can tell which of several uploads finished.
            XmlRpcRequest req = new XmlRpcRequest(
            service, "metaWeblog.newMediaObject",
            new object[] { blogid, username, password, mediaObject });
            req.XmlRpcCallCompleteHandler += (response, userState) =>
            {
                Fault f = ResponseFault(response, userState);
                if (f == null)
                {
                    ImageInfo = (MediaObjectInfo)response.TryCast(typeof(MediaObjectInfo));
                    // This upload's url is taken now: the shared ImageInfo may hold another
                    // upload's result by the time the dispatcher runs the callback.
                    string url = ImageInfo.url;
                    if (success != null)
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            success(url, imageNumber);
                        });
                    }
                }
                else
                {
                    ImageInfo = new MediaObjectInfo();
                    if (fail != null)
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            fail();
                        });
                    }
                }
            };
            req.Execute();
        }

        /// <summary>
        /// A fault is found by asking the response to cast itself to Fault, and a null result
        /// counts as success; userState is not used.
        /// </summary>
        private Fault ResponseFault(XmlRpcResponse response, object userState)
        {
            return (Fault)response.TryCast(typeof(Fault));
        }

        void req_XmlRpcCallCompleteHandler(XmlRpcResponse response, object userState)
        {
            Fault f = (Fault)response.TryCast(typeof(Fault));
            if (f != null)
            {
                int i = f.FaultCode;
            }
        }
    }
}
