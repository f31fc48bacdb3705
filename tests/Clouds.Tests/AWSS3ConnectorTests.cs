/*
 * Exercises the AWS S3 connector through the shared Connectors helpers. Authentication and
 * StartAudit failures are checked by their error string, a single stop notification and the
 * registry status message. Log conversion, gzip decompression and per-zone prefix setup are
 * checked on local files and objects. The second class starts an AwsStubServer on a free loopback
 * port and points CHILKAT_ENDPOINT at it, so user counting and account-prefix reading get real
 * replies; xUnit builds a new instance per test, so each test gets its own folder, server and
 * variable.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using AwsStub;
using ConnectorInterfaces;
using DataConverter;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Clouds.Tests
{
    public class AWSS3ConnectorTests
    {
        /// <summary>
        /// Well-formed key pair shared by both classes; a string holding only the AccessKey element
        /// fails tokenization in the cases below.
        /// </summary>
        internal const string Keys = "<AccessKey>AKIATESTKEY</AccessKey><SecretKey>secret</SecretKey>";

        [Fact]
        public void ValidateAuthenticationStopsAtTheLicenceCheck()
        {
            IConnector connector = Connectors.Create<AWSS3Connector>(Keys);

            // These keys parse, so validation gets past the input check and fails at the licence
            // step with the licence message, not the generic one.
            Assert.False(connector.ValidateAuthentication(Keys));
            Assert.Equal("License failure, Please contact sales@vendor.example.", connector.ErrorString);
        }

        /// <summary>
        /// Empty, missing SecretKey, and a space between the two elements: each gives the generic
        /// validation message, so parsing is checked before the licence.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("<AccessKey>AKIATESTKEY</AccessKey>")]
        [InlineData("<AccessKey>A</AccessKey> <SecretKey>S</SecretKey>")]
        public void ValidateAuthenticationRejectsAnUnreadableString(string authenticationString)
        {
            IConnector connector = Connectors.Create<AWSS3Connector>(authenticationString);

            Assert.False(connector.ValidateAuthentication(authenticationString));
            Assert.Equal("Please validate the information.", connector.ErrorString);
        }

        [Fact]
        public void StartAuditStopsWhenTheTrailListIsRefused()
        {
            string folder = Connectors.NewOutputFolder("S3_JSON");
            IConnector connector = Connectors.Create<AWSS3Connector>(Keys);

            // The keys parse, so the failure comes from the trail-list request, yet the timestamp
            // file still exists afterwards.
            Connectors.AssertStartAuditFails(connector, folder, "AWS S3", "Error: Unable to get Trail List", "Failed to get trail list.");
            Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(folder), "ConnectorTimeStamp.txt")));
            // After the failed audit, collecting delayed events with the same keys also reports
            // failure as the string "NOSuccess".
            Assert.Equal("NOSuccess", connector.CollectDelayedEvents(Keys, folder));
        }

        /// <summary>
        /// One case per input check: empty authentication string, a string that won't tokenize,
        /// then valid keys with an empty path, since NewOutputFolder returns "" for "".
        /// </summary>
        [Theory]
        [InlineData("", "S3_JSON", "Error: Got Null Authentication String", "Null Authentication String Encountered in Connector Section")]
        [InlineData("<AccessKey>AKIATESTKEY</AccessKey>", "S3_JSON", "Error: Unable to tokenize Input Authentication String", "Input Authentication String Tokenization Error.")]
        [InlineData(Keys, "", "Error: Got Null Output File Path", "Got Null Output File Path")]
        public void StartAuditChecksItsInputFirst(string authenticationString, string folderName, string error, string reason)
        {
            IConnector connector = Connectors.Create<AWSS3Connector>(authenticationString);

            Connectors.AssertStartAuditFails(connector, Connectors.NewOutputFolder(folderName), "AWS S3", error, reason);
        }

        [Fact]
        public void ServerAccessLogsBecomeJsonArrays()
        {
            string folder = Connectors.NewOutputFolder("1234567");
            File.WriteAllLines(Path.Combine(folder, "2024-03-05-10-15-30-AAAA"), new[] {
                "owner1 logs [05/Mar/2024:10:15:30 +0000] 192.0.2.3 arn:aws:iam::111122223333:user/alice REQ1 REST.GET.OBJECT a/b.csv \"GET /logs/a/b.csv HTTP/1.1\" 200 - 2662 2662 70 10 \"-\" \"aws-cli/2.15.0 Python/3.11\" -",
                "",
                "owner1 logs [05/Mar/2024:10:16:02 +0000] 192.0.2.7 - REQ2 REST.GET.OBJECT c.csv \"GET /logs/c.csv HTTP/1.1\" 404 NoSuchKey 243 - 12 - \"-\" \"curl/8.5.0\" - HOSTID SigV4 ECDHE-RSA-AES128-GCM-SHA256 AuthHeader logs.s3.amazonaws.com TLSv1.2 - -" });
            // Referer and user agent hold spaces inside quotes and must stay whole; the first line
            // ends in version "v1".
            File.WriteAllLines(Path.Combine(folder, "2024-03-05-11-00-00-BBBB"), new[] {
                "owner2 logs [05/Mar/2024:11:00:00 +0000] 192.0.2.9 - REQ3 REST.PUT.OBJECT d.csv \"PUT /logs/d.csv HTTP/1.1\" 200 - - 12 30 29 \"https://example.com/x y\" \"Mozilla/5.0 (X11; Linux)\" v1",
                "owner2 logs [05/Mar/2024:11:00:01 +0000] 192.0.2.9 - REQ4 REST.HEAD.OBJECT d.csv \"HEAD /logs/d.csv HTTP/1.1\" 200 - - 12 3 2 \"-\" \"curl/8.5.0\" -" });

            TextToJson converter = new ServerAccessLogToJson();
            converter.ConvertData(folder);

            // Ordinal sort keeps the order fixed. Only one .json per input plus DeleteFlag.txt
            // remain, so the original log files are gone after conversion.
            Assert.Equal(new[] { "2024-03-05-10-15-30-AAAA.json", "2024-03-05-11-00-00-BBBB.json", "DeleteFlag.txt" },
                Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            Assert.Equal("Delete", File.ReadAllText(Path.Combine(folder, "DeleteFlag.txt")));

            JArray first = JArray.Parse(File.ReadAllText(Path.Combine(folder, "2024-03-05-10-15-30-AAAA.json")));
            Assert.Equal(2, first.Count);
            Assert.Equal("05/Mar/2024:10:15:30 +0000", (string)first[0]["Time"]);
            Assert.Equal("GET /logs/a/b.csv HTTP/1.1", (string)first[0]["RequestURI"]);
            // A "-" field becomes "", as for ErrorCode and Referer here and Requester and
            // AclRequired below.
            Assert.Equal("", (string)first[0]["ErrorCode"]);
            Assert.Equal("", (string)first[0]["Referer"]);
            Assert.Equal("aws-cli/2.15.0 Python/3.11", (string)first[0]["UserAgent"]);
            // The first line has 18 space-separated fields once quoted and bracketed parts count
            // as one, ending in the version "-", and the object has exactly 18 properties.
            Assert.Equal(18, first[0].Count());
            Assert.Equal("", (string)first[1]["Requester"]);
            Assert.Equal("NoSuchKey", (string)first[1]["ErrorCode"]);
            Assert.Equal("TLSv1.2", (string)first[1]["TLSVersion"]);
            Assert.Equal("", (string)first[1]["AclRequired"]);

            JArray second = JArray.Parse(File.ReadAllText(Path.Combine(folder, "2024-03-05-11-00-00-BBBB.json")));
            Assert.Equal(new[] { "REQ3", "REQ4" }, second.Select(e => (string)e["RequestID"]));
            Assert.Equal("https://example.com/x y", (string)second[0]["Referer"]);
            Assert.Equal("Mozilla/5.0 (X11; Linux)", (string)second[0]["UserAgent"]);
            Assert.Equal("v1", (string)second[0]["VersionId"]);
        }

        [Fact]
        public void DecompressLogFileUnzipsATrailFile()
        {
            string folder = Connectors.NewOutputFolder("1234567");
            string source = Path.Combine(folder, "trail.json.gz");
            string text = "{\"Records\":[{\"eventName\":\"GetObject\"}]}";
            // Disposing the GZipStream before the file writes the gzip trailer, so the archive is
            // complete before DecompressLogFile reads it.
            using (FileStream file = File.Create(source))
            using (GZipStream zip = new GZipStream(file, CompressionMode.Compress))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                zip.Write(bytes, 0, bytes.Length);
            }
            AWSS3Connector connector = new AWSS3Connector();

            Assert.True(connector.DecompressLogFile(source, Path.Combine(folder, "trail.json"), folder));
            Assert.Equal(text, File.ReadAllText(Path.Combine(folder, "trail.json")));
            // A missing source returns false rather than throwing.
            Assert.False(connector.DecompressLogFile(Path.Combine(folder, "missing.json.gz"), Path.Combine(folder, "missing.json"), folder));
        }

        [Fact]
        public void GetCloudTrailDetailOpensEveryZoneAtTheStartDate()
        {
            CloudBucketDetail bucket = new CloudBucketDetail
            {
                AccountID = "111122223333",
                LogFilePrefix = "audit/AWSLogs/111122223333/",
                LogFilePrefixWithoutDate = "audit/AWSLogs/111122223333/",
                Date = "/2024/03/05/",
                LastModified = "2024-03-05T10:00:00Z"
            };

            // Empty second argument; with it, every zone gets an empty StartAfter, so listing
            // begins at the date prefix itself.
            new AWSS3Connector().GetCloudTrailDetail(bucket, "");

            // Sixteen zones in a fixed order; index 6 below is eu-west-1.
            Assert.Equal(new[] { "us-east-1", "us-east-2", "us-west-1", "us-west-2", "ca-central-1", "eu-central-1", "eu-west-1",
                "eu-west-2", "eu-west-3", "ap-northeast-1", "ap-northeast-2", "ap-northeast-3", "ap-southeast-1", "ap-southeast-2",
                "ap-south-1", "sa-east-1" }, bucket.ZoneDetailList.Select(z => z.ZoneName));
            AWSZoneLogDetail zone = bucket.ZoneDetailList[6];
            // Prefix is LogFilePrefix + "CloudTrail/" + zone + Date: "audit/AWSLogs/111122223333/"
            // + "CloudTrail/" + "eu-west-1" + "/2024/03/05/".
            Assert.Equal("audit/AWSLogs/111122223333/CloudTrail/eu-west-1/2024/03/05/", zone.Prefix);
            // Splitter joins AccountID and "_CloudTrail" with an underscore.
            Assert.Equal("111122223333_CloudTrail", zone.Splitter);
            Assert.Equal("", zone.StartAfter);
            Assert.Equal("2024-03-05T10:00:00Z", zone.LastModified);
            Assert.Equal("/2024/03/05/", zone.Date);
            Assert.Equal("audit/AWSLogs/111122223333/", zone.LogFilePrefixWithoutDate);
        }
    }

    /// <summary>
    /// The jobs that go on past the refused unlock, answered by the AWS stand-in server through
    /// the Chilkat stand-in's CHILKAT_ENDPOINT.
    /// </summary>
    public class AWSS3StandInServerTests : IDisposable
    {
        private const string Keys = AWSS3ConnectorTests.Keys;
        private readonly string m_folder = Connectors.NewOutputFolder("AwsData");
        private readonly AwsStubServer m_server;

        public AWSS3StandInServerTests()
        {
            // Single-quoted JSON, which Newtonsoft reads. The reader gets s3:GetObject through a
            // direct policy and the admin gets s3:* through the Admins group. The operator has
            // only ec2:*, so it adds nothing to the S3 user count.
            File.WriteAllText(Path.Combine(m_folder, "data.json"), @"{
                'AccountId': '111122223333', 'AccessKey': 'AKIATESTKEY', 'SecretKey': 'secret', 'BucketFolder': 'buckets',
                'Users': [
                    { 'UserName': 'reader', 'Groups': [], 'Policies': [ 'arn:aws:iam::111122223333:policy/Read' ] },
                    { 'UserName': 'admin', 'Groups': [ 'Admins' ], 'Policies': [] },
                    { 'UserName': 'operator', 'Groups': [], 'Policies': [ 'arn:aws:iam::111122223333:policy/Ec2' ] } ],
                'Groups': [ { 'GroupName': 'Admins', 'Policies': [ 'arn:aws:iam::111122223333:policy/All' ] } ],
                'Policies': [
                    { 'Arn': 'arn:aws:iam::111122223333:policy/Read', 'PolicyName': 'Read', 'DefaultVersionId': 'v1',
                      'Document': { 'Statement': [ { 'Effect': 'Allow', 'Action': [ 'ec2:DescribeInstances', 's3:GetObject' ], 'Resource': '*' } ] } },
                    { 'Arn': 'arn:aws:iam::111122223333:policy/All', 'PolicyName': 'All', 'DefaultVersionId': 'v3',
                      'Document': { 'Statement': [ { 'Effect': 'Allow', 'Action': 's3:*', 'Resource': '*' } ] } },
                    { 'Arn': 'arn:aws:iam::111122223333:policy/Ec2', 'PolicyName': 'Ec2', 'DefaultVersionId': 'v1',
                      'Document': { 'Statement': [ { 'Effect': 'Allow', 'Action': 'ec2:*', 'Resource': '*' } ] } } ] }");
            // Account folders under two top-level prefixes; "AWSLogs" sorts before "Digest", so
            // the first listed key belongs to 111122223333.
            Directory.CreateDirectory(Path.Combine(m_folder, "buckets", "trail-bucket", "AWSLogs", "111122223333"));
            Directory.CreateDirectory(Path.Combine(m_folder, "buckets", "trail-bucket", "Digest", "999988887777"));

            // Binding to port 0 lets the OS pick a free port; the probe is stopped so the server
            // can bind the same number.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            m_server = new AwsStubServer(Path.Combine(m_folder, "data.json"), port);
            m_server.Start();
            // Sends the connector's HTTP requests to the local server for the rest of the test.
            Environment.SetEnvironmentVariable("CHILKAT_ENDPOINT", "http://127.0.0.1:" + port);
        }

        public void Dispose()
        {
            // Cleared first so no later test is routed to a server that is being shut down.
            Environment.SetEnvironmentVariable("CHILKAT_ENDPOINT", null);
            m_server.Dispose();
        }

        [Fact]
        public void GetUsersDetailCountsUsersWithS3Permission()
        {
            IConnector connector = Connectors.Create<AWSS3Connector>(Keys);

            // One (the code's own start) plus the reader's direct policy and the admin's group policy.
            Assert.Equal("3", connector.GetUsersDetail(Keys));
            // An access key absent from the data yields only the starting count of one.
            Assert.Equal("1", connector.GetUsersDetail("<AccessKey>AKIAUNKNOWN</AccessKey><SecretKey>secret</SecretKey>"));
        }

        [Fact]
        public void GetPrefixReadsTheAccountFromTheFirstKey()
        {
            CloudBucketDetail bucket = new CloudBucketDetail
            {
                AwsAccessKey = "AKIATESTKEY",
                AwsSecretKey = "secret",
                BucketName = "trail-bucket",
                Region = "us-east-1"
            };

            // GetPrefix lists the bucket and takes the account from the first key, then builds
            // both prefixes as "AWSLogs/" + account + "/".
            new AWSS3Connector().GetPrefix(bucket);

            Assert.Equal("111122223333", bucket.AccountID);
            Assert.Equal("AWSLogs/111122223333/", bucket.LogFilePrefix);
            Assert.Equal("AWSLogs/111122223333/", bucket.LogFilePrefixWithoutDate);
        }
    }
}
