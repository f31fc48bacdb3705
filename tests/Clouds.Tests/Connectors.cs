using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ConnectorInterfaces;
using Microsoft.Win32;
using Xunit;

namespace Clouds.Tests
{
    /// <summary>
    /// Drives a connector as the audit host does and reads back the status it leaves in the
    /// registry under HKLM\SOFTWARE\Wow6432Node\...\ActLogs.
    /// </summary>
    internal static class Connectors
    {
        /// <summary>
        /// A connector with a component name of its own, so parallel tests never share status values.
        /// </summary>
        public static IConnector Create<T>(string authenticationString) where T : IConnector, new()
        {
            IConnector connector = new T();
            connector.ComponentName = typeof(T).Name + "Test" + Guid.NewGuid().ToString("N");
            connector.AuthenticationString = authenticationString;
            return connector;
        }

        /// <summary>
        /// A new empty folder's path ending in the seven-character name the connectors cut off to
        /// place ConnectorTimeStamp.txt beside it; "" stays "".
        /// </summary>
        public static string NewOutputFolder(string name)
        {
            if (name == "")
            {
                return "";
            }
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), name);
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static void AssertStartAuditFails(IConnector connector, string outFolderPath, string componentType, string error, string reason)
        {
            List<string> stops = new List<string>();
            connector.StopNotification += stops.Add;

            Assert.False(connector.StartAudit(outFolderPath));

            Assert.Equal(error, connector.ErrorString);
            Assert.Equal(new[] { connector.ComponentName }, stops);
            Assert.Matches(@"^Data Collection failed on : \d\d/\d\d/\d{4} \d\d:\d\d:\d\d\.\n Reason : " + Regex.Escape(reason) + "$",
                TakeStatus(connector.ComponentName, componentType, "AG_COMM", connector.ComponentName));
        }

        /// <summary>
        /// Reads one status value and removes the component's keys.
        /// </summary>
        public static string TakeStatus(string componentName, string componentType, string node, string valueName)
        {
            RegistryKey actLogs = FindActLogs(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node", true), 2);
            RegistryKey component = actLogs == null ? null : actLogs.OpenSubKey(componentName);
            string value = component == null ? null : (string)component.OpenSubKey(componentType + "\\" + node)?.GetValue(valueName);
            if (component != null)
            {
                actLogs.DeleteSubKeyTree(componentName);
            }
            return value;
        }

        private static RegistryKey FindActLogs(RegistryKey key, int depth)
        {
            RegistryKey actLogs = key.OpenSubKey("ActLogs", true);
            if (actLogs != null || depth == 0)
            {
                return actLogs;
            }
            return key.GetSubKeyNames().Select(name => FindActLogs(key.OpenSubKey(name, true), depth - 1)).FirstOrDefault(k => k != null);
        }
    }
}
