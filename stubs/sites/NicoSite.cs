// Stand-in for the niconico site (not the real service): sign-in (the configured account passes,
// anything else gets the site's error text), watch page, getflv, getthreadkey, getpostkey,
// getthumbinfo and the message server. It holds the comments of each video, seeded from
// nico-data.xml, answers thread requests with the newest N of them, stores posted chats and counts
// them (last_res) and the views.
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Xml;
using System.Xml.Linq;

/// <summary>
/// Answers the niconico requests that StandInServer routes here, each one under a single lock, so
/// the video and session tables never change while a request is being answered. The constructor
/// reads the data file once and indexes each video twice. The watch, getflv and thumbinfo paths
/// look a video up by its id; getthreadkey, getpostkey and message-server packets look it up by its
/// thread. Sign-in puts a random session value in the session table, and getflv and getpostkey
/// refuse callers whose cookie carries none. Thread and post keys come from SHA-256 over a secret
/// made fresh for each instance, so keys from an earlier run stop matching. The ticket comes from
/// string.GetHashCode, which .NET randomizes per process, so it also changes on each run. A post is
/// stored only if it carries the thread's ticket and the post key for block last_res / 100. For
/// example, with last_res 250 that is the key of block 2, and the new chat is numbered 251.
/// </summary>
public class NicoSite
{
    class Chat
    {
        public int No, Vpos;
        public long Date;
        public string UserId, Mail, Text;
    }

    class Video
    {
        public string Id, Thread, Title, Ticket;
        public int Length, Views, Mylist;
        public List<string> Tags = new List<string>();
        public List<Chat> Chats = new List<Chat>();
        public bool IsChannel { get { return char.IsDigit(Id[0]); } }
    }

    const string MessageServer = "http://msg.nicovideo.jp/10/api/";
    const string PlayerUrl = "http://res.nimg.jp/swf/player/nicoplayer.swf?ts=1234567890";
    const string SessionCookie = "user_session";

    readonly string account, password;
    readonly string secret = Guid.NewGuid().ToString("N");
    readonly Dictionary<string, Video> videos = new Dictionary<string, Video>();
    readonly Dictionary<string, Video> threads = new Dictionary<string, Video>();
    readonly Dictionary<string, int> sessions = new Dictionary<string, int>();
    readonly object lockObj = new object();

    public NicoSite(string dataFile, string account, string password)
    {
        this.account = account;
        this.password = password;
        foreach (XElement v in XDocument.Load(dataFile).Root.Elements("video"))
        {
            var video = new Video
            {
                Id = (string)v.Attribute("id"),
                Thread = (string)v.Attribute("thread"),
                Title = (string)v.Attribute("title"),
                Length = (int)v.Attribute("length"),
                Mylist = (int?)v.Attribute("mylist") ?? 0,
                Ticket = "0x" + ((string)v.Attribute("thread")).GetHashCode().ToString("x8"),
            };
            video.Tags.AddRange(v.Elements("tag").Select(t => t.Value));
            foreach (XElement c in v.Elements("chat"))
            {
                video.Chats.Add(new Chat
                {
                    No = (int)c.Attribute("no"),
                    Vpos = (int)c.Attribute("vpos"),
                    Date = (long?)c.Attribute("date") ?? 0,
                    UserId = (string)c.Attribute("user_id"),
                    Mail = (string)c.Attribute("mail") ?? "",
                    Text = c.Value,
                });
            }
            videos[video.Id] = video;
            threads[video.Thread] = video;
        }
    }

    public HttpResponseInfo Handle(HttpRequestInfo req)
    {
        lock (lockObj)
        {
            var query = HttpRequestInfo.ParseForm(req.Query, Encoding.UTF8);
            switch (req.Host)
            {
                case "secure.nicovideo.jp":
                    if (req.Path == "/secure/login") return Login(req);
                    break;
                case "www.nicovideo.jp":
                    if (req.Path.StartsWith("/watch/")) return Watch(req.Path.Substring("/watch/".Length));
                    break;
                case "flapi.nicovideo.jp":
                    if (req.Path == "/api/getflv") return GetFlv(req, query);
                    if (req.Path == "/api/getthreadkey") return GetThreadKey(query);
                    if (req.Path == "/api/getpostkey/") return GetPostKey(req, query);
                    break;
                case "ext.nicovideo.jp":
                    if (req.Path.StartsWith("/api/getthumbinfo/")) return ThumbInfo(req.Path.Substring("/api/getthumbinfo/".Length));
                    break;
                case "msg.nicovideo.jp":
                    if (req.Method == "POST") return MessageServerPost(req);
                    break;
            }
            return HttpResponseInfo.NotFound();
        }
    }

    HttpResponseInfo Login(HttpRequestInfo req)
    {
        var form = HttpRequestInfo.ParseForm(req.BodyText, Encoding.UTF8);
        string mail, pw;
        form.TryGetValue("mail", out mail);
        form.TryGetValue("password", out pw);
        if (mail != account || pw != password)
        {
            return HttpResponseInfo.Text("<html><body><div class=\"notice error\">メールアドレスまたはパスワードが間違っています</div></body></html>", "text/html; charset=utf-8");
        }
        string session = SessionCookie + "_" + Guid.NewGuid().ToString("N");
        sessions[session] = 1000 + sessions.Count;
        var res = HttpResponseInfo.Text("<html><body>ログインしました</body></html>", "text/html; charset=utf-8");
        res.Headers.Add(new KeyValuePair<string, string>("Set-Cookie", SessionCookie + "=" + session + "; path=/; domain=.nicovideo.jp"));
        return res;
    }

    int? UserId(HttpRequestInfo req)
    {
        string session = req.Cookie(SessionCookie);
        int id;
        return session != null && sessions.TryGetValue(session, out id) ? id : (int?)null;
    }

    HttpResponseInfo Watch(string id)
    {
        Video video;
        if (!videos.TryGetValue(id, out video)) return HttpResponseInfo.NotFound();
        return HttpResponseInfo.Text("<html><head><title>" + HttpUtility.HtmlEncode(video.Title) + "</title></head><body>"
            + "<embed src=\"" + PlayerUrl + "\" type=\"application/x-shockwave-flash\"></body></html>", "text/html; charset=utf-8");
    }

    HttpResponseInfo GetFlv(HttpRequestInfo req, Dictionary<string, string> query)
    {
        string id;
        if (!query.TryGetValue("v", out id))
        {
            HttpRequestInfo.ParseForm(req.BodyText, Encoding.UTF8).TryGetValue("v", out id);
        }
        int? user = UserId(req);
        Video video;
        if (user == null) return HttpResponseInfo.Text("closed=1&done=true");
        if (id == null || !videos.TryGetValue(id, out video)) return HttpResponseInfo.Text("error=invalid_v1&done=true");
        video.Views++;
        return HttpResponseInfo.Text("thread_id=" + video.Thread + "&l=" + video.Length
            + "&url=" + HttpUtility.UrlEncode("http://smile.nicovideo.jp/smile?m=" + video.Thread)
            + "&ms=" + HttpUtility.UrlEncode(MessageServer) + "&user_id=" + user + "&is_premium=0");
    }

    string Key(string kind, string thread, int block)
    {
        byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(secret + kind + thread + "/" + block));
        return Convert.ToHexString(hash, 0, 12).ToLowerInvariant();
    }

    HttpResponseInfo GetThreadKey(Dictionary<string, string> query)
    {
        string thread;
        if (!query.TryGetValue("thread", out thread) || !threads.ContainsKey(thread)) return HttpResponseInfo.Text("");
        return HttpResponseInfo.Text("threadkey=" + Key("threadkey", thread, 0) + "&force_184=1");
    }

    HttpResponseInfo GetPostKey(HttpRequestInfo req, Dictionary<string, string> query)
    {
        string thread, block;
        if (UserId(req) == null || !query.TryGetValue("thread", out thread) || !threads.ContainsKey(thread)
            || !query.TryGetValue("block_no", out block))
        {
            return HttpResponseInfo.Text("");
        }
        return HttpResponseInfo.Text("postkey=" + HttpUtility.UrlEncode(Key("postkey", thread, int.Parse(block))));
    }

    HttpResponseInfo ThumbInfo(string id)
    {
        Video video;
        if (!videos.TryGetValue(id, out video))
        {
            return HttpResponseInfo.Text("<?xml version=\"1.0\" encoding=\"UTF-8\"?><nicovideo_thumb_response status=\"fail\"><error><code>NOT_FOUND</code></error></nicovideo_thumb_response>", "text/xml; charset=utf-8");
        }
        var tags = new XElement("tags", new XAttribute("domain", "jp"), video.Tags.Select(t => new XElement("tag", t)));
        var thumb = new XElement("nicovideo_thumb_response", new XAttribute("status", "ok"),
            new XElement("thumb",
                new XElement("video_id", video.Id),
                new XElement("title", video.Title),
                new XElement("length", (video.Length / 60) + ":" + (video.Length % 60).ToString("00")),
                new XElement("view_counter", video.Views),
                new XElement("comment_num", video.Chats.Count),
                new XElement("mylist_counter", video.Mylist),
                tags));
        return Xml(thumb);
    }

    static HttpResponseInfo Xml(XElement root)
    {
        return HttpResponseInfo.Text("<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + root.ToString(SaveOptions.DisableFormatting), "text/xml; charset=utf-8");
    }

    HttpResponseInfo MessageServerPost(HttpRequestInfo req)
    {
        XElement packet = XElement.Parse(req.BodyText);
        if (packet.Name == "chat") return PostChat(packet);
        XElement chatElement = packet.Element("chat");
        if (chatElement != null) return PostChat(chatElement);

        XElement threadElement = packet.Element("thread");
        Video video;
        if (threadElement == null || !threads.TryGetValue((string)threadElement.Attribute("thread") ?? "", out video))
        {
            return Xml(new XElement("packet", new XElement("thread", new XAttribute("resultcode", "1"))));
        }
        int count;
        XElement leaves = packet.Element("thread_leaves");
        if (leaves != null)
        {
            // thread_leaves "0-{minutes}:100,{newest}": the channel form, keyed by threadkey
            if ((string)threadElement.Attribute("threadkey") != Key("threadkey", video.Thread, 0))
            {
                return Xml(new XElement("packet", new XElement("thread", new XAttribute("resultcode", "11"), new XAttribute("thread", video.Thread))));
            }
            count = int.Parse(leaves.Value.Substring(leaves.Value.LastIndexOf(',') + 1));
        }
        else
        {
            count = -int.Parse((string)threadElement.Attribute("res_from") ?? "-1000");
        }
        var result = new XElement("packet",
            new XElement("thread", new XAttribute("resultcode", "0"), new XAttribute("thread", video.Thread),
                // a thread with no comments has no last_res
                video.Chats.Count == 0 ? null : new XAttribute("last_res", LastRes(video)), new XAttribute("ticket", video.Ticket),
                new XAttribute("revision", "1"), new XAttribute("server_time", DateTimeOffset.UtcNow.ToUnixTimeSeconds())),
            new XElement("view_counter", new XAttribute("video", video.Views), new XAttribute("id", video.Id), new XAttribute("mylist", video.Mylist)));
        foreach (Chat chat in video.Chats.OrderBy(c => c.No).Skip(Math.Max(0, video.Chats.Count - count)))
        {
            result.Add(new XElement("chat", new XAttribute("thread", video.Thread), new XAttribute("no", chat.No),
                new XAttribute("vpos", chat.Vpos), new XAttribute("date", chat.Date), new XAttribute("mail", chat.Mail),
                new XAttribute("user_id", chat.UserId), chat.Text));
        }
        return Xml(result);
    }

    static int LastRes(Video video)
    {
        return video.Chats.Count == 0 ? 0 : video.Chats.Max(c => c.No);
    }

    HttpResponseInfo PostChat(XElement chat)
    {
        string thread = (string)chat.Attribute("thread") ?? "";
        Video video;
        if (!threads.TryGetValue(thread, out video))
        {
            return Xml(new XElement("chat_result", new XAttribute("thread", thread), new XAttribute("status", "2")));
        }
        // the post key is valid for the block of the thread's current last_res
        string status = (string)chat.Attribute("ticket") != video.Ticket ? "3"
            : (string)chat.Attribute("postkey") != Key("postkey", thread, LastRes(video) / 100) ? "4" : "0";
        var result = new XElement("chat_result", new XAttribute("thread", thread), new XAttribute("status", status));
        if (status == "0")
        {
            var stored = new Chat
            {
                No = LastRes(video) + 1,
                Vpos = int.Parse((string)chat.Attribute("vpos") ?? "0"),
                Date = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                UserId = (string)chat.Attribute("user_id") ?? "",
                Mail = (string)chat.Attribute("mail") ?? "",
                Text = chat.Value,
            };
            video.Chats.Add(stored);
            result.Add(new XAttribute("no", stored.No));
        }
        return Xml(result);
    }
}
