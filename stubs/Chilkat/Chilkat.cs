// Stand-in for the Chilkat library: only the members the connectors call, written from what the
// connectors expect of them. Every unlock is refused, so the licence check stays in force; the
// rest does the real work through HttpWebRequest, System.Xml.Linq and Newtonsoft.Json.
// The one setting: when the environment variable CHILKAT_ENDPOINT is set (for example
// http://127.0.0.1:8600), every Rest and Http connection goes there in plain HTTP, and the Host
// header (and so the AWS signature) keeps the host name the code asked for.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Chilkat
{
    public class Global
    {
        /// <summary>
        /// No unlock code is accepted.
        /// </summary>
        public bool UnlockBundle(string unlockCode)
        {
            return false;
        }
    }

    public class AuthAws
    {
        public string AccessKey { get; set; }
        public string SecretKey { get; set; }
        public string ServiceName { get; set; }
        public string Region { get; set; } = "us-east-1";
    }

    public class AuthGoogle
    {
        public string AccessToken { get; set; }
    }

    public class StringBuilder
    {
        private readonly System.Text.StringBuilder m_text = new System.Text.StringBuilder();

        public int Length { get { return m_text.Length; } }

        public bool SetString(string value)
        {
            m_text.Clear().Append(value ?? "");
            return true;
        }

        public bool Append(string value)
        {
            m_text.Append(value);
            return true;
        }

        public string GetAsString()
        {
            return m_text.ToString();
        }

        public override string ToString()
        {
            return m_text.ToString();
        }

        /// <summary>
        /// URL-encodes the text as UTF-8 (the "url" encoding the connectors ask for).
        /// </summary>
        public string GetEncoded(string encoding, string charset)
        {
            // Both arguments are ignored and the text is always percent-encoded as UTF-8.
            // Chilkat's GetEncoded honours the encoding name, such as base64 or hex, and the
            // charset.
            return Transport.Encode(m_text.ToString(), false);
        }

        /// <summary>
        /// The text between the first beginMark and the endMark after it, or null when either is absent.
        /// </summary>
        public string GetBetween(string beginMark, string endMark)
        {
            string text = m_text.ToString();
            int start = text.IndexOf(beginMark, StringComparison.Ordinal);
            if (start < 0)
            {
                return null;
            }
            start += beginMark.Length;
            int end = text.IndexOf(endMark, start, StringComparison.Ordinal);
            return end < 0 ? null : text.Substring(start, end - start);
        }
    }

    /// <summary>
    /// The answer to one request: Status is 0 when no response came, and Error then says why.
    /// </summary>
    internal class HttpResult
    {
        public int Status;
        public byte[] Body = new byte[0];
        public string Error = "";
    }

    internal static class Transport
    {
        /// <summary>
        /// Where a connection to host:port really goes: CHILKAT_ENDPOINT when set, else the host itself.
        /// </summary>
        public static Uri Target(string host, int port, bool tls)
        {
            string endpoint = Environment.GetEnvironmentVariable("CHILKAT_ENDPOINT");
            if (!string.IsNullOrEmpty(endpoint))
            {
                return new Uri(endpoint);
            }
            return new UriBuilder(tls ? "https" : "http", host, port).Uri;
        }

        /// <summary>
        /// RFC 3986 percent-encoding of the UTF-8 bytes, as AWS Signature Version 4 requires.
        /// </summary>
        public static string Encode(string value, bool keepSlash)
        {
            System.Text.StringBuilder encoded = new System.Text.StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(value))
            {
                char c = (char)b;
                if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9')
                    || c == '-' || c == '_' || c == '.' || c == '~' || (keepSlash && c == '/'))
                {
                    encoded.Append(c);
                }
                else
                {
                    encoded.Append('%').Append(b.ToString("X2"));
                }
            }
            return encoded.ToString();
        }

        /// <summary>
        /// Sends one request to connectHost:port with the given Host header. The query of
        /// pathAndQuery and the extra parameters are sent in their canonical (sorted, encoded)
        /// form, which is also what an AWS signature covers. A 4xx/5xx answer is a response.
        /// </summary>
        public static HttpResult Send(string verb, string hostHeader, string connectHost, int port, bool tls, string pathAndQuery,
            IEnumerable<KeyValuePair<string, string>> extraQuery, IDictionary<string, string> headers, string body, AuthAws aws)
        {
            HttpResult result = new HttpResult();
            try
            {
                string[] parts = pathAndQuery.Split(new char[] { '?' }, 2);
                List<KeyValuePair<string, string>> query = new List<KeyValuePair<string, string>>();
                if (parts.Length > 1)
                {
                    foreach (string pair in parts[1].Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        string[] nameValue = pair.Split(new char[] { '=' }, 2);
                        query.Add(new KeyValuePair<string, string>(Uri.UnescapeDataString(nameValue[0]),
                            nameValue.Length > 1 ? Uri.UnescapeDataString(nameValue[1]) : ""));
                    }
                }
                query.AddRange(extraQuery);
                string path = Encode(parts[0], true);
                string queryString = string.Join("&", query
                    .Select(p => new KeyValuePair<string, string>(Encode(p.Key, false), Encode(p.Value ?? "", false)))
                    .OrderBy(p => p.Key, StringComparer.Ordinal).ThenBy(p => p.Value, StringComparer.Ordinal)
                    .Select(p => p.Key + "=" + p.Value));
                byte[] payload = body == null ? new byte[0] : Encoding.UTF8.GetBytes(body);

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(
                    new Uri(Target(connectHost, port, tls), path + (queryString.Length > 0 ? "?" + queryString : "")));
                request.Method = verb;
                request.Host = hostHeader;
                foreach (KeyValuePair<string, string> header in headers)
                {
                    if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                    {
                        request.ContentType = header.Value;
                    }
                    else
                    {
                        request.Headers[header.Key] = header.Value;
                    }
                }
                if (aws != null)
                {
                    SignV4(request.Headers, verb, hostHeader, path, queryString, payload, aws);
                }
                if (body != null)
                {
                    request.ContentLength = payload.Length;
                    using (Stream requestStream = request.GetRequestStream())
                    {
                        requestStream.Write(payload, 0, payload.Length);
                    }
                }

                HttpWebResponse response;
                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException ex) when (ex.Response != null)
                {
                    response = (HttpWebResponse)ex.Response;
                }
                using (response)
                using (MemoryStream content = new MemoryStream())
                {
                    response.GetResponseStream().CopyTo(content);
                    result.Body = content.ToArray();
                    result.Status = (int)response.StatusCode;
                }
            }
            catch (Exception ex)
            {
                result.Error = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Signs a request with AWS Signature Version 4 over the host, x-amz-content-sha256 and
        /// x-amz-date headers.
        /// </summary>
        private static void SignV4(WebHeaderCollection headers, string verb, string host, string path, string query, byte[] payload, AuthAws aws)
        {
            DateTime now = DateTime.UtcNow;
            string amzDate = now.ToString("yyyyMMddTHHmmssZ");
            string date = now.ToString("yyyyMMdd");
            string payloadHash = Hex(SHA256.Create().ComputeHash(payload));
            headers["x-amz-date"] = amzDate;
            headers["x-amz-content-sha256"] = payloadHash;

            string signedHeaders = "host;x-amz-content-sha256;x-amz-date";
            string canonicalRequest = verb + "\n" + path + "\n" + query + "\n"
                + "host:" + host + "\nx-amz-content-sha256:" + payloadHash + "\nx-amz-date:" + amzDate + "\n\n"
                + signedHeaders + "\n" + payloadHash;
            string scope = date + "/" + aws.Region + "/" + aws.ServiceName + "/aws4_request";
            string stringToSign = "AWS4-HMAC-SHA256\n" + amzDate + "\n" + scope + "\n"
                + Hex(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(canonicalRequest)));

            byte[] key = Encoding.UTF8.GetBytes("AWS4" + aws.SecretKey);
            foreach (string part in new string[] { date, aws.Region, aws.ServiceName, "aws4_request" })
            {
                key = new HMACSHA256(key).ComputeHash(Encoding.UTF8.GetBytes(part ?? ""));
            }
            string signature = Hex(new HMACSHA256(key).ComputeHash(Encoding.UTF8.GetBytes(stringToSign)));
            headers["Authorization"] = "AWS4-HMAC-SHA256 Credential=" + aws.AccessKey + "/" + scope
                + ", SignedHeaders=" + signedHeaders + ", Signature=" + signature;
        }

        private static string Hex(byte[] bytes)
        {
            return string.Concat(bytes.Select(b => b.ToString("x2")));
        }
    }

    public class Rest
    {
        private string m_host;
        private int m_port;
        private bool m_tls;
        private AuthAws m_authAws;
        private AuthGoogle m_authGoogle;
        private readonly List<KeyValuePair<string, string>> m_queryParams = new List<KeyValuePair<string, string>>();
        private readonly Dictionary<string, string> m_headers = new Dictionary<string, string>();

        /// <summary>
        /// Overrides the Host header; the connection still goes where Connect pointed it.
        /// </summary>
        public string Host { get; set; }
        public int ResponseStatusCode { get; private set; }
        public bool LastMethodSuccess { get; private set; }
        /// <summary>
        /// Holds only an exception message or is empty, while Chilkat's LastErrorText is a full log
        /// of the last call.
        /// </summary>
        public string LastErrorText { get; private set; } = "";

        /// <summary>
        /// Checks that a TCP connection to the endpoint can be opened, and keeps it as the
        /// target of the requests that follow.
        /// </summary>
        public bool Connect(string hostname, int port, bool tls, bool autoReconnect)
        {
            // Only a plain TCP connection is probed and closed again, with no TLS handshake even
            // when tls is true, and autoReconnect is ignored. Each request then opens its own
            // connection, whereas Chilkat's Rest keeps the connection made here for the requests
            // that follow.
            m_host = hostname;
            m_port = port;
            m_tls = tls;
            try
            {
                Uri target = Transport.Target(hostname, port, tls);
                using (TcpClient client = new TcpClient())
                {
                    if (!client.ConnectAsync(target.Host, target.Port).Wait(10000))
                    {
                        throw new TimeoutException("Connection to " + target.Authority + " timed out.");
                    }
                }
                LastErrorText = "";
                LastMethodSuccess = true;
            }
            catch (Exception ex)
            {
                LastErrorText = ex.GetBaseException().Message;
                LastMethodSuccess = false;
            }
            return LastMethodSuccess;
        }

        public bool SetAuthAws(AuthAws authProvider)
        {
            m_authAws = authProvider;
            return true;
        }

        public bool SetAuthGoogle(AuthGoogle authProvider)
        {
            m_authGoogle = authProvider;
            return true;
        }

        public bool AddQueryParam(string name, string value)
        {
            m_queryParams.Add(new KeyValuePair<string, string>(name, value));
            return true;
        }

        public bool AddHeader(string name, string value)
        {
            m_headers[name] = value;
            return true;
        }

        public string FullRequestNoBody(string httpVerb, string uriPath)
        {
            return Request(httpVerb, uriPath, null);
        }

        public bool FullRequestNoBodySb(string httpVerb, string uriPath, StringBuilder sb)
        {
            sb.SetString(Request(httpVerb, uriPath, null));
            return LastMethodSuccess;
        }

        public string FullRequestString(string httpVerb, string uriPath, string bodyText)
        {
            return Request(httpVerb, uriPath, bodyText);
        }

        private string Request(string httpVerb, string uriPath, string bodyText)
        {
            Dictionary<string, string> headers = new Dictionary<string, string>(m_headers);
            if (m_authGoogle != null)
            {
                headers["Authorization"] = "Bearer " + m_authGoogle.AccessToken;
            }
            HttpResult result = Transport.Send(httpVerb, Host ?? m_host, m_host, m_port, m_tls, uriPath,
                m_queryParams, headers, bodyText, m_authAws);
            ResponseStatusCode = result.Status;
            LastErrorText = result.Error;
            LastMethodSuccess = result.Status != 0;
            return LastMethodSuccess ? Encoding.UTF8.GetString(result.Body) : null;
        }
    }

    public class Http
    {
        public string AwsAccessKey { get; set; }
        public string AwsSecretKey { get; set; }
        public string AwsRegion { get; set; } = "us-east-1";
        /// <summary>
        /// Never read: requests are always signed with Version 4, while Chilkat also signs with
        /// Version 2 when this is 2.
        /// </summary>
        public int AwsSignatureVersion { get; set; } = 4;
        public bool S3Ssl { get; set; } = true;
        /// <summary>
        /// Never read; nothing is logged.
        /// </summary>
        public bool VerboseLogging { get; set; }
        public bool LastMethodSuccess { get; private set; }
        public int LastStatus { get; private set; }
        public string LastErrorText { get; private set; } = "";

        /// <summary>
        /// No unlock code is accepted.
        /// </summary>
        public bool UnlockComponent(string unlockCode)
        {
            return false;
        }

        /// <summary>
        /// Lists a bucket: "bucket?query" becomes a signed GET of /?query on the bucket's host.
        /// Returns the XML body, or null when no response came.
        /// </summary>
        public string S3_ListBucketObjects(string bucketPath)
        {
            string[] parts = bucketPath.Split(new char[] { '?' }, 2);
            HttpResult result = S3Get(parts[0], "/" + (parts.Length > 1 ? "?" + parts[1] : ""));
            LastMethodSuccess = result.Status != 0;
            return LastMethodSuccess ? Encoding.UTF8.GetString(result.Body) : null;
        }

        /// <summary>
        /// Downloads one object into localFilePath; true only on status 200.
        /// </summary>
        public bool S3_DownloadFile(string bucketName, string objectName, string localFilePath)
        {
            HttpResult result = S3Get(bucketName, "/" + objectName);
            LastMethodSuccess = result.Status == 200;
            if (LastMethodSuccess)
            {
                File.WriteAllBytes(localFilePath, result.Body);
            }
            return LastMethodSuccess;
        }

        private HttpResult S3Get(string bucketName, string pathAndQuery)
        {
            string host = bucketName + ".s3.amazonaws.com";
            AuthAws aws = new AuthAws { AccessKey = AwsAccessKey, SecretKey = AwsSecretKey, Region = AwsRegion, ServiceName = "s3" };
            HttpResult result = Transport.Send("GET", host, host, S3Ssl ? 443 : 80, S3Ssl, pathAndQuery,
                new KeyValuePair<string, string>[0], new Dictionary<string, string>(), null, aws);
            LastStatus = result.Status;
            LastErrorText = result.Error;
            return result;
        }
    }

    /// <summary>
    /// An XML document standing on its root element. Paths such as "a|b[i]|c" step through
    /// children by name (without namespace); "[i]" takes the I-th child of that name, "[n]" the n-th.
    /// </summary>
    public class Xml
    {
        private XElement m_root = new XElement("root");

        public int I { get; set; }

        public bool LoadXml(string xmlData)
        {
            try
            {
                m_root = XElement.Parse(xmlData);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool LoadSb(StringBuilder sb, bool autoTrim)
        {
            return LoadXml(autoTrim ? sb.GetAsString().Trim() : sb.GetAsString());
        }

        public string GetChildContent(string tagPath)
        {
            XElement element = Follow(tagPath);
            return element == null ? null : element.Value;
        }

        public int NumChildrenHavingTag(string tagPath)
        {
            int cut = tagPath.LastIndexOf('|');
            XElement parent = cut < 0 ? m_root : Follow(tagPath.Substring(0, cut));
            string tag = tagPath.Substring(cut + 1);
            return parent == null ? 0 : parent.Elements().Count(e => e.Name.LocalName == tag);
        }

        /// <summary>
        /// Whether the content of the child tag matches pattern, where '*' stands for any text.
        /// </summary>
        public bool ChildContentMatches(string tagPath, string pattern, bool caseSensitive)
        {
            string content = GetChildContent(tagPath);
            string regex = "^" + string.Join(".*", pattern.Split('*').Select(Regex.Escape)) + "$";
            return content != null && Regex.IsMatch(content, regex, caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase);
        }

        private XElement Follow(string tagPath)
        {
            XElement element = m_root;
            foreach (string step in tagPath.Split('|'))
            {
                Match match = Regex.Match(step, @"^(.*?)(?:\[(\w+)\])?$");
                string name = match.Groups[1].Value;
                string index = match.Groups[2].Value;
                int n = index == "" ? 0 : index == "i" ? I : int.Parse(index);
                element = element?.Elements().Where(e => e.Name.LocalName == name).ElementAtOrDefault(n);
            }
            return element;
        }
    }

    public class JsonObject
    {
        private JObject m_object;

        public JsonObject() : this(new JObject())
        {
        }

        private JsonObject(JObject node)
        {
            m_object = node;
        }

        public bool EmitCompact { get; set; } = true;
        public int Size { get { return m_object.Count; } }

        public bool AppendInt(string name, int value)
        {
            m_object[name] = value;
            return true;
        }

        public bool AddObjectAt(int index, string name)
        {
            return AddAt(index, new JProperty(name, new JObject()));
        }

        public bool AddStringAt(int index, string name, string value)
        {
            return AddAt(index, new JProperty(name, value));
        }

        /// <summary>
        /// The object member at index, as a JsonObject over the same node, or null.
        /// </summary>
        public JsonObject ObjectAt(int index)
        {
            JProperty member = m_object.Properties().ElementAtOrDefault(index);
            return member != null && member.Value is JObject ? new JsonObject((JObject)member.Value) : null;
        }

        public string Emit()
        {
            return m_object.ToString(EmitCompact ? Formatting.None : Formatting.Indented);
        }

        public bool Load(string json)
        {
            try
            {
                m_object = JObject.Parse(json);
                return true;
            }
            catch (JsonException)
            {
                return false;
            }
        }

        /// <summary>
        /// The length of the named array, or -1 when there is no such array.
        /// </summary>
        public int SizeOfArray(string jsonPath)
        {
            // The path is used only as a top-level member name. Chilkat's JSON paths also step
            // through nested members and array items, as in a.b[0].c, which here give -1.
            JArray array = m_object[jsonPath] as JArray;
            return array == null ? -1 : array.Count;
        }

        // Index -1 (or past the end) appends; any other index inserts before that member.
        private bool AddAt(int index, JProperty member)
        {
            if (index < 0 || index >= m_object.Count)
            {
                m_object.Add(member);
            }
            else
            {
                m_object.Properties().ElementAt(index).AddBeforeSelf(member);
            }
            return true;
        }
    }

    /// <summary>
    /// The client side of an OAuth2 authorization-code flow with PKCE: StartAuth gives the URL
    /// to open and listens on ListenPort for the redirect, whose code is then traded at
    /// TokenEndpoint for AccessToken and RefreshToken. LastMethodSuccess turns true once that
    /// trade succeeds.
    /// </summary>
    public class OAuth2 : IDisposable
    {
        private HttpListener m_listener;
        private string m_state;
        private string m_verifier;

        public int ListenPort { get; set; }
        public string AuthorizationEndpoint { get; set; }
        public string TokenEndpoint { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string Scope { get; set; }
        public bool CodeChallenge { get; set; }
        /// <summary>
        /// Never read: the challenge is always sent as S256, whereas Chilkat also sends the plain
        /// method when this is set to it.
        /// </summary>
        public string CodeChallengeMethod { get; set; }
        public string AccessToken { get; private set; }
        public string RefreshToken { get; private set; }
        public bool LastMethodSuccess { get; private set; }
        public string LastErrorText { get; private set; } = "";

        private string RedirectUri { get { return "http://localhost:" + ListenPort + "/"; } }

        /// <summary>
        /// There is no AuthFlowState here to poll, unlike Chilkat's OAuth2. Completion shows only
        /// as AccessToken becoming set and LastMethodSuccess turning true.
        /// </summary>
        public string StartAuth()
        {
            m_state = RandomToken();
            m_verifier = RandomToken();
            string url = AuthorizationEndpoint + "?response_type=code&client_id=" + Uri.EscapeDataString(ClientId)
                + "&redirect_uri=" + Uri.EscapeDataString(RedirectUri) + "&scope=" + Uri.EscapeDataString(Scope) + "&state=" + m_state;
            if (CodeChallenge)
            {
                url += "&code_challenge=" + Base64Url(SHA256.Create().ComputeHash(Encoding.ASCII.GetBytes(m_verifier)))
                    + "&code_challenge_method=S256";
            }
            LastMethodSuccess = false;
            try
            {
                m_listener = new HttpListener();
                m_listener.Prefixes.Add(RedirectUri);
                m_listener.Start();
                m_listener.BeginGetContext(OnRedirect, null);
                LastErrorText = "Waiting for the authorization redirect.";
                return url;
            }
            catch (Exception ex)
            {
                LastErrorText = ex.Message;
                return null;
            }
        }

        public void Dispose()
        {
            if (m_listener != null)
            {
                m_listener.Close();
            }
        }

        private void OnRedirect(IAsyncResult ar)
        {
            try
            {
                HttpListenerContext context = m_listener.EndGetContext(ar);
                NameValueCollection query = context.Request.QueryString;
                string page = "Authorization failed: " + query["error"];
                if (query["state"] == m_state && query["code"] != null)
                {
                    NameValueCollection form = new NameValueCollection
                    {
                        { "grant_type", "authorization_code" }, { "code", query["code"] }, { "redirect_uri", RedirectUri },
                        { "client_id", ClientId }, { "client_secret", ClientSecret }
                    };
                    if (CodeChallenge)
                    {
                        form.Add("code_verifier", m_verifier);
                    }
                    JObject token;
                    using (WebClient web = new WebClient())
                    {
                        token = JObject.Parse(Encoding.UTF8.GetString(web.UploadValues(TokenEndpoint, form)));
                    }
                    LastMethodSuccess = true;
                    LastErrorText = "";
                    RefreshToken = (string)token["refresh_token"];
                    // Set last: the caller waits for the access token to appear.
                    AccessToken = (string)token["access_token"];
                    page = "Authorization complete. This window can be closed.";
                }
                byte[] content = Encoding.UTF8.GetBytes(page);
                context.Response.OutputStream.Write(content, 0, content.Length);
                context.Response.Close();
            }
            catch (Exception ex)
            {
                LastErrorText = ex.Message;
            }
        }

        private static string RandomToken()
        {
            byte[] bytes = new byte[32];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }
            return Base64Url(bytes);
        }

        private static string Base64Url(byte[] bytes)
        {
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
