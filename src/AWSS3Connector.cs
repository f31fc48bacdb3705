/*
 * Collects AWS audit logs through the IConnector contract. StartAudit checks reachability and
 * splits the key pair, then builds two working lists: CloudTrail buckets (GetListBucket, using
 * GetTrailList, GetBucketLocation, GetBucketPolicy and GetCloudTrailDetail) and buckets with
 * server access logging (GetSerAccBuckets with GetBucketLogging). It then loops until StopAudit
 * clears the flag: each pass pages through S3 listings, downloads newer CloudTrail .json.gz files
 * into tick-named batch folders, unpacks them and flags each finished folder with DeleteFlag.txt,
 * then GetServerAccessLog downloads access logs for a converter. Listing progress lives in the
 * bucket objects and carries over between passes; refreshed lists are merged so unchanged buckets
 * keep it. A separate group of IAM calls validates keys and counts users whose attached policies
 * grant S3 actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.IO;
using System.Xml;
using ConnectorInterfaces;
using Chilkat;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using DataConverter;
using System.Reflection;
using System.IO.Compression;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Clouds
{
    /// <summary>
    /// Credentials and audit progress are instance fields. StartAudit and GetUsersDetail both write
    /// AwsAccessKey and AwsSecretKey, and the audit loop reads those fields on every pass, so
    /// calling GetUsersDetail during an audit changes the keys that the loop uses.
    /// </summary>
    public class AWSS3Connector: IConnector
    {
        /// <summary>
        /// Counts CloudTrail file downloads that failed, summed over all passes of StartAudit; the
        /// shown code only increments it.
        /// </summary>
        private int iFailed;

        /// <summary>
        /// Expected form is
        /// &lt;AccessKey&gt;key&lt;/AccessKey&gt;&lt;SecretKey&gt;secret&lt;/SecretKey&gt;.
        /// StartAudit, ValidateAuthentication and GetUsersDetail split it on these four tags and
        /// accept it only when exactly two non-empty pieces remain.
        /// </summary>
        public string AuthenticationString {
            get;
            set;
        }

        /// <summary>
        /// Used as a registry subkey name and as the value name of the AG_COMM status, and passed
        /// to StopNotification when StartAudit returns.
        /// </summary>
        public string ComponentName {
            get;
            set;
        }

        /// <summary>
        /// Holds a short reason for the last failure. ValidateAuthentication resets it to "Error:
        /// Unknown" at its start and leaves that text in place on success.
        /// </summary>
        public string ErrorString {
            get;
            set;
        }

        /// <summary>
        /// Loop condition of StartAudit. StopAudit clears it, and the loop tests it only at the top
        /// of each pass, so a stop takes effect after the running pass and its five-minute sleep
        /// have finished.
        /// </summary>
        private bool m_bContinueAudit = true;
        /// <summary>
        /// Filled from AuthenticationString by StartAudit or GetUsersDetail. Every S3 and IAM
        /// request made during the audit is signed with these two values.
        /// </summary>
        private string AwsAccessKey = "";
        private string AwsSecretKey = "";
        /// <summary>
        /// Clock for the 360-minute CloudTrail bucket refresh. It starts at construction time, so
        /// the first refresh comes about six hours after the object was created, not at the first
        /// pass.
        /// </summary>
        private DateTime dLastWriteTime = DateTime.Now;
        /// <summary>
        /// Separate clock for the 120-minute refresh of the server access bucket list. Keeping it
        /// apart lets the two refreshes fire on their own schedules.
        /// </summary>
        private DateTime dLastSerAccWriteTime = DateTime.Now;

        public string RefreshToken {
            get;
            set;
        }

        /// <summary>
        /// Raised with ComponentName just before each return of StartAudit, on failure paths and
        /// after the loop ends alike.
        /// </summary>
        public event Action<string> StopNotification;

        public AWSS3Connector()
        {
        }

        /// <summary>
        /// Start Audit fn. will call different functions which will parse
        /// and then construct a JSON File containing following information:-
        /// BucketName, ServerAccessLog Folder Prefix, ServerAccessLog Enabled buckets, Policy, Region, Trail Log Data pertaining to some specified Buckets
        /// What is required to be done here:-
        /// (1) Timestamp of current time will be updated incrementally in every cycle starting from 6 hrs after the given start time.
        /// (2) Buckets analysis after the 6hr cycle is completed.
        /// (3) Downloading of new Trail Logs
        /// (4) Decompressing the trail logs and checking arrival for new trail logs.
        /// (5) Parsing Trail Logs and creating JSON File.
        /// (6) Sleep for 5 minutes 
        /// </summary>
        /// <param name="JSONFilePath"></param>
        /// <returns></returns>
        public bool StartAudit(string JSONFilePath)
        {
            // A failed probe ends the audit before any credentials are read. The same probe is
            // repeated at the top of every pass.
            if (pingCloud() != IPStatus.Success)
            {
                ErrorString = "Error: Failed to ping AWS";
                string currenttime = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
                string strStatus = "Data Collection failed on : " + currenttime + ".\n Reason : Failed to ping AWS";
                WriteStatusintoRegistry(this.ComponentName, "AWS S3", "AG_COMM", this.ComponentName, strStatus);
                StopNotification(this.ComponentName);
                return false;
            }

            // Only an empty string is rejected here. Other malformed input is caught by the token
            // count check after the split.
            if (AuthenticationString == "")
            {
                ErrorString = "Error: Got Null Authentication String";
                string currenttime = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
                string strStatus = "Data Collection failed on : " + currenttime + ".\n Reason : Null Authentication String Encountered in Connector Section";
                WriteStatusintoRegistry(this.ComponentName, "AWS S3", "AG_COMM", this.ComponentName, strStatus);
                StopNotification(this.ComponentName);
                return false;
            }

            // With RemoveEmptyEntries, input "<AccessKey>AK</AccessKey><SecretKey>SK</SecretKey>"
            // splits into ["AK", "SK"]. Any text outside the tags adds a third piece and fails the
            // check below.
            string[] sep = new string[] { "<AccessKey>", "</AccessKey>", "<SecretKey>", "</SecretKey>" };
            string[] strInputTokens = this.AuthenticationString.Split(sep, StringSplitOptions.RemoveEmptyEntries);

            if (strInputTokens.Length == 2)
            {
                this.AwsAccessKey = strInputTokens[0];
                this.AwsSecretKey = strInputTokens[1];
            }
            else
            {
                ErrorString = "Error: Unable to tokenize Input Authentication String";
                string currenttime = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
                string strStatus = "Data Collection failed on : " + currenttime + ".\n Reason : Input Authentication String Tokenization Error.";
                WriteStatusintoRegistry(this.ComponentName, "AWS S3", "AG_COMM", this.ComponentName, strStatus);
                StopNotification(this.ComponentName);
                return false;
            }

            // Set Error Folder Path (Path where the text file containing LastWriteTime for the JSON file
            // will be saved.
            if (JSONFilePath == "")
            {
                ErrorString = "Error: Got Null Output File Path";
                string currenttime = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
                string strStatus = "Data Collection failed on : " + currenttime + ".\n Reason : Got Null Output File Path";
                WriteStatusintoRegistry(this.ComponentName, "AWS S3", "AG_COMM", this.ComponentName, strStatus);
                StopNotification(this.ComponentName);
                return false;
            }

            // The timestamp file path drops the last seven characters of JSONFilePath and appends
            // ConnectorTimeStamp.txt. strErrorFilePath below uses the same cut, so both files live
            // in the same folder.
            string strTimeStampFilePath = JSONFilePath.Substring(0, JSONFilePath.Length - 7);
            strTimeStampFilePath += "ConnectorTimeStamp.txt";
            string strStartDateTime = "";
            bool bStartDateTIme = false;
            // A timestamp file from an earlier run supplies the start mark, converted to UTC in
            // the yyyy-MM-ddTHH:mm:ssZ form. If the text does not parse, strStartDateTime keeps
            // the raw file text.
            if (File.Exists(strTimeStampFilePath))
            {
                strStartDateTime = File.ReadAllText(strTimeStampFilePath);
                strStartDateTime.Trim();
                if (DateTime.TryParse(strStartDateTime, out DateTime dtStartDateTIme))
                {
                    strStartDateTime = dtStartDateTIme.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");
                    bStartDateTIme = true;
                }
            }
            else if (!File.Exists(strTimeStampFilePath) || !bStartDateTIme)
            {
                // Without a saved file, the current UTC time becomes the start mark and is written
                // out, so a restart before the first pass completes resumes from it.
                strStartDateTime = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
                if (strStartDateTime.Length > 0)
                {
                    File.WriteAllText(strTimeStampFilePath, strStartDateTime);
                }
            }

            // WriteErrorLogs receives this trimmed path as the component folder. A log line is
            // written only when a DllErrorLogs folder exists beneath it.
            string strErrorFilePath = JSONFilePath.Substring(0, JSONFilePath.Length - 7);
            // Declared outside the try so the catch can reach the batch folder that was open when
            // an exception occurred.
            string TrailLogJSONFolderPath = "";
            try
            {                
                // The first CloudTrail bucket list must load, or the audit ends. Later refreshes
                // that fail only keep the list already built.
                List<CloudBucketDetail> ListCloudBucktDetail = new List<CloudBucketDetail>();

                // Get List all Buckets and retrieve information about Buckets having Trail
                if (!GetListBucket(ListCloudBucktDetail, this.AwsAccessKey, this.AwsSecretKey, JSONFilePath, strStartDateTime, strErrorFilePath))
                {
                    ErrorString = "Error: Unable to get Trail List";
                    string currenttime = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
                    string strStatus = "Data Collection failed on : " + currenttime + ".\n Reason : Failed to get trail list.";
                    WriteStatusintoRegistry(this.ComponentName, "AWS S3", "AG_COMM", this.ComponentName, strStatus);
                    StopNotification(this.ComponentName);
                    return false;
                }

                // Get list of buckets in which Server Access Logs have been enabled
                List<CloudBucketDetail> ListSerAccBucktDetail = new List<CloudBucketDetail>();

                // Buckets with server access logging follow the same rule: a failure at startup
                // ends the audit.
                if (!GetSerAccBuckets(ListSerAccBucktDetail, this.AwsAccessKey, this.AwsSecretKey, JSONFilePath, strStartDateTime, strErrorFilePath))
                {
                    ErrorString = "Error: Unable to get Server Access Logs Bucket List";
                    string currenttime = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
                    string strStatus = "Data Collection failed on : " + currenttime + ".\n Reason : Failed to get server access logs bucket list.";
                    WriteStatusintoRegistry(this.ComponentName, "AWS S3", "AG_COMM", this.ComponentName, strStatus);
                    StopNotification(this.ComponentName);
                    return false;
                }
                
                // Each pass runs in a fixed order: ping, timed list refreshes, CloudTrail
                // downloads, server access log downloads, saving the timestamp file, then a
                // five-minute sleep.
                while (m_bContinueAudit)
                {
                    // A ping failure in the middle of a run ends the audit with a failure status,
                    // like the check at startup.
                    if (pingCloud() != IPStatus.Success)
                    {
                        ErrorString = "Error: Failed to ping AWS";
                        string currenttime = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
                        string strStatus = "Data Collection failed on : " + currenttime + ".\n Reason : Failed to ping AWS";
                        WriteStatusintoRegistry(this.ComponentName, "AWS S3", "AG_COMM", this.ComponentName, strStatus);
                        StopNotification(this.ComponentName);
                        return false;
                    }


                    // Check if 6 hrs have passed. Run BacetList function to update PolicyInfo and Region and 
                    // new prefix if necessary
                    if (CheckTimeIntervalInMin(360, ref dLastWriteTime, strErrorFilePath))
                    {
                        // Zones of buckets added by a refresh take their start mark from
                        // strStartDateTime. By then it holds the time saved at the end of the
                        // previous pass, not the time the audit started.
                        List<CloudBucketDetail> ListCloudBucktDetail1 = new List<CloudBucketDetail>();
                        // A failed refresh leaves the working list as it is. A partial one still
                        // keeps, in UpdateBucketList, the buckets that the new list lacks.
                        if (GetListBucket(ListCloudBucktDetail1, this.AwsAccessKey, this.AwsSecretKey, JSONFilePath, strStartDateTime, strErrorFilePath))
                        {
                            UpdateBucketList(ref ListCloudBucktDetail, ListCloudBucktDetail1, strErrorFilePath);
                        }
                    }

                    // The server access list refreshes every 120 minutes on its own clock and is
                    // merged by UpdateSerAccBucketList, so unchanged buckets keep
                    // SerAccLastModified and StartAfter.
                    if (CheckTimeIntervalInMin(120, ref dLastSerAccWriteTime, strErrorFilePath))
                    {
                        List<CloudBucketDetail> ListSerAccBucktDetail1 = new List<CloudBucketDetail>();
                        if (GetSerAccBuckets(ListSerAccBucktDetail1, this.AwsAccessKey, this.AwsSecretKey, JSONFilePath, strStartDateTime, strErrorFilePath))
                        {
                            UpdateSerAccBucketList(ref ListSerAccBucktDetail, ListSerAccBucktDetail1, strErrorFilePath);
                        }
                    }


                    // 1) Via method S3_ListBucketObjects call we will fetch content of the bucket from the time specified by 'TimeStampToCompare' variable
                    //    of CloudTrailDetail class.
                    // 2) Each time any file gets downloaded 'iTrailCount' variable of 'CloudTrailDetail' class will get incremented by 1.
                    // 3) Output of 'S3_ListBucketObjects' method gets loaded into chilkatXml object. We will use it for comparison
                    // with TimeStampToCompare Variable.
                    // 4) We will first check if we were able to retrieve Prefix for any of the AWS Zones ('us-east-1', 'us-east-2' etc).
                    //    If there is no Prefix then GetCloudTrailDetail() method will be called.
                    // 5) If IsTruncated Key has value as 'True' then 'NextContinuationCode' will also be stored in the class variable
                    // and call to 'S3_ListBucketObjects' method will be made repeatedly till value of the 'IsTruncated' Key is false.
                    // 6) If Value of 'IsTruncated' is 'False' then 'ContinuationToken' is set empty and 'LastModified' value is checked 
                    // in order to update 'StartAfter' field and to also check whether we need to change the folder or not.
                    int iDelCount = 0;
                    // At the first download of a pass, while iDelCount is still 0, a fresh
                    // tick-named path replaces this one. This value only matters when nothing is
                    // downloaded; the folder then does not exist and no flag is written.
                    TrailLogJSONFolderPath = JSONFilePath + "\\" + DateTime.Now.Ticks.ToString();
                    // Only buckets marked bIsCloudTrail are read. Buckets in the list that lack
                    // the mark are passed over.
                    for (int i = 0; i < ListCloudBucktDetail.Count(); i++)
                    {
                        if (ListCloudBucktDetail[i].bIsCloudTrail)
                        {
                            // A new Http object per bucket carries that bucket's region for
                            // signature version 4. All listing and download calls for the bucket's
                            // zones go through it.
                            Chilkat.Http httpobj = new Chilkat.Http();

                            // A failed unlock ends the whole audit. First, any batch folder that
                            // already exists is flagged so the files in it are still handed on.
                            bool success = httpobj.UnlockComponent("YOUR_CHILKAT_UNLOCK_CODE");
                            if (success != true)
                            {
                                ErrorString = "Error: Chilkat Licensing Error";
                                string currenttime = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
                                string strStatus = "Data Collection failed on : " + currenttime + ".\n Reason : Chilkat Licensing Error.";
                                WriteStatusintoRegistry(this.ComponentName, "AWS S3", "AG_COMM", this.ComponentName, strStatus);
                                string strFilePath = TrailLogJSONFolderPath + "\\DeleteFlag.txt";
                                if (Directory.Exists(TrailLogJSONFolderPath))
                                {
                                    if (!File.Exists(strFilePath))
                                    {
                                        File.WriteAllText(strFilePath, "Delete");
                                    }
                                }
                                StopNotification(this.ComponentName);
                                return false;
                            }

                            httpobj.AwsSignatureVersion = 4;
                            httpobj.AwsAccessKey = this.AwsAccessKey;
                            httpobj.S3Ssl = true;
                            httpobj.VerboseLogging = true;
                            httpobj.AwsSecretKey = this.AwsSecretKey;
                            // The bucket's Region, from GetBucketLocation, is the signing region
                            // for every zone prefix inside the bucket.
                            httpobj.AwsRegion = ListCloudBucktDetail[i].Region;

                            // NextContinuationToken carries the page token between list calls.
                            // ContinuationListToken is rebuilt into the full request string before
                            // each call.
                            StringBuilder NextContinuationToken = new StringBuilder();
                            StringBuilder ContinuationListToken = new StringBuilder();
                            Chilkat.Xml xmlOutput = new Chilkat.Xml();
                            // The stored token is loaded, but it is cleared again before each
                            // zone. Every zone therefore starts a new listing that depends only on
                            // its Prefix and StartAfter.
                            NextContinuationToken.SetString(ListCloudBucktDetail[i].NextContinuationToken);
                            // ListZoneLogDetail is a list variable of class type 'AWSZoneLogDetail'.
                            // This aliases the bucket's zone list. Prefix, StartAfter, Date and
                            // LastModified updates below are written straight into the bucket's
                            // state and carry over to the next pass.
                            List<AWSZoneLogDetail> ListZoneLogDetail = ListCloudBucktDetail[i].ZoneDetailList;

                            // iAWSZoneLogDetailNo is the number of AWS Zones.
                            // Needs to be iterated in order to Download logs and compare time stamps for each zone 
                            // to make call for the S3_ListBucketObjects function
                            // Note:- ListZoneLogDetail Count will be fow AWS zones 'us-east-1', 'us-east-2' etc.
                            // iAWSZoneLogDetailNo will be increment by 1 for each AWS Zone.
                            for (int iAWSZoneLogDetailNo = 0; iAWSZoneLogDetailNo < ListZoneLogDetail.Count(); iAWSZoneLogDetailNo++)
                            {
                                // The page loop repeats while a response reports IsTruncated and
                                // returns a non-empty NextContinuationToken.
                                bool bIsTruncatedTrue = true;
                                string strLogFilePath = "";
                                string strOutputKey = "";
                                string strChilkatRequestURL = "";
                                // Clearing the token keeps one zone's continuation token out of
                                // the next zone's first request.
                                NextContinuationToken.SetString(null);
                                while (bIsTruncatedTrue)
                                {
                                    // A ListObjectsV2 request for up to 500 keys under the zone's
                                    // Prefix, starting after the key in StartAfter. An empty
                                    // StartAfter starts at the beginning of the day folder.
                                    strChilkatRequestURL = ListCloudBucktDetail[i].BucketName + "?list-type=2&max-keys=500&prefix=" + ListZoneLogDetail[iAWSZoneLogDetailNo].Prefix
                                    + "&start-after=" + ListZoneLogDetail[iAWSZoneLogDetailNo].StartAfter;

                                    ContinuationListToken.SetString(strChilkatRequestURL);
                                    // Only the continuation token is URL-encoded, because it can
                                    // hold characters that are not valid inside a query string.
                                    if (NextContinuationToken.Length > 0)
                                    {
                                        ContinuationListToken.Append("&continuation-token=");
                                        ContinuationListToken.Append(NextContinuationToken.GetEncoded("url", "utf-8"));
                                    }

                                    // Function Call to retrieve list of files associated with the bucket
                                    string strOutput = httpobj.S3_ListBucketObjects(ContinuationListToken.GetAsString());
                                    // A null response ends this zone for the pass and leaves its
                                    // marks unchanged, so the same range is asked for again in the
                                    // next pass. The remaining zones still run.
                                    if (strOutput == null)
                                    {
                                        WriteErrorLogs(strErrorFilePath, "Start Audit fn. :- Null XML Encountered in S3_ListBucketObjects function for Trail: " +
                                            ListCloudBucktDetail[i].TrailName + ". and Zone: " + ListZoneLogDetail[iAWSZoneLogDetailNo].ZoneName + ".");
                                        break;
                                    }

                                    // A failed call is handled the same way: this zone stops for
                                    // the pass and its Prefix, StartAfter and LastModified stay as
                                    // they were.
                                    if (httpobj.LastMethodSuccess != true)
                                    {
                                        WriteErrorLogs(strErrorFilePath, "Start Audit fn. :- LastMethod Failure Encountered in S3_ListBucketObjects function for Trail: " +
                                            ListCloudBucktDetail[i].TrailName + ". and Zone: " + ListZoneLogDetail[iAWSZoneLogDetailNo].ZoneName + ".");
                                        break;
                                    }

                                    // Loading Output Xml file for the call for Lists of files. Xml response is in string file.
                                    success = xmlOutput.LoadXml(strOutput);
                                    if (success != true)
                                    {
                                        WriteErrorLogs(strErrorFilePath, "Start Audit fn. :- Failed to load Output XML for Trail: " +
                                            ListCloudBucktDetail[i].TrailName + ". and Zone: " + ListZoneLogDetail[iAWSZoneLogDetailNo].ZoneName + ".");
                                        break;
                                    }


                                    // Any status other than 200 ends the zone for this pass, even
                                    // when the response body loaded as XML.
                                    if (httpobj.LastStatus != 200)
                                    {
                                        WriteErrorLogs(strErrorFilePath, "Start Audit fn. :- Error Response Code( other than 200) encountered for Trail: " +
                                            ListCloudBucktDetail[i].TrailName + ". and Zone: " + ListZoneLogDetail[iAWSZoneLogDetailNo].ZoneName + ".");
                                        break;
                                    }

                                    // While Loading information about how many content are present 
                                    // for each bucket
                                    // Count the number of child Contents tags exist.

                                    // For each content, i.e., for each occurence of tag 'Contents' will be chekced against the 'LastModified' Field of CloudTrailDetail class
                                    // If the Contents Tag value is greatner than ' LastModified' field of CloudTrailDetail class then the file will be downloaded.
                                    // Also while looping through for each file, also update the 'iTrailCount' field of the 'CloudTrailDetail' class
                                    // with new updated value. So that for a specific AWS Zone which has recieved data gets updated.

                                    // For each loop of child content, the following need to be done:
                                    //   a. Get the Key Value.

                                    //   b. Tokenize the Key
                                    //      Get File Extension --------------> Before LTrim
                                    //      LTrim from right
                                    //      Regex.Split ---------------------> Get File name (Last Child)
                                    //      LTrim from Left
                                    //      Regex.Split ---------------------> Get File Prefix (First Child)
                                    //   c. Get Modified Time Stamp for each iteration 'LastModified' variable of 'ZoneLogDetail' class is updated for each
                                    //       iteration. If a loop is left midway then the value of 'LastModified' variable of 'ZoneLogDetail' class 
                                    //      will be kept in 'LastModified' variable of the 'ZoneLogDetail ' class.
                                    int iContentCount = xmlOutput.NumChildrenHavingTag("Contents");
                                    // State for one page: strLastModified stays empty unless some
                                    // key is newer than the zone's mark, and in that case the
                                    // zone's LastModified is left as it is.
                                    int iParentNo = 0;
                                    String strModifiedTime = "";
                                    string strLastModified = "";
                                    bool bDownloadFailed = false;
                                    // Starts at the text form of DateTime.MinValue, so the first
                                    // key newer than the mark always replaces it.
                                    String strCompleteResponseLastModified = DateTime.MinValue.ToString();
                                    while (iParentNo < iContentCount)
                                    {
                                        xmlOutput.I = iParentNo;
                                        strOutputKey = xmlOutput.GetChildContent("Contents[i]|Key");
                                        strModifiedTime = xmlOutput.GetChildContent("Contents[i]|LastModified");

                                        // Only keys modified after the zone's LastModified are
                                        // handled. A time that does not parse throws, reaches
                                        // StartAudit's outer catch and ends the audit.
                                        if (DateTime.Parse(ListZoneLogDetail[iAWSZoneLogDetailNo].LastModified) < DateTime.Parse(strModifiedTime))
                                        {
                                            // Keeps the newest time in the page. For example, keys
                                            // at 10:05, 10:02 and 10:09 after a mark of 10:00
                                            // leave 10:09 in strLastModified.
                                            if (DateTime.Parse(strModifiedTime) > DateTime.Parse(strCompleteResponseLastModified))
                                            {
                                                strCompleteResponseLastModified = strModifiedTime;
                                                strLastModified = strModifiedTime;
                                            }

                                            // Only compressed CloudTrail JSON is downloaded. Other
                                            // newer keys still count toward strLastModified, so
                                            // the mark moves past them.
                                            if (strOutputKey.EndsWith("json.gz"))
                                            {
                                                // A batch holds up to 500 downloads. At iDelCount 0
                                                // a new folder is started; at 500, 1000 and so on,
                                                // the previous folder is first flagged with
                                                // DeleteFlag.txt. For example, download 501
                                                // (iDelCount 500) flags the first folder and opens a
                                                // second one.
                                                if (iDelCount % 500 == 0 || iDelCount == 0)
                                                {
                                                    if (iDelCount % 500 == 0 && iDelCount != 0)
                                                    {
                                                        String strFilePath = TrailLogJSONFolderPath + "\\DeleteFlag.txt";
                                                        File.WriteAllText(strFilePath, "Delete");
                                                    }
                                                    // The folder name is the current tick count under
                                                    // JSONFilePath, so each batch gets its own folder.
                                                    TrailLogJSONFolderPath = JSONFilePath + "\\" + DateTime.Now.Ticks.ToString();
                                                    if (!Directory.Exists(TrailLogJSONFolderPath))
                                                    {
                                                        Directory.CreateDirectory(TrailLogJSONFolderPath);
                                                    }
                                                }
                                                else
                                                {
                                                    // Between batch boundaries the current folder is
                                                    // reused; it is recreated if something removed it.
                                                    if (!Directory.Exists(TrailLogJSONFolderPath))
                                                    {
                                                        Directory.CreateDirectory(TrailLogJSONFolderPath);
                                                    }
                                                }
                                                // The local name is the last path segment of the
                                                // key, so "a/b/c.json.gz" is saved as "c.json.gz".
                                                string strFileName = strOutputKey.Split('/').Last();
                                                strLogFilePath = TrailLogJSONFolderPath + "\\" + strFileName;
                                                // The file is downloaded from the trail bucket
                                                // itself, using this bucket's name and the full key.
                                                bool bFileDownloadSuccess = httpobj.S3_DownloadFile(ListCloudBucktDetail[i].BucketName, strOutputKey, strLogFilePath);
                                                if (bFileDownloadSuccess)
                                                {
                                                    WriteErrorLogs(strErrorFilePath, "File Download Success.");
                                                    // iDelCount counts successful downloads, including
                                                    // files whose decompression then fails, so batch
                                                    // boundaries follow downloads, not unpacked files.
                                                    iDelCount++;
                                                    // The destination name drops the last three
                                                    // characters, ".gz", so "c.json.gz" is unpacked to
                                                    // "c.json" in the same folder.
                                                    bool bUnGzipSuccess = DecompressLogFile(strLogFilePath, TrailLogJSONFolderPath + "\\" + strFileName.Remove(strFileName.Length - 3)
                                                        , strErrorFilePath);
                                                    if (bUnGzipSuccess)
                                                    {
                                                        WriteErrorLogs(strErrorFilePath, "File Decompress Success.");
                                                        // The .gz file is deleted only after a successful
                                                        // decompression. After a failure it stays in the
                                                        // batch folder.
                                                        File.Delete(strLogFilePath);
                                                        
                                                            WriteErrorLogs(strErrorFilePath, "Before fetching date time to write in registry.");
                                                            // Each unpacked file updates two registry values:
                                                            // the AG_COMM status text under the component name
                                                            // and the DP_DB value with the same time.
                                                            string currenttime = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
                                                            string strStatus = "Data Collection Successful on : " + currenttime;
                                                            WriteErrorLogs(strErrorFilePath, "After fetching date time to write in registry. Component Name: " + this.ComponentName + " , Key Value: " +strStatus );
                                                            WriteStatusintoRegistry(this.ComponentName, "AWS S3", "AG_COMM", this.ComponentName, strStatus);
                                                            WriteErrorLogs(strErrorFilePath, "After writig AG_COMM status  write in registry.");
                                                            WriteErrorLogs(strErrorFilePath, "Before writing DP_DB  status in registry. Component Name: " + this.ComponentName + " , DateTime: " + currenttime );
                                                            WriteStatusintoRegistry(this.ComponentName, "AWS S3", "DP_DB", "DP_DB", currenttime);
                                                    }
                                                    else
                                                    {
                                                        // A failed decompression is handled like a failed
                                                        // download: listing of this zone stops for the pass.
                                                        WriteErrorLogs(strErrorFilePath, "File Decompress Failed.");
                                                        bDownloadFailed = true;
                                                    }

                                                }
                                                else
                                                {
                                                    WriteErrorLogs(strErrorFilePath, "File Download Failed.");                                                    
                                                    // Only download failures are counted here.
                                                    // Decompression failures are not.
                                                    this.iFailed++;                                                    
                                                    bDownloadFailed = true;
                                                }

                                                // A failed file ends this zone's listing for the
                                                // pass: StartAfter stops before it and the mark
                                                // stays, so the next pass fetches it again.
                                                if (bDownloadFailed)
                                                {
                                                    // With no earlier key in the page (iParentNo 0),
                                                    // strOutputKey becomes empty and StartAfter keeps
                                                    // its previous value.
                                                    xmlOutput.I = iParentNo - 1;
                                                    strOutputKey = iParentNo > 0 ? xmlOutput.GetChildContent("Contents[i]|Key") : "";
                                                    break;
                                                }

                                            }
                                        }

                                        iParentNo++;
                                    }

                                    // LastModified is not advanced after a failure. The files
                                    // already taken from this page lie at or before the new
                                    // StartAfter and are not listed again.
                                    if (bDownloadFailed)
                                    {
                                        if (strOutputKey != "")
                                        {
                                            ListZoneLogDetail[iAWSZoneLogDetailNo].StartAfter = strOutputKey;
                                        }
                                        break;
                                    }

                                    // A page that completes without failure decides from
                                    // IsTruncated whether the loop fetches another page for this
                                    // zone.
                                    bIsTruncatedTrue = false;
                                    if (xmlOutput.ChildContentMatches("IsTruncated", "true", true))
                                    {
                                        // The token is also saved on the bucket object, which all
                                        // zones of the bucket share.
                                        ListCloudBucktDetail[i].NextContinuationToken = xmlOutput.GetChildContent("NextContinuationToken");
                                        NextContinuationToken.SetString(ListCloudBucktDetail[i].NextContinuationToken);
                                        if (NextContinuationToken.Length > 0)
                                        {
                                            bIsTruncatedTrue = true;
                                        }
                                        // strOutputKey holds the last key read in this zone's
                                        // listing, whether or not that key was downloaded.
                                        if (strOutputKey != "")
                                        {
                                            // Splitting on Splitter (AccountID + "_CloudTrail")
                                            // keeps the folder part ahead of the file name as the
                                            // new Prefix. With account 123456789012,
                                            // "p/AWSLogs/123456789012/CloudTrail/us-east-1/yyyy/MM/dd/123456789012_CloudTrail_x.json.gz"
                                            // gives
                                            // "p/AWSLogs/123456789012/CloudTrail/us-east-1/yyyy/MM/dd/".
                                            string[] strKeyTokens = Regex.Split(strOutputKey, ListZoneLogDetail[iAWSZoneLogDetailNo].Splitter);
                                            ListZoneLogDetail[iAWSZoneLogDetailNo].Prefix = strKeyTokens.First();
                                            if (strLastModified != "")
                                            {
                                                ListZoneLogDetail[iAWSZoneLogDetailNo].LastModified = strLastModified;
                                            }
                                            // Splitting that folder on the zone name and keeping
                                            // the last piece gives the "/yyyy/MM/dd/" day part,
                                            // which is stored as Date.
                                            string[] strFolderTokens = Regex.Split(strKeyTokens.First(), ListZoneLogDetail[iAWSZoneLogDetailNo].ZoneName);
                                            ListZoneLogDetail[iAWSZoneLogDetailNo].Date = strFolderTokens.Last();
                                            // StartAfter moves to the last key read. Later
                                            // requests send both this value and the continuation
                                            // token.
                                            ListZoneLogDetail[iAWSZoneLogDetailNo].StartAfter = strOutputKey;
                                        }
                                        else
                                        {
                                            // No key has been read, so StartAfter becomes empty
                                            // and the next listing starts at the beginning of the
                                            // Prefix.
                                            ListZoneLogDetail[iAWSZoneLogDetailNo].StartAfter = strOutputKey;
                                        }
                                    }
                                    else
                                    {
                                        // Last page reached: the token is dropped, and the zone
                                        // may move on to the next day folder.
                                        NextContinuationToken = new StringBuilder();
                                        // Today's date in UTC, cut at the 'T' to the yyyy-MM-dd
                                        // part, for comparison with the zone's day folder.
                                        string strCurrentDateFolderValue = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
                                        strCurrentDateFolderValue = strCurrentDateFolderValue.Split('T').First();

                                        // The zone's mark advances to the newest time seen in this
                                        // final page, when any key there was newer.
                                        if (strLastModified != "")
                                        {
                                            ListZoneLogDetail[iAWSZoneLogDetailNo].LastModified = strLastModified;
                                        }



                                        // With no StartAfter, the day comes from Date. Trimming
                                        // the slashes turns "/yyyy/MM/dd/" into a form that
                                        // DateTime.Parse accepts.
                                        if (ListZoneLogDetail[iAWSZoneLogDetailNo].StartAfter == "")
                                        {
                                            string FolderDateValue = ListZoneLogDetail[iAWSZoneLogDetailNo].Date;
                                            FolderDateValue = FolderDateValue.TrimEnd('/').TrimStart('/');
                                            
                                            // A day folder earlier than today moves the zone to
                                            // the next day: Prefix becomes
                                            // LogFilePrefixWithoutDate + "CloudTrail/" + zone +
                                            // "/yyyy/MM/dd/" of that day, and StartAfter is
                                            // cleared. Today's folder is kept, since more files
                                            // can still arrive in it.
                                            if (DateTime.Parse(FolderDateValue) < DateTime.Parse(strCurrentDateFolderValue))
                                            {
                                                DateTime UpdatedFolderDateValue = DateTime.Parse(FolderDateValue);
                                                strCurrentDateFolderValue = "/" + UpdatedFolderDateValue.AddDays(1).ToString("yyyy/MM/dd")+"/";
                                                ListZoneLogDetail[iAWSZoneLogDetailNo].StartAfter = "";
                                                ListZoneLogDetail[iAWSZoneLogDetailNo].Prefix = ListCloudBucktDetail[i].LogFilePrefixWithoutDate
                                                    + "CloudTrail/" + ListZoneLogDetail[iAWSZoneLogDetailNo].ZoneName + strCurrentDateFolderValue;
                                                ListZoneLogDetail[iAWSZoneLogDetailNo].Date = strCurrentDateFolderValue;
                                            }
                                        }
                                        else
                                        {
                                            // With a StartAfter, the day is read from that key
                                            // with the same two splits, and Date is refreshed from
                                            // it before the comparison.
                                            string[] strKeyTokens = Regex.Split(ListZoneLogDetail[iAWSZoneLogDetailNo].StartAfter, ListZoneLogDetail[iAWSZoneLogDetailNo].Splitter);
                                            string[] strFolderTokens = Regex.Split(strKeyTokens.First(), ListZoneLogDetail[iAWSZoneLogDetailNo].ZoneName);
                                            ListZoneLogDetail[iAWSZoneLogDetailNo].Date = strFolderTokens.Last();
                                            string FolderDateValue = strFolderTokens.Last();
                                            FolderDateValue = FolderDateValue.TrimEnd('/').TrimStart('/');
                                            
                                            if (DateTime.Parse(FolderDateValue) < DateTime.Parse(strCurrentDateFolderValue))
                                            {
                                                DateTime UpdatedFolderDateValue = DateTime.Parse(FolderDateValue);
                                                strCurrentDateFolderValue = "/" + UpdatedFolderDateValue.AddDays(1).ToString("yyyy/MM/dd") + "/";
                                                ListZoneLogDetail[iAWSZoneLogDetailNo].StartAfter = "";
                                                ListZoneLogDetail[iAWSZoneLogDetailNo].Prefix = ListCloudBucktDetail[i].LogFilePrefixWithoutDate
                                                    + "CloudTrail/" + ListZoneLogDetail[iAWSZoneLogDetailNo].ZoneName + strCurrentDateFolderValue;
                                                ListZoneLogDetail[iAWSZoneLogDetailNo].Date = strCurrentDateFolderValue;

                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Flags the last batch folder of the pass if a download created it. A folder
                    // already flagged at a 500-download boundary keeps its existing file.
                    string DelFilePath = TrailLogJSONFolderPath + "\\DeleteFlag.txt";
                    if (Directory.Exists(TrailLogJSONFolderPath))
                    {
                        if (!File.Exists(DelFilePath))
                        {
                            File.WriteAllText(DelFilePath, "Delete");
                        }
                    }

                    // Server Access Logs Collection Functionality
                    string strServerAccessLogFilePath = JSONFilePath + "\\" + DateTime.Now.Ticks.ToString();
                    // Errors in server access collection are logged here and do not end the audit.
                    // The next pass retries from the marks kept in the list.
                    try
                    {
                        // GetServerAccessLog advances SerAccLastModified, StartAfter and the token
                        // inside the list's objects; these changes carry over to the next pass.
                        GetServerAccessLog(this.AwsAccessKey, this.AwsSecretKey, strServerAccessLogFilePath,
                            strErrorFilePath, this.ComponentName, ref ListSerAccBucktDetail);
                        // The folder exists only when GetServerAccessLog downloaded at least one
                        // log, so the converter runs only for passes that fetched something.
                        if (Directory.Exists(strServerAccessLogFilePath))
                        {
                            TextToJson objServerAccessLogToJSon = new ServerAccessLogToJson();
                            objServerAccessLogToJSon.ConvertData(strServerAccessLogFilePath);

                        }
                    }
                    catch (Exception ex)
                    {
                        WriteErrorLogs(strErrorFilePath, "Start Audit fn. :- Exception encountered in Server Access Logs Section: " + ex.ToString());
                    }


                    // The UTC time of each finished pass is saved for a restart. The same variable
                    // also supplies the start mark for later list refreshes.
                    strStartDateTime = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
                    if (strStartDateTime.Length > 0)
                    {
                        File.WriteAllText(strTimeStampFilePath, strStartDateTime);
                    }
                    // Sleeping for 5 minutes
                    System.Threading.Thread.Sleep(300000);
                    System.GC.Collect();
                }
            }
            catch(Exception ex)
            {
                // An exception anywhere in a pass ends the audit with a failure status. The
                // timestamp file is left in place for the next start.
                ErrorString = ex.ToString();
                WriteErrorLogs(strErrorFilePath, "Exception Encountered in Connector Section: " + ErrorString);
                string currenttime = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
                string strStatus = "Data Collection failed on : " + currenttime + ".\n Reason : Exception encountered in Connector Section";
                WriteStatusintoRegistry(this.ComponentName, "AWS S3", "AG_COMM", this.ComponentName, strStatus);
                // The current batch folder is flagged in the catch as well, so files already
                // downloaded in a failed pass are still handed on. A folder that no download
                // created yet gets no flag.
                string strFilePath = TrailLogJSONFolderPath + "\\DeleteFlag.txt";
                if (Directory.Exists(TrailLogJSONFolderPath) && !File.Exists(strFilePath))
                {
                    File.WriteAllText(strFilePath, "Delete");
                }
                StopNotification(this.ComponentName);
                return false;
            }

            // Reached only after StopAudit. The timestamp file is removed, so the next StartAudit
            // begins from the current time.
            File.Delete(strTimeStampFilePath);
            StopNotification(this.ComponentName);
            return true;
        }


        /// <summary>
        /// Only clears the loop flag and returns true at once. StartAudit stops after its current
        /// pass and sleep, not at this call.
        /// </summary>
        public bool StopAudit()
        {
            m_bContinueAudit = false;
            return true;
        }

        /// <summary>
        /// Returns the fixed text "NOSuccess" and does not read either argument.
        /// </summary>
        public string CollectDelayedEvents(string authenticationString, string outFolderPath)
        {
            return "NOSuccess";
        }



        /// <summary>
        /// Checks the key pair with a signed IAM ListUsers request. Status 200 returns true and 400
        /// or above returns false; other statuses below 400 fall through to true. A key without IAM
        /// ListUsers permission therefore fails, even if it can reach S3.
        /// </summary>
        public bool ValidateAuthentication(string authenticationString)
        {
            // Preset so that every return path leaves some text; success paths leave this value
            // unchanged.
            ErrorString = "Error: Unknown";

            string AccessKey = "";
            string SecretKey = "";

            if (pingCloud() != IPStatus.Success)
            {
                ErrorString = "Please check the internet connection.";
                return false;
            }

            if (authenticationString == "")
            {
                ErrorString = "Please validate the information.";
                return false;
            }

            string[] sep = new string[] { "<AccessKey>", "</AccessKey>", "<SecretKey>", "</SecretKey>" };

            string[] strInputTokens = authenticationString.Split(sep, StringSplitOptions.RemoveEmptyEntries);

            if (strInputTokens.Length == 2)
            {
                AccessKey = strInputTokens[0];
                SecretKey = strInputTokens[1];
            }
            else
            {
                ErrorString = "Please validate the information.";
                return false;
            }

            try
            {
                // Set Chilkat license
                Chilkat.Global chilkatBundle = new Global();
                bool bSuccess;
                // A failed bundle unlock reports a licence message and no request is sent.
                bSuccess = chilkatBundle.UnlockBundle("YOUR_CHILKAT_UNLOCK_CODE");
                if (bSuccess != true)
                {
                    ErrorString = "License failure, Please contact sales@vendor.example.";
                    return false;
                }

                Chilkat.Rest restIAM = new Rest();

                // The AWS credentials (i.e. Access Key ID and Secret Key) can be set in the REST object.
                // This is done via the AuthAws object.
                Chilkat.AuthAws awsAuth = new Chilkat.AuthAws();
                awsAuth.AccessKey = AccessKey;
                awsAuth.SecretKey = SecretKey;
                awsAuth.ServiceName = "iam";
                restIAM.SetAuthAws(awsAuth);

                // Connect to the AWS IAM endpoint.  (Implicit TLS/SSL)
                bool bAutoReconnect = true;
                int port = 443;
                bool ssl = true;
                // Connects with TLS on port 443 to the global IAM host. A connection failure is
                // reported with the same message as a bad key.
                bSuccess = restIAM.Connect("iam.amazonaws.com", port, ssl, bAutoReconnect);

                if (bSuccess != true)
                {
                    ErrorString = "Please validate the information.";
                    return false;
                }

                // Request Paramenter
                restIAM.AddQueryParam("Action", "ListUsers");
                // ListUsers with version 2010-05-08 only reads the user list; it serves here
                // purely to test whether the keys can sign an accepted request.
                restIAM.AddQueryParam("PathPrefix", "/");
                restIAM.AddQueryParam("Version", "2010-05-08");
                Chilkat.StringBuilder strOutput = new StringBuilder();

                bSuccess = restIAM.FullRequestNoBodySb("GET", "/", strOutput);
                if (bSuccess != true)
                {
                    ErrorString = "Please validate the information.";
                    return false;
                }

                // Only the status code is used. The user list in strOutput is not read in this
                // method.
                int status = restIAM.ResponseStatusCode;
                if (status >= 400)
                {
                    ErrorString = "Please validate the information.";
                    return false;
                }

                if (status == 200)
                {
                    return true;
                }
            }
            catch (Exception)
            {
                ErrorString = "Please validate the information.";
                return false;
            }
            // Reached for statuses from 201 to 399, which count as valid.
            return true;
        }

        /// <summary>
        /// This function will fetch server access logs for the bucket.
        /// </summary>
        /// <param name="AwsAccessKey"> AWS Access Key </param>
        /// <param name="AwsSecretKey"> AWS Secret Key </param>
        /// <param name="JSONFilePath"> Folder Path where Server Access Logs need to be downloaded </param>
        /// <param name="ErrorFilePath"> Error Folder where all errors need to get saved </param>
        /// <param name="ListCloudBucktDetail"> List of Bucket Objects retrieved via ListBucket Call </param>
        public void GetServerAccessLog(string AwsAccessKey, string AwsSecretKey, string JSONFilePath,
            string ErrorFilePath, String ComponentName, ref List<CloudBucketDetail> ListCloudBucktDetail)
        {


            // One exception ends collection for all remaining buckets in this pass. Their marks
            // stay unchanged for the next pass.
            try
            {
                // The list comes from GetSerAccBuckets and UpdateSerAccBucketList and is passed by
                // ref, so the changes below stay in the caller's objects.
                for (int i = 0; i < ListCloudBucktDetail.Count(); i++)
                {

                    // Only buckets whose logging reply contained LoggingEnabled are read. Logs are
                    // listed from their TargetBucket, not from the bucket itself.
                    if (ListCloudBucktDetail[i].bIsServerAccessLog)
                    {
                        Chilkat.Http httpobj = new Chilkat.Http();
                        // A failed unlock breaks out of the bucket loop, so every remaining bucket
                        // is skipped for this pass.
                        bool success = httpobj.UnlockComponent("YOUR_CHILKAT_UNLOCK_CODE");
                        if (success != true)
                        {
                            WriteErrorLogs(ErrorFilePath, "GetServerAccessLog fn. :- Failed to Validate Chilkat License in this function.");
                            Console.WriteLine(httpobj.LastErrorText);
                            break;
                        }

                        httpobj.AwsSignatureVersion = 4;
                        httpobj.AwsAccessKey = AwsAccessKey;
                        httpobj.S3Ssl = true;
                        httpobj.VerboseLogging = true;
                        httpobj.AwsSecretKey = AwsSecretKey;
                        httpobj.AwsRegion = ListCloudBucktDetail[i].Region;

                        StringBuilder NextContinuationToken = new StringBuilder();
                        StringBuilder ContinuationListToken = new StringBuilder();
                        Chilkat.Xml xmlOutput = new Chilkat.Xml();
                        // The stored token is loaded and then cleared below, so each pass starts
                        // the bucket's listing from TargetPrefix, the day of SerAccLastModified,
                        // and StartAfter.
                        NextContinuationToken.SetString(ListCloudBucktDetail[i].NextContinuationToken);

                        bool bIsTruncatedTrue = true;
                        string strLogFilePath = "";
                        string strOutputKey = "";
                        string strChilkatRequestURL = "";
                        string strModifiedTime = "";
                        // Reset for each page below; it tracks the newest LastModified among the
                        // keys downloaded from that page.
                        String strCompleteResponseLastModified = DateTime.MinValue.ToString();
                        string strDownloadFilePath = "";

                        NextContinuationToken.SetString(null);
                        while (bIsTruncatedTrue)
                        {
                            // The prefix is TargetPrefix plus the day part of SerAccLastModified.
                            // Mark "yyyy-MM-ddTHH:mm:ssZ" with prefix "logs/" lists
                            // "logs/yyyy-MM-dd", which matches access log keys, since these begin
                            // with their date after the prefix. Up to 1000 keys come back per
                            // page.
                            strChilkatRequestURL = ListCloudBucktDetail[i].TargetBucket + "?list-type=2&max-keys=1000&prefix=" + ListCloudBucktDetail[i].TargetPrefix
                                    + ListCloudBucktDetail[i].SerAccLastModified.Split('T').First() + "&start-after=" + ListCloudBucktDetail[i].StartAfter;

                            ContinuationListToken.SetString(strChilkatRequestURL);
                            if (NextContinuationToken.Length > 0)
                            {
                                ContinuationListToken.Append("&continuation-token=");
                                ContinuationListToken.Append(NextContinuationToken.GetEncoded("url", "utf-8"));
                            }

                            // Function Call to retrieve list of files associated with the bucket
                            string strOutput = httpobj.S3_ListBucketObjects(ContinuationListToken.GetAsString());
                            // A response without the closing ListBucketResult tag is requested
                            // once more, with the same request string.
                            if (strOutput != null && !strOutput.EndsWith("</ListBucketResult>"))
                            {
                                strOutput=  httpobj.S3_ListBucketObjects(ContinuationListToken.GetAsString());
                            }

                            // A null or failed response ends this bucket for the pass without
                            // changing its marks.
                            if (strOutput == null || httpobj.LastMethodSuccess != true)
                            {
                                break;
                            }
                            
                            // Loading Xml
                            success = xmlOutput.LoadXml(strOutput);
                            if (success != true)
                            {
                                // If loading of output xml fails then we need to acquire next set of xml list again so break is fine.
                                WriteErrorLogs(ErrorFilePath, "GetServerAccessLog fn. :- Load XML Function did not succeed.");
                                break;
                            }

                            if (httpobj.LastStatus != 200)
                            {
                                // If http error is encountered then we need to acquire next set of xml list again so break is fine.
                                WriteErrorLogs(ErrorFilePath, "GetServerAccessLog fn. :- HTTP error code encountered.");
                                break;
                            }

                            // Child Count. Will return number of Content tags
                            int iContentCount = xmlOutput.NumChildrenHavingTag("Contents");
                            int iCtr = 0;
                            // Out of all the Key in a particular list pick the one with lastmodified field which has maximum value.
                            // Assign strLastModified to .LastModifed of ZoneLogDetail
                            string strLastModified = "";
                            bool bDownloadFailed = false;
                            // The page's newest time starts again from DateTime.MinValue, so
                            // values from earlier pages do not carry into this one.
                            strCompleteResponseLastModified = DateTime.MinValue.ToString();

                            // Should be equal to Json File Path
                            strLogFilePath = JSONFilePath;
                            // An empty page for a past day moves the mark to the next day at
                            // 00:00:00Z and clears StartAfter; an empty page for today leaves it.
                            // Either way the bucket is done for this pass, so each empty day costs
                            // one pass.
                            if (iContentCount == 0)
                            {
                                if (DateTime.UtcNow.Date > DateTime.Parse(ListCloudBucktDetail[i].SerAccLastModified).ToUniversalTime().Date)
                                {
                                    DateTime date = DateTime.Parse(ListCloudBucktDetail[i].SerAccLastModified).AddDays(1);
                                    ListCloudBucktDetail[i].SerAccLastModified = date.ToUniversalTime().ToString("yyyy-MM-ddT00:00:00Z");
                                    ListCloudBucktDetail[i].StartAfter = "";
                                }
                                break;
                            }

                            // The last Contents element is read first. Listings return keys in
                            // ascending order and access log keys start with their time, so that
                            // key is treated as the page's latest.
                            xmlOutput.I = iContentCount - 1;
                            strOutputKey = xmlOutput.GetChildContent("Contents[i]|Key");
                            strModifiedTime = xmlOutput.GetChildContent("Contents[i]|LastModified");
                            /*This check more efficient since if Most recent file last modified time is smaller than saved last modifed time then,
                             there is no use iterating*/
                            if (!DateTime.TryParse(ListCloudBucktDetail[i].SerAccLastModified, out DateTime d1) ||
                                !DateTime.TryParse(strModifiedTime, out DateTime d2))
                            {
                                // A mark or key time that does not parse ends this bucket's
                                // listing for the pass, leaving its marks as they were.
                                break;
                            }

                            // A saved mark later than that key means no key in the page is newer.
                            // A truncated page moves on to the next token without downloads; a
                            // last page ends the listing. StartAfter and SerAccLastModified are
                            // not changed here.
                            if (DateTime.Parse(ListCloudBucktDetail[i].SerAccLastModified) > DateTime.Parse(strModifiedTime))
                            {
                                if (xmlOutput.ChildContentMatches("IsTruncated", "true", true))
                                {
                                    ListCloudBucktDetail[i].NextContinuationToken = xmlOutput.GetChildContent("NextContinuationToken");
                                    NextContinuationToken.SetString(ListCloudBucktDetail[i].NextContinuationToken);
                                    if (NextContinuationToken.Length > 0)
                                    {
                                        bIsTruncatedTrue = true;
                                    }

                                    continue;
                                }
                                else
                                {
                                    bIsTruncatedTrue = false;
                                    
                                    continue;
                                }
                            }

                            

                            // Walks every key in the page and downloads each one that passes the
                            // checks below.
                            while (iCtr < iContentCount)
                            {
                                xmlOutput.I = iCtr;
                                strOutputKey = xmlOutput.GetChildContent("Contents[i]|Key");
                                strModifiedTime = xmlOutput.GetChildContent("Contents[i]|LastModified");

                                // Entries missing a Key or LastModified value are skipped without
                                // changing any mark.
                                if (strOutputKey == null || strModifiedTime == null)
                                {
                                    iCtr++;
                                    continue;
                                }

                                // Keys containing a dot are skipped, so only dot-free names, the
                                // usual form of access log keys, are downloaded.
                                if (strOutputKey.Contains(".") || strOutputKey.EndsWith(".gz"))
                                {
                                    iCtr++;
                                    continue;
                                }

                                // Skip files which don't match given prefix
                                if (ListCloudBucktDetail[i].TargetPrefix != "" && !strOutputKey.StartsWith(ListCloudBucktDetail[i].TargetPrefix))
                                {
                                    iCtr++;
                                    continue;
                                }

                                // Only keys modified after SerAccLastModified are downloaded;
                                // older ones are passed over.
                                if (DateTime.Parse(ListCloudBucktDetail[i].SerAccLastModified) < DateTime.Parse(strModifiedTime))
                                {
                                    if (DateTime.Parse(strModifiedTime) > DateTime.Parse(strCompleteResponseLastModified))
                                    {
                                        strCompleteResponseLastModified = strModifiedTime;
                                        strLastModified = strModifiedTime;
                                    }

                                    // Created on the first download, so passes without downloads
                                    // leave no folder and the caller skips conversion.
                                    if (!Directory.Exists(strLogFilePath))
                                    {
                                        Directory.CreateDirectory(strLogFilePath);
                                    }


                                    // The last path segment of the key becomes the local file
                                    // name, so keys with the same final segment overwrite each
                                    // other in the folder.
                                    string strFileName = strOutputKey.Split('/').Last();

                                    strDownloadFilePath = strLogFilePath + "\\" + strFileName;
                                    // A failed download ends this bucket's listing for the pass:
                                    // StartAfter stops before the failed log and the mark stays,
                                    // so the next pass fetches it again.
                                    if (!httpobj.S3_DownloadFile(ListCloudBucktDetail[i].TargetBucket, strOutputKey, strDownloadFilePath))
                                    {
                                        WriteErrorLogs(ErrorFilePath, "GetServerAccessLog fn. :- File Download Failed for Key: " + strOutputKey);
                                        xmlOutput.I = iCtr - 1;
                                        strOutputKey = iCtr > 0 ? xmlOutput.GetChildContent("Contents[i]|Key") : "";
                                        bDownloadFailed = true;
                                        break;
                                    }
                                    // The counter is advanced only after a successful download; a
                                    // failure leaves the loop above without advancing it.
                                    iCtr++;

                                    // Each downloaded log updates the AG_COMM status and the DP_DB
                                    // time in the registry, like the CloudTrail path.
                                    string currenttime = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
                                    string strStatus = "Data Collection Successful on : " + currenttime;                                        
                                    WriteStatusintoRegistry(ComponentName, "AWS S3", "AG_COMM", ComponentName, strStatus);
                                    WriteStatusintoRegistry(ComponentName, "AWS S3", "DP_DB", "DP_DB", currenttime);                                        

                                }
                                else
                                {
                                    iCtr++;
                                }


                            }

                            // Paging follows IsTruncated and a non-empty NextContinuationToken, as
                            // in the CloudTrail listing.
                            bIsTruncatedTrue = false;
                            if (xmlOutput.ChildContentMatches("IsTruncated", "true", true))
                            {
                                ListCloudBucktDetail[i].NextContinuationToken = xmlOutput.GetChildContent("NextContinuationToken");
                                NextContinuationToken.SetString(ListCloudBucktDetail[i].NextContinuationToken);
                                if (NextContinuationToken.Length > 0)
                                {
                                    bIsTruncatedTrue = true;
                                }
                            }


                            // StartAfter follows the last key read: after a full page that is the
                            // page's last key, and after a failure it is the key before the failed
                            // one.
                            if (strOutputKey != "")
                            {
                                ListCloudBucktDetail[i].StartAfter = strOutputKey;
                            }

                            // After a failure the mark is not advanced, so the failed log and any
                            // later ones are considered again next pass.
                            if (bDownloadFailed)
                            {
                                break;
                            }

                            // The bucket's mark advances to the newest time downloaded from this
                            // page.
                            if (strLastModified != "")
                            {
                                ListCloudBucktDetail[i].SerAccLastModified = strLastModified;
                            }

                            // Once the mark's day is past in UTC and its last page is listed, the
                            // listing moves to the next day and restarts at its beginning.
                            if (!bIsTruncatedTrue && DateTime.UtcNow.Date > DateTime.Parse(ListCloudBucktDetail[i].SerAccLastModified).ToUniversalTime().Date)
                            {
                                DateTime date = DateTime.Parse(ListCloudBucktDetail[i].SerAccLastModified).AddDays(1);
                                ListCloudBucktDetail[i].SerAccLastModified = date.ToUniversalTime().ToString("yyyy-MM-ddT00:00:00Z");
                                
                                ListCloudBucktDetail[i].StartAfter = "";

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteErrorLogs(ErrorFilePath, "GetServerAccessLog fn. :- Exception Caught: " + ex.ToString());
            }

        }

        /// <summary>
        /// This function will fetch list of buckets along with specific information about the bucket
        /// including Region and Server Access Logging information of the buckets
        /// </summary>
        /// <param name="ObjListCloudBucketDetail"> List of Buckets with Server Access Logs Enabled</param>
        /// <param name="AwsAccessKey"> AWS Access Key </param>
        /// <param name="AwsSecretKey"> AWS Secret Key </param>
        /// <param name="JSONFilePath"> Folder Path of JSON File </param>
        /// <param name="StartDateTime"> Start Date Time </param>
        /// <param name="ErrorFilePath"> Error JSON File Path</param>
        /// <returns></returns>
        public bool GetSerAccBuckets(List<CloudBucketDetail> ObjListCloudBucketDetail, string AwsAccessKey, string AwsSecretKey, 
            string JSONFilePath, string StartDateTime, string ErrorFilePath)
        {
            // Lists every bucket in the account, resolves each bucket's region and logging
            // settings, and keeps only those with server access logging. An exception at any
            // bucket returns false, and the caller then keeps its existing list.
            try
            {
                Chilkat.Global chilkatBundle = new Global();
                bool bSuccess;
                bSuccess = chilkatBundle.UnlockBundle("YOUR_CHILKAT_UNLOCK_CODE");
                if (bSuccess != true)
                {
                    WriteErrorLogs(ErrorFilePath, "GetSerAccBuckets fn. :- Chilkat Licensing Error.");
                    return false;
                }
                Chilkat.Rest restS3 = new Rest();
                Chilkat.AuthAws awsAuth = new Chilkat.AuthAws();
                awsAuth.AccessKey = AwsAccessKey;
                awsAuth.SecretKey = AwsSecretKey;
                awsAuth.ServiceName = "s3";
                restS3.SetAuthAws(awsAuth);

                bool bAutoReconnect = true;
                int port = 443;
                bool ssl = true;
                // The bucket list is read from the global S3 host over TLS on port 443.
                bSuccess = restS3.Connect("s3.amazonaws.com", port, ssl, bAutoReconnect);
                if (bSuccess != true)
                {
                    WriteErrorLogs(ErrorFilePath, "GetSerAccBuckets fn. :- Unable to Connect s3.amazon.com");
                    return false;
                }

                // List all Buckets for a particular account
                Chilkat.StringBuilder strOutput = new StringBuilder();
                // GET / on the S3 host returns the account's buckets as ListAllMyBucketsResult
                // XML.
                bSuccess = restS3.FullRequestNoBodySb("GET", "/", strOutput);

                if (!bSuccess)
                {
                    WriteErrorLogs(ErrorFilePath, "GetSerAccBuckets fn. :- Error in rest.FullRequesNoBodysb function.");
                    return false;
                }

                int iRestResponseStatusCode = restS3.ResponseStatusCode;
                // Any status of 400 or above fails the whole call; statuses below 400 are parsed.
                if (iRestResponseStatusCode >= 400)
                {
                    WriteErrorLogs(ErrorFilePath, "GetSerAccBuckets fn. :- Erroneous Rest response code encountered.");
                    return false;
                }

                // Load Output Xml of ListBucket Call
                Chilkat.Xml xml = new Chilkat.Xml();
                xml.LoadSb(strOutput, true);
                // StartDateTime "yyyy-MM-ddTHH:mm:ssZ" becomes the day folder "/yyyy/MM/dd/" for
                // each bucket's Date.
                string[] CreateDate = StartDateTime.Split('T');
                string Date = "/" + CreateDate.First().Replace('-', '/') + "/";

                for (int iIndex = 0, iLoopCount = xml.NumChildrenHavingTag("Buckets|Bucket"); iIndex < iLoopCount; iIndex++)
                {
                    xml.I = iIndex;
                    CloudBucketDetail ObjCloudBucketDetail = new CloudBucketDetail();
                    ObjCloudBucketDetail.AwsAccessKey = AwsAccessKey;
                    ObjCloudBucketDetail.AwsSecretKey = AwsSecretKey;
                    ObjCloudBucketDetail.JSONFilePath = JSONFilePath;
                    // Both marks start at StartDateTime, so only logs modified after that time are
                    // downloaded for a newly found bucket.
                    ObjCloudBucketDetail.LastModified = StartDateTime;
                    ObjCloudBucketDetail.SerAccLastModified = StartDateTime;
                    ObjCloudBucketDetail.Date = Date;
                    ObjCloudBucketDetail.BucketName = xml.GetChildContent("Buckets|Bucket[i]|Name");
                    ObjCloudBucketDetail.CreateDate = xml.GetChildContent("Buckets|Bucket[i]|CreationDate");

                    // Get Region of the bucket

                    GetBucketLocation(ObjCloudBucketDetail, ErrorFilePath);

                    // Get Logging
                    GetBucketLogging(ObjCloudBucketDetail, ErrorFilePath);

                    // Region is resolved before logging is read because GetBucketLogging signs for
                    // that region. Only buckets whose logging reply set the flag are added.
                    if (ObjCloudBucketDetail.bIsServerAccessLog)
                    {
                        ObjListCloudBucketDetail.Add(ObjCloudBucketDetail);
                    }


                }
            }
            catch (Exception ex)
            {
                WriteErrorLogs(ErrorFilePath, "GetSerAccBuckets fn. :- Exception Encountered: " + ex.ToString());
                return false;
            }


            return true;
        }


        /// <summary>
        /// This function fetches logging information for the bucket passed to it, i.e. the target bucket and target prefix of its server access logs.
        /// </summary>
        /// <param name="ObjCloudBucketDetail"></param>
        /// <param name="ErrorFilePath"></param>
        /// <returns></returns>
        public bool GetBucketLogging(CloudBucketDetail ObjCloudBucketDetail, string ErrorFilePath)
        {
            bool bReturnValue = false;
            try
            {
                Chilkat.Global chilkatBundle = new Global();
                bool bSuccess;
                bSuccess = chilkatBundle.UnlockBundle("YOUR_CHILKAT_UNLOCK_CODE");
                if (bSuccess != true)
                {
                    WriteErrorLogs(ErrorFilePath, "GetBucketLogging fn. :- Failed to validate chilkat licensing.");
                    return bReturnValue;
                }

                Chilkat.Rest s3 = new Rest();

                bool bAutoReconnect = true;
                int port = 443;
                bool ssl = true;

                // Get the S3 HTTPS endpoint for our region.
                string s3_endpt;
                // us-east-1 uses the global host; other regions use "s3-" + region, so "eu-west-1"
                // gives "s3-eu-west-1.amazonaws.com".
                if (ObjCloudBucketDetail.Region == "us-east-1")
                {
                    s3_endpt = "s3.amazonaws.com";
                }
                else
                {
                    s3_endpt = "s3-" + ObjCloudBucketDetail.Region + ".amazonaws.com";
                }
                s3.Connect(s3_endpt, port, ssl, bAutoReconnect);

                // The AWS credentials (i.e. Access Key ID and Secret Key) can be set in the REST object.
                // This is done via the AuthAws object.
                Chilkat.AuthAws awsAuth = new Chilkat.AuthAws();
                awsAuth.AccessKey = ObjCloudBucketDetail.AwsAccessKey;
                awsAuth.SecretKey = ObjCloudBucketDetail.AwsSecretKey;
                awsAuth.ServiceName = "s3";
                awsAuth.Region = ObjCloudBucketDetail.Region;
                s3.SetAuthAws(awsAuth);

                // Setting Host to the bucket's virtual-hosted name sends the request to the bucket
                // itself, while signing still uses its region.
                s3.Host = ObjCloudBucketDetail.BucketName + ".s3.amazonaws.com";
                // GET /?logging returns the BucketLoggingStatus XML. Its text is kept in Logging
                // and parsed below.
                ObjCloudBucketDetail.Logging = s3.FullRequestNoBody("GET", "/?logging");
                if (!s3.LastMethodSuccess)
                {
                    WriteErrorLogs(ErrorFilePath, "GetBucketLogging fn. :- Error in rest.FullRequestNoBody() call");
                    return bReturnValue;
                }

                // Load Xml coming from FullRequestNoBody to extract Target BUcket name and Target Prefix
                Chilkat.Xml xmlOutput = new Xml();
                StringBuilder sb = new StringBuilder();
                sb.Append(ObjCloudBucketDetail.Logging);

                xmlOutput.LoadSb(sb, true);

                // Without logging, the reply has no LoggingEnabled element, the loop does not run,
                // and bIsServerAccessLog is not set here.
                for (int iIndex = 0, iLoop = xmlOutput.NumChildrenHavingTag("LoggingEnabled"); iIndex < iLoop; iIndex++)
                {
                    xmlOutput.I = iIndex;

                    ObjCloudBucketDetail.TargetBucket = xmlOutput.GetChildContent("LoggingEnabled[i]|TargetBucket");
                    ObjCloudBucketDetail.TargetPrefix = xmlOutput.GetChildContent("LoggingEnabled[i]|TargetPrefix");
                    ObjCloudBucketDetail.bIsServerAccessLog = true;
                    
                }
            }
            catch (Exception ex)
            {
                WriteErrorLogs(ErrorFilePath, "GetBucketLogging fn. :- Exception caught: " + ex.ToString());
            }

            return bReturnValue;
        }
        /// <summary>
        /// Will Update already existing Bucket List with any changes in create date(rare) available in the new
        /// list and addition of bucket  for rare scenario of addition of new buckets.
        /// This function is for fetching buckets for which Server Access Logs has been enabled.
        /// </summary>
        /// <param name="OldCloudBucketDetail"> Contains list of old buckets with Server Access Logs Enabled </param>
        /// <param name="NewCloudBucketDetail"> Contains list of new updated Buckets having Server Access Logs Enabled </param>
        /// <param name="ErrorFilePath"> File Path where the error Log will be saved. </param>
        private void UpdateSerAccBucketList(ref List<CloudBucketDetail> OldCloudBucketDetail, List<CloudBucketDetail> NewCloudBucketDetail, string ErrorFilePath)
        {
            // A new list is built from the refreshed buckets; at the end it replaces the caller's
            // list through ref.
            List<CloudBucketDetail> ListCloudBucketDetail = new List<CloudBucketDetail>();
            try
            {
                for (int i = 0; i < NewCloudBucketDetail.Count(); i++)
                {
                    bool bFound = false;
                    for (int j = 0; j < OldCloudBucketDetail.Count(); j++)
                    {
                        // A bucket with the same name, creation date, target bucket, target prefix
                        // and flag keeps its old object. That object carries SerAccLastModified,
                        // StartAfter and the token.
                        if (OldCloudBucketDetail[j].BucketName == NewCloudBucketDetail[i].BucketName
                            && OldCloudBucketDetail[j].CreateDate == NewCloudBucketDetail[i].CreateDate
                            && OldCloudBucketDetail[j].TargetBucket == NewCloudBucketDetail[i].TargetBucket
                            && OldCloudBucketDetail[j].TargetPrefix == NewCloudBucketDetail[i].TargetPrefix
                            && OldCloudBucketDetail[j].bIsServerAccessLog == NewCloudBucketDetail[i].bIsServerAccessLog)
                        {
                            ListCloudBucketDetail.Add(OldCloudBucketDetail[j]);
                            bFound = true;
                            break;
                        }
                        else if (OldCloudBucketDetail[j].BucketName == NewCloudBucketDetail[i].BucketName
                            && OldCloudBucketDetail[j].CreateDate == NewCloudBucketDetail[i].CreateDate
                            && OldCloudBucketDetail[j].TargetBucket == NewCloudBucketDetail[i].TargetBucket
                            && OldCloudBucketDetail[j].TargetPrefix == NewCloudBucketDetail[i].TargetPrefix
                            && OldCloudBucketDetail[j].bIsServerAccessLog != NewCloudBucketDetail[i].bIsServerAccessLog)
                        {
                            // When only the logging flag differs, the new object replaces the old
                            // one and its progress restarts from the refresh's start mark.
                            ListCloudBucketDetail.Add(NewCloudBucketDetail[i]);
                            bFound = true;
                            break;
                        }
                        else if (OldCloudBucketDetail[j].BucketName == NewCloudBucketDetail[i].BucketName
                            && OldCloudBucketDetail[j].CreateDate == NewCloudBucketDetail[i].CreateDate
                            && OldCloudBucketDetail[j].TargetBucket == NewCloudBucketDetail[i].TargetBucket
                            && OldCloudBucketDetail[j].TargetPrefix != NewCloudBucketDetail[i].TargetPrefix)
                        {
                            // A changed target prefix with logging still on takes the new object,
                            // so listing follows the new prefix from the refresh's start mark.
                            if (NewCloudBucketDetail[i].bIsServerAccessLog)
                            {
                                ListCloudBucketDetail.Add(NewCloudBucketDetail[i]);
                                bFound = true;
                                break;
                            }
                        }
                        else if (OldCloudBucketDetail[j].BucketName == NewCloudBucketDetail[i].BucketName
                            && OldCloudBucketDetail[j].CreateDate == NewCloudBucketDetail[i].CreateDate
                            && OldCloudBucketDetail[j].TargetBucket != NewCloudBucketDetail[i].TargetBucket
                            && OldCloudBucketDetail[j].TargetPrefix == NewCloudBucketDetail[i].TargetPrefix)
                        {
                            // A changed target bucket with the same prefix is handled the same
                            // way: the new object and its fresh marks are taken.
                            if (NewCloudBucketDetail[i].bIsServerAccessLog)
                            {
                                ListCloudBucketDetail.Add(NewCloudBucketDetail[i]);
                                bFound = true;
                                break;
                            }
                        }

                    }


                    // New buckets, and ones whose target bucket and prefix both changed, are added
                    // as new with Date from their creation date: CreationDate "yyyy-MM-ddT..."
                    // gives "/yyyy/MM/dd/".
                    if (!bFound)
                    {
                        // i.e. the value in new bucket was not found in old bucket.
                        string[] CreateDate = NewCloudBucketDetail[i].CreateDate.Split('T');
                        string Date = "/" + CreateDate.First().Replace('-', '/') + "/";
                        NewCloudBucketDetail[i].Date = Date;
                        ListCloudBucketDetail.Add(NewCloudBucketDetail[i]);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteErrorLogs(ErrorFilePath, "UpdateSerAccBucketList fn. :- Exception caught: " + ex.ToString());
            }

            // Buckets that the new list lacks, as after a refresh that failed in part, keep their place and progress.
            ListCloudBucketDetail.AddRange(OldCloudBucketDetail.Where(obj => !ListCloudBucketDetail.Any(obj1 => obj1.BucketName == obj.BucketName)).ToList());
            // Old and kept objects are the same instances, so their progress continues when the
            // caller's variable is swapped here.
            OldCloudBucketDetail = ListCloudBucketDetail;
        }

        /// <summary>
        /// This function will return users detail
        /// </summary>
        /// <param name="authenticationString"></param>
        /// <returns></returns>
        public string GetUsersDetail(string authenticationString)
        {
            // Logs for this method go under the entry assembly's folder, not the audit output
            // folder.
            string currentPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            WriteErrorLogs(currentPath, "GetUsersDetail Function Called.");
            // The count starts at 1 and gains one per user with S3 permission, so two such users
            // give "3". An exception returns an empty string instead.
            int iReturn = 1;
            try
            {
                if (authenticationString != "")
                {

                    string[] sep = new string[] { "<AccessKey>", "</AccessKey>", "<SecretKey>", "</SecretKey>" };

                    string[] strInputTokens = authenticationString.Split(sep, StringSplitOptions.RemoveEmptyEntries);

                    if (strInputTokens.Length == 2)
                    {
                        // These assignments replace the instance keys that a running StartAudit
                        // also reads.
                        this.AwsAccessKey = strInputTokens[0];
                        this.AwsSecretKey = strInputTokens[1];

                        if (this.AwsAccessKey != "" && this.AwsSecretKey != "")
                        {
                            // GetUserList catches its own errors, so a failed IAM call yields
                            // fewer users rather than an exception.
                            GroupUserDetail ObjGroupUserDetail = GetUserList(this.AwsAccessKey, this.AwsSecretKey);
                            for (int iIndex = 0; iIndex < ObjGroupUserDetail.lUserDetail.Count(); iIndex++)
                            {
                                if (ObjGroupUserDetail.lUserDetail[iIndex].bS3Permission)
                                {
                                    iReturn++;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteErrorLogs(currentPath, "Exception caught in GetUsersDetail Function Call. Error: " + ex.ToString());
                return "";
            }

            return iReturn.ToString();
        }
        /// <summary>
        /// Fills one GroupUserDetail with users first, then groups. Each helper catches its own
        /// errors, so a failure in one still returns what the other gathered.
        /// </summary>
        public GroupUserDetail GetUserList(string AwsAccessKey, string AwsSecretKey)
        {
            // Log lines go to the DllErrorLogs folder beside the entry assembly, when it exists.
            string currentPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            WriteErrorLogs(currentPath, "GetUsersDetail Function Called.");
            GroupUserDetail ObjGroupUserDetail = new GroupUserDetail();
            try
            {

                ListUsers(AwsAccessKey, AwsSecretKey, ref ObjGroupUserDetail);
                ListGroups(AwsAccessKey, AwsSecretKey, ref ObjGroupUserDetail);
            }
            catch (Exception ex)
            {
                WriteErrorLogs(currentPath, "Error in GetUsersDetail Function. Error: " + ex.ToString());
            }

            return ObjGroupUserDetail;
        }

        /// <summary>
        /// Reads one IAM ListUsers response and, for each user, its attached policies and its
        /// groups. A user counts as S3-capable when an attached policy, or a policy attached to one
        /// of its groups, grants S3 actions.
        /// </summary>
        public void ListUsers(string AwsAccessKey, string AwsSecretKey, ref GroupUserDetail ObjGroupUserDetail)
        {
            // Get Path where this dll exists and current time stamp
            string currentPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            try
            {
                Chilkat.Global chilkatBundle = new Global();
                bool bSuccess;
                bSuccess = chilkatBundle.UnlockBundle("YOUR_CHILKAT_UNLOCK_CODE");
                // A failed unlock is only logged; the requests below are still tried.
                if (bSuccess != true)
                {
                    WriteErrorLogs(currentPath, "List Users Function Chilkat License Validation Error.");
                    // No need to return as we can still try.
                }

                Chilkat.Rest restIAM = new Rest();
                Chilkat.AuthAws awsAuth = new Chilkat.AuthAws();
                awsAuth.AccessKey = AwsAccessKey;
                awsAuth.SecretKey = AwsSecretKey;
                awsAuth.ServiceName = "iam";
                restIAM.SetAuthAws(awsAuth);

                bool bAutoReconnect = true;
                int port = 443;
                bool ssl = true;
                bSuccess = restIAM.Connect("iam.amazonaws.com", port, ssl, bAutoReconnect);

                if (bSuccess != true)
                {
                    WriteErrorLogs(currentPath, "List Users Function Rest.Connect Call Failed.");
                    return;
                }

                restIAM.AddQueryParam("Action", "ListUsers");
                restIAM.AddQueryParam("PathPrefix", "/");
                restIAM.AddQueryParam("Version", "2010-05-08");

                Chilkat.StringBuilder strOutput = new StringBuilder();
                bSuccess = restIAM.FullRequestNoBodySb("GET", "/", strOutput);
                if (!bSuccess)
                {
                    WriteErrorLogs(currentPath, "List Users Function FullRequestNoBodySb Call Failed.");
                    return;
                }

                int status = restIAM.ResponseStatusCode;

                if (status >= 400)
                {
                    WriteErrorLogs(currentPath, "List Users Function Erroneous Response Code Encountered.");
                    return;
                }

                // Load Xml string response into xmlResponse
                Chilkat.Xml xmlResponse = new Xml();
                xmlResponse.LoadSb(strOutput, true);

                for (int iIndex = 0, iLoop = xmlResponse.NumChildrenHavingTag("ListUsersResult|Users|member"); iIndex < iLoop; iIndex++)
                {
                    UserDetail ObjUserDetail = new UserDetail();

                    xmlResponse.I = iIndex;

                    ObjUserDetail.ClientId = xmlResponse.GetChildContent("ListUsersResult|Users|member[i]|UserId");
                    ObjUserDetail._Path = xmlResponse.GetChildContent("ListUsersResult|Users|member[i]|Path");
                    ObjUserDetail.UserName = xmlResponse.GetChildContent("ListUsersResult|Users|member[i]|UserName");
                    ObjUserDetail.Arn = xmlResponse.GetChildContent("ListUsersResult|Users|member[i]|Arn");
                    // For "arn:aws:iam::123456789012:user/name", splitting on ":iam::" leaves
                    // "123456789012:user/name", and the part before the first ':' is the account
                    // "123456789012".
                    if (ObjUserDetail.Arn.Contains(":iam::"))
                    {
                        string[] splitter = Regex.Split(ObjUserDetail.Arn, ":iam::");
                        ObjUserDetail.UserId = Regex.Split(splitter.Last(), ":").First();
                    }
                    ObjUserDetail.CreateDate = xmlResponse.GetChildContent("ListUsersResult|Users|member[i]|CreateDate");
                    ObjUserDetail.PasswordLastUsed = xmlResponse.GetChildContent("ListUsersResult|Users|member[i]|PasswordLastUsed");

                    // Each user costs many IAM requests. A user with two policies and one group
                    // holding three policies needs 1 + 2×2 for user policies, 1 for groups, and 1
                    // + 3×2 for group policies: 13 calls.
                    ObjUserDetail.lUserPolicyDetail = ListAttachedUserPolicies(AwsAccessKey, AwsSecretKey, ObjUserDetail.UserName);
                    ObjUserDetail.bS3Permission = ObjUserDetail.lUserPolicyDetail.Any(obj => obj.bS3Permission);
                    ObjUserDetail.lGroupDetail = ListGroupsForUser(AwsAccessKey, AwsSecretKey, ObjUserDetail.UserName);
                    if (ObjUserDetail.bS3Permission != true)
                    {
                        // Group policies are checked only when no directly attached policy grants
                        // S3.
                        ObjUserDetail.bS3Permission = ObjUserDetail.lGroupDetail.Any(obj => obj.lGroupPolicyDetail.Any(obj1 => obj1.bS3Permission));
                    }
                    ObjGroupUserDetail.lUserDetail.Add(ObjUserDetail);
                }
            }
            catch (Exception ex)
            {
                WriteErrorLogs(currentPath, "List Users Function Exception Encountered. Error: " + ex.ToString());
            }
        }
        /// <summary>
        /// Lists IAM groups into lGroupDetail, each with its attached policies. A group's flag is
        /// set when any attached policy grants S3; errors are logged and leave the groups found so
        /// far.
        /// </summary>
        public void ListGroups(string AwsAccessKey, string AwsSecretKey, ref GroupUserDetail ObjGroupUserDetail)
        {
            string currentPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            try
            {
                Chilkat.Global chilkatBundle = new Global();
                bool bSuccess;
                bSuccess = chilkatBundle.UnlockBundle("YOUR_CHILKAT_UNLOCK_CODE");
                if (bSuccess != true)
                {
                    WriteErrorLogs(currentPath, "ListGroups Function Chilkat Licensing Validation Failed.");
                    // No need to return as we can still try.
                }

                Chilkat.Rest restIAM = new Rest();
                Chilkat.AuthAws awsAuth = new Chilkat.AuthAws();
                awsAuth.AccessKey = AwsAccessKey;
                awsAuth.SecretKey = AwsSecretKey;
                awsAuth.ServiceName = "iam";
                restIAM.SetAuthAws(awsAuth);

                bool bAutoReconnect = true;
                int port = 443;
                bool ssl = true;
                bSuccess = restIAM.Connect("iam.amazonaws.com", port, ssl, bAutoReconnect);

                if (bSuccess != true)
                {
                    WriteErrorLogs(currentPath, "ListGroups Function Rest.connect Function Call Failed.");
                    return;
                }

                restIAM.AddQueryParam("Action", "ListGroups");
                restIAM.AddQueryParam("PathPrefix", "/");
                restIAM.AddQueryParam("Version", "2010-05-08");

                Chilkat.StringBuilder strOutput = new StringBuilder();
                bSuccess = restIAM.FullRequestNoBodySb("GET", "/", strOutput);
                if (!bSuccess)
                {
                    WriteErrorLogs(currentPath, "ListGroups Function FullRequestNoBodySb Function Call Failed.");
                    return;
                }

                int status = restIAM.ResponseStatusCode;

                if (status >= 400)
                {
                    WriteErrorLogs(currentPath, "ListGroups Function Erroneous Response Code Encountered.");
                    return;
                }

                // Load Xml string response into xmlResponse
                Chilkat.Xml xmlResponse = new Xml();
                xmlResponse.LoadSb(strOutput, true);

                for (int iIndex = 0, iLoop = xmlResponse.NumChildrenHavingTag("ListGroupsResult|Groups|member"); iIndex < iLoop; iIndex++)
                {
                    GroupDetail ObjGroupDetail = new GroupDetail();

                    xmlResponse.I = iIndex;

                    ObjGroupDetail.Path = xmlResponse.GetChildContent("ListGroupsResult|Groups|member[i]|Path");
                    ObjGroupDetail.GroupName = xmlResponse.GetChildContent("ListGroupsResult|Groups|member[i]|GroupName");
                    ObjGroupDetail.Arn = xmlResponse.GetChildContent("ListGroupsResult|Groups|member[i]|Arn");
                    ObjGroupDetail.GroupId = xmlResponse.GetChildContent("ListGroupsResult|Groups|member[i]|GroupId");
                    ObjGroupDetail.CreateDate = xmlResponse.GetChildContent("ListGroupsResult|Groups|member[i]|CreateDate");

                    ObjGroupDetail.lGroupPolicyDetail = ListAttachedGroupPolicies(AwsAccessKey, AwsSecretKey, ObjGroupDetail.GroupName);
                    ObjGroupDetail.bS3Permission = ObjGroupDetail.lGroupPolicyDetail.Any(obj => obj.bS3Permission);

                    ObjGroupUserDetail.lGroupDetail.Add(ObjGroupDetail);
                }
            }
            catch (Exception ex)
            {
                WriteErrorLogs(currentPath, "ListGroups Function Exception Encountered. Error: " + ex.ToString());
            }
        }
        /// <summary>
        /// Returns the managed policies attached to a user, each filled by GetPolicy and then
        /// GetPolicyVersion. Any failure returns the policies gathered so far, possibly none.
        /// </summary>
        public List<PolicyDetail> ListAttachedUserPolicies(string AwsAccessKey, string AwsSecretKey, string UserName)
        {
            List<PolicyDetail> ListUserPolicyDetail = new List<PolicyDetail>();
            try
            {
                Chilkat.Global chilkatBundle = new Global();
                bool bSuccess;
                bSuccess = chilkatBundle.UnlockBundle("YOUR_CHILKAT_UNLOCK_CODE");

                Chilkat.Rest restIAM = new Rest();
                Chilkat.AuthAws awsAuth = new Chilkat.AuthAws();
                awsAuth.AccessKey = AwsAccessKey;
                awsAuth.SecretKey = AwsSecretKey;
                awsAuth.ServiceName = "iam";
                restIAM.SetAuthAws(awsAuth);

                bool bAutoReconnect = true;
                int port = 443;
                bool ssl = true;
                bSuccess = restIAM.Connect("iam.amazonaws.com", port, ssl, bAutoReconnect);

                if (bSuccess != true)
                {
                    return ListUserPolicyDetail;
                }

                restIAM.AddQueryParam("Action", "ListAttachedUserPolicies");
                restIAM.AddQueryParam("UserName", UserName);
                restIAM.AddQueryParam("Version", "2010-05-08");

                Chilkat.StringBuilder strOutput = new StringBuilder();
                bSuccess = restIAM.FullRequestNoBodySb("GET", "/", strOutput);
                if (!bSuccess)
                {
                    return ListUserPolicyDetail;
                }

                int status = restIAM.ResponseStatusCode;

                if (status >= 400)
                {
                    return ListUserPolicyDetail;
                }

                // Load Xml string response into xmlResponse
                Chilkat.Xml xmlResponse = new Xml();
                xmlResponse.LoadSb(strOutput, true);

                for (int iIndex = 0, iLoop = xmlResponse.NumChildrenHavingTag("ListAttachedUserPoliciesResult|AttachedPolicies|member"); iIndex < iLoop; iIndex++)
                {
                    PolicyDetail ObjUserPolicyDetail = new PolicyDetail();

                    xmlResponse.I = iIndex;

                    ObjUserPolicyDetail.PolicyArn = xmlResponse.GetChildContent("ListAttachedUserPoliciesResult|AttachedPolicies|member[i]|PolicyArn");
                    ObjUserPolicyDetail.PolicyName = xmlResponse.GetChildContent("ListAttachedUserPoliciesResult|AttachedPolicies|member[i]|PolicyName");

                    // GetPolicy must run first because it sets DefaultVersionId, which
                    // GetPolicyVersion sends as VersionId.
                    GetPolicy(AwsAccessKey, AwsSecretKey, ObjUserPolicyDetail);

                    GetPolicyVersion(AwsAccessKey, AwsSecretKey, ObjUserPolicyDetail);

                    ListUserPolicyDetail.Add(ObjUserPolicyDetail);

                }
            }
            catch (Exception)
            {

            }
            return ListUserPolicyDetail;
        }
        /// <summary>
        /// Same as the user variant, for a group. Failures return whatever was gathered before
        /// them.
        /// </summary>
        public List<PolicyDetail> ListAttachedGroupPolicies(string AwsAccessKey, string AwsSecretKey, string GroupName)
        {
            List<PolicyDetail> ListGroupPolicyDetail = new List<PolicyDetail>();
            try
            {
                Chilkat.Global chilkatBundle = new Global();
                bool bSuccess;
                bSuccess = chilkatBundle.UnlockBundle("YOUR_CHILKAT_UNLOCK_CODE");

                Chilkat.Rest restIAM = new Rest();
                Chilkat.AuthAws awsAuth = new Chilkat.AuthAws();
                awsAuth.AccessKey = AwsAccessKey;
                awsAuth.SecretKey = AwsSecretKey;
                awsAuth.ServiceName = "iam";
                restIAM.SetAuthAws(awsAuth);

                bool bAutoReconnect = true;
                int port = 443;
                bool ssl = true;
                bSuccess = restIAM.Connect("iam.amazonaws.com", port, ssl, bAutoReconnect);

                if (bSuccess != true)
                {
                    return ListGroupPolicyDetail;
                }

                restIAM.AddQueryParam("Action", "ListAttachedGroupPolicies");
                restIAM.AddQueryParam("GroupName", GroupName);
                restIAM.AddQueryParam("Version", "2010-05-08");

                Chilkat.StringBuilder strOutput = new StringBuilder();
                bSuccess = restIAM.FullRequestNoBodySb("GET", "/", strOutput);
                if (!bSuccess)
                {
                    return ListGroupPolicyDetail;
                }

                int status = restIAM.ResponseStatusCode;

                if (status >= 400)
                {
                    return ListGroupPolicyDetail;
                }

                // Load Xml string response into xmlResponse
                Chilkat.Xml xmlResponse = new Xml();
                xmlResponse.LoadSb(strOutput, true);

                for (int iIndex = 0, iLoop = xmlResponse.NumChildrenHavingTag("ListAttachedGroupPoliciesResult|AttachedPolicies|member"); iIndex < iLoop; iIndex++)
                {
                    PolicyDetail ObjGroupPolicyDetail = new PolicyDetail();
                    xmlResponse.I = iIndex;

                    ObjGroupPolicyDetail.PolicyArn = xmlResponse.GetChildContent("ListAttachedGroupPoliciesResult|AttachedPolicies|member[i]|PolicyArn");
                    ObjGroupPolicyDetail.PolicyName = xmlResponse.GetChildContent("ListAttachedGroupPoliciesResult|AttachedPolicies|member[i]|PolicyName");

                    GetPolicy(AwsAccessKey, AwsSecretKey, ObjGroupPolicyDetail);

                    GetPolicyVersion(AwsAccessKey, AwsSecretKey, ObjGroupPolicyDetail);

                    ListGroupPolicyDetail.Add(ObjGroupPolicyDetail);
                }
            }
            catch (Exception)
            {

            }
            return ListGroupPolicyDetail;
        }
        /// <summary>
        /// Returns the groups of one user with their attached policies. The groups' own
        /// bS3Permission is not set here, so ListUsers checks lGroupPolicyDetail directly.
        /// </summary>
        public List<GroupDetail> ListGroupsForUser(string AwsAccessKey, string AwsSecretKey, string UserName)
        {
            List<GroupDetail> ListGroupDetail = new List<GroupDetail>();
            try
            {
                Chilkat.Global chilkatBundle = new Global();
                bool bSuccess;
                bSuccess = chilkatBundle.UnlockBundle("YOUR_CHILKAT_UNLOCK_CODE");

                Chilkat.Rest restIAM = new Rest();
                Chilkat.AuthAws awsAuth = new Chilkat.AuthAws();
                awsAuth.AccessKey = AwsAccessKey;
                awsAuth.SecretKey = AwsSecretKey;
                awsAuth.ServiceName = "iam";
                restIAM.SetAuthAws(awsAuth);

                bool bAutoReconnect = true;
                int port = 443;
                bool ssl = true;
                bSuccess = restIAM.Connect("iam.amazonaws.com", port, ssl, bAutoReconnect);

                if (bSuccess != true)
                {
                    return ListGroupDetail;
                }

                restIAM.AddQueryParam("Action", "ListGroupsForUser");
                restIAM.AddQueryParam("UserName", UserName);
                restIAM.AddQueryParam("Version", "2010-05-08");

                Chilkat.StringBuilder strOutput = new StringBuilder();
                bSuccess = restIAM.FullRequestNoBodySb("GET", "/", strOutput);
                if (!bSuccess)
                {
                    return ListGroupDetail;
                }

                int status = restIAM.ResponseStatusCode;

                if (status >= 400)
                {
                    return ListGroupDetail;
                }

                // Load Xml string response into xmlResponse
                Chilkat.Xml xmlResponse = new Xml();
                xmlResponse.LoadSb(strOutput, true);

                for (int iIndex = 0, iLoop = xmlResponse.NumChildrenHavingTag("ListGroupsForUserResult|Groups|member"); iIndex < iLoop; iIndex++)
                {
                    GroupDetail ObjGroupDetail = new GroupDetail();

                    xmlResponse.I = iIndex;

                    ObjGroupDetail.Path = xmlResponse.GetChildContent("ListGroupsForUserResult|Groups|member[i]|Path");
                    ObjGroupDetail.GroupName = xmlResponse.GetChildContent("ListGroupsForUserResult|Groups|member[i]|GroupName");
                    ObjGroupDetail.Arn = xmlResponse.GetChildContent("ListGroupsForUserResult|Groups|member[i]|Arn");
                    ObjGroupDetail.GroupId = xmlResponse.GetChildContent("ListGroupsForUserResult|Groups|member[i]|GroupId");
                    ObjGroupDetail.CreateDate = xmlResponse.GetChildContent("ListGroupsForUserResult|Groups|member[i]|CreateDate");

                    // Each group triggers its own policy listing, so the same group is fetched
                    // again for every user who belongs to it.
                    ObjGroupDetail.lGroupPolicyDetail = ListAttachedGroupPolicies(AwsAccessKey, AwsSecretKey, ObjGroupDetail.GroupName);

                    ListGroupDetail.Add(ObjGroupDetail);

                }
            }
            catch (Exception)
            {

            }
            return ListGroupDetail;
        }
        /// <summary>
        /// Overwrites the policy fields from an IAM GetPolicy reply. On a connect failure or an
        /// error status, only the ARN and name given by the caller remain, and DefaultVersionId
        /// stays unset.
        /// </summary>
        public void GetPolicy(string AwsAccessKey, string AwsSecretKey, PolicyDetail ObjPolicyDetail)
        {

            try
            {
                Chilkat.Global chilkatBundle = new Global();
                bool bSuccess;
                bSuccess = chilkatBundle.UnlockBundle("YOUR_CHILKAT_UNLOCK_CODE");

                Chilkat.Rest restIAM = new Rest();
                Chilkat.AuthAws awsAuth = new Chilkat.AuthAws();
                awsAuth.AccessKey = AwsAccessKey;
                awsAuth.SecretKey = AwsSecretKey;
                awsAuth.ServiceName = "iam";
                restIAM.SetAuthAws(awsAuth);

                bool bAutoReconnect = true;
                int port = 443;
                bool ssl = true;
                bSuccess = restIAM.Connect("iam.amazonaws.com", port, ssl, bAutoReconnect);

                if (bSuccess != true)
                {
                    return;
                }

                restIAM.AddQueryParam("Action", "GetPolicy");
                restIAM.AddQueryParam("PolicyArn", ObjPolicyDetail.PolicyArn);
                restIAM.AddQueryParam("PolicyName", ObjPolicyDetail.PolicyName);
                restIAM.AddQueryParam("Version", "2010-05-08");

                Chilkat.StringBuilder strOutput = new StringBuilder();
                bSuccess = restIAM.FullRequestNoBodySb("GET", "/", strOutput);

                int status = restIAM.ResponseStatusCode;

                if (status >= 400)
                {
                    return;
                }

                // Load Xml string response into xmlResponse
                Chilkat.Xml xmlResponse = new Xml();
                xmlResponse.LoadSb(strOutput, true);

                // A reply holds one Policy element, so the loop runs once on success.
                for (int iIndex = 0, iLoop = xmlResponse.NumChildrenHavingTag("GetPolicyResult|Policy"); iIndex < iLoop; iIndex++)
                {
                    xmlResponse.I = iIndex;

                    ObjPolicyDetail.PolicyArn = xmlResponse.GetChildContent("GetPolicyResult|Policy[i]|Arn");
                    ObjPolicyDetail.PolicyName = xmlResponse.GetChildContent("GetPolicyResult|Policy[i]|PolicyName");
                    ObjPolicyDetail._Path = xmlResponse.GetChildContent("GetPolicyResult|Policy[i]|Path");
                    // Convert.ToInt32 of a null string gives 0. A non-numeric value throws and is
                    // swallowed, leaving later fields unset.
                    ObjPolicyDetail.AttachmentCount = Convert.ToInt32(xmlResponse.GetChildContent("GetPolicyResult|Policy[i]|AttachmentCount"));
                    ObjPolicyDetail.CreateDate = xmlResponse.GetChildContent("GetPolicyResult|Policy[i]|CreateDate");
                    ObjPolicyDetail.DefaultVersionId = xmlResponse.GetChildContent("GetPolicyResult|Policy[i]|DefaultVersionId");
                    ObjPolicyDetail.IsAttachable = xmlResponse.GetChildContent("GetPolicyResult|Policy[i]|IsAttachable");
                    ObjPolicyDetail.PolicyId = xmlResponse.GetChildContent("GetPolicyResult|Policy[i]|PolicyId");
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Fetches the default version document of a policy and records its actions. The policy
        /// counts as S3-capable if any action starts with "s3:" or is "*".
        /// </summary>
        public void GetPolicyVersion(string AwsAccessKey, string AwsSecretKey, PolicyDetail ObjPolicyDetail)
        {
            try
            {
                Chilkat.Global chilkatBundle = new Global();
                bool bSuccess;
                bSuccess = chilkatBundle.UnlockBundle("YOUR_CHILKAT_UNLOCK_CODE");

                Chilkat.Rest restIAM = new Rest();
                Chilkat.AuthAws awsAuth = new Chilkat.AuthAws();
                awsAuth.AccessKey = AwsAccessKey;
                awsAuth.SecretKey = AwsSecretKey;
                awsAuth.ServiceName = "iam";
                restIAM.SetAuthAws(awsAuth);

                bool bAutoReconnect = true;
                int port = 443;
                bool ssl = true;
                bSuccess = restIAM.Connect("iam.amazonaws.com", port, ssl, bAutoReconnect);

                if (bSuccess != true)
                {
                    return;
                }

                restIAM.AddQueryParam("Action", "GetPolicyVersion");
                restIAM.AddQueryParam("PolicyArn", ObjPolicyDetail.PolicyArn);
                restIAM.AddQueryParam("VersionId", ObjPolicyDetail.DefaultVersionId);
                restIAM.AddQueryParam("Version", "2010-05-08");

                Chilkat.StringBuilder strOutput = new StringBuilder();
                bSuccess = restIAM.FullRequestNoBodySb("GET", "/", strOutput);
                if (!bSuccess)
                {
                    return;
                }

                int status = restIAM.ResponseStatusCode;

                if (status >= 400)
                {
                    return;
                }

                // The policy document is the text between the Document tags. IAM returns it
                // percent-encoded, so it is decoded before it is parsed as JSON.
                string strDocument = strOutput.GetBetween("<Document>", "</Document>");
                strDocument = Uri.UnescapeDataString(strDocument);
                ObjPolicyDetail.Document = strDocument;
                List<string> permissionList = new List<string>();

                // Without a target type JsonConvert gives a JObject; iterating it yields one
                // JProperty per top-level key, such as Version and Statement.
                dynamic objPolicyDocument = JsonConvert.DeserializeObject(strDocument);
                bool bS3Permission = false;
                foreach (dynamic node in objPolicyDocument)
                {
                    if (node.Name == "Statement")
                    {
                        // Iterating the Statement property yields its one value, which is either
                        // an array of statements or a single statement object.
                        foreach (dynamic statements in node)
                        {
                            // Iterating a JArray of statements yields each statement object. A
                            // single Statement object is read as a list of one.
                            foreach (var statement in (statements is JObject ? new JArray(statements) : statements))
                            {
                                // A statement with NotAction instead of Action adds no action.
                                if (statement["Action"] == null)
                                {
                                    continue;
                                }
                                // Action may be a list or a single string. Both forms add to
                                // permissionList.
                                if (statement["Action"].Type == JTokenType.Array)
                                {
                                    int count = 0;
                                    while (count < statement["Action"].Count)
                                    {
                                        string strAction = statement["Action"][count];
                                        permissionList.Add(strAction);
                                        count++;
                                    }
                                }
                                else if (statement["Action"].Type == JTokenType.String)
                                {
                                    // Only the string form sets bS3Permission directly; the array
                                    // form relies on the prefix check after the loops.
                                    permissionList.Add(statement["Action"].Value);
                                    if (statement["Action"].Value == "*" || statement["Action"].Value == "s3:*")
                                    {
                                        bS3Permission = true;
                                    }                                        
                                }
                            }

                        }
                    }
                }

                ObjPolicyDetail.iPermissionList = permissionList;
                // Any action with the "s3:" prefix, such as "s3:GetObject", or the "*" wildcard in
                // either form marks the policy as S3-capable. The flag from above can only turn
                // the result on, never off.
                ObjPolicyDetail.bS3Permission = ObjPolicyDetail.iPermissionList.Any(obj => obj.StartsWith("s3:") || obj == "*");
                if (bS3Permission)
                {
                    ObjPolicyDetail.bS3Permission = true;
                }

            }
            catch (Exception)
            { }
        }
        #region  Extra Functions
        /// <summary>
        /// This function fetches unique list of ACCount ID   
        /// </summary>
        /// <param name="ErrorFilePath"></param>
        /// <param name="AwsAccessKey"></param>
        /// <param name="AwsSecretKey"></param>
        /// <returns></returns>
        private List<string> GetAccountsIDList(string ErrorFilePath, string AwsAccessKey, string AwsSecretKey)
        {
            // Collects distinct account IDs from the user ARNs in one ListUsers response. An
            // account with no IAM users yields an empty list.
            List<string> ListReturn = new List<string>();
            try
            {
                // Initial Licensing Check                       
                Chilkat.Global chilkatBundle = new Global();
                bool bSuccess;
                bSuccess = chilkatBundle.UnlockBundle("YOUR_CHILKAT_UNLOCK_CODE");
                if (bSuccess != true)
                {
                    WriteErrorLogs(ErrorFilePath, "GetAccountsIDList fn. :- Chilkat Licensing Error. ");
                    return ListReturn;
                }

                Chilkat.Rest restIAM = new Rest();
                Chilkat.AuthAws awsAuth = new Chilkat.AuthAws();
                awsAuth.AccessKey = AwsAccessKey;
                awsAuth.SecretKey = AwsSecretKey;
                awsAuth.ServiceName = "iam";
                restIAM.SetAuthAws(awsAuth);

                bool bAutoReconnect = true;
                int port = 443;
                bool ssl = true;
                bSuccess = restIAM.Connect("iam.amazonaws.com", port, ssl, bAutoReconnect);
                if (bSuccess != true)
                {
                    WriteErrorLogs(ErrorFilePath, "GetAccountsIDList fn. :- Error in rest.connect() Call. ");
                    return ListReturn;
                }

                restIAM.AddQueryParam("Action", "ListUsers");
                restIAM.AddQueryParam("PathPrefix", "/");
                restIAM.AddQueryParam("Version", "2010-05-08");
                Chilkat.StringBuilder strOutput = new StringBuilder();
                bSuccess = restIAM.FullRequestNoBodySb("GET", "/", strOutput);
                if (!bSuccess)
                {
                    WriteErrorLogs(ErrorFilePath, "GetAccountsIDList fn. :- Error in FullRequestNoBodySb() Call. ");
                    return ListReturn;
                }

                int status = restIAM.ResponseStatusCode;

                if (status >= 400)
                {
                    WriteErrorLogs(ErrorFilePath, "GetAccountsIDList fn. :- Erroneous REST response code encountered. ");
                    return ListReturn;
                }
                // Load Xml string response into xmlResponse
                Chilkat.Xml xmlResponse = new Xml();
                xmlResponse.LoadSb(strOutput, true);

                // Each user ARN adds its account ID at most once; ARNs without ":iam::" are passed
                // over.
                for (int iIndex = 0, iLoop = xmlResponse.NumChildrenHavingTag("ListUsersResult|Users|member"); iIndex < iLoop; iIndex++)
                {
                    string strArn = xmlResponse.GetChildContent("ListUsersResult|Users|member[i]|Arn");
                    if (strArn.Contains(":iam::"))
                    {
                        string[] splitter = Regex.Split(strArn, ":iam::");
                        string strAccountID = Regex.Split(splitter.Last(), ":").First();
                        if (!ListReturn.Contains(strAccountID))
                        {
                            ListReturn.Add(strAccountID);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                WriteErrorLogs(ErrorFilePath, "GetAccountsIDList fn. :- Exception caught: " + ex.ToString());
            }

            return ListReturn;

        }
        #endregion

        /// <summary>
        /// This function will gather list of trails on number of bucket specific details will be returned in a class of type 
        /// CloudTrailDetail. Will log errors in ErrorFilePath
        /// </summary>
        /// <param name="ErrorFilePath">File Path where error shall be logged in</param>
        /// <param name="AwsAccessKey"> AWS Access Key </param>
        /// <param name="AwsSecretKey"> AWS Secret Key </param>
        /// <returns></returns>
        public List<DescribeTrails> GetTrailList(string ErrorFilePath, string AwsAccessKey, string AwsSecretKey)
        {
            List<DescribeTrails> ListDescribeTrails = new List<DescribeTrails>();
            try
            {
                // List of Regions for necessecity of call for DesrcribeTrails
                List<string> ListAwsZones = new List<string>();

                // A fixed list of sixteen regions. Trails that exist only in other regions are not
                // found.
                ListAwsZones.Add("us-east-1");
                ListAwsZones.Add("us-east-2");
                ListAwsZones.Add("us-west-1");
                ListAwsZones.Add("us-west-2");
                ListAwsZones.Add("ca-central-1");
                ListAwsZones.Add("eu-central-1");
                ListAwsZones.Add("eu-west-1");
                ListAwsZones.Add("eu-west-2");
                ListAwsZones.Add("eu-west-3");
                ListAwsZones.Add("ap-northeast-1");
                ListAwsZones.Add("ap-northeast-2");
                ListAwsZones.Add("ap-northeast-3");
                ListAwsZones.Add("ap-southeast-1");
                ListAwsZones.Add("ap-southeast-2");
                ListAwsZones.Add("ap-south-1");
                ListAwsZones.Add("sa-east-1");
                

                // Initial Licensing Check                       
                Chilkat.Global chilkatBundle = new Global();
                bool bSuccess;
                bSuccess = chilkatBundle.UnlockBundle("YOUR_CHILKAT_UNLOCK_CODE");
                if (bSuccess != true)
                {
                    WriteErrorLogs(ErrorFilePath, "GetTrailList fn. :- Chilkat Licensing Error.");
                    return ListDescribeTrails;
                }

                // GetAccountID
                List<string> ListAccountID = GetAccountsIDList(ErrorFilePath, AwsAccessKey, AwsSecretKey);                
                // A count other than one is only logged. LogPrefix and AccountID then stay unset
                // on every trail, and GetListBucket copies those unset values.
                if (ListAccountID.Count != 1)
                {
                    WriteErrorLogs(ErrorFilePath, "GetTrailList fn. :- Account ID Count fetched now equal to 1. This may cause issue in getting Trail Log prefix");
                }

                // Loop through every AWS Regions and then collect information for each 
                // trail with the region.

                // Vary by Region (strEndpoint)
                string strEndpoint;
                // Vary by Service (cloudtrail)
                string serviceName;
                Chilkat.Rest restCloudTrail;
                Chilkat.AuthAws awsAuth;
                int port;
                // Each region gets a new Rest object signed for that region, since CloudTrail
                // endpoints are regional.
                foreach (string strRegion in ListAwsZones)
                {
                    restCloudTrail = new Rest();

                    serviceName = "cloudtrail";
                    // The regional CloudTrail host, for example
                    // "cloudtrail.eu-west-1.amazonaws.com".
                    strEndpoint = "cloudtrail" + "." + strRegion + ".amazonaws.com";
                    awsAuth = new Chilkat.AuthAws();
                    awsAuth.AccessKey = AwsAccessKey;
                    awsAuth.SecretKey = AwsSecretKey;
                    awsAuth.ServiceName = serviceName;
                    awsAuth.Region = strRegion;
                    restCloudTrail.SetAuthAws(awsAuth);


                    bool bAutoReconnect = true;
                    port = 443;
                    bool ssl = true;
                    // A region that fails is logged and skipped; the later regions are still asked.
                    bSuccess = restCloudTrail.Connect(strEndpoint, port, ssl, bAutoReconnect);
                    if (bSuccess != true)
                    {
                        WriteErrorLogs(ErrorFilePath, "GetTrailList fn. :- Error in rest.connect() Call for Region: " + strRegion);
                        continue;
                    }

                    restCloudTrail.AddQueryParam("Action", "DescribeTrails");
                    StringBuilder strOutput = new StringBuilder();
                    bSuccess = restCloudTrail.FullRequestNoBodySb("GET", "/", strOutput);
                    if (!bSuccess)
                    {
                        WriteErrorLogs(ErrorFilePath, "GetTrailList fn. :- Error in FullRequestNoBodySb() Call for Region: " + strRegion);
                        continue;
                    }

                    int status = restCloudTrail.ResponseStatusCode;

                    if (status >= 400)
                    {
                        WriteErrorLogs(ErrorFilePath, "GetTrailList fn. :- Erroneous REST response code encountered for Region: " + strRegion);
                        continue;
                    }

                    // Load Xml string response into xmlResponse
                    Chilkat.Xml xmlResponse = new Xml();
                    xmlResponse.LoadSb(strOutput, true);

                    for (int iIndex = 0, iLoop = xmlResponse.NumChildrenHavingTag("DescribeTrailsResult|trailList|member"); iIndex < iLoop; iIndex++)
                    {
                        DescribeTrails ObjDescribeTrails = new DescribeTrails();
                        xmlResponse.I = iIndex;
                        ObjDescribeTrails.HasCustomEventSelectors = xmlResponse.GetChildContent("DescribeTrailsResult|trailList|member[i]|HasCustomEventSelectors");
                        ObjDescribeTrails.LogFileValidationEnabled = xmlResponse.GetChildContent("DescribeTrailsResult|trailList|member[i]|LogFileValidationEnabled");
                        ObjDescribeTrails.IncludeGlobalServiceEvents = xmlResponse.GetChildContent("DescribeTrailsResult|trailList|member[i]|IncludeGlobalServiceEvents");
                        ObjDescribeTrails.IsMultiRegionTrail = xmlResponse.GetChildContent("DescribeTrailsResult|trailList|member[i]|IsMultiRegionTrail");
                        ObjDescribeTrails.S3BucketName = xmlResponse.GetChildContent("DescribeTrailsResult|trailList|member[i]|S3BucketName");
                        ObjDescribeTrails.HomeRegion = xmlResponse.GetChildContent("DescribeTrailsResult|trailList|member[i]|HomeRegion");
                        ObjDescribeTrails.Name = xmlResponse.GetChildContent("DescribeTrailsResult|trailList|member[i]|Name");
                        ObjDescribeTrails.TrailARN = xmlResponse.GetChildContent("DescribeTrailsResult|trailList|member[i]|TrailARN");
                        ObjDescribeTrails.S3KeyPrefix = xmlResponse.GetChildContent("DescribeTrailsResult|trailList|member[i]|S3KeyPrefix");
                        if (ListAccountID.Count == 1)
                        {
                            // Prefix "logs" and account "123456789012" give
                            // "logs/AWSLogs/123456789012/". An empty or null S3KeyPrefix gives
                            // "/AWSLogs/123456789012/", and the trim below removes the leading
                            // slash.
                            ObjDescribeTrails.LogPrefix = ObjDescribeTrails.S3KeyPrefix + "/AWSLogs/" + ListAccountID[0] + "/";
                            ObjDescribeTrails.AccountID = ListAccountID[0];                            
                            if(ObjDescribeTrails.LogPrefix.StartsWith("/"))
                            {
                                ObjDescribeTrails.LogPrefix= ObjDescribeTrails.LogPrefix.TrimStart('/');
                            } 
                        }
                        // Only the first trail seen per bucket is kept, in region order. A
                        // multi-region trail listed by several regions is therefore added once.
                        if (!ListDescribeTrails.Any(obj=>obj.S3BucketName==ObjDescribeTrails.S3BucketName))
                        {
                            ListDescribeTrails.Add(ObjDescribeTrails);
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                WriteErrorLogs(ErrorFilePath, "GetTrailList fn. :- Exception caught: " + ex.ToString());
            }

            return ListDescribeTrails;
        }


        #region Audit Functions
        /// <summary>
        /// CheckTimeIntervalInMin will check if the given TimeInMinute variable value has been exceeded or not.
        /// It will then return true/false value.
        /// Note: - dLastCheckTime stores the last DateTime this interval's check fired; each interval passes its own.
        /// </summary>
        /// <param name="iTimeIntervalInMin"> Time Interval in Minute after which next check shall be made for updated Buckets.</param>
        /// <returns></returns>
        private bool CheckTimeIntervalInMin(int iTimeIntervalInMin, ref DateTime dLastCheckTime, string ErrorFilePath)
        {
            bool bReturnValue = false;

            try
            {

                // The test is strictly greater: with 360, a check 360.5 minutes after the last
                // firing returns true and resets the clock to now. Checks run once per pass, so
                // firing can lag by up to a sleep and a pass.
                if ((DateTime.Now - dLastCheckTime).TotalMinutes > iTimeIntervalInMin)
                {
                    bReturnValue = true;
                    dLastCheckTime = DateTime.Now;
                }
            }
            catch (Exception ex)
            {
                WriteErrorLogs(ErrorFilePath, "CheckTimeIntervalInMin fn. :- Exception caught: " + ex.ToString());
            }

            return bReturnValue;

        }



        /// <summary>
        ///    Will Update already existing Cloud Bucket List with any changes in create date(rare) available in the new
        ///    list and addition of bucket  for rare scenario of addition of new buckets.
        /// </summary>
        /// <param name="OldCloudBucketDetail"> Contains list of buckets </param>
        /// <param name="NewCloudBucketDetail"> Contains list of fetched bucket </param>
        /// <param name="ErrorFilePath"> File Path where the error Log will be saved. </param>
        private void UpdateBucketList(ref List<CloudBucketDetail> OldCloudBucketDetail, List<CloudBucketDetail> NewCloudBucketDetail, string ErrorFilePath)
        {
            // A new list is built from the refreshed buckets; at the end it replaces the caller's
            // list through ref.
            List<CloudBucketDetail> ListCloudBucketDetail = new List<CloudBucketDetail>();
            try
            {
                for (int i = 0; i < NewCloudBucketDetail.Count(); i++)
                {
                    bool bFound = false;
                    for (int j = 0; j < OldCloudBucketDetail.Count(); j++)
                    {
                        // A bucket with the same name, creation date, trail flag and log prefix
                        // keeps its old object, whose ZoneDetailList holds each zone's Prefix,
                        // StartAfter and LastModified.
                        if (OldCloudBucketDetail[j].BucketName == NewCloudBucketDetail[i].BucketName
                            && OldCloudBucketDetail[j].CreateDate == NewCloudBucketDetail[i].CreateDate
                            && OldCloudBucketDetail[j].bIsCloudTrail == NewCloudBucketDetail[i].bIsCloudTrail
                            && OldCloudBucketDetail[j].LogFilePrefix == NewCloudBucketDetail[i].LogFilePrefix)
                        {
                            ListCloudBucketDetail.Add(OldCloudBucketDetail[j]);
                            bFound = true;
                            break;
                        }
                        else if (OldCloudBucketDetail[j].BucketName == NewCloudBucketDetail[i].BucketName
                            && OldCloudBucketDetail[j].CreateDate == NewCloudBucketDetail[i].CreateDate
                            && OldCloudBucketDetail[j].bIsCloudTrail != NewCloudBucketDetail[i].bIsCloudTrail)
                        {
                            // A changed trail flag takes the new object, and its zones start from
                            // the refresh's start mark.
                            ListCloudBucketDetail.Add(NewCloudBucketDetail[i]);
                            bFound = true;
                            break;
                        }
                        else if (OldCloudBucketDetail[j].BucketName == NewCloudBucketDetail[i].BucketName
                            && OldCloudBucketDetail[j].CreateDate == NewCloudBucketDetail[i].CreateDate
                            && OldCloudBucketDetail[j].LogFilePrefix != NewCloudBucketDetail[i].LogFilePrefix)
                        {
                            // A changed log prefix takes the new object only while it is still a
                            // trail bucket; otherwise the bucket falls through to the new-bucket
                            // path below.
                            if (NewCloudBucketDetail[i].bIsCloudTrail)
                            {
                                ListCloudBucketDetail.Add(NewCloudBucketDetail[i]);
                                bFound = true;
                                break;
                            }
                        }
                    }

                    

                    // Unmatched buckets get Date and LastModified from their creation date on the
                    // bucket object. Their zones were already built by GetListBucket and keep the
                    // marks given there.
                    if (!bFound)
                    {

                        // i.e. the value in new bucket was not found in old bucket.
                        string[] CreateDate = NewCloudBucketDetail[i].CreateDate.Split('T');
                        string Date = "/" + CreateDate.First().Replace('-', '/') + "/";
                        NewCloudBucketDetail[i].Date = Date;
                        NewCloudBucketDetail[i].LastModified = NewCloudBucketDetail[i].CreateDate;
                        ListCloudBucketDetail.Add(NewCloudBucketDetail[i]);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteErrorLogs(ErrorFilePath, "UpdateBucketList fn. :- Exception caught: " + ex.ToString());
            }

            // Buckets that the new list lacks, as after a refresh that failed in part, keep their place and progress.
            ListCloudBucketDetail.AddRange(OldCloudBucketDetail.Where(obj => !ListCloudBucketDetail.Any(obj1 => obj1.BucketName == obj.BucketName)).ToList());
            // Old and kept objects are the same instances, so zone progress continues after the
            // caller's variable is swapped.
            OldCloudBucketDetail = ListCloudBucketDetail;




        }

        /// <summary>
        /// This function will fetch list of buckets along with specific information about the bucket
        /// including Policy, Region and Prefix information of Buckets which are cloudTrail enabled
        /// </summary>
        /// <param name="ObjListCloudBucketDetail"> List of Buckets with cloudTrail Encabled</param>
        /// <param name="AwsAccessKey"> AWS Access Key </param>
        /// <param name="AwsSecretKey"> AWS Secret Key </param>
        /// <param name="JSONFilePath"> Folder Path of JSON File </param>
        /// <param name="StartDateTime"> Start Date Time </param>
        /// <param name="ErrorFilePath"> Error JSON File Path</param>
        /// <returns></returns>
        public bool GetListBucket(List<CloudBucketDetail> ObjListCloudBucketDetail, string AwsAccessKey, string AwsSecretKey, string JSONFilePath, string StartDateTime, string ErrorFilePath)
        {
            try
            {
                // Trails are looked up before the bucket list, because they decide which buckets
                // are kept and which log prefix each one gets.
                List<DescribeTrails> ListCloudTrailDetail = GetTrailList(ErrorFilePath, AwsAccessKey, AwsSecretKey);
                // With no trails found, each bucket's policy is scanned for the CloudTrail write
                // statement instead.
                if (ListCloudTrailDetail.Count == 0)
                {
                    WriteErrorLogs(ErrorFilePath, "GetListBucket fn. Warning:-  Trail list found as null.");
                }

                // Initial Licensing Check
                Chilkat.Global chilkatBundle = new Global();
                bool bSuccess;
                bSuccess = chilkatBundle.UnlockBundle("YOUR_CHILKAT_UNLOCK_CODE");
                if (bSuccess != true)
                {
                    WriteErrorLogs(ErrorFilePath, "GetListBucket fn. :-  Chilkat Licensing Error.");
                    return false;
                }

                // Instantiate Rest object to Connnect to S3.
                // Applicable for Request 'ListBucket'
                Chilkat.Rest restS3 = new Rest();

                // The AWS credentials (i.e. Access Key ID and Secret Key) can be set in the REST object.
                // This is done via the AuthAws object.
                Chilkat.AuthAws awsAuth = new Chilkat.AuthAws();
                awsAuth.AccessKey = AwsAccessKey;
                awsAuth.SecretKey = AwsSecretKey;
                awsAuth.ServiceName = "s3";
                restS3.SetAuthAws(awsAuth);

                bool bAutoReconnect = true;
                int port = 443;
                bool ssl = true;
                bSuccess = restS3.Connect("s3.amazonaws.com", port, ssl, bAutoReconnect);

                if (bSuccess != true)
                {
                    WriteErrorLogs(ErrorFilePath, "GetListBucket fn. :-  Failure encountered in rest.connect() Call.");
                    return false;
                }

                // List all Buckets for a particular account
                Chilkat.StringBuilder strOutput = new StringBuilder();
                bSuccess = restS3.FullRequestNoBodySb("GET", "/", strOutput);

                if (!bSuccess)
                {
                    WriteErrorLogs(ErrorFilePath, "GetListBucket fn. :-  Failure encountered in rest.FullRequestNoBodySb() Call.");
                    return false;
                }

                int iResponseStatusCode = restS3.ResponseStatusCode;
                if (iResponseStatusCode >= 400)
                {
                    WriteErrorLogs(ErrorFilePath, "GetListBucket fn. :-  Erroneous Response status Code encountered.");
                    return false;
                }

                // Load Output Xml of ListBucket Call
                Chilkat.Xml xmlResponse = new Chilkat.Xml();
                xmlResponse.LoadSb(strOutput, true);
                // StartDateTime "yyyy-MM-ddTHH:mm:ssZ" becomes the day folder "/yyyy/MM/dd/" that
                // GetCloudTrailDetail appends to every zone prefix.
                string[] CreateDate = StartDateTime.Split('T');
                string Date = "/" + CreateDate.First().Replace('-', '/') + "/";

                for (int iIndex = 0, iLoopCount = xmlResponse.NumChildrenHavingTag("Buckets|Bucket"); iIndex < iLoopCount; iIndex++)
                {
                    xmlResponse.I = iIndex;

                    if (ListCloudTrailDetail.Count != 0)
                    {
                        // A bucket is kept only when some trail writes to it by name. When several
                        // do, the first one found supplies AccountID and LogPrefix.
                        List<DescribeTrails> ListBucketTrails = ListCloudTrailDetail.FindAll(obj => obj.S3BucketName == xmlResponse.GetChildContent("Buckets|Bucket[i]|Name"));

                        if (ListBucketTrails.Count() != 0)
                        {
                            CloudBucketDetail ObjCloudBucketDetail = new CloudBucketDetail();

                            ObjCloudBucketDetail.AwsAccessKey = AwsAccessKey;
                            ObjCloudBucketDetail.AwsSecretKey = AwsSecretKey;
                            ObjCloudBucketDetail.JSONFilePath = JSONFilePath;
                            ObjCloudBucketDetail.LastModified = StartDateTime;
                            ObjCloudBucketDetail.Date = Date;
                            ObjCloudBucketDetail.BucketName = xmlResponse.GetChildContent("Buckets|Bucket[i]|Name");
                            ObjCloudBucketDetail.CreateDate = xmlResponse.GetChildContent("Buckets|Bucket[i]|CreationDate");
                            GetBucketLocation(ObjCloudBucketDetail, ErrorFilePath);
                            // Both prefixes start equal. LogFilePrefixWithoutDate is later used to
                            // rebuild a zone's Prefix when it moves to the next day folder.
                            ObjCloudBucketDetail.AccountID = ListBucketTrails[0].AccountID;
                            ObjCloudBucketDetail.LogFilePrefix = ListBucketTrails[0].LogPrefix;
                            ObjCloudBucketDetail.LogFilePrefixWithoutDate = ListBucketTrails[0].LogPrefix;
                            ObjCloudBucketDetail.bIsCloudTrail = true;
                            
                            // The flag was just set, so each matched bucket gets its sixteen zone
                            // entries and is added.
                            if (ObjCloudBucketDetail.bIsCloudTrail)
                            {
                                GetCloudTrailDetail(ObjCloudBucketDetail, ErrorFilePath);
                                ObjListCloudBucketDetail.Add(ObjCloudBucketDetail);
                            }
                        }
                    }
                    else
                    {
                        // The fallback path adds a bucket only when GetBucketPolicy finds the
                        // CloudTrail service principal in its policy.
                        CloudBucketDetail ObjCloudBucketDetail = new CloudBucketDetail();
                        ObjCloudBucketDetail.AwsAccessKey = AwsAccessKey;
                        ObjCloudBucketDetail.AwsSecretKey = AwsSecretKey;
                        ObjCloudBucketDetail.JSONFilePath = JSONFilePath;
                        ObjCloudBucketDetail.LastModified = StartDateTime;
                        ObjCloudBucketDetail.Date = Date;
                        ObjCloudBucketDetail.BucketName = xmlResponse.GetChildContent("Buckets|Bucket[i]|Name");
                        ObjCloudBucketDetail.CreateDate = xmlResponse.GetChildContent("Buckets|Bucket[i]|CreationDate");
                        GetBucketLocation(ObjCloudBucketDetail, ErrorFilePath);

                        //Get Bucket Policy GetBucketPolicy to detemine whether cloudtrail is enabled or not
                        GetBucketPolicy(ObjCloudBucketDetail, ErrorFilePath);

                        // Only buckets that GetBucketPolicy marked as trail buckets get zones and
                        // are added.
                        if (ObjCloudBucketDetail.bIsCloudTrail)
                        {
                            GetCloudTrailDetail(ObjCloudBucketDetail, ErrorFilePath);
                            ObjListCloudBucketDetail.Add(ObjCloudBucketDetail);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteErrorLogs(ErrorFilePath, "GetListBucket fn. :- Exception caught: " + ex.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Will fetch region of a bucket. Where ever there is Prefix the region is assume to be 'us-east-1'. 
        /// </summary>
        /// <param name="ObjCloudBucketDetail"> </param>
        public void GetBucketLocation(CloudBucketDetail ObjCloudBucketDetail, string ErrorFilePath)
        {
            try
            {
                // us-east-1 is the default and stays in place on any failure below.
                ObjCloudBucketDetail.Region = "us-east-1";

                // Initial Licensing Check
                Chilkat.Global chilkatBundle = new Global();
                bool bSuccess;
                bSuccess = chilkatBundle.UnlockBundle("YOUR_CHILKAT_UNLOCK_CODE");
                if (bSuccess != true)
                {
                    WriteErrorLogs(ErrorFilePath, "GetBucketLocation fn. :-  Chilket Licensing Error encountered.");
                    return;
                }

                Chilkat.Rest s3 = new Rest();
                Chilkat.AuthAws awsAuth = new Chilkat.AuthAws();
                awsAuth.AccessKey = ObjCloudBucketDetail.AwsAccessKey;
                awsAuth.SecretKey = ObjCloudBucketDetail.AwsSecretKey;
                awsAuth.ServiceName = "s3";
                s3.SetAuthAws(awsAuth);

                bool bAutoReconnect = true;
                int port = 443;
                bool ssl = true;
                // The request goes to the bucket's virtual-hosted name on the global S3 host.
                bSuccess = s3.Connect(ObjCloudBucketDetail.BucketName + ".s3.amazonaws.com", port, ssl, bAutoReconnect);

                if (bSuccess != true)
                {
                    WriteErrorLogs(ErrorFilePath, "GetBucketLocation fn. :-  Failure encountered in rest.Connect() Call.");
                    return;
                }

                Chilkat.StringBuilder strOutput = new StringBuilder();
                // GET /?location returns the bucket's LocationConstraint.
                bSuccess = s3.FullRequestNoBodySb("GET", "/?location", strOutput);
                if (!bSuccess)
                {
                    WriteErrorLogs(ErrorFilePath, "GetBucketLocation fn. :-  Failure encountered in rest.FullRequestNoBodySb() Call.");
                    return;
                }

                int status = s3.ResponseStatusCode;

                // On an error reply, the region is read from the Region element of the Error, which
                // the redirect error that names the bucket's actual region carries. Other errors
                // leave the default.
                if (status >= 400)
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(strOutput.ToString());
                    XmlNodeList element = xmlDoc.GetElementsByTagName("Region");
                    if (element.Count > 0)
                    {
                        ObjCloudBucketDetail.Region = element[0].InnerText.Trim();
                    }
                }
                else if (status == 200)
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(strOutput.ToString());

                    XmlNodeList element = xmlDoc.GetElementsByTagName("LocationConstraint");
                    // S3 returns an empty LocationConstraint for us-east-1; the empty text is
                    // replaced with awsAuth.Region before it is stored.
                    if (element.Count == 1)
                    {
                        if (element[0].InnerText == "")
                        {
                            element[0].InnerText = awsAuth.Region;
                        }
                        ObjCloudBucketDetail.Region = element[0].InnerText;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteErrorLogs(ErrorFilePath, "GetBucketLocation fn. :- Exception caught: " + ex.ToString());
            }
        }

        /// <summary>
        /// GetBucketPolicy fn. will return true or false and needs object of type cloudBucketDetail and ErrorLog file path which is folder in which
        /// JSON Files gets stored.
        /// </summary>
        /// <param name="ObjCloudBucketDetail"></param>
        /// <param name="ErrorFilePath"></param>
        /// <returns></returns>
        public bool GetBucketPolicy(CloudBucketDetail ObjCloudBucketDetail, string ErrorFilePath)
        {
            bool bReturnValue = false;
            try
            {
                // Initial Licensing Check
                Chilkat.Global chilkatBundle = new Global();
                bool bSuccess;
                bSuccess = chilkatBundle.UnlockBundle("YOUR_CHILKAT_UNLOCK_CODE");
                if (bSuccess != true)
                {
                    WriteErrorLogs(ErrorFilePath, "GetBucketPolicy fn. :-  Chilket Licensing Error encountered.");
                    return bReturnValue;
                }

                // Get Policy information for the corresponding Bucket.
                Chilkat.Rest s3 = new Rest();
                bool bAutoReconnect = true;
                int port = 443;
                bool ssl = true;
                // Uses the "s3-" + Region host, including for us-east-1, and then sets Host to the
                // bucket's own name before the request.
                s3.Connect("s3-" + ObjCloudBucketDetail.Region + ".amazonaws.com", port, ssl, bAutoReconnect);

                Chilkat.AuthAws awsAuth = new Chilkat.AuthAws();
                awsAuth.AccessKey = ObjCloudBucketDetail.AwsAccessKey;
                awsAuth.SecretKey = ObjCloudBucketDetail.AwsSecretKey;
                awsAuth.ServiceName = "s3";
                awsAuth.Region = ObjCloudBucketDetail.Region;
                s3.SetAuthAws(awsAuth);

                // The virtual-hosted bucket name routes GET /?policy to this bucket.
                s3.Host = ObjCloudBucketDetail.BucketName + ".s3.amazonaws.com";

                // A bucket without a policy returns an error body, which is kept in Policy but
                // does not contain the text checked below.
                ObjCloudBucketDetail.Policy = s3.FullRequestNoBody("GET", "/?policy");
                if (!s3.LastMethodSuccess)
                {
                    WriteErrorLogs(ErrorFilePath, "GetBucketPolicy fn. :-  Rest Last Function Call failure encountered.");
                    return bReturnValue;
                }

                // Search in the strOutput for "cloudtrail.amazonaws.com"
                // If the string is present then
                // cloudTrailAccessible = true;

                if (ObjCloudBucketDetail.Policy.Contains("Principal\":{\"Service\":\"cloudtrail.amazonaws.com"))
                {
                    // Parsing happens only when the policy text contains the CloudTrail service
                    // principal in compact JSON form, with no spaces between tokens.
                    dynamic objPolicyDocument = JsonConvert.DeserializeObject(ObjCloudBucketDetail.Policy);

                    foreach (dynamic node in objPolicyDocument)
                    {
                        if (node.Name == "Statement")
                        {
                            foreach (dynamic statements in node)
                            {
                                foreach (var statement in statements)
                                {
                                    string strSid = statement["Sid"];
                                    // Only a statement whose Action is exactly "s3:PutObject" and
                                    // whose Sid starts with "AWSCloudTrailWrite" supplies the log
                                    // prefix.
                                    if (statement["Action"] == "s3:PutObject" && strSid.StartsWith("AWSCloudTrailWrite"))
                                    {

                                        string Prefix = statement["Resource"];
                                        Prefix = Prefix.Split(new string[] { ":::" }, StringSplitOptions.None).Last();
                                        Prefix = Prefix.TrimEnd('*');
                                        Prefix = Prefix.TrimStart(ObjCloudBucketDetail.BucketName.ToCharArray());
                                        Prefix = Prefix.TrimStart('/');
                                        string[] strPrefixTokens = Prefix.TrimEnd('/').Split('/');
                                        ObjCloudBucketDetail.AccountID = strPrefixTokens.Last();
                                        ObjCloudBucketDetail.LogFilePrefix = Prefix;
                                        ObjCloudBucketDetail.LogFilePrefixWithoutDate = Prefix;

                                    }

                                }

                            }
                        }
                    }
                    // The bucket is marked as a trail bucket once the principal text matches,
                    // whether or not a statement set the prefix.
                    bReturnValue = true;
                    ObjCloudBucketDetail.bIsCloudTrail = true;
                }
            }
            catch (Exception ex)
            {
                WriteErrorLogs(ErrorFilePath, "GetBucketPolicy fn. :- Exception caught: " + ex.ToString());
            }
            return bReturnValue;
        }

        /// <summary>
        /// Will fetch the log prefix of the bucket by listing its first object.
        /// </summary>
        /// <param name="ObjCloudBucketDetail"></param>
        public void GetPrefix(CloudBucketDetail ObjCloudBucketDetail)
        {
            Chilkat.Http http = new Chilkat.Http();
            try
            {
                bool success = http.UnlockComponent("YOUR_CHILKAT_UNLOCK_CODE");

                Chilkat.Global chilkatBundle = new Global();
                bool bSuccess;
                bSuccess = chilkatBundle.UnlockBundle("YOUR_CHILKAT_UNLOCK_CODE");
                http.AwsSignatureVersion = 4;
                http.AwsAccessKey = ObjCloudBucketDetail.AwsAccessKey;
                http.S3Ssl = true;
                http.VerboseLogging = true;
                http.AwsSecretKey = ObjCloudBucketDetail.AwsSecretKey;
                http.AwsRegion = ObjCloudBucketDetail.Region;
                StringBuilder ContinuationListToken = new StringBuilder();
                // max-keys=1 lists only the first key of the bucket.
                ContinuationListToken.SetString(ObjCloudBucketDetail.BucketName + "?list-type=2&max-keys=1");
                string strOutput = http.S3_ListBucketObjects(ContinuationListToken.GetAsString());
                // The key is cut from the raw XML text between the last <Key> tag and the </Key>
                // that follows it.
                string[] splitter = Regex.Split(strOutput, "<Key>");
                splitter = Regex.Split(splitter.Last(), "</Key>");
                string strKey = splitter.First().TrimEnd('/');
                string[] strKeyTokens = strKey.Split('/');
                // AccountID is the last path segment of that key after trailing slashes are
                // removed.
                ObjCloudBucketDetail.AccountID = strKeyTokens.Last();
                ObjCloudBucketDetail.LogFilePrefix = splitter.First();
                ObjCloudBucketDetail.LogFilePrefixWithoutDate = splitter.First();
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// GetCloudTrailDetail fn. will fetch CloudTrailDetail object by passing a Cloudbucket object with resolved value for 
        /// Account ID and Log File Prefix. 
        /// </summary>
        /// <param name="ObjCloudTrailDetail"></param>
        /// <param name="ErrorFilePath"></param>
        public void GetCloudTrailDetail(CloudBucketDetail ObjCloudTrailDetail, string ErrorFilePath)
        {
            try
            {
                // The same sixteen regions as GetTrailList; each one gets its own zone entry with
                // separate listing progress.
                List<string> ListAwsZones = new List<string>();

                ListAwsZones.Add("us-east-1");
                ListAwsZones.Add("us-east-2");
                ListAwsZones.Add("us-west-1");
                ListAwsZones.Add("us-west-2");
                ListAwsZones.Add("ca-central-1");
                ListAwsZones.Add("eu-central-1");
                ListAwsZones.Add("eu-west-1");
                ListAwsZones.Add("eu-west-2");
                ListAwsZones.Add("eu-west-3");
                ListAwsZones.Add("ap-northeast-1");
                ListAwsZones.Add("ap-northeast-2");
                ListAwsZones.Add("ap-northeast-3");
                ListAwsZones.Add("ap-southeast-1");
                ListAwsZones.Add("ap-southeast-2");
                ListAwsZones.Add("ap-south-1");
                ListAwsZones.Add("sa-east-1");

                List<AWSZoneLogDetail> ObjZoneLogDetail = new List<AWSZoneLogDetail>();
                for (int i = 0; i < ListAwsZones.Count(); i++)
                {
                    AWSZoneLogDetail ObjZone = new AWSZoneLogDetail();
                    ObjZone.ZoneName = ListAwsZones[i];
                    ObjZone.AccountID = ObjCloudTrailDetail.AccountID;
                    ObjZone.LogFilePrefixWithoutDate = ObjCloudTrailDetail.LogFilePrefixWithoutDate;
                    // Prefix "logs/AWSLogs/123456789012/" for us-east-1 with Date "/yyyy/MM/dd/"
                    // gives "logs/AWSLogs/123456789012/CloudTrail/us-east-1/yyyy/MM/dd/".
                    ObjZone.Prefix = ObjCloudTrailDetail.LogFilePrefix + "CloudTrail/" + ListAwsZones[i] + ObjCloudTrailDetail.Date;
                    // The account ID followed by "_CloudTrail" begins CloudTrail file names, and
                    // StartAudit splits keys on it to find the folder part.
                    ObjZone.Splitter = ObjZone.AccountID + "_CloudTrail";
                    ObjZone.LastModified = ObjCloudTrailDetail.LastModified;
                    ObjZone.Date = ObjCloudTrailDetail.Date;
                    // An empty StartAfter makes the first listing start at the beginning of the
                    // day folder.
                    ObjZone.StartAfter = "";
                    ObjZoneLogDetail.Add(ObjZone);
                }

                // Replaces any existing zone list. Callers use it only on new bucket objects,
                // before any progress exists.
                ObjCloudTrailDetail.ZoneDetailList = ObjZoneLogDetail;
            }
            catch (Exception ex)
            {
                WriteErrorLogs(ErrorFilePath, "GetCloudTrailDetail fn. :- Exception caught: " + ex.ToString());
            }
        }



        /// <summary>
        /// Function DecompressLogFile need to parameters, source file path and destination file path
        /// Source File Path is the downloaded .gz file
        /// Destination Path is the path where we need to save the decompressed file
        /// This sections decompress logfiles
        /// </summary>
        /// <param name="str_SourceFilePath"> File path to source (.gz) file </param>
        /// <param name="str_DestinationFilePath"> File path to save ungzipped file to </param>
        public bool DecompressLogFile(string str_SourceFilePath, string str_DestinationFilePath, string ErrorFilePath)
        {
            bool bReturnvalue = false;
            try
            {
                // The streams are disposed in reverse order, so the gzip stream is closed before
                // the source file.
                using (FileStream sourceFile = File.OpenRead(str_SourceFilePath))
                using (FileStream destinationFile = File.Create(str_DestinationFilePath))
                using (GZipStream decompressionStream = new GZipStream(sourceFile, CompressionMode.Decompress))
                {
                    int data = 0;

                    // Copies one byte at a time until ReadByte returns -1 at the end of the data.
                    // An exception may leave a partly written destination behind, and the caller
                    // keeps the .gz.
                    while ((data = decompressionStream.ReadByte()) != -1)
                    {
                        destinationFile.WriteByte((byte)data);
                    }
                }
                bReturnvalue = true;
            }
            catch (Exception ex)
            {
                WriteErrorLogs(ErrorFilePath, "DecompressLogFile fn. :- Exception caught: " + ex.ToString());
            }
            return bReturnvalue;
        }

        /// <summary>
        /// This function will ping the url provided within it and then resturn status of ping result.
        /// </summary>
        /// <returns></returns>
        public IPStatus pingCloud()
        {
            try
            {
                Ping pingSender = new Ping();
                // Reachability is judged by an ICMP echo to a fixed public web host, not to an AWS
                // endpoint, with a 32-byte buffer and a three-second timeout.
                string nameOrAddress = "www.google.com";
                byte[] buffer = new byte[32];
                int timeout = 3000;
                PingOptions pingOptions = new PingOptions();
                PingReply reply = pingSender.Send(nameOrAddress, timeout, buffer, pingOptions);

                // Up to three attempts, and only timeouts are retried: two timeouts followed by a
                // reply return Success. Any other status returns at once.
                if (reply.Status == IPStatus.TimedOut)
                {
                    reply = pingSender.Send(nameOrAddress, timeout, buffer, pingOptions);
                    if (reply.Status == IPStatus.TimedOut)
                    {
                        reply = pingSender.Send(nameOrAddress, timeout, buffer, pingOptions);
                    }
                }

                return reply.Status;
            }
            catch (Exception)
            {
                // Exceptions, such as a host name that does not resolve, map to BadDestination,
                // which callers treat as not reachable.
                return IPStatus.BadDestination;
            }
        }

        /// <summary>
        /// This function will write into the 'DllActivityLogs' log file inside the 'DllErrorLogs' folder of the specified folder, if that folder exists
        /// </summary>
        /// <param name="ComponentFolderPath">Path where 'DllErrorLogs' folder is located</param>
        /// <param name="strLog">Log String which need to be written in File</param>
        public void WriteErrorLogs(string ComponentFolderPath, string strLog)
        {
            string strPath = ComponentFolderPath + "\\DllErrorLogs";
            // Logging is turned on by the folder's existence: without
            // ComponentFolderPath\DllErrorLogs nothing is written and no error is raised.
            if (Directory.Exists(strPath))
            {
                strPath += @"\DllActivityLogs.txt";
                String strFinalMessage = "-------------------------------Error------------------------\n";
                strFinalMessage += strLog;
                strFinalMessage += "\n-----------------------------Error-----------------------------\n\n";
                File.AppendAllText(strPath, strFinalMessage);
            }   // No else required
        }

        /// <summary>
        /// This function uses the Microsoft.Win32 call to write information to registry on LocalMachine for the 32 bit as well as 64 bit OS.
        /// </summary>
        /// <param name="strComponentName">Component name of the component for which we need to update lastwritetimestamp</param>
        /// <param name="strKeyName">Key for which we need to update LastWriteTimeStampValue</param>
        /// <param name="strKeyValue">Value to be written, e.g. DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss")</param>
        /// <returns>True Always</returns>
        public bool WriteStatusintoRegistry(string strComponentName, string strComponentType, string strNode, string strKeyName, string strKeyValue)
        {
            try
            {

                // 64-bit systems write under SOFTWARE\Wow6432Node explicitly, other systems under
                // Software. Both use the path suite\suite\ActLogs\component\type\node, with the
                // same suite key name twice.
                if (System.Environment.Is64BitOperatingSystem)
                {
                    // Opening HKEY_LOCAL_MACHINE for writing needs administrative rights. Without
                    // them an exception is raised, caught and logged below.
                    RegistryKey Key64 = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node", true);
                    Key64.CreateSubKey("SysazoAuditor Suite");
                    Key64 = Key64.OpenSubKey("SysazoAuditor Suite", true);

                    Key64.CreateSubKey("SysazoAuditor Suite");
                    Key64 = Key64.OpenSubKey("SysazoAuditor Suite", true);

                    Key64.CreateSubKey("ActLogs");
                    Key64 = Key64.OpenSubKey("ActLogs", true);

                    Key64.CreateSubKey(strComponentName);
                    Key64 = Key64.OpenSubKey(strComponentName, true);

                    Key64.CreateSubKey(strComponentType);
                    Key64 = Key64.OpenSubKey(strComponentType, true);

                    Key64.CreateSubKey(strNode);
                    Key64 = Key64.OpenSubKey(strNode, true);

                    Key64.SetValue(strKeyName, strKeyValue);
                }
                else
                {
                    RegistryKey Key32 = Registry.LocalMachine.OpenSubKey("Software", true);
                    Key32.CreateSubKey("SysazoAuditor Suite");
                    Key32 = Key32.OpenSubKey("SysazoAuditor Suite", true);

                    Key32.CreateSubKey("SysazoAuditor Suite");
                    Key32 = Key32.OpenSubKey("SysazoAuditor Suite", true);

                    Key32.CreateSubKey("ActLogs");
                    Key32 = Key32.OpenSubKey("ActLogs", true);

                    Key32.CreateSubKey(strComponentName);
                    Key32 = Key32.OpenSubKey(strComponentName, true);

                    Key32.CreateSubKey(strComponentType);
                    Key32 = Key32.OpenSubKey(strComponentType, true);

                    Key32.CreateSubKey(strNode);
                    Key32 = Key32.OpenSubKey(strNode, true);

                    Key32.SetValue(strKeyName, strKeyValue);

                }
            }
            catch (Exception ex)
            {
                // "C:" plus the log folder name gives C:\DllErrorLogs, so a registry failure is
                // recorded only when that folder exists.
                WriteErrorLogs(@"C:", ex.ToString());
            }
            // Returns true whether or not the write succeeded, so callers cannot detect a failure
            // from the result.
            return true;
        }
        #endregion
    }
}
