/*
 * Hosts a Syncfusion PdfViewerControl inside the main viewer window and keeps it in step with the
 * shared AppData.FileModel and OperateData state. The constructor builds the control, binds its
 * zoom to OperateData, subscribes to its events and adds the thumbnail toggle. OpenFile loads the
 * document, and the DocumentLoaded handler then applies the configured thumbnail, scroll and zoom
 * settings, records the page count and builds the pagination bar. Page changes, scrolling and
 * clicks flow back into FileModel and OperateData, which the bar's bindings read. The cover
 * methods mark regions, found by text search or by the user, and then apply or clear them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

using AViewer.Entitys;
using AViewer.Entitys.Base;
using AViewer.Extensions;
using AViewer.Service.Data;
using AViewer.Tools;

using Syncfusion.Pdf.Parsing;
using Syncfusion.Windows.PdfViewer;
using Syncfusion.Windows.Shared;
using System.Windows.Media;
using System.Windows.Shapes;
using Path = System.IO.Path;

namespace AViewer.Views.Model
{
    internal class PdfViewerModel : BaseViewModel
    {

        #region Field

        /// <summary>
        /// Created once in the constructor and placed in window.documentView, which is why
        /// RedactionMode can cast its Parent to a Border; every other member reaches the document
        /// through it.
        /// </summary>
        internal PdfViewerControl pdfViewerControl;

        #endregion


        # region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="PdfViewerModel"/> class.
        /// </summary>
        public PdfViewerModel(MainViewer window) : base(window)
        {
            InitializeComponent();
        }

        #endregion

        #region Private Methods

        private void InitializeComponent()
        {
            this.LoadControlsForDocument();
        }
        private void LoadControlsForDocument()
        {
            // The built-in toolbar, notification bar, bookmarks, layers and redaction tool are
            // off, so navigation, zoom and redaction go through this class's own handlers; zoom
            // cannot go below 20 percent.
            this.pdfViewerControl = new PdfViewerControl() { 
                MinimumZoomPercentage = 20, 
                EnableNotificationBar = false, 
                ShowToolbar = false, 
                IsBookmarkEnabled = false, 
                EnableLayers = false, 
                EnableRedactionTool = false,
                Cursor = Cursors.Arrow,
                Margin = new Thickness(0, 0, 5, 0) 
            };

            this.pdfViewerControl.ThumbnailSettings.IsVisible = false;
            this.pdfViewerControl.PageOrganizerSettings.IsIconVisible = false;
            this.pdfViewerControl.FormSettings.IsIconVisible = false;
            // Two-way, so zoom changes made inside the control reach OperateData.ZoomPercentage,
            // and values written there zoom the control.
            this.pdfViewerControl.SetBinding(PdfViewerControl.ZoomProperty, new Binding("ZoomPercentage")
            {
                Source = OperateData,
                Mode = BindingMode.TwoWay
            });
            // These handlers have to be attached before OpenFile calls Load, because
            // DocumentLoaded is where the view settings and the pagination bar are applied.
            this.pdfViewerControl.DocumentLoaded += new PdfViewerControl.DocumentLoadedEventHandler(PdfViewerControl_DocumentLoaded);
            this.pdfViewerControl.DocumentUnloaded += new System.EventHandler<System.EventArgs>(PdfViewerControl_DocumentUnloaded);
            this.pdfViewerControl.CurrentPageChanged += new CurrentPageChangedEventHandler(PdfViewerControl_CurrentPageChanged);
            this.pdfViewerControl.PageClicked += new PageClickedEventHandler(pdfViewerControl_PageClicked);
            this.pdfViewerControl.ScrollChanged += new OnScrollChangedEventHandler(PdfViewerControl_ScrollChanged);

            window.documentView.Child = this.pdfViewerControl;

            /// 左侧按钮
            Thickness thickness = new Thickness(0, 10, 0, 0);
            Style style = (Style)Application.Current.FindResource("icoToggleButton");
            var btnFilePageThum = Helper.JoinButton("btnFilePageThum", Application.Current.Resources["Text.FilePageThum"].ToString(), thickness, style, window.leftButtonPanel, leftTools_Click, new IcoButtonExtensionProperty()
            {
                IcoName = "FilePageThum",
            });
            // Setting IsChecked in code raises no Click, so the thumbnail pane itself is expanded
            // from the same ShowNavigate setting in PdfViewerControl_DocumentLoaded.
            btnFilePageThum.IsChecked = Convert.ToBoolean(AppData.Configs["ShowNavigate"]);

        }
        /// <summary>
        /// Builds a fresh Pagination control on each document load, replacing whatever bottomPanel
        /// held, and binds its buttons and page box to OperateData and FileModel. It has to run
        /// after TotalPage is set, since CanForward and the page box maximum read it; a one-page
        /// file starts with CanForward false. CanBackward is not set here and keeps its value until
        /// the first page change.
        /// </summary>
        private void loadBottomToolBar()
        {
            OperateData.CanForward = AppData.FileModel.TotalPage > 1;

            Component.Pagination ucPagination = new Component.Pagination();
            window.bottomPanel.Child = ucPagination;
            ucPagination.btnFirst.SetBinding(UIElement.IsEnabledProperty, new Binding("CanBackward")
            {
                Source = OperateData,
                Mode = BindingMode.OneWay
            });
            ucPagination.btnBefor.SetBinding(UIElement.IsEnabledProperty, new Binding("CanBackward")
            {
                Source = OperateData,
                Mode = BindingMode.OneWay
            });
            ucPagination.btnNext.SetBinding(UIElement.IsEnabledProperty, new Binding("CanForward")
            {
                Source = OperateData,
                Mode = BindingMode.OneWay
            });
            ucPagination.btnEnd.SetBinding(UIElement.IsEnabledProperty, new Binding("CanForward")
            {
                Source = OperateData,
                Mode = BindingMode.OneWay
            });
            // Two-way, so typing writes FileModel.CurrentPageNumber directly, while the actual
            // jump happens in IntegerTextBox_KeyUp when Return is released.
            ucPagination.pageNumber.SetBinding(IntegerTextBox.ValueProperty, new Binding("CurrentPageNumber")
            {
                Source = AppData.FileModel,
                Mode = BindingMode.TwoWay
            });
            ucPagination.pageNumber.SetBinding(IntegerTextBox.MaxValueProperty, new Binding("TotalPage")
            {
                Source = AppData.FileModel,
                Mode = BindingMode.OneWay
            });
            // For a 12-page file this shows "/ 12".
            ucPagination.pageTotal.SetBinding(TextBlock.TextProperty, new Binding("TotalPage")
            {
                Source = AppData.FileModel,
                Mode = BindingMode.OneWay,
                StringFormat = "/ {0}"
            });

            ucPagination.btnFirst.Click += bottomTools_Click;
            ucPagination.btnBefor.Click += bottomTools_Click;
            ucPagination.btnNext.Click += bottomTools_Click;
            ucPagination.btnEnd.Click += bottomTools_Click;
            ucPagination.pageNumber.LostKeyboardFocus += IntegerTextBox_LostKeyboardFocus;
            ucPagination.pageNumber.KeyUp += IntegerTextBox_KeyUp;
        }

        /// <summary>
        /// Records the viewer's vertical scroll offset on every scroll, skipping the update while
        /// OperateData is null.
        /// </summary>
        private void PdfViewerControl_ScrollChanged(object sender, ScrollChangedEventArgs args)
        {
            if (OperateData != null)
                OperateData.LeaveAt = args.VerticalOffset;
        }

        /// <summary>
        /// Zoom in and out multiply the current percentage by 1.25 and 0.75 and truncate, so the
        /// steps are not inverses: 100 becomes 125, and 125 drops back to 93. The final line copies
        /// the control's percentage into OperateData for every button, including the fit modes.
        /// </summary>
        internal override void RightTool_Click(object sender, RoutedEventArgs e)
        {
            var name = (sender as Button).Name;
            switch (name)
            {
                case "btnZoomIn":
                    pdfViewerControl.ZoomTo((int)(pdfViewerControl.ZoomPercentage * 1.25));
                    break;
                case "btnZoomOut":
                    pdfViewerControl.ZoomTo((int)(pdfViewerControl.ZoomPercentage * 0.75));
                    break;
                case "btnFitHeight":
                    pdfViewerControl.ZoomMode = ZoomMode.FitPage;
                    break;
                case "btnFitWidth":
                    pdfViewerControl.ZoomMode = ZoomMode.FitWidth;
                    break;
            }

            OperateData.ZoomPercentage = pdfViewerControl.ZoomPercentage;
        }

        

        /// <summary>
        /// Runs after each Load, in this order: expand thumbnails per ShowNavigate, restore the
        /// saved scroll offset and sync the current page when JumpToClose is on, apply
        /// ZoomModeOnOpen, then store PageCount in TotalPage and the resulting zoom in OperateData
        /// before building the pagination bar from them.
        /// </summary>
        private void PdfViewerControl_DocumentLoaded(object sender, System.EventArgs args)
        {

            var isShowThum = Convert.ToBoolean(AppData.Configs["ShowNavigate"]);
            pdfViewerControl.ThumbnailSettings.IsExpanded = isShowThum;

            bool jumpToClose = Convert.ToBoolean(AppData.Configs["JumpToClose"]);
            if (jumpToClose && AppData.FileModel != null)
            {
                pdfViewerControl.ScrollTo(AppData.FileModel.LeaveAt);
                AppData.FileModel.CurrentPageNumber = pdfViewerControl.CurrentPageIndex;
            }

            int zoomModeOnOpen = Convert.ToInt32(AppData.Configs["ZoomModeOnOpen"]);
            int zoomPercentage = Convert.ToInt32(AppData.Configs["ZoomPercentage"]);
            // A ZoomModeOnOpen value outside 0 to 4 leaves the zoom as the control set it; case 4
            // uses the file's own last zoom only when it is above zero, otherwise the configured
            // percentage.
            switch (zoomModeOnOpen)
            {
                case 0: /// 固定比例
                    pdfViewerControl.ZoomTo(zoomPercentage);
                    break;
                case 1: /// 适应页面
                    pdfViewerControl.ZoomMode = ZoomMode.FitPage;
                    break;
                case 2: /// 适应屏宽
                    pdfViewerControl.ZoomMode = ZoomMode.FitWidth;
                    break;
                case 3: /// 100%
                    pdfViewerControl.ZoomTo(100);
                    break;
                case 4: /// 延续上次
                    if (AppData.FileModel != null && AppData.FileModel.ZoomPercentage > 0)
                    {
                        pdfViewerControl.ZoomTo(AppData.FileModel.ZoomPercentage);
                    }
                    else
                    {
                        pdfViewerControl.ZoomTo(zoomPercentage);
                    }
                    break;

            }

            if (AppData.FileModel != null)
            {
                AppData.FileModel.TotalPage = pdfViewerControl.PageCount;
            }
            if (OperateData != null)
            {
                OperateData.ZoomPercentage = pdfViewerControl.ZoomPercentage;
                
            }
            loadBottomToolBar();
        }

        private void PdfViewerControl_DocumentUnloaded(object sender, EventArgs e)
        {
            // Releases the current file model whenever the control drops its document.
            if(AppData.FileModel != null) AppData.FileModel.Dispose();
        }

        /// <summary>
        /// Copies the control's page into FileModel and derives the button states from it: with 5
        /// pages, page 1 gives CanBackward false and CanForward true, and page 5 gives CanBackward
        /// true and CanForward false.
        /// </summary>
        private void PdfViewerControl_CurrentPageChanged(object sender, EventArgs args)
        {
            
            if (AppData.FileModel != null)
            {
                AppData.FileModel.CurrentPageNumber = pdfViewerControl.CurrentPageIndex;
            }

            if (OperateData != null && AppData.FileModel != null)
            {
                OperateData.CanBackward = !(AppData.FileModel.CurrentPageNumber == 1);
                OperateData.CanForward = AppData.FileModel.CurrentPageNumber < AppData.FileModel.TotalPage;
            }
        }

        private void leftTools_Click(object sender, RoutedEventArgs e)
        {
            
            var funcBtn = (sender as ToggleButton);
            switch (funcBtn.Name)
            {
                case "btnFilePageThum":
                    // Only btnFilePageThum is handled; its checked state expands or collapses the
                    // thumbnail pane.
                    this.pdfViewerControl.ThumbnailSettings.IsExpanded = funcBtn.IsChecked.Value;
                    break;
            }
        }

        /// <summary>
        /// 首页、前一页、后一页、最后一页按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bottomTools_Click(object sender, RoutedEventArgs e)
        {
            // Previous and next step by one from FileModel.CurrentPageNumber, which
            // CurrentPageChanged keeps equal to the control's CurrentPageIndex; End goes to the
            // index equal to TotalPage.
            var buttonName = (sender as Button).Name;

            switch (buttonName)
            {
                case "btnFirst":

                    pdfViewerControl.GoToFirstPage();
                    break;
                case "btnBefor":
                    pdfViewerControl.GoToPageAtIndex(AppData.FileModel.CurrentPageNumber - 1);
                    break;
                case "btnNext":
                    pdfViewerControl.GoToPageAtIndex(AppData.FileModel.CurrentPageNumber + 1);
                    break;
                case "btnEnd":
                    pdfViewerControl.GoToPageAtIndex(AppData.FileModel.TotalPage);
                    break;
            }

        }

        private void IntegerTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // IsKeyUp is false while Return is held, so focus is pulled back to the page box only
            // when it is lost with Return down.
            if (!e.KeyboardDevice.IsKeyUp(Key.Return))
            {
                (sender as IntegerTextBox).Focus();
            }
        }

        private void IntegerTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            IntegerTextBox txt = (IntegerTextBox)sender;
            if (e.Key == Key.Return)
            {
                // Jumps to the typed page only on Return key up; other keys just edit the value.
                pdfViewerControl.GoToPageAtIndex((int)txt.Value.Value);
            }
        }


        #endregion  

        private void pdfViewerControl_PageClicked(object sender, PageClickedEventArgs args)
        {
            // A page click while redaction mode is on counts as marking a region, so the
            // unapplied-cover flag is raised.
            if (pdfViewerControl.PageRedactor.EnableRedactionMode)
                OperateData.ExistUnApplyCover = true;
        }


        #region Common Operate 通用操作

        /// <summary>
        /// Returns true only when the control ends up with pages or a loaded document. A missing
        /// stream is first requested through OpenFileStream. An empty stream, a failed TryOpenPDF
        /// or an exception from Load each dispose FileModel and set it to null; the empty and
        /// exception cases first show a damaged-file notice naming the file.
        /// </summary>
        internal override async Task<bool> OpenFile()
        {
            bool opened = false;

            if (AppData.FileModel.Stream == null)
            {
                await OpenFileStream();
            }
            if (AppData.FileModel.Stream != null)
            {
                if (AppData.FileModel.Stream.Length == 0)
                {
                    Helper.ShowNoticeOK(window, Application.Current.Resources["Text.CannotOpenFile"].ToString(), Application.Current.Resources["Text.FileDamaged"].ToString().Replace("%name%", AppData.FileModel.FileInfo.Name), "ok");
                    AppData.FileModel.Dispose();
                    AppData.FileModel = null;
                    return opened;
                }

                if (AppData.FileModel.LoadedDocument == null)
                {
                    // Passed by ref, so TryOpenPDF may replace AppData.FileModel itself; the null
                    // check below reads whatever it leaves there.
                    TryOpenPDF(ref AppData.FileModel);
                }
                if (AppData.FileModel.LoadedDocument == null)
                {
                    AppData.FileModel.Dispose();
                    AppData.FileModel = null;
                }
                else
                {
                    try
                    {
                        pdfViewerControl.Load((PdfLoadedDocument)AppData.FileModel.LoadedDocument);
                        opened = pdfViewerControl.PageCount > 0 || pdfViewerControl.LoadedDocument != null;
                    }
                    catch 
                    {
                        Helper.ShowNoticeOK(window, Application.Current.Resources["Text.CannotOpenFile"].ToString(), Application.Current.Resources["Text.FileDamaged"].ToString().Replace("%name%", AppData.FileModel.FileInfo.Name), "ok");
                        AppData.FileModel.Dispose();
                        AppData.FileModel = null;
                    }
                }
            }
            else
                AppData.FileModel = null;
            return opened;
        }

        /// <summary>
        /// Being async void, callers cannot await it; the cover render and the recording run on a
        /// thread-pool thread.
        /// </summary>
        internal override async void RecordFileOpen()
        {
            await Task.Run(() =>
            {
                Bitmap bmp = null;
                // 获取封面
                if (AppData.FileModel.Type != FileType.PRILAVEL)
                {
                    // The export works on a clone so it does not touch the document the viewer is
                    // showing from a worker thread. PRILAVEL files get no cover image.
                    var doc = (PdfLoadedDocument)pdfViewerControl.LoadedDocument.Clone();
                    // Renders page index 0, the first page, as the cover bitmap before the clone
                    // is closed.
                    bmp = doc.ExportAsImage(0);
                    doc.Close();
                }

                // Gets null for PRILAVEL files; the bitmap is disposed right after, so any use of
                // it has to finish inside RecordFileOpened.
                BackgroundAction.RecordFileOpened(bmp);
                bmp?.Dispose();

            });

        }

        internal override void Save()
        {
            // Writes to the file's current path, which after SaveAs is the new name because SaveAs
            // replaces FileInfo.
            pdfViewerControl.Save(AppData.FileModel.FileInfo.FullName);
        }

        internal override void SaveAs(string fileName)
        {
            pdfViewerControl.Save(fileName);
            AppData.FileModel.FileInfo = new FileInfo(fileName);
        }
        #endregion

        #region CoverUp 涂抹功能

        /// <summary>
        /// Opening shifts the viewer up 40 pixels with a reused or new TranslateTransform and makes
        /// its Border 40 taller than its current actual height. Closing resets the shift and sets
        /// the border height to the control's Height, which is NaN, meaning automatic sizing, while
        /// Height is unset. Either way the unapplied-cover flag is cleared.
        /// </summary>
        internal override void RedactionMode(bool isOpen)
        {
            pdfViewerControl.PageRedactor.EnableRedactionMode = isOpen;

            var translate = pdfViewerControl.RenderTransform as TranslateTransform;
            if (translate == null)
            {
                translate = new TranslateTransform();
                pdfViewerControl.RenderTransform = translate;
            }
            translate.Y = isOpen ? -40 : 0;

            var panel = (Border)pdfViewerControl.Parent;
            panel.Height = isOpen ? panel.ActualHeight + 40 : pdfViewerControl.Height;

            OperateData.ExistUnApplyCover = false;
        }
        internal override async void ApplyCover()
        {
            // The redaction itself runs on a thread-pool thread; the flag update, the error notice
            // and OnApplyCoverFinished run after the await.
            bool applied = await Task.Run(() =>
            {
                try
                {
                    // A failure keeps the unapplied flag and is shown to the user; the finish
                    // event is raised either way so the progress is hidden.
                    pdfViewerControl.PageRedactor.ApplyRedaction();
                    return true;
                }
                catch
                {
                    return false;
                }
            });
            if (applied)
                OperateData.ExistUnApplyCover = false;
            else
                Helper.ShowNoticeOK(window, Application.Current.Resources["Text.Error"].ToString(), Application.Current.Resources["Text.Error.Failed"].ToString(), "ok");
            OnApplyCoverFinished();
        }
        internal override void ClearCover()
        {
            // Passes an empty region list with the third argument true for every page, then
            // toggles redaction mode off and on so it ends enabled.
            for (int i = 0; i < pdfViewerControl.LoadedDocument.Pages.Count; i++)
            {
                pdfViewerControl.PageRedactor.MarkRegions(i, new List<RectangleF>(), true);
            }
            pdfViewerControl.PageRedactor.EnableRedactionMode = false;
            pdfViewerControl.PageRedactor.EnableRedactionMode = true;
            OperateData.ExistUnApplyCover = false;
        }

        internal override void SearchForCover(string keyword)
        {
            // Marks every found occurrence of keyword for redaction; with no match nothing
            // changes, because MarkRegions skips an empty result.
            var bounds = GetTextBounds(keyword);
            MarkRegions(bounds);
        }

        /// <summary>
        /// 获取文字在文档中的位置
        /// </summary>
        /// <param name="text">文字内容</param>
        /// <returns>返回RectangleF的集合，类型为Dictionary<int, List<RectangleF>></returns>
        private Dictionary<int, List<RectangleF>> GetTextBounds(string text)
        {
            // For each page, extracts the text with per-character positions and returns the match
            // boxes keyed by page index; pages without matches get no entry. The lookup relies on
            // positions having one entry per character of totalText.
            Dictionary<int, List<RectangleF>> dictBound = new Dictionary<int, List<RectangleF>>(); 
            for (int i = 0; i < pdfViewerControl.LoadedDocument.Pages.Count; i++)
            {
                List<RectangleF> list = new List<RectangleF>();
                string totalText = pdfViewerControl.ExtractText(i, out List<TextData> positions);
                int start = 0;
                int index = 0;
                int totalLength = totalText.Length;

                // start jumps past each match, so matches never overlap: "ab" in "xabab" is found
                // at 1 and 3, then start becomes 5, the search length 0, and IndexOf returns -1.
                for (int currlen = 0; start <= totalLength && index > -1; start = index + text.Length)
                {
                    currlen = totalLength - start;
                    index = totalText.IndexOf(text, start, currlen);
                    if (index == -1)
                    {
                        break;
                    }
                    
                    RectangleF rect1 = positions[index].Bounds;
                    RectangleF rect2 = positions[index + text.Length - 1].Bounds;
                    // The box runs from the first character's left edge to the last character's
                    // right edge with the larger height, e.g. X of 10 and 40 with a last width of
                    // 6 give width 36.
                    RectangleF bound = new RectangleF(rect1.X, rect1.Y, rect2.X - rect1.X + rect2.Width, rect1.Height > rect2.Height ? rect1.Height : rect2.Height);
                    list.Add(bound);
                }
                if (list.Count > 0)
                {
                    dictBound.Add(i, list);
                }
            }
            return dictBound;
        }

        /// <summary>
        /// 针对文字的位置数据增加覆盖图层
        /// </summary>
        /// <param name="bounds">文字位置集合</param>
        private void MarkRegions(Dictionary<int, List<RectangleF>> bounds)
        {
            if (bounds.Count > 0)
            {
                foreach (KeyValuePair<int, List<RectangleF>> bound in bounds)
                {
                    pdfViewerControl.PageRedactor.MarkRegions(bound.Key, bound.Value);
                }
                // Redaction mode is turned on and the unapplied flag raised only when at least one
                // page had a match.
                pdfViewerControl.PageRedactor.EnableRedactionMode = true;
                OperateData.ExistUnApplyCover = true;
            }

        }

        #endregion

        #region OCR  ocr功能
        internal override void OCR()
        {

        }

        #endregion

        #region  资源释放

        protected override void Dispose(bool disposing)
        {
            // Base disposal runs first, and any exception from unloading the viewer is ignored.
            base.Dispose(disposing);
            try { pdfViewerControl.Unload(); } catch { }
        }

        #endregion

    }
}
