/*
 * Edits one contact in a dialog. Setting Contact binds the name and mobile number boxes two-way to
 * that User, so typing writes straight into it. Focusing a box that is flagged as an error empties
 * it and clears the flag. OK validates, then either saves a user that has a UserID, accepts a
 * contact already stored locally, or asks the server for the contact's details and saves them on
 * success, showing an error text otherwise.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using AViewer.DAL;
using AViewer.Entitys;
using AViewer.Extensions;
using AViewer.Service;
using AViewer.Service.Data;

namespace AViewer.Views.Model
{
    internal class ContactInfoModel : BaseUserModel<ContactInfo>
    {
        public User Contact {
            get => user;
            set
            {
                user = value;
                Binding();
            }
        }

        public ContactInfoModel(ContactInfo window) : base(window)
        {           
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            window.txtName.GotKeyboardFocus += (s, e) =>
            {
                if (bool.Parse(window.txtName.GetValue(Property.IsErrorProperty).ToString()))
                {
                    window.txtName.Text = "";
                }
                window.txtName.SetValue(Property.IsErrorProperty, false);
            };
            window.txtMobileNumber.GotKeyboardFocus += (s, e) =>
            {
                if (bool.Parse(window.txtMobileNumber.GetValue(Property.IsErrorProperty).ToString()))
                {
                    window.txtMobileNumber.Text = "";
                }
                window.txtMobileNumber.SetValue(Property.IsErrorProperty, false);
            };
        }

        protected async override void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            window.tbState.Text="";
            // Set before validation, so the flag stays on the user even when CheckData fails.
            user.IsContact = true;
            if (CheckData())
            {
                UserDAL userDAL = new UserDAL();
                window.Loading.Visibility = Visibility.Visible;
                // A user with a UserID is saved locally without asking the server.
                if (!string.IsNullOrEmpty(user.UserID))
                {
                    userDAL.SaveUser(user);
                    window.DialogResult = true;
                }else if (IsContactInDB())
                {
                    window.DialogResult = true;
                }
                else
                {
                    StateCode stateCode= await BackgroundAction.GetContactInfo(user);
                    if(stateCode == StateCode.OK)
                    {
                        userDAL.SaveUser(user);
                        window.DialogResult = true;
                    }
                    else
                    {
                        string err;
                        // Only a failed signature check gets its own message; every other non-OK
                        // code shows the no-response text.
                        if (stateCode == StateCode.SignatureVerificationFailed)
                        {
                            err = Application.Current.Resources["Text.Error.4001"].ToString();
                        }
                        else
                        {
                            err= Application.Current.Resources["Text.Error.NoResponse"].ToString();
                        }
                        window.tbState.Text = err;
                    }
                }
                // Runs on every path through the checked branch, including after DialogResult has
                // been set.
                window.Loading.Visibility = Visibility.Hidden;
            }
        }

        private void Binding()
        {
            window.txtName.SetBinding(TextBox.TextProperty, new Binding("RealName") { Source = Contact,Mode=BindingMode.TwoWay});
            window.txtMobileNumber.SetBinding(TextBox.TextProperty, new Binding("MobileNumber") { Source = Contact, Mode = BindingMode.TwoWay });
        }
        private bool IsContactInDB()
        {
            UserDAL userDAL = new UserDAL();
            return userDAL.CountContacts(user)>0;
        }
    }
}
