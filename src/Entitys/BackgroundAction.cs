/*
 * Runs the viewer's side tasks: recording opened files in the recent-file store with a small JPEG
 * cover, converting images to and from bytes, and talking to the server through NetWorker. Contact
 * methods post to server routes and copy the returned JSON fields into User objects or the local
 * UserDAL store. Signature checking builds on them to find a sender's public key before verifying
 * data. The version check posts AppData.AppUser, picks a release from the returned array and, when
 * it is newer, launches a separate updater process. Most methods read or write the shared AppData
 * state, so AppData.FileModel and AppData.AppUser must be filled before they are called.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Management;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using AViewer.DAL;
using CALRONOR.Tools.Cryptography;
using AViewer.Entitys;
using AViewer.Service.Data;
using AViewer.Tools;

namespace AViewer.Entitys
{
    class BackgroundAction
    {
        #region Image

        /// <summary>
        /// Stores or refreshes the currently open file, AppData.FileModel, in the recent-file list;
        /// the cover is turned into a thumbnail only the first time a path is recorded.
        /// </summary>
        internal static void RecordFileOpened(System.Drawing.Bitmap fileCover)
        {
            // Paths over 1100 characters are dropped without saving, so such files never appear in
            // the recent list.
            if (AppData.FileModel.FileInfo.FullName.Length > 1100)
            {//记录文件路径的字符数量 最长为1100（最长数据库字段位1024）
                return;
            }
            RecentFileDAL recentFile = new RecentFileDAL();
            // A path already on record only gets a new open time; its stored cover is left as it
            // was.
            if (recentFile.Count(AppData.FileModel.FileInfo.FullName) > 0)
            {
                AppData.FileModel.LastOpenTime = DateTime.Now;
            }
            else
            {
                // With no cover bitmap the record is saved with an empty byte array rather than
                // null.
                byte[] bytes = new byte[0];
                if (fileCover != null)
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // The thumbnail fits inside 48 by 68 pixels, keeps the aspect ratio, and
                        // is written as JPEG into the memory stream before its bytes are copied
                        // out.
                        using (Bitmap thumbnail = ResizeImage(fileCover, new System.Drawing.Size(48, 68)) as Bitmap)
                        {
                            thumbnail.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                        }
                        bytes = ms.ToArray();
                    }
                }
                AppData.FileModel.CoverImage = bytes;
                AppData.FileModel.LastOpenTime = DateTime.Now;
            }
            recentFile.Save(AppData.FileModel);
        }

        /// <summary>
        /// Scales by the smaller of the width and height ratios, so the result fits inside size
        /// without distortion and one side may come out smaller than asked. Example: 480 by 640
        /// into 48 by 68 gives ratios 0.1 and 0.10625, uses 0.1 and returns a 48 by 64 bitmap.
        /// </summary>
        private static System.Drawing.Image ResizeImage(System.Drawing.Image imgToResize, System.Drawing.Size size)
        {
            int sourceWidth = imgToResize.Width;
            int sourceHeight = imgToResize.Height;

            float nPercentW = (float)size.Width / (float)sourceWidth;
            float nPercentH = (float)size.Height / (float)sourceHeight;

            float nPercent = Math.Min(nPercentW, nPercentH);

            // The casts truncate toward zero; sizes must be large enough that neither side falls
            // to zero, since a Bitmap needs positive dimensions.
            int destWidth = (int)(sourceWidth * nPercent);
            int destHeight = (int)(sourceHeight * nPercent);

            // The caller owns the returned bitmap and must dispose it; RecordFileOpened does so
            // with a using block.
            Bitmap b = new Bitmap(destWidth, destHeight);
            Graphics g = Graphics.FromImage(b);
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

            g.DrawImage(imgToResize, 0, 0, destWidth, destHeight);
            g.Dispose();

            return b;
        }

        static byte[] BitmapSourceToBytes(BitmapSource bitmapSource)
        {
            BitmapEncoder encoder = new JpegBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
            byte[] bytes = null;
            using (var ms = new MemoryStream())
            {
                encoder.Save(ms);
                bytes = ms.ToArray();
            }
            return bytes;
        }

        /// <summary>
        /// Builds a frozen WPF image from encoded bytes, such as a stored cover.
        /// </summary>
        internal static BitmapImage BytesToBitmapImage(byte[] array)
        {
            using (MemoryStream ms = new MemoryStream(array))
            {
                var bmp = new BitmapImage();
                bmp.BeginInit();
                // OnLoad decodes the whole image during EndInit, so the stream can be disposed as
                // soon as this method returns.
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.StreamSource = ms;
                bmp.EndInit();
                // Freezing makes the image read-only, so it can be handed from a background thread
                // to the UI thread.
                bmp.Freeze();
                return bmp;
            }
        }

        #endregion

        #region 证据交互

        /// <summary>
        /// 发送分发泄密证据到服务器
        /// </summary>
        /// <param name="hash0"></param>
        /// <param name="distributeCode"></param>
        internal static async void ReportPRILAVELFileDisclosure(string hash0, string distributeCode)
        {
            // The feedback text joins the file's hash and the distribution code with a slash; the
            // reporter is the signed-in user's chain ID.
            Report postData = new Report { ReporterChainID = AppData.AppUser.UserChainID, Feedback = hash0 + "/" + distributeCode };
            await NetWorker.PostDataToURL<Report>("feedback/leakage", postData, "", false);
        }

        #endregion 

        #region 获取与储存联系人信息

        /// <summary>
        /// Fills the given user in place from the server's contact data and returns the server's
        /// state code, so callers can tell whether the fields were updated; on any other code the
        /// user is left untouched.
        /// </summary>
        internal static async Task<StateCode> GetContactInfo(User user)
        {
            ResponseData responseData = await NetWorker.PostDataToURL<User>("user/GetContact", user, "");
            if (responseData.Code == StateCode.OK)
            {
                // Each key must be present in the reply, since a missing one yields null and
                // ToString then throws; note that userId is read in lower camel case, unlike the
                // other keys.
                user.UserID = responseData.JsonData["userId"].ToString();
                user.MobileNumber = responseData.JsonData["MobileNumber"].ToString();
                user.UserChainID = responseData.JsonData["UserChainID"].ToString();
                user.PublicKey = responseData.JsonData["PublicKey"].ToString();
            }
            return responseData.Code;
        }

        /// <summary>
        /// Fetches several contacts in one request and saves each returned one in the local user
        /// store; on a failing code nothing is saved.
        /// </summary>
        internal static async Task GetContactsInfo(string usersId)
        {
            ResponseData responseData = await NetWorker.PostDataToURL<string>("user/GetContactsInfo", usersId, "");
            if (responseData.Code == StateCode.OK)
            {
                UserDAL userDAL = new UserDAL();
                foreach (JToken item in responseData.JsonArray)
                {
                    // Each array item is turned back into text and parsed again so it can be read
                    // as a JObject.
                    JObject jUser = (JObject)JsonConvert.DeserializeObject(item.ToString());
                    User user = new User
                    {
                        UserID = jUser["UserID"].ToString(),
                        UserChainID = jUser["UserChainID"].ToString(),
                        MobileNumber = jUser["MobileNumber"].ToString(),
                        Email = jUser["Email"].ToString(),
                        PublicKey = jUser["PublicKey"].ToString()
                    };
                    // Contacts are saved one at a time, so an exception midway leaves the earlier
                    // ones already stored.
                    userDAL.SaveUser(user);
                }
            }
        }

        #endregion

        #region 保存联系人信息与验证数字签名

        /// <summary>
        /// 保存联系人信息与验证数字签名
        /// </summary>
        /// <param name="data"></param>
        /// <param name="sign"></param>
        /// <param name="algorithm"></param>
        /// <param name="sender"></param>
        /// <param name="owner"></param>
        internal static async void SaveContactThenVerifySignData(byte[] data, byte[] sign, Algorithm algorithm, User sender, Window owner)
        {
            //query exist user
            await Task.Run(async () =>
            {
                // Runs on a thread pool thread, so the lookup and the verification do not block
                // the calling window.
                string publicKey = string.Empty;
                UserDAL userDAL = new UserDAL();
                // A contact already stored locally supplies the public key; otherwise the sender
                // object is filled from the server.
                User contact = userDAL.GetContact(sender);
                if (contact == null) //note:get not exist user
                {
                    // The returned state code is not checked, so after a failed request the sender
                    // keeps its earlier fields, often an empty PublicKey, which leads to the
                    // cannot-verify warning below.
                    await GetContactInfo(sender);
                    // The sender is stored locally only when the AutoAddContact setting converts
                    // to true.
                    if (Convert.ToBoolean(AppData.Configs["AutoAddContact"])) //note:auto add contact
                    {
                        userDAL.SaveUser(sender);
                    }
                    publicKey = sender.PublicKey;
                }
                else
                {
                    publicKey = contact.PublicKey;
                }
                // An empty key means the signature cannot be checked at all, which is reported
                // apart from a failed check.
                if (string.IsNullOrEmpty(publicKey))
                {
                    // Dialogs must be shown on the UI thread, so both warnings go through the
                    // application dispatcher, and the background work waits until that call
                    // returns.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Helper.ShowNoticeOK(owner, Application.Current.Resources["Text.Warning"].ToString(), Application.Current.Resources["Text.CannotVerifyFile"].ToString(), "ok");
                    });
                }
                else
                {                    
                    // A valid signature shows nothing; only a failed check warns that the file was
                    // modified.
                    if (!CM2.VerifySignData(data, sign, publicKey, algorithm))
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            Helper.ShowNoticeOK(owner, Application.Current.Resources["Text.Warning"].ToString(), Application.Current.Resources["Text.FileBeModify"].ToString(), "ok");
                        });
                    }                    
                }
                
            });
        }

        #endregion

        #region PRILAVEL

        internal static async Task<ResponseData> GetBusinessInfo(DistributeInfo distributeInfo)
        {
            return await NetWorker.PostDataToURL<DistributeInfo>("file/distributeTo", distributeInfo, "");
        }

        internal static Task GetFileLicense(string distributeCode, ref PRILAVELFileModel.License userLicense)
        {
            return null;
        }
        #endregion PRILAVEL

        #region 检测程序更新

        /// <summary>
        /// Fire-and-forget check on a background thread: it posts the current user to the server
        /// and, if a newer release is listed, starts the updater.
        /// </summary>
        internal static async void RecordLiveUserAndCheckAppVersion()
        {
            await Task.Run(async () =>
            {
                ResponseData responseData = await NetWorker.PostDataToURL<User>("app/version", AppData.AppUser, "", false);

                if (responseData.Code == StateCode.OK)
                {
                    var appInfo = GetNewVersionAppInfo(responseData.JsonArray);
                    if (appInfo != null && AppData.AppUser.UserAppVersion.CompareTo(appInfo.AppVersion) < 0)
                    {
                        // The updater gets one space-separated argument string: a false flag, the
                        // download command, the app ID, the download URL carrying the new version,
                        // and responseData.Ticket.
                        TryStartUpdataAsync($"false download {AppData.AppID} {URL.Base}app/getUpdataApp?ver={appInfo.AppVersion} {responseData.Ticket}");
                    }
                }
            });
        }

        /// <summary>
        /// 尝试启动更新程序
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        internal static async Task TryStartUpdataAsync(string args)
        {
            string processName = "AVUpdata";
            // The updater starts only when no process with that name is running, so repeated
            // checks do not launch it twice.
            if (Process.GetProcessesByName(processName).Length == 0)
            {
                // The executable path is AppData.AppPath followed directly by AVUpdata.exe, so
                // AppPath must end with a directory separator.
                var psInfo = new ProcessStartInfo()
                {
                    FileName = AppData.AppPath + processName + ".exe",
                    Arguments = args,
                };
                Process process = new Process() { StartInfo = psInfo };
                await Task.Run(() =>
                {
                    // A failed start is logged and swallowed, so the returned task still completes
                    // normally.
                    try { process.Start(); }
                    catch (Exception ex)
                    { CALRONOR.Tools.Logger.WriteLog("更新启动失败", ex.Message); }
                });
            }
        }

        /// <summary>
        /// Details come from the first array element only; Necessary becomes true if any element up
        /// to the first necessary one is marked so. Example: [3.3 not necessary, 3.2.5 necessary]
        /// returns 3.3 with Necessary true. An empty array returns null.
        /// </summary>
        internal static Entitys.AppInfo GetNewVersionAppInfo(JArray array)
        {
            Entitys.AppInfo info = null;
            foreach (var item in array)
            {
                // bool.Parse accepts only true or false text, in any letter case, and throws on
                // anything else.
                bool necessary = bool.Parse(item["necessary"].ToString());
                if (info == null)
                {
                    info = new Entitys.AppInfo()
                    {
                        AppID = item["appID"].ToString(),
                        AppName = item["appName"].ToString(),
                        AppVersion = Version.Parse(item["appVersion"].ToString()),
                        PublicDate = DateTime.Parse(item["publicDate"].ToString()),
                        UpdataInfo = item["updataInfo"].ToString(),
                        Necessary = necessary
                    };
                }
                if (necessary)
                {
                    info.Necessary = necessary;
                    // Scanning stops at the first necessary release, since the result cannot
                    // change after that.
                    break;
                }
            }
            return info;
        }

        #endregion

    }
}
