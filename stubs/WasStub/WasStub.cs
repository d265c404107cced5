// STAND-IN, not the real service: a plain stand-in for the framework's web service (sign-in,
// member data, product data, updates, billing and licences) so that the framework's web-service
// client can run on this machine. Requests: GET/POST <base>v1/?method=...; it
// answers {"code","msg","time","data"}. Members and tokens live in memory; product data comes
// from data.json; files are generated from data.json (texts, bytes, zips, small programs) and
// served with Range support. As billing it
// answers unpaid until a test calls GET <base>stub/pay?order_id=N; as licence server it always
// refuses. Tests read the fields of the last request of a method back with
// GET <base>stub/last?method=M. Start in-process with WasStub.Start() (returns "http://127.0.0.1:PORT/"), or run
// `mono WasStub.exe`, which prints "listening http://127.0.0.1:PORT/" first.
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.CSharp;

namespace Stubs
{
    public class WasStub
    {
        class StubError : Exception
        {
            public readonly int Code;
            public StubError(int code, string msg) : base(msg) { Code = code; }
        }

        class Member
        {
            public string Id, UserName, Email, Password, NickName, FirstName, LastName, Avatar;
            public long Created;
        }

        class Session
        {
            public Member Member;
            public string AccessToken, RefreshToken;
            public DateTime AccessExpires, RefreshExpires;
        }

        class Order
        {
            public int Id;
            public string CartCode, Email, MemberId, Currency, BundleId;
            public bool Paid;
            public List<JToken> Items = new List<JToken>();
        }

        /// <summary>
        /// The stand-in shop's own key and IV for the buyer's sealed "sign" (the client's
        /// WasShopRequestTask.encryptkey / encryptIV are pointed at them, like its address).
        /// </summary>
        public const string SignKey = "stand-in shop sign key", SignIV = "stand-in sign iv";

        readonly object sync = new object();
        readonly HttpListener listener = new HttpListener();
        readonly List<Member> members = new List<Member>();
        readonly List<Session> sessions = new List<Session>();
        readonly Dictionary<string, DateTime> requestTokens = new Dictionary<string, DateTime>();
        readonly Dictionary<int, Order> orders = new Dictionary<int, Order>();
        readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
        readonly Dictionary<string, byte[]> avatars = new Dictionary<string, byte[]>();
        readonly Dictionary<string, Dictionary<string, string>> lastRequests = new Dictionary<string, Dictionary<string, string>>();
        JObject data;
        int counter;
        public string BaseAddress { get; private set; }

        public static void Main(string[] args)
        {
            Console.WriteLine("listening " + Start());
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Starts a new stand-in on a free port of 127.0.0.1 and returns its address.
        /// </summary>
        public static string Start()
        {
            return new WasStub().Listen();
        }

        string Listen()
        {
            for (int attempt = 0; ; attempt++)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                BaseAddress = "http://127.0.0.1:" + port + "/";
                listener.Prefixes.Clear();
                listener.Prefixes.Add(BaseAddress);
                try
                {
                    listener.Start();
                    break;
                }
                catch (HttpListenerException)
                {
                    if (attempt > 5) throw;
                }
            }

            LoadData();
            Thread thread = new Thread(Serve) { IsBackground = true, Name = "WasStub" };
            thread.Start();
            return BaseAddress;
        }

        void LoadData()
        {
            string text;
            using (Stream s = typeof(WasStub).Assembly.GetManifestResourceStream("WasStub.data.json"))
            using (StreamReader reader = new StreamReader(s, Encoding.UTF8))
            {
                text = reader.ReadToEnd().Replace("{run}", (DateTimeOffset.UtcNow.ToUnixTimeSeconds() % 100000 + 100000).ToString());
            }

            foreach (JProperty file in ((JObject)JObject.Parse(text)["files"]).Properties())
                files[file.Name] = MakeFile(file.Value);

            text = text.Replace("{base}", BaseAddress);
            text = Regex.Replace(text, @"\{(md5|size):([^}]+)\}", m =>
            {
                byte[] bytes = files[m.Groups[2].Value];
                if (m.Groups[1].Value == "size") return bytes.Length.ToString();
                using (MD5 md5 = MD5.Create())
                {
                    return BitConverter.ToString(md5.ComputeHash(bytes)).Replace("-", "").ToLowerInvariant();
                }
            });
            data = JObject.Parse(text);
        }

        /// <summary>
        /// A file of data.json: a number gives that many generated bytes; a string its text, after
        /// base64: its bytes, after csharp: the program compiled from that source; an object a zip
        /// of its entries.
        /// </summary>
        static byte[] MakeFile(JToken value)
        {
            if (value.Type == JTokenType.Object)
            {
                MemoryStream zip = new MemoryStream();
                using (ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Create))
                {
                    foreach (JProperty entry in ((JObject)value).Properties())
                    {
                        byte[] entryBytes = MakeFile(entry.Value);
                        using (Stream stream = archive.CreateEntry(entry.Name).Open())
                            stream.Write(entryBytes, 0, entryBytes.Length);
                    }
                }
                return zip.ToArray();
            }
            if (value.Type != JTokenType.String)
            {
                byte[] bytes = new byte[(long)value];
                for (int i = 0; i < bytes.Length; i++) bytes[i] = (byte)(i * 7 + i / 251);
                return bytes;
            }
            string text = (string)value;
            if (text.StartsWith("base64:")) return Convert.FromBase64String(text.Substring(7));
            if (!text.StartsWith("csharp:")) return Encoding.UTF8.GetBytes(text);

            string exe = Path.Combine(Path.GetTempPath(), "WasStub_" + Guid.NewGuid().ToString("N") + ".exe");
            using (CSharpCodeProvider provider = new CSharpCodeProvider())
            {
                CompilerResults results = provider.CompileAssemblyFromSource(new CompilerParameters(new[] { "System.dll" }, exe) { GenerateExecutable = true }, text.Substring(7));
                if (results.Errors.HasErrors) throw new InvalidOperationException(results.Errors[0].ToString());
            }
            byte[] program = File.ReadAllBytes(exe);
            File.Delete(exe);
            return program;
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        void Handle(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                string path = context.Request.Url.AbsolutePath;
                if (path.StartsWith("/files/"))
                {
                    ServeBytes(context, Get(files, Uri.UnescapeDataString(path.Substring(7))), path.EndsWith(".html") ? "text/html" : "application/octet-stream");
                    return;
                }
                if (path.StartsWith("/stub/avatar/"))
                {
                    lock (sync) ServeBytes(context, Get(avatars, path.Substring(13)), "image/png");
                    return;
                }

                Dictionary<string, string> fields = ReadFields(context.Request);
                string method;
                fields.TryGetValue("method", out method);
                JToken answer;
                lock (sync)
                {
                    try
                    {
                        if (path == "/stub/pay") answer = Pay(fields);
                        else if (path == "/stub/last") answer = JObject.FromObject(Get(lastRequests, Need(fields, "method")) ?? new Dictionary<string, string>());
                        else if (path.StartsWith("/shop/")) answer = Shop(method, fields);
                        else
                        {
                            lastRequests[method ?? string.Empty] = fields;
                            answer = Was(method ?? string.Empty, fields);
                        }
                    }
                    catch (StubError e)
                    {
                        WriteJson(response, Envelope(e.Code, e.Message, null));
                        return;
                    }
                }

                // app.version.force answers a bare "null" when no update is forced.
                WriteJson(response, answer == null ? "null" : Envelope(0, "ok", answer));
            }
            catch (Exception e)
            {
                try
                {
                    response.StatusCode = 500;
                    WriteJson(response, Envelope(500, e.Message, null));
                }
                catch (Exception) { }
            }
        }

        static T Get<T>(Dictionary<string, T> dict, string key) where T : class
        {
            T value;
            return dict.TryGetValue(key, out value) ? value : null;
        }

        static string Envelope(int code, string msg, JToken data)
        {
            JObject jo = new JObject();
            jo["code"] = code;
            jo["msg"] = msg;
            jo["time"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            jo["data"] = data ?? JValue.CreateNull();
            return jo.ToString(Formatting.None);
        }

        static void WriteJson(HttpListenerResponse response, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        /// <summary>
        /// Whole file or one "bytes=from-to" range (to may be missing or past the end); HEAD gets
        /// the length only.
        /// </summary>
        static void ServeBytes(HttpListenerContext context, byte[] bytes, string contentType)
        {
            HttpListenerResponse response = context.Response;
            if (bytes == null)
            {
                response.StatusCode = 404;
                response.Close();
                return;
            }

            long from = 0, to = bytes.Length - 1;
            Match m = Regex.Match(context.Request.Headers["Range"] ?? string.Empty, @"^bytes=(\d*)-(\d*)$");
            if (m.Success && m.Groups[1].Value.Length > 0)
            {
                from = long.Parse(m.Groups[1].Value);
                if (m.Groups[2].Value.Length > 0) to = Math.Min(to, long.Parse(m.Groups[2].Value));
                if (from > to)
                {
                    response.StatusCode = 416;
                    response.AddHeader("Content-Range", "bytes */" + bytes.Length);
                    response.Close();
                    return;
                }
                response.StatusCode = 206;
                response.AddHeader("Content-Range", "bytes " + from + "-" + to + "/" + bytes.Length);
            }

            response.ContentType = contentType;
            response.AddHeader("Accept-Ranges", "bytes");
            response.ContentLength64 = to - from + 1;
            if (context.Request.HttpMethod != "HEAD")
            {
                response.OutputStream.Write(bytes, (int)from, (int)(to - from + 1));
            }
            response.Close();
        }

        /// <summary>
        /// Query, form and multipart fields in one map; a file part is kept as its bytes in
        /// Latin-1 text under its field name.
        /// </summary>
        static Dictionary<string, string> ReadFields(HttpListenerRequest request)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            ParseQuery(request.Url.Query.TrimStart('?'), fields);
            if (!request.HasEntityBody) return fields;

            Encoding latin1 = Encoding.GetEncoding(28591);
            string body;
            using (StreamReader reader = new StreamReader(request.InputStream, latin1))
            {
                body = reader.ReadToEnd();
            }

            string contentType = request.ContentType ?? string.Empty;
            Match boundary = Regex.Match(contentType, "boundary=\"?([^\";]+)");
            if (!contentType.StartsWith("multipart/form-data") || !boundary.Success)
            {
                ParseQuery(Encoding.UTF8.GetString(latin1.GetBytes(body)), fields);
                return fields;
            }

            foreach (string part in body.Split(new[] { "--" + boundary.Groups[1].Value }, StringSplitOptions.None))
            {
                int split = part.IndexOf("\r\n\r\n");
                Match name = Regex.Match(part, "name=\"([^\"]*)\"");
                if (split < 0 || !name.Success || name.Index > split) continue;
                string value = part.Substring(split + 4);
                if (value.EndsWith("\r\n")) value = value.Substring(0, value.Length - 2);
                bool isFile = part.Substring(0, split).Contains("filename=");
                // A repeated field (several files under one name) is kept as name#1, name#2...
                string key = name.Groups[1].Value;
                for (int i = 1; fields.ContainsKey(key); i++) key = name.Groups[1].Value + "#" + i;
                fields[key] = isFile ? value : Encoding.UTF8.GetString(latin1.GetBytes(value));
            }
            return fields;
        }

        static void ParseQuery(string query, Dictionary<string, string> fields)
        {
            foreach (string pair in query.Split('&'))
            {
                if (pair.Length == 0) continue;
                int eq = pair.IndexOf('=');
                string name = Uri.UnescapeDataString((eq < 0 ? pair : pair.Substring(0, eq)).Replace('+', ' '));
                fields[name] = eq < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
            }
        }

        static string Need(Dictionary<string, string> fields, string name)
        {
            string value;
            if (!fields.TryGetValue(name, out value) || value.Length == 0)
            {
                throw new StubError(1001, "missing parameter " + name);
            }
            return value;
        }

        string NewToken(string kind)
        {
            return kind + Guid.NewGuid().ToString("N");
        }

        int Seconds(string kind)
        {
            return data["tokens"].Value<int>(kind);
        }

        void CheckRequestToken(Dictionary<string, string> fields)
        {
            DateTime expires;
            if (!requestTokens.TryGetValue(Need(fields, "request_token"), out expires) || expires < DateTime.UtcNow)
            {
                throw new StubError(3001, "request token invalid or expired");
            }
        }

        /// <summary>
        /// The session of a valid access token; member_id, when sent, must be its member.
        /// </summary>
        Session BySession(Dictionary<string, string> fields, string tokenField)
        {
            string token = Need(fields, tokenField);
            string memberId;
            fields.TryGetValue("member_id", out memberId);
            Session session = sessions.Find(s => tokenField == "access_token"
                ? s.AccessToken == token && s.AccessExpires > DateTime.UtcNow
                : s.RefreshToken == token && s.RefreshExpires > DateTime.UtcNow);
            if (session == null || (!string.IsNullOrEmpty(memberId) && memberId != session.Member.Id))
            {
                throw new StubError(3001, "token invalid or expired");
            }
            return session;
        }

        JObject NewSession(Member member)
        {
            Session session = new Session
            {
                Member = member,
                AccessToken = NewToken("a"),
                RefreshToken = NewToken("r"),
                AccessExpires = DateTime.UtcNow.AddSeconds(Seconds("access")),
                RefreshExpires = DateTime.UtcNow.AddSeconds(Seconds("refresh")),
            };
            sessions.Add(session);

            JObject jo = new JObject();
            jo["member_id"] = member.Id;
            jo["access_token"] = session.AccessToken;
            jo["access_token_expires"] = Seconds("access").ToString();
            jo["refresh_token"] = session.RefreshToken;
            jo["refresh_token_expires"] = Seconds("refresh").ToString();
            jo["is_blacklist"] = false;
            jo["is_tuser"] = 0;
            return jo;
        }

        static JObject Info(Member m)
        {
            JObject jo = new JObject();
            jo["uid"] = m.Id;
            jo["member_id"] = m.Id;
            jo["email"] = m.Email;
            jo["nickname"] = m.NickName;
            jo["firstname"] = m.FirstName;
            jo["lastname"] = m.LastName;
            jo["avatar"] = m.Avatar;
            jo["created"] = m.Created.ToString();
            jo["sku_type"] = string.Empty;
            return jo;
        }

        JToken Data(string section, string key, JToken missing)
        {
            JToken token = data[section] == null ? null : data[section][key];
            if (token != null) return token.DeepClone();
            if (missing == null) throw new StubError(4004, section + " not found: " + key);
            return missing;
        }

        JToken Was(string method, Dictionary<string, string> fields)
        {
            switch (method)
            {
                case "common.request.get":
                {
                    string token = NewToken("q");
                    requestTokens[token] = DateTime.UtcNow.AddSeconds(Seconds("request"));
                    return new JObject(new JProperty("request_token", token), new JProperty("expires_in", Seconds("request").ToString()));
                }
                case "common.access.refresh":
                {
                    CheckRequestToken(fields);
                    Session session = BySession(fields, "refresh_token");
                    session.AccessToken = NewToken("a");
                    session.AccessExpires = DateTime.UtcNow.AddSeconds(Seconds("access"));
                    return new JObject(new JProperty("access_token", session.AccessToken), new JProperty("expires_in", Seconds("access").ToString()));
                }
                case "common.init.get":
                    return data["init"].DeepClone();
                case "member.auth.register":
                {
                    CheckRequestToken(fields);
                    string userName = Need(fields, "username"), password = Need(fields, "password");
                    string email = fields.ContainsKey("email") && fields["email"].Length > 0 ? fields["email"] : userName;
                    if (FindMember(userName) != null || FindMember(email) != null) throw new StubError(2003, "member exists");
                    string nickName;
                    fields.TryGetValue("nickname", out nickName);
                    Member member = new Member
                    {
                        Id = (1000 + members.Count + 1).ToString(), UserName = userName, Email = email,
                        Password = password, NickName = nickName ?? string.Empty, FirstName = string.Empty,
                        LastName = string.Empty, Avatar = string.Empty, Created = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                    };
                    members.Add(member);
                    return NewSession(member);
                }
                case "member.auth.login":
                {
                    CheckRequestToken(fields);
                    Member member = FindMember(Need(fields, "username"));
                    if (member == null) throw new StubError(2001, "unknown member");
                    if (member.Password != Need(fields, "password")) throw new StubError(2002, "wrong password");
                    return NewSession(member);
                }
                case "member.auth.bycode":
                    // A registration code is a licence: the stand-in grants none.
                    CheckRequestToken(fields);
                    throw new StubError(4001, "licence refused");
                case "member.auth.auto":
                {
                    CheckRequestToken(fields);
                    Session session = BySession(fields, "refresh_token");
                    sessions.Remove(session);
                    return NewSession(session.Member);
                }
                case "member.auth.logout":
                    sessions.Remove(BySession(fields, "access_token"));
                    return JValue.CreateNull();
                case "member.info.getTmpMemberId":
                    return new JObject(new JProperty("tmp_member_id", "tmp" + (++counter)));
                case "member.info.get":
                    return Info(BySession(fields, "access_token").Member);
                case "member.info.update":
                {
                    Member member = BySession(fields, "access_token").Member;
                    string value;
                    if (fields.TryGetValue("nickname", out value)) member.NickName = value;
                    if (fields.TryGetValue("firstname", out value)) member.FirstName = value;
                    if (fields.TryGetValue("lastname", out value)) member.LastName = value;
                    return Info(member);
                }
                case "member.avatar.set":
                {
                    Member member = BySession(fields, "access_token").Member;
                    avatars[member.Id] = Encoding.GetEncoding(28591).GetBytes(Need(fields, "avatar"));
                    member.Avatar = BaseAddress + "stub/avatar/" + member.Id + "?v=" + (++counter);
                    return new JObject(new JProperty("avatar", member.Avatar));
                }
                case "member.password.update":
                {
                    CheckRequestToken(fields);
                    Member member = BySession(fields, "access_token").Member;
                    if (member.Password != Need(fields, "old_password")) throw new StubError(2002, "wrong password");
                    member.Password = Need(fields, "new_password");
                    return JValue.CreateNull();
                }
                case "app.info.get":
                    return Data("apps", Need(fields, "app_id"), null);
                case "app.info.allapp":
                    return data["apps"].DeepClone();
                case "app.info.upgrade":
                    return Upgrade(Need(fields, "app_id"), fields);
                case "app.info.modulelist":
                    return Data("modules", Need(fields, "app_id"), new JArray());
                case "app.version.force":
                {
                    JToken force = Data("force", Need(fields, "app_id"), JValue.CreateNull());
                    Version version;
                    if (force.Type != JTokenType.Object || !Version.TryParse(Need(fields, "version_name"), out version)
                        || version >= Version.Parse(force.Value<string>("below")))
                    {
                        return null;
                    }
                    return new JObject(new JProperty("full_download_url", force["full_download_url"]), new JProperty("md5_hash", force["md5_hash"]));
                }
                case "app.show.get":
                    return Data("show", Need(fields, "app_id"), new JObject());
                case "appfunc.info.price":
                    return Data("prices", Need(fields, "function_id"), null);
                case "appfunc.bundle.lists":
                    return Data("bundles", Need(fields, "function_id"), new JObject());
                case "appfunc.recommend.get":
                    return Data("recommend", Need(fields, "function_id"), new JArray());
                case "shop.order.get":
                {
                    Order order = FindOrder(Need(fields, "order_id"));
                    if (!order.Paid) throw new StubError(4002, "order not paid");
                    JObject jo = new JObject();
                    jo["order_num"] = "N" + order.Id;
                    jo["amount"] = Amount(order);
                    jo["open_webpage"] = string.Empty;
                    jo["phone"] = string.Empty;
                    jo["email"] = order.Email ?? string.Empty;
                    jo["track_url"] = string.Empty;
                    jo["order_items"] = new JArray(order.Items);
                    return jo;
                }
                case "shop.order.find":
                {
                    // The buyer's last order of a function of the product.
                    string email = Need(fields, "email");
                    JToken app = Data("apps", Need(fields, "app_id"), null);
                    Order found = null;
                    foreach (Order order in orders.Values)
                    {
                        if (string.Equals(order.Email, email, StringComparison.OrdinalIgnoreCase) && order.Items.Exists(i => app["function"].Any(f => (string)f["function_id"] == (string)i["function_id"])))
                            found = order;
                    }
                    if (found == null) throw new StubError(4004, "order not found");
                    return new JObject(new JProperty("order_id", found.Id), new JProperty("function_id", found.Items[0]["function_id"]));
                }
                case "member.order.list":
                {
                    // One entry per paid function of the member, with its licence option's name.
                    string memberId = Need(fields, "member_id");
                    JObject list = new JObject();
                    foreach (Order order in orders.Values)
                    {
                        if (!order.Paid || order.MemberId != memberId) continue;
                        foreach (JToken item in order.Items)
                        {
                            JToken option = Data("prices", (string)item["function_id"], new JObject())["license"]?.FirstOrDefault(l => (string)l["id"] == (string)item["license_id"]);
                            list[order.Id + "_" + item["function_id"]] = new JObject(new JProperty("function_id", item["function_id"]), new JProperty("auth_license_name", option?["name"]));
                        }
                    }
                    return list;
                }
                case "appfunc.info.paynumber":
                {
                    // An anonymous buyer (no member_id) has bought nothing as a member.
                    string memberId, functionId = Need(fields, "function_id");
                    fields.TryGetValue("member_id", out memberId);
                    int number = 0;
                    foreach (Order order in orders.Values)
                    {
                        if (order.Paid && !string.IsNullOrEmpty(memberId) && order.MemberId == memberId && order.Items.Exists(i => (string)i["function_id"] == functionId)) number++;
                    }
                    return new JObject(new JProperty("number", number));
                }
                case "support.feedback.send":
                    Need(fields, "email");
                    Need(fields, "content");
                    return JValue.CreateNull();
                case "support.notify.emailCouponPrice":
                    Need(fields, "email");
                    return JValue.CreateNull();
            }

            // Licence requests (a name part "auth" or "license"): the stand-in grants no licence.
            if (Array.Exists(method.Split('.'), part => part == "auth" || part == "license")) throw new StubError(4001, "licence refused");
            throw new StubError(1002, "unknown method " + method);
        }

        Member FindMember(string name)
        {
            return members.Find(m => string.Equals(m.UserName, name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(m.Email, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// What the order's items cost in its currency: each one's licence option price (its coupon
        /// price where the item has a coupon; the first option where it names none) times its quantity.
        /// </summary>
        string Amount(Order order)
        {
            decimal amount = 0;
            foreach (JToken item in order.Items)
            {
                string functionId = (string)item["function_id"];
                JToken options = (order.BundleId ?? "0") == "0" ? Data("prices", functionId, null)["license"] : Data("bundles", functionId, null)[order.BundleId]["license"];
                JToken option = options.FirstOrDefault(l => (string)l["id"] == (string)item["license_id"]) ?? options.First();
                JToken price = (int?)item["coupon_id"] > 0 ? option["coupon_price"]?[order.Currency] : null;
                amount += decimal.Parse((string)(price ?? option["basic_price"][order.Currency]), System.Globalization.CultureInfo.InvariantCulture) * ((int?)item["qty"] ?? 1);
            }
            return amount.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
        }

        Order FindOrder(string id)
        {
            int n;
            Order order;
            if (!int.TryParse(id, out n) || !orders.TryGetValue(n, out order)) throw new StubError(4004, "order not found");
            return order;
        }

        /// <summary>
        /// The product's update data with only the packages newer than app_ver; 4004 for a product
        /// it holds no update data for.
        /// </summary>
        JToken Upgrade(string appId, Dictionary<string, string> fields)
        {
            JObject answer = (JObject)Data("upgrade", appId, null);
            int appVer;
            if (fields.ContainsKey("app_ver") && int.TryParse(fields["app_ver"], out appVer))
            {
                foreach (JToken app in answer["apps"])
                {
                    foreach (JToken package in new List<JToken>(app["packages"]))
                    {
                        if (package.Value<int>("version_code") <= appVer) package.Remove();
                    }
                }
            }
            return answer;
        }

        /// <summary>
        /// The shop: "index" and "recommend" open an unpaid order from the sealed "sign".
        /// </summary>
        JToken Shop(string method, Dictionary<string, string> fields)
        {
            if (method != "index" && method != "recommend") throw new StubError(1002, "unknown method " + method);
            JObject sign = OpenSign(Need(fields, "sign"));
            Order order = new Order { Id = orders.Count + 1, CartCode = NewToken("c"), Email = (string)sign["email"], MemberId = (string)sign["member_id"],
                Currency = (string)sign["currency"], BundleId = (string)sign["bundle_id"] };
            // "fun": one function, an array of them, or (a bundle) an object of numbered ones.
            JToken fun = sign["fun"];
            order.Items.AddRange(fun is JArray ? fun.Children() : fun["function_id"] != null ? new[] { fun } : ((JObject)fun).PropertyValues());
            orders[order.Id] = order;
            return new JObject(new JProperty("order_id", order.Id), new JProperty("cart_code", order.CartCode));
        }

        /// <summary>
        /// The buyer's order as the client seals it: AES-CBC with zero padding in URL-safe Base64.
        /// </summary>
        static JObject OpenSign(string sign)
        {
            string base64 = sign.Replace('-', '+').Replace('_', '/');
            byte[] sealedBytes = Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '='));
            using (RijndaelManaged aes = new RijndaelManaged { Key = Encoding.UTF8.GetBytes(SignKey.PadRight(32)), IV = Encoding.UTF8.GetBytes(SignIV), Padding = PaddingMode.Zeros })
            using (ICryptoTransform decryptor = aes.CreateDecryptor())
            {
                try
                {
                    return JObject.Parse(Encoding.UTF8.GetString(decryptor.TransformFinalBlock(sealedBytes, 0, sealedBytes.Length)).TrimEnd('\0'));
                }
                catch (JsonException)
                {
                    throw new StubError(1001, "bad parameter sign");
                }
            }
        }

        /// <summary>
        /// Tests only: marks an order paid.
        /// </summary>
        JToken Pay(Dictionary<string, string> fields)
        {
            Order order = FindOrder(Need(fields, "order_id"));
            order.Paid = true;
            return new JObject(new JProperty("order_id", order.Id), new JProperty("paid", true));
        }
    }
}
