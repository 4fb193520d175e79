/*
 * Backs one recent-file tile on the welcome window. The constructor stores the file record, the
 * owning window and the style flags and sets the tooltip; Component_Loaded then fills the
 * template's named parts: cover, name, type, collect icon, open time and buttons. A missing file
 * gets a struck-through name and loses double-click, open and print. The collect icon toggles and
 * saves IsCollected, and the clean button hides or deletes the entry, updates the window's panels
 * and reloads its list. Opening builds a viewer window and closes the welcome window once the file
 * has opened.
 */
using AViewer.Component;
using AViewer.DAL;
using AViewer.Entitys;
using AViewer.Extensions;
using AViewer.Service.Data;
using AViewer.Tools;
using AViewer.Views;
using AViewer.Views.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace AViewer.Component.Model
{
    internal class RecentFileThumModel : INotifyPropertyChanged
    {
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if(this.PropertyChanged != null)
                this.PropertyChanged(this, e);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Starts true; Component_Loaded clears it for a missing file, and the open and print
        /// buttons are set up from it afterwards.
        /// </summary>
        private bool fileExist = true;
        private RecentFileThum component;
        /// <summary>
        /// Applies only to collected files: when set, they get no clean button, while uncollected
        /// tiles always keep it.
        /// </summary>
        private bool hideCleanButton;
        /// <summary>
        /// The clean and collect handlers write changes for this record back through RecentFileDAL,
        /// keyed by its full path.
        /// </summary>
        internal FileModel recentFileModel;
        private Wellcome wellcome;
        private bool isBigStyle;

        /// <summary>
        /// Template parts don't exist until the template is applied, so lookups are left to the
        /// Loaded handler; only the tooltip is set here.
        /// </summary>
        public RecentFileThumModel(RecentFileThum recentFileThum, FileModel fileModel, bool isBigStyle, Wellcome window, bool hideCleanButton=false)
        {
            this.component = recentFileThum;
            this.component.ToolTip = fileModel.FileInfo.FullName;
            this.wellcome = window;
            this.recentFileModel = fileModel;
            this.hideCleanButton = hideCleanButton;
            this.isBigStyle = isBigStyle;
            this.component.Loaded += new RoutedEventHandler(this.Component_Loaded);
            this.component.MouseDoubleClick += new MouseButtonEventHandler(this.Component_MouseDoubleClick);
        }

        private void Component_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            OpenFile();
        }

        private void Component_Loaded(object sender, RoutedEventArgs e)
        {
            // Forces the template in so FindName can resolve the named parts; a name missing from
            // the template yields null, and the next member access throws.
            this.component.ApplyTemplate();
            var imgFile = (Image)this.component.Template.FindName("imgFile", this.component);
            imgFile.Source = Tools.Helper.GetFileCover(isBigStyle, this.recentFileModel.Type, this.recentFileModel.Cover);
            var txtFilename = (TextBlock)this.component.Template.FindName("txtFilename", this.component);
            // Strips the last extension, so "report.v2.pdf" shows as "report.v2"; a name without a
            // dot shows whole.
            txtFilename.Text = System.IO.Path.GetFileNameWithoutExtension(this.recentFileModel.FileInfo.Name);
            ((TextBlock)this.component.Template.FindName("txtFileext", this.component)).Text = this.recentFileModel.Type.ToString();
            var imgCollect = (Image)this.component.Template.FindName("imgCollect", this.component);
            imgCollect.Source = this.recentFileModel.IsCollected ? (ImageSource)System.Windows.Application.Current.Resources["Image.Collecting11"] : (ImageSource)System.Windows.Application.Current.Resources["Image.Collect11"];
            var btnClean = (Button)this.component.Template.FindName("btnClean", this.component);
            // Collected tiles on a window that asked to hide cleaning lose the button; every other
            // tile gets the click handler.
            if(this.recentFileModel.IsCollected && this.hideCleanButton)
            {
                btnClean.Visibility = Visibility.Collapsed;
            }
            else
            {
                btnClean.Click += new RoutedEventHandler(this.BtnClean_Click);
            }
            if(!this.recentFileModel.Exists)
            {
                // The name moves into a struck-through Run; clearing Text first leaves Inlines
                // empty, so only the decorated run remains.
                Run run = new Run(txtFilename.Text);
                txtFilename.Text="";
                run.TextDecorations = TextDecorations.Strikethrough;
                txtFilename.Inlines.Add(run);
                this.fileExist=false;
                // A new delegate for the same method and instance compares equal, so this detaches
                // the handler added in the constructor.
                this.component.MouseDoubleClick -= new MouseButtonEventHandler(this.Component_MouseDoubleClick);
            }
            else
            {
                var txtOpenTime = (TextBlock)this.component.Template.FindName("txtOpenTime", this.component);
                // Checks run in order: another year shows the long date, today or yesterday shows
                // a label with the short time, and anything else shows month and day. For a file
                // opened the evening before at 22:10 in the same year, adding a day reaches today,
                // so the yesterday label and 22:10 show. Because the year test comes first, a file
                // opened on the last day of the previous year shows the long date.
                if(DateTime.Now.Year!=this.recentFileModel.LastOpenTime.Year)
                    txtOpenTime.Text = this.recentFileModel.LastOpenTime.ToString("D");
                else if(this.recentFileModel.LastOpenTime.Date==DateTime.Today)
                    txtOpenTime.Text = string.Format("{0} {1}", System.Windows.Application.Current.Resources["Text.Today"], this.recentFileModel.LastOpenTime.ToString("t"));
                else if(this.recentFileModel.LastOpenTime.AddDays(1).Date==DateTime.Today)//昨天
                    txtOpenTime.Text = string.Format("{0} {1}", System.Windows.Application.Current.Resources["Text.Yestoday"], this.recentFileModel.LastOpenTime.ToString("t"));
                else
                    txtOpenTime.Text = this.recentFileModel.LastOpenTime.ToString("M");
            }
            imgCollect.MouseUp += new MouseButtonEventHandler(this.ImgCollect_MouseUp);
            var btnOpenFile =(Button)this.component.Template.FindName("btnOpenFile", this.component);
            if(this.fileExist)
            {
                btnOpenFile.Click += new RoutedEventHandler(this.BtnOpenFile_Click);
            }
            else
            {
                btnOpenFile.Visibility=Visibility.Collapsed;
            }
            var btnPrintFile =(Button)this.component.Template.FindName("btnPrintFile", this.component);
            if(this.fileExist)
            {
                btnPrintFile.Click += new RoutedEventHandler(this.BtnPrintFile_Click);
            }
            else
            {
                btnPrintFile.Visibility=Visibility.Collapsed;
            }
        }

        private void BtnPrintFile_Click(object sender, RoutedEventArgs e)
        {
            SetPrinter setWindow = new SetPrinter();
            setWindow.Owner = this.wellcome;
            SetPrinterModel model = new SetPrinterModel(setWindow, 1, this.recentFileModel);
            // The dialog is owned by the welcome window and shown modally only when the model
            // reports BindedPrinter.
            if (model.BindedPrinter)
            {
                setWindow.DataContext = model;
                setWindow.ShowDialog();
            }
        }

        private void BtnOpenFile_Click(object sender, RoutedEventArgs e)
        {
            OpenFile();
        }

        private void BtnClean_Click(object sender, RoutedEventArgs e)
        {
            RecentFileDAL recentFileDAL = new RecentFileDAL();
            // Collected entries stay stored but are flagged UnShow, so they leave the recent list
            // and keep their collected flag; others are deleted. The path is wrapped in quotes
            // with inner quotes doubled, so it's.pdf is passed as 'it''s.pdf'.
            if (this.recentFileModel.IsCollected)
            {
                recentFileModel.UnShow = true;
                recentFileDAL.Save(recentFileModel);
            }
            else
                recentFileDAL.Delete($"'{this.recentFileModel.FileInfo.FullName.Replace("'", "''")}'");

            // The tile is removed before counting, so the count shown in the header excludes it;
            // empty panels swap to the empty-state view.
            this.wellcome.wpFilesPanel.Children.Remove(this.component);
            if (this.wellcome.wpFilesPanel.Children.Count == 0 && this.wellcome.wpCollectPanel.Children.Count == 0)
            {
                this.wellcome.gridFiles.Visibility = Visibility.Collapsed;
                this.wellcome.panelNothing.Visibility = Visibility.Visible;
            }
            else
                this.wellcome.expanderRecentFiles.Header = $"{System.Windows.Application.Current.Resources["Text.Recently"]} ({this.wellcome.wpFilesPanel.Children.Count})";

            ((WellcomeModel)this.wellcome.DataContext).ReadRecentFileList();
        }

        private void ImgCollect_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The flag is flipped in memory first, then the new value is written for this path,
            // quoted the same way as in BtnClean_Click.
            this.recentFileModel.IsCollected = !this.recentFileModel.IsCollected;
            RecentFileDAL recentFileDAL = new RecentFileDAL();
            recentFileDAL.UpdateCollectFiles(this.recentFileModel.IsCollected, $"'{this.recentFileModel.FileInfo.FullName.Replace("'", "''")}'");
        }

        /// <summary>
        /// Being async void lets event handlers call it without awaiting. AppData.FileModel gets a
        /// fresh model for the path, carrying over LeaveAt, ZoomPercentage and IsCollected, before
        /// the viewer model is built.
        /// </summary>
        private async void OpenFile()
        {
            AppData.FileModel = new FileModel(recentFileModel.FileInfo.FullName) { LeaveAt = recentFileModel.LeaveAt, ZoomPercentage = recentFileModel.ZoomPercentage, IsCollected = recentFileModel.IsCollected };
            MainViewer viewWindow = new MainViewer();
            MainViewerModel model = new MainViewerModel(viewWindow);
            // The welcome window closes only after the file opened; on failure the viewer is
            // closed unshown and this window stays.
            await model.CheckOpenFile();
            if (model.FileOpened)
            {
                viewWindow.DataContext = model;
                viewWindow.Show();
                wellcome.Close();
            }
            else
                viewWindow.Close();
        }
    }
}
