using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using AViewer.Entitys;
using AViewer.Service.Data;
using AViewer.Tools;
using CALRONOR.Tools.Cryptography;
using Xunit;

namespace AViewer.Tests
{
    /// <summary>
    /// Three users registered against the server stand-in as RegisteUserModel does, their
    /// certificates installed, and doc.pdf sent by the first to the second.
    /// </summary>
    public class PrilavelFixture : IAsyncLifetime
    {
        /// <summary>
        /// The content starts like a PDF header, which is what the RealType check later relies on.
        /// </summary>
        internal readonly byte[] Content = Encoding.ASCII.GetBytes("%PDF-1.4 secure share");
        internal string Folder, Document, Sent;
        internal User Sender, Receiver, Other;
        private readonly List<X509Certificate2> certificates = new List<X509Certificate2>();
        private User appUser;

        public async Task InitializeAsync()
        {
            TestEnvironment.Init();
            // Kept so DisposeAsync can restore the local user after writes and reads replace it.
            appUser = AppData.AppUser;
            string mobile = "1397" + RandomNumberGenerator.GetInt32(10000000).ToString("D7");
            Sender = await Register("张三", mobile + "1");
            Receiver = await Register("李四", mobile + "2");
            Other = await Register("王五", mobile + "3");
            Folder = Path.Combine(TestEnvironment.AppPath, "prilavel");
            Directory.CreateDirectory(Folder);
            Document = Path.Combine(Folder, "doc.pdf");
            File.WriteAllBytes(Document, Content);
            PRILAVELFileModel file = new PRILAVELFileModel { DocumentInfo = new FileInfo(Document), DataAlgorithm = Algorithm.SM4 };
            Assert.Equal(StateCode.OK, (await Write(file, Sender, Receiver, DateTime.MaxValue, "sent")).Code);
            // Write keeps the document's base name and puts the file into the given subfolder.
            Sent = Path.Combine(Folder, "sent", "doc.prilavel");
        }

        private async Task<User> Register(string name, string mobile)
        {
            await NetWorker.PostDataToURL<string>("user/GetVerificationCode", mobile);
            User user = new User { RealName = name, MobileNumber = mobile };
            ResponseData reply = await NetWorker.PostDataToURL<User>("user/Register", user, TestEnvironment.Server.LastCodeFor(mobile));
            reply = await NetWorker.PostDataToURL<string>("user/RequestCertificate", CAUtil.CertificateRequestWithRSA(), reply.Ticket);
            certificates.Add(CAUtil.InstallCertificate(reply.JsonData["pfx"].ToString(), reply.JsonData["pwd"].ToString()));
            // Chain id and public key as a contact lookup gives them.
            await BackgroundAction.GetContactInfo(user);
            return user;
        }

        /// <summary>Writes file as the share wizard does, the sender being the local user.</summary>
        internal async Task<ResponseData> Write(PRILAVELFileModel file, User sender, User receiver, DateTime limit, string folder)
        {
            // The wizard writes as the local user, so AppData.AppUser is set to the sender along
            // with file.Sender.
            AppData.AppUser = sender;
            file.Sender = sender;
            file.Receiver = receiver;
            file.Key = CM2.GenerateSM4Key();
            // Copy stays false. The header test expects exactly this license.
            file.UserLicense = new PRILAVELFileModel.License { Communication = true, Modify = true, LimitTime = limit };
            // The target folder must exist before Write01_00 is called.
            Directory.CreateDirectory(Path.Combine(Folder, folder));
            return await file.Write01_00(Path.Combine(Folder, folder));
        }

        public Task DisposeAsync()
        {
            // Takes the three installed certificates out of the store once the class's tests are
            // done.
            certificates.ForEach(CAUtil.Remove);
            AppData.AppUser = appUser;
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// The .prilavel file: write, header read, full read with each of its refusals, sharing a
    /// received file on.
    /// </summary>
    public class PrilavelTests : IClassFixture<PrilavelFixture>
    {
        private readonly PrilavelFixture fx;

        public PrilavelTests(PrilavelFixture fixture)
        {
            // The fixture is shared, but every test gets a new class instance and sets
            // AppData.AppUser itself.
            TestEnvironment.Init();
            fx = fixture;
        }

        [Fact]
        public async Task SentFileReadsBackForItsReceiver()
        {
            PRILAVELFileModel file = await FullRead(fx.Sent, fx.Receiver, true);

            Assert.Equal(PRILAVELVerification.已验证, file.Verification);
            // After a full read DocumentStream is a MemoryStream; the cast depends on it.
            Assert.Equal(fx.Content, ((MemoryStream)file.DocumentStream).ToArray());
            Assert.Equal(FileType.PDF, file.RealType);
        }

        [Fact]
        public async Task HeaderIsReadWithoutDecrypting()
        {
            // A blank local user: reading the header needs no registered reader and no decryption.
            AppData.AppUser = new User();
            PRILAVELFileModel file = new PRILAVELFileModel { DocumentInfo = new FileInfo(fx.Sent) };
            await file.Read(true);

            Assert.Equal(PRILAVELVerification.完成查证, file.Verification);
            Assert.Equal("doc.pdf", file.DocumentName);
            Assert.Equal(Convert.ToHexString(SHA256.HashData(fx.Content)), file.Hash0);
            // Set when the fixture wrote the file, so it falls within this run.
            Assert.InRange(file.CreateTimeUTC, DateTime.UtcNow.AddMinutes(-10), DateTime.UtcNow);
            Assert.All(new[] { file.BusinessAddress, file.DCI, file.DOI }, code => Assert.False(string.IsNullOrEmpty(code)));
            Assert.Equal((fx.Sender.UserChainID, "张三"), (file.Sender.UserChainID, file.Sender.RealName));
            Assert.Equal((fx.Receiver.UserChainID, "李四"), (file.Receiver.UserChainID, file.Receiver.RealName));
            Assert.Equal((true, false, true, DateTime.MaxValue), (file.UserLicense.Communication, file.UserLicense.Copy, file.UserLicense.Modify, file.UserLicense.LimitTime));
        }

        [Theory]
        [InlineData("unregistered")]
        [InlineData("other receiver")]
        [InlineData("expired")]
        [InlineData("altered")]
        [InlineData("not prilavel")]
        [InlineData("unknown version")]
        public async Task FullReadRefuses(string refusal)
        {
            string path = Path.Combine(fx.Folder, "copy.prilavel");
            // Each case works on a copy, so the shared sent file stays intact for the other tests.
            File.Copy(fx.Sent, path, true);
            byte[] bytes = File.ReadAllBytes(path);
            User reader = fx.Receiver;
            PRILAVELVerification expected;
            switch (refusal)
            {
                case "unregistered":
                    reader = new User();
                    expected = PRILAVELVerification.收文人未实名注册;
                    break;
                case "other receiver":
                    reader = fx.Other;
                    expected = PRILAVELVerification.使用人与收文人不一致;
                    break;
                case "expired":
                    PRILAVELFileModel expiring = new PRILAVELFileModel { DocumentInfo = new FileInfo(fx.Document), DataAlgorithm = Algorithm.TripleDES };
                    // A separate file whose limit was yesterday, so only the date makes the read
                    // refuse.
                    await fx.Write(expiring, fx.Sender, fx.Receiver, DateTime.Today.AddDays(-1), "expired");
                    path = Path.Combine(fx.Folder, "expired", "doc.prilavel");
                    expected = PRILAVELVerification.过期文件;
                    break;
                case "altered":
                    // Flipping the last byte leaves the header readable, so the read gets as far
                    // as comparing the check value.
                    bytes[^1] ^= 1;
                    File.WriteAllBytes(path, bytes);
                    expected = PRILAVELVerification.验证值不一致;
                    break;
                case "not prilavel":
                    File.Copy(fx.Document, path, true);
                    expected = PRILAVELVerification.格式错误;
                    break;
                default:
                    // The five bytes at offset 8 hold the version text, which is replaced here by
                    // one that is not supported.
                    Encoding.ASCII.GetBytes("02.00").CopyTo(bytes, 8);
                    File.WriteAllBytes(path, bytes);
                    expected = PRILAVELVerification.不支持的DSH版本;
                    break;
            }

            PRILAVELFileModel file = await FullRead(path, reader);

            Assert.Equal(expected, file.Verification);
            // A reader who is not the receiver causes a report that arrives in the background, so
            // the test polls for up to 100 × 50 ms = 5 s.
            if (expected == PRILAVELVerification.使用人与收文人不一致)
            {
                // The report's Feedback is Hash0 and BusinessAddress joined by "/".
                string feedback = file.Hash0 + "/" + file.BusinessAddress;
                for (int i = 0; i < 100 && !TestEnvironment.Server.Reports.Any(r => (string)r["Feedback"] == feedback); i++)
                {
                    await Task.Delay(50);
                }
                Assert.Contains(TestEnvironment.Server.Reports, r => (string)r["Feedback"] == feedback && (string)r["ReporterChainID"] == fx.Other.UserChainID);
            }
        }

        [Fact]
        public async Task ReceivedFileSharedOnKeepsHash0()
        {
            AppData.AppUser = fx.Receiver;
            PRILAVELFileModel received = new PRILAVELFileModel { DocumentInfo = new FileInfo(fx.Sent), DataAlgorithm = Algorithm.AES };
            // The receiver's read must verify before the file can be written on to another user.
            Assert.True(await ReachesWpf(received.ReadForReSend));
            Assert.Equal(PRILAVELVerification.已验证, received.Verification);
            Assert.Equal(StateCode.OK, (await fx.Write(received, fx.Receiver, fx.Other, DateTime.Today.AddDays(7), "reshared")).Code);

            PRILAVELFileModel file = await FullRead(Path.Combine(fx.Folder, "reshared", "doc.prilavel"), fx.Other, true);

            Assert.Equal(PRILAVELVerification.已验证, file.Verification);
            // Hash0 stays the hash of the original content across the share.
            Assert.Equal(Convert.ToHexString(SHA256.HashData(fx.Content)), file.Hash0);
            Assert.Equal(fx.Content, ((MemoryStream)file.DocumentStream).ToArray());
            Assert.Equal(fx.Receiver.UserChainID, file.Sender.UserChainID);
        }

        [Fact]
        public async Task RefusedWriteReturnsTheServerCode()
        {
            User unknown = new User { RealName = "赵六", UserChainID = "unknown-chain-id", PublicKey = fx.Sender.PublicKey };
            PRILAVELFileModel file = new PRILAVELFileModel { DocumentInfo = new FileInfo(fx.Document), DataAlgorithm = Algorithm.SM4 };

            ResponseData reply = await fx.Write(file, fx.Sender, unknown, DateTime.MaxValue, "refused");

            Assert.Equal(StateCode.UnExist, reply.Code);
            // A refused write leaves no file behind in the target folder.
            Assert.Empty(Directory.GetFiles(Path.Combine(fx.Folder, "refused")));
        }

        /// <summary>Read(false) of path with reader as the local user.</summary>
        private static async Task<PRILAVELFileModel> FullRead(string path, User reader, bool verified = false)
        {
            AppData.AppUser = reader;
            PRILAVELFileModel file = new PRILAVELFileModel { DocumentInfo = new FileInfo(path) };
            // false means the read stopped earlier, at a refusal.
            Assert.Equal(verified, await ReachesWpf(() => file.Read(false)));
            return file;
        }

        /// <summary>
        /// True when read got to its last step, SaveContactThenVerifySignData with the window that
        /// owns the read: it names WPF, which is absent here, so it fails as it is called.
        /// </summary>
        private static async Task<bool> ReachesWpf(Func<Task> read)
        {
            try
            {
                await read();
                // Returning normally means the read ended before that last step.
                return false;
            }
            catch (FileNotFoundException e) when (e.FileName.StartsWith("PresentationFramework"))
            {
                return true;
            }
        }
    }
}
