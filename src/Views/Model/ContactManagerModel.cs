/*
 * Opens the contact manager dialog, giving its contact picker a new ContactsModel as DataContext
 * so the picker's bindings resolve against it.
 */
using System.Windows;

using AViewer.Component.Model;
using AViewer.Entitys;
using AViewer.Entitys.Base;
using AViewer.Views;
using AViewer.Tools;

namespace AViewer.Views.Model
{
    internal class ContactManagerModel : BaseDialogModel<ContactManager>
    {
        public ContactManagerModel(ContactManager window, BaseViewModel viewerModel) : base(window, viewerModel)
        {
            ContactsModel contactsModel=new ContactsModel(window.comSelectContacts);
            window.comSelectContacts.DataContext = contactsModel;
        }
    }
}
