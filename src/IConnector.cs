using System;

namespace ConnectorInterfaces
{
    /// <summary>
    /// The plug-in contract through which the audit host loads and drives each connector.
    /// </summary>
    public interface IConnector
    {
        string AuthenticationString { get; set; }
        string ComponentName { get; set; }
        string ErrorString { get; set; }
        string RefreshToken { get; set; }

        event Action<string> StopNotification;

        bool StartAudit(string outFolderPath);
        bool StopAudit();
        string CollectDelayedEvents(string authenticationString, string outFolderPath);
        bool ValidateAuthentication(string authenticationString);
        string GetUsersDetail(string authenticationString);
    }
}
