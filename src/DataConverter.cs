using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DataConverter
{
    /// <summary>
    /// Turns the raw files downloaded into a folder into JSON files beside them.
    /// </summary>
    public abstract class TextToJson
    {
        public abstract void ConvertData(string folderPath);
    }

    /// <summary>
    /// Converts S3 server access log files (dot-free object names) into "<name>.json": one JSON
    /// array holding an object per log line, with the fields of the server access log format.
    /// </summary>
    public class ServerAccessLogToJson : TextToJson
    {
        // Field order of an S3 server access log line; older lines stop after VersionId.
        private static readonly string[] FieldNames = {
            "BucketOwner", "Bucket", "Time", "RemoteIP", "Requester", "RequestID", "Operation", "Key",
            "RequestURI", "HTTPStatus", "ErrorCode", "BytesSent", "ObjectSize", "TotalTime",
            "TurnAroundTime", "Referer", "UserAgent", "VersionId", "HostId", "SignatureVersion",
            "CipherSuite", "AuthenticationType", "HostHeader", "TLSVersion", "AccessPointArn", "AclRequired" };

        /// <summary>
        /// Each raw file is written as .txt, moved to .json and then removed, like the connectors'
        /// output; DeleteFlag.txt then hands the folder on.
        /// </summary>
        public override void ConvertData(string folderPath)
        {
            foreach (string strLogFile in Directory.GetFiles(folderPath).Where(f => !Path.GetFileName(f).Contains(".")))
            {
                JArray arrEvents = new JArray();
                foreach (string strLine in File.ReadAllLines(strLogFile).Where(l => l.Trim() != ""))
                {
                    List<string> lstFields = SplitFields(strLine);
                    JObject objEvent = new JObject();
                    for (int i = 0; i < lstFields.Count && i < FieldNames.Length; i++)
                    {
                        objEvent[FieldNames[i]] = lstFields[i] == "-" ? "" : lstFields[i];
                    }
                    arrEvents.Add(objEvent);
                }

                string strTextFilePath = strLogFile + ".txt";
                string strJsonFilePath = strLogFile + ".json";
                File.WriteAllText(strTextFilePath, arrEvents.ToString(Formatting.Indented));
                if (!File.Exists(strJsonFilePath))
                {
                    File.Move(strTextFilePath, strJsonFilePath);
                }
                File.Delete(strLogFile);
            }

            File.WriteAllText(folderPath + "\\DeleteFlag.txt", "Delete");
        }

        /// <summary>
        /// Splits a log line on spaces; a [bracketed] time and a "quoted" field are one field
        /// each, without their brackets or quotes.
        /// </summary>
        private static List<string> SplitFields(string strLine)
        {
            List<string> lstFields = new List<string>();
            int iPos = 0;
            while (iPos < strLine.Length)
            {
                if (strLine[iPos] == ' ')
                {
                    iPos++;
                    continue;
                }
                char cClose = strLine[iPos] == '[' ? ']' : strLine[iPos] == '"' ? '"' : ' ';
                int iStart = cClose == ' ' ? iPos : iPos + 1;
                int iEnd = strLine.IndexOf(cClose, iStart);
                if (iEnd < 0)
                {
                    iEnd = strLine.Length;
                }
                lstFields.Add(strLine.Substring(iStart, iEnd - iStart));
                iPos = iEnd + 1;
            }
            return lstFields;
        }
    }
}
