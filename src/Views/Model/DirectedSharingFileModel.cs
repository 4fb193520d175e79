/*
 * Runs a four-page wizard that turns chosen files into .prilavel copies for chosen contacts. Page
 * 0 picks files and page 1 picks contacts, each through its own model. Changes to either
 * collection refresh the permission summary and the Next button. Page 2 sets the share, copy and
 * expiry rights, capped by the licences of any .prilavel files already chosen, and page 3 shows
 * the result. Finish asks for a folder, writes one file per chosen file and receiver, and on
 * success shows the licence code with two QR codes. The lastTime field links the rights page to
 * the clamp on the date picker.
 */
using AViewer.Component.Model;
using AViewer.Entitys;
using AViewer.Entitys.Base;
using AViewer.Service.Data;
using AViewer.Tools;
using CALRONOR.Tools.Cryptography;
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace AViewer.Views.Model
{
    internal class DirectedSharingFileModel : BaseDialogModel<DirectedSharingFile>
    {
        private FileMangerModel fileMangerModel;
        private ContactsModel contactsModel;
        /// <summary>
        /// Holds the page collection and current index; the Back, Next and Finish buttons bind
        /// their visibility to it.
        /// </summary>
        private WizardManger wizard = new WizardManger();
        private RoutedUICommand checkBoxCommand = new RoutedUICommand();
        /// <summary>
        /// Earliest expiry among the selected protected (.prilavel) files. MaxValue means none has been
        /// found yet. It only moves earlier.
        /// </summary>
        private DateTime lastTime = DateTime.MaxValue;

        public DirectedSharingFileModel(DirectedSharingFile window) : base(window)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Wires the window to the wizard. Call it once from the constructor, before any file or
        /// contact is added, because the collection handlers it attaches drive the summary text and
        /// the Next button.
        /// </summary>
        private void InitializeComponent()
        {
            wizard.PagesNavigateState = new NavigateButtonState[]
                                        {
                                            new NavigateButtonState(){BackVisibility = Visibility.Collapsed,NextVisibility=Visibility.Visible,FinishVisibility=Visibility.Collapsed },
                                            new NavigateButtonState(){BackVisibility = Visibility.Visible,NextVisibility=Visibility.Visible,FinishVisibility=Visibility.Collapsed },
                                            new NavigateButtonState(){BackVisibility = Visibility.Visible,NextVisibility=Visibility.Collapsed,FinishVisibility=Visibility.Visible },
                                            new NavigateButtonState(){BackVisibility = Visibility.Collapsed,NextVisibility=Visibility.Collapsed,FinishVisibility=Visibility.Collapsed }
                                        };
            wizard.Pages = window.Wizard.Children;
            window.txtPermissionPerson.Text = string.Format("{0} : {1}", Application.Current.Resources["Text.PermissionPerson"], AppData.AppUser.RealName);
            window.txtDate.Text = DateTime.Today.ToString("D");

            window.btnBack.Click += Button_Click;
            window.btnNext.Click += Button_Click;
            window.btnCancel.Click += Button_Click;
            window.btnFinish.Click += Button_Click;
            //此日期控件最多可选到某日期，最远可选到DateTime.MaxValue，所以此处添加事件出发半闭区间时重置区间上限为UI界面部件初始化结束时间。
            window.LimitTo.DateTimeChanged += LimitTo_DateTimeChanged;

            CommandBinding commandBinding = new CommandBinding();
            commandBinding.Command = this.checkBoxCommand;
            commandBinding.Executed += CheckBoxCommandExecuted;
            window.CommandBindings.Add(commandBinding);

            window.cbShare.Command = this.checkBoxCommand;
            window.cbCopy.Command = this.checkBoxCommand;

            window.btnBack.SetBinding(Button.VisibilityProperty, new Binding("BackVisibility") { Source = wizard, Mode = BindingMode.OneWay });
            window.btnNext.SetBinding(Button.VisibilityProperty, new Binding("NextVisibility") { Source = wizard, Mode = BindingMode.OneWay });
            window.btnFinish.SetBinding(Button.VisibilityProperty, new Binding("FinishVisibility") { Source = wizard, Mode = BindingMode.OneWay });

            fileMangerModel = new FileMangerModel(window.comSelectFile) { CanAddPRILAVEL = true, CallerType = GetType() };
            fileMangerModel.FileModels.CollectionChanged += CollectionChanged;
            contactsModel = new ContactsModel(window.comSelectContacts);
            contactsModel.SelectedContacts.CollectionChanged += CollectionChanged;
        }

        /// <summary>
        /// Keeps the chosen expiry no later than lastTime. If the earliest licence found ends on
        /// day X and the user picks a later day, the picker is set back to X. While lastTime is
        /// MaxValue no date is later, so nothing is clamped.
        /// </summary>
        private void LimitTo_DateTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is DateTime newValue && DateTime.Compare(lastTime, newValue) < 0)
            {
                window.LimitTo.DateTime = lastTime;
            }
        }

        //四个按钮的事件处理交给一个函数处理
        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            // Dispatches on the button's Name, so these strings must match the names given in the
            // window.
            switch (((Button)sender).Name)
            {
                case "btnBack":
                    // The description is read for the previous index before Back is called.
                    // SetStepDescription also uses the index still current at that point, so this
                    // un-bolds the step being left and shows the text of the step being returned
                    // to.
                    SetStepDescription(FontWeights.Normal, Application.Current.Resources[$"Text.ShareStep{wizard.CurrentPageIndex - 1}Description"].ToString());
                    wizard.Back();
                    SetNextState();
                    break;
                case "btnNext":
                    // Next is called first, so the bold weight and description apply to the step
                    // just entered.
                    wizard.Next();
                    SetStepDescription(FontWeights.Bold, Application.Current.Resources[$"Text.ShareStep{wizard.CurrentPageIndex}Description"].ToString());
                    SetNextState();
                    break;
                case "btnCancel":
                    window.Close();
                    break;
                case "btnFinish":
                    // Nothing is written unless a folder is picked; cancelling the picker leaves
                    // the wizard on the rights page.
                    CommonOpenFileDialog dialog = new CommonOpenFileDialog();
                    dialog.IsFolderPicker = true;
                    if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
                    {
                        // Moves to the last page, which has no buttons, while the files are being
                        // written.
                        wizard.Next();
                        SetStepDescription(FontWeights.Bold, Application.Current.Resources[$"Text.ShareStep{wizard.CurrentPageIndex}Description"].ToString());
                        // An empty date means no expiry; files are then written with
                        // DateTime.MaxValue as their limit.
                        if (window.LimitTo.DateTime == null)
                        {
                            window.txtLimit.Text = Application.Current.Resources["Text.UnLimited"].ToString();
                        }
                        ResponseData returnValue = await CreatePRILAVELFile(dialog.FileName);
                        if (returnValue.Code != StateCode.OK)
                        {
                            Tools.Helper.ShowNoticeOK(window,
                                Application.Current.Resources["Text.Error"].ToString(),
                                Application.Current.Resources[$"Text.Error.{returnValue.Code}"].ToString(), "ok");
                            // On failure the wizard returns to the rights page, so the user can
                            // change settings and press Finish again.
                            wizard.Back();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds the permission sentence from two resource templates, using the plural form when
        /// more than one contact or file is chosen. It then re-checks whether Next may be enabled.
        /// </summary>
        private void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            string permission = contactsModel.SelectedContacts.Count > 1 ?
                Application.Current.Resources["Text.PermissionMore"].ToString() : Application.Current.Resources["Text.Permission"].ToString();
            string permissionFile = fileMangerModel.FileModels.Count > 1 ?
                Application.Current.Resources["Text.PermissionFileMore"].ToString() : Application.Current.Resources["Text.PermissionFile"].ToString();

            if (contactsModel.SelectedContacts.Count > 0)
            {
                // Only the first contact's name and the first file's name fill the %name% and
                // %file% placeholders. With an empty list the template text is kept as it is.
                permission = permission.Replace("%name%", contactsModel.SelectedContacts[0].RealName);
            }
            if (fileMangerModel.FileModels.Count > 0)
            {
                permissionFile = permissionFile.Replace("%file%", fileMangerModel.FileModels[0].FileInfo.Name);
            }
            window.txtPermission.Text = permission + permissionFile;

            SetNextState();
        }

        private void CheckBoxCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
        }

        /// <summary>
        /// Hands files chosen outside the wizard to the file model. Its CollectionChanged then
        /// updates the summary just as a manual pick would.
        /// </summary>
        internal void AddFiles(List<FileModel> fileModels)
        {
            fileMangerModel.AddFiles(fileModels);
        }

        private void SetStepDescription(FontWeight weight, string desc)
        {
            // Both text blocks are found by name. The step block name is built from the current
            // index, so page 2 uses txtShareStep2.
            TextBlock description = (TextBlock)window.FindName("txtDescription");
            string stepName = string.Format("txtShareStep{0}", wizard.CurrentPageIndex);
            TextBlock stepTextBlock = (TextBlock)window.FindName(stepName);
            stepTextBlock.FontWeight = weight;
            description.Text = desc;
        }

        /// <summary>
        /// 设置下一步按钮可用状态
        /// </summary>
        private async void SetNextState()
        {
            // Pages 0 and 1 need at least one file or contact. Page 2 enables or disables the
            // rights check boxes; pages with other indexes change nothing.
            switch (wizard.CurrentPageIndex)
            {
                case 0:
                    window.btnNext.IsEnabled = fileMangerModel.FileModels.Count > 0;
                    break;
                case 1:
                    window.btnNext.IsEnabled = contactsModel.SelectedContacts.Count > 0;
                    break;
                case 2:
                    #region 权限管理界面状态
                    bool canShare = true;
                    bool canCopy = true;
                    bool findPRILAVEL = false;
                    bool findNormal = false;
                    foreach (FileModel item in fileMangerModel.FileModels)
                    {
                        // Each .prilavel file is read so the new rights can be no wider than its own
                        // licence. An expired licence gives neither share nor copy.
                        if (item.FileInfo.Name.ToLower().EndsWith(".prilavel"))
                        {
                            findPRILAVEL = true;
                            PRILAVELFileModel prilaVelFile = new PRILAVELFileModel
                            {
                                DocumentInfo = item.FileInfo
                            };
                            // Each .prilavel file is read again each time page 2 is reached,
                            // because the file list may have changed on page 0.
                            await prilaVelFile.Read(true);
                            canShare = canShare && prilaVelFile.UserLicense.Communication &&
                                (DateTime.Compare(prilaVelFile.UserLicense.LimitTime, DateTime.Today) >= 0);
                            canCopy = canCopy && prilaVelFile.UserLicense.Copy &&
                                (DateTime.Compare(prilaVelFile.UserLicense.LimitTime, DateTime.Today) >= 0);
                            // Keeps the earliest licence limit seen. For example, limits at ten
                            // days and three days out leave lastTime at three days; an expired
                            // licence still lowers it.
                            lastTime = DateTime.Compare(lastTime, prilaVelFile.UserLicense.LimitTime) > 0 ?
                                prilaVelFile.UserLicense.LimitTime : lastTime;
                        }
                        else
                        {
                            findNormal = true;
                        }
                    }
                    // Ordinary files can always be given both rights. When every file is .prilavel, the
                    // rights granted by all of them are needed.
                    window.cbShare.IsEnabled = findNormal || (findPRILAVEL && canShare);
                    // Example: one ordinary file and one .prilavel file without copy rights still
                    // enable cbCopy. Two .prilavel files where one lacks copy rights disable it.
                    window.cbCopy.IsEnabled = findNormal || (findPRILAVEL && canCopy);

                    // The limit notice shows when either right is blocked or any .prilavel file
                    // carries a finite limit.
                    window.txtLimited.Visibility = (!window.cbShare.IsEnabled || !window.cbCopy.IsEnabled
                        || DateTime.Compare(lastTime, DateTime.MaxValue) != 0) ? Visibility.Visible : Visibility.Collapsed;
                    // The expiry is pre-filled only when every file is .prilavel and one of them has a
                    // limit.
                    if (!findNormal && DateTime.Compare(lastTime, DateTime.MaxValue) < 0)
                    {
                        window.LimitTo.DateTime = lastTime;
                    }
                    #endregion
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Writes every chosen file once per selected contact under rootFolder and stops at the
        /// first failure. It returns OK only when all writes succeed. The licence code shown is
        /// taken from the first successful write.
        /// </summary>
        private async Task<ResponseData> CreatePRILAVELFile(string rootFolder)
        {
            string licenseCode = string.Empty;
            ResponseData returnValue = new ResponseData() { Code = StateCode.OK };
            // The configured Algorithm value is used as an index into this array, so it must lie
            // between 0 and 3.
            Algorithm[] dataAlgorithms =
                new Algorithm[] { Algorithm.SM4, Algorithm.TripleDES, Algorithm.AES, Algorithm.Rijndael };
            foreach (FileModel file in fileMangerModel.FileModels)
            {
                PRILAVELFileModel prilaVelFile = new PRILAVELFileModel
                {
                    DocumentInfo = file.FileInfo,
                    DataAlgorithm = dataAlgorithms[Convert.ToInt32(AppData.Configs["Algorithm"])]
                };
                // A .prilavel file that cannot be read for resending stops the writing as a failure.
                if ((file.Type != FileType.PRILAVEL) || (await prilaVelFile.ReadForReSend()))
                {
                    // For a file that is already .prilavel, the new licence can only narrow the
                    // old one. The object initializer reads the old UserLicense values before the
                    // new licence replaces it.
                    if (file.Type == FileType.PRILAVEL)
                    {
                        DateTime limitTime = window.LimitTo.DateTime ?? DateTime.MaxValue;
                        // Example for LimitTime: with no date picked, limitTime is MaxValue and
                        // the old licence's limit is kept; a picked date earlier than the old
                        // limit wins.
                        prilaVelFile.UserLicense = new PRILAVELFileModel.License
                        {
                            Communication = (bool)window.cbShare.IsChecked && prilaVelFile.UserLicense.Communication,
                            Copy = (bool)window.cbCopy.IsChecked && prilaVelFile.UserLicense.Copy,
                            Modify = true,
                            Publish = true,
                            Rental = true,
                            Exhibition = true,
                            Perform = true,
                            Show = true,
                            Broadcast = true,
                            Shoot = true,
                            Adaptation = true,
                            Translation = true,
                            Compilation = true,
                            Other = true,
                            LimitTime = DateTime.Compare(limitTime, prilaVelFile.UserLicense.LimitTime) > 0 ? prilaVelFile.UserLicense.LimitTime : limitTime,
                            InternalMode = 0,
                            CommunicationLimit = 0,
                            ShowReceiver = false
                        };
                    }
                    else
                    {
                        prilaVelFile.UserLicense = new PRILAVELFileModel.License
                        {
                            Communication = (bool)window.cbShare.IsChecked,
                            Copy = (bool)window.cbCopy.IsChecked,
                            Modify = true,
                            Publish = true,
                            Rental = true,
                            Exhibition = true,
                            Perform = true,
                            Show = true,
                            Broadcast = true,
                            Shoot = true,
                            Adaptation = true,
                            Translation = true,
                            Compilation = true,
                            Other = true,
                            LimitTime = window.LimitTo.DateTime ?? DateTime.MaxValue,
                            InternalMode = 0,
                            CommunicationLimit = 0,
                            ShowReceiver = false
                        };
                    }
                    prilaVelFile.Sender = AppData.AppUser;
                    // Read once per file; the folder-tree setting is read inside the loop for each
                    // receiver.
                    bool saveInReceiverFolder = Convert.ToBoolean(AppData.Configs["ReceiverFolder"]);
                    foreach (User receiver in contactsModel.SelectedContacts)
                    {
                        prilaVelFile.Receiver = receiver;
                        // Each receiver gets a freshly generated key, although the same model
                        // object and licence are reused for all receivers of this file.
                        prilaVelFile.Key = CM2.GenerateSM4Key();
                        string path = rootFolder;
                        if (saveInReceiverFolder)
                        {
                            // With both settings on, the folder becomes root, then the receiver's
                            // name, then the file's RootPath, with a trailing separator.
                            path = rootFolder + "\\" + receiver.RealName;
                        }
                        if (Convert.ToBoolean(AppData.Configs["SaveFileInFolderTree"]))
                        {
                            path = path + file.RootPath + "\\";
                        }
                        if (!Directory.Exists(path))
                        {
                            Directory.CreateDirectory(path);
                        }
                        // A failed write leaves the receiver loop at once; the check below then
                        // ends the outer file loop too, so later files are not written.
                        returnValue = await prilaVelFile.Write01_00(path);
                        if (returnValue.Code != StateCode.OK)
                        {
                            break;
                        }
                        else
                        {
                            // Only the first successful write sets licenseCode; later writes do
                            // not replace it.
                            if (licenseCode == string.Empty)
                            {
                                licenseCode = prilaVelFile.BusinessAddress;
                            }
                        }
                    }
                    if (returnValue.Code != StateCode.OK)
                    {
                        break;
                    }
                }
                else
                {
                    // Reached when a .prilavel file cannot be prepared for resending. Writing
                    // stops and the result is reported as Failed.
                    returnValue.Code = StateCode.Failed;
                    break;
                }
            }
            // The result page is filled only on full success; on failure the caller shows an error
            // instead.
            if (returnValue.Code == StateCode.OK)
            {
                ShowCode(licenseCode);
            }
            return returnValue;
        }

        /// <summary>
        /// Hides the loading indicator and shows the licence code. It renders two QR codes: one for
        /// the sender's address built from their chain ID, and one for the licence address built
        /// from the code.
        /// </summary>
        private void ShowCode(string licenseCode)
        {
            window.Loading.Visibility = Visibility.Hidden;
            window.txtLicenseCode.Text = licenseCode;
            var qrCode = Helper.GetQRCode(Service.Data.URL.UserAddress + AppData.AppUser.UserChainID, 52, 0, System.Drawing.Color.White, System.Drawing.Color.FromArgb(255, 230, 0, 18));
            window.imgSender.Source = Helper.ConvertBitmapToImageSource(qrCode);
            var qrCodePRILAVEL = Helper.GetQRCode(Service.Data.URL.PRILAVELLicense + licenseCode, 52, 0, System.Drawing.Color.White, System.Drawing.Color.Black);
            window.imgLicense.Source = Helper.ConvertBitmapToImageSource(qrCodePRILAVEL);
        }
    }
}
