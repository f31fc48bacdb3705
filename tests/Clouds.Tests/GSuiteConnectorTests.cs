/*
 * Tests that the GSuite connector rejects unlicensed or incomplete authentication strings. The
 * strings are fragments made of DomainName, ClientID, SecretKey and RefreshToken elements, and
 * each case leaves out different elements to show which check fails first. Validation, audit start
 * and delayed-event collection each report their own message for each failure. Even on failure,
 * collection leaves a subfolder inside its output folder holding a delete flag and a two-line time
 * file.
 */
using System.IO;
using ConnectorInterfaces;
using Xunit;

namespace Clouds.Tests
{
    public class GSuiteConnectorTests
    {
        /// <summary>
        /// Holds all four elements, which is enough to pass tokenization and reach the
        /// refresh-token exchange.
        /// </summary>
        private const string Details = "<DomainName>example.com</DomainName><ClientID>client-id</ClientID><SecretKey>secret</SecretKey><RefreshToken>refresh</RefreshToken>";

        /// <summary>
        /// ClientID plus SecretKey is enough to reach the licence check; an empty string, or one
        /// missing SecretKey, fails earlier with the same validate message.
        /// </summary>
        [Theory]
        [InlineData("<ClientID>client-id</ClientID><SecretKey>secret</SecretKey>", "License failure, Please contact sales@vendor.example.")]
        [InlineData("", "Please validate the information.")]
        [InlineData("<ClientID>client-id</ClientID>", "Please validate the information.")]
        public void ValidateAuthenticationStopsAtTheLicenceCheck(string authenticationString, string error)
        {
            IConnector connector = Connectors.Create<GSuiteConnector>(authenticationString);

            Assert.False(connector.ValidateAuthentication(authenticationString));
            Assert.Equal(error, connector.ErrorString);
            // RefreshToken stays empty in every case because validation never succeeds.
            Assert.Equal("", connector.RefreshToken);
        }

        /// <summary>
        /// Full Details with a named folder fails at the access-token exchange, but with an empty
        /// folder name it fails on the null output path, so the path is checked before the
        /// exchange.
        /// </summary>
        [Theory]
        [InlineData(Details, "GS_JSON", "Error: Unable to get Access Token from Refresh token.", "Unable to get access token from refresh token")]
        [InlineData("", "GS_JSON", "Error: Got Null Authentication String", "Null Authentication String Encountered in Connector Section")]
        [InlineData("<ClientID>client-id</ClientID><SecretKey>secret</SecretKey>", "GS_JSON", "Error: Unable to tokenize Input Authentication String", "Input Authentication String Tokenization Error.")]
        [InlineData(Details, "", "Error: Got Null Output File Path", "Got Null Output File Path")]
        public void StartAuditStopsAtTheLicenceCheck(string authenticationString, string folderName, string error, string reason)
        {
            IConnector connector = Connectors.Create<GSuiteConnector>(authenticationString);

            Connectors.AssertStartAuditFails(connector, Connectors.NewOutputFolder(folderName), "GSuite", error, reason);
        }

        /// <summary>
        /// This message differs in casing from the StartAudit one, and Assert.Equal compares the
        /// strings exactly.
        /// </summary>
        [Theory]
        [InlineData(Details, "Error: Unable to get Access token from refresh token.")]
        [InlineData("<DomainName>example.com</DomainName>", "Error: Unable to tokenize Input Authentication String")]
        public void CollectDelayedEventsHandsOnItsFolder(string authenticationString, string result)
        {
            string folder = Connectors.NewOutputFolder("GS_JSON");
            IConnector connector = Connectors.Create<GSuiteConnector>(authenticationString);

            Assert.Equal(result, connector.CollectDelayedEvents(authenticationString, folder));
            // The test takes the first subfolder listed, since collection is expected to create
            // one inside the given folder even when it fails.
            string window = Directory.GetDirectories(folder)[0];
            Assert.Equal("Delete", File.ReadAllText(Path.Combine(window, "DeleteFlag.txt")));
            Assert.Equal(2, File.ReadAllLines(Path.Combine(window, "TimeFile.txt")).Length);
        }

        [Fact]
        public void GetUsersDetailIsEmptyWithoutALicence()
        {
            IConnector connector = Connectors.Create<GSuiteConnector>(Details);

            // Even with a complete Details string, there is no licence, so the result is empty.
            Assert.Equal("", connector.GetUsersDetail(Details));
        }
    }
}
