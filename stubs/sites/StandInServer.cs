// Stand-in host for the sites DalvoDex talks to at fixed host names (not the real sites): an HTTP
// proxy on 127.0.0.1 that the programs reach through http_proxy / https_proxy (or
// WebRequest.DefaultWebProxy in a test). Requests for niconico hosts go to NicoSite, requests for
// 2ch menu and board hosts go to Board2chSite. CONNECT tunnels are answered with TLS, using a
// certificate authority made on first start (state/ca.crt, also served at http://127.0.0.1:PORT/ca.crt)
// for Mono to trust (cert-sync --user ca.crt).
//
//   dotnet StandIns.dll [--port 8089] [--state DIR] [--account MAIL] [--password PW]
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

/// <summary>
/// Accepts connections on the loopback port that Main reads from flag pairs (an unknown flag is
/// skipped along with its value). Each connection is served on a task and closed after one
/// response, since every reply is sent with Connection: close. For CONNECT, the proxy answers 200,
/// wraps the socket in TLS with a certificate for the target host, then reads one request inside
/// the tunnel and takes its host from the CONNECT target. Host certificates are signed by the CA
/// and cached per host under a lock. Route then picks a site by host suffix, and HttpRequestInfo
/// and HttpResponseInfo are the plain carriers that pass between the request reader, the sites and
/// the response writer.
/// </summary>
public class HttpRequestInfo
{
    public string Method;
    public string Host;
    public string Path;
    public string Query = "";
    public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    public byte[] Body = new byte[0];

    public string BodyText { get { return Encoding.UTF8.GetString(Body); } }

    public string Header(string name)
    {
        string value;
        return Headers.TryGetValue(name, out value) ? value : null;
    }

    /// <summary>Query string or url-encoded form values.</summary>
    public static Dictionary<string, string> ParseForm(string text, Encoding encoding)
    {
        var result = new Dictionary<string, string>();
        foreach (string pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            int eq = pair.IndexOf('=');
            string key = eq < 0 ? pair : pair.Substring(0, eq);
            string value = eq < 0 ? "" : pair.Substring(eq + 1);
            result[System.Web.HttpUtility.UrlDecode(key, encoding)] = System.Web.HttpUtility.UrlDecode(value, encoding);
        }
        return result;
    }

    public string Cookie(string name)
    {
        string cookies = Header("Cookie");
        if (cookies == null) return null;
        foreach (string part in cookies.Split(';'))
        {
            string[] kv = part.Trim().Split('=', 2);
            if (kv.Length == 2 && kv[0] == name) return kv[1];
        }
        return null;
    }
}

public class HttpResponseInfo
{
    public int Status = 200;
    public string Reason = "OK";
    public List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();
    public byte[] Body = new byte[0];

    public static HttpResponseInfo Text(string text, string contentType = "text/plain; charset=utf-8", Encoding encoding = null)
    {
        var res = new HttpResponseInfo();
        res.Body = (encoding ?? Encoding.UTF8).GetBytes(text);
        res.Headers.Add(new KeyValuePair<string, string>("Content-Type", contentType));
        return res;
    }

    public static HttpResponseInfo NotFound()
    {
        var res = Text("not found");
        res.Status = 404;
        res.Reason = "Not Found";
        return res;
    }
}

public static class StandInServer
{
    static NicoSite nico;
    static Board2chSite board2ch;
    static X509Certificate2 ca;
    static readonly Dictionary<string, X509Certificate2> hostCerts = new Dictionary<string, X509Certificate2>();

    public static void Main(string[] args)
    {
        int port = 8089;
        string state = Path.Combine(AppContext.BaseDirectory, "state");
        string account = "user@example.com", password = "secret";
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--port": port = int.Parse(args[i + 1]); break;
                case "--state": state = args[i + 1]; break;
                case "--account": account = args[i + 1]; break;
                case "--password": password = args[i + 1]; break;
            }
        }
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        Directory.CreateDirectory(state);
        ca = LoadOrCreateCa(state);
        nico = new NicoSite(Path.Combine(AppContext.BaseDirectory, "nico-data.xml"), account, password);
        board2ch = new Board2chSite(Path.Combine(AppContext.BaseDirectory, "2ch-data.txt"));

        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("stand-in proxy on 127.0.0.1:" + port + ", CA " + Path.Combine(state, "ca.crt"));
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            Task.Run(() => Serve(client));
        }
    }

    static void Serve(TcpClient client)
    {
        using (client)
        {
            try
            {
                Stream stream = client.GetStream();
                HttpRequestInfo req = ReadRequest(stream);
                if (req == null) return;
                if (req.Method == "CONNECT")
                {
                    string host = req.Path.Split(':')[0];
                    Write(stream, Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));
                    var ssl = new SslStream(stream);
                    ssl.AuthenticateAsServer(HostCert(host), false, System.Security.Authentication.SslProtocols.Tls12, false);
                    stream = ssl;
                    req = ReadRequest(stream);
                    if (req == null) return;
                    req.Host = host;
                }
                WriteResponse(stream, Route(req));
                stream.Flush();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("stand-in: " + ex.Message);
            }
        }
    }

    static HttpResponseInfo Route(HttpRequestInfo req)
    {
        Console.WriteLine(req.Method + " " + req.Host + req.Path + (req.Query.Length > 0 ? "?" + req.Query : ""));
        if (req.Path == "/ca.crt" && (req.Host == "127.0.0.1" || req.Host == "localhost"))
        {
            return HttpResponseInfo.Text(ca.ExportCertificatePem(), "application/x-pem-file");
        }
        if (req.Host.EndsWith("nicovideo.jp") || req.Host.EndsWith("nimg.jp"))
        {
            return nico.Handle(req);
        }
        if (req.Host.EndsWith("2ch.net") || req.Host.EndsWith("2ch.sc") || req.Host.EndsWith("open2ch.net"))
        {
            return board2ch.Handle(req);
        }
        return HttpResponseInfo.NotFound();
    }

    static string ReadLine(Stream stream)
    {
        var sb = new StringBuilder();
        int b;
        while ((b = stream.ReadByte()) != -1)
        {
            if (b == '\n') break;
            if (b != '\r') sb.Append((char)b);
        }
        return b == -1 && sb.Length == 0 ? null : sb.ToString();
    }

    static HttpRequestInfo ReadRequest(Stream stream)
    {
        string line = ReadLine(stream);
        if (string.IsNullOrEmpty(line)) return null;
        string[] parts = line.Split(' ');
        var req = new HttpRequestInfo { Method = parts[0] };
        string target = parts[1];
        string header;
        while (!string.IsNullOrEmpty(header = ReadLine(stream)))
        {
            int colon = header.IndexOf(':');
            if (colon > 0) req.Headers[header.Substring(0, colon).Trim()] = header.Substring(colon + 1).Trim();
        }
        if (req.Method == "CONNECT")
        {
            req.Path = target;
            return req;
        }
        if (target.StartsWith("http://") || target.StartsWith("https://"))
        {
            var uri = new Uri(target);
            req.Host = uri.Host;
            target = uri.PathAndQuery;
        }
        else
        {
            req.Host = (req.Header("Host") ?? "").Split(':')[0];
        }
        int q = target.IndexOf('?');
        req.Path = q < 0 ? target : target.Substring(0, q);
        req.Query = q < 0 ? "" : target.Substring(q + 1);
        string length = req.Header("Content-Length");
        if (length != null)
        {
            req.Body = new byte[int.Parse(length)];
            int read = 0;
            while (read < req.Body.Length)
            {
                int n = stream.Read(req.Body, read, req.Body.Length - read);
                if (n <= 0) break;
                read += n;
            }
        }
        return req;
    }

    static void WriteResponse(Stream stream, HttpResponseInfo res)
    {
        var sb = new StringBuilder();
        sb.Append("HTTP/1.1 " + res.Status + " " + res.Reason + "\r\n");
        foreach (var h in res.Headers) sb.Append(h.Key + ": " + h.Value + "\r\n");
        sb.Append("Content-Length: " + res.Body.Length + "\r\nConnection: close\r\n\r\n");
        Write(stream, Encoding.UTF8.GetBytes(sb.ToString()));
        Write(stream, res.Body);
    }

    static void Write(Stream stream, byte[] data)
    {
        stream.Write(data, 0, data.Length);
    }

    static X509Certificate2 LoadOrCreateCa(string state)
    {
        string pfx = Path.Combine(state, "ca.pfx");
        if (File.Exists(pfx))
        {
            return X509CertificateLoader.LoadPkcs12FromFile(pfx, "", X509KeyStorageFlags.Exportable);
        }
        using (RSA key = RSA.Create(2048))
        {
            var request = new CertificateRequest("CN=DalvoDex Stand-in CA " + Guid.NewGuid().ToString("N").Substring(0, 8), key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
            request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));
            X509Certificate2 cert = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(5));
            File.WriteAllBytes(pfx, cert.Export(X509ContentType.Pkcs12, ""));
            File.WriteAllText(Path.Combine(state, "ca.crt"), cert.ExportCertificatePem());
            return X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pkcs12, ""), "", X509KeyStorageFlags.Exportable);
        }
    }

    static X509Certificate2 HostCert(string host)
    {
        lock (hostCerts)
        {
            X509Certificate2 cert;
            if (hostCerts.TryGetValue(host, out cert)) return cert;
            using (RSA key = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=" + host, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                var san = new SubjectAlternativeNameBuilder();
                san.AddDnsName(host);
                request.CertificateExtensions.Add(san.Build());
                request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
                request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
                byte[] serial = new byte[8];
                RandomNumberGenerator.Fill(serial);
                using (X509Certificate2 signed = request.Create(ca, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1), serial))
                {
                    cert = X509CertificateLoader.LoadPkcs12(signed.CopyWithPrivateKey(key).Export(X509ContentType.Pkcs12, ""), "");
                }
            }
            hostCerts[host] = cert;
            return cert;
        }
    }
}
