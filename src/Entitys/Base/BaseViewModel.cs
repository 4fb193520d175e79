using AViewer.DAL;
using AViewer.Service.Data;
using AViewer.Tools;
using AViewer.Views;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace AViewer.Entitys.Base
{
    /// <summary>
    /// 查看页功能方法模型
    /// </summary>
    abstract class BaseViewModel : BaseModel, IDisposable
    {
        internal MainViewer window;
        public BaseViewModel(Window window) : base(window)
        {
            this.window = window as MainViewer;
            OperateData = new OperateData();
        }
        /// <summary>
        /// 以文件流的方式托载文档
        /// </summary>
        internal async Task OpenFileStream()
        {
            // Files of type PRILAVEL reuse the stream already held by the PRILAVELFile; other files are read
            // from disk by path.
            if (AppData.FileModel.Type == FileType.PRILAVEL)
            {
                AppData.FileModel.Stream = AppData.FileModel.PRILAVELFile.DocumentStream;
            }
            else
            {
                AppData.FileModel.Stream = await Helper.LoadFileStream(window, AppData.FileModel.FileInfo.FullName);

            }
        }
        /// <summary>
        /// 应用遮文点击
        /// </summary>
        internal abstract void RightTool_Click(object sender, RoutedEventArgs e);
        /// <summary>
        /// 打开文档
        /// </summary>
        /// <returns>任务</returns>
        internal abstract Task<bool> OpenFile();
        /// <summary>
        /// 记录打开的文档
        /// </summary>
        internal abstract void RecordFileOpen();
        internal OperateData OperateData { get; set; }
        /// <summary>
        /// 遮文模式切换
        /// </summary>
        /// <param name="isOpen">是否打开遮文模式</param>
        internal abstract void RedactionMode(bool isOpen);
        internal event Action ApplyCoverFinished;
        internal void OnApplyCoverFinished()
        {
            ApplyCoverFinished?.Invoke();
        }



        /// <summary>
        /// 应用遮文
        /// </summary>
        internal abstract void ApplyCover();
        /// <summary>
        /// 取消遮文
        /// </summary>
        internal abstract void ClearCover();
        /// <summary>
        /// 搜索区域
        /// </summary>
        internal abstract void SearchForCover(string keyword);
        /// <summary>
        /// 保存
        /// </summary>
        internal abstract void Save();
        /// <summary>
        /// 另存
        /// </summary>
        /// <param name="fileName">另存文件名</param>
        internal abstract void SaveAs(string fileName);
        /// <summary>
        /// 光学识别
        /// </summary>
        internal abstract void OCR();
        /// <summary>
        /// 清理垃圾资源
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        private bool disposed = false;
        /// <summary>
        /// Standard dispose pattern. The disposed flag makes repeat calls no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed) return;
            // Window panels are touched only on explicit Dispose. From the finalizer, UI objects
            // may be gone or on another thread.
            if (disposing)
            {
                window.leftButtonPanel.Children.Clear();
                window.bottomPanel.Child = null;
            }
            // Zoom and reading position are saved to recent files on explicit Dispose (the viewer
            // disposes its model when it closes), before FileModel is cleared. The finalizer leaves
            // the shared FileModel alone: by then it may be another view model's document.
            if (disposing && AppData.FileModel != null && AppData.FileModel.FileInfo != null)
            {
                RecentFileDAL recentFileDAL = new RecentFileDAL();

                AppData.FileModel.ZoomPercentage = OperateData.ZoomPercentage;
                // Stores the position normalised to 100% zoom. For example, LeaveAt 3000 at 150%
                // zoom saves 2000. A zoom of 0 would divide by zero.
                AppData.FileModel.LeaveAt = OperateData.LeaveAt / OperateData.ZoomPercentage * 100;
                recentFileDAL.Save(AppData.FileModel);
            }
            // FileModel is shared through AppData, so explicitly disposing any view model clears the
            // document for the whole app.
            if (disposing)
            {
                AppData.FileModel?.Dispose();
                AppData.FileModel = null;
            }
            OperateData = null;
            disposed = true;
        }
        ~BaseViewModel()
        {
            Dispose(false);
        }
    }
}
