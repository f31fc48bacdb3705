// Stand-in server for the two AWS services the connectors reach past a refused Chilkat unlock:
// IAM (the Query API actions behind GetUsersDetail) and S3 (ListObjectsV2 and GetObject over one
// folder per bucket). It answers from a JSON data file, dispatching on the Host header that the
// Chilkat stand-in keeps when CHILKAT_ENDPOINT points at this server. A request is accepted when
// its Signature Version 4 credential names the data's access key; the signature is not checked.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AwsStub
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: AwsStub.exe <data.json> <port>");
                return;
            }
            AwsStubServer server = new AwsStubServer(args[0], int.Parse(args[1]));
            server.Start();
            Console.WriteLine("AWS stand-in (IAM, S3) listening on port " + args[1] + ". Stop it with Ctrl+C.");
            Thread.Sleep(Timeout.Infinite);
        }
    }

    public class AwsStubServer : IDisposable
    {
        private const string S3HostSuffix = ".s3.amazonaws.com";
        private readonly JObject m_data;
        private readonly string m_bucketFolder;
        private readonly HttpListener m_listener = new HttpListener();

        /// <summary>
        /// An entity the request names and the data does not hold (answered with 404).
        /// </summary>
        private class MissingException : Exception
        {
            public readonly string Code;

            public MissingException(string code, string message) : base(message)
            {
                Code = code;
            }
        }

        public AwsStubServer(string dataFilePath, int port)
        {
            using (JsonTextReader reader = new JsonTextReader(new StringReader(File.ReadAllText(dataFilePath))))
            {
                reader.DateParseHandling = DateParseHandling.None;
                m_data = JObject.Load(reader);
            }
            m_bucketFolder = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(dataFilePath)), (string)m_data["BucketFolder"]);
            m_listener.Prefixes.Add("http://+:" + port + "/");
        }

        public void Start()
        {
            m_listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            m_listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = m_listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Answer(context.Request, context.Response);
                }
                catch (MissingException ex)
                {
                    Reply(context.Response, 404, ErrorXml(ex.Code, ex.Message));
                }
                catch (Exception ex)
                {
                    Reply(context.Response, 500, ErrorXml("InternalError", ex.Message));
                }
            }
        }

        private void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            string host = (request.Headers["Host"] ?? "").Split(':')[0];
            Match credential = Regex.Match(request.Headers["Authorization"] ?? "", "Credential=([^/]*)/");
            if (!credential.Success || credential.Groups[1].Value != (string)m_data["AccessKey"])
            {
                Reply(response, 403, ErrorXml("InvalidAccessKeyId", "The AWS access key ID in the request does not exist in the data."));
            }
            else if (host == "iam.amazonaws.com")
            {
                AnswerIam(request.QueryString, response);
            }
            else if (host.EndsWith(S3HostSuffix))
            {
                AnswerS3(host.Substring(0, host.Length - S3HostSuffix.Length), request, response);
            }
            else
            {
                Reply(response, 400, ErrorXml("InvalidRequest", "No service answers for host " + host + "."));
            }
        }

        #region IAM
        /// <summary>
        /// Paging parameters such as Marker and MaxItems are ignored. Every list answer holds all
        /// matching entries and IsTruncated is always false, while IAM pages its lists.
        /// </summary>
        private void AnswerIam(NameValueCollection query, HttpListenerResponse response)
        {
            string action = query["Action"];
            object result;
            switch (action)
            {
                case "ListUsers":
                    result = new XElement("Users", m_data["Users"].Children<JObject>().Select(UserMember));
                    break;
                case "ListGroups":
                    result = new XElement("Groups", m_data["Groups"].Children<JObject>().Select(GroupMember));
                    break;
                case "ListGroupsForUser":
                    result = new XElement("Groups", Find("Users", "UserName", query["UserName"])["Groups"]
                        .Select(name => GroupMember(Find("Groups", "GroupName", (string)name))));
                    break;
                case "ListAttachedUserPolicies":
                    result = AttachedPolicies(Find("Users", "UserName", query["UserName"]));
                    break;
                case "ListAttachedGroupPolicies":
                    result = AttachedPolicies(Find("Groups", "GroupName", query["GroupName"]));
                    break;
                case "GetPolicy":
                    result = PolicyElement(Find("Policies", "Arn", query["PolicyArn"]));
                    break;
                case "GetPolicyVersion":
                    JObject policy = Find("Policies", "Arn", query["PolicyArn"]);
                    // Only a policy's default version exists here. IAM keeps several versions per
                    // policy, so a request for any other version gets NoSuchEntity.
                    if ((string)policy["DefaultVersionId"] != query["VersionId"])
                    {
                        throw new MissingException("NoSuchEntity", "Policy version " + query["VersionId"] + " does not exist.");
                    }
                    result = new XElement("PolicyVersion",
                        new XElement("Document", Uri.EscapeDataString(policy["Document"].ToString(Formatting.None))),
                        new XElement("VersionId", query["VersionId"]),
                        new XElement("IsDefaultVersion", "true"),
                        new XElement("CreateDate", (string)policy["CreateDate"]));
                    break;
                default:
                    Reply(response, 400, ErrorXml("InvalidAction", "Unknown action " + action + "."));
                    return;
            }

            XElement answer = new XElement(action + "Response",
                new XElement(action + "Result", result, new XElement("IsTruncated", "false")),
                new XElement("ResponseMetadata", new XElement("RequestId", Guid.NewGuid().ToString())));
            Reply(response, 200, InNamespace(answer, "https://iam.amazonaws.com/doc/2010-05-08/"));
        }

        private JObject Find(string list, string field, string value)
        {
            JObject item = m_data[list].Children<JObject>().FirstOrDefault(o => (string)o[field] == value);
            if (item == null)
            {
                throw new MissingException("NoSuchEntity", "The " + field + " " + value + " cannot be found.");
            }
            return item;
        }

        private XElement UserMember(JObject user)
        {
            // Path is always "/" and the ARN is built from AccountId and the name alone. IAM keeps
            // each user's and group's own path and puts it into the ARN.
            return new XElement("member",
                new XElement("Path", "/"),
                new XElement("UserName", (string)user["UserName"]),
                new XElement("UserId", (string)user["UserId"]),
                new XElement("Arn", "arn:aws:iam::" + m_data["AccountId"] + ":user/" + user["UserName"]),
                new XElement("CreateDate", (string)user["CreateDate"]));
        }

        private XElement GroupMember(JObject group)
        {
            return new XElement("member",
                new XElement("Path", "/"),
                new XElement("GroupName", (string)group["GroupName"]),
                new XElement("GroupId", (string)group["GroupId"]),
                new XElement("Arn", "arn:aws:iam::" + m_data["AccountId"] + ":group/" + group["GroupName"]),
                new XElement("CreateDate", (string)group["CreateDate"]));
        }

        private XElement AttachedPolicies(JObject userOrGroup)
        {
            return new XElement("AttachedPolicies", userOrGroup["Policies"].Select(arn => new XElement("member",
                new XElement("PolicyName", (string)Find("Policies", "Arn", (string)arn)["PolicyName"]),
                new XElement("PolicyArn", (string)arn))));
        }

        private XElement PolicyElement(JObject policy)
        {
            string arn = (string)policy["Arn"];
            int attachments = m_data["Users"].Concat(m_data["Groups"]).Count(o => o["Policies"].Any(p => (string)p == arn));
            return new XElement("Policy",
                new XElement("PolicyName", (string)policy["PolicyName"]),
                new XElement("PolicyId", (string)policy["PolicyId"]),
                new XElement("Arn", arn),
                new XElement("Path", "/"),
                new XElement("DefaultVersionId", (string)policy["DefaultVersionId"]),
                new XElement("AttachmentCount", attachments),
                new XElement("IsAttachable", "true"),
                new XElement("CreateDate", (string)policy["CreateDate"]),
                new XElement("UpdateDate", (string)policy["CreateDate"]));
        }
        #endregion

        #region S3
        /// <summary>
        /// Objects are the files under the bucket's folder; an empty folder stands for a folder
        /// object, whose key ends with '/'.
        /// </summary>
        private void AnswerS3(string bucket, HttpListenerRequest request, HttpListenerResponse response)
        {
            string folder = Path.Combine(m_bucketFolder, bucket);
            if (!Directory.Exists(folder))
            {
                throw new MissingException("NoSuchBucket", "The bucket " + bucket + " does not exist.");
            }
            // Only virtual-hosted bucket names reach this method; a path-style request to
            // s3.amazonaws.com gets the 400 answer in Answer.
            string key = Uri.UnescapeDataString(request.RawUrl.Split('?')[0].Substring(1));
            NameValueCollection query = request.QueryString;
            if (key != "")
            {
                string file = Path.Combine(folder, key);
                if (!File.Exists(file))
                {
                    throw new MissingException("NoSuchKey", "The key " + key + " does not exist.");
                }
                // The object is sent with a fixed octet-stream type and without ETag or
                // Last-Modified headers, unlike S3's GetObject.
                Reply(response, 200, File.ReadAllBytes(file), "application/octet-stream");
            }
            else if (query["list-type"] == "2")
            {
                Reply(response, 200, InNamespace(ListObjectsV2(bucket, folder, query), "http://s3.amazonaws.com/doc/2006-03-01/"));
            }
            else
            {
                // Every other bucket-level request, including version 1 ListObjects, gets 501
                // here.
                Reply(response, 501, ErrorXml("NotImplemented", "Only ListObjectsV2 and GetObject are served."));
            }
        }

        /// <summary>
        /// delimiter, fetch-owner and encoding-type are ignored, so no CommonPrefixes are returned
        /// and every key under the prefix is listed. Contents also lack the ETag that S3 gives.
        /// </summary>
        private static XElement ListObjectsV2(string bucket, string folder, NameValueCollection query)
        {
            string prefix = query["prefix"] ?? "";
            string startAfter = query["start-after"] ?? "";
            if (query["continuation-token"] != null)
            {
                // The token is the Base64 of the last key sent, where S3's token is opaque. When
                // present, it replaces start-after.
                startAfter = Encoding.UTF8.GetString(Convert.FromBase64String(query["continuation-token"]));
            }
            int maxKeys = int.Parse(query["max-keys"] ?? "1000");

            DirectoryInfo bucketFolder = new DirectoryInfo(folder);
            IEnumerable<FileSystemInfo> entries = bucketFolder.GetFiles("*", SearchOption.AllDirectories)
                .Concat<FileSystemInfo>(bucketFolder.GetDirectories("*", SearchOption.AllDirectories)
                    .Where(d => !d.EnumerateFileSystemInfos().Any()));
            List<KeyValuePair<string, FileSystemInfo>> matching = entries
                .Select(e => new KeyValuePair<string, FileSystemInfo>(
                    e.FullName.Substring(folder.Length + 1).Replace('\\', '/') + (e is DirectoryInfo ? "/" : ""), e))
                .Where(o => o.Key.StartsWith(prefix, StringComparison.Ordinal) && string.CompareOrdinal(o.Key, startAfter) > 0)
                .OrderBy(o => o.Key, StringComparer.Ordinal).ToList();
            List<KeyValuePair<string, FileSystemInfo>> page = matching.Take(maxKeys).ToList();
            bool truncated = matching.Count > page.Count;

            return new XElement("ListBucketResult",
                new XElement("Name", bucket),
                new XElement("Prefix", prefix),
                new XElement("KeyCount", page.Count),
                new XElement("MaxKeys", maxKeys),
                new XElement("IsTruncated", truncated ? "true" : "false"),
                page.Select(o => new XElement("Contents",
                    new XElement("Key", o.Key),
                    new XElement("LastModified", o.Value.LastWriteTimeUtc.ToString("yyyy-MM-ddTHH:mm:ss.fffZ")),
                    new XElement("Size", o.Value is FileInfo ? ((FileInfo)o.Value).Length : 0),
                    new XElement("StorageClass", "STANDARD"))),
                truncated ? new XElement("NextContinuationToken", Convert.ToBase64String(Encoding.UTF8.GetBytes(page.Last().Key))) : null);
        }
        #endregion

        private static XElement InNamespace(XElement answer, XNamespace ns)
        {
            foreach (XElement element in answer.DescendantsAndSelf())
            {
                element.Name = ns + element.Name.LocalName;
            }
            return answer;
        }

        private static XElement ErrorXml(string code, string message)
        {
            // Errors are a bare Error element. IAM wraps its errors in ErrorResponse with Type and
            // RequestId, and S3's Error also carries a RequestId.
            return new XElement("Error", new XElement("Code", code), new XElement("Message", message));
        }

        private static void Reply(HttpListenerResponse response, int status, XElement xml)
        {
            Reply(response, status, Encoding.UTF8.GetBytes(xml.ToString(SaveOptions.DisableFormatting)), "application/xml");
        }

        private static void Reply(HttpListenerResponse response, int status, byte[] body, string contentType)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }
    }
}
