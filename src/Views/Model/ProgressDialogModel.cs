/*
 * Drives a ProgressDialog from a BackgroundWorker that reports progress and supports cancellation.
 * A caller sets the title, icon and group-progress visibility, attaches button and DoWork
 * handlers, then starts the worker with RunWorkAsync. The job calls ReportProgress, whose updates
 * reach Bw_ProgressChanged to move the bar and message, and Bw_RunWorkerCompleted shows the
 * outcome. Close marshals onto the window's dispatcher, so the job thread can call it.
 */
using AViewer.Entitys.Base;
using AViewer.Extensions;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace AViewer.Views.Model
{
    internal class ProgressDialogModel : BaseDialogModel<ProgressDialog>
    {
        #region Field

        /// <summary>
        /// One worker per dialog; IsBusy, cancellation and progress all go through it, and
        /// RunWorkerAsync throws if called again while it is busy.
        /// </summary>
        private BackgroundWorker bw;

        #endregion

        #region Properties

        internal string Title
        {
            set
            {
                window.titleText.Text = value;
            }
        }

        internal string Ico
        {
            set
            {
                // value is appended to the pack URI of the application's Resources folder, so it
                // is a file name or subpath there.
                window.Ico.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/" + value, UriKind.RelativeOrAbsolute));
            }
        }

        internal bool ShowJobGroupProgress {
            set
            {
                // The group message and group progress bar are always shown or collapsed together.
                window.JobGroupMessage.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                window.ProgressJobGroup.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// False once the job has ended.
        /// </summary>
        internal bool IsBusy { get { return bw.IsBusy; } }

        #endregion

        #region Constructor

        public ProgressDialogModel(ProgressDialog window) : base(window)
        {
            bw = new BackgroundWorker();
            bw.WorkerReportsProgress = true;
            bw.WorkerSupportsCancellation = true;
            bw.ProgressChanged += Bw_ProgressChanged;
            bw.RunWorkerCompleted += Bw_RunWorkerCompleted;

            // Both messages start with the Ready text, and the buttons get localized Cancel and
            // Pause labels.
            string readyText = Application.Current.Resources["Text.Ready"].ToString();
            window.JobMessage.SetValue(TextBlock.TextProperty, readyText);
            window.JobGroupMessage.SetValue(TextBlock.TextProperty, readyText);
            window.btnCancel.SetValue(Property.TextProperty, Application.Current.Resources["Text.Cancel"].ToString());
            window.btnPause.SetValue(Property.TextProperty, Application.Current.Resources["Text.Pause"].ToString());
            window.Closed += Window_Closed;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Puts the owner's cursor back to an arrow when the dialog closes, whatever it was
            // during the job.
            window.Owner.Cursor = Cursors.Arrow; 
        }

        #endregion

        #region Private

        private void Bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Negative percentages leave the bar where it is but still replace the message, which
            // is how the cancel signal from ReportProgress gets its text shown.
            if (e.ProgressPercentage >= 0)
            {
                window.ProgressJob.Value = e.ProgressPercentage;
            }
            window.JobMessage.Text = e.UserState.ToString();
        }

        private void Bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Only a clean finish switches the message to finished and relabels Cancel as OK;
            // cancellation keeps the last message, and an error is logged and shown.
            if (e.Error == null && !e.Cancelled)
            {
                window.JobMessage.SetValue(TextBlock.TextProperty, Application.Current.Resources["Text.Finish"].ToString());
                window.btnCancel.SetValue(Property.TextProperty, Application.Current.Resources["Text.OK"].ToString());
            }
            else if (e.Error != null)
            {
                CALRONOR.Tools.Logger.WriteLog("后台任务异常", e.Error.Message, e.Error.StackTrace);
                window.JobMessage.SetValue(TextBlock.TextProperty, Application.Current.Resources["Text.Error.Failed"].ToString());
                Tools.Helper.ShowNoticeOK(window, Application.Current.Resources["Text.Error"].ToString(), Application.Current.Resources["Text.Error.Failed"].ToString(), "ok");
            }
        }

        #endregion

        #region Internal

        internal void AddButtonHandler(RoutedEventHandler buttonClick)
        {
            // The same handler serves Cancel and Pause, so it has to tell them apart by sender.
            window.btnCancel.Click += buttonClick;
            window.btnPause.Click += buttonClick;
        }
        
        internal void AddDoWorkHandler(DoWorkEventHandler doWorkEventHandler)
        {
            // Must be added before RunWorkAsync; the argument of the overload below arrives in
            // DoWorkEventArgs.Argument.
            bw.DoWork += doWorkEventHandler;
        }

        internal void RunWorkAsync()
        {
            bw.RunWorkerAsync();
        }
        internal void RunWorkAsync(object argument)
        {
            bw.RunWorkerAsync(argument);
        }

        internal void CancelAsync()
        {
            // Only requests cancellation; the DoWork handler has to check CancellationPending and
            // stop on its own.
            bw.CancelAsync();
        }

        /// <summary>
        /// Set by the first negative report and never reset here: after it, only further negative
        /// reports get through, so late progress cannot overwrite a cancel message.
        /// </summary>
        private bool isCanceling = false;
        internal void ReportProgress(int percentProgress, object userState)
        {
            if (isCanceling && percentProgress >= 0) return;
            try {
                // Any exception from the worker's ReportProgress is swallowed, so a failed report
                // never reaches the job.
                bw.ReportProgress(percentProgress, userState);
            }
            catch (Exception)
            {
            }
            if (percentProgress < 0) isCanceling = true;
        }

        internal void Close()
        {
            // Invoke blocks the caller until the window has closed on its own UI thread.
            window.Dispatcher.Invoke(new Action(() => {
                window.Close();
            }));
        }
        #endregion
    }
}
