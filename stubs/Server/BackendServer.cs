// Stand-in for AViewer's back-end server (registration, certificates, contacts, distribution codes,
// leak reports, version check), which is not part of the product and cannot be had. Loopback only;
// every answer is computed from its own records, kept in a JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AViewer.Server
{
    /// <summary>
    /// The back-end stand-in: answers the requests NetWorker sends and the pages the program opens.
    /// </summary>
    public sealed class BackendServer : IDisposable
    {
        private class UserRecord
        {
            public string userId, RealName, MobileNumber, UserChainID, PublicKey = "";
        }

        private class Records
        {
            public string CA;
            public Dictionary<string, string> Codes = new Dictionary<string, string>();
            public Dictionary<string, string> Tickets = new Dictionary<string, string>();
            public List<UserRecord> Users = new List<UserRecord>();
            public List<JObject> Distributions = new List<JObject>();
            public List<JObject> Reports = new List<JObject>();
            public List<JObject> Releases = new List<JObject>();
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly string dataFile;
        private readonly Records records;
        private readonly X509Certificate2 ca;

        /// <summary>Port from the first argument (default 5080); records beside the program.</summary>
        internal static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            new BackendServer(port, Path.Combine(AppContext.BaseDirectory, "server.json")).Start();
            Console.WriteLine($"AViewer server stand-in on http://localhost:{port}/ (Ctrl+C ends it)");
            Thread.Sleep(Timeout.Infinite);
        }

        public BackendServer(int port, string dataFile)
        {
            this.dataFile = dataFile;
            records = File.Exists(dataFile) ? JsonConvert.DeserializeObject<Records>(File.ReadAllText(dataFile)) : new Records();
            if (records.CA == null)
            {
                using RSA key = RSA.Create(2048);
                CertificateRequest request = new CertificateRequest("CN=AViewer Server Stand-in CA", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
                using X509Certificate2 self = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(20));
                records.CA = Convert.ToBase64String(self.Export(X509ContentType.Pkcs12));
                Save();
            }
            ca = X509CertificateLoader.LoadPkcs12(Convert.FromBase64String(records.CA), null, X509KeyStorageFlags.EphemeralKeySet);
            listener.Prefixes.Add($"http://localhost:{port}/");
        }

        /// <summary>The verification code last printed for that mobile number.</summary>
        public string LastCodeFor(string mobileNumber)
        {
            lock (records)
            {
                return records.Codes.TryGetValue(mobileNumber, out string code) ? code : null;
            }
        }

        /// <summary>Leak reports recorded, as posted.</summary>
        public IReadOnlyList<JObject> Reports
        {
            get { lock (records) return records.Reports.ToArray(); }
        }

        /// <summary>Adds a release (keys appID, appName, appVersion, publicDate, updataInfo, necessary) to the records.</summary>
        public void AddRelease(JObject release)
        {
            lock (records)
            {
                records.Releases.Add(release);
                Save();
            }
        }

        public void Start()
        {
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    try { Answer(await listener.GetContextAsync()); }
                    catch (Exception) { }
                }
            });
        }

        public void Dispose()
        {
            listener.Close();
            ca.Dispose();
        }

        private void Save() => File.WriteAllText(dataFile, JsonConvert.SerializeObject(records, Formatting.Indented));

        private void Answer(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath.Trim('/');
            int status = 200;
            string type = "application/json", text;
            lock (records)
            {
                try
                {
                    if (context.Request.HttpMethod == "GET")
                    {
                        type = "text/html";
                        text = Page(path, ref status);
                    }
                    else
                    {
                        string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                        text = Post(path, body, context.Request.Headers["ticket"] ?? "");
                        if (text == null)
                        {
                            status = 404;
                            text = Reply(404, null, "No such address.");
                        }
                        else
                        {
                            Save();
                        }
                    }
                }
                catch (Exception ex)
                {
                    text = Reply(500, null, ex.Message);
                }
            }
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentType = type + "; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static string Reply(int code, JToken data, string message = null, string ticket = null)
        {
            JObject reply = new JObject { ["code"] = code };
            if (code == 200)
            {
                reply["data"] = data ?? JValue.CreateNull();
                if (ticket != null)
                {
                    reply["ticket"] = ticket;
                }
            }
            else
            {
                reply["message"] = message;
            }
            return reply.ToString(Formatting.None);
        }

        /// <summary>A body that is a JSON string gives its value; any other text is taken as it is.</summary>
        private static string Text(string body) => body.StartsWith('"') ? (string)JToken.Parse(body) : body;

        /// <summary>Answers an API call; null for an unknown address.</summary>
        private string Post(string path, string body, string ticket)
        {
            switch (path)
            {
                case "user/GetVerificationCode":
                    {
                        string mobile = Text(body);
                        string code = RandomNumberGenerator.GetInt32(1000000).ToString("D6");
                        records.Codes[mobile] = code;
                        Console.WriteLine($"SMS to {mobile}: verification code {code}");
                        return Reply(200, null);
                    }
                case "user/Register":
                    {
                        JObject posted = JObject.Parse(body);
                        string mobile = (string)posted["MobileNumber"];
                        if (LastCodeFor(mobile) != ticket)
                        {
                            return Reply(4000, null, "Verification code invalid.");
                        }
                        UserRecord user = records.Users.FirstOrDefault(u => u.MobileNumber == mobile);
                        if (user == null)
                        {
                            user = new UserRecord { userId = Guid.NewGuid().ToString(), MobileNumber = mobile, UserChainID = Guid.NewGuid().ToString("N") };
                            records.Users.Add(user);
                        }
                        user.RealName = (string)posted["RealName"];
                        string session = Guid.NewGuid().ToString("N");
                        records.Tickets[session] = user.userId;
                        return Reply(200, JObject.FromObject(user), null, session);
                    }
                case "user/RequestCertificate":
                    {
                        UserRecord user = records.Tickets.TryGetValue(ticket, out string id) ? records.Users.First(u => u.userId == id) : null;
                        if (user == null)
                        {
                            return Reply(500, null, "Unknown ticket.");
                        }
                        CertificateRequest csr = CertificateRequest.LoadSigningRequestPem(Text(body), HashAlgorithmName.SHA256);
                        string cn = csr.SubjectName.EnumerateRelativeDistinguishedNames()
                            .First(n => n.GetSingleElementType().Value == "2.5.4.3").GetSingleElementValue();
                        CertificateRequest request = new CertificateRequest(new X500DistinguishedName($"CN={cn}, OU={user.UserChainID}"),
                            csr.PublicKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                        byte[] serial = RandomNumberGenerator.GetBytes(16);
                        serial[0] &= 0x7F;
                        using X509Certificate2 certificate = request.Create(ca, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1), serial);
                        user.PublicKey = Convert.ToBase64String(csr.PublicKey.ExportSubjectPublicKeyInfo());
                        string pwd = Guid.NewGuid().ToString("N");
                        return Reply(200, new JObject
                        {
                            ["pfx"] = Convert.ToBase64String(certificate.Export(X509ContentType.Pkcs12, pwd)),
                            ["pwd"] = pwd,
                            ["chainid"] = user.UserChainID
                        });
                    }
                case "user/GetContact":
                    {
                        string mobile = (string)JObject.Parse(body)["MobileNumber"];
                        UserRecord user = records.Users.FirstOrDefault(u => u.MobileNumber == mobile);
                        return user == null ? Reply(404, null, "No registered user has this mobile number.") : Reply(200, JObject.FromObject(user));
                    }
                case "file/distributeTo":
                    {
                        JObject distribution = JObject.Parse(body);
                        if (!records.Users.Any(u => u.UserChainID == (string)distribution["ReceiverChainID"]))
                        {
                            return Reply(404, null, "The receiver is not registered.");
                        }
                        int number = records.Distributions.Count + 1;
                        JObject codes = new JObject
                        {
                            ["BusinessAddress"] = Convert.ToHexString(RandomNumberGenerator.GetBytes(8)),
                            ["DCI"] = $"DCI-{number:D8}",
                            ["DOI"] = $"DOI-{number:D8}"
                        };
                        distribution.Merge(codes);
                        records.Distributions.Add(distribution);
                        return Reply(200, codes);
                    }
                case "feedback/leakage":
                    records.Reports.Add(JObject.Parse(body));
                    return Reply(200, null);
                case "app/version":
                    {
                        string appId = (string)JObject.Parse(body)["UserAppID"];
                        return Reply(200, new JArray(records.Releases.Where(r => (string)r["appID"] == appId)
                            .OrderByDescending(r => Version.Parse((string)r["appVersion"]))));
                    }
                default:
                    return null;
            }
        }

        /// <summary>The page for a user (user/chain id), a distribution (license/ or business/ + code) or the site.</summary>
        private string Page(string path, ref int status)
        {
            string[] parts = path.Split('/', 2);
            JObject item = null;
            if (parts.Length == 2 && parts[0] == "user")
            {
                UserRecord user = records.Users.FirstOrDefault(u => u.UserChainID == parts[1]);
                item = user == null ? null : new JObject { ["RealName"] = user.RealName, ["UserChainID"] = user.UserChainID };
            }
            else if (parts.Length == 2 && (parts[0] == "license" || parts[0] == "business"))
            {
                item = records.Distributions.FirstOrDefault(d => (string)d["BusinessAddress"] == parts[1]);
            }
            else
            {
                item = new JObject { ["Users"] = records.Users.Count, ["Distributions"] = records.Distributions.Count, ["Leak reports"] = records.Reports.Count };
            }
            if (item == null)
            {
                status = 404;
                return "<html><body><h1>Not found</h1></body></html>";
            }
            StringBuilder html = new StringBuilder($"<html><head><meta charset=\"utf-8\"><title>AViewer</title></head><body><h1>AViewer {WebUtility.HtmlEncode(path)}</h1><table>");
            foreach (JProperty property in item.Properties())
            {
                html.Append($"<tr><td>{WebUtility.HtmlEncode(property.Name)}</td><td>{WebUtility.HtmlEncode(property.Value.ToString())}</td></tr>");
            }
            return html.Append("</table></body></html>").ToString();
        }
    }
}
