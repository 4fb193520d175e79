/*
 * Binds one contact's templated panel to its User and turns the panel's checkbox and buttons into
 * actions on the shared contacts list. The constructor only stores its parts and waits for Loaded,
 * because the named elements are looked up in the panel's template there. Checking the box adds or
 * removes the contact in the parent model's SelectedContacts, which every panel edits. A contact
 * without a public key shows an error line and a refresh button that fetches its info, saves it
 * and clears the error. The trash button deletes the contact and prunes groups that become empty.
 */
using AViewer.DAL;
using AViewer.Entitys;
using AViewer.Service.Data;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace AViewer.Component.Model
{
    internal class ContactInstanceModel
    {
        /// <summary>
        /// Templated panel built by ContactsModel; every element lookup goes through its Template.
        /// </summary>
        UserControl contactPanl;
        /// <summary>
        /// Owner that holds SelectedContacts and the contact list component.
        /// </summary>
        ContactsModel contactsModel;
        internal User Contact { get; set; }
        public ContactInstanceModel(ContactsModel contactsModel, UserControl contactPanl, User contact)
        {
            this.contactsModel = contactsModel;
            this.contactPanl = contactPanl;
            this.Contact = contact;
            // Template parts are looked up on Loaded, so nothing is wired until the panel is first
            // loaded.
            contactPanl.Loaded += Component_Loaded;
        }

        private void Component_Loaded(object sender, RoutedEventArgs e)
        {
            TextBlock txtContactName = (TextBlock)contactPanl.Template.FindName("txtContactName", contactPanl);
            TextBlock txtEmail = (TextBlock)contactPanl.Template.FindName("txtEmail", contactPanl);
            // Wiring runs only when the template yields txtContactName; the other named parts are
            // then used without a null check.
            if (txtContactName != null)
            {
                txtContactName.SetBinding(TextBlock.TextProperty, new Binding("RealName") { Source = this.Contact, Mode = BindingMode.OneWay });
                txtEmail.SetBinding(TextBlock.TextProperty, new Binding("Email") { Source = this.Contact, Mode = BindingMode.OneWay });
                CheckBox cbSelect = (CheckBox)contactPanl.Template.FindName("cbSelect", contactPanl);
                // Checked and Unchecked share one handler, which toggles list membership rather
                // than reading IsChecked.
                cbSelect.Checked += CbSelect_CheckAction;
                cbSelect.Unchecked += CbSelect_CheckAction;
                ((Button)contactPanl.Template.FindName("btnEdit", contactPanl)).Click += Button_Click;
                ((Button)contactPanl.Template.FindName("btnTrash", contactPanl)).Click += Button_Click;
                // A null or empty key disables selection and offers the refresh button through
                // ShowPublicKeyError.
                if (string.IsNullOrEmpty(Contact.PublicKey))
                {
                    ShowPublicKeyError(true);
                }
            }
        }

        /// <summary>
        /// Membership toggle: a contact already in the list is removed, otherwise it is added, so
        /// the list follows the box while each change raises one event.
        /// </summary>
        private void CbSelect_CheckAction(object sender, RoutedEventArgs e)
        {
            if (contactsModel.SelectedContacts.Contains(Contact))
            {
                contactsModel.SelectedContacts.Remove(Contact);
            }
            else
            {
                contactsModel.SelectedContacts.Add(Contact);
            }
        }

        void Button_Click(object sender, RoutedEventArgs e)
        {
            String btnName = (sender as Button).Name;
            // Matches on the element's Name from the template; btnRefresh reaches this only while
            // its Click is attached by ShowPublicKeyError(true).
            switch (btnName)
            {
                case "btnRefresh":
                    RefreshContact();
                    break;
                case "btnEdit":
                    contactsModel.ShowContactInfo(this.Contact);
                    break;
                case "btnTrash":
                    DelContact();
                    break;
            }
        }
        /// <summary>
        /// On OK the refreshed contact is saved and both the spinner and the key error are hidden;
        /// on any other code only the spinner goes, so the error and refresh button stay.
        /// </summary>
        private async void RefreshContact()
        {
            ShowWaitting(true);
            if (await BackgroundAction.GetContactInfo(Contact) == StateCode.OK)
            {
                UserDAL userDal = new UserDAL();
                userDal.SaveUser(Contact);
                ShowPublicKeyFinished();
            }
            else
            {
                ShowWaitting(false);
            }
        }

        private void DelContact()
        {
            // A panel with no parent is already out of the view, and then nothing is deleted from
            // the database either.
            if (contactPanl.Parent != null)
            {
                UserDAL userDal = new();
                userDal.DeleteUser(Contact);
                // These casts expect the layout built by ContactsModel.ReadContacts: panel in a
                // WrapPanel, inside an Expander, inside a StackPanel.
                WrapPanel wrapContacts = (WrapPanel)contactPanl.Parent;
                wrapContacts.Children.Remove(contactPanl);
                // An emptied group loses its Expander; if that was the last group the list is
                // hidden and the empty-state add button shown, as ReadContacts does with no
                // contacts.
                if (wrapContacts.Children.Count == 0)
                {
                    Expander expander = (Expander)wrapContacts.Parent;
                    StackPanel rootPanel = (StackPanel)expander.Parent;
                    rootPanel.Children.Remove(expander);
                    if (rootPanel.Children.Count == 0)
                    {
                        contactsModel.component.scrovContacts.Visibility = Visibility.Collapsed;
                        contactsModel.component.btnAddContact2.Visibility = Visibility.Visible;
                    }
                }
            }
        }
        internal void ShowPublicKeyGetting()
        {
            ShowWaitting(true);
        }
        internal void ShowPublicKeyFinished()
        {
            ShowWaitting(false);
            ShowPublicKeyError(false);
        }
        void ShowWaitting(bool show)
        {
            Image imgLoading = (Image)contactPanl.Template.FindName("Loading", contactPanl);
            // Hidden keeps the image's layout space, so the panel does not shift while loading.
            imgLoading.Visibility = show ? Visibility.Visible : Visibility.Hidden;
        }
        void ShowPublicKeyError(bool show)
        {
            TextBlock txtPublicKeyError = (TextBlock)contactPanl.Template.FindName("txtPublicKeyError", contactPanl);
            txtPublicKeyError.Visibility = show ? Visibility.Visible : Visibility.Hidden;
            Button btnRefresh = (Button)contactPanl.Template.FindName("btnRefresh", contactPanl);
            btnRefresh.Visibility = show ? Visibility.Visible : Visibility.Hidden;
            CheckBox cbSelect = (CheckBox)contactPanl.Template.FindName("cbSelect", contactPanl);
            // Click is attached on show and detached on hide, so btnRefresh routes to Button_Click
            // only while the key error is shown.
            if (show)
            {
                btnRefresh.Click += Button_Click;
                cbSelect.IsEnabled = false;
                contactPanl.ToolTip = App.Current.Resources["Text.Contact.NeedCloudInfo"].ToString();
            }
            else
            {
                btnRefresh.Click -= Button_Click;
                cbSelect.IsEnabled = true;
                contactPanl.ToolTip = null;
            }
        }
    }
}
