/*
 * Builds the contact list view: reads all contacts from the database off the UI thread, groups
 * them by Capital into one expander each, and creates a templated panel with its own
 * ContactInstanceModel per contact. It owns SelectedContacts, which the per-contact models edit,
 * and exposes the component they use to switch to the empty state. Adding or editing opens a
 * ContactInfo dialog and rebuilds the whole list only when the dialog returns true. The add
 * buttons are hooked only after the first read finishes.
 */
using AViewer.DAL;
using AViewer.Entitys;
using AViewer.Service.Data;
using AViewer.Views;
using AViewer.Views.Model;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using User = AViewer.Entitys.User;

namespace AViewer.Component.Model
{
    internal class ContactsModel
    {
        internal Contacts component;
        internal ObservableCollection<User> SelectedContacts { get; set; }
        private ObservableCollection<User> loadedContacts;

        public ContactsModel(Contacts component)
        {
            this.component = component;
            this.component.DataContext = this;

            SelectedContacts = new ObservableCollection<User>();
            InitializeComponent();
        }
        /// <summary>
        /// Called as async void from the constructor, which therefore returns before contacts are
        /// loaded and before the add buttons have handlers.
        /// </summary>
        private async void InitializeComponent()
        {
            await ReadContacts(true);

            component.btnAddContact.Click += ButtonClick;
            component.btnAddContact2.Click += ButtonClick;
        }
        internal async Task ReadContacts(bool isExpanded = false)
        {
            loadedContacts = new ObservableCollection<User>();
            // Old panels are cleared before the read, so the list is empty while loading.
            component.stContacts.Children.Clear();
            // The database read runs on the thread pool; the assigned field is read only after the
            // await, back on the UI side.
            await Task.Run(() =>
            {
                UserDAL userDAL = new();
                loadedContacts = userDAL.SelectContacts();
            });
            if (loadedContacts.Count > 0)
            {
                // Sorting before grouping keeps expanders in Capital order, e.g. contacts with B,
                // A, B give an A group then a B group of two.
                foreach (IGrouping<String, User> contactGroup in loadedContacts.OrderBy(c => c.Capital).GroupBy(c => c.Capital))
                {
                    WrapPanel wrapContacts = new();
                    foreach (User contact in contactGroup.ToList())
                    {
                        UserControl contactPanl = GetContactPanl(contact);
                        wrapContacts.Children.Add(contactPanl);
                    }
                    Expander expander = new()
                    {
                        Header = contactGroup.Key,
                        Style = (Style)App.Current.Resources["Style.ContactsExpander"],
                        Content = wrapContacts,
                        IsExpanded = true
                    };

                    component.stContacts.Children.Add(expander);
                }
                component.scrovContacts.Visibility = Visibility.Visible;
                component.btnAddContact2.Visibility = Visibility.Collapsed;
            }
            else
            {
                component.scrovContacts.Visibility = Visibility.Collapsed;
                component.btnAddContact2.Visibility = Visibility.Visible;
            }
        }

        void ButtonClick(
            object sender,
            RoutedEventArgs e)
        {
            String btnName = ((Button)sender).Name;
            switch (btnName)
            {
                case "btnAddContact":
                case "btnAddContact2":
                    ShowContactInfo();
                    break;
                default:
                    break;
            }
        }

        internal async void ShowContactInfo(User contact = null)
        {
            ContactInfo contactInfo = new ContactInfo();

            ContactInfoModel infoModel = new ContactInfoModel(contactInfo);
            // A null contact means adding, so the dialog gets a blank User.
            infoModel.Contact = contact ?? new User();
            contactInfo.DataContext = infoModel;

            // Only a true result reloads; a false result leaves the list as it was.
            if (contactInfo.ShowDialog().Value)
            {
                await ReadContacts(true);
            }

        }


        UserControl GetContactPanl(User contact)
        {
            UserControl contactPanl = new()
            {
                Style = (Style)App.Current.Resources["Template.ContactInstance"]
            };
            // The template is applied at once so its named parts exist; the instance model still
            // reads them on Loaded.
            contactPanl.ApplyTemplate();
            ContactInstanceModel instanceModel = new(this, contactPanl, contact);
            contactPanl.DataContext = instanceModel;
            return contactPanl;
        }
        internal delegate void UpdataNonePublicKeyDelegate(User contact);

    }

}
