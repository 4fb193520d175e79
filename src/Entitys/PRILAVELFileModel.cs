using AViewer.Service.Data;
using CALRONOR.Tools.Cryptography;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace AViewer.Entitys
{
    /// <summary>
    /// A secure shared document (.prilavel): "PRILAVEL", the version "01.00", the length-prefixed
    /// JSON header, the length-prefixed sender's signature of the header bytes, then the document
    /// encrypted with Key by DataAlgorithm.
    /// </summary>
    internal class PRILAVELFileModel
    {
        private const string Magic = "PRILAVEL";
        private const string Version01_00 = "01.00";

        public FileInfo DocumentInfo { get; set; }
        public Window Owner { get; set; }
        public Algorithm DataAlgorithm { get; set; }
        public byte[] Key { get; set; }
        public PRILAVELVerification Verification { get; private set; }
        public FileType RealType { get; private set; }
        /// <summary>
        /// The raw file after a read, the decrypted document once verified.
        /// </summary>
        public Stream DocumentStream { get; set; }
        public License UserLicense { get; set; }
        public User Sender { get; set; }
        public User Receiver { get; set; }
        public string DocumentName { get; private set; }
        /// <summary>
        /// SHA256 of the original document, kept when a received file is shared on.
        /// </summary>
        public string Hash0 { get; private set; }
        public DateTime CreateTimeUTC { get; private set; }
        public string BusinessAddress { get; private set; }
        public string DCI { get; private set; }
        public string DOI { get; private set; }
        /// <summary>
        /// The distribution code of the file this one was read from, sent when it is shared on.
        /// </summary>
        private string preDistriCode;

        /// <summary>
        /// Reads the header (完成查证); unless onlyHeader, then checks the local user, the licence
        /// and the content and decrypts the document (已验证).
        /// </summary>
        public async Task Read(bool onlyHeader)
        {
            DocumentStream = new MemoryStream(await File.ReadAllBytesAsync(DocumentInfo.FullName));
            Verification = ReadHeader(out Header header, out byte[] headerBytes, out byte[] sign, out byte[] body);
            if (onlyHeader || Verification != PRILAVELVerification.完成查证)
            {
                return;
            }
            if (AppData.AppUser == null || string.IsNullOrEmpty(AppData.AppUser.UserChainID))
            {
                Verification = PRILAVELVerification.收文人未实名注册;
                return;
            }
            if (AppData.AppUser.UserChainID != Receiver.UserChainID)
            {
                Verification = PRILAVELVerification.使用人与收文人不一致;
                BackgroundAction.ReportPRILAVELFileDisclosure(Hash0, BusinessAddress);
                return;
            }
            if (UserLicense.LimitTime < DateTime.Today)
            {
                Verification = PRILAVELVerification.过期文件;
                return;
            }
            byte[] document = null;
            try
            {
                byte[] key = CM2.DecryptKey(header.Key, CAUtil.GetCertificateFromStore(AppData.AppUser.UserChainID, AppData.AppCertificateName));
                document = CM2.Decrypt(body, key, header.DataAlgorithm);
            }
            catch (Exception)
            {
                // A key or content that does not decrypt counts as altered.
            }
            if (document == null || GetHash(document) != Hash0)
            {
                Verification = PRILAVELVerification.验证值不一致;
                return;
            }
            DocumentStream = new MemoryStream(document);
            Verification = PRILAVELVerification.已验证;
            VerifySign(headerBytes, sign);
        }

        /// <summary>
        /// Full read of a received file before it is shared on; true when verified.
        /// </summary>
        public async Task<bool> ReadForReSend()
        {
            await Read(false);
            return Verification == PRILAVELVerification.已验证;
        }

        /// <summary>
        /// Writes the document (DocumentInfo, or the DocumentStream of a received file) for Receiver
        /// into folder as &lt;document name&gt;.prilavel; a refused distribution is returned as it is.
        /// </summary>
        public async Task<ResponseData> Write01_00(string folder)
        {
            byte[] document;
            if (DocumentStream == null)
            {
                document = await File.ReadAllBytesAsync(DocumentInfo.FullName);
                DocumentName = DocumentInfo.Name;
                RealType = new FileModel { FileInfo = DocumentInfo }.Type;
                Hash0 = GetHash(document);
            }
            else
            {
                document = ((MemoryStream)DocumentStream).ToArray();
            }
            X509Certificate2 certificate = CAUtil.GetCertificateFromStore(Sender.UserChainID, AppData.AppCertificateName);
            if (certificate == null || string.IsNullOrEmpty(Receiver.PublicKey))
            {
                return new ResponseData { Code = StateCode.Failed };
            }
            ResponseData response = await BackgroundAction.GetBusinessInfo(new DistributeInfo
            {
                Hash0 = Hash0,
                Title = DocumentName,
                FileType = RealType.ToString(),
                SenderChainID = Sender.UserChainID,
                ReceiverChainID = Receiver.UserChainID,
                CanCommunication = UserLicense.Communication,
                CanCopy = UserLicense.Copy,
                InternalMode = UserLicense.InternalMode,
                LimitTime = UserLicense.LimitTime.ToString("yyyy-MM-dd"),
                CommunLimit = UserLicense.CommunicationLimit,
                PreDistriCode = preDistriCode
            });
            if (response.Code != StateCode.OK)
            {
                return response;
            }
            BusinessAddress = response.JsonData["BusinessAddress"].ToString();
            DCI = response.JsonData["DCI"].ToString();
            DOI = response.JsonData["DOI"].ToString();
            CreateTimeUTC = DateTime.UtcNow;

            byte[] headerBytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new Header
            {
                DocumentName = DocumentName,
                RealType = RealType,
                Hash0 = Hash0,
                CreateTimeUTC = CreateTimeUTC,
                BusinessAddress = BusinessAddress,
                DCI = DCI,
                DOI = DOI,
                SenderChainID = Sender.UserChainID,
                SenderName = Sender.RealName,
                SenderMobile = Sender.MobileNumber,
                ReceiverChainID = Receiver.UserChainID,
                ReceiverName = Receiver.RealName,
                UserLicense = UserLicense,
                DataAlgorithm = DataAlgorithm,
                Key = CM2.EncryptKey(Key, Receiver.PublicKey)
            }));
            byte[] sign = CM2.SignData(headerBytes, certificate, Algorithm.SHA256);
            using (BinaryWriter writer = new BinaryWriter(File.Create(Path.Combine(folder, Path.ChangeExtension(DocumentName, ".prilavel")))))
            {
                writer.Write(Encoding.ASCII.GetBytes(Magic + Version01_00));
                writer.Write(headerBytes.Length);
                writer.Write(headerBytes);
                writer.Write(sign.Length);
                writer.Write(sign);
                writer.Write(CM2.Encrypt(document, Key, DataAlgorithm));
            }
            return response;
        }

        /// <summary>
        /// Takes the header from DocumentStream; the rest of the stream is the encrypted document.
        /// </summary>
        private PRILAVELVerification ReadHeader(out Header header, out byte[] headerBytes, out byte[] sign, out byte[] body)
        {
            header = null;
            headerBytes = sign = body = null;
            try
            {
                BinaryReader reader = new BinaryReader(DocumentStream);
                if (Encoding.ASCII.GetString(reader.ReadBytes(Magic.Length)) != Magic)
                {
                    return PRILAVELVerification.格式错误;
                }
                if (Encoding.ASCII.GetString(reader.ReadBytes(Version01_00.Length)) != Version01_00)
                {
                    return PRILAVELVerification.不支持的DSH版本;
                }
                headerBytes = reader.ReadBytes(reader.ReadInt32());
                sign = reader.ReadBytes(reader.ReadInt32());
                body = reader.ReadBytes((int)(DocumentStream.Length - DocumentStream.Position));
                header = JsonConvert.DeserializeObject<Header>(Encoding.UTF8.GetString(headerBytes));
                DocumentName = header.DocumentName;
                RealType = header.RealType;
                Hash0 = header.Hash0;
                CreateTimeUTC = header.CreateTimeUTC;
                BusinessAddress = preDistriCode = header.BusinessAddress;
                DCI = header.DCI;
                DOI = header.DOI;
                Sender = new User { UserChainID = header.SenderChainID, RealName = header.SenderName, MobileNumber = header.SenderMobile };
                Receiver = new User { UserChainID = header.ReceiverChainID, RealName = header.ReceiverName };
                UserLicense = header.UserLicense;
                return PRILAVELVerification.完成查证;
            }
            catch (Exception)
            {
                return PRILAVELVerification.格式错误;
            }
        }

        /// <summary>
        /// Hands the signed header to the contact and signature check; kept apart from Read as it
        /// names WPF (Owner).
        /// </summary>
        private void VerifySign(byte[] data, byte[] sign)
        {
            BackgroundAction.SaveContactThenVerifySignData(data, sign, Algorithm.SHA256, Sender, Owner);
        }

        private static string GetHash(byte[] data) => Convert.ToHexString(SHA256.HashData(data));

        /// <summary>
        /// The header as stored; the sender's signature covers its UTF-8 bytes.
        /// </summary>
        private class Header
        {
            public string DocumentName;
            public FileType RealType;
            public string Hash0;
            public DateTime CreateTimeUTC;
            public string BusinessAddress;
            public string DCI;
            public string DOI;
            public string SenderChainID;
            public string SenderName;
            public string SenderMobile;
            public string ReceiverChainID;
            public string ReceiverName;
            public License UserLicense;
            public Algorithm DataAlgorithm;
            public byte[] Key;
        }

        /// <summary>
        /// The rights the sender grants the receiver. LimitTime MaxValue means no limit.
        /// </summary>
        internal class License
        {
            public bool Communication { get; set; }
            public bool Copy { get; set; }
            public bool Modify { get; set; }
            public bool Publish { get; set; }
            public bool Rental { get; set; }
            public bool Exhibition { get; set; }
            public bool Perform { get; set; }
            public bool Show { get; set; }
            public bool Broadcast { get; set; }
            public bool Shoot { get; set; }
            public bool Adaptation { get; set; }
            public bool Translation { get; set; }
            public bool Compilation { get; set; }
            public bool Other { get; set; }
            public DateTime LimitTime { get; set; }
            public int InternalMode { get; set; }
            public int CommunicationLimit { get; set; }
            public bool ShowReceiver { get; set; }
        }
    }
}
