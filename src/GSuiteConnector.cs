/*
 * Pulls Google Workspace activity reports and directory data over REST with the Chilkat library
 * and saves each response page as a JSON file for later pickup. StartAudit parses a tagged
 * credential string and trades its refresh token for an access token. It then loops over a fixed
 * list of report applications, paging each one from its own moving start time, refreshing the
 * token about every 40 minutes and pausing five minutes after each pass, until StopAudit clears
 * the shared run flag. CollectDelayedEvents does a one-shot pass over a fixed three-hour window
 * for login and calendar events, ValidateAuthentication runs an interactive browser sign-in to get
 * a refresh token, and GetUsersDetail counts active directory users. Results and failures are
 * reported through ErrorString, HKLM registry values, the StopNotification event and an error log
 * file that is only written if its folder exists.
 */
using System;
using Chilkat;
using System.IO;
using System.Net;
using System.Web;
using System.Text;
using System.Linq;
using System.Reflection;
using ConnectorInterfaces;
using System.Threading;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Net.NetworkInformation;
using System.Collections.Generic;


namespace Clouds
{
    /// <summary>
    /// Holds the parsed credentials, the run flag and the token-refresh clock that StartAudit
    /// shares with its helpers; the other public methods parse their own credentials into locals.
    /// </summary>
    public class GSuiteConnector : IConnector
    {
        #region Data Member Declaration
        /// <summary>
        /// Read at the top of each collection cycle in StartAudit and cleared by StopAudit. Nothing
        /// sets it back to true, so once it is cleared, a later StartAudit on this instance skips
        /// its loop entirely.
        /// </summary>
        private bool m_bContinueAudit = true;
        /// <summary>
        /// These four are filled only by StartAudit from AuthenticationString, in tag order, and
        /// are read back when the token is refreshed.
        /// </summary>
        private string DomainName = "";
        private string ClientID = "";
        private string ClientSecretKey = "";
        private string InputRefreshToken = "";
        /// <summary>
        /// Time of the last token refresh, starting at construction rather than at StartAudit.
        /// CheckTimeIntervalInMin compares against it and resets it when it fires, so the first
        /// refresh counts from when the instance was created.
        /// </summary>
        private DateTime dLastWriteTime = DateTime.Now;
        #endregion

        #region Properties
        /// <summary>
        /// Credential string for StartAudit: DomainName, ClientID, SecretKey and RefreshToken
        /// elements, read by position after the tags are stripped.
        /// </summary>
        public string AuthenticationString { get; set; }
        /// <summary>
        /// Used as a registry subkey, as the value name for status text, and as the argument passed
        /// to StopNotification.
        /// </summary>
        public string ComponentName { get; set; }

        /// <summary>
        /// Last failure text set by StartAudit and ValidateAuthentication; when StartAudit's loop
        /// throws, the full exception text goes here.
        /// </summary>
        public string ErrorString { get; set; }

        /// <summary>
        /// Set only by a successful ValidateAuthentication to the refresh token from the browser
        /// sign-in, and emptied at the start of each validation.
        /// </summary>
        public string RefreshToken { get; set; }
        #endregion
        #region Interface Implementation
        /// <summary>
        /// Raised with ComponentName before every return in StartAudit, whether the audit failed or
        /// ended after StopAudit.
        /// </summary>
        public event Action<string> StopNotification;

        /// <summary>
        /// Blocks the calling thread for the whole audit: it checks reachability and inputs,
        /// restores or creates the start-time file, then runs collection cycles until StopAudit. It
        /// returns false on any early failure or caught exception and true after a normal stop.
        /// </summary>
        public bool StartAudit(string outFolderPath)
        {
            if (pingCloud() != IPStatus.Success)
            {
                ErrorString = "Error: Failed to ping GSuite";
                string strError = "Data Collection failed on : " + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss") + ".\n Reason : Failed to ping GSuite";
                WriteStatusintoRegistry(ComponentName, "GSuite", "AG_COMM", ComponentName, strError);

                StopNotification(ComponentName);
                return false;
            }
            // Only an empty string is rejected here; the split below checks the content.
            if (AuthenticationString == "")
            {
                ErrorString = "Error: Got Null Authentication String";
                string strError = "Data Collection failed on : " + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss") + ".\n Reason : Null Authentication String Encountered in Connector Section";
                WriteStatusintoRegistry(ComponentName, "GSuite", "AG_COMM", ComponentName, strError);

                StopNotification(ComponentName);
                return false;
            }
            // Splitting on all eight tags with RemoveEmptyEntries leaves only the values, taken by
            // position as domain, client id, secret and token. An empty value drops the count to
            // 3, and whitespace or text between tags adds entries, so both fail as a tokenization
            // error.
            string[] sep = { "<DomainName>", "</DomainName>", "<ClientID>", "</ClientID>", "<SecretKey>", "</SecretKey>", "<RefreshToken>", "</RefreshToken>" };
            string[] arrDetails = AuthenticationString.Split(sep, StringSplitOptions.RemoveEmptyEntries);
            if (arrDetails.Length == 4)
            {
                DomainName = arrDetails[0];
                ClientID = arrDetails[1];
                ClientSecretKey = arrDetails[2];
                InputRefreshToken = arrDetails[3];
                if (InputRefreshToken == "")
                {
                    ErrorString = "Error: Null Refresh Token Received.";
                    string strError = "Data Collection failed on : " + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss") + ".\n Reason : Null Refresh token received.";
                    WriteStatusintoRegistry(ComponentName, "GSuite", "AG_COMM", ComponentName, strError);

                    StopNotification(ComponentName);
                    return false;
                }
            }
            else
            {
                ErrorString = "Error: Unable to tokenize Input Authentication String";
                string strError = "Data Collection failed on : " + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss") + ".\n Reason : Input Authentication String Tokenization Error.";
                WriteStatusintoRegistry(ComponentName, "GSuite", "AG_COMM", ComponentName, strError);

                StopNotification(ComponentName);
                return false;
            }
            if (outFolderPath == "")
            {
                ErrorString = "Error: Got Null Output File Path";
                string strError = "Data Collection failed on : " + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss") + ".\n Reason : Got Null Output File Path";
                WriteStatusintoRegistry(ComponentName, "GSuite", "AG_COMM", ComponentName, strError);

                StopNotification(ComponentName);
                return false;
            }

            // Drops the last seven characters of outFolderPath to get the prefix for the timestamp
            // file; for example D:\Logs\1234567 gives D:\Logs\ConnectorTimeStamp.txt. The path
            // needs at least seven characters, and this runs outside the try, so a shorter path
            // throws to the caller.
            string strTimeStampFilePath = outFolderPath.Substring(0, outFolderPath.Length - 7);
            strTimeStampFilePath += "ConnectorTimeStamp.txt";

            string strStartTime = "";
            bool IsAuditStartTimeValid = false;
            // A parsable time in the file lets collection resume from the end of the last saved
            // cycle; the time is converted to UTC in the yyyy-MM-ddTHH:mm:ssZ form the API takes.
            if (File.Exists(strTimeStampFilePath))
            {
                strStartTime = File.ReadAllText(strTimeStampFilePath);
                strStartTime.Trim();
                DateTime dt;
                if (DateTime.TryParse(strStartTime, out dt) == true)
                {
                    strStartTime = dt.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");
                    IsAuditStartTimeValid = true;
                }
            }
            // A missing file or an unparsable time both start from the current UTC time, and that
            // time is written back so a later start can resume from it.
            if(!File.Exists(strTimeStampFilePath) || !IsAuditStartTimeValid)
            {
                strStartTime = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
                if (strStartTime.Length > 0)
                {
                    File.WriteAllText(strTimeStampFilePath, strStartTime);
                }
            }

            // Same prefix as the timestamp file; WriteErrorLogs appends DllErrorLogs to it and
            // writes nothing unless that folder exists.
            string strErrorFilePath = outFolderPath.Substring(0, outFolderPath.Length - 7);
            try
            {
                // Carries the credentials into GetAccessTokenByRefreshToken and the access token
                // back out; the same object is reused for every later refresh.
                GoogleDriveArg objGoogleDriveArg = new GoogleDriveArg();
                objGoogleDriveArg.DomainName = DomainName;
                objGoogleDriveArg.ClientID = ClientID;
                objGoogleDriveArg.ClientSecret = ClientSecretKey;
                objGoogleDriveArg.StartTime = strStartTime;

                Chilkat.AuthGoogle auth = new Chilkat.AuthGoogle();
                CTokenAuth objTokenAuth = new CTokenAuth();
                objGoogleDriveArg.RefreshToken = InputRefreshToken;
                // The first token is fetched before the loop. dLastWriteTime is not reset here, so
                // refresh timing still counts from construction.
                if (!GetAccessTokenByRefreshToken(ref objGoogleDriveArg))
                {
                    ErrorString = "Error: Unable to get Access Token from Refresh token.";
                    string strError = "Data Collection failed on : " + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss") + ".\n Reason : Unable to get access token from refresh token";
                    WriteStatusintoRegistry(ComponentName, "GSuite", "AG_COMM", ComponentName, strError);

                    StopNotification(ComponentName);
                    return false;
                }
                auth.AccessToken = objGoogleDriveArg.AccessToken;
                // Built once per StartAudit, so each app's StartTime and nextPageToken carry over
                // between cycles and advance independently.
                List<AppDetails> lstAppDetails = AddInformation(objGoogleDriveArg.StartTime, outFolderPath);
                // One cycle: refresh the token if due, unlock, connect, page through every app,
                // save the cycle end time, then sleep. StopAudit is only noticed here, so stopping
                // can take up to a full cycle plus the sleep.
                while (m_bContinueAudit == true)
                {
                    // Fires on the first cycle after more than 40 minutes, or an hour, have passed
                    // since the last refresh; see CheckTimeIntervalInMin for how the span is
                    // compared.
                    if (CheckTimeIntervalInMin(40))
                    {
                        // A new AuthGoogle takes the new token; it is attached to the Rest object
                        // created later in this same cycle.
                        auth = new Chilkat.AuthGoogle();
                        objTokenAuth = new CTokenAuth();
                        objGoogleDriveArg.RefreshToken = InputRefreshToken;
                        if (!GetAccessTokenByRefreshToken(ref objGoogleDriveArg))
                        {
                            ErrorString = "Error: Unable to get Access Token from Refresh token.";
                            string strError = "Data Collection failed on : " + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss") + ".\n Reason : Unable to get access token from refresh token";
                            WriteStatusintoRegistry(ComponentName, "GSuite", "AG_COMM", ComponentName, strError);

                            StopNotification(ComponentName);
                            return false;
                        }
                        auth.AccessToken = objGoogleDriveArg.AccessToken;
                    }
                    // The Chilkat bundle is unlocked again every cycle before a Rest object is
                    // made; a failed unlock ends the audit.
                    Chilkat.Global glob = new Chilkat.Global();
                    bool success = glob.UnlockBundle("CHILKAT_UNLOCK_CODE_PLACEHOLDER");
                    if (success != true)
                    {
                        ErrorString = "Error: Chilkat Licensing Error";
                        string strError = "Data Collection failed on : " + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss") + ".\n Reason : Rest Dependent Component Licensing Error";
                        WriteStatusintoRegistry(ComponentName, "GSuite", "AG_COMM", ComponentName, strError);

                        StopNotification(ComponentName);
                        return false;
                    }

                    // A new TLS connection to googleapis.com on port 443 is opened each cycle,
                    // with auto-reconnect so later requests in the cycle can reopen it.
                    Rest restDrive = new Chilkat.Rest();
                    bool bAutoReconnect = true;
                    success = restDrive.Connect("www.googleapis.com", 443, true, bAutoReconnect);
                    if (success != true)
                    {
                        ErrorString = "Error: Unable to Connect to Google API endpoint";
                        string strError = "Data Collection failed on : " + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss") + ".\n Reason : Unable to Connect to Google API endpoint";
                        WriteStatusintoRegistry(ComponentName, "GSuite", "AG_COMM", ComponentName, strError);

                        StopNotification(ComponentName);
                        return false;
                    }
                    restDrive.SetAuthGoogle(auth);

                    // Holds the first event time from an app's first page. It is reset for each
                    // app so one app's time never becomes another app's StartTime.
                    string lastTime = "";
                    foreach (AppDetails appDetails in lstAppDetails)
                    {
                        lastTime = "";
                        // Each app gets a new folder every cycle, named by its JSONFilePath with
                        // the tick count appended directly, with no separator. The folder is
                        // created only when a non-empty page arrives.
                        string LogPath = appDetails.JSONFilePath + DateTime.Now.Ticks;
                        bool bLoop = true;
                        while (bLoop == true)
                        {
                            string strAPIURI = "";

                            // With no saved page token the query starts at the app's StartTime;
                            // with one, it asks for that page of the same query. Each page holds
                            // up to 500 events.
                            if (appDetails.nextPageToken == "" || appDetails.nextPageToken == null)
                            {
                                strAPIURI = "/admin/reports/v1/activity/users/all/applications/" + appDetails.ServiceName + "?maxResults=500&startTime=" + appDetails.StartTime;
                            }
                            else
                            {
                                strAPIURI = "/admin/reports/v1/activity/users/all/applications/" + appDetails.ServiceName + "?maxResults=500&pageToken=" + appDetails.nextPageToken + "&startTime=" + appDetails.StartTime;
                            }
                            string strGetResponse = restDrive.FullRequestNoBody("GET", strAPIURI);
                            // A non-200 status logs the error and stops paging this app for this
                            // cycle. Its nextPageToken keeps its value, so the next cycle asks for
                            // the same page again.
                            if (restDrive.ResponseStatusCode != 200)
                            {
                                WriteErrorLogs(strErrorFilePath, "Start Audit fn. :- Rest Error Response code encountered for App: " + appDetails.AppName + ". Error text: " + restDrive.LastErrorText);
                                break;
                            }
                            // An empty body ends this app's paging without moving its StartTime.
                            if (!string.IsNullOrEmpty(strGetResponse))
                            {
                                if (!Directory.Exists(LogPath))
                                {
                                    Directory.CreateDirectory(LogPath);
                                }
                                // Tick-based names keep page files in the same folder from
                                // overwriting each other.
                                string strFilePathName = LogPath + "\\Sysazo_" + DateTime.Now.Ticks;
                                string strFileNameInputString = strFilePathName + ".txt";
                                string strFileNameOutputString = strFilePathName + ".json";
                                dynamic obj = Newtonsoft.Json.JsonConvert.DeserializeObject(strGetResponse);
                                var eventDetails = obj["items"];
                                // Only the first page of a query is checked; pages reached through
                                // a page token never change lastTime.
                                if (eventDetails != null && (appDetails.nextPageToken == "" || appDetails.nextPageToken == null))
                                {
                                    // Reads the first item's id object as text and keeps the value
                                    // of its first property as the event time: the text is cut at
                                    // the first quote-comma, and the piece after the last
                                    // quote-colon-space is kept.
                                    dynamic firstEvent = Newtonsoft.Json.JsonConvert.DeserializeObject(eventDetails[0].ToString());
                                    string strEventID = firstEvent["id"].ToString();
                                    string[] arrEventID = Regex.Split(strEventID, "\",");
                                    // A single event stamped exactly at StartTime means nothing
                                    // new has arrived, so paging stops before the page is saved.
                                    // The folder created above stays empty but still gets the
                                    // marker file below.
                                    if (eventDetails.Count == 1 && appDetails.StartTime == Regex.Split(arrEventID.First(), "\": \"").Last())
                                    {
                                        break;
                                    }
                                    // Kept until the last page, when it becomes this app's next
                                    // StartTime.
                                    lastTime = Regex.Split(arrEventID.First(), "\": \"").Last();
                                }

                                // The page is written under a .txt name and then renamed to .json,
                                // so a .json file appears only after its text is fully written. If
                                // a .json of that name already exists or the rename throws, the
                                // .txt file stays.
                                File.AppendAllText(strFileNameInputString, strGetResponse);

                                try
                                {
                                    if (!File.Exists(strFileNameOutputString))
                                    {
                                        File.Move(strFileNameInputString, strFileNameOutputString);
                                    }
                                }
                                catch (Exception ex)
                                {

                                }
                                // Each saved page updates two registry values: a success message
                                // under the AG_COMM node and the bare time under the DP_DB node.
                                string strCurDateTime = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
                                string strStatus = "Data Collection Successful on : " + strCurDateTime;
                                WriteStatusintoRegistry(ComponentName, "GSuite", "AG_COMM", ComponentName, strStatus);
                                WriteStatusintoRegistry(ComponentName, "GSuite", "DP_DB", "DP_DB", strCurDateTime);
                                // A missing nextPageToken reads as null, which ends this app's
                                // paging just below.
                                appDetails.nextPageToken = obj["nextPageToken"];
                                if (appDetails.nextPageToken == "" || appDetails.nextPageToken == null)
                                {
                                    // Moves the captured time forward by one millisecond and
                                    // writes it with milliseconds, so the next query starts just
                                    // after the event already collected; for example
                                    // ...T10:15:30.250Z becomes ...T10:15:30.251Z.
                                    if (lastTime != "")
                                    {
                                        string strTime = lastTime;
                                        strTime.Trim();
                                        DateTime dt;
                                        if (DateTime.TryParse(strTime, out dt) == true)
                                        {
                                            dt = dt.AddMilliseconds(1);
                                            strTime = dt.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
                                            lastTime = strTime;
                                        }
                                    }
                                    // If no time was captured, for example when the first page had
                                    // no items, StartTime stays where it was.
                                    if (lastTime != "")
                                    {
                                        appDetails.StartTime = lastTime;
                                    }
                                    bLoop = false;
                                }
                            }
                            else
                            {
                                bLoop = false;
                            }
                            // A Chilkat-level failure on this request logs the error text and
                            // stops paging this app for the cycle.
                            if (!restDrive.LastMethodSuccess)
                            {
                                WriteErrorLogs(strErrorFilePath, "Start Audit fn. :- Rest Last method call failure  encountered for App: " + appDetails.AppName + ". Error text: " + restDrive.LastErrorText);
                                break;
                            }
                        }
                        // When an app's paging ends for the cycle, its folder gets DeleteFlag.txt
                        // containing Delete, written only once; folders that were never created
                        // get no marker.
                        if (Directory.Exists(LogPath))
                        {
                            string strEnumerateFlagFile = LogPath + "\\DeleteFlag.txt";
                            if (!File.Exists(strEnumerateFlagFile))
                            {
                                File.AppendAllText(strEnumerateFlagFile, "Delete");
                            }
                        }
                    }

                    // The cycle end time is saved as the resume point for a later start; the next
                    // cycle in this run is driven by the per-app StartTimes held in memory.
                    strStartTime = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
                    if (strStartTime.Length > 0)
                    {
                        File.WriteAllText(strTimeStampFilePath, strStartTime);
                    }
                    // Five-minute pause between cycles, followed by a forced collection.
                    Thread.Sleep(300000);
                    GC.Collect();
                }
            }
            catch (Exception ex)
            {
                // Any exception in the loop ends the audit: the full text goes to ErrorString and
                // a generic reason goes to the registry.
                ErrorString = ex.ToString();
                string strError = "Data Collection failed on : " + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss") + ".\n Reason : Exception encountered in Connector Section";
                WriteStatusintoRegistry(ComponentName, "GSuite", "AG_COMM", ComponentName, strError);

                StopNotification(ComponentName);
                return false;
            }
            // Reached only after StopAudit. Deleting the file makes the next StartAudit begin from
            // the current time.
            if (File.Exists(strTimeStampFilePath))
            {
                File.Delete(strTimeStampFilePath);
            }
            StopNotification(ComponentName);
                return true;
        }

        /// <summary>
        /// Only clears the run flag and returns at once; StartAudit may still be paging or sleeping
        /// until it reaches its next cycle check.
        /// </summary>
        public bool StopAudit()
        {
            m_bContinueAudit = false;

            return true;
        }

        /// <summary>
        /// One-shot collection of login and calendar events for a fixed window ending ten minutes
        /// ago, written to a new tick-named folder under outFolderPath. Returns "Success" or an
        /// "Error: ..." message and does not touch ErrorString, the registry or StopNotification.
        /// </summary>
        public string CollectDelayedEvents(string authenticationString, string outFolderPath)
        {
            string strReturnValue = "Success";
            string strDomainName = "";
            string strClientID = "";
            string strSecretKey = "";
            string strRefreshToken = "";
            // Checked before the window folder is made, so an empty path creates nothing.
            if (outFolderPath == "")
            {
                strReturnValue = "Error: Got Null Output File Path";
                return strReturnValue;
            }
            // The folder is created before the remaining checks, so every later error path appends
            // DeleteFlag.txt to it before returning.
            string LogPath = outFolderPath + "\\" + DateTime.Now.Ticks.ToString();
            if (!Directory.Exists(LogPath))
            {
                Directory.CreateDirectory(LogPath);
            }
            string strEnumerateFlagFile = LogPath + "\\DeleteFlag.txt";
            string strTimeFilePath = LogPath + "\\TimeFile.txt";

            // The window is three hours wide and ends ten minutes before now, in UTC; at 12:00:00Z
            // it runs from 08:50:00Z to 11:50:00Z.
            string strStartTime = DateTime.UtcNow.AddHours(-3).AddMinutes(-10).ToString("yyyy-MM-ddTHH:mm:ssZ");
            string strEndTime = DateTime.UtcNow.AddMinutes(-10).ToString("yyyy-MM-ddTHH:mm:ssZ");
            // TimeFile.txt stores the window start and end on two lines, written before any check
            // can fail.
            File.AppendAllText(strTimeFilePath, strStartTime);
            File.AppendAllText(strTimeFilePath, "\r\n");
            File.AppendAllText(strTimeFilePath, strEndTime);
            if (pingCloud() != IPStatus.Success)
            {
                strReturnValue = "Error: Failed to ping GSuite";
                File.AppendAllText(strEnumerateFlagFile, "Delete");
                return strReturnValue;
            }
            if (authenticationString == "")
            {
                strReturnValue = "Error: Got Null Authentication String";
                File.AppendAllText(strEnumerateFlagFile, "Delete");
                return strReturnValue;
            }
            // Same position-based four-value parse as StartAudit, but into locals, so the instance
            // fields are left unchanged.
            string[] sep = { "<DomainName>", "</DomainName>", "<ClientID>", "</ClientID>", "<SecretKey>", "</SecretKey>", "<RefreshToken>", "</RefreshToken>" };
            string[] arrDetails = authenticationString.Split(sep, StringSplitOptions.RemoveEmptyEntries);
            if (arrDetails.Length == 4)
            {
                strDomainName = arrDetails[0];
                strClientID = arrDetails[1];
                strSecretKey = arrDetails[2];
                strRefreshToken = arrDetails[3];
                if (strRefreshToken == "")
                {
                    strReturnValue = "Error: Null Refresh Token Received";
                    File.AppendAllText(strEnumerateFlagFile, "Delete");
                    return strReturnValue;
                }
            }
            else
            {
                strReturnValue = "Error: Unable to tokenize Input Authentication String";
                File.AppendAllText(strEnumerateFlagFile, "Delete");
                return strReturnValue;
            }
            try
            {
                GoogleDriveArg objGoogleDriveArg = new GoogleDriveArg();
                objGoogleDriveArg.DomainName = strDomainName;
                objGoogleDriveArg.ClientID = strClientID;
                objGoogleDriveArg.ClientSecret = strSecretKey;
                Chilkat.AuthGoogle auth = new Chilkat.AuthGoogle();
                CTokenAuth objTokenAuth = new CTokenAuth();
                objGoogleDriveArg.RefreshToken = strRefreshToken;
                // The refresh token is exchanged once for the whole pass; there is no refresh
                // later in this method.
                if (!GetAccessTokenByRefreshToken(ref objGoogleDriveArg))
                {
                    strReturnValue = "Error: Unable to get Access token from refresh token.";
                    File.AppendAllText(strEnumerateFlagFile, "Delete");
                    return strReturnValue;
                }
                auth.AccessToken = objGoogleDriveArg.AccessToken;
                Chilkat.Global glob = new Chilkat.Global();
                bool success = glob.UnlockBundle("CHILKAT_UNLOCK_CODE_PLACEHOLDER");
                if (success != true)
                {
                    strReturnValue = "Error: Chilkat Licensing Error.";
                    File.AppendAllText(strEnumerateFlagFile, "Delete");
                    return strReturnValue;
                }
                Rest restDrive = new Chilkat.Rest();
                bool bAutoReconnect = true;
                success = restDrive.Connect("www.googleapis.com", 443, true, bAutoReconnect);
                if (success != true)
                {
                    strReturnValue = "Error: Unable to Connect to Google API endpoint";
                    File.AppendAllText(strEnumerateFlagFile, "Delete");
                    return strReturnValue;
                }
                restDrive.SetAuthGoogle(auth);

                #region Enumeatre login activity
                // Login events: pages of up to 500 bounded by both startTime and endTime,
                // following nextPageToken until it is absent.
                bool bLoop = true;
                string nextPageToken = "";

                while (bLoop)
                {
                    string strAPIURI = "";
                    if (nextPageToken == "")
                    {
                        strAPIURI = "/admin/reports/v1/activity/users/all/applications/login?maxResults=500&startTime=" + strStartTime + "&endTime=" + strEndTime;
                    }
                    else
                    {
                        strAPIURI = "/admin/reports/v1/activity/users/all/applications/login?maxResults=500&pageToken=" + nextPageToken + "&startTime=" + strStartTime + "&endTime=" + strEndTime;
                    }
                    string strGetResponse = restDrive.FullRequestNoBody("GET", strAPIURI);
                    // Any non-200 page abandons the whole collection, including the calendar pass
                    // below, and marks the folder.
                    if (restDrive.ResponseStatusCode != 200)
                    {
                        strReturnValue = "Error: REST Error response Code";
                        File.AppendAllText(strEnumerateFlagFile, "Delete");
                        return strReturnValue;
                    }
                    if (!string.IsNullOrEmpty(strGetResponse))
                    {
                        string strFilePathName = LogPath + "\\Sysazo_" + DateTime.Now.Ticks;
                        string strFileNameInputString = strFilePathName + ".txt";
                        string strFileNameOutputString = strFilePathName + ".json";
                        // Each page is saved as .txt and then renamed to .json, as in StartAudit,
                        // before the page token is read from the same response.
                        File.AppendAllText(strFileNameInputString, strGetResponse);
                        try
                        {
                            if (!File.Exists(strFileNameOutputString))
                            {
                                File.Move(strFileNameInputString, strFileNameOutputString);
                            }
                        }
                        catch (Exception ex)
                        {

                        }
                        // A missing nextPageToken reads as null and ends the loop.
                        dynamic obj = Newtonsoft.Json.JsonConvert.DeserializeObject(strGetResponse);
                        nextPageToken = obj["nextPageToken"];
                        if (nextPageToken == "" || nextPageToken == null)
                        {
                            bLoop = false;
                        }
                    }
                    else
                    {
                        bLoop = false;
                    }
                    if (!restDrive.LastMethodSuccess)
                    {
                        strReturnValue = "Error: REST Last Method Failure encountered";
                        File.AppendAllText(strEnumerateFlagFile, "Delete");
                        return strReturnValue;
                    }
                }
                #endregion
                #region Enumerate calendar activity
                // Calendar events use the same window and paging; the page token is cleared so the
                // last login token is not reused.
                bLoop = true;
                nextPageToken = "";

                while (bLoop)
                {
                    string strAPIURI = "";
                    if (nextPageToken == "")
                    {
                        strAPIURI = "/admin/reports/v1/activity/users/all/applications/calendar?maxResults=500&startTime=" + strStartTime + "&endTime=" + strEndTime;
                    }
                    else
                    {
                        strAPIURI = "/admin/reports/v1/activity/users/all/applications/calendar?maxResults=500&pageToken=" + nextPageToken + "&startTime=" + strStartTime + "&endTime=" + strEndTime;
                    }
                    string strGetResponse = restDrive.FullRequestNoBody("GET", strAPIURI);
                    if (restDrive.ResponseStatusCode != 200)
                    {
                        strReturnValue = "Error: REST Error response Coce";
                        File.AppendAllText(strEnumerateFlagFile, "Delete");
                        return strReturnValue;
                    }
                    if (!string.IsNullOrEmpty(strGetResponse))
                    {
                        string strFilePathName = LogPath + "\\Sysazo_" + DateTime.Now.Ticks;
                        string strFileNameInputString = strFilePathName + ".txt";
                        string strFileNameOutputString = strFilePathName + ".json";
                        File.AppendAllText(strFileNameInputString, strGetResponse);
                        try
                        {
                            if (!File.Exists(strFileNameOutputString))
                            {
                                File.Move(strFileNameInputString, strFileNameOutputString);
                            }
                        }
                        catch (Exception ex)
                        {

                        }
                        dynamic obj = Newtonsoft.Json.JsonConvert.DeserializeObject(strGetResponse);
                        nextPageToken = obj["nextPageToken"];
                        if (nextPageToken == "" || nextPageToken == null)
                        {
                            bLoop = false;
                        }
                    }
                    else
                    {
                        bLoop = false;
                    }
                    if (!restDrive.LastMethodSuccess)
                    {
                        strReturnValue = "Error: REST Last Method Failure encountered";
                        File.AppendAllText(strEnumerateFlagFile, "Delete");
                        return strReturnValue;
                    }
                }
                #endregion
                // On success the folder is marked only if no earlier path has marked it.
                if (!File.Exists(strEnumerateFlagFile))
                {
                    File.AppendAllText(strEnumerateFlagFile, "Delete");
                }
            }
            catch (Exception ex)
            {
                // Exceptions are reported only as this generic message, and the folder is still
                // marked.
                strReturnValue = "Error: Exception caught while collecting delayed logs";
                File.AppendAllText(strEnumerateFlagFile, "Delete");
                return strReturnValue;
            }
            GC.Collect();
            return strReturnValue;
        }
        #endregion

        /// <summary>
        /// Checks a ClientID and SecretKey pair by running the interactive sign-in in
        /// TwoStepVerification and then reading one drive activity record. On success the sign-in's
        /// refresh token is left in RefreshToken for the caller to keep; every failure leaves a
        /// user-facing message in ErrorString and returns false.
        /// </summary>
        public bool ValidateAuthentication(string authenticationString)
        {

            // Defaults are set first so a caller never sees values left over from an earlier call.
            ErrorString = "Error: Unknown";
            RefreshToken = "";
            string strClientID = "";
            string strSecretKey = "";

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
            // Only two tags are stripped here, so the string must split into exactly the client id
            // and the secret, with no domain or token.
            string[] sep = { "<ClientID>", "</ClientID>", "<SecretKey>", "</SecretKey>" };
            string[] arrDetails = authenticationString.Split(sep, StringSplitOptions.RemoveEmptyEntries);
            if (arrDetails.Length == 2)
            {
                strClientID = arrDetails[0];
                strSecretKey = arrDetails[1];
            }
            else
            {
                ErrorString = "Please validate the information.";          
                return false;
            }
            GoogleDriveArg objGoogleDriveArg = new GoogleDriveArg();
            objGoogleDriveArg.ClientID = strClientID;
            objGoogleDriveArg.ClientSecret = strSecretKey;
            try
            {
                Chilkat.Global glob = new Chilkat.Global();
                bool success = glob.UnlockBundle("CHILKAT_UNLOCK_CODE_PLACEHOLDER");
                if (success != true)
                {
                    ErrorString = "License failure, Please contact sales@vendor.example.";

                    return false;
                }

                Chilkat.AuthGoogle auth = new Chilkat.AuthGoogle();
                // Blocks while the browser sign-in runs, up to about two minutes; the result comes
                // back through ObjError and AccessToken on the argument.
                TwoStepVerification(ref objGoogleDriveArg);
                // TwoStepVerification leaves "Success" in strErrorMessage only when it got an
                // access token.
                if (objGoogleDriveArg.ObjError.strErrorMessage != "Success")
                {
                    ErrorString = "Please validate the information.";
                    return false;
                }
                auth.AccessToken = objGoogleDriveArg.AccessToken;

                Rest restDrive = new Chilkat.Rest();
                bool bAutoReconnect = true;
                success = restDrive.Connect("www.googleapis.com", 443, true, bAutoReconnect);
                restDrive.SetAuthGoogle(auth);
                // A one-record query against the drive activity report shows that the token can
                // read reports; only the status is checked and the body is ignored.
                restDrive.FullRequestNoBody("GET", "/admin/reports/v1/activity/users/all/applications/drive?maxResults=1");
                if (!restDrive.LastMethodSuccess || restDrive.ResponseStatusCode != 200)
                {
                    ErrorString = "Please validate the information.";
                    return false;
                }
            }
            catch (Exception ex)
            {
                ErrorString = "Please validate the information.";
                return false;
            }
            // Copied only after the probe succeeds.
            RefreshToken = objGoogleDriveArg.RefreshToken;
            return true;
        }

        /// <summary>
        /// Runs an OAuth2 authorization-code sign-in with PKCE through Chilkat: the OAuth2 object
        /// listens on a local port for the redirect while Internet Explorer shows the consent page,
        /// and this method polls for the token. strErrorMessage stays "Success" only when
        /// AccessToken and RefreshToken were copied onto the argument.
        /// </summary>
        public void TwoStepVerification(ref GoogleDriveArg ObjGoogleDriveArg)
        {
            Chilkat.OAuth2 oauth2 = new Chilkat.OAuth2();
            ObjGoogleDriveArg.ObjError = new ErrorDetail();
            ObjGoogleDriveArg.ObjError.strErrorMessage = "Success";
            try
            {
                Chilkat.Global glob = new Chilkat.Global();
                bool success = glob.UnlockBundle("CHILKAT_UNLOCK_CODE_PLACEHOLDER");
                if (success != true)
                {
                    ObjGoogleDriveArg.ObjError.strErrorMessage = "Please validate the licensing";
                    return;
                }
                // Searches upward from 55568 for a port with no local connection or listener; a
                // return of 0 means none was found.
                int freePort = PortIsFreeOrNot(55568);
                if (freePort == 0)
                {
                    ObjGoogleDriveArg.ObjError.strErrorMessage = "Unable to get a free port";
                    return;
                }
                oauth2.ListenPort = freePort;
                oauth2.AuthorizationEndpoint = "https://accounts.google.com/o/oauth2/v2/auth";
                oauth2.TokenEndpoint = "https://www.googleapis.com/oauth2/v4/token";
                oauth2.ClientId = ObjGoogleDriveArg.ClientID;
                oauth2.ClientSecret = ObjGoogleDriveArg.ClientSecret;
                oauth2.CodeChallenge = true;
                oauth2.CodeChallengeMethod = "S256";
                // The scopes are joined with literal plus signs.
                oauth2.Scope = "https://www.googleapis.com/auth/admin.reports.audit.readonly+https://www.googleapis.com/auth/admin.directory.user+" +
                     "https://www.googleapis.com/auth/contacts.readonly+https://www.googleapis.com/auth/admin.directory.group+https://www.googleapis.com/auth/admin.directory.user+" +
                     "https://www.googleapis.com/auth/drive+https://www.googleapis.com/auth/drive+https://sites.google.com/feeds+https://www.googleapis.com/auth/admin.directory.rolemanagement.readonly+" +
                     "https://www.googleapis.com/auth/admin.directory.rolemanagement+https://www.googleapis.com/auth/admin.directory.group.member+https://www.google.com/m8/feeds";

                string strLauncherURL = oauth2.StartAuth();
                // StartAuth's URL carries those plus signs as %2B; turning them back into + makes
                // the browser URL send them as scope separators.
                strLauncherURL = System.Text.RegularExpressions.Regex.Replace(strLauncherURL, "%2B", "+");
                Process p = new Process();
                // On 64-bit Windows the 32-bit Internet Explorer under Program Files (x86) is
                // started. The path is fixed, so if the browser is missing, Start throws into the
                // outer catch.
                if (Environment.Is64BitOperatingSystem)
                {
                    p.StartInfo.FileName = @"C:\Program Files (x86)\Internet Explorer\iexplore.exe";
                }
                else
                {
                    p.StartInfo.FileName = @"C:\Program Files\Internet Explorer\iexplore.exe";
                }
                p.StartInfo.Arguments = strLauncherURL;
                p.Start();
                // Checks for the token at once and after each 10-second sleep, giving up after 12
                // sleeps, about 120 seconds. The process refresh is wrapped because the browser
                // may already have exited.
                int iIterator = 0;
                while (true)
                {
                    try
                    {
                        p.Refresh();
                        var a = p.HasExited;
                    }
                    catch (Exception ex)
                    { }
                    if (iIterator == 12 || (oauth2.AccessToken != "" && oauth2.AccessToken != null))
                    {
                        break;
                    }
                    Thread.Sleep(10000);
                    ++iIterator;
                }
                try
                {
                    // Each close attempt is wrapped separately, since the browser process may
                    // already be gone.
                    p.CloseMainWindow();
                }
                catch (Exception ex)
                {

                }
                try
                {
                    p.Close();
                }
                catch (Exception ex)
                {

                }

                // The wait may end without a sign-in: no access token then means failure too.
                if (oauth2.LastMethodSuccess != true || oauth2.AccessToken == "" || oauth2.AccessToken == null)
                {
                    // Chilkat's LastErrorText replaces "Success" as the failure message.
                    ObjGoogleDriveArg.ObjError.strErrorMessage = oauth2.LastErrorText;
                    oauth2.Dispose();
                    return;
                }
                // Both tokens are copied only on success; ValidateAuthentication later publishes
                // the refresh token.
                ObjGoogleDriveArg.AccessToken = oauth2.AccessToken;
                ObjGoogleDriveArg.RefreshToken = oauth2.RefreshToken;
            }
            catch (Exception ex)
            {
                ObjGoogleDriveArg.ObjError.strErrorMessage = ex.ToString();
                oauth2.Dispose();
                return;
            }
            oauth2.Dispose();
        }

        /// <summary>
        /// Returns the first candidate port that no active local TCP connection uses and no
        /// listener holds, or 0 after ten tries or on any error. PortID grows by the loop index on
        /// each pass, so from 55568 the candidates are 55568, 55569, 55571, 55574, 55578 and so on,
        /// up to 55613.
        /// </summary>
        public int PortIsFreeOrNot(int PortID)
        {
            try
            {
                // The connection and listener snapshots are taken once, before the tries, so a
                // port taken after this point is not seen.
                IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
                TcpConnectionInformation[] tcpConnInfoArray = ipGlobalProperties.GetActiveTcpConnections();
                IPEndPoint[] tcpListeners = ipGlobalProperties.GetActiveTcpListeners();
                for (int i = 0; i < 10; i++) //10 attempts to see if next port is free
                {
                    // Here isAvailable set to true means the port is in use; if it is still false
                    // after both checks, the port is returned.
                    bool isAvailable = false;
                    PortID += i;
                    foreach (TcpConnectionInformation tcpi in tcpConnInfoArray)
                    {
                        if (tcpi.LocalEndPoint.Port == PortID)
                        {
                            isAvailable = true;
                            break;
                        }
                    }
                    if (tcpListeners.Any(obj => obj.Port == PortID))
                    {
                        isAvailable = true;
                    }
                    if (isAvailable == false)
                    {
                        return PortID;
                    }
                }
                return 0;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Counts non-suspended users of the credential string's domain across all directory pages
        /// and returns the count as text. The result is empty on any failure and also when no
        /// active user is found, because the count is only written when a user is added; for
        /// example, three users with one suspended give "2".
        /// </summary>
        public string GetUsersDetail(string authenticationString)
        {
            // Error logs for this method go under the entry assembly's folder, not an output path.
            string currentPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

            string strTotalAccCount = "";
            List<UserDetails> lstUserDetails = new List<UserDetails>();
            try
            {
                if (authenticationString != "")
                {
                    string[] sep = { "<DomainName>", "</DomainName>", "<ClientID>", "</ClientID>", "<SecretKey>", "</SecretKey>", "<RefreshToken>", "</RefreshToken>" };
                    string[] arrDetails = authenticationString.Split(sep, StringSplitOptions.RemoveEmptyEntries);
                    string strDomainName = "";
                    string strClientID = "";
                    string strSecretKey = "";
                    string strRefreshToken = "";
                    if (arrDetails.Length == 4)
                    {
                        strDomainName = arrDetails[0];
                        strClientID = arrDetails[1];
                        strSecretKey = arrDetails[2];
                        strRefreshToken = arrDetails[3];
                        if (strRefreshToken != "" && strDomainName != "")
                        {
                            Chilkat.Global glob = new Chilkat.Global();
                            bool success = glob.UnlockBundle("CHILKAT_UNLOCK_CODE_PLACEHOLDER");
                            if (success == true)
                            {
                                GoogleDriveArg objGoogleDriveArg = new GoogleDriveArg();
                                objGoogleDriveArg.DomainName = strDomainName;
                                objGoogleDriveArg.ClientID = strClientID;
                                objGoogleDriveArg.ClientSecret = strSecretKey;
                                Chilkat.AuthGoogle auth = new Chilkat.AuthGoogle();
                                CTokenAuth objTokenAuth = new CTokenAuth();
                                objGoogleDriveArg.RefreshToken = strRefreshToken;
                                if (GetAccessTokenByRefreshToken(ref objGoogleDriveArg))
                                {
                                    auth.AccessToken = objGoogleDriveArg.AccessToken;
                                    Chilkat.Rest restDrive = new Chilkat.Rest();
                                    bool bAutoReconnect = true;
                                    success = restDrive.Connect("www.googleapis.com", 443, true, bAutoReconnect);
                                    if (success == true)
                                    {
                                        restDrive.SetAuthGoogle(auth);
                                        // The users come a page at a time; every page is counted.
                                        string strPageToken = "";
                                        do
                                        {
                                            // The first request has no pageToken; each later
                                            // request passes the token from the previous page.
                                            string strGetResponse = restDrive.FullRequestNoBody("GET", "/admin/directory/v1/users?domain=" + objGoogleDriveArg.DomainName
                                                + (string.IsNullOrEmpty(strPageToken) ? "" : "&pageToken=" + strPageToken));
                                            if (restDrive.ResponseStatusCode == 200)
                                            {
                                                dynamic obj = Newtonsoft.Json.JsonConvert.DeserializeObject(strGetResponse);
                                                var users = obj["users"];
                                                foreach (var item in users)
                                                {
                                                    UserDetails objUserDetails = new UserDetails() { primaryEmail = item["primaryEmail"] };
                                                    // Only users whose suspended field equals "False"
                                                    // are counted.
                                                    if (item["suspended"] == "False")
                                                    {
                                                        lstUserDetails.Add(objUserDetails);
                                                        strTotalAccCount = lstUserDetails.Count.ToString();
                                                    }
                                                }
                                                // An absent nextPageToken ends the loop.
                                                strPageToken = obj["nextPageToken"];
                                            }
                                            else
                                            {
                                                // A non-200 page stops paging; users counted up to
                                                // that point are still returned.
                                                WriteErrorLogs(currentPath, "Exception encountered in GetUsersDetails function. Error: Rest Error Response code encountered.");
                                                break;
                                            }
                                        } while (!string.IsNullOrEmpty(strPageToken));

                                    }
                                    else
                                    {
                                        WriteErrorLogs(currentPath, "Exception encountered in GetUsersDetails function. Error: Rest.Connect Call Failure");
                                    }

                                   
                                }
                                else
                                {
                                    WriteErrorLogs(currentPath, "Exception encountered in GetUsersDetails function. Error: Unable to get Access Token From Refresh Token.");
                                }
                                
                            }
                            else
                            {
                                WriteErrorLogs(currentPath, "Exception encountered in GetUsersDetails function. Error: Chilkat Licensing Failure");
                            }
                                        
                        }
                        else
                        {
                            WriteErrorLogs(currentPath, "Exception encountered in GetUsersDetails function. Error: NUll Domain Name or Refresh Token resolved from input Authentication string");
                        }
                        
                    }
                    else
                    {
                        WriteErrorLogs(currentPath, "Exception encountered in GetUsersDetails function. Error: Input Authentication was not been tokenized properly");
                    }
                    
                }
                else
                {
                    WriteErrorLogs(currentPath, "Exception encountered in GetUsersDetails function. Error: Null Input Authentication string");
                }
            }
            catch (Exception ex)
            {
                WriteErrorLogs(currentPath, "Exception encountered in GetUsersDetails function. Error: " + ex.ToString());
            }

            return strTotalAccCount;
        }

        #region Local Function
        public IPStatus pingCloud()
        {
            try
            {
                Ping pingSender = new Ping();
                string strPingHost = "www.google.com";
                byte[] buffer = new byte[32];
                int timeout = 3000;
                PingOptions pingOptions = new PingOptions();
                PingReply reply = pingSender.Send(strPingHost, timeout, buffer, pingOptions);
                if (reply.Status == IPStatus.TimedOut)
                {
                    reply = pingSender.Send(strPingHost, timeout, buffer, pingOptions);
                    if (reply.Status == IPStatus.TimedOut)
                    {
                        reply = pingSender.Send(strPingHost, timeout, buffer, pingOptions);
                    }
                }
                return reply.Status;
            }
            catch (Exception ex)
            {
                return IPStatus.BadDestination;
            }
        }

        /// <summary>
        /// Walks HKLM Software, then the suite key nested twice under the same name, then ActLogs,
        /// component, type and node, creating each level if missing, and stores strKeyValue as a
        /// string value named strKeyName. Needs write access to HKLM, and always returns true.
        /// </summary>
        public bool WriteStatusintoRegistry(string strComponentName, string strComponentType, string strNode, string strKeyName, string strKeyValue)
        {
            if (Environment.Is64BitOperatingSystem)
            {
                Microsoft.Win32.RegistryKey regKey;
                regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node", true);
                // CreateSubKey opens a key that already exists, so repeated calls just overwrite
                // the final value.
                regKey.CreateSubKey(@"SysazoAuditor Suite");

                regKey = regKey.OpenSubKey(@"SysazoAuditor Suite", true);
                regKey.CreateSubKey(@"SysazoAuditor Suite");

                regKey = regKey.OpenSubKey(@"SysazoAuditor Suite", true);
                regKey.CreateSubKey(@"ActLogs");

                regKey = regKey.OpenSubKey(@"ActLogs", true);
                regKey.CreateSubKey(strComponentName);

                regKey = regKey.OpenSubKey(strComponentName, true);
                regKey.CreateSubKey(strComponentType);

                regKey = regKey.OpenSubKey(strComponentType, true);
                regKey.CreateSubKey(strNode);

                regKey = regKey.OpenSubKey(strNode, true);
                regKey.SetValue(strKeyName, strKeyValue);
            }
            else
            {
                // The 32-bit branch walks the same chain, rooted at Software instead of
                // SOFTWARE\Wow6432Node.
                Microsoft.Win32.RegistryKey regKey;
                regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software", true);
                regKey.CreateSubKey(@"SysazoAuditor Suite");

                regKey = regKey.OpenSubKey(@"SysazoAuditor Suite", true);
                regKey.CreateSubKey(@"SysazoAuditor Suite");

                regKey = regKey.OpenSubKey(@"SysazoAuditor Suite", true);
                regKey.CreateSubKey(@"ActLogs");

                regKey = regKey.OpenSubKey(@"ActLogs", true);
                regKey.CreateSubKey(strComponentName);

                regKey = regKey.OpenSubKey(strComponentName, true);
                regKey.CreateSubKey(strComponentType);

                regKey = regKey.OpenSubKey(strComponentType, true);
                regKey.CreateSubKey(strNode);

                regKey = regKey.OpenSubKey(strNode, true);
                regKey.SetValue(strKeyName, strKeyValue);
            }
            return true;
        }
        
        /// <summary>
        /// Posts a form-encoded refresh_token grant to the Google token endpoint and stores
        /// access_token from the JSON reply on the argument; RefreshToken itself is not replaced. A
        /// non-success HTTP status makes GetResponse throw, so that failure lands in the catch,
        /// which fills ObjError and returns false.
        /// </summary>
        public bool GetAccessTokenByRefreshToken(ref GoogleDriveArg ObjGoogleDriveArg)
        {
            try
            {
                Chilkat.Global glob = new Chilkat.Global();
                bool success = glob.UnlockBundle("CHILKAT_UNLOCK_CODE_PLACEHOLDER");
                // A failed unlock returns false without setting ObjError.
                if (success != true)
                {
                    return false;
                }

                WebRequest WebReq = WebRequest.Create(@"https://www.googleapis.com/oauth2/v4/token");
                WebReq.Method = "POST";
                string Param = "grant_type=refresh_token&client_id=" + ObjGoogleDriveArg.ClientID + "&client_secret=" + ObjGoogleDriveArg.ClientSecret
                            + "&refresh_token=" + ObjGoogleDriveArg.RefreshToken;
                byte[] byteArray = Encoding.UTF8.GetBytes(Param);
                WebReq.ContentType = "application/x-www-form-urlencoded";
                // ContentLength is the UTF-8 byte count, written in one piece to the request
                // stream before the response is read.
                WebReq.ContentLength = byteArray.Length;
                Stream dataStream = WebReq.GetRequestStream();
                dataStream.Write(byteArray, 0, byteArray.Length);
                dataStream.Close();
                WebResponse response = WebReq.GetResponse();
                dataStream = response.GetResponseStream();
                var sr = new StreamReader(dataStream);
                var responseString = sr.ReadToEnd();
                dynamic deserializedObject = Newtonsoft.Json.JsonConvert.DeserializeObject(responseString);
                ObjGoogleDriveArg.AccessToken = deserializedObject["access_token"];
                sr.Close();
                dataStream.Close();
                response.Close();
            }
            catch (Exception ex)
            {
                ObjGoogleDriveArg.ObjError.bIsSuccess = false;
                ObjGoogleDriveArg.ObjError.strErrorMessage = ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fires, and restarts the clock, when the Minutes part of the elapsed time is greater than
        /// the interval or its Hours part is at least 1. Minutes runs from 0 to 59, so with 40: 35
        /// minutes gives false, 45 gives true, and 1 h 5 min gives true through Hours.
        /// </summary>
        private bool CheckTimeIntervalInMin(int iTimeIntervalInMin)
        {
            bool bFlag = false;
            try
            {
                TimeSpan span = DateTime.Now - dLastWriteTime;
                if (span.Minutes > iTimeIntervalInMin || span.Hours >= 1)
                {
                    bFlag = true;
                    dLastWriteTime = DateTime.Now;
                }

            }
            catch (Exception ex)
            { }
            return bFlag;
        }

        /// <summary>
        /// Builds the eleven report applications that StartAudit polls, each with the shared start
        /// time and an output folder under JSONFilePath. AppName names the folder and appears in
        /// log entries, while ServiceName is the application segment of the request path; Hangouts
        /// maps to chat.
        /// </summary>
        private List<AppDetails> AddInformation(string StartTime, string JSONFilePath)
        {
            List<AppDetails> lstAppDetails = new List<AppDetails>();
            try
            {
                AppDetails app = new AppDetails();
                app.AppName = "Admin";
                app.ServiceName = "admin";
                app.JSONFilePath = JSONFilePath + "\\Admin";
                app.StartTime = StartTime;
                lstAppDetails.Add(app);

                app = new AppDetails();
                app.AppName = "Login";
                app.ServiceName = "login";
                app.JSONFilePath = JSONFilePath + "\\Login";
                app.StartTime = StartTime;
                lstAppDetails.Add(app);

                app = new AppDetails();
                app.AppName = "SAML";
                app.ServiceName = "saml";
                app.JSONFilePath = JSONFilePath + "\\SAML";
                app.StartTime = StartTime;
                lstAppDetails.Add(app);

                app = new AppDetails();
                app.AppName = "Drive";
                app.ServiceName = "drive";
                app.JSONFilePath = JSONFilePath + "\\Drive";
                app.StartTime = StartTime;
                lstAppDetails.Add(app);
                
                app = new AppDetails();
                app.AppName = "Calendar";
                app.ServiceName = "calendar";
                app.JSONFilePath = JSONFilePath + "\\Calendar";
                app.StartTime = StartTime;
                lstAppDetails.Add(app);

                app = new AppDetails();
                app.AppName = "Mobile";
                app.ServiceName = "mobile";
                app.JSONFilePath = JSONFilePath + "\\Mobile";
                app.StartTime = StartTime;
                lstAppDetails.Add(app);

                app = new AppDetails();
                app.AppName = "Token";
                app.ServiceName = "token";
                app.JSONFilePath = JSONFilePath + "\\Token";
                app.StartTime = StartTime;
                lstAppDetails.Add(app);

                app = new AppDetails();
                app.AppName = "Groups";
                app.ServiceName = "groups";
                app.JSONFilePath = JSONFilePath + "\\Groups";
                app.StartTime = StartTime;
                lstAppDetails.Add(app);

                app = new AppDetails();
                app.AppName = "Hangouts";
                app.ServiceName = "chat";
                app.JSONFilePath = JSONFilePath + "\\Hangouts";
                app.StartTime = StartTime;
                lstAppDetails.Add(app);

                app = new AppDetails();
                app.AppName = "GPlus";
                app.ServiceName = "gplus";
                app.JSONFilePath = JSONFilePath + "\\GPlus";
                app.StartTime = StartTime;
                lstAppDetails.Add(app);

                app = new AppDetails();
                app.AppName = "rules";
                app.ServiceName = "rules";
                app.JSONFilePath = JSONFilePath + "\\rules";
                app.StartTime = StartTime;
                lstAppDetails.Add(app);
            }
            catch (Exception ex)
            { }
            return lstAppDetails;
        }

        /// <summary>
        /// Appends the message between Error separator lines to DllActivityLogs.txt inside a
        /// DllErrorLogs subfolder of ComponentFolderPath. Nothing is written unless that folder
        /// already exists, and it is never created here.
        /// </summary>
        public void WriteErrorLogs(string ComponentFolderPath, string strLog)
        {
            string ErrorLogFolderPath = ComponentFolderPath + "\\DllErrorLogs";
            if (Directory.Exists(ErrorLogFolderPath))
            {
                ErrorLogFolderPath = ErrorLogFolderPath + "\\" + "DllActivityLogs.txt";

                string strError = "\n-------------------------------Error------------------------\n";
                strError += strLog;
                strError += "\n-----------------------------Error-----------------------------\n\n";

                File.AppendAllText(ErrorLogFolderPath, strError);
            }
        }

        #endregion

    }
}
