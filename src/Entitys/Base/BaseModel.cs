/*
 * Shared dialog and document helpers for the app's windows. Most Show methods build a view and its
 * model, set the DataContext and the owner to the window kept here, and show it modally.
 * TryOpenPDF loads a FileModel's PDF from its stream, and on a password error it swaps in the
 * FileModel returned by a password dialog. Registration links several methods: ShowSecureShareFile
 * needs a user with a chain ID. Without one, TryShowRegisteUser asks the user to complete their
 * info and runs RegisteUser, which on success shows a certificate window with two QR codes.
 */
using AViewer.DAL;
using AViewer.Service.Data;
using AViewer.Tools;
using AViewer.Views;
using AViewer.Views.Model;
using Newtonsoft.Json.Linq;
using Syncfusion.Pdf.Parsing;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;

namespace AViewer.Entitys.Base
{
    /// <summary>
    /// 功能模型(非UI操作模型)
    /// </summary>
    class BaseModel
    {
        /// <summary>
        /// Owner for the dialogs opened here. TryShowRegisteUser and RegisteUser check its concrete
        /// type to refresh MainViewer or Wellcome data.
        /// </summary>
        private readonly Window window;
        /// <summary>
        /// 构造方法
        /// </summary>
        public BaseModel(Window window)
        {
            this.window = window;
        }

        /// <summary>
        /// 尝试获取pdf已载文件
        /// </summary>
        protected void TryOpenPDF(ref FileModel fileModel)
        {
            // Returning early keeps an already loaded document instead of opening the stream
            // again.
            if (fileModel.LoadedDocument != null) return;
            try
            {
                fileModel.LoadedDocument = new PdfLoadedDocument(fileModel.Stream);
            }
            catch (Syncfusion.Pdf.PdfInvalidPasswordException ex)
            {
                // Only this exact message leads to the password prompt. A password exception with
                // any other message is swallowed, nothing is shown, and LoadedDocument stays null.
                if (ex.Message == "Can't open an encrypted document. The password is invalid.")
                {
                    // A lambda cannot capture a ref parameter, so the value is copied to a local,
                    // changed inside the delegate, and written back afterwards.
                    FileModel model = fileModel;
                    // Invoke runs the dialog on the UI thread and blocks until it returns, so
                    // model holds the dialog's result before it is copied back.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        model = ShowInputPasswordToOpenFile(model);
                    });
                    fileModel = model;
                }
            }
            catch
            {
               
                // Any other failure shows a notice with the file's name in place of %name%.
                // LoadedDocument stays null, so callers must check it.
                Helper.ShowNoticeOK(window, Application.Current.Resources["Text.CannotOpenFile"].ToString(), Application.Current.Resources["Text.FileDamaged"].ToString().Replace("%name%", fileModel.FileInfo.Name) ?? "", "ok");
            }

        }
        /// <summary>
        /// 尝试获取pdf文件，当Password不为空时
        /// </summary>
        private FileModel ShowInputPasswordToOpenFile(FileModel fileModel)
        {
            InputPasword inputPasword = new InputPasword();
            InputPaswordModel dialogModel = new InputPaswordModel(inputPasword);
            dialogModel.FileModel = fileModel;
            // The dialog model's FileModel is used only when the dialog closes with true. On
            // cancel, the reference passed in is returned.
            if (inputPasword.ShowDialog() == true)
            {
                fileModel = dialogModel.FileModel;
            };
            return fileModel;
        }
        /// <summary>
        /// 显示关于窗口
        /// </summary>
        protected void ShowAbout()
        {
            AboutApp aboutApp = new AboutApp();
            AboutAppModel dialogModel = new AboutAppModel(aboutApp);
            aboutApp.DataContext = dialogModel;
            aboutApp.Owner = window;
            aboutApp.ShowDialog();
        }

        /// <summary>
        /// 显示DSH查验页
        /// </summary>
        protected void ShowPRILAVELFindOut()
        {
            string[] fileNames;
            // Multiple selection is off, so fileNames[0] is the only file. If the user cancels,
            // nothing is shown.
            bool result = Helper.ShowOpenFileDialog(false, out fileNames, Application.Current.Resources["Text.OpenFilterPRILAVEL"].ToString());
            if (result)
            {
                PRILAVELFindOut findOut = new PRILAVELFindOut();
                PRILAVELFindOutModel dialogModel = new PRILAVELFindOutModel(findOut);
                dialogModel.ReadPRILAVELFile(fileNames[0]);
                findOut.DataContext = dialogModel;
                findOut.Owner = window;
                findOut.ShowDialog();
            }

            
        }
        /// <summary>
        /// 显示定向分享页
        /// </summary>
        protected void ShowSecureShareFile()
        {
            // Without a user chain ID, the registration prompt runs and this method returns
            // without opening the share dialog, even when registration succeeds.
            if (AppData.AppUser == null || string.IsNullOrEmpty(AppData.AppUser.UserChainID))
            {
                TryShowRegisteUser();
                return;
            }
            DirectedSharingFile dialog = new DirectedSharingFile();
            DirectedSharingFileModel dialogModel = new DirectedSharingFileModel(dialog);
            // The open document, when it has file info, is added as a file to share.
            if (AppData.FileModel != null && AppData.FileModel.FileInfo != null)
            {
                dialogModel.AddFiles(new List<FileModel>() { AppData.FileModel });

            }
            dialog.DataContext = dialogModel;
            dialog.Owner = window;
            dialog.ShowDialog();
        }
        /// <summary>
        /// 显示用户协议
        /// </summary>
        /// <returns>是否同意</returns>
        protected virtual bool ShowUserLicense()
        {
            UserLicenseDialog dialog = new UserLicenseDialog();
            UserLicenseDialogModel model = new UserLicenseDialogModel(dialog);
            dialog.DataContext = model;
            dialog.Owner = window;
            // ShowDialog returns a nullable bool, so comparing with true turns both false and null
            // into false.
            return dialog.ShowDialog() == true;
        }
        /// <summary>
        /// 尝试显示用户注册窗口
        /// </summary>
        protected void TryShowRegisteUser()
        {

            // && short-circuits, so RegisteUser runs only after the user confirms the notice. The
            // account button refreshes only when both calls return true.
            if (Helper.ShowNoticeOKCancel(window, Application.Current.Resources["Text.NeedUserInfo"].ToString(),
                Application.Current.Resources["Text.NeedRealUserInfo"].ToString(),
                Application.Current.Resources["Text.CompleteUserInfo"].ToString()) && RegisteUser())
            {
                if (window is MainViewer)
                {
                    (window.DataContext as MainViewerModel).SetUserAccountButton();
                }
            }
        }
        /// <summary>
        /// 显示用户注册窗口
        /// </summary>
        /// <returns>注册结果</returns>
        protected bool RegisteUser()
        {
            bool result = false;
            RegisteUser registe = new RegisteUser();
            RegisteUserModel dialogModel = new RegisteUserModel(registe);
            dialogModel.RegistedUser = AppData.AppUser;
            registe.DataContext = dialogModel;
            if ((bool)registe.ShowDialog())
            {
                if (window is Wellcome)
                {
                    (window.DataContext as WellcomeModel).SetUIData();
                }
                // Both QR codes encode the user address followed by the chain ID. They differ only
                // in one color argument, red (ARGB 255,230,0,18) versus black, with white as the
                // other.
                var sfsQRCode = Helper.GetQRCode(URL.UserAddress + dialogModel.RegistedUser.UserChainID, 50, 0, System.Drawing.Color.White, System.Drawing.Color.FromArgb(255, 230, 0, 18));
                var QRCode = Helper.GetQRCode(URL.UserAddress + dialogModel.RegistedUser.UserChainID, 50, 0, System.Drawing.Color.White, System.Drawing.Color.Black);
                var bulletin = new BulletinBoard();
                // The window becomes the certificate's owner only while it is active.
                if (window.IsActive) bulletin.Owner = window;
                bulletin.ucTemplate.Style = Application.Current.Resources["Template.CongratulateCertificate"] as Style;
                CongratulateCertificateModel model = new CongratulateCertificateModel(bulletin, 10)
                {
                    LicenseCode = dialogModel.RegistedUser.UserChainID,
                    Holder = dialogModel.RegistedUser.RealName,
                    MobileNumber = dialogModel.RegistedUser.MobileNumber,
                    LimitTo = DateTime.Today.ToString("D"),
                    Date = DateTime.Today.ToString("D"),
                    FENRANORSign = Helper.ConvertBitmapToImageSource(sfsQRCode),
                    Certificate = Helper.ConvertBitmapToImageSource(QRCode)
                };
                bulletin.DataContext = model;
                // Show is non-modal, so the method returns true while the certificate window is
                // still open.
                bulletin.Show();
                result = true;
            }
            return result;
        }
    }
}
