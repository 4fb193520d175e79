/*
 * Backs the batch print or batch watermark dialog. The constructor picks the title and button text
 * by mode, hands the passed files to a FileMangerModel bound to the dialog's file picker, and
 * keeps a snapshot of what that manager holds afterwards. A handler on the manager's collection
 * keeps HasPRILAVEL current as files come and go. After the dialog closes, callers read
 * FileModels, which gives the live selection, or the initial snapshot once cancel has nulled the
 * manager's collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;

using AViewer.Component.Model;
using AViewer.Entitys;
using AViewer.Entitys.Base;
using AViewer.Extensions;
using AViewer.Tools;


namespace AViewer.Views.Model
{
    internal class BatchOperateModel : BaseDialogModel<BatchOperate>
    {
        private FileMangerModel fileMangerModel;

        private List<FileModel> initFileModels;

        /// <summary>
        /// Returns a new list on every read, so callers cannot change the manager's collection
        /// through it; after cancel it falls back to the files as they stood right after
        /// construction.
        /// </summary>
        public List<FileModel> FileModels
        {
            get
            {
                if (fileMangerModel.FileModels == null)
                {
                    return initFileModels;
                }
                return fileMangerModel.FileModels.ToList();
            }
        }

        public Type CallerType { get; set; }

        public bool HasPRILAVEL { get; set; }

        public BatchOperateModel(BatchOperate window, bool isPrint, List<FileModel> fileModels) : base(window)
        {
            window.titleText.Text = isPrint ? Application.Current.Resources["Text.BatchPrint"].ToString() : Application.Current.Resources["Text.BatchWaterMark"].ToString();
            window.btnOK.SetValue(Property.TextProperty, isPrint ? Application.Current.Resources["Text.Print"].ToString() : Application.Current.Resources["Text.Watermark"].ToString());
            initFileModels = fileModels;
            // .prilavel files may only be added when printing; the watermark dialog leaves CanAddPRILAVEL
            // false.
            fileMangerModel = new FileMangerModel(window.comSelectFile) { CanAddPRILAVEL = isPrint,CallerType=this.CallerType };
            // Subscribed before AddFiles so HasPRILAVEL is already computed for the files passed
            // in.
            fileMangerModel.FileModels.CollectionChanged += CollectionChanged;
            fileMangerModel.AddFiles(fileModels);
            // Replaces the raw argument with the manager's contents after adding, so the cancel
            // fallback in FileModels matches what the dialog actually listed.
            initFileModels = fileMangerModel.FileModels.ToList();
            window.btnOK.Click += Button_Click;
        }

        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Only btnOK sets DialogResult; btnCancel nulls the manager's collection so FileModels
            // reverts to the initial snapshot, and a sender with any other name does nothing.
            switch (((System.Windows.Controls.Button)sender).Name)
            {
                case "btnCancel":
                    fileMangerModel.FileModels = null;
                    return;
                case "btnOK":
                    break;
                default: return;
            }
            window.DialogResult = true;
        }

        /// <summary>
        /// Recomputes HasPRILAVEL from scratch on every change, so removing the last .prilavel file clears
        /// the flag. The extension is lowercased, so ".PRILAVEL" also counts.
        /// </summary>
        private void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            HasPRILAVEL = false;
            foreach (FileModel fileModel in fileMangerModel.FileModels)
            {
                if(fileModel.FileInfo.Extension.ToLower() == ".prilavel")
                {
                    HasPRILAVEL = true;
                    return;
                }
            }
        }
    }
}
