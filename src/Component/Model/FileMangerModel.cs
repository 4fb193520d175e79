/*
 * Collects files chosen by file or folder dialog into FileModels and a matching panel of templated
 * items, skipping already listed paths, unsupported extensions and PRILAVEL files that fail their
 * checks. The files list holds the full paths shown and guards against duplicates; AddFile,
 * OnCleanFile and btnClean keep it, FileModels and the panel's children in step. PRILAVEL files
 * are read asynchronously, so batches complete through Task.WhenAll, and any dropped one raises
 * ShowPRILAVELFilterNotice. After a folder import that flag shows a notice that fades in and out.
 * CallerType decides which license right a PRILAVEL file must grant.
 */
using AViewer.Entitys;
using AViewer.Service.Data;
using AViewer.Tools;
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace AViewer.Component.Model
{
    internal class FileMangerModel
    {
        private FileManger component;
        /// <summary>
        /// Full paths of the listed files, used for the duplicate check and removal.
        /// </summary>
        private List<String> files = new List<String>();
        internal ObservableCollection<FileModel> FileModels { get; set; }
        /// <summary>
        /// Empty until a folder is picked; used to compute each file's RootPath.
        /// </summary>
        private String rootFoler = string.Empty;
        /// <summary>
        /// As the plain GetFiles and GetDirectories (hidden and system entries kept), but a folder
        /// the user may not read is skipped instead of throwing.
        /// </summary>
        private static readonly EnumerationOptions folderOptions = new EnumerationOptions { IgnoreInaccessible = true, AttributesToSkip = FileAttributes.None };
        /// <summary>
        /// When false, every PRILAVEL file is skipped and the notice flag is set.
        /// </summary>
        public Boolean CanAddPRILAVEL { get; set; }
        /// <summary>
        /// Compared only with DirectedSharingFileModel and SetPrinterModel; any other caller needs
        /// no extra license right.
        /// </summary>
        public Type CallerType { get; set; }
        public Boolean ShowPRILAVELFilterNotice { get; set; }

        public FileMangerModel(FileManger component)
        {
            this.component = component;
            this.component.DataContext = this;
            files = new List<string>();
            InitializeComponent();
        }
        private void InitializeComponent()
        {
            FileModels = new ObservableCollection<FileModel>();
            FileModels.CollectionChanged += FileModels_CollectionChanged;
            component.btnAddFile.Click += ButtonClick;
            component.btnAddFile2.Click += ButtonClick;
            component.btnAddFolder.Click += ButtonClick;
            component.btnAddFolder2.Click += ButtonClick;
            component.btnClean.Click += ButtonClick;
            component.btnFiles.Click += ButtonClick;
        }
        private async void ButtonClick(
            object sender,
            RoutedEventArgs e)
        {
            // ButtonBase covers both the plain buttons and btnFiles, whose IsChecked picks the
            // item template.
            String btnName = ((System.Windows.Controls.Primitives.ButtonBase)sender).Name;
            switch (btnName)
            {
                case "btnAddFile":
                case "btnAddFile2":
                    if (Tools.Helper.ShowOpenFileDialog(true, out string[] openFilenames,""))
                    {
                        await AddFiles(openFilenames);
                    }
                    break;
                case "btnAddFolder":
                case "btnAddFolder2":
                    CommonOpenFileDialog folderDialog = new();
                    folderDialog.IsFolderPicker = true;
                    if (folderDialog.ShowDialog() == CommonFileDialogResult.Ok)
                    {
                        // rootFoler is kept after the folder import, so files added later by the
                        // file dialog from inside this folder also get a RootPath relative to it.
                        rootFoler = folderDialog.FileName;
                        // Reset once per import, and read only after every file of the folder tree
                        // was added or filtered.
                        ShowPRILAVELFilterNotice = false;
                        await AddFilesFromFolder(rootFoler);
                        if (ShowPRILAVELFilterNotice)
                        {
                            component.sp_Notice.Visibility = Visibility.Visible;
                            // Fade in over 0.25 s; hide starts 2 s after it is begun by show's
                            // Completed and fades over 1 s, so the notice is gone about 3.25 s
                            // after the import, with Visibility still Visible at opacity 0.
                            DoubleAnimation show = new DoubleAnimation();
                            show.From = 0;
                            show.To = 1;
                            show.Duration = new Duration(TimeSpan.FromSeconds(.25));
                            DoubleAnimation hide = new DoubleAnimation();
                            hide.BeginTime = new TimeSpan(0, 0, 2);
                            hide.From = 1;
                            hide.To = 0;
                            hide.Duration = new Duration(TimeSpan.FromSeconds(1));
                            show.Completed += (s, e1) => component.sp_Notice.BeginAnimation(UIElement.OpacityProperty, hide);
                            component.sp_Notice.BeginAnimation(UIElement.OpacityProperty, show);
                        }
                    }
                    break;
                case "btnClean":
                    // All three stores are emptied together; rootFoler is kept, so later additions
                    // still get paths relative to it.
                    FileModels.Clear();
                    files.Clear();
                    component.wpFilesPanel.Children.Clear();
                    component.scroFiles.Visibility = Visibility.Collapsed;
                    component.panelNothing.Visibility = Visibility.Visible;
                    break;
                case "btnFiles":
                    ChangeFilesStyle();
                    break;
                default: break;
            }
        }
        private void FileModels_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // With files listed, %count% in the resource text is replaced by the count, e.g. 3
            // files insert "3".
            if (FileModels.Count == 0)
            {
                component.txtDocumentAdded.Text = "";
            }
            else
            {
                component.txtDocumentAdded.Text = Application.Current.Resources["Text.Document.Added"].ToString().Replace("%count%", FileModels.Count.ToString());
            }
        }
        /// <summary>
        /// Recurses into every subfolder; a folder the user may not read is skipped.
        /// </summary>
        private async Task AddFilesFromFolder(String folderName)
        {
            // Files of a folder are added before its subfolders, and each level is awaited, so the
            // notice flag is read after the whole tree.
            await AddFiles(Directory.GetFiles(folderName, "*", folderOptions));
            foreach (String childFolder in Directory.GetDirectories(folderName, "*", folderOptions))
            {
                await AddFilesFromFolder(childFolder);
            }
        }
        /// <summary>
        /// Wraps each path in a FileModel and hands the batch to the list overload.
        /// </summary>
        private Task AddFiles(String[] filenames)
        {
            List<FileModel> fileModels = new List<FileModel>();
            foreach (String filename in filenames)
            {
                fileModels.Add(new FileModel(filename));
            }
            return AddFiles(fileModels);
        }

        /// <summary>
        /// Completes once every file of the batch was added or filtered.
        /// </summary>
        internal Task AddFiles(List<FileModel> fileModels)
        {
            List<Task> adding = new List<Task>();
            foreach (FileModel filemodel in fileModels)
            {
                // Blocked PRILAVEL files are counted for the notice before the duplicate check, so
                // repeats also set it.
                if (!CanAddPRILAVEL && filemodel.Type == FileType.PRILAVEL)
                {
                    ShowPRILAVELFilterNotice = true;
                    continue;
                }
                // Only paths already listed are skipped; a skipped duplicate gets no notice.
                if (!files.Contains(filemodel.FileInfo.FullName))
                {
                    adding.Add(AddFile(filemodel));
                }
            }
            // With nothing to add, WhenAll of the empty list completes at once.
            return Task.WhenAll(adding);
        }
        
        /// <summary>
        /// A PRILAVEL read returns to the caller at its await, so the batch goes on before this file
        /// is added or filtered; the returned task tells when it is.
        /// </summary>
        private async Task AddFile(FileModel fileModel)
        {
            // Files with no extension or an unsupported one are dropped without raising the notice
            // flag.
            if (String.IsNullOrEmpty(fileModel.FileInfo.Extension)) return;
            // FileInfo.Extension keeps its leading dot and is lowered, so a file ending .PDF is
            // looked up as .pdf.
            if (!AppData.SupportFileExtension.Contains(fileModel.FileInfo.Extension.ToLower())) return;
            if (fileModel.Type == FileType.PRILAVEL)
            {
                PRILAVELFileModel prilavelFile = new PRILAVELFileModel { DocumentInfo = fileModel.FileInfo };

                await prilavelFile.Read(true);
                // A PRILAVEL file whose header cannot be read, or addressed to another user, is
                // never listed.
                if (prilavelFile.Verification != PRILAVELVerification.完成查证 || AppData.AppUser.UserChainID != prilavelFile.Receiver.UserChainID)
                {

                    ShowPRILAVELFilterNotice = true;
                    return;
                }
                // The caller decides the extra right: sharing needs Communication, printing needs
                // Copy.
                if (CallerType == typeof(Views.Model.DirectedSharingFileModel))
                {
                    if (!prilavelFile.UserLicense.Communication)
                    {
                        ShowPRILAVELFilterNotice = true;
                        return;
                    }
                }
                if (CallerType == typeof(Views.Model.SetPrinterModel))
                {
                    if (!prilavelFile.UserLicense.Copy)
                    {
                        ShowPRILAVELFilterNotice = true;
                        return;
                    }
                }

            }
            // The shared removal command, so each item can remove itself through OnCleanFile.
            fileModel.CleanFileCommand = CleanFileCommand;
            // Path relative to the chosen root, e.g. root C:\Docs and file in C:\Docs\A\B gives
            // \A\B; empty when no folder was picked or the file lies outside it.
            String directory = fileModel.FileInfo.DirectoryName!;
            // Adding a separator to both sides stops a sibling such as C:\Docs2 from matching root
            // C:\Docs, and a file directly in C:\Docs gets an empty RootPath.
            fileModel.RootPath = rootFoler.Length > 0 && (directory + "\\").StartsWith(rootFoler.TrimEnd('\\') + "\\", StringComparison.OrdinalIgnoreCase) ? directory.Remove(0, rootFoler.Length) : "";
            FileModels.Add(fileModel);
            // Item template follows btnFiles: checked uses Template.FileThum, unchecked
            // Template.FileDetail.
            Style itemStyle = component.btnFiles.IsChecked.Value ? (Style)(App.Current.Resources["Template.FileThum"]) : (Style)(App.Current.Resources["Template.FileDetail"]);
            UserControl fileItem = new UserControl { Style = itemStyle, DataContext = fileModel, ToolTip = fileModel.FileInfo.FullName };
            ShowControlValue(fileItem);
            component.wpFilesPanel.Children.Add(fileItem);
            // The path is recorded last, so a file that fails a check above is never counted as
            // listed.
            files.Add(fileModel.FileInfo.FullName);
            // Shown once a file is added, so an all-skipped batch leaves the view unchanged.
            component.scroFiles.Visibility = Visibility.Visible;
            component.panelNothing.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Removes the path from files by full name, and the model and panel item by
        /// FileInfo.Equals against each model's FileInfo.
        /// </summary>
        private void OnCleanFile(FileInfo fileInfo)
        {
            files.Remove(fileInfo.FullName);

            FileModels.Remove(FileModels.FirstOrDefault(f => fileInfo.Equals(f.FileInfo)));
            foreach (UserControl fileItem in component.wpFilesPanel.Children)
            {
                FileModel fileModel = (FileModel)fileItem.DataContext;
                if (fileInfo.Equals(fileModel.FileInfo))
                {
                    component.wpFilesPanel.Children.Remove(fileItem);
                    // Stopping here avoids going on with the foreach after Children was changed.
                    break;
                }
            }

            // The empty-state panel returns when the last item is removed.
            if (component.wpFilesPanel.Children.Count == 0)
            {
                component.scroFiles.Visibility = Visibility.Collapsed;
                component.panelNothing.Visibility = Visibility.Visible;
            }
        }

        private void ChangeFilesStyle()
        {
            Style itemStyle = component.btnFiles.IsChecked.Value ? (Style)(App.Current.Resources["Template.FileThum"]) : (Style)(App.Current.Resources["Template.FileDetail"]);
            foreach (UserControl disPlayItem in component.wpFilesPanel.Children)
            {
                disPlayItem.Style = itemStyle;
                // A new style brings a new template, so its image and name are filled in again.
                ShowControlValue(disPlayItem);
            }
        }

        private void ShowControlValue(UserControl control)
        {
            FileModel fileModel = (FileModel)control.DataContext;
            // Applying the template builds its parts so FindName finds them before the item is in
            // the visual tree.
            control.ApplyTemplate();
            ((Image)control.Template.FindName("imgFile", control)).Source = Tools.Helper.GetFileCover(component.btnFiles.IsChecked.Value, fileModel.Type, null);
            ((TextBlock)control.Template.FindName("txtFilename", control)).Text = fileModel.FileInfo.Name.Remove(fileModel.FileInfo.Name.LastIndexOf("."));
        }


        /// <summary>
        /// Created on first access and then shared by every file model.
        /// </summary>
        private RelayCommand<FileInfo> cleanFileCommand;
        public System.Windows.Input.ICommand CleanFileCommand
        {
            get
            {
                if (cleanFileCommand == null)
                {
                    cleanFileCommand = new RelayCommand<FileInfo>(OnCleanFile);
                }
                return cleanFileCommand;
            }
        }
    }
}
