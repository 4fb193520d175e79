/*
 * Wires up the buttons of a Notice dialog. OK and Cancel are each either hooked to set
 * DialogResult to true or false, or collapsed from view. The close button is always hooked to
 * close the window.
 */
using AViewer.Entitys.Base;
using System.Windows;

namespace AViewer.Views.Model
{

    internal class NoticeModel : BaseDialogModel<Notice>
    {
        #region Constructor

        public NoticeModel(Notice window, bool showButtonOK, bool showButtonCancel) : base(window)
        {
            if (showButtonOK)
            {
                window.btnOK.Click += BtnOK_Click;
            }
            else
            {
                window.btnOK.Visibility = Visibility.Collapsed;
            }

            if (showButtonCancel)
            {
                window.btnCancel.Click += BtnCancel_Click;
            }
            else
            {
                window.btnCancel.Visibility = Visibility.Collapsed;
            }

            window.btnClose.Click += BtnClose_Click;
        }

        #endregion

        #region Private

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // When the window was shown with ShowDialog, setting DialogResult closes it and hands
            // this value back to the caller.
            window.DialogResult = true;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            window.DialogResult = false;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            window.Close();
        }

        #endregion

    }

}
