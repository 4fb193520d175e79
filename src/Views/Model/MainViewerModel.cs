/*
 * Runs the main document window: it connects the toolbar, zoom, account and menu controls to
 * handlers, and opens a file by building a viewer model for it. Opening starts from
 * AppData.AppStartupArgs or an existing AppData.FileModel and goes through CheckOpenFile(string).
 * That method resets button states, reads and checks PRILAVEL files, picks a viewer in
 * SetViewerModel, opens the document and binds the title and zoom controls to the result.
 * AppData.FileModel and viewerModel are the shared state, and the previous viewer model is
 * disposed before another file is opened. Every menu item built by GetMenuItem sends its command
 * through itemCommand to MenuItemClicked, which switches on a command string.
 */
using AViewer.Component.Model;
using AViewer.Component;
using AViewer.Entitys;
using AViewer.Entitys.Base;
using AViewer.Extensions;
using AViewer.Tools;
using Microsoft.Win32;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System;
using Syncfusion.Windows.Shared;
using AViewer.Service.Data;
using AViewer.Service;

namespace AViewer.Views.Model
{
    internal class MainViewerModel : BaseModel
    {
        /// <summary>
        /// Set from the Window given to the constructor with an as-cast, so the constructor expects
        /// a MainViewer; InitializeComponent dereferences this field at once.
        /// </summary>
        private readonly MainViewer window;
        /// <summary>
        /// Viewer for the open document, created by SetViewerModel and null when the file's
        /// RealType has no viewer. Several handlers call members on it through dynamic.
        /// </summary>
        private BaseViewModel viewerModel;
        /// <summary>
        /// One command shared by all menu items; GetMenuItem copies the current value into each
        /// item, so it must be assigned before any menu is built.
        /// </summary>
        private ICommand itemCommand;
        /// <summary>
        /// Reset to false at the start of each CheckOpenFile(string) and set true only when the
        /// viewer's OpenFile reports success.
        /// </summary>
        internal bool FileOpened { get; set; } = false;

        public MainViewerModel(Window window) : base(window)
        {
            this.window = window as MainViewer;
            // Wiring happens before any open, so the toolbar handlers exist by the time a file is
            // loaded.
            InitializeComponent();

            if (AppData.AppStartupArgs.Count > 0)
            {
                // The returned task is not awaited, so the constructor returns while the startup
                // file may still be loading.
                CheckOpenFile();
            }
        }

        /// <summary>
        /// Chooses where the file comes from: the first startup argument takes priority over an
        /// AppData.FileModel that is already set. In the second case an empty name is passed, and
        /// CheckOpenFile(string) never reads it because FileModel is not null.
        /// </summary>
        internal async Task CheckOpenFile()
        {
            if (AppData.AppStartupArgs.Count > 0)
            {
                //菜单启动
                await CheckOpenFile(AppData.AppStartupArgs[0]);
                // Clearing the arguments after the open means a later call with FileModel set
                // takes the second branch instead of reopening the startup path.
                AppData.AppStartupArgs.Clear();
            }
            else if (AppData.FileModel is not null)
            {
                //拖拽或者选择文件后打开
                await CheckOpenFile("");
            }
        }

        /// <summary>
        /// The order matters here: itemCommand is created before any context menu is filled.
        /// SetUserAccountButton reads AppData.AppUser.UserChainID, so AppUser must already be set
        /// when the window model is built.
        /// </summary>
        private void InitializeComponent()
        {
            SetUIText();
            SetUserAccountButton();
            itemCommand = new DelegateCommand<object>(MenuItemClicked);

            window.AppLogo.MouseUp += AppLogo_MouseUp;
            // Zoom and reading position are saved when the viewer closes.
            window.Closed += (s, e) => viewerModel?.Dispose();

            window.btnClose.Click += toolBarButton_Click;
            window.btnMin.Click += toolBarButton_Click;
            window.btnMax.Click += toolBarButton_Click;
            window.txtFileName.PreviewMouseLeftButtonDown += DragRange_PreviewMouseLeftButtonDown;
            window.headMask.MouseLeftButtonDown += DragRange_MouseLeftButtonDown;



            window.btnOpen.Click += toolBarButton_Click;
            window.btnSave.Click += toolBarButton_Click;
            window.btnWater.Click += toolBarButton_Click;
            window.btnPrint.Click += toolBarButton_Click;
            window.btnCoverSetting.Click += toolBarButton_Click;
            window.btnSecureShare.Click += toolBarButton_Click;
            window.btnFindOut.Click += toolBarButton_Click;
            window.btnTools.Click += toolBarButton_Click;
            window.btnPRILAVELLicense.Click += toolBarButton_Click;

            window.btnSave.ContextMenu = new ContextMenu();
            window.btnSave.ContextMenu.Items.Add(GetMenuItem(Application.Current.Resources["Text.Save"], "save", false, Application.Current.Resources["SaveIcoSource"] as DrawingImage));
            window.btnSave.ContextMenu.Items.Add(GetMenuItem(Application.Current.Resources["Text.SaveAs"], "saveAs", false));

            AddMoreTools();

            window.btnZoomOut.Click += RightTool_Click;
            window.btnZoomIn.Click += RightTool_Click;
            window.btnFitHeight.Click += RightTool_Click;
            window.btnFitWidth.Click += RightTool_Click;
            window.zoomer.ValueChanged += Zoomer_ValueChanged;

            window.btnAccount.Click += leftTools_Click;
            window.btnMenuMore.Click += leftTools_Click;
            window.btnMenuMore.ContextMenu = new ContextMenu();

            window.btnMenuMore.ContextMenu.Items.Add(GetMenuItem(Application.Current.Resources["Text.AViewer.Help"], "Help", false));
            window.btnMenuMore.ContextMenu.Items.Add(GetMenuItem(Application.Current.Resources["Text.Settings"], "Settings", false));
            window.btnMenuMore.ContextMenu.Items.Add(GetMenuItem(Application.Current.Resources["Text.AViewer.Feedback"], "Feedback", false));
            window.btnMenuMore.ContextMenu.Items.Add(GetMenuItem(Application.Current.Resources["Text.About"], "About", false));
        }

        private void AddMoreTools()
        {
            // The command names below match cases in MenuItemClicked, where SecureShare and
            // SecureFindOut call the same methods as their toolbar buttons.
            window.btnTools.ContextMenu = new ContextMenu();
            window.btnTools.ContextMenu.Items.Add(GetMenuItem(Application.Current.Resources["Text.SecureShare"], "SecureShare", false, Application.Current.Resources["Image.SecureShare"] as DrawingImage));
            window.btnTools.ContextMenu.Items.Add(GetMenuItem(Application.Current.Resources["Text.Secure.FindOut"], "SecureFindOut", false, Application.Current.Resources["Image.SecureFindOut"] as DrawingImage));
            window.btnTools.ContextMenu.Items.Add(GetMenuItem(Application.Current.Resources["Text.ContactManger"], "ContactManger", false, Application.Current.Resources["Image.Contact"] as DrawingImage));
        }

        private void SetUIText()
        {
            // Only the print tooltip is taken from resources here.
            window.btnPrint.ToolTip = Application.Current.Resources["Text.PrintDocument"].ToString();
        }

        private void AppLogo_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The viewer is disposed before the welcome window appears, and the welcome window is
            // shown before this one closes.
            viewerModel?.Dispose();

            Wellcome wellcome = new Wellcome();
            WellcomeModel wellcomeModel = new WellcomeModel(wellcome);
            wellcome.DataContext = wellcomeModel;
            wellcome.Show();
            window.Close();
        }

        private void DragRange_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A press on the file name text starts a window drag; unlike the header mask, it has
            // no double-click check.
            window.DragMove();
        }

        /// <summary>
        /// 拖住窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DragRange_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double click toggles maximize instead of dragging, and the return skips DragMove.
            if (e.ClickCount == 2)
            {
                ChangWindowSizeNormalOrMax();
                return;
            }

            window.DragMove();
        }

        private void leftTools_Click(object sender, RoutedEventArgs e)
        {

            Button button = (Button)sender;
            // Dispatches on the button's Name, so a renamed button silently matches no case.
            switch (button.Name)
            {
                case "btnMenuMore":
                    button.ContextMenu.IsOpen = true;
                    button.ContextMenu.PlacementTarget = button;
                    button.ContextMenu.Placement = PlacementMode.Right;
                    break;
                case "btnAccount":
                    // Users without a UserChainID get the registration flow and registered users
                    // see their license. The icon and tooltip are refreshed in both cases, because
                    // registration may have filled in UserChainID.
                    if (string.IsNullOrEmpty(AppData.AppUser.UserChainID))
                    {
                        RegisteUser();
                    }
                    else
                    {
                        ShowUserLicense();
                    }
                    SetUserAccountButton();
                    break;
            }

        }

        /// <summary>
        /// Forwards zoom and fit clicks to the viewer; the call resolves at runtime on the concrete
        /// viewer type, so viewerModel must be set.
        /// </summary>
        private void RightTool_Click(object sender, RoutedEventArgs e)
        {
            ((dynamic)viewerModel).RightTool_Click(sender, e);
        }

        private void Zoomer_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The cast truncates, so 125.7 becomes 125. Because the slider is also bound two-way
            // to ZoomPercentage, this assignment writes the value the binding already carries.
            viewerModel.OperateData.ZoomPercentage = (int)e.NewValue;
            // Each zoom button is enabled only while there is room to move. For example, with
            // Minimum 10 and Maximum 400, a value of 400 disables zoom-in and leaves zoom-out
            // enabled.
            window.btnZoomIn.IsEnabled = viewerModel.OperateData.ZoomPercentage < window.zoomer.Maximum;
            window.btnZoomOut.IsEnabled = viewerModel.OperateData.ZoomPercentage > window.zoomer.Minimum;
        }

        /// <summary>
        /// The handler is async void because the watermark branch awaits a reopen; like the left
        /// tools, it dispatches on the button Name.
        /// </summary>
        private async void toolBarButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            switch (button.Name)
            {
                case "btnOpen":
                    ShowOpenFileDialog();

                    break;

                case "btnSave":
                    // Save and Tools only drop their menu below the button; the real actions
                    // arrive through MenuItemClicked.
                    button.ContextMenu.IsOpen = true;
                    button.ContextMenu.PlacementTarget = button;
                    button.ContextMenu.Placement = PlacementMode.Bottom;
                    break;
                case "btnTools":
                    button.ContextMenu.IsOpen = true;
                    button.ContextMenu.PlacementTarget = button;
                    button.ContextMenu.Placement = PlacementMode.Bottom;
                    break;
                case "btnPrint":
                    SetPrinter setPrinter = new SetPrinter { Owner = window };
                    // Reads AppData.FileModel.CurrentPageNumber, so a file must be open. The
                    // dialog is shown only when the model reports BindedPrinter; otherwise the
                    // click shows nothing from here.
                    SetPrinterModel setPrinterModel = new SetPrinterModel(setPrinter, AppData.FileModel.CurrentPageNumber, AppData.FileModel);
                    if (setPrinterModel.BindedPrinter)
                    {
                        setPrinter.DataContext = setPrinterModel;
                        setPrinter.ShowDialog();
                    }
                    break;
                case "btnWater":
                    SetWaterMark setWaterMark = new SetWaterMark { Owner = window };
                    SetWaterMarkModel setWaterMarkModel = new SetWaterMarkModel(setWaterMark, AppData.FileModel.CurrentPageNumber);
                    setWaterMark.DataContext = setWaterMarkModel;

                    // After a confirmed watermark run, the output file replaces the open document.
                    // The current viewer is disposed, and a new FileModel for the output path goes
                    // through the parameterless CheckOpenFile, taking its FileModel branch.
                    if (setWaterMark.ShowDialog() == true)
                    {
                        if (setWaterMarkModel.CurrentFileModel != null)
                        {
                            string outputFilename = setWaterMarkModel.CurrentFileModel.OutputFilename;
                            viewerModel?.Dispose();
                            AppData.FileModel = new FileModel(outputFilename);
                            await CheckOpenFile();
                        }
                    }
                    break;
                case "btnCoverSetting":
                    // Cover setting is added as a panel inside the window, not a dialog. Its model
                    // receives the current viewer, and redaction mode is switched on right after
                    // the panel is added.
                    CoverSetting coverSetting = new CoverSetting();
                    CoverSettingModel coverSettingModel = new CoverSettingModel(coverSetting, viewerModel);
                    coverSetting.DataContext = coverSettingModel;
                    window.floatPopupPanel.Children.Add(coverSetting);
                    viewerModel.RedactionMode(true);
                    break;
                case "btnSecureShare":
                    ShowSecureShareFile();
                    break;
                case "btnFindOut":
                    ShowPRILAVELFindOut();
                    break;

                #region 工具栏按钮-窗口尺寸处理
                case "btnMin":
                    window.WindowState = WindowState.Minimized;
                    break;
                case "btnMax":
                    ChangWindowSizeNormalOrMax();
                    break;
                case "btnClose":
                    // The window closes before the update-and-close helper is started, and its
                    // task is not awaited.
                    window.Close();
                    Helper.TryUpdataAndCloseAppAsync();
                    break;
                    #endregion
                case "btnPRILAVELLicense":
                    ShowLicenseDialog();
                    break;
            }
        }

        /// <summary>
        /// Receives the object[] built in GetMenuItem: element 0 is the command name and element 1
        /// is the MenuItem itself, whose IsChecked the OCR case reads.
        /// </summary>
        public void MenuItemClicked(object param)
        {
            object[] objs = (object[])param;
            string command = objs[0].ToString();
            MenuItem menuItem = (MenuItem)objs[1];
            switch (command)
            {
                case "save":
                    viewerModel.Save();
                    break;
                case "saveAs":
                    SaveFileDialog saveFileDialog = new SaveFileDialog();
                    saveFileDialog.Title = Application.Current.Resources["Text.SaveAs"].ToString();
                    // Only PDF files get a filter; other types rely on DefaultExt alone, which
                    // carries the leading dot, such as ".pdf".
                    if (AppData.FileModel.Type == FileType.PDF)
                    {
                        saveFileDialog.Filter = "PDF(*.pdf)|*.pdf";
                    }
                    saveFileDialog.DefaultExt = AppData.FileModel.FileInfo.Extension;
                    if (saveFileDialog.ShowDialog() == true)
                    {
                        viewerModel.SaveAs(saveFileDialog.FileName);
                    }
                    break;
                case "OCR":
                    if (menuItem.IsChecked)
                    {
                        viewerModel.OCR();
                    }
                    break;
                case "ContactManger":
                    {
                        // Users without a UserChainID, or with no AppUser at all, are offered
                        // registration instead of the contact manager.
                        if (AppData.AppUser == null || string.IsNullOrEmpty(AppData.AppUser.UserChainID))
                        {
                            TryShowRegisteUser();
                        }
                        else
                        {
                            ContactManager contactManager = new ContactManager();
                            ContactManagerModel contactManagerModel = new ContactManagerModel(contactManager, viewerModel);
                            contactManager.DataContext = contactManagerModel;
                            contactManager.ShowDialog();
                        }
                    }
                    break;
                case "SecureShare":
                    ShowSecureShareFile();
                    break;
                case "SecureFindOut":
                    ShowPRILAVELFindOut();
                    break;
                case "Help":
                    // Help and Feedback open pages under URL.Websit; UseShellExecute is needed so
                    // the operating system hands the address to the default browser.
                    Process.Start(new ProcessStartInfo(URL.Websit + "Help") { UseShellExecute = true });
                    break;
                case "Settings":
                    ShowSettings();
                    break;
                case "Feedback":
                    Process.Start(new ProcessStartInfo(URL.Websit + "Feedback") { UseShellExecute = true });
                    break;
                case "About":
                    ShowAbout();
                    break;

            }
        }

        internal void SetUserAccountButton()
        {
            // An empty UserChainID shows the registration prompt and face icon; a set one shows
            // the view-certificate text and icon. AppData.AppUser must not be null here.
            if (string.IsNullOrEmpty(AppData.AppUser.UserChainID))
            {
                window.btnAccount.ToolTip = Application.Current.Resources["Text.Cert.Registe"].ToString();
                window.btnAccount.SetValue(Property.Ico1Property, (StreamGeometry)Application.Current.Resources["Ico.Face"]);
            }
            else
            {
                window.btnAccount.ToolTip = Application.Current.Resources["Text.ViewCert"].ToString();
                window.btnAccount.SetValue(Property.Ico1Property, (StreamGeometry)Application.Current.Resources["Ico.Register"]);
            }
        }

        private void ShowSettings()
        {
            // Settings and the license dialog below are modal and owned by this window.
            Settings settings = new Settings { Owner = window };
            SettingsModel settingsModel = new SettingsModel(settings);
            settings.DataContext = settingsModel;
            settings.ShowDialog();
        }

        private void ShowLicenseDialog()
        {
            PRILAVELLicenseDialog prilaVelLicenseDialog = new PRILAVELLicenseDialog { Owner = window };
            PRILAVELLicenseDialogModel prilaVelLicenseDialogModel = new PRILAVELLicenseDialogModel(prilaVelLicenseDialog);
            prilaVelLicenseDialog.DataContext = prilaVelLicenseDialogModel;
            prilaVelLicenseDialog.ShowDialog();
        }

        private async void ShowOpenFileDialog()
        {
            // Only fileNames[0] is opened, and the old viewer is disposed before the new open
            // starts.
            if (Helper.ShowOpenFileDialog(false, out string[] fileNames))
            {
                viewerModel?.Dispose();
                await CheckOpenFile(fileNames[0]);
            }
        }

        /// <summary>
        /// The open sequence is: reset state and buttons, build or reuse AppData.FileModel, verify
        /// PRILAVEL containers, choose a viewer, open the file, then bind the title and zoom
        /// controls to the new models.
        /// </summary>
        internal async Task CheckOpenFile(string fileName)
        {
            FileOpened = false;
            // Buttons are re-enabled before the file is read because TryToReadPRILAVELFile may disable
            // some of them for a signed document; in the reverse order its restrictions would be
            // undone.
            EnableAllButton();
            window.btnPRILAVELLicense.Visibility = System.Windows.Visibility.Hidden;//每次打开文件都重置为不显示状态，dsh签批文件是否合法在下方进行判断，如果合法修改为显示状态
            // The path is used only when no FileModel is set yet. A path that does not exist ends
            // the open with no message and FileOpened left false.
            if (AppData.FileModel == null)
            {
                FileInfo fileInfo = new FileInfo(fileName);
                if (fileInfo.Exists)
                {
                    AppData.FileModel = new FileModel
                    {
                        FileInfo = fileInfo
                    };
                }
                else
                {
                    return;
                }
            }
            PRILAVELFileModel prilavelFileModel = null;
            // PRILAVEL containers are read and verified first. Any result other than 已验证 disposes
            // the document stream and the file model and clears AppData.FileModel, so no half-open
            // state remains.
            if (AppData.FileModel.Type == FileType.PRILAVEL)
            {
                prilavelFileModel = await TryToReadPRILAVELFile(AppData.FileModel.FileInfo);
                if (prilavelFileModel.Verification != PRILAVELVerification.已验证)
                {
                    prilavelFileModel.DocumentStream.Dispose();
                    AppData.FileModel.Dispose();
                    AppData.FileModel = null;
                    return;
                }
                // RealType from the container then decides the viewer, so a PRILAVEL file whose
                // RealType is PDF opens in the PDF viewer.
                AppData.FileModel.PRILAVELFile = prilavelFileModel;
                AppData.FileModel.RealType = prilavelFileModel.RealType;
            }

            SetViewerModel();

            // This branch handles file types SetViewerModel has no viewer for; the file model is
            // released so the next open starts again from its given path.
            if (viewerModel == null)
            {

                Helper.ShowNoticeOK(window, Application.Current.Resources["Text.CannotOpenFile"].ToString(), $"{Application.Current.Resources["Text.UnSupport"]}", "ok");
                AppData.FileModel.Dispose();
                AppData.FileModel = null;
            }
            else
            {
                // OpenFile and RecordFileOpen are resolved at runtime on the concrete viewer type.
                // RecordFileOpen runs only after a successful open.
                dynamic openingModel = viewerModel;
                FileOpened = await openingModel.OpenFile();
                if (FileOpened)
                {
                    openingModel.RecordFileOpen();
                    // The license button is visible only for a verified PRILAVEL file.
                    // ApplyTemplate makes sure the template's parts exist, so btnIco can be found
                    // and recolored.
                    window.btnPRILAVELLicense.Visibility = prilavelFileModel != null ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
                    if (prilavelFileModel != null)
                    {
                        window.btnPRILAVELLicense.ApplyTemplate();
                        (window.btnPRILAVELLicense.Template.FindName("btnIco", window.btnPRILAVELLicense) as System.Windows.Shapes.Path).Fill = (SolidColorBrush)Application.Current.Resources["AppIco"];
                        // Saving is switched off for a signed document; EnableAllButton turns it
                        // back on at the next open.
                        window.btnSave.IsEnabled = false;
                    }
                    // The title and the header text both bind to FileInfo.Name of the current
                    // FileModel. For example, report.pdf shows as "report.pdf - " followed by the
                    // Text.AViewer resource; the doubled braces leave {0} in the format.
                    window.SetBinding(Window.TitleProperty, new Binding("FileInfo.Name")
                    {
                        Source = AppData.FileModel,
                        StringFormat = $"{{0}} - { Application.Current.Resources["Text.AViewer"].ToString()}"
                    });

                    window.txtFileName.SetBinding(TextBlock.TextProperty, new Binding("FileInfo.Name")
                    {
                        Source = AppData.FileModel,
                        StringFormat = $"{{0}} - { Application.Current.Resources["Text.AViewer"].ToString()}"
                    });

                    // These bindings are replaced on every open, so they follow the new viewer's
                    // OperateData. Two-way mode lets slider moves write ZoomPercentage and lets
                    // viewer-side changes move the slider.
                    window.zoomer.SetBinding(RangeBase.ValueProperty, new Binding("ZoomPercentage")
                    {
                        Source = viewerModel.OperateData,
                        Mode = BindingMode.TwoWay
                    });

                    window.currentZoom.SetBinding(TextBlock.TextProperty, new Binding("ZoomPercentage")
                    {
                        Source = viewerModel.OperateData,
                        Mode = BindingMode.TwoWay,
                        StringFormat = "{0}%"
                    });

                }
            }
        }

        /// <summary>
        /// Reads the file and either applies its license to the toolbar or explains why it cannot
        /// open. For an unregistered receiver, it offers registration and, if that succeeds, reads
        /// the file again by calling itself and returns the newer model. If registration is
        /// declined, the first model is returned with its failing status, and the caller discards
        /// it.
        /// </summary>
        private async Task<PRILAVELFileModel> TryToReadPRILAVELFile(FileInfo fileInfo)
        {
            PRILAVELFileModel prilavelFile = await ReadPRILAVELFile(fileInfo);

            switch (prilavelFile.Verification)
            {
                case PRILAVELVerification.已验证:
                    // Print follows the license's Copy right and secure share follows
                    // Communication; watermark and cover editing are switched off for every
                    // verified file.
                    window.btnPrint.IsEnabled = prilavelFile.UserLicense.Copy;
                    window.btnSecureShare.IsEnabled = prilavelFile.UserLicense.Communication;
                    window.btnWater.IsEnabled = false;
                    window.btnCoverSetting.IsEnabled = false;
                    break;
                case PRILAVELVerification.格式错误:
                case PRILAVELVerification.不支持的DSH版本:
                    Helper.ShowNoticeOK(window, Application.Current.Resources["Text.CannotOpenFile"].ToString(), $"{Application.Current.Resources["Text.UnSupport"]}", "ok");

                    break;
                case PRILAVELVerification.验证值不一致:
                    Helper.ShowNoticeOK(window, Application.Current.Resources["Text.CannotOpenFile"].ToString(), $"{Application.Current.Resources["Text.UnVerificated"]}", "ok");
                    break;
                case PRILAVELVerification.过期文件:
                    // The %name% and %time% placeholders in the resource text are filled with the
                    // sender's RealName and the LimitTime date in yyyy-MM-dd form.
                    Helper.ShowNoticeOK(window, Application.Current.Resources["Text.CannotOpenFile"].ToString(), $"{Application.Current.Resources["Text.OutOfDate"].ToString().Replace("%name%", prilavelFile.Sender.RealName).Replace("%time%", prilavelFile.UserLicense.LimitTime.ToString("yyyy-MM-dd"))}", "ok");
                    break;
                case PRILAVELVerification.使用人与收文人不一致:
                    Helper.ShowNoticeOK(window, Application.Current.Resources["Text.CannotOpenFile"].ToString(), $"{Application.Current.Resources["Text.UnableViewOtherFile"]}", "ok");
                    break;
                case PRILAVELVerification.收文人未实名注册:
                    if (Helper.ShowNoticeOKCancel(window, Application.Current.Resources["Text.CannotOpenFile"].ToString(), $"{Application.Current.Resources["Text.ReceiverShouldBeRegistered"]}", Application.Current.Resources["Text.CompleteUserInfo"].ToString()))
                    {
                        if (RegisteUser())
                        {
                            SetUserAccountButton();
                            prilavelFile = await TryToReadPRILAVELFile(fileInfo);
                        }
                    }
                    break;
            }

            return prilavelFile;
        }

        private void EnableAllButton()
        {
            // Restores the five buttons that the PRILAVEL license and a signed open can switch
            // off; btnFindOut and the license button are not changed here.
            window.btnPrint.IsEnabled = true;
            window.btnSave.IsEnabled = true;
            window.btnSecureShare.IsEnabled = true;
            window.btnWater.IsEnabled = true;
            window.btnCoverSetting.IsEnabled = true;
        }

        private async Task<PRILAVELFileModel> ReadPRILAVELFile(FileInfo fileInfo)
        {
            PRILAVELFileModel prilavelFile = new PRILAVELFileModel
            {
                DocumentInfo = fileInfo,
                Owner = window
            };
            // Read(false) fills in the model, including Verification, which both callers check
            // before using it.
            await prilavelFile.Read(false);

            return prilavelFile;
        }

        private void SetViewerModel()
        {
            FileType fileType = AppData.FileModel.RealType;
            // Reset to null first, so a viewer from an earlier file is never reused. Only PDF has
            // a viewer; any other RealType leaves null, which CheckOpenFile reports as
            // unsupported.
            viewerModel = null;
            switch (fileType)
            {
                case FileType.PDF:
                    viewerModel = new PdfViewerModel(window);
                    break;
            }

        }

        /// <summary>
        /// 添加菜单
        /// </summary>
        /// <param name="header"></param>
        /// <param name="commandName"></param>
        /// <param name="ico"></param>
        /// <returns></returns>
        private MenuItem GetMenuItem(object header, string commandName, bool isCheckable, DrawingImage ico = null)
        {
            MenuItem menuItem = new MenuItem
            {
                Header = header,
                Command = itemCommand,
                IsCheckable = isCheckable

            };
            // The item stores itself in its own CommandParameter, so the handler can read
            // IsChecked. This is assigned after the initializer because the item must exist first.
            menuItem.CommandParameter = new object[] { commandName, menuItem };
            if (ico != null)
            {
                menuItem.Icon = new System.Windows.Controls.Image
                {
                    Source = ico,
                    Width = 16,
                    Height = 16
                };
            }
            return menuItem;
        }

        private void ChangWindowSizeNormalOrMax()
        {
            // Any state other than Normal, including Minimized, goes back to Normal. The icon and
            // tooltip are swapped to name what the next click will do.
            if (window.WindowState == WindowState.Normal)
            {
                window.WindowState = WindowState.Maximized;
                window.btnMax.SetValue(Property.Ico1Property, (StreamGeometry)Application.Current.Resources["MaxSize"]);
                window.btnMax.ToolTip = "向下还原";
            }
            else
            {
                window.WindowState = WindowState.Normal;
                window.btnMax.SetValue(Property.Ico1Property, (StreamGeometry)Application.Current.Resources["NormalSize"]);
                window.btnMax.ToolTip = "最大化";
            }
        }
    }
}
