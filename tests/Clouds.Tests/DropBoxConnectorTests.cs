/*
 * Tests that the Dropbox connector, built by a shared helper from an authentication string, fails
 * at its licence check and never gets further. Validation returns false with a licence message.
 * Audit start and delayed-event collection report a licensing error for a real token, or a
 * null-string error for an empty one. User detail comes back empty. Each test builds its own
 * connector, and the audit and collection tests ask the helper for a fresh output folder.
 */
using System.IO;
using ConnectorInterfaces;
using Xunit;

namespace Clouds.Tests
{
    public class DropBoxConnectorTests
    {
        /// <summary>
        /// The token is wrapped in an AuthenticationToken element, while ValidateAuthentication
        /// below is handed only the bare inner value.
        /// </summary>
        private const string Token = "<AuthenticationToken>sl.test-token</AuthenticationToken>";

        [Fact]
        public void ValidateAuthenticationStopsAtTheLicenceCheck()
        {
            IConnector connector = Connectors.Create<DropBoxConnector>(Token);

            Assert.False(connector.ValidateAuthentication("sl.test-token"));
            Assert.Equal("License failure, Please contact sales@vendor.example.", connector.ErrorString);
        }

        /// <summary>
        /// An empty string fails on the null check rather than the licence check, so its error and
        /// reason texts differ from the token case.
        /// </summary>
        [Theory]
        [InlineData(Token, "Error: Chilkat Licensing Error", "Rest Dependent Component Licensing Error")]
        [InlineData("", "Error: Got Null Authentication String", "Null Authentication String Encountered in Connector Section")]
        public void StartAuditStopsAtTheLicenceCheck(string authenticationString, string error, string reason)
        {
            string folder = Connectors.NewOutputFolder("DB_JSON");
            IConnector connector = Connectors.Create<DropBoxConnector>(authenticationString);

            Connectors.AssertStartAuditFails(connector, folder, "Dropbox", error, reason);
            // In both cases a timestamp file is expected in the output folder's parent directory,
            // even though the audit fails.
            Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(folder), "ConnectorTimeStamp.txt")));
        }

        [Theory]
        [InlineData(Token, "Error: Chilkat Licensing Error")]
        [InlineData("", "Error: Got Null Authentication String")]
        public void CollectDelayedEventsStopsAtTheLicenceCheck(string authenticationString, string result)
        {
            IConnector connector = Connectors.Create<DropBoxConnector>(authenticationString);

            // CollectDelayedEvents returns its error as the result string instead of setting
            // ErrorString.
            Assert.Equal(result, connector.CollectDelayedEvents(authenticationString, Connectors.NewOutputFolder("DB_JSON")));
        }

        [Fact]
        public void GetUsersDetailIsEmptyWithoutALicence()
        {
            IConnector connector = Connectors.Create<DropBoxConnector>(Token);

            // Without a licence, GetUsersDetail returns an empty string rather than an error text.
            Assert.Equal("", connector.GetUsersDetail(Token));
        }
    }
}
