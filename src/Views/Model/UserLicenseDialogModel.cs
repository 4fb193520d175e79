/*
 * Shows the current AppData.AppUser in a license dialog, with two QR codes: one for the website
 * with an f=aviewer query, and one for the user's address by chain ID. After a confirmation, the
 * delete button removes the user's certificate from the store, clears the recent files and the
 * user record, and loads a replacement user before closing with a true result.
 */
using AViewer.DAL;
using AViewer.Entitys;
using AViewer.Entitys.Base;
using AViewer.Service;
using AViewer.Service.Data;
using AViewer.Tools;
using CALRONOR.Tools.Cryptography;
using System.Collections.Generic;
using System.Windows;

namespace AViewer.Views.Model
{
    class UserLicenseDialogModel : BaseDialogModel<UserLicenseDialog>
    {
        public UserLicenseDialogModel(UserLicenseDialog window) : base(window)
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            window.txtLicenseCode.Text = AppData.AppUser.UserChainID;
            window.txtRealname.Text = AppData.AppUser.RealName;
            window.txtMobileNumber.Text = AppData.AppUser.MobileNumber;
            window.txtIssueDate.Text = AppData.AppUser.JoinDate.ToString("D");

            System.Drawing.Bitmap siteQRCode = Helper.GetQRCode(URL.Websit + "?f=aviewer", 100, 0,
                System.Drawing.Color.White, System.Drawing.Color.FromArgb(255, 230, 0, 18));
            window.imgFENRANOR.Source = Helper.ConvertBitmapToImageSource(siteQRCode);

            System.Drawing.Bitmap userQRCode = Helper.GetQRCode(URL.UserAddress + AppData.AppUser.UserChainID, 100, 0,
                System.Drawing.Color.White, System.Drawing.Color.Black);
            window.imgLicense.Source = Helper.ConvertBitmapToImageSource(userQRCode);

            window.btnDeleteLocal.Click += BtnDeleteLocal_Click;
        }

        private void BtnDeleteLocal_Click(object sender, RoutedEventArgs e)
        {
            if (Helper.ShowNoticeOKCancel(window, Application.Current.Resources["Text.Cert.DeleteLocal"].ToString(), Application.Current.Resources["Text.Cert.DeleteLocalAll"].ToString(), "ok"))
            {
                // The certificate is looked up by chain ID and the app certificate name; when none
                // is found, this step is skipped and the database cleanup still runs.
                var cert =  CAUtil.GetCertificateFromStore(AppData.AppUser.UserChainID, AppData.AppCertificateName);
                if (cert != null)
                {
                    CAUtil.Remove(cert);
                }
                // 清理DB
                RecentFileDAL recentFileDAL = new RecentFileDAL();
                recentFileDAL.DeleteAll();

                UserDAL userDAL = new UserDAL();
                userDAL.DeleteUser(AppData.AppUser);

                // AppData.AppUser is replaced with the result of GetRegistedUser and given the
                // machine info, so the rest of the app keeps a user object after the deletion.
                AppData.AppUser = userDAL.GetRegistedUser();
                AppData.AppUser.UsingMAC = Helper.GetMachingInfo();
                window.DialogResult = true;
            }
        }
    }
}
