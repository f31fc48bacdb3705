/*
 * Pulls Dropbox team audit events over the REST API using Chilkat and stores each response page
 * that has events as a JSON file in a folder named by the current tick count. StartAudit runs a
 * long-lived loop. It resumes from a start time kept in a timestamp file next to the output folder
 * and pages through /2/team_log/get_events, taking the last event timestamp out of each response
 * as the next start. It then sleeps five minutes and repeats until StopAudit clears the continue
 * flag. CollectDelayedEvents fetches one fixed past window into its own folder and reports through
 * its return string. Finished folders are marked by writing DeleteFlag.txt into them, and status
 * lines go to the registry through WriteStatusintoRegistry.
 */
using ConnectorInterfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using Chilkat;
using Microsoft.Win32;

namespace Clouds
{
    /// <summary>
    /// StartAudit, StopAudit and CollectDelayedEvents share the audit state in these fields. Two
    /// audits running on one instance would therefore share the file counter and the folder path.
    /// </summary>
    public class DropBoxConnector : IConnector
    {
        #region Fields

        /// <summary>
        /// Sent as the "limit" value of every StartAudit and CollectDelayedEvents request, which
        /// caps the number of events in one response page.
        /// </summary>
        public const int nLimitRecords = 1000;
        /// <summary>
        /// Number of stored pages after which StartAudit flags the current folder with
        /// DeleteFlag.txt and opens a new folder on the next stored page.
        /// </summary>
        public const int nLimitFiles = 1000;

        /// <summary>
        /// Checked only at the end of each StartAudit pass, after the five-minute sleep. After
        /// StopAudit clears it, stopping can take up to that sleep plus any remaining paging.
        /// </summary>
        private bool m_bContinueAudit;
        /// <summary>
        /// Index placed in stored file names and counter for the folder rollover in StartAudit. It
        /// is reset to zero on rollover and when a pass reaches has_more false.
        /// CollectDelayedEvents puts it into names but never changes it.
        /// </summary>
        private int m_iJSONFileCount;
        /// <summary>
        /// Folder that receives the current StartAudit pages. It stays empty until the first page
        /// with events is stored, and failure paths flag it with DeleteFlag.txt only when it is set
        /// and exists.
        /// </summary>
        private string m_TempFolderPath;
        
         /// <summary>
         /// The start_time sent in StartAudit requests. StartAudit sets it before the first request
         /// and moves it to the last event timestamp of each page.
         /// </summary>
         private string strstartTime;     
        /// <summary>
        /// Bearer token cut out of AuthenticationString at the start of each StartAudit pass.
        /// </summary>
        private string m_AuthToken;
        #endregion

        /// <summary>
        /// Only sets defaults. StartAudit replaces the start time and the token before any request
        /// uses them.
        /// </summary>
        public DropBoxConnector()
        {
            m_bContinueAudit = true;
            m_TempFolderPath = "";
            strstartTime = DateTime.MinValue.ToString();
            m_AuthToken = "";
        }

        #region IConnector Properties

        /// <summary>
        /// Expected to begin with the 21-character tag &lt;AuthenticationToken&gt; and to contain
        /// &lt;/AuthenticationToken&gt;; StartAudit takes the text between the two tags as the
        /// token, so "&lt;AuthenticationToken&gt;abc&lt;/AuthenticationToken&gt;" yields "abc". An
        /// empty string fails the audit. A null value or a missing closing tag makes Substring
        /// throw, which ends the audit through the outer catch.
        /// </summary>
        public string AuthenticationString { get; set; }

        /// <summary>
        /// Used as the registry subkey and as the value name for status lines, and passed to
        /// StopNotification.
        /// </summary>
        public string ComponentName { get; set; }

        /// <summary>
        /// Holds the last failure text. StartAudit and ValidateAuthentication first set it to
        /// "Error: Unknown", and exception paths store the whole exception text.
        /// </summary>
        public string ErrorString { get; set; }

        public string RefreshToken { get; set; }
        #endregion

        #region IConnector Methods

        /// <summary>
        /// Raised with ComponentName whenever StartAudit returns, whether it succeeds or fails. It
        /// is invoked without a null check, so a handler must be attached before StartAudit runs.
        /// </summary>
        public event System.Action<string> StopNotification;

        /// <summary>
        /// Runs until StopAudit is called or a failure occurs, and returns true only after a stop
        /// request. Every failure sets ErrorString, writes a "Data Collection failed" line under
        /// the AG_COMM node, writes DeleteFlag.txt into the current folder if one exists and lacks
        /// it, raises StopNotification and returns false. The resume point is kept in
        /// ConnectorTimeStamp.txt, so a later call continues from where the last page ended.
        /// </summary>
        public bool StartAudit(string outFolderPath)
        {
            ErrorString = "Error: Unknown";

            // Drops the last seven characters of outFolderPath to get the directory of the
            // timestamp file; for example, C:\data\1234567 gives C:\data\ConnectorTimeStamp.txt.
            // This runs before the try, so a path shorter than seven characters throws straight to
            // the caller.
            string timeFilePath = outFolderPath.Substring(0, outFolderPath.Length - 7);
            timeFilePath = timeFilePath + "ConnectorTimeStamp.txt";

            try
            {
                // pingCloud already retries timeouts, so any result other than Success here ends
                // the audit.
                if (pingCloud() != IPStatus.Success)
                {
                    ErrorString = "Error: " + "Failed to ping Dropbox";
                    // Status lines use local time in MM/dd/yyyy HH:mm:ss form, while request times
                    // are UTC in yyyy-MM-ddTHH:mm:ssZ form.
                    var strCurDateTime = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
                    String strStatusDP = "Data Collection failed on : " + strCurDateTime + ".\n Reason : " + "Failed to ping Dropbox";
                    WriteStatusintoRegistry(ComponentName, "Dropbox", "AG_COMM", ComponentName, strStatusDP);
                    if (m_TempFolderPath != "" && Directory.Exists(m_TempFolderPath))
                    {
                        string delFileFlag1 = m_TempFolderPath + "\\DeleteFlag.txt";
                        if (!File.Exists(delFileFlag1))
                        {
                            File.AppendAllText(delFileFlag1, "Delete");
                        }
                    }
                    StopNotification(ComponentName);
                    return false;
                }
                

                bool bTimeFileExists = false;
                // A readable saved time is parsed as local time when it carries no zone and is
                // then written as UTC text for the request. An unreadable one is replaced by the
                // current UTC time, which is also written back to the file.
                if (File.Exists(timeFilePath))
                {
                    strstartTime = File.ReadAllText(timeFilePath);
                    strstartTime.Trim();

                    if (DateTime.TryParse(strstartTime, out DateTime dt_check))
                    {

                        strstartTime = dt_check.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");
                        bTimeFileExists = true;
                    }
                    else
                    {
                        strstartTime = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
                        if (strstartTime.Length > 0)
                            File.WriteAllText(timeFilePath, strstartTime);
                    }

                }
                else if (!File.Exists(timeFilePath) || !bTimeFileExists)
                {
                    // Without a timestamp file, collection starts from now and older events are
                    // not fetched. The time is saved at once so that a restart resumes from it.
                    strstartTime = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
                    if (strstartTime.Length > 0)
                        File.WriteAllText(timeFilePath, strstartTime);


                }
                // One pass pages through all events since strstartTime and then waits five
                // minutes. The token is re-read from AuthenticationString on each pass, so a value
                // set between passes takes effect on the next pass.
                do
                {
                    if (AuthenticationString == "")
                    {
                        ErrorString = "Error: " + "Got Null Authentication String";
                        var strCurDateTime = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
                        String strStatusDP = "Data Collection failed on : " + strCurDateTime + ".\n Reason : " + "Null Authentication String Encountered in Connector Section";
                        WriteStatusintoRegistry(ComponentName, "Dropbox", "AG_COMM", ComponentName, strStatusDP);
                        if (m_TempFolderPath != "" && Directory.Exists(m_TempFolderPath))
                        {
                            string delFileFlag1 = m_TempFolderPath + "\\DeleteFlag.txt";
                            if (!File.Exists(delFileFlag1))
                            {
                                File.AppendAllText(delFileFlag1, "Delete");
                            }
                        }
                        StopNotification(ComponentName);
                        return false;
                    }

                    //Parsing the Authentication string
                    m_AuthToken = AuthenticationString.Substring(21, AuthenticationString.IndexOf("</AuthenticationToken>") - 21);

                    

                    #region Extracting JSON Files

                    try
                    {

                        // Each iteration requests one page. The loop is left only by break on
                        // has_more false or by returning on a failure.
                        while (true)
                        {

                            // A new Rest object, a new unlock and a new connection are made for
                            // every page.
                            Rest lRest = new Rest();

                            Global lGlobal = new Global();

                            // The unlock is repeated for every page, and a failed unlock stops the
                            // audit.
                            bool lSucessUnlock = lGlobal.UnlockBundle("YOUR_CHILKAT_UNLOCK_CODE");
                            if (!lSucessUnlock)
                            {
                                ErrorString = "Error: " + "Chilkat Licensing Error";
                                var strCurDateTime = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
                                String strStatusDP = "Data Collection failed on : " + strCurDateTime + ".\n Reason : " + "Rest Dependent Component Licensing Error";
                                WriteStatusintoRegistry(ComponentName, "Dropbox", "AG_COMM", ComponentName, strStatusDP);
                                if (m_TempFolderPath != "" && Directory.Exists(m_TempFolderPath))
                                {
                                    string delFileFlag1 = m_TempFolderPath + "\\DeleteFlag.txt";
                                    if (!File.Exists(delFileFlag1))
                                    {
                                        File.AppendAllText(delFileFlag1, "Delete");
                                    }
                                }
                                StopNotification(ComponentName);
                                return false;

                            }

                            bool bUseTls = true;
                            int IPort = 443;
                            bool bAutoReconnect = true;
                            // Connects over TLS on port 443 and lets Chilkat reconnect
                            // automatically if the connection drops.
                            bool bConnSuccess = lRest.Connect("api.dropboxapi.com", IPort, bUseTls, bAutoReconnect);
                            if (!bConnSuccess)
                            {
                                ErrorString = "Error: " + "Unable to Connect to Dropbox API endpoint";
                                var strCurDateTime = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
                                String strStatusDP = "Data Collection failed on : " + strCurDateTime + ".\n Reason : " + "Unable to Connect to Dropbox API endpoint";
                                WriteStatusintoRegistry(ComponentName, "Dropbox", "AG_COMM", ComponentName, strStatusDP);
                                if (m_TempFolderPath != "" && Directory.Exists(m_TempFolderPath))
                                {
                                    string delFileFlag1 = m_TempFolderPath + "\\DeleteFlag.txt";
                                    if (!File.Exists(delFileFlag1))
                                    {
                                        File.AppendAllText(delFileFlag1, "Delete");
                                    }
                                }
                                StopNotification(ComponentName);
                                return false;

                            }

                            JsonObject json = new JsonObject();
                            json.AppendInt("limit", nLimitRecords);
                            // Builds {"limit":1000,"time":{"start_time":...}}.
                            json.AddObjectAt(-1, "time");


                            // Go to the object 
                            JsonObject jsonTime = json.ObjectAt(json.Size - 1);
                            // Only start_time is set, so each request covers everything from that
                            // time up to the present.
                            jsonTime.AddStringAt(-1, "start_time", strstartTime);




                            //  Add some request headers
                            lRest.AddHeader("Content-Type", "application/json");
                            // The token parsed from AuthenticationString is sent as a Bearer
                            // credential.
                            lRest.AddHeader("Authorization", "Bearer " + m_AuthToken);



                            // Sends the JSON body to the team log endpoint and returns the
                            // response body as text. A null result means the request itself
                            // failed.
                            String JSONOpString = lRest.FullRequestString("POST", "/2/team_log/get_events", json.Emit());


                            if (JSONOpString == null)
                            {
                                ErrorString = "Error: " + "Null JSON Output Encountered";
                                var strCurDateTime = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
                                String strStatusDP = "Data Collection failed on : " + strCurDateTime + ".\n Reason : " + "Null JSON Output Encountered";
                                WriteStatusintoRegistry(ComponentName, "Dropbox", "AG_COMM", ComponentName, strStatusDP);
                                if (m_TempFolderPath != "" && Directory.Exists(m_TempFolderPath))
                                {
                                    string delFileFlag1 = m_TempFolderPath + "\\DeleteFlag.txt";
                                    if (!File.Exists(delFileFlag1))
                                    {
                                        File.AppendAllText(delFileFlag1, "Delete");
                                    }
                                }
                                StopNotification(ComponentName);
                                return false;

                            }
                            // A body beginning with "Error" is treated as a failure even when the
                            // status code is below 400.
                            if (JSONOpString.StartsWith("Error"))
                            {
                                ErrorString = "Error: " + "Erroneous JSON Output Encountered";
                                var strCurDateTime = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
                                String strStatusDP = "Data Collection failed on : " + strCurDateTime + ".\n Reason : " + "Erroneous JSON Output Encountered";
                                WriteStatusintoRegistry(ComponentName, "Dropbox", "AG_COMM", ComponentName, strStatusDP);
                                if (m_TempFolderPath != "" && Directory.Exists(m_TempFolderPath))
                                {
                                    string delFileFlag1 = m_TempFolderPath + "\\DeleteFlag.txt";
                                    if (!File.Exists(delFileFlag1))
                                    {
                                        File.AppendAllText(delFileFlag1, "Delete");
                                    }
                                }
                                StopNotification(ComponentName);
                                return false;

                            }

                            int respStatusCode = lRest.ResponseStatusCode;
                            // Only codes of 400 and above fail here. Bodies with 2xx and 3xx codes
                            // go on to be parsed.
                            if (respStatusCode >= 400)
                            {
                                ErrorString = "Error: " + "REST error response code encountered";
                                var strCurDateTime = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
                                String strStatusDP = "Data Collection failed on : " + strCurDateTime + ".\n Reason : " + "REST error response code encountered";
                                WriteStatusintoRegistry(ComponentName, "Dropbox", "AG_COMM", ComponentName, strStatusDP);
                                if (m_TempFolderPath != "" && Directory.Exists(m_TempFolderPath))
                                {
                                    string delFileFlag1 = m_TempFolderPath + "\\DeleteFlag.txt";
                                    if (!File.Exists(delFileFlag1))
                                    {
                                        File.AppendAllText(delFileFlag1, "Delete");
                                    }
                                }
                                StopNotification(ComponentName);
                                return false;

                            }

                            if (!string.IsNullOrEmpty(JSONOpString))
                            {


                                JsonObject lJsonObj = new JsonObject();
                                // The body is parsed only to count the events. The raw response
                                // string is what gets stored, not this object.
                                lJsonObj.Load(JSONOpString);
                                lJsonObj.EmitCompact = false;

                                // A page with no events stores nothing and writes no status. Its
                                // has_more ending and timestamp are still processed below.
                                int nEventCount = lJsonObj.SizeOfArray("events");
                                if (nEventCount > 0)
                                {

                                    // Opens a new folder when the counter is a multiple of
                                    // nLimitFiles. With a limit of 1000, counts 0 and 1000 both
                                    // open a folder and 1000 is reset to 0, so each folder holds
                                    // files numbered 0 to 999.
                                    if (m_iJSONFileCount % nLimitFiles == 0 || m_iJSONFileCount == 0)
                                    {

                                        // The folder name is the local DateTime.Now tick count
                                        // placed under outFolderPath.
                                        m_TempFolderPath = outFolderPath + "\\" + DateTime.Now.Ticks.ToString();

                                        //Create Temporary directory to save the events in JSON and text extentions.
                                        if (!Directory.Exists(m_TempFolderPath))
                                        {
                                            Directory.CreateDirectory(m_TempFolderPath);
                                        }

                                        if(m_iJSONFileCount % nLimitFiles == 0 )
                                             m_iJSONFileCount = 0;
                                    }

                                    // The two names read DateTime.Now.Ticks separately, so their
                                    // tick parts can differ; only the count part is shared.
                                    string tempFilePath = m_TempFolderPath + "\\Sysazo_" + m_iJSONFileCount + "_" + DateTime.Now.Ticks + ".txt";
                                    string jsonFilePath = m_TempFolderPath + "\\Sysazo_" + m_iJSONFileCount + "_" + DateTime.Now.Ticks + ".json";

                                    // The response is written to .txt and then renamed, so a .json
                                    // file appears only once the whole response is on disk. If the
                                    // .json name already exists or the move throws, the .txt file
                                    // stays and collection carries on.
                                    System.IO.File.AppendAllText(tempFilePath, JSONOpString);
                                    try
                                    {
                                        if (!File.Exists(jsonFilePath))
                                        {
                                            File.Move(tempFilePath, jsonFilePath);
                                        }
                                    }
                                    catch (Exception ex)
                                    {

                                    }

                                    m_iJSONFileCount++;
                                    // The folder is flagged for deletion once it holds nLimitFiles
                                    // batches; the next batch opens a new folder.
                                    if (m_iJSONFileCount == nLimitFiles)
                                    {
                                        string delFileFlag = m_TempFolderPath + "\\DeleteFlag.txt";
                                        System.IO.File.AppendAllText(delFileFlag, "Delete");
                                    }


                                    // Each stored page records a success line under AG_COMM and
                                    // the bare local time under DP_DB.
                                    var strCurDateTime = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
                                    String strStatus = "Data Collection Successful on : " + strCurDateTime;
                                    WriteStatusintoRegistry(ComponentName, "Dropbox", "AG_COMM", ComponentName, strStatus);
                                    WriteStatusintoRegistry(ComponentName, "Dropbox", "DP_DB", "DP_DB", strCurDateTime);

                                }



                            }

                            // Paging depends on the raw text ending exactly with the has_more
                            // field in this spacing. Any other ending falls into the format-error
                            // branch.
                            if (JSONOpString.EndsWith("\"has_more\": true}"))
                            {

                                // The last timestamp key in the body is used as the next start.
                                // The key timestamp": is 11 characters, so skipping 13 also passes
                                // a space and the opening quote. Cutting at the next quote-comma
                                // pair then leaves only the value.
                                int nTimestampPos = JSONOpString.LastIndexOf("timestamp\":");
                                // If no timestamp is found, strstartTime stays unchanged and the
                                // next request repeats the same start time.
                                if (nTimestampPos != -1)
                                {



                                    JSONOpString = JSONOpString.Remove(0, nTimestampPos + 13);
                                    int endpos1 = JSONOpString.IndexOf("\",");
                                    if (endpos1 != -1)
                                    {
                                        strstartTime = JSONOpString.Remove(endpos1);

                                        if (strstartTime.Length > 0)
                                        {
                                            // The file receives the extracted value only if it
                                            // parses as a date. Otherwise the file receives the
                                            // current UTC time, while the in-memory start time
                                            // keeps the extracted text.
                                            if (DateTime.TryParse(strstartTime, out DateTime dt1))

                                                File.WriteAllText(timeFilePath, strstartTime);
                                            else
                                            {
                                                string dttemp = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
                                                if (dttemp.Length > 0)
                                                    File.WriteAllText(timeFilePath, dttemp);

                                            }
                                        }
                                        else
                                        {
                                            string dttemp = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
                                            if (dttemp.Length > 0)
                                                File.WriteAllText(timeFilePath, dttemp);
                                        }
                                    }
                                }
                            }
                            else if (JSONOpString.EndsWith("\"has_more\": false}"))
                            {
                                // End of the data: the counter is reset and the current folder is
                                // flagged, so the next pass that finds events opens a new folder.
                                m_iJSONFileCount = 0;
                                if (m_TempFolderPath != "" && Directory.Exists(m_TempFolderPath))
                                {
                                    string delFileFlag = m_TempFolderPath + "\\DeleteFlag.txt";
                                    System.IO.File.AppendAllText(delFileFlag, "Delete");
                                }

                                // Uses the same timestamp extraction as above. When it fails, the
                                // pass ends without moving the saved start time.
                                int nTimestampPos = JSONOpString.LastIndexOf("timestamp\":");
                                if (nTimestampPos == -1)
                                    break;



                                JSONOpString = JSONOpString.Remove(0, nTimestampPos + 13);
                                int endpos1 = JSONOpString.IndexOf("\",");
                                if (endpos1 == -1)
                                    break;

                                strstartTime = JSONOpString.Remove(endpos1);

                                if (strstartTime.Length > 0)
                                {
                                    if (DateTime.TryParse(strstartTime, out DateTime dt1))

                                        File.WriteAllText(timeFilePath, strstartTime);
                                    else
                                    {
                                        string dttemp = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
                                        if (dttemp.Length > 0)
                                            File.WriteAllText(timeFilePath, dttemp);
                                    }
                                }
                                else
                                {
                                    string dttemp = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
                                    if (dttemp.Length > 0)
                                        File.WriteAllText(timeFilePath, dttemp);
                                }
                                break;

                            }
                            else
                            {
                                // Any ending other than the two has_more forms is a failure and
                                // stops the audit.
                                ErrorString = "Error: " + "unwanted Format for JSON Output string encountered";
                                var strCurDateTime = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
                                String strStatusDP = "Data Collection failed on : " + strCurDateTime + ".\n Reason : " + "Output string format error encountered";
                                WriteStatusintoRegistry(ComponentName, "Dropbox", "AG_COMM", ComponentName, strStatusDP);
                                if (m_TempFolderPath != "" && Directory.Exists(m_TempFolderPath))
                                {
                                    string delFileFlag1 = m_TempFolderPath + "\\DeleteFlag.txt";
                                    if (!File.Exists(delFileFlag1))
                                    {
                                        File.AppendAllText(delFileFlag1, "Delete");
                                    }
                                }
                                StopNotification(ComponentName);
                                return false;


                            }
                            //Interval between consecutive requests
                            System.Threading.Thread.Sleep(1000);
                        }
                    }
                    catch (Exception e)
                    {
                        // Exceptions thrown while fetching, parsing or storing a page land here
                        // and stop the audit.
                        ErrorString = e.ToString();
                        var strCurDateTime = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
                        String strStatusDP = "Data Collection failed on : " + strCurDateTime + ".\n Reason : " + "Exception encountered in Connector Section";
                        WriteStatusintoRegistry(ComponentName, "Dropbox", "AG_COMM", ComponentName, strStatusDP);
                        if (m_TempFolderPath != "" && Directory.Exists(m_TempFolderPath))
                        {
                            string delFileFlag1 = m_TempFolderPath + "\\DeleteFlag.txt";
                            if (!File.Exists(delFileFlag1))
                            {
                                File.AppendAllText(delFileFlag1, "Delete");
                            }
                        }
                        StopNotification(ComponentName);
                        return false;
                    }

                    //Interval after a successful query to Dropbox
                    System.Threading.Thread.Sleep(300000);
                    // Runs after each five-minute wait, just before the continue flag is checked.
                    System.GC.Collect();
                }
                while (this.m_bContinueAudit == true);



                #endregion
            }
            catch (Exception e)
            {
                // Catches failures outside the page loop, such as a malformed AuthenticationString
                // or an error while reading or writing the timestamp file.
                ErrorString = e.ToString();
                var strCurDateTime = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
                String strStatusDP = "Data Collection failed on : " + strCurDateTime + ".\n Reason : " + "Exception encountered in Connector Section";
                WriteStatusintoRegistry(ComponentName, "Dropbox", "AG_COMM", ComponentName, strStatusDP);
                if (m_TempFolderPath != "" && Directory.Exists(m_TempFolderPath))
                {
                    string delFileFlag1 = m_TempFolderPath + "\\DeleteFlag.txt";
                    if (!File.Exists(delFileFlag1))
                    {
                        File.AppendAllText(delFileFlag1, "Delete");
                    }
                }
                StopNotification(ComponentName);
                return false;
            }
            // Reached only after StopAudit. Deleting the timestamp file makes the next StartAudit
            // begin from the current time instead of resuming.
            File.Delete(timeFilePath);
            if (m_TempFolderPath != "" && Directory.Exists(m_TempFolderPath))
            {
                string delFileFlag = m_TempFolderPath + "\\DeleteFlag.txt";
                if (!File.Exists(delFileFlag))
                {
                    File.AppendAllText(delFileFlag, "Delete");
                }
            }
            StopNotification(ComponentName);
            return true;
        }

        /// <summary>
        /// Only clears the flag and returns at once. StartAudit notices it after its current pass
        /// and sleep, so a returned true does not mean the audit has ended.
        /// </summary>
        public bool StopAudit()
        {
            this.m_bContinueAudit = false;
            return true;
        }

        /// <summary>
        /// Fetches events from one hour ten minutes ago up to ten minutes ago into one new
        /// tick-named folder; called at 12:00 UTC, the window is 10:50 to 11:50. It returns
        /// "Success" or the error text. It uses its own token and folder, writes no registry status
        /// and raises no event.
        /// </summary>
        public string CollectDelayedEvents(string authenticationString, string outFolderPath)
        {
            string result = "Success";

            string tempFolderPath = outFolderPath + "\\" + DateTime.Now.Ticks.ToString();
            string delFileFlag = tempFolderPath + "\\DeleteFlag.txt";
            string strTimeFile = tempFolderPath + "\\TimeFile.txt";

            DateTime dtstart = DateTime.UtcNow.AddHours(-1).AddMinutes(-10);
            string time_from = dtstart.ToString("yyyy-MM-ddTHH:mm:ssZ");

            DateTime dtend = DateTime.UtcNow.AddMinutes(-10);
            string time_to = dtend.ToString("yyyy-MM-ddTHH:mm:ssZ");

            try
            {
                if (pingCloud() != IPStatus.Success)
                {
                    result = "Error: " + "Failed to ping Dropbox";
                    return result;
                }
                if (authenticationString == "")
                {
                    result = "Error: " + "Got Null Authentication String";
                    return result;
                }
                //Parsing the Authentication string
                string lAuthToken = authenticationString.Substring(21, authenticationString.IndexOf("</AuthenticationToken>") - 21);

                #region Extracting JSON Files

                try
                {


                    // Pages through the window. On has_more true only the start moves to the last
                    // event timestamp; the end stays fixed.
                    while (true)
                    {

                        Rest lRest = new Rest();

                        Global lGlobal = new Global();

                        bool lSucessUnlock = lGlobal.UnlockBundle("YOUR_CHILKAT_UNLOCK_CODE");
                        if (!lSucessUnlock)
                        {
                            result = "Error: " + "Chilkat Licensing Error";
                            return result;

                        }

                        bool bUseTls = true;
                        int IPort = 443;
                        bool bAutoReconnect = true;
                        bool bConnSuccess = lRest.Connect("api.dropboxapi.com", IPort, bUseTls, bAutoReconnect);
                        if (!bConnSuccess)
                        {
                            result = "Error: " + "Unable to Connect to Dropbox API endpoint";
                            return result;

                        }

                        JsonObject json = new JsonObject();
                        json.AppendInt("limit", nLimitRecords);
                        json.AddObjectAt(-1, "time");


                        // Go to the object 
                        JsonObject jsonTime = json.ObjectAt(json.Size - 1);
                        jsonTime.AddStringAt(-1, "start_time", time_from);
                        jsonTime.AddStringAt(-1, "end_time", time_to);




                        //  Add some request headers
                        lRest.AddHeader("Content-Type", "application/json");
                        lRest.AddHeader("Authorization", "Bearer " + lAuthToken);



                        String JSONOpString = lRest.FullRequestString("POST", "/2/team_log/get_events", json.Emit());


                        if (JSONOpString == null)
                        {
                            result = "Error: " + "Null JSON Output Encountered";
                            return result;

                        }
                        if (JSONOpString.StartsWith("Error"))
                        {
                            result = "Error: " + "Erroneous JSON Output Encountered";
                            // The generic message is replaced by Chilkat's LastErrorText, so the
                            // caller receives the library's diagnostic text rather than a line
                            // starting with "Error:".
                            result = lRest.LastErrorText;
                            return result;

                        }

                        int respStatusCode = lRest.ResponseStatusCode;
                        if (respStatusCode >= 400)
                        {
                            result = "Error: " + "REST error response code encountered";
                            return result;

                        }

                        if (!string.IsNullOrEmpty(JSONOpString))
                        {


                            JsonObject lJsonObj = new JsonObject();
                            lJsonObj.Load(JSONOpString);
                            lJsonObj.EmitCompact = false;

                            int nEventCount = lJsonObj.SizeOfArray("events");
                            if (nEventCount > 0)
                            {
                                if (!Directory.Exists(tempFolderPath))
                                {
                                    Directory.CreateDirectory(tempFolderPath);
                                }
                                // Each page with events appends the current window start and end
                                // as two lines to TimeFile.txt, so later lines show the moved
                                // start time.
                                System.IO.File.AppendAllText(strTimeFile, time_from);
                                System.IO.File.AppendAllText(strTimeFile, "\r\n");
                                System.IO.File.AppendAllText(strTimeFile, time_to + "\r\n");

                                // The counter is the StartAudit one and is not incremented here.
                                // Every page file therefore has the same count part and differs
                                // only by ticks.
                                string tempFilePath = tempFolderPath + "\\Sysazo_" + m_iJSONFileCount + "_" + DateTime.Now.Ticks + ".txt";
                                string jsonFilePath = tempFolderPath + "\\Sysazo_" + m_iJSONFileCount + "_" + DateTime.Now.Ticks + ".json";

                                System.IO.File.AppendAllText(tempFilePath, JSONOpString);
                                try
                                {
                                    if (!File.Exists(jsonFilePath))
                                    {
                                        File.Move(tempFilePath, jsonFilePath);
                                    }
                                }
                                catch (Exception ex)
                                {

                                }


                            }



                        }


                        // If the timestamp cannot be found, time_from stays as it was and the same
                        // page is requested again.
                        if (JSONOpString.EndsWith("\"has_more\": true}"))
                        {

                            int nTimestampPos = JSONOpString.LastIndexOf("timestamp\":");
                            if (nTimestampPos != -1)
                            {
                                JSONOpString = JSONOpString.Remove(0, nTimestampPos + 13);
                                int endpos1 = JSONOpString.IndexOf("\",");
                                if (endpos1 != -1)
                                {
                                    time_from = JSONOpString.Remove(endpos1);
                                }
                            }
                        }
                        else if (JSONOpString.EndsWith("\"has_more\": false}"))
                        {
                            break;
                        }
                        else
                        {
                            // An unexpected ending returns the error text. Pages already saved
                            // stay in the folder, which is flagged if it exists.
                            result = "Error: " + "unwanted Format for JSON Output string encountered";
                            if (Directory.Exists(tempFolderPath))
                            {
                                System.IO.File.AppendAllText(delFileFlag, "Delete");
                            }
                            return result;

                        }

                        //Interval between consecutive requests
                        System.Threading.Thread.Sleep(1000);
                    }
                }
                catch (Exception e)
                {
                    result = e.ToString();
                    // The flag is written only if a page with events already created the folder.
                    if (Directory.Exists(tempFolderPath))
                    {
                        System.IO.File.AppendAllText(delFileFlag, "Delete");
                    }
                    return result;
                }

                System.GC.Collect();

                #endregion
            }
            catch (Exception e)
            {
                result = e.ToString();
                if (Directory.Exists(tempFolderPath))
                {
                    System.IO.File.AppendAllText(delFileFlag, "Delete");
                }
                return result;
            }

            // Flagged only when at least one page with events created the folder. A window with no
            // events leaves no folder and still returns "Success".
            if (Directory.Exists(tempFolderPath))
            {
                System.IO.File.AppendAllText(delFileFlag, "Delete");
            }
            return "Success";
        }
      
        #endregion

        #region Dropbox Connector methods
        /// <summary>
        /// Checks that a token works by asking for one audit event with no time filter. The string
        /// is used as the bearer token exactly as given, without cutting it out of the
        /// AuthenticationToken tag. Each failure leaves a user-facing message in ErrorString.
        /// </summary>
        public bool ValidateAuthentication(string authenticationString)
        {
            bool result = true;
            ErrorString = "Error: Unknown";
            if (pingCloud() != IPStatus.Success)
            {
                result = false;
                ErrorString = "Please check the internet connection.";
                return result;
            }
            Rest lRest = new Rest();
            try
            {
                Global lGlobal = new Global();

                result = lGlobal.UnlockBundle("YOUR_CHILKAT_UNLOCK_CODE");
                if (!result)
                {
                    ErrorString = "License failure, Please contact sales@vendor.example.";
                    return result;
                }
                bool bUseTls = true;
                int IPort = 443;
                bool bAutoReconnect = true;
                result = lRest.Connect("api.dropboxapi.com", IPort, bUseTls, bAutoReconnect);
                if (!result)
                {
                    ErrorString = "Please check the internet connection.";
                    return result;
                }
                JsonObject json = new JsonObject();
                json.AppendInt("limit", 1);
                lRest.AddHeader("Content-Type", "application/json");
                lRest.AddHeader("Authorization", "Bearer " + authenticationString);
                string resp = lRest.FullRequestString("POST", "/2/team_log/get_events", json.Emit());
                if (resp == null)
                {
                    ErrorString = "Please validate the token.";
                    return false;
                }
                if (resp.StartsWith("Error"))
                {
                    ErrorString = "Please validate the token.";
                    return false;

                }

                int respStatusCode = lRest.ResponseStatusCode;
                // Stricter than StartAudit: any status other than 200, including other 2xx codes,
                // rejects the token.
                if (respStatusCode != 200)
                {
                    ErrorString = "Please validate the token.";
                    return false;

                }
            }
            catch (Exception e)
            {
                ErrorString = "Unable to connect to Dropbox. Please validate the token.";
                return false;
            }
            return result;
        }

        /// <summary>
        /// Returns the body of one /2/team/members/list response when it arrives with status 200.
        /// It returns an empty string when the ping, unlock, connection or request fails. Only this
        /// first response is returned; no continuation request is made.
        /// </summary>
        public String GetUsersDetail(string authenticationString)
        {
            // Parsed before the ping and outside the try, so a null string or one without the
            // closing tag throws to the caller.
            string authToken = authenticationString.Substring(21, (authenticationString.IndexOf("</AuthenticationToken>") - 21));

            string jsonString = "";
            if (pingCloud() == IPStatus.Success)
            {
                Rest lRest = new Rest();
                try
                {

                    Global lGlobal = new Global();

                    bool lSucessUnlock = lGlobal.UnlockBundle("YOUR_CHILKAT_UNLOCK_CODE");
                    if (lSucessUnlock)
                    {
                        bool bUseTls = true;
                        int IPort = 443;
                        bool bAutoReconnect = true;
                        bool bConnSuccess = lRest.Connect("api.dropboxapi.com", IPort, bUseTls, bAutoReconnect);
                        if (bConnSuccess)
                        {
                            JsonObject json = new JsonObject();
                            //  Add some request headers
                            lRest.AddHeader("Content-Type", "application/json");
                            lRest.AddHeader("Authorization", "Bearer " + authToken);

                            // The request body is an empty JSON object, so no options are passed
                            // to the endpoint.
                            string JSONOpString = lRest.FullRequestString("POST", "/2/team/members/list", json.Emit());
                            int respStatusCode = lRest.ResponseStatusCode;
                            if (JSONOpString != null && !JSONOpString.StartsWith("Error") && respStatusCode == 200)
                            {
                                jsonString = JSONOpString;
                            }
                        }

                    }
                }
                catch (Exception)
                {

                    return "";
                }
            }
            return jsonString;
        }

        public IPStatus pingCloud()
        {
            try
            {
                Ping lPingCloud = new Ping();
                string strAddress = "www.dropbox.com";
                byte[] lBuffer = new byte[32];
                int iTimeout = 3000;
                PingOptions lTpingOptions = new PingOptions();
                PingReply lPingReply = lPingCloud.Send(strAddress, iTimeout, lBuffer, lTpingOptions);
                if (lPingReply.Status == IPStatus.TimedOut)
                {
                    lPingReply = lPingCloud.Send(strAddress, iTimeout, lBuffer, lTpingOptions);
                    if (lPingReply.Status == IPStatus.TimedOut)
                    {
                        lPingReply = lPingCloud.Send(strAddress, iTimeout, lBuffer, lTpingOptions);
                    }

                }
                return lPingReply.Status;
            }
            catch (Exception)
            {
                return IPStatus.BadDestination;
            }

        }

        /// <summary>
        /// Creates each missing subkey level, opens it for writing, and stores strKeyValue as a
        /// string value named strKeyName in the deepest key, overwriting any existing value. It
        /// always returns true when it returns. Exceptions propagate to the caller, including from
        /// StartAudit's failure paths.
        /// </summary>
        public bool WriteStatusintoRegistry(String strComponentName, String strComponentType, String strNode, String strKeyName, String strKeyValue)
        {
            if (Environment.Is64BitOperatingSystem)
            {
                // On 64-bit Windows the 32-bit registry view is written explicitly. The suite key
                // is nested twice, giving ...\\SysazoAuditor Suite\\SysazoAuditor
                // Suite\\ActLogs\\component\\type\\node. Writing to LocalMachine needs
                // administrative rights, otherwise it throws.
                RegistryKey lRKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node", true);
                lRKey.CreateSubKey("SysazoAuditor Suite");
                lRKey = lRKey.OpenSubKey("SysazoAuditor Suite", true);
                lRKey.CreateSubKey("SysazoAuditor Suite");
                lRKey = lRKey.OpenSubKey("SysazoAuditor Suite", true);
                lRKey.CreateSubKey("ActLogs");
                lRKey = lRKey.OpenSubKey("ActLogs", true);
                lRKey.CreateSubKey(strComponentName);
                lRKey = lRKey.OpenSubKey(strComponentName, true);
                lRKey.CreateSubKey(strComponentType);
                lRKey = lRKey.OpenSubKey(strComponentType, true);
                lRKey.CreateSubKey(strNode);
                lRKey = lRKey.OpenSubKey(strNode, true);

                lRKey.SetValue(strKeyName, strKeyValue);

            }
            else
            {
                // On 32-bit Windows the same chain of keys is built directly under Software.
                RegistryKey lRKey = Registry.LocalMachine.OpenSubKey("Software", true);
                lRKey.CreateSubKey("SysazoAuditor Suite");
                lRKey = lRKey.OpenSubKey("SysazoAuditor Suite", true);
                lRKey.CreateSubKey("SysazoAuditor Suite");
                lRKey = lRKey.OpenSubKey("SysazoAuditor Suite", true);
                lRKey.CreateSubKey("ActLogs");
                lRKey = lRKey.OpenSubKey("ActLogs", true);
                lRKey.CreateSubKey(strComponentName);
                lRKey = lRKey.OpenSubKey(strComponentName, true);
                lRKey.CreateSubKey(strComponentType);
                lRKey = lRKey.OpenSubKey(strComponentType, true);
                lRKey.CreateSubKey(strNode);
                lRKey = lRKey.OpenSubKey(strNode, true);

                lRKey.SetValue(strKeyName, strKeyValue);
            }
            return true;
        }

        #endregion

    }
}
