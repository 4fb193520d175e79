/*
 * Drives the start window: it shows a time-of-day greeting with the user's name, loads the
 * recent-file history and lays it out as cards, and routes the window's buttons to open, print,
 * watermark, share, about and license actions. The constructor wires everything at once: it fills
 * the greeting, starts a background read of the history, then subscribes the button handlers. The
 * history is read into the shared recentFiles list, which is then turned into two panels. Files
 * marked as collected get a card in the collect panel, and files not hidden get a card in the
 * recent panel, so one file may appear in both. Collect toggles and the two clear-all buttons keep
 * recentFiles, both panels, their header counts and the database in step.
 */
using AViewer.Component;
using AViewer.Component.Model;
using AViewer.DAL;
using AViewer.Entitys;
using AViewer.Entitys.Base;
using AViewer.Service.Data;
using AViewer.Tools;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace AViewer.Views.Model
{
    class WellcomeModel : BaseModel
    {
        /// <summary>
        /// Typed view of the window passed to the constructor; every UI member used below is
        /// reached through it.
        /// </summary>
        private readonly Wellcome window;
        /// <summary>
        /// In-memory history shared by every panel operation; replaced by each ReadRecentFileList
        /// call and edited in place by the clear-all handlers.
        /// </summary>
        private List<FileModel> recentFiles;

        public WellcomeModel(Window window) : base(window)
        {
            this.window = window as Wellcome;

            // ShowRecentFileList is async void, so the handlers are wired while the history may
            // still be loading.
            this.InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.SetUIData();

            this.ShowRecentFileList();

            this.window.btnClose.Click += this.BtnClose_Click;
            this.window.dragRange.PreviewMouseLeftButtonDown += this.DragRange_PreviewMouseLeftButtonDown;
            this.window.textBlock_hi.PreviewMouseLeftButtonDown += this.DragRange_PreviewMouseLeftButtonDown;
            this.window.btnOpen.Click += this.BtnOpen_Click;
            this.window.btnOpenMiddle.Click += this.BtnOpen_Click;
            this.window.btnBatchWaterMark.Click += this.ButtonClick;
            this.window.btnBatchPrint.Click += this.ButtonClick;
            this.window.btnSecureShare.Click += this.ButtonClick;
            this.window.btnAbout.Click += this.ButtonClick;
            this.window.btnFiles.Click += this.ButtonClick;
            this.window.btnUserLicense.Click += this.ButtonClick;
            this.window.btnFindOut.Click += this.ButtonClick;
        }

        /// <summary>
        /// Dispatches on the control's Name string, so the cases must match the names declared on
        /// the window; a name with no case is ignored.
        /// </summary>
        private void ButtonClick(object sender, RoutedEventArgs e)
        {
            switch ((sender as System.Windows.Controls.Primitives.ButtonBase).Name)
            {
                case "btnAbout":
                    this.ShowAbout();
                    break;
                case "btnFiles":
                    this.ChangeFilesStyle();
                    break;
                case "btnSecureShare":
                    this.ShowSecureShareFile();
                    break;
                case "btnBatchWaterMark":
                    this.ShowWaterMarkSetting();
                    break;
                case "btnBatchPrint":
                    this.ShowPrintPreview();
                    break;
                case "btnUserLicense":
                    this.ShowUserLicense();
                    break;
                case "btnFindOut":
                    this.ShowPRILAVELFindOut();
                    break;
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.window.Close();
            // Called after the window closes and not awaited, so this handler returns before that
            // work finishes.
            Helper.TryUpdataAndCloseAppAsync();
        }

        private void DragRange_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove lets the borderless window be moved by dragging the header area or the
            // greeting text; it is bound to PreviewMouseLeftButtonDown because WPF only allows it
            // while the left button is down.
            this.window.DragMove();
        }

        private async void BtnOpen_Click(object sender, RoutedEventArgs e)
        {
            bool canContinue = Helper.ShowOpenFileDialog(false, out string[] filePaths, "");
            if (canContinue)
            {
                MainViewer mainViewer = new MainViewer();
                MainViewerModel mainViewerModel = new MainViewerModel(mainViewer);
                // Only the first selected path is opened; the main viewer is shown and this window
                // closed only if the open succeeded, so a failed open keeps the start screen and
                // closes the unshown viewer.
                await mainViewerModel.CheckOpenFile(filePaths[0]);
                if (mainViewerModel.FileOpened)
                {
                    mainViewer.Show();
                    this.window.Close();
                    mainViewer.DataContext = mainViewerModel;
                }
                else
                    mainViewer.Close();
            }
        }

        private void ShowWaterMarkSetting()
        {
            SetWaterMark swm = new SetWaterMark
            {
                Owner = this.window
            };
            // Both batch dialogs open their preview at page 1.
            SetWaterMarkModel model = new SetWaterMarkModel(swm, 1);
            swm.DataContext = model;
            // Modal and owned by the start window, so the start window stays blocked until the
            // watermark dialog closes.
            swm.ShowDialog();
        }

        private void ShowPrintPreview()
        {
            SetPrinter sp = new SetPrinter
            {
                Owner = this.window
            };
            SetPrinterModel model = new SetPrinterModel(sp, 1);
            // The printer dialog is shown only when the model reports a bound printer; otherwise
            // the click shows nothing.
            if (model.BindedPrinter)
            {
                sp.DataContext = model;
                sp.ShowDialog();
            }
        }

        protected override bool ShowUserLicense()
        {
            // When the base license flow reports a change, the greeting and history are rebuilt so
            // the user's name and files reflect it; the method returns true either way.
            if (base.ShowUserLicense())
            {
                this.SetUIData();
                this.ShowRecentFileList();
            }
            return true;
        }

        #region 显示欢迎词和用户信息

        /// <summary>
        /// Text is reset before the name is appended, so calling this again after a license change
        /// does not repeat the name.
        /// </summary>
        internal void SetUIData()
        {
            this.window.textBlock_hi.Text = this.GetWellcomeWord() ?? "";
            // With no real name the license button is hidden and the greeting stands alone;
            // otherwise a full-width comma and the name follow it, giving for example the morning
            // greeting followed by "，" and the name.
            if (String.IsNullOrEmpty(AppData.AppUser.RealName))
            {
                this.window.btnUserLicense.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.window.btnUserLicense.Visibility = Visibility.Visible;
                this.window.textBlock_hi.Text += "，" + AppData.AppUser.RealName;
            }
        }

        /// <summary>
        /// Picks a resource string by the current hour: 0–4, 5–7, 8–10, 11–12, 13–16 and 17–23 each
        /// map to one key. At 12:30 the hour is 12, which fails the checks for &lt;5, &lt;8 and
        /// &lt;11 but passes &lt;13, so the noon text is used. Each key must exist in the
        /// application resources.
        /// </summary>
        private string GetWellcomeWord()
        {
            string greeting;
            if (DateTime.Now.Hour < 5)
            {
                greeting = Application.Current.Resources["Text.FirstRaysForYou"].ToString();
            }
            else if (DateTime.Now.Hour < 8)
            {
                greeting = Application.Current.Resources["Text.ANiceDay"].ToString();
            }
            else if (DateTime.Now.Hour < 11)
            {
                greeting = Application.Current.Resources["Text.GoodMorning"].ToString();
            }
            else if (DateTime.Now.Hour < 13)
            {
                greeting = Application.Current.Resources["Text.GoodNoon"].ToString();
            }
            else if (DateTime.Now.Hour < 17)
            {
                greeting = Application.Current.Resources["Text.GoodAfterNoon"].ToString();
            }
            else
            {
                greeting = Application.Current.Resources["Text.GoodNight"].ToString();
            }
            return greeting;
        }
        #endregion
        #region 显示最近打开过的文档名称
        internal async System.Threading.Tasks.Task ReadRecentFileList()
        {
            // Runs on a thread pool thread so the database read does not block the UI; the result
            // is only stored in the field, and callers read it after awaiting.
            await System.Threading.Tasks.Task.Run(() =>
            {
                // Cutoff starts at midnight today, which is also what remains for any HistoryLimit
                // code outside 0–5.
                DateTime historyLimit = DateTime.Today;

                int his = Convert.ToInt32(AppData.Configs["HistoryLimit"]);
                // Codes map to cutoffs: 0 gives DateTime.MaxValue, 1–4 step back 7, 30, 90 and 365
                // days, and 5 gives DateTime.MinValue. With code 2, the cutoff is midnight 30 days
                // before today. How the cutoff filters rows is left to SelectAll.
                switch (his)
                {
                    case 0:
                        historyLimit = DateTime.MaxValue;
                        break;
                    case 1:
                        historyLimit = historyLimit.AddDays(-7);
                        break;
                    case 2:
                        historyLimit = historyLimit.AddDays(-30);
                        break;
                    case 3:
                        historyLimit = historyLimit.AddDays(-90);
                        break;
                    case 4:
                        historyLimit = historyLimit.AddDays(-365);
                        break;
                    case 5:
                        historyLimit = DateTime.MinValue;
                        break;
                }

                RecentFileDAL recentFileDAL = new RecentFileDAL();
                this.recentFiles = recentFileDAL.SelectAll(historyLimit);
            });
        }


        private async void ShowRecentFileList()
        {
            await this.ReadRecentFileList();

            // An empty history shows the placeholder panel and returns before the clean buttons
            // are wired.
            if (this.recentFiles.Count == 0)//无显示
            {
                this.window.gridFiles.Visibility = Visibility.Collapsed;
                this.window.panelNothing.Visibility = Visibility.Visible;
                return;//结束显示
            }
            #region 显示文件列表

            // Both panels are cleared before rebuilding, because ShowRecentFileThum only adds
            // cards.
            this.window.wpCollectPanel.Children.Clear();
            this.window.wpFilesPanel.Children.Clear();
            ShowRecentFileThum();

            this.window.gridFiles.Visibility = Visibility.Visible;
            this.window.panelNothing.Visibility = Visibility.Collapsed;
            // The recent header counts cards in the files panel, so files hidden from recents are
            // not counted even though they are still in recentFiles.
            this.window.expanderRecentFiles.Header = $"{Application.Current.Resources["Text.Recently"]} ({this.window.wpFilesPanel.Children.Count})";
            //设置全清功能按钮
            // Unsubscribing first keeps a single handler per button when the list is reloaded.
            System.Windows.Controls.Button btnCleanRecent = this.window.expanderRecentFiles.Template.FindName("btnClean", this.window.expanderRecentFiles) as System.Windows.Controls.Button;
            // The clean buttons sit inside the expanders' control templates, so FindName only
            // finds them once those templates have been applied.
            System.Windows.Controls.Button btnCleanCollect = this.window.expanderCollectFiles.Template.FindName("btnClean", this.window.expanderCollectFiles) as System.Windows.Controls.Button;
            btnCleanRecent.Click -= CleanRecentFiles_Click;
            btnCleanRecent.Click += CleanRecentFiles_Click;
            btnCleanCollect.Click -= CleanCollectFiles_Click;
            btnCleanCollect.Click += CleanCollectFiles_Click;
            #endregion
        }
        /// <summary>
        /// 收藏文件全清除
        /// </summary>
        private void CleanCollectFiles_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the collection deletes files that are already hidden from recents, since
            // nothing else would show them. Every other file is set to not collected.
            string deleteFileNames = string.Empty, uncollectFileNames = string.Empty;
            // Walks backwards so RemoveAt does not shift the items still to be visited.
            for (int i = this.recentFiles.Count - 1; i >= 0; i--)
            {
                if (this.recentFiles[i].UnShow)
                {
                    // Paths are wrapped in single quotes with embedded quotes doubled, and each
                    // ends with a comma; the closing "''" added below follows the last comma. For
                    // paths a and b this builds 'b','a',''.
                    deleteFileNames += $"'{this.recentFiles[i].FileInfo.FullName.Replace("'", "''")}',";
                    this.recentFiles.RemoveAt(i);
                }
                else
                {
                    this.recentFiles[i].IsCollected = false;
                    uncollectFileNames += $"'{this.recentFiles[i].FileInfo.FullName.Replace("'", "''")}',";
                }
            }

            RecentFileDAL recentFileDAL = new RecentFileDAL();
            if (deleteFileNames.Length > 0)
            {
                deleteFileNames += "''";
                recentFileDAL.Delete(deleteFileNames);
            }
            if (uncollectFileNames.Length > 0)
            {
                uncollectFileNames += "''";
                recentFileDAL.UpdateCollectFiles(false, uncollectFileNames);
            }

            // Only the collect panel is cleared; recent cards stay. The placeholder appears only
            // if the recent panel is also empty.
            this.window.wpCollectPanel.Children.Clear();
            if (this.window.wpFilesPanel.Children.Count == 0)
            {
                this.window.gridFiles.Visibility = Visibility.Collapsed;
                this.window.panelNothing.Visibility = Visibility.Visible;
            }
            else
                this.window.expanderCollectFiles.Header = $"{Application.Current.Resources["Text.Collect"]} (0)";
        }
        /// <summary>
        /// 最近文件全清除
        /// </summary>
        private void CleanRecentFiles_Click(object sender, RoutedEventArgs e)
        {
            // Mirror of the collect clear: collected files are kept but marked hidden, so they
            // stay in the collect panel. Files that are not collected are removed from the list
            // and deleted.
            string deleteFileNames = string.Empty, unShowFileNames = string.Empty;
            for (int i = this.recentFiles.Count - 1; i >= 0; i--)
            {
                if (this.recentFiles[i].IsCollected)
                {
                    this.recentFiles[i].UnShow = true;
                    unShowFileNames += $"'{this.recentFiles[i].FileInfo.FullName.Replace("'", "''")}',";
                }
                else
                {
                    deleteFileNames += $"'{this.recentFiles[i].FileInfo.FullName.Replace("'", "''")}',";
                    // Removing at the current index during the backward walk leaves the earlier
                    // indexes still to be visited unchanged.
                    this.recentFiles.Remove(this.recentFiles[i]);
                }
            }

            RecentFileDAL recentFileDAL = new RecentFileDAL();
            if (deleteFileNames.Length > 0)
            {
                deleteFileNames += "''";
                recentFileDAL.Delete(deleteFileNames);
            }
            if (unShowFileNames.Length > 0)
            {
                unShowFileNames += "''";
                recentFileDAL.UnShowFiles(unShowFileNames);
            }

            // Only the recent panel is cleared; the placeholder appears only if no collected cards
            // remain either.
            this.window.wpFilesPanel.Children.Clear();
            if (this.window.wpCollectPanel.Children.Count == 0)
            {
                this.window.gridFiles.Visibility = Visibility.Collapsed;
                this.window.panelNothing.Visibility = Visibility.Visible;
            }
            else
                this.window.expanderRecentFiles.Header = $"{Application.Current.Resources["Text.Recently"]} (0)";
        }

        /// <summary>
        /// 改变了收藏状态
        /// </summary>
        private void File_CollectChanged(object sender, PropertyChangedEventArgs e)
        {
            // Raised by a FileModel when its collect state changes; the new IsCollected value
            // decides whether a card is added or removed.
            FileModel model = sender as FileModel;
            if (model.IsCollected)
                this.AddFileIntoCollect(model);
            else
                this.RemoveFileFromCollect(model);
        }

        /// <summary>
        /// When syncFilesCollect is false the star icon in the recent panel is not updated.
        /// ShowRecentFileThum passes false because it adds the collect card before that file's
        /// recent card exists.
        /// </summary>
        private void AddFileIntoCollect(FileModel recentFile, bool syncFilesCollect = true)
        {
            // Uses the same toggle as the rebuild, so a card added later matches the layout of the
            // cards already shown.
            RecentFileThum recentFileThum = new RecentFileThum
            {
                Style = this.window.btnFiles.IsChecked.Value ? (Style)Application.Current.Resources["Template.RecentFileThum"] : (Style)Application.Current.Resources["Template.RecentFileDetail"]
            };
            RecentFileThumModel model = new RecentFileThumModel(recentFileThum, recentFile, this.window.btnFiles.IsChecked.Value, this.window, true);
            recentFileThum.DataContext = model;
            this.window.wpCollectPanel.Children.Add(recentFileThum);
            this.window.expanderCollectFiles.Header = $"{Application.Current.Resources["Text.Collect"]} ({this.window.wpCollectPanel.Children.Count})";
            if (syncFilesCollect)
                this.ChangeFileCollect(recentFile);
        }
        private void RemoveFileFromCollect(FileModel recentFile)
        {
            // Cards are matched by FileModel reference. The loop breaks right after removing,
            // because changing Children during foreach would fail on the next step.
            foreach (RecentFileThum recentFileThum in this.window.wpCollectPanel.Children)
            {
                if ((recentFileThum.DataContext as RecentFileThumModel).recentFileModel == recentFile)
                {
                    this.window.wpCollectPanel.Children.Remove(recentFileThum);
                    break;
                }
            }
            this.window.expanderCollectFiles.Header = $"{Application.Current.Resources["Text.Collect"]} ({this.window.wpCollectPanel.Children.Count})";
            this.ChangeFileCollect(recentFile);
        }

        /// <summary>
        /// Finds the file's card in the recent panel by reference and swaps its star image to match
        /// IsCollected. A file hidden from recents has no card there, so nothing changes.
        /// </summary>
        private void ChangeFileCollect(FileModel recentFile)
        {
            foreach (RecentFileThum recentFileThum in this.window.wpFilesPanel.Children)
            {
                if ((recentFileThum.DataContext as RecentFileThumModel).recentFileModel == recentFile)
                {
                    (recentFileThum.Template.FindName("imgCollect", recentFileThum) as System.Windows.Controls.Image).Source = recentFile.IsCollected ? 
                        (ImageSource)Application.Current.Resources["Image.Collecting11"] : (ImageSource)Application.Current.Resources["Image.Collect11"];
                    break;
                }
            }
        }

        /// <summary>
        /// Switching between thumbnail and detail layout rebuilds both panels from the in-memory
        /// list without reading the database again.
        /// </summary>
        private void ChangeFilesStyle()
        {
            this.window.wpCollectPanel.Children.Clear();
            this.window.wpFilesPanel.Children.Clear();
            this.ShowRecentFileThum();
        }

        private void ShowRecentFileThum()
        {
            Style style = this.window.btnFiles.IsChecked.Value ? (Style)Application.Current.Resources["Template.RecentFileThum"] : (Style)Application.Current.Resources["Template.RecentFileDetail"];
            foreach (FileModel recentFile in this.recentFiles)
            {
                // Unsubscribing first keeps one handler per file, because this runs on every
                // rebuild over the same FileModel objects.
                recentFile.CollectChanged -= this.File_CollectChanged;
                recentFile.CollectChanged += this.File_CollectChanged;
                // Collected files always get a collect card, whether or not they are hidden from
                // recents.
                if (recentFile.IsCollected)
                    this.AddFileIntoCollect(recentFile, false);
                // Hidden files get no recent card, which is why the recent count can be smaller
                // than recentFiles.Count.
                if (!recentFile.UnShow)
                {
                    RecentFileThum recentFileThum = new RecentFileThum
                    {
                        Style = style
                    };
                    RecentFileThumModel model = new RecentFileThumModel(recentFileThum, recentFile, this.window.btnFiles.IsChecked.Value, this.window);
                    recentFileThum.DataContext = model;
                    this.window.wpFilesPanel.Children.Add(recentFileThum);
                }
            }
        }
        #endregion
    }
}
