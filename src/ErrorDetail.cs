/*
 * Plain data holders for cloud connectors: an error result, a bag of arguments for a Google Drive
 * connection, app details and user records. They hold no logic beyond constructor defaults.
 */
namespace Clouds
{
    /// <summary>
    /// The defaults describe a success with no message.
    /// </summary>
    public class ErrorDetail
    {
        public ErrorDetail()
        {
            bIsSuccess = true;
            strErrorMessage = null;
        }
        public bool bIsSuccess { get; set; }
        public string strErrorMessage { get; set; }
    }

    /// <summary>
    /// Groups credentials, tokens, a time window with a limit, an output path, a Chilkat Rest
    /// instance, an ErrorDetail and status flags. The empty constructor leaves references null,
    /// Limit at 0 and the flags false.
    /// </summary>
    public class GoogleDriveArg
    {
        public string EMailID { get; set; }
        public string Password { get; set; }

        public string ClientID { get; set; }
        public string ClientSecret { get; set; }

        public string Token { get; set; }

        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public int Limit { get; set; }

        public string JSONFilePath { get; set; }

        public bool bAuthorizationSuccess { get; set; }

        public Chilkat.Rest ChilkatRest { get; set; }
        public ErrorDetail ObjError { get; set; }

        public bool bThreadRunning { get; set; }

        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }

        public string DomainName { get; set; }

        public GoogleDriveArg()
        {
           
        }
    }

    public class CTokenAuth
    {
    }

    /// <summary>
    /// Holds an app name and service name, a start time, an output path and a page token, all as
    /// strings.
    /// </summary>
    public class AppDetails
    {
        public string AppName { get; set; }
        public string ServiceName { get; set; }
        public string StartTime { get; set; }

        public string JSONFilePath { get; set; }
        public string nextPageToken { get; set; }

        public AppDetails()
        {

        }
    }
    /// <summary>
    /// suspended is stored as a string, not a bool.
    /// </summary>
    public class UserDetails
    {
        public string primaryEmail { get; set; }
        public string suspended { get; set; }
        public UserDetails()
        {

        }
    }
}
