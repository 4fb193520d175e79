using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using AViewer.Entitys;
using AViewer.Service.Data;
using AViewer.Tools;
using CALRONOR.Tools.Cryptography;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AViewer.Tests
{
    /// <summary>
    /// NetWorker and BackgroundAction against the back-end stand-in: registration and certificate,
    /// contacts, version check, transport failures and the request body.
    /// </summary>
    public class NetworkTests
    {
        public NetworkTests()
        {
            TestEnvironment.Init();
        }

        [Fact]
        public async Task RegistrationNeedsTheCodeAndGivesAnInstallableCertificate()
        {
            const string mobile = "13600000001";
            await NetWorker.PostDataToURL<string>("user/GetVerificationCode", mobile);
            User user = new User { RealName = "赵六", MobileNumber = mobile };

            // A wrong code must come back as a reply with this code and exact message, not as an
            // exception.
            ResponseData wrong = await NetWorker.PostDataToURL<User>("user/Register", user, "wrong");
            Assert.Equal(StateCode.VerificationCodeInvalid, wrong.Code);
            Assert.Equal("Verification code invalid.", wrong.Message);

            ResponseData reply = await NetWorker.PostDataToURL<User>("user/Register", user, TestEnvironment.Server.LastCodeFor(mobile));
            Assert.Equal(StateCode.OK, reply.Code);
            // JObject lookup is case-sensitive, so these keys must match the reply exactly as
            // written, userId and UserChainID alike.
            string userId = reply.JsonData["userId"].ToString(), chainId = reply.JsonData["UserChainID"].ToString();
            Assert.NotEmpty(userId);
            Assert.NotEmpty(chainId);
            Assert.NotEmpty(reply.Ticket);

            // The ticket from registration is what authorizes the certificate request.
            ResponseData issued = await NetWorker.PostDataToURL<string>("user/RequestCertificate", CAUtil.CertificateRequestWithRSA(), reply.Ticket);
            Assert.Equal(chainId, issued.JsonData["chainid"].ToString());
            X509Certificate2 installed = CAUtil.InstallCertificate(issued.JsonData["pfx"].ToString(), issued.JsonData["pwd"].ToString());
            try
            {
                X509Certificate2 found = CAUtil.GetCertificateFromStore(chainId, AppData.AppCertificateName);
                Assert.Equal(installed.Thumbprint, found.Thumbprint);

                // The contact lookup by mobile number fills in the user and the certificate's key.
                User contact = new User { RealName = "赵六", MobileNumber = mobile };
                Assert.Equal(StateCode.OK, await BackgroundAction.GetContactInfo(contact));
                Assert.Equal(userId, contact.UserID);
                Assert.Equal(chainId, contact.UserChainID);
                Assert.Equal(Convert.ToBase64String(found.PublicKey.ExportSubjectPublicKeyInfo()), contact.PublicKey);
            }
            finally
            {
                // Removed even when an assertion fails, so later runs do not find a stale
                // certificate under this chain id. The check after the block confirms the removal.
                CAUtil.Remove(installed);
            }
            Assert.Null(CAUtil.GetCertificateFromStore(chainId, AppData.AppCertificateName));
        }

        [Fact]
        public async Task UnknownContactIsLeftUnchanged()
        {
            User contact = new User { RealName = "无名", MobileNumber = "10000000000" };

            Assert.Equal(StateCode.UnExist, await BackgroundAction.GetContactInfo(contact));
            Assert.Null(contact.UserID);
            // An unknown contact keeps a null UserID, but the chain id and key must be empty
            // strings, not null.
            Assert.Empty(contact.UserChainID);
            Assert.Empty(contact.PublicKey);
        }

        [Fact]
        public async Task VersionCheckGivesTheNewestReleaseNecessaryIfAnyIs()
        {
            // Releases are added out of order. The newest by version, 1.2.0, must win, and
            // Necessary must be true because the older 1.0.0 is necessary.
            TestEnvironment.Server.AddRelease(Release("1.0.0", true));
            TestEnvironment.Server.AddRelease(Release("1.2.0", false));
            TestEnvironment.Server.AddRelease(Release("1.1.0", false));

            ResponseData reply = await NetWorker.PostDataToURL<User>("app/version", new User { UserAppID = "VersionTest" });
            AppInfo info = BackgroundAction.GetNewVersionAppInfo(reply.JsonArray);
            Assert.Equal(new Version(1, 2, 0), info.AppVersion);
            Assert.Equal("notes 1.2.0", info.UpdataInfo);
            Assert.True(info.Necessary);

            // An app id with no releases gives null, not an empty AppInfo.
            reply = await NetWorker.PostDataToURL<User>("app/version", new User { UserAppID = "NoReleases" });
            Assert.Null(BackgroundAction.GetNewVersionAppInfo(reply.JsonArray));
        }

        private static JObject Release(string version, bool necessary) => new JObject
        {
            ["appID"] = "VersionTest",
            ["appName"] = "AViewer",
            ["appVersion"] = version,
            ["publicDate"] = "2024-05-01",
            ["updataInfo"] = "notes " + version,
            ["necessary"] = necessary
        };

        [Fact]
        public async Task NoListenerGivesNoResponseAndAnHttpErrorGivesFailed()
        {
            // Binding port 0 and stopping at once gives a port that was free a moment ago, so
            // nothing should be listening there.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            // A full address is posted to as given, so no connection is made and the result is
            // NoResponse.
            Assert.Equal(StateCode.NoResponse, (await NetWorker.PostDataToURL<string>($"http://localhost:{port}/app/version", "")).Code);
            Assert.Equal(StateCode.Failed, (await NetWorker.PostDataToURL<string>("no/such/address", "")).Code);
        }

        [Fact]
        public async Task PostedUserLeavesOutItsLocalOnlyMembers()
        {
            User user = new User { RealName = "钱七", MobileNumber = "13600000002", Comment = "note", PublicKey = "key", Face = new byte[] { 1 } };

            // The leak-report address records what it is sent as posted.
            await NetWorker.PostDataToURL<User>("feedback/leakage", user);
            JObject posted = TestEnvironment.Server.Reports.Single(r => (string)r["MobileNumber"] == "13600000002");
            Assert.Equal("钱七", (string)posted["RealName"]);
            // Each member is named in the assertion, so a failure says which one was posted.
            foreach (string name in new[] { "LinkOrgs", "Capital", "Comment", "PublicKey", "Face", "LicenseExpiration", "JoinDate", "UserQRCodeBitmap" })
            {
                Assert.False(posted.ContainsKey(name), name);
            }
        }
    }
}
