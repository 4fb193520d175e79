/*
 * Drives the registration dialog. It asks the server for a verification code, then on OK registers
 * the user and installs a certificate obtained with the ticket returned by registration. Name and
 * mobile number are bound two-way to the user object. userRegisteStep records that registration
 * has succeeded, so a retry after a failed certificate download goes straight to the certificate
 * request. On full success the user is saved locally, becomes AppData.AppUser, and the dialog
 * closes with a true result.
 */
using AViewer.DAL;
using AViewer.Entitys;
using AViewer.Extensions;
using AViewer.Service.Data;
using AViewer.Tools;
using CALRONOR.Tools.Cryptography;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace AViewer.Views.Model
{
    internal class RegisteUserModel : BaseUserModel<RegisteUser>
    {
        private int userRegisteStep = 0;
        /// <summary>
        /// Setting a new user also rebinds the name and mobile boxes to it, so assign it before the
        /// dialog is used.
        /// </summary>
        public User RegistedUser { get => user; set { user = value; Binding(); } }

        /// <summary>
        /// Issued by a successful registration and needed for the certificate request that follows.
        /// </summary>
        private string ticket = string.Empty;

        public RegisteUserModel(RegisteUser window) : base(window)
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            window.titleText.Text = Application.Current.Resources["Text.UserInfo"].ToString();

            window.txtVerificationCode.GotKeyboardFocus += (s, e) =>
            {
                if (Boolean.Parse(window.txtVerificationCode.GetValue(Property.IsErrorProperty).ToString()))
                {
                    window.txtVerificationCode.Text = "";
                }
                window.txtVerificationCode.SetValue(Property.IsErrorProperty, false);
            };
            window.txtName.GotKeyboardFocus += (s, e) =>
            {
                if (Boolean.Parse(window.txtName.GetValue(Property.IsErrorProperty).ToString()))
                {
                    window.txtName.Text = "";
                }
                window.txtName.SetValue(Property.IsErrorProperty, false);
            };
            window.txtMobileNumber.GotKeyboardFocus += (s, e) =>
            {
                if (Boolean.Parse(window.txtMobileNumber.GetValue(Property.IsErrorProperty).ToString()))
                {
                    window.txtMobileNumber.Text = "";
                }
                window.txtMobileNumber.SetValue(Property.IsErrorProperty, false);
            };
            window.btnGetCode.Click += BtnGetCode_Click;
            window.btnCancel.Click += BtnCancel_Click;
            window.hypThank.Click += (s, e) => Process.Start(new ProcessStartInfo(URL.Websit + "Thanks") { UseShellExecute = true });
            window.hypPrivacyPolicy.Click += (s, e) => Process.Start(new ProcessStartInfo(URL.Websit + "PrivacyPolicy") { UseShellExecute = true });
        }

        /// <summary>
        /// Clears the identity fields of the current application user.
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            AppData.AppUser.UserID = "";
            AppData.AppUser.UserChainID = null;
            AppData.AppUser.PublicKey = null;
        }

        private void BtnGetCode_Click(object sender, RoutedEventArgs e)
        {
            if (CheckData())
            {
                window.btnGetCode.IsEnabled = false;
                // The request is not awaited, so the countdown starts at once whatever the server
                // answers. The button stays disabled until the countdown ends.
                NetWorker.PostDataToURL<string>("user/GetVerificationCode", window.txtMobileNumber.Text, "", false);
                SwitchBtnGetCodeText(60);
            }
        }

        /// <summary>
        /// Re-enables OK at the end on every path, including when the input checks fail.
        /// </summary>
        protected async override void BtnOK_Click(Object sender, RoutedEventArgs e)
        {
            window.tbState.Text = "";
            user.IsContact = false;
            user.JoinDate = DateTime.Today;
            user.LicenseExpiration = DateTime.Today.AddYears(1);
            user.VerificationCode = window.txtVerificationCode.Text;

            bool pass = CheckData() && CheckVerificationCode();

            window.btnOK.IsEnabled = false;

            if (pass)
            {
                window.Loading.Visibility = Visibility.Visible;
                string message = string.Empty;
                // Step 0 registers. Once that succeeds the step stays at 1, so pressing OK again
                // skips registration and only retries the certificate.
                if (userRegisteStep == 0)
                {
                    ResponseData returnValue = await Register();
                    if (returnValue.Code == StateCode.OK)
                    {
                        userRegisteStep = 1;
                    }
                    else
                    {
                        pass = false;
                        if (returnValue.Code == StateCode.VerificationCodeInvalid)
                        {
                            message = Application.Current.Resources["Text.Error.4000"].ToString();
                        }
                        else
                        {
                            message = Application.Current.Resources["Text.Error.RegisterError"].ToString();
                        }
                        window.btnOK.SetValue(Property.TextProperty, Application.Current.Resources["Text.User.Retry"]);
                    }
                }
                // If the dialog was closed while registration was pending, the certificate is not
                // requested and the window is closed below.
                if ((window.IsVisible) && pass && (userRegisteStep == 1))
                {
                    pass = await InstallCertificate(ticket);
                    if (pass)
                    {
                        UserDAL userDAL = new UserDAL();
                        // Deletes any stored record before saving, so the local store ends with
                        // just the new one.
                        userDAL.DeleteUser(user);
                        userDAL.SaveUser(user);
                        AppData.AppUser = user;
                    }
                    else
                    {
                        message = Application.Current.Resources["Text.Error.DownloadCertError"].ToString();
                    }
                }
                if (window.IsVisible)
                {
                    if (pass)
                    {
                        window.DialogResult = true;
                    }
                    else
                    {
                        window.tbState.Text = message;
                    }
                    window.Loading.Visibility = Visibility.Hidden;
                }
                else
                {
                    window.Close();
                }
            }

            window.btnOK.IsEnabled = true;
        }

        private void Binding()
        {
            window.txtName.SetBinding(TextBox.TextProperty, new Binding("RealName") { Source = RegistedUser, Mode = BindingMode.TwoWay });
            window.txtMobileNumber.SetBinding(TextBox.TextProperty, new Binding("MobileNumber") { Source = RegistedUser, Mode = BindingMode.TwoWay });
            window.titleText.Text = Application.Current.Resources["Text.UserInfo"].ToString();
        }

        private async Task<ResponseData> Register()
        {
            window.tbState.Text = Application.Current.Resources["Text.Register"].ToString();
            // The verification code is sent in the call's third argument, the same slot that
            // carries the ticket for the certificate request.
            ResponseData returnValue = await NetWorker.PostDataToURL<User>("user/Register", user, user.VerificationCode, false);
            if (returnValue.Code == StateCode.OK)
            {
                user.UserID = returnValue.JsonData["userId"].ToString();
                user.RealName = returnValue.JsonData["RealName"].ToString();
                user.UserChainID = returnValue.JsonData["UserChainID"].ToString();
                user.PublicKey = returnValue.JsonData["PublicKey"].ToString();
                // Keeps the ticket for InstallCertificate, including for a later retry.
                ticket = returnValue.Ticket;
            }
            return returnValue;
        }

        private async Task<bool> InstallCertificate(string ticket)
        {
            bool pass = false;
            window.tbState.Text = Application.Current.Resources["Text.GetCert"].ToString();
            // A certificate request is created locally and sent with the ticket. The server's
            // reply carries the PFX content and its password.
            string csr = CAUtil.CertificateRequestWithRSA();
            ResponseData returnValue = await NetWorker.PostDataToURL<string>("user/RequestCertificate", csr, ticket, false);
            if (returnValue.Code == StateCode.OK)
            {
                string pfx = returnValue.JsonData["pfx"].ToString();
                string pwd = returnValue.JsonData["pwd"].ToString();
                // Any installed certificate for the same chain ID is removed first, so only one
                // remains after installation.
                X509Certificate2 exist = CAUtil.GetCertificateFromStore(returnValue.JsonData["chainid"].ToString(), AppData.AppCertificateName);
                if (exist != null)
                {
                    CAUtil.Remove(exist);
                }
                CAUtil.InstallCertificate(pfx, pwd);
                pass = true;
            }

            return pass;
        }

        /// <summary>
        /// With 60 the label counts down from 60 to 1, one step per second. It then shows the plain
        /// caption again and re-enables the button.
        /// </summary>
        private async void SwitchBtnGetCodeText(int second)
        {
            for (int i = 0; i < second; i++)
            {
                window.btnGetCode.SetValue(Property.TextProperty, String.Format("{0}({1})", Application.Current.Resources["Text.User.GetVerificationCode"], second - i));
                await Task.Delay(1000);
            }
            window.btnGetCode.SetValue(Property.TextProperty, String.Format("{0}", Application.Current.Resources["Text.User.GetVerificationCode"]));
            window.btnGetCode.IsEnabled = true;
        }

        private bool CheckVerificationCode()
        {
            // The box can hold its own error messages as text. Text equal to either message
            // therefore counts as missing.
            if (String.IsNullOrEmpty(user.VerificationCode) ||
                user.VerificationCode == Application.Current.Resources["Text.NeedVerificationCode"].ToString() ||
                user.VerificationCode == Application.Current.Resources["Text.VerificationCodeInvalid"].ToString())
            {
                window.txtVerificationCode.Text = Application.Current.Resources["Text.NeedVerificationCode"].ToString();
                window.txtVerificationCode.SetValue(Property.IsErrorProperty, true);
                return false;
            }
            return true;
        }

    }
}
