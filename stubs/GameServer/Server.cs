// Stands in for the game's backend server: HTTP on 127.0.0.1, records kept in memory per class name
// (seeded from seed.json), cloud functions answered by CloudFunctions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace GameServer
{
    public class Server
    {
        const string IdChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
        HttpListener listener;

        public string Url { get; private set; }
        /// <summary>Class name -> rows. Requests lock this object while they run.</summary>
        public Dictionary<string, List<Dictionary<string, object>>> Store { get; } = new Dictionary<string, List<Dictionary<string, object>>>();

        public static Server Start(int port = 0, string seedPath = null)
        {
            var server = new Server();
            for (int attempt = 0; server.listener == null; attempt++) {
                int p = port != 0 ? port : FreePort();
                var l = new HttpListener();
                l.Prefixes.Add("http://127.0.0.1:" + p + "/");
                try {
                    l.Start();
                    server.listener = l;
                    server.Url = "http://127.0.0.1:" + p;
                } catch (HttpListenerException) when (port == 0 && attempt < 5) {
                    l.Close();
                }
            }
            server.LoadSeed(seedPath ?? Path.Combine(Path.GetDirectoryName(typeof(Server).Assembly.Location), "seed.json"));
            new Thread(server.Listen) { IsBackground = true }.Start();
            return server;
        }

        public void Stop()
        {
            listener.Close();
        }

        static int FreePort()
        {
            var t = new TcpListener(IPAddress.Loopback, 0);
            t.Start();
            int port = ((IPEndPoint)t.LocalEndpoint).Port;
            t.Stop();
            return port;
        }

        void Listen()
        {
            while (true) {
                HttpListenerContext ctx;
                try {
                    ctx = listener.GetContext();
                } catch (Exception) {
                    return;
                }
                Task.Run(() => Answer(ctx));
            }
        }

        void Answer(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath, method = ctx.Request.HttpMethod, reply = null;
            byte[] bytes = null;
            ctx.Response.ContentType = "text/plain";
            if (method == "GET" && path == "/config") {
                reply = "parse";
            } else if (method == "GET" && path.StartsWith("/files/")) {
                // The stored files are card art, which is not here: each is a blank placeholder image.
                bytes = File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(typeof(Server).Assembly.Location), "placeholder.png"));
                ctx.Response.ContentType = "image/png";
            } else if (method == "POST" && path.StartsWith("/functions/")) {
                string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                reply = Call(path.Substring("/functions/".Length), body);
                ctx.Response.ContentType = "application/json";
            } else {
                ctx.Response.StatusCode = 404;
                reply = "not found";
            }
            bytes = bytes ?? Encoding.UTF8.GetBytes(reply);
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        string Call(string name, string body)
        {
            MethodInfo m = typeof(CloudFunctions).GetMethod(name, BindingFlags.Public | BindingFlags.Static);
            object reply;
            lock (Store) {
                try {
                    if (m == null || m.GetParameters().Length != 2) {
                        throw new Exception("unknown function " + name);
                    }
                    var p = string.IsNullOrWhiteSpace(body) ? new Dictionary<string, object>() : (Dictionary<string, object>)Parse(body);
                    // A call made for a player whose row is gone (a deleted account) has no valid session; loadPlayerData creates players.
                    if (name != "loadPlayerData" && p.GetValueOrDefault("playerObjectId") is string id && id != string.Empty && Find("player", id) == null) {
                        throw new Exception("invalid session token");
                    }
                    reply = new Dictionary<string, object> { { "result", m.Invoke(null, new object[] { this, p }) } };
                } catch (Exception e) {
                    if (e is TargetInvocationException && e.InnerException != null) {
                        e = e.InnerException;
                    }
                    reply = new Dictionary<string, object> { { "error", e.Message } };
                }
                return JsonSerializer.Serialize(reply);
            }
        }

        void LoadSeed(string path)
        {
            var seed = (Dictionary<string, object>)Parse(File.ReadAllText(path));
            foreach (var entry in seed) {
                var rows = Rows(entry.Key);
                foreach (Dictionary<string, object> row in (List<object>)entry.Value) {
                    ResolveDates(row);
                    // A file (a card's image) is kept by name; its address is this server's.
                    if (row.GetValueOrDefault("image") is Dictionary<string, object> file) {
                        file["url"] = Url + "/files/" + file["name"];
                    }
                    row.TryAdd("objectId", NewId());
                    row.TryAdd("createdAt", Now());
                    row.TryAdd("updatedAt", row["createdAt"]);
                    rows.Add(row);
                }
            }
        }

        /// <summary>Seed dates may be given relative to the start: "now", "now+30d", "now-2h".</summary>
        static void ResolveDates(object value)
        {
            if (value is List<object> list) {
                list.ForEach(ResolveDates);
            }
            if (!(value is Dictionary<string, object> d)) {
                return;
            }
            if (d.TryGetValue("iso", out object iso) && iso is string s && s.StartsWith("now")) {
                DateTime t = DateTime.UtcNow;
                if (s.Length > 3) {
                    double n = double.Parse(s.Substring(3, s.Length - 4), CultureInfo.InvariantCulture);
                    t = s.EndsWith("h") ? t.AddHours(n) : t.AddDays(n);
                }
                d["iso"] = t.ToString("o");
            }
            d.Values.ToList().ForEach(ResolveDates);
        }

        internal static object Parse(string json)
        {
            using (JsonDocument doc = JsonDocument.Parse(json)) {
                return FromJson(doc.RootElement);
            }
        }

        static object FromJson(JsonElement e)
        {
            switch (e.ValueKind) {
                case JsonValueKind.Object: return e.EnumerateObject().ToDictionary(x => x.Name, x => FromJson(x.Value));
                case JsonValueKind.Array: return e.EnumerateArray().Select(FromJson).ToList();
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number: return e.TryGetInt64(out long l) ? (object)l : e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }

        internal List<Dictionary<string, object>> Rows(string className)
        {
            if (!Store.TryGetValue(className, out var rows)) {
                Store[className] = rows = new List<Dictionary<string, object>>();
            }
            return rows;
        }

        internal Dictionary<string, object> Find(string className, string objectId)
        {
            return Rows(className).FirstOrDefault(r => (string)r["objectId"] == objectId);
        }

        /// <summary>Rows whose fields equal every where-clause field; pointers match by objectId.</summary>
        internal List<Dictionary<string, object>> Query(string className, Dictionary<string, object> where)
        {
            // Only plain equality is applied here. An operator value such as {"$lt": 5} never
            // equals a field, whereas Parse evaluates the operator.
            return Rows(className).Where(r => where == null || where.All(w => Matches(r.GetValueOrDefault(w.Key), w.Value))).ToList();
        }

        internal Dictionary<string, object> Insert(string className, Dictionary<string, object> fields)
        {
            fields["objectId"] = NewId();
            fields["createdAt"] = fields["updatedAt"] = Now();
            Rows(className).Add(fields);
            return fields;
        }

        static bool Matches(object have, object want)
        {
            if (want is Dictionary<string, object> w && w.GetValueOrDefault("__type") is string type) {
                return type == "Pointer" ? Id(have) == Id(want) : DateOf(have) == DateOf(want);
            }
            if (have is Dictionary<string, object>) {
                return want is string && Id(have) == (string)want;
            }
            if ((have is long || have is double) && (want is long || want is double)) {
                return Convert.ToDouble(have) == Convert.ToDouble(want);
            }
            return Equals(have, want);
        }

        internal static string NewId()
        {
            return new string(Random.Shared.GetItems(IdChars.ToCharArray(), 10));
        }

        internal static string Now()
        {
            return DateTime.UtcNow.ToString("o");
        }

        internal static Dictionary<string, object> Pointer(string className, string objectId)
        {
            return new Dictionary<string, object> { { "__type", "Pointer" }, { "className", className }, { "objectId", objectId } };
        }

        /// <summary>The objectId of a pointer, or the value itself when it is a plain string.</summary>
        internal static string Id(object value)
        {
            return value is Dictionary<string, object> d ? d.GetValueOrDefault("objectId") as string : value as string;
        }

        internal static DateTime? DateOf(object value)
        {
            string s = value is Dictionary<string, object> d ? d.GetValueOrDefault("iso") as string : value as string;
            return DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime t) ? t : (DateTime?)null;
        }
    }
}
