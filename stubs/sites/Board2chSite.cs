// Stand-in for the 2ch boards (not the real sites): bbsmenu.html for the menu hosts
// (menu.2ch.net, menu.2ch.sc, menu.open2ch.net), each board's subject.txt (with ETag and 304),
// the threads' dat files with Range reads (206 from the asked byte) and bbs.cgi posts, answered
// in Shift_JIS. Boards and threads are seeded from 2ch-data.txt. A post from a client without the
// confirm cookie gets the confirm page (marker, Set-Cookie PON/HAP, hidden field); the repost
// with them is appended to the thread; an empty message, or a post without a Referer, gets the
// error page.
using System.Security.Cryptography;
using System.Text;

public class Board2chSite
{
    class Thread2ch
    {
        public string Key, Title;
        public List<string> Lines = new List<string>();   // name<>mail<>date ID<>body
    }

    class Board
    {
        public string Host, Name, Title, Category;
        public List<Thread2ch> Threads = new List<Thread2ch>();
        public string Url { get { return "http://" + Host + "/" + Name + "/"; } }
    }

    const string HiddenName = "yuki";
    const string HiddenValue = "akari";

    readonly List<Board> boards = new List<Board>();
    readonly HashSet<string> issuedPon = new HashSet<string>();
    readonly Encoding sjis;
    readonly object lockObj = new object();

    /// <summary>
    /// 2ch-data.txt: "category NAME", "board HOST DIR TITLE", "thread KEY TITLE", then the thread's
    /// lines "name&lt;&gt;mail&lt;&gt;date ID&lt;&gt;body".
    /// </summary>
    public Board2chSite(string dataFile)
    {
        sjis = Encoding.GetEncoding("shift_jis");
        string category = "";
        Board board = null;
        Thread2ch thread = null;
        foreach (string raw in File.ReadAllLines(dataFile, Encoding.UTF8))
        {
            string line = raw.TrimEnd();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            string[] parts = line.Split(' ', 4);
            if (parts[0] == "category") category = line.Substring("category ".Length);
            else if (parts[0] == "board") boards.Add(board = new Board { Host = parts[1], Name = parts[2], Title = parts[3], Category = category });
            else if (parts[0] == "thread") board.Threads.Add(thread = new Thread2ch { Key = parts[1], Title = line.Substring(("thread " + parts[1] + " ").Length) });
            else thread.Lines.Add(line);
        }
    }

    public HttpResponseInfo Handle(HttpRequestInfo req)
    {
        lock (lockObj)
        {
            if (req.Host.StartsWith("menu.") && req.Path == "/bbsmenu.html") return Menu(req.Host.Substring("menu.".Length));
            if (req.Path == "/test/bbs.cgi" && req.Method == "POST") return Post(req);
            string[] path = req.Path.Trim('/').Split('/');
            Board board = boards.FirstOrDefault(b => b.Host == req.Host && path.Length > 0 && b.Name == path[0]);
            if (board == null) return HttpResponseInfo.NotFound();
            if (path.Length == 2 && path[1] == "subject.txt") return Subject(board, req);
            if (path.Length == 3 && path[1] == "dat")
            {
                Thread2ch thread = board.Threads.FirstOrDefault(t => t.Key + ".dat" == path[2]);
                if (thread != null) return Dat(thread, req);
            }
            return HttpResponseInfo.NotFound();
        }
    }

    HttpResponseInfo Text(string text, string contentType)
    {
        return HttpResponseInfo.Text(text, contentType + "; charset=Shift_JIS", sjis);
    }

    HttpResponseInfo Menu(string domain)
    {
        var sb = new StringBuilder("<HTML><HEAD><TITLE>BBS MENU</TITLE></HEAD><BODY>\n");
        foreach (var category in boards.Where(b => b.Host.EndsWith("." + domain)).GroupBy(b => b.Category))
        {
            sb.Append("<BR><BR><B>" + category.Key + "</B><BR>\n");
            foreach (Board board in category) sb.Append("<A HREF=" + board.Url + ">" + board.Title + "</A><br>\n");
        }
        sb.Append("</BODY></HTML>\n");
        return Text(sb.ToString(), "text/html");
    }

    HttpResponseInfo Subject(Board board, HttpRequestInfo req)
    {
        var sb = new StringBuilder();
        foreach (Thread2ch thread in board.Threads.OrderByDescending(t => t.Lines.Count))
        {
            sb.Append(thread.Key + ".dat<>" + System.Web.HttpUtility.HtmlEncode(thread.Title) + " (" + thread.Lines.Count + ")\n");
        }
        string etag = Convert.ToHexString(SHA1.HashData(sjis.GetBytes(sb.ToString())), 0, 8);
        if (req.Header("If-None-Match") == etag)
        {
            return new HttpResponseInfo { Status = 304, Reason = "Not Modified" };
        }
        HttpResponseInfo res = Text(sb.ToString(), "text/plain");
        res.Headers.Add(new KeyValuePair<string, string>("ETag", "\"" + etag + "\""));
        return res;
    }

    HttpResponseInfo Dat(Thread2ch thread, HttpRequestInfo req)
    {
        var sb = new StringBuilder();
        for (int i = 0; i < thread.Lines.Count; i++)
        {
            sb.Append(thread.Lines[i] + "<>" + (i == 0 ? thread.Title : "") + "\n");
        }
        byte[] dat = sjis.GetBytes(sb.ToString());
        string range = req.Header("Range");
        if (range == null || !range.StartsWith("bytes="))
        {
            HttpResponseInfo all = new HttpResponseInfo { Body = dat };
            all.Headers.Add(new KeyValuePair<string, string>("Content-Type", "text/plain; charset=Shift_JIS"));
            return all;
        }
        // Only the start byte is read in this stub: "bytes=100-199" returns byte 100 to the end,
        // whereas an HTTP server honouring the range returns bytes 100 to 199 only.
        int from = int.Parse(range.Substring("bytes=".Length).TrimEnd('-').Split('-')[0]);
        if (from >= dat.Length)
        {
            return new HttpResponseInfo { Status = 416, Reason = "Requested Range Not Satisfiable" };
        }
        HttpResponseInfo part = new HttpResponseInfo { Status = 206, Reason = "Partial Content", Body = dat.Skip(from).ToArray() };
        part.Headers.Add(new KeyValuePair<string, string>("Content-Type", "text/plain; charset=Shift_JIS"));
        part.Headers.Add(new KeyValuePair<string, string>("Content-Range", "bytes " + from + "-" + (dat.Length - 1) + "/" + dat.Length));
        return part;
    }

    HttpResponseInfo Error(string message)
    {
        return Text("<html><!-- 2ch_X:error --><head><title>ＥＲＲＯＲ！</title></head><body><b>ＥＲＲＯＲ：" + message + "</b></body></html>", "text/html");
    }

    HttpResponseInfo Post(HttpRequestInfo req)
    {
        var form = HttpRequestInfo.ParseForm(Encoding.ASCII.GetString(req.Body), sjis);
        string bbs, key, message, name, mail, hidden;
        form.TryGetValue("bbs", out bbs);
        form.TryGetValue("key", out key);
        form.TryGetValue("MESSAGE", out message);
        form.TryGetValue("FROM", out name);
        form.TryGetValue("mail", out mail);
        form.TryGetValue(HiddenName, out hidden);
        Board board = boards.FirstOrDefault(b => b.Host == req.Host && b.Name == bbs);
        Thread2ch thread = board == null ? null : board.Threads.FirstOrDefault(t => t.Key == key);
        if (thread == null) return Error("該当するスレッドは存在しません。");
        if (string.IsNullOrEmpty(message)) return Error("本文がありません！");
        if (req.Header("Referer") == null) return Error("ブラウザ変ですよん。");

        string pon = req.Cookie("PON");
        if (pon == null || !issuedPon.Contains(pon) || req.Cookie("HAP") == null || hidden != HiddenValue)
        {
            pon = Convert.ToHexString(RandomNumberGenerator.GetBytes(6));
            issuedPon.Add(pon);
            HttpResponseInfo confirm = Text("<html><!-- 2ch_X:cookie --><head><title>■ 書き込み確認 ■</title></head><body>"
                + "<font size=+1 color=#FF0000><b>書き込み確認します。</b></font><br>投稿確認<br>"
                + "<form method=POST action=\"../test/bbs.cgi\"><input type=hidden name=\"" + HiddenName + "\" value=\"" + HiddenValue + "\">"
                + "<input type=submit value=\"上記全てを承諾して書き込む\" name=\"submit\"></form></body></html>", "text/html");
            confirm.Headers.Add(new KeyValuePair<string, string>("Set-Cookie", "PON=" + pon + "; path=/"));
            confirm.Headers.Add(new KeyValuePair<string, string>("Set-Cookie", "HAP=" + Convert.ToHexString(RandomNumberGenerator.GetBytes(6)) + "; path=/"));
            return confirm;
        }

        DateTime now = DateTime.Now;
        string week = "日月火水木金土".Substring((int)now.DayOfWeek, 1);
        string id = Convert.ToHexString(SHA1.HashData(Encoding.ASCII.GetBytes(pon)), 0, 4);
        thread.Lines.Add((string.IsNullOrEmpty(name) ? "名無しさん" : name) + "<>" + mail + "<>"
            + now.ToString("yyyy/MM/dd") + "(" + week + ") " + now.ToString("HH:mm:ss.ff") + " ID:" + id + "<>"
            + System.Web.HttpUtility.HtmlEncode(message).Replace("\n", " <br> "));
        return Text("<html><!-- 2ch_X:true --><head><title>書きこみました。</title></head><body>書きこみが終わりました。</body></html>", "text/html");
    }
}
