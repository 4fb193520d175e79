/*
 * Fills in an About dialog: it shows the assembly version without its last part, points five
 * hyperlinks at pages under URL.Websit, and opens each link with the system's default handler when
 * it is clicked. The logo and tbVision let the user drag the borderless window. All wiring happens
 * in the constructor, so the handlers act only once the model has been built around the window.
 */
using AViewer.Entitys;
using AViewer.Entitys.Base;
using AViewer.Service;
using AViewer.Service.Data;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;

namespace AViewer.Views.Model
{
    class AboutAppModel : BaseDialogModel<AboutApp>
    {
        public AboutAppModel(AboutApp window) : base(window)
        {
            string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            window.tbVersion.Text = version.Substring(0, version.LastIndexOf('.'));
            window.hypHome.NavigateUri = new Uri(URL.Websit);
            // Page names are appended to URL.Websit with no separator added, so the final address
            // depends on how that base string ends.
            window.hypThank.NavigateUri = new Uri(URL.Websit + "Thanks");
            window.hypEULA.NavigateUri = new Uri(URL.Websit + "EULA");
            window.hypPrivacyPolicy.NavigateUri = new Uri(URL.Websit + "PrivacyPolicy");
            window.hypFeedback.NavigateUri = new Uri(URL.Websit + "Feedback");
            window.hypHome.Click += Hyperlink_Click;
            window.hypThank.Click += Hyperlink_Click;
            window.hypEULA.Click += Hyperlink_Click;
            window.hypPrivacyPolicy.Click += Hyperlink_Click;
            window.hypFeedback.Click += Hyperlink_Click;

            // 添加页面拖动移动
            window.appLogo.PreviewMouseLeftButtonDown += Window_PreviewMouseLeftButtonDown;
            window.tbVision.PreviewMouseLeftButtonDown += Window_PreviewMouseLeftButtonDown;
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Hyperlink)
            {
                // UseShellExecute = true hands the URL to the shell, which opens the default
                // browser; without it Process.Start treats the string as a program to run.
                Process.Start(new ProcessStartInfo((sender as Hyperlink).NavigateUri.AbsoluteUri) { UseShellExecute = true });
            }
        }

        // 窗体拖动事件
        private void Window_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove only works while the left button is down, which holds because the handler
            // is attached only to left-button-down events.
            window.DragMove();
        }
    }
}
