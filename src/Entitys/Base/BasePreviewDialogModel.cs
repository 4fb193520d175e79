/*
 * Shared base for the watermark and print dialogs that show one page of the open document as a
 * preview image. ShowDocumentPreview makes sure the first FileModel has a readable stream,
 * decrypting PRILAVEL files behind a license check, then renders a PDF page through
 * GetPDFPageBitmap, which also refreshes totalPage. SetPagination wires the Pagination control's
 * buttons and page box to PreviewNavigate and ShowPreview, and binds the box to
 * CurrentPreviewNumber, whose setter raises PropertyChanged. GetPageRang validates against
 * totalPage, so it is only meaningful after a preview has loaded the document.
 */
using Syncfusion.Pdf.Parsing;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Printing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using static Syncfusion.Windows.Shared.StringExtensions;

namespace AViewer.Entitys.Base
{
    /// <summary>
    /// 文档窗口（水印、页码、打印）的基类
    /// </summary>
    /// <typeparam name="T"></typeparam>
    class BasePreviewDialogModel<T> : BaseDialogModel<T>, INotifyPropertyChanged
    {
        /// <summary>
        /// This is looked up by name in SetPagination, and the navigation handlers dereference it,
        /// so SetPagination must run before any button or page-box event.
        /// </summary>
        private Component.Pagination pagination;
        /// <summary>
        /// This is the 1-based page open in the viewer. ShowPdfPreview compares it with the
        /// rendered index to decide whether to highlight the thumbnail border.
        /// </summary>
        private int currentPageNumber = 1;
        private int currentPreviewNumber = 1;
        /// <summary>
        /// Starts at 1 and is replaced by the real count each time GetPDFPageBitmap loads a
        /// document. Navigation clamps to it, and page ranges are validated against it.
        /// </summary>
        private int totalPage = 1;
        protected Size previewSize;
        /// <summary>
        /// Set by the deriving print dialog. ShowPdfPreview reads its PrintTicket and
        /// HoldViewOrientation only when isPrint is true.
        /// </summary>
        protected Service.PrintSetting printSetting;
        /// <summary>
        /// Used as the owner of the license notice and of the decrypting reader.
        /// </summary>
        private Window ownerWindow;

        /// <summary>
        /// 阅读器正打开的页序号
        /// </summary>
        public int CurrentPageNumber
        {
            get { return currentPageNumber; }
            set
            {
                currentPageNumber = value;
                // Assigning through the property raises the change notification, so the bound page
                // box follows the viewer's page.
                CurrentPreviewNumber = currentPageNumber;
            }
        }
        /// <summary>
        /// 预览对话框正在预览的页序号
        /// </summary>
        public int CurrentPreviewNumber
        {
            get { return currentPreviewNumber; }
            set
            {
                currentPreviewNumber = value;
                // The notification is raised even when the value has not changed. TotalPage raises
                // none, so the page box maximum is only set in SetPagination.
                OnPropertyChanged(new PropertyChangedEventArgs("CurrentPreviewNumber"));
            }
        }
        /// <summary>
        /// 总共多少页
        /// </summary>
        public int TotalPage
        {
            get { return totalPage; }
            set { totalPage = value; }
        }

        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Within this class only index 0 is read. When the list is empty, it falls back to
        /// AppData.FileModel.
        /// </summary>
        protected List<Entitys.FileModel> FileModels = new List<Entitys.FileModel>();

        public BasePreviewDialogModel(T window) : base(window)
        {
            this.previewSize = new Size();
            // The as cast yields null when T is not a Window, so ownerWindow may be null.
            this.ownerWindow = window as Window;
        }

        /// <summary>
        /// 预览页面切换按钮功能绑定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bottomTools_Click(object sender, RoutedEventArgs e)
        {
            // The sender's Name selects the move, so the Pagination buttons must keep the names
            // matched in PreviewNavigate.
            Button button = (Button)sender;
            PreviewNavigate(button.Name);
            // The page is rendered after the number changes, because ShowPdfPreview reads
            // CurrentPreviewNumber.
            ShowPreview();
        }

        /// <summary>
        /// 页面切换功能
        /// </summary>
        private void PreviewNavigate(string buttonName)
        {
            // Each branch keeps the number within 1..totalPage and sets the buttons. For example,
            // btnBefor on page 2 of 5 gives 1 and disables First and Previous, while btnNext from
            // 4 gives 5 and disables Next and End.
            switch (buttonName)
            {
                case "btnFirst":
                    CurrentPreviewNumber = 1;
                    canNotGoToBefor();
                    break;
                case "btnBefor":
                    CurrentPreviewNumber--;
                    if (CurrentPreviewNumber <= 1)
                    {
                        CurrentPreviewNumber = 1;
                        canNotGoToBefor();
                    }
                    else
                    {
                        pagination.btnNext.IsEnabled = true;
                        pagination.btnEnd.IsEnabled = true;
                    }
                    break;
                case "btnNext":
                    CurrentPreviewNumber++;
                    if (CurrentPreviewNumber >= totalPage)
                    {
                        CurrentPreviewNumber = totalPage;
                        canNotGoToEnd();
                    }
                    else
                    {
                        pagination.btnFirst.IsEnabled = true;
                        pagination.btnBefor.IsEnabled = true;
                    }
                    break;
                case "btnEnd":
                    CurrentPreviewNumber = totalPage;
                    canNotGoToEnd();
                    break;
            }
        }

        /// <summary>
        /// 跳页处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IntegerTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Value is a nullable int, so an empty box makes .Value throw
            // InvalidOperationException.
            CurrentPreviewNumber = (int)((Syncfusion.Windows.Shared.IntegerTextBox)sender).Value.Value;
            // A one-page document disables all four buttons. Otherwise the first and last pages
            // get canNotGoToBefor or canNotGoToEnd, and any page in between enables everything.
            if (totalPage == 1)
            {
                pagination.btnFirst.IsEnabled = false;
                pagination.btnBefor.IsEnabled = false;
                pagination.btnNext.IsEnabled = false;
                pagination.btnEnd.IsEnabled = false;
            }
            else if (CurrentPreviewNumber == 1)
            {
                canNotGoToBefor();
            }
            else if (CurrentPreviewNumber == totalPage)
            {
                canNotGoToEnd();
            }
            else
            {
                pagination.btnFirst.IsEnabled = true;
                pagination.btnBefor.IsEnabled = true;
                pagination.btnNext.IsEnabled = true;
                pagination.btnEnd.IsEnabled = true;
            }
            ShowPreview();
        }

        /// <summary>
        /// 预览
        /// </summary>
        private async void ShowPreview()
        {
            // Dispatches on the simple name of the dialog type, so only SetWaterMark and
            // SetPrinter dialogs render a preview and any other T shows nothing.
            switch (typeof(T).Name)
            {
                case "SetWaterMark":
                    Views.Model.SetWaterMarkModel dialogModel = (window as Views.SetWaterMark).DataContext as Views.Model.SetWaterMarkModel;
                    // When PositionType is 2, the watermark model resets its positions and redraws
                    // its thumbnail before the page image is refreshed.
                    if (dialogModel.WaterMarkSetting.PositionType == 2)
                    {
                        dialogModel.setPositionAll(false, false);
                        dialogModel.ShowWaterMarkThum(true);
                    }
                    await ShowDocumentPreview();
                    break;
                case "SetPrinter":
                    await ShowDocumentPreview(true);
                    break;
            }
        }

        /// <summary>
        /// 显示文档预览面板的文档图片
        /// </summary>
        /// <param name="isPrint"></param>
        /// <returns></returns>
        protected async Task ShowDocumentPreview(bool isPrint = false)
        {
            // With no files given, the document currently open in AppData is used. If there is
            // none, nothing is shown.
            if (FileModels.Count == 0)
            {
                if (Service.Data.AppData.FileModel == null) return;
                FileModels.Add(Service.Data.AppData.FileModel);
            }
            // The stream is opened once and kept on the model, so later page changes reuse it
            // instead of reopening or decrypting the file again.
            if (FileModels[0].Stream == null)
            {
                if (FileModels[0].Type == Service.Data.FileType.PRILAVEL)
                {
                    Entitys.PRILAVELFileModel prilavelFile = new Entitys.PRILAVELFileModel
                    {
                        DocumentInfo = FileModels[0].FileInfo,
                        Owner = ownerWindow
                    };
                    await prilavelFile.Read(false);
                    // A preview needs both a verified file and a license that allows Copy.
                    // Otherwise a notice is shown and the stream stays null, so the next call
                    // checks again.
                    if (prilavelFile.Verification != Service.Data.PRILAVELVerification.已验证 || !prilavelFile.UserLicense.Copy)
                    {
                        Tools.Helper.ShowNoticeOK(ownerWindow,
                                                  Application.Current.Resources["Text.Error"].ToString(),
                                                  Application.Current.Resources["Text.NeedLicense"].ToString(),
                                                  "ok");
                        return;
                    }
                    // RealType comes from the decrypted content, and it is what decides below
                    // whether a PDF preview is drawn.
                    FileModels[0].RealType = prilavelFile.RealType;
                    FileModels[0].Stream = prilavelFile.DocumentStream;
                }
                else
                {
                    // Plain files are opened read-only, and FileMode.Open throws if the file no
                    // longer exists.
                    FileModels[0].Stream = new FileStream(FileModels[0].FileInfo.FullName, FileMode.Open, FileAccess.Read);
                }
            }
            // Only PDF content is previewed. CurrentPreviewNumber is 1-based, so page 3 becomes
            // index 2.
            if (FileModels[0].RealType == Service.Data.FileType.PDF) await ShowPdfPreview(CurrentPreviewNumber - 1, isPrint);
        }
        /// <summary>
        /// 显示Pdf预览图
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <returns></returns>
        private async Task ShowPdfPreview(int pageIndex, bool isPrint)
        {
            // FindName depends on these element names existing in the window and returns null for
            // a missing one.
            Image documentThum = (window as Window).FindName("documentThum") as Image;
            // Task.Run hands the work straight back to the window's Dispatcher, so rendering,
            // conversion and assignment all run on the UI thread, and the await only completes
            // once that work is done.
            await Task.Run(() =>
            {
                (window as Window).Dispatcher.Invoke(() =>
                {
                    var bitmap = GetPDFPageBitmap(pageIndex);
                    if (bitmap != null)
                    {
                        BitmapSource image = Tools.Helper.ConvertBitmapToImageSource(bitmap);
                        if (isPrint)
                        {
                            if (printSetting.PrintTicket != null)
                            {
                                // && binds tighter than ||, so the image is rotated when a
                                // landscape image meets a portrait ticket or a portrait image
                                // meets a landscape ticket. For example, an 842 by 595 image on a
                                // portrait ticket is turned 270 degrees unless HoldViewOrientation
                                // is set.
                                if (image.Width > image.Height
                                    && printSetting.PrintTicket.PageOrientation == PageOrientation.Portrait
                                    || image.Width < image.Height
                                    && printSetting.PrintTicket.PageOrientation == PageOrientation.Landscape)
                                {
                                    if (!printSetting.HoldViewOrientation)
                                    {
                                        image = new TransformedBitmap(image, new RotateTransform(270));
                                    }
                                }

                                // OutputColor is nullable, so .Value throws when the ticket has no
                                // output color. Any setting other than Color shows the grayscale
                                // version.
                                if (printSetting.PrintTicket.OutputColor.Value == OutputColor.Color)
                                {
                                    documentThum.Source = image;
                                }
                                else
                                {
                                    documentThum.Source = Tools.Helper.ConvertToGrayBitmapSource(image);
                                }
                                // This hook does nothing here and is meant to be overridden by
                                // derived dialogs. It is called only for print previews that have
                                // a ticket.
                                this.AddPageCodePreview();
                            }
                        }
                        else
                        {
                            documentThum.Source = image;
                        }
                    }
                });
            });
            // After rendering, the frame is highlighted when the preview shows the page open in
            // the viewer. For example, CurrentPageNumber 3 matches pageIndex 2.
            Border pageThumBorder = (window as Window).FindName("pageThumBorder") as Border;
            if (pageIndex == CurrentPageNumber - 1)
            {
                pageThumBorder.BorderThickness = new Thickness(3);
                pageThumBorder.BorderBrush = (SolidColorBrush)Application.Current.Resources["chinaColorZheHuang"];
            }
            else
            {
                pageThumBorder.BorderThickness = new Thickness(1);
                pageThumBorder.BorderBrush = (SolidColorBrush)Application.Current.Resources["disableFGColor"];
            }
        }
        /// <summary>
        /// 提取Pdf页
        /// </summary>
        /// <param name="pageIndex"></param>
        private System.Drawing.Bitmap GetPDFPageBitmap(int pageIndex)
        {
            System.Drawing.Bitmap bitmap = null;
            // Negative indexes are clamped to 0, but indexes past the last page are passed on
            // unchanged.
            pageIndex = pageIndex >= 0 ? pageIndex : 0;
            Entitys.FileModel fileModel = FileModels[0];
            // TryOpenPDF takes the model by ref and may fill LoadedDocument. The result is stored
            // back into FileModels, so the loaded document is reused for later pages.
            TryOpenPDF(ref fileModel);
            if (fileModel.LoadedDocument != null)
            {
                FileModels[0] = fileModel;
                PdfLoadedDocument loadedDocument = (PdfLoadedDocument)fileModel.LoadedDocument;
                // totalPage is refreshed on every render, and this is where the real page count
                // first becomes known.
                totalPage = loadedDocument.Pages.Count;
                bitmap = loadedDocument.ExportAsImage(pageIndex);
            }
            // Syncs the shown number with the index actually rendered. For example, a request for
            // index -1 shows page 1.
            CurrentPreviewNumber = pageIndex + 1;
            return bitmap;
        }

        /// <summary>
        /// 获取页面缩略图的比率
        /// </summary>
        /// <param name="paperWidth"></param>
        /// <param name="paperHeight"></param>
        /// <returns></returns>
        protected Size GetPreviewSize(double paperWidth, double paperHeight)
        {
            // Fits the paper's aspect ratio into a fixed box: landscape paper is scaled to 303
            // wide and portrait paper to 330 high, with equal sides taking the portrait branch.
            // For example, a 595 by 842 sheet gives 330/842*595, about 233 by 330.
            int landscapeWidth = 303;
            int portraitHeight = 330;
            Size size = new Size();
            if (paperWidth > paperHeight)        //横向纸张
            {
                size.Width = landscapeWidth;
                size.Height = landscapeWidth / paperWidth * paperHeight;
            }
            else                                 //竖向纸张
            {
                size.Width = portraitHeight / paperHeight * paperWidth;
                size.Height = portraitHeight;
            }

            return size;
        }

        /// <summary>
        /// 设置页控件的参数
        /// </summary>
        protected void SetPagination()
        {
            pagination = (window as Window).FindName("pagination") as Component.Pagination;
            // Uses totalPage as it is at the time of the call, so a call made before any page was
            // rendered caps the box at 1.
            pagination.pageTotal.Text = string.Format("/ {0}", totalPage);
            pagination.pageNumber.MaxValue = totalPage;
            // Each handler is removed before it is added, so calling SetPagination again does not
            // attach a second handler that would move two pages per click.
            pagination.btnFirst.Click -= new RoutedEventHandler(bottomTools_Click);
            pagination.btnFirst.Click += new RoutedEventHandler(bottomTools_Click);
            pagination.btnBefor.Click -= new RoutedEventHandler(bottomTools_Click);
            pagination.btnBefor.Click += new RoutedEventHandler(bottomTools_Click);
            pagination.btnNext.Click -= new RoutedEventHandler(bottomTools_Click);
            pagination.btnNext.Click += new RoutedEventHandler(bottomTools_Click);
            pagination.btnEnd.Click -= new RoutedEventHandler(bottomTools_Click);
            pagination.btnEnd.Click += new RoutedEventHandler(bottomTools_Click);
            pagination.pageNumber.LostKeyboardFocus -= new KeyboardFocusChangedEventHandler(IntegerTextBox_LostKeyboardFocus);
            pagination.pageNumber.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(IntegerTextBox_LostKeyboardFocus);
            // The binding names no source, so it resolves CurrentPreviewNumber against the page
            // box's DataContext.
            pagination.pageNumber.SetBinding(Syncfusion.Windows.Shared.IntegerTextBox.ValueProperty, new Binding("CurrentPreviewNumber") { Mode = BindingMode.TwoWay });
            // Sets the starting button state. With one page, canNotGoToBefor runs first and the
            // block below then disables Next and End too, leaving all four buttons off.
            if (pagination.pageNumber.Value <= 1) { canNotGoToBefor(); }
            else if (pagination.pageNumber.Value == totalPage) { canNotGoToEnd(); }
            if (totalPage == 1)
            {
                pagination.btnNext.IsEnabled = false;
                pagination.btnEnd.IsEnabled = false;
            }
        }

        /// <summary>
        /// Sets all four buttons, turning the forward pair on as well as the backward pair off.
        /// </summary>
        private void canNotGoToBefor()
        {
            pagination.btnFirst.IsEnabled = false;
            pagination.btnBefor.IsEnabled = false;
            pagination.btnNext.IsEnabled = true;
            pagination.btnEnd.IsEnabled = true;
        }
        private void canNotGoToEnd()
        {
            pagination.btnFirst.IsEnabled = true;
            pagination.btnBefor.IsEnabled = true;
            pagination.btnNext.IsEnabled = false;
            pagination.btnEnd.IsEnabled = false;
        }

        /// <summary>
        /// 初始化字体列表和字号列表
        /// </summary>
        protected async Task bindSystemFontAndSize()
        {
            // Families with a zh-cn name are listed by that name first, then all others by their
            // en-us name. Families with neither name are left out.
            List<string> fonts = new List<string>();
            List<string> fontscn = new List<string>();
            List<string> fontsen = new List<string>();
            // System fonts are enumerated on a worker thread, and the ComboBoxes are filled after
            // the await.
            await Task.Run(() =>
            {
                foreach (var font in Fonts.SystemFontFamilies)
                {
                    var dictionary = font.FamilyNames;
                    if (dictionary.ContainsKey(XmlLanguage.GetLanguage("zh-cn")))
                    {
                        if (dictionary.TryGetValue(XmlLanguage.GetLanguage("zh-cn"), out string fontname)) fontscn.Add(fontname);
                    }
                    else
                    {
                        if (dictionary.TryGetValue(XmlLanguage.GetLanguage("en-us"), out string fontname)) fontsen.Add(fontname);
                    }
                }
                fonts.AddRange(fontscn);
                fonts.AddRange(fontsen);
            });
            ComboBox comboBox = (window as Window).FindName("textFont") as ComboBox;
            comboBox.ItemsSource = fonts;
            comboBox.SelectedIndex = 0;

            List<string> fontSizes = new List<string>() { "5", "5.5", "6.5", "7.5", "8", "9", "10", "10.5", "11", "12", "14", "16", "18", "20", "22", "26", "28", "36", "48", "56", "72" };
            ComboBox textSize = (window as Window).FindName("textSize") as ComboBox;
            textSize.ItemsSource = fontSizes;
            textSize.SelectedItem = "36";
        }


        /// <summary>
        /// 转换页码区域为实际页码数组
        /// </summary>
        /// <param name="pageRang"></param>
        /// <returns></returns>
        protected bool GetPageRang(string pageRang, out int[] pageNumbers)
        {
            List<int> pages = new List<int>();
            bool isPageRangError = false;
            // Both the ASCII comma and the full-width comma separate parts. For example, "1-3，5,
            // 9" on a 6-page document gives 1,2,3,5 without raising the error flag, and 9 is
            // dropped as out of range.
            foreach (string page in pageRang.Split(new char[] { ',', '，' }))
            {
                if (page.IsNullOrWhiteSpace()) continue;
                // A part with more than one '-' is skipped without setting the error flag.
                if (page.Contains("-"))
                {
                    string[] rang = page.Split(new char[] { '-' });
                    if (rang.Length == 2)
                    {
                        bool startParsed = Int32.TryParse(rang[0], out int startPage);
                        bool endParsed = Int32.TryParse(rang[1], out int endPage);

                        // Once set, the flag stays true. Only unparsable numbers set it, never
                        // out-of-range or reversed ranges.
                        isPageRangError = isPageRangError ? isPageRangError : !startParsed;
                        isPageRangError = isPageRangError ? isPageRangError : !endParsed;

                        // A range is added only as a whole. For example, 4-8 on a 6-page document
                        // adds nothing.
                        if (startParsed && endParsed && startPage > 0 && startPage <= endPage && endPage <= totalPage)
                        {
                            for (int k = startPage; k <= endPage; k++)
                            {
                                pages.Add(k);
                            }
                        }
                    }
                }
                else
                {
                    bool success = Int32.TryParse(page, out int pageNumber);
                    isPageRangError = isPageRangError ? isPageRangError : !success;

                    if (success && pageNumber > 0 && pageNumber <= totalPage)
                    {
                        pages.Add(pageNumber);
                    }
                }
            }
            if (pages.Count > 0)
            {
                pages.Sort();
                // Sorting before Distinct leaves the result ascending with duplicates removed. For
                // example, "3,1-3" gives 1,2,3.
                pageNumbers = pages.ToArray().Distinct().ToArray();
            }
            else
            {
                pageNumbers = new int[0];
            }
            // The return value is the error flag, not a success flag: true means some part could
            // not be parsed, even when pageNumbers still holds valid pages.
            return isPageRangError;
        }

        /// <summary>
        /// 打印页码标记
        /// </summary>
        protected virtual void AddPageCodePreview() { }
    }
}
