/*
 * Base class for dialog models that edit a user's name and mobile number. It finds btnOK, txtName
 * and txtMobileNumber in the window by name and routes the button click to the subclass's
 * BtnOK_Click. It also offers CheckData, which the subclass calls to validate the user field. A
 * failed check writes a prompt resource into the user property and flags the box through
 * Property.IsErrorProperty. Focusing a flagged box clears its text and resets the flag, so the
 * prompt never stays as input.
 */
using AViewer.DAL;
using AViewer.Entitys;
using AViewer.Entitys.Base;
using AViewer.Extensions;
using AViewer.Service;
using AViewer.Service.Data;
using AViewer.Tools;
using System.Windows;
using System.Windows.Controls;

namespace AViewer.Views.Model
{
    abstract class BaseUserModel<T> : BaseDialogModel<T>
    {
        /// <summary>
        /// The subclass must set this before calling CheckData, since both checks read it and may
        /// overwrite its RealName and MobileNumber with prompt text.
        /// </summary>
        protected User user;
        private TextBox txtName;
        private TextBox txtMobileNumber;

        public BaseUserModel(T window) : base(window)
        {
            InitializeComponent();
        }

        protected abstract void BtnOK_Click(object sender, RoutedEventArgs e);

        private void InitializeComponent()
        {
            Button btnOK = (window as Window).FindName("btnOK") as Button;
            txtName = (window as Window).FindName("txtName") as TextBox;
            txtMobileNumber = (window as Window).FindName("txtMobileNumber") as TextBox;

            btnOK.Click += BtnOK_Click;
            txtName.GotKeyboardFocus += (s, e) => {
                if (bool.Parse(txtName.GetValue(Property.IsErrorProperty).ToString()))
                    txtName.Text = "";
                txtName.SetValue(Property.IsErrorProperty, false);
            };
            txtMobileNumber.GotKeyboardFocus += (s, e) => {
                if (bool.Parse(txtMobileNumber.GetValue(Property.IsErrorProperty).ToString()))
                    txtMobileNumber.Text = "";
                txtMobileNumber.SetValue(Property.IsErrorProperty, false);
            };
        }

        protected bool CheckData()
        {
            bool pass = true;
            pass = CheckName(pass);
            // CheckMobileNumber is called before the && is evaluated, so it runs even when the
            // name has already failed, and both boxes can show their error at once.
            pass = CheckMobileNumber(pass) && pass;
            return pass;
        }
        
        private bool CheckName(bool pass)
        {
            if (string.IsNullOrEmpty(user.RealName) || user.RealName == Application.Current.Resources["Text.NeedName"].ToString())
            {
                pass = false;
                user.RealName = Application.Current.Resources["Text.NeedName"].ToString();
                txtName.SetValue(Property.IsErrorProperty, true);
            }
            return pass;
        }

        private bool CheckMobileNumber(bool pass)
        {
            if (string.IsNullOrEmpty(user.MobileNumber) || user.MobileNumber == Application.Current.Resources["Text.NeedMobileNumber"].ToString())
            {
                user.MobileNumber = Application.Current.Resources["Text.NeedMobileNumber"].ToString();
                txtMobileNumber.SetValue(Property.IsErrorProperty, true);
                pass = false;
            }
            else
            {
                // Accepts 11 digits starting 13x, 15x except 154, or 18x.
                if (!Helper.RegularVerify(user.MobileNumber, @"^1((3[0-9])|(5[0-35-9])|(8[0-9]))\d{8}$"))
                {
                    pass = false;
                    user.MobileNumber = Application.Current.Resources["Text.NeedMobileNumber"].ToString();
                    txtMobileNumber.SetValue(Property.IsErrorProperty, true);
                }
            }
            return pass;
        }
    }
}
