/*
 * Drives a cover settings panel on top of DragPanel: its buttons search text, clear and apply
 * covers through the shared view model, and it shows progress while applying. The view model must
 * be a PdfViewerModel with a loaded document, since initialization subscribes to that document's
 * RedactionProgress. Apply shows progress at 0 %, progress events update it on the UI thread, and
 * ApplyCoverFinished hides it. Loading the panel disables the window, and closing clears covers
 * and leaves redaction mode.
 */
using AViewer.Component;
using AViewer.Entitys.Base;
using AViewer.Entitys;
using AViewer.Service.Data;
using AViewer.Tools;
using AViewer.Views.Model;
using Syncfusion.Pdf.Parsing;
using System;
using System.Windows.Controls;
using System.Windows;

namespace AViewer.Component.Model
{
    internal class CoverSettingModel : DragPanel
    {
        public CoverSettingModel(UserControl component, BaseViewModel viewModel) : base(component, viewModel)
        {
            // as gives null for a control that is not a CoverSetting.
            this.component = component as CoverSetting;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            Button btnClear = (Button)componentRoot.FindName("btnClear");
            Button btnApply = (Button)componentRoot.FindName("btnApply");
            Button btnCancel = (Button)componentRoot.FindName("btnCancel");
            Button btnSearch = (Button)componentRoot.FindName("btnSearch");
            btnCancel.Click += CloseClick;
            btnApply.Click += ButtonClick;
            btnClear.Click += ButtonClick;
            btnSearch.Click += ButtonClick;

            viewModel.ApplyCoverFinished += ViewModel_ApplyCoverFinished;

            (viewModel as PdfViewerModel)!.pdfViewerControl.LoadedDocument.RedactionProgress += LoadedDocument_RedactionProgress;

        }

        internal override void Component_Loaded(object sender, RoutedEventArgs e)
        {
            base.Component_Loaded(sender, e);
            SetWindowEnable(false);
        }
        private void ButtonClick(object sender, RoutedEventArgs e)
        {
            string btnName = ((Button)sender).Name;
            switch (btnName)
            {
                case "btnApply":
                    TextBlock JobMessage = (TextBlock)componentRoot.FindName("JobMessage");
                    ProgressBar ProgressJob = (ProgressBar)componentRoot.FindName("ProgressJob");
                    StackPanel ApplyProgress = (StackPanel)componentRoot.FindName("ApplyProgress");
                    // Text is the resource word, the number and a percent sign, e.g. the Finishing
                    // text then "0 %".
                    JobMessage.Text = String.Format("{0} {1} %", Application.Current.Resources["Text.Finishing"], 0);
                    ProgressJob.Value = 0;
                    ApplyProgress.Visibility = Visibility.Visible;
                    viewModel.ApplyCover();
                    break;
                case "btnClear":
                    viewModel.ClearCover();
                    break;
                case "btnSearch":
                    TextBox keyWord = (TextBox)componentRoot.FindName("txbKeyword");
                    // An empty keyword starts no search.
                    if (keyWord.Text.Length > 0)
                    {
                        viewModel.SearchForCover(keyWord.Text);
                    }
                    break;
                default: break;
            }
        }

        private void LoadedDocument_RedactionProgress(object? sender, RedactionProgressEventArgs arguments)
        {
            // Invoke runs the update on the UI thread and waits for it, so progress may be raised
            // from another thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                TextBlock JobMessage = (TextBlock)componentRoot.FindName("JobMessage");
                ProgressBar ProgressJob = (ProgressBar)componentRoot.FindName("ProgressJob");
                JobMessage.Text = String.Format("{0} {1} %", Application.Current.Resources["Text.Finishing"], arguments.Progress);
                ProgressJob.Value = arguments.Progress;
            });
        }



        private void ViewModel_ApplyCoverFinished()
        {
            StackPanel ApplyProgress = (StackPanel)componentRoot.FindName("ApplyProgress");
            ApplyProgress.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Unapplied covers are cleared before redaction mode is left and the panel closed.
        /// </summary>
        internal override void Close()
        {
            viewModel.ClearCover();
            viewModel.RedactionMode(false);
            base.Close();
        }

        /// <summary>
        /// Reports whether covers exist that have not been applied yet.
        /// </summary>
        internal override bool CheckClosePanel()
        {
            return viewModel.OperateData.ExistUnApplyCover;
        }
    }
}
