/*
 * Asks for a password and uses it to open the encrypted PDF held in FileModel. On success it
 * stores the loaded document back on FileModel and closes with DialogResult true; on a wrong
 * password it shows tbState. FileModel must be set before OK is clicked, because Button_Click
 * reads it.
 */
using AViewer.Entitys;
using AViewer.Entitys.Base;
using AViewer.Service.Data;
using Syncfusion.Pdf.Parsing;
using System;
using System.Windows;

namespace AViewer.Views.Model
{
    class InputPaswordModel : BaseDialogModel<InputPasword>
    {
        public FileModel FileModel { get; set; }

        public InputPaswordModel(InputPasword window) : base(window)
        {
            window.btnOK.Click += Button_Click;
            window.tb_Password.GotFocus += Tb_Password_GotFocus;
        }

        private void Tb_Password_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focusing the box clears the previous attempt and hides the error text, so each retry
            // starts empty.
            window.tb_Password.Text = string.Empty;
            window.tbState.Visibility = System.Windows.Visibility.Hidden;
        }

        // 尝试打开文档
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            string pwd = window.tb_Password.Text.Trim();
            // A blank or whitespace-only password, or a missing stream, leaves the dialog open and
            // does nothing.
            if (!string.IsNullOrEmpty(pwd) && FileModel.Stream != null)
            {
                TryOpenDocument(pwd);
            }
        }

        private void TryOpenDocument(string password)
        {
            // Only PDF files are handled, so any other type leaves the dialog open.
            if(FileModel.Type == FileType.PDF)
            {
                TryOpenPDF(password);
            }
        }

        private void TryOpenPDF(string password)
        {
            try
            {
                FileModel.LoadedDocument = new PdfLoadedDocument(FileModel.Stream, password);
                // Setting DialogResult closes a window shown with ShowDialog and returns true to
                // the caller.
                window.DialogResult = true;
            }
            catch (Syncfusion.Pdf.PdfInvalidPasswordException ex)
            {
                // The error text appears only when the message matches this exact string; any
                // other message leaves the dialog unchanged.
                if (ex.Message == "Can't open an encrypted document. The password is invalid.")
                {
                    window.tbState.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }
    }
}
