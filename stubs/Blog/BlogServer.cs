// Stands in for a WordPress / MetaWeblog blog: an XML-RPC server answering the calls WordpressAPI makes, with posts, categories and media kept in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Blog
{
    public class BlogPost
    {
        public string Id;
        public string Title;
        public string Description;
        public string[] Categories = new string[0];
        public string Keywords;
        public bool Published;
        public DateTime DateCreated;
    }

    public class MediaFile
    {
        public string Name;
        public string Type;
        public byte[] Bits;
        public string Url;
    }

    /// <summary>
    /// One blog on 127.0.0.1: POST /xmlrpc.php (the account's Url followed by "/xmlrpc.php", as the program calls it)
    /// takes XML-RPC calls, GET of a media URL returns the uploaded file.
    /// Requests are handled one at a time on a background thread.
    /// </summary>
    public class BlogServer
    {
        public string User;
        public string Password;
        public string BlogName = "Help Blog";
        public List<string> Categories = new List<string> { "Uncategorized", "Help", "News" };
        public List<BlogPost> Posts = new List<BlogPost>();
        public List<MediaFile> Media = new List<MediaFile>();
        // false answers with no whitespace between elements, as some servers do
        public bool Indented = true;

        HttpListener listener;
        Thread thread;

        public BlogServer(string user, string password)
        {
            User = user;
            Password = password;
        }

        public int Port { get; private set; }
        public string BaseUrl { get { return "http://127.0.0.1:" + Port + "/"; } }
        public string XmlRpcUrl { get { return BaseUrl + "xmlrpc.php"; } }

        /// <summary>
        /// Port 0 takes a free port; Port tells which.
        /// </summary>
        public void Start(int port)
        {
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            listener = new HttpListener();
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            thread = new Thread(Loop) { IsBackground = true, Name = "BlogServer" };
            thread.Start();
        }

        public void Stop()
        {
            listener.Close();
            thread.Join();
        }

        void Loop()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                try { Handle(context); }
                catch (Exception ex) { Console.Error.WriteLine(ex); }
                finally { context.Response.Close(); }
            }
        }

        void Handle(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            if (context.Request.HttpMethod == "GET")
            {
                string path = context.Request.RawUrl.Split('?')[0];
                MediaFile file;
                lock (this)
                    file = Media.Find(m => new Uri(m.Url).AbsolutePath == path);
                if (file == null)
                {
                    response.StatusCode = 404;
                    return;
                }
                response.ContentType = file.Type;
                response.OutputStream.Write(file.Bits, 0, file.Bits.Length);
                return;
            }

            XElement result;
            try
            {
                XDocument call = XDocument.Load(context.Request.InputStream);
                string method = (string)call.Root.Element("methodName");
                List<object> args = call.Root.Elements("params").Elements("param")
                    .Select(p => ParseValue(p.Element("value"))).ToList();
                lock (this)
                    result = new XElement("params", new XElement("param", ValueXml(Call(method, args))));
            }
            catch (BlogFault fault)
            {
                result = Fault(fault.Code, fault.Message);
            }
            catch (Exception ex)
            {
                result = Fault(-32700, "parse error: " + ex.Message);
            }
            byte[] body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?>\n" + new XElement("methodResponse", result).ToString(Indented ? SaveOptions.None : SaveOptions.DisableFormatting));
            response.ContentType = "text/xml";
            response.OutputStream.Write(body, 0, body.Length);
        }

        /// <summary>
        /// Only five methods answer, each after checking the user and password in parameters two
        /// and three. WordPress answers many more, such as the wp.* family, which here all get
        /// fault -32601.
        /// </summary>
        object Call(string method, List<object> args)
        {
            if (args.Count < 3)
                throw new BlogFault(-32602, "too few parameters");
            if ((args[1] as string) != User || (args[2] as string) != Password)
                throw new BlogFault(403, "Incorrect username or password.");
            switch (method)
            {
                case "blogger.getUsersBlogs":
                    return new List<object> { new Dictionary<string, object> {
                        { "url", BaseUrl }, { "blogid", "1" }, { "blogName", BlogName } } };
                case "metaWeblog.getCategories":
                    return Categories.Select((c, i) => (object)new Dictionary<string, object> {
                        { "categoryId", (i + 1).ToString() }, { "parentId", "0" }, { "categoryName", c },
                        { "title", c }, { "description", c },
                        { "htmlUrl", BaseUrl + "category/" + Uri.EscapeDataString(c) },
                        { "rssUrl", BaseUrl + "category/" + Uri.EscapeDataString(c) + "/feed" } }).ToList();
                case "metaWeblog.newPost":
                    // The creation time is always the moment of the call; a dateCreated member in
                    // the content struct is ignored here, whereas WordPress uses it as the post
                    // date.
                    BlogPost post = new BlogPost { Id = (Posts.Count + 1).ToString(), DateCreated = DateTime.Now };
                    Fill(post, args);
                    Posts.Add(post);
                    return post.Id;
                case "metaWeblog.editPost":
                    Fill(FindPost(args[0]), args);
                    return true;
                case "metaWeblog.getPost":
                    BlogPost found = FindPost(args[0]);
                    return new Dictionary<string, object> {
                        { "postid", found.Id }, { "title", found.Title }, { "description", found.Description },
                        { "categories", found.Categories.Cast<object>().ToList() }, { "mt_keywords", found.Keywords },
                        { "post_status", found.Published ? "publish" : "draft" }, { "dateCreated", found.DateCreated } };
                case "metaWeblog.newMediaObject":
                    Dictionary<string, object> media = Arg<Dictionary<string, object>>(args, 3);
                    string name = Member(media, "name");
                    MediaFile file = new MediaFile { Name = name, Type = Member(media, "type"), Bits = media.TryGetValue("bits", out object bits) ? bits as byte[] : null };
                    if (string.IsNullOrEmpty(name) || file.Bits == null)
                        throw new BlogFault(500, "Invalid filename or no bits");
                    // Media URLs take the form BaseUrl/media/N/escaped-name, unlike WordPress,
                    // which places uploads under its wp-content/uploads folder. The GET branch of
                    // Handle serves them from memory by matching the URL path.
                    file.Url = BaseUrl + "media/" + (Media.Count + 1) + "/" + Uri.EscapeDataString(name);
                    Media.Add(file);
                    return new Dictionary<string, object> { { "file", name }, { "url", file.Url }, { "type", file.Type ?? "" } };
                default:
                    throw new BlogFault(-32601, "server error. requested method " + method + " does not exist.");
            }
        }

        BlogPost FindPost(object id)
        {
            BlogPost post = Posts.Find(p => p.Id == id as string);
            if (post == null)
                throw new BlogFault(404, "Invalid post ID.");
            return post;
        }

        /// <summary>
        /// newPost and editPost: (id, user, password, content struct, publish).
        /// </summary>
        void Fill(BlogPost post, List<object> args)
        {
            Dictionary<string, object> content = Arg<Dictionary<string, object>>(args, 3);
            post.Title = Member(content, "title");
            post.Description = Member(content, "description");
            post.Keywords = Member(content, "mt_keywords");
            if (content.TryGetValue("categories", out object categories) && categories is List<object>)
                post.Categories = ((List<object>)categories).Select(c => c as string).ToArray();
            post.Published = args.Count > 4 && args[4] is bool && (bool)args[4];
        }

        static T Arg<T>(List<object> args, int index) where T : class
        {
            T value = args.Count > index ? args[index] as T : null;
            if (value == null)
                throw new BlogFault(-32602, "parameter " + (index + 1) + " missing or of the wrong type");
            return value;
        }

        static string Member(Dictionary<string, object> d, string name)
        {
            return d.TryGetValue(name, out object value) ? value as string : null;
        }

        static object ParseValue(XElement value)
        {
            XElement typed = value.Elements().FirstOrDefault();
            if (typed == null)
                return value.Value;
            switch (typed.Name.LocalName)
            {
                case "i4":
                case "int": return int.Parse(typed.Value.Trim(), CultureInfo.InvariantCulture);
                case "boolean": return typed.Value.Trim() == "1" || typed.Value.Trim() == "true";
                case "double": return double.Parse(typed.Value.Trim(), CultureInfo.InvariantCulture);
                case "base64": return Convert.FromBase64String(typed.Value);
                case "nil": return null;
                case "array": return typed.Elements("data").Elements("value").Select(ParseValue).ToList();
                case "struct":
                    return typed.Elements("member").ToDictionary(m => (string)m.Element("name"), m => ParseValue(m.Element("value")));
                default: return typed.Value; // string, dateTime.iso8601
            }
        }

        /// <summary>
        /// Strings always carry their string tag: WordpressAPI's reader needs a type tag on every value.
        /// </summary>
        static XElement ValueXml(object o)
        {
            XElement typed;
            if (o is bool)
                typed = new XElement("boolean", (bool)o ? "1" : "0");
            else if (o is int)
                typed = new XElement("int", o.ToString());
            else if (o is DateTime)
                typed = new XElement("dateTime.iso8601", ((DateTime)o).ToString("yyyyMMdd'T'HH:mm:ss", CultureInfo.InvariantCulture));
            else if (o is Dictionary<string, object>)
                typed = new XElement("struct", ((Dictionary<string, object>)o).Select(kv =>
                    new XElement("member", new XElement("name", kv.Key), ValueXml(kv.Value))));
            else if (o is IList)
                typed = new XElement("array", new XElement("data", ((IList)o).Cast<object>().Select(ValueXml)));
            else
                typed = new XElement("string", (o as string) ?? "");
            return new XElement("value", typed);
        }

        static XElement Fault(int code, string message)
        {
            return new XElement("fault", ValueXml(new Dictionary<string, object> {
                { "faultCode", code }, { "faultString", message } }));
        }

        class BlogFault : Exception
        {
            public int Code;
            public BlogFault(int code, string message) : base(message) { Code = code; }
        }
    }
}
