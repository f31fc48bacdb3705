// The audit host's part, and no more: loads one connector of Clouds.dll through IConnector,
// calls one of its jobs and prints what it returns.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ConnectorInterfaces;
using Microsoft.Win32;

namespace Host
{
    public static class Program
    {
        // Connector name and the component type it writes its status under.
        private static readonly Dictionary<string, string> ComponentTypes = new Dictionary<string, string>
        {
            { "AWSS3Connector", "AWS S3" }, { "DropBoxConnector", "Dropbox" }, { "GSuiteConnector", "GSuite" }
        };

        public static int Main(string[] args)
        {
            // Four jobs are accepted. Fewer than three arguments, a connector name that is not a
            // key of ComponentTypes, or an unknown job prints the usage line and exits with 1
            // before any connector is created.
            string[] commands = { "validate", "start", "delayed", "users" };
            if (args.Length < 3 || !ComponentTypes.ContainsKey(args[0]) || !commands.Contains(args[1]))
            {
                Console.WriteLine("Usage: Host.exe <AWSS3Connector|DropBoxConnector|GSuiteConnector> <validate|start|delayed|users> \"<authentication string>\" [output folder]");
                return 1;
            }

            // The connector class is looked up by name in the assembly that holds
            // Clouds.ErrorDetail, so args[0] must match a class name there. The check above limits
            // it to the three keys of ComponentTypes.
            IConnector connector = (IConnector)Activator.CreateInstance(typeof(Clouds.ErrorDetail).Assembly.GetType("Clouds." + args[0]));
            connector.ComponentName = args[0];
            connector.AuthenticationString = args[2];
            connector.StopNotification += name => Console.WriteLine("StopNotification: " + name);
            // Without a fourth argument the output folder is the empty string, which is passed
            // unchanged to StartAudit and CollectDelayedEvents.
            string outFolderPath = args.Length > 3 ? args[3] : "";

            switch (args[1])
            {
                case "validate":
                    Console.WriteLine("ValidateAuthentication: " + connector.ValidateAuthentication(args[2]));
                    Console.WriteLine("ErrorString: " + connector.ErrorString);
                    Console.WriteLine("RefreshToken: " + connector.RefreshToken);
                    break;
                case "delayed":
                    Console.WriteLine("CollectDelayedEvents: " + connector.CollectDelayedEvents(args[2], outFolderPath));
                    break;
                case "users":
                    Console.WriteLine("GetUsersDetail: " + connector.GetUsersDetail(args[2]));
                    break;
                case "start":
                    bool result = false;
                    // StartAudit runs on its own thread and returns only when the audit ends.
                    // result is read only after Join, so the value written on the audit thread is
                    // visible here.
                    Thread audit = new Thread(() => result = connector.StartAudit(outFolderPath));
                    audit.Start();
                    Console.WriteLine("Audit running; press Enter to stop it.");
                    // This thread waits for Enter and then asks the connector to stop. Because it
                    // is a background thread, it does not keep the process alive when the audit
                    // ends without Enter being pressed.
                    new Thread(() => { Console.ReadLine(); connector.StopAudit(); }) { IsBackground = true }.Start();
                    audit.Join();
                    Console.WriteLine("StartAudit: " + result);
                    Console.WriteLine("ErrorString: " + connector.ErrorString);
                    // The status keys are looked for under ActLogs within
                    // HKLM\SOFTWARE\Wow6432Node, then under <connector>\<component type>, for
                    // example DropBoxConnector\Dropbox. When any key is missing, the
                    // null-conditional chain prints an empty value instead of throwing.
                    RegistryKey status = FindActLogs(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node"), 2)
                        ?.OpenSubKey(args[0] + "\\" + ComponentTypes[args[0]]);
                    Console.WriteLine("AG_COMM: " + status?.OpenSubKey("AG_COMM")?.GetValue(args[0]));
                    Console.WriteLine("DP_DB: " + status?.OpenSubKey("DP_DB")?.GetValue("DP_DB"));
                    break;
            }
            return 0;
        }

        /// <summary>
        /// The connectors' ActLogs key, found at most depth levels below key.
        /// </summary>
        private static RegistryKey FindActLogs(RegistryKey key, int depth)
        {
            // With depth 2, ActLogs is accepted directly under key, under one of its subkeys, or
            // under a subkey of one of those. A depth-0 call only looks directly under key.
            RegistryKey actLogs = key?.OpenSubKey("ActLogs");
            if (actLogs != null || key == null || depth == 0)
            {
                return actLogs;
            }
            // Subkeys are tried in GetSubKeyNames order, and FirstOrDefault stops at the first
            // hit. A subkey for which OpenSubKey returns null ends in the key == null case above
            // and counts as a miss.
            return key.GetSubKeyNames().Select(name => FindActLogs(key.OpenSubKey(name), depth - 1)).FirstOrDefault(k => k != null);
        }
    }
}
