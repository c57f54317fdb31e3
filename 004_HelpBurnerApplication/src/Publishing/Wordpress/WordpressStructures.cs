/*
 * Value types carrying the XML-RPC structures exchanged with MetaWeblog, Blogger and WordPress
 * endpoints. Their field names follow the protocol's member names rather than C# naming style.
 * WordpressAPI sends Post and MediaObject and reads MediaObjectInfo and UserBlog from replies.
 */
namespace HelpBurnerApplication.Publishing.Wordpress
{
    /// <summary>
    /// Metaweblog (http://www.xmlrpc.com/metaWeblogApi) types
    /// </summary>

    public struct Post
    {
        /// <summary>
        /// The post body; title, categories and mt_keywords travel with it in the same struct
        /// passed to newPost and editPost.
        /// </summary>
        public string description;
        public string title;
        public string postid;
        public string[] categories;
        public string mt_keywords;
    }

    public struct Category
    {
        public string name;
        public string slug;
        public string parent_id;
        public string description;
    }

    /// <summary>
    /// Blogger (http://plant.blogger.com/api) types
    /// </summary>
    public struct MediaObject
    {
        public string name;
        public string type;
        /// <summary>
        /// Raw file contents; name and type go with them in the upload request that newMediaObject
        /// builds.
        /// </summary>
        public byte[] bits;
    }

    public struct MediaObjectInfo
    {
        /// <summary>
        /// Address of the uploaded file, which newMediaObject passes to its success callback; it is
        /// null in a default-constructed value.
        /// </summary>
        public string url;
    }

    public struct UserBlog
    {
        public string url;
        public string blogid;
        public string blogName;
    }

    /// <summary>
    /// wordpress (http://codex.wordpress.org/XML-RPC_Support#wp_ Methods) types
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms")]
    public struct UserInfo
    {
        public string url;
        public string blogid;
        public string blogName;
        public string firstname;
        public string lastname;
        public string email;
        public string nickname;
    }

    public struct TagInfo
    {
        public string id;
        public string name;
        public string count;
        public string slug;
        public string html_url;
        public string rss_url;
    }

    public struct CustomField
    {
        public string id;
        public string key;
        public string value;
    }

    public struct Page
    {
        /// <summary>
        /// DateTime is a value type, so this attribute is only metadata, and an unset field holds
        /// DateTime.MinValue rather than null.
        /// </summary>
        [System.ComponentModel.DefaultValue(null)]
        public System.DateTime dateCreated;
        public string userid;
        public int page_id;
        public string page_status;
        public string description;
        public string title;
        public string link;
        public string permaLink;
        public string[] categories;
        public string excerpt;
        public string text_more;
        public int mt_allow_comments;
        public int mt_allow_pings;
        public string wp_slug;
        public string wp_password;
        public string wp_author;
        public object wp_page_parent_id;
        public string wp_page_parent_title;
        public int wp_page_order;
        public string wp_author_id;
        public string wp_author_display_name;
        [System.ComponentModel.DefaultValue(null)]
        public System.DateTime date_created_gmt;
        /// <summary>
        /// Key/value pairs attached to the page, each with its own id.
        /// </summary>
        public CustomField[] custom_fields;
        public string wp_page_template;
    }

    public struct Comment
    {
        public System.DateTime date_created_gmt;
        public string user_id;
        public string comment_id;
        public string parent;
        public string status;
        public string content;
        public string link;
        public string post_id;
        public string post_title;
        public string author;
        public string author_url;
        public string author_email;
        public string author_ip;
        public string type;
    }

    public struct CommentFilter
    {
        public string status;
        public int post_id;
        public int number;
        public int offset;
    }
}
