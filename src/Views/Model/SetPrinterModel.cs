using AViewer.Entitys;
using AViewer.Entitys.Base;
using AViewer.Extensions;
using AViewer.Service;
using AViewer.Service.Data;
using AViewer.Tools;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Printing;
using System.Globalization;
using System.Linq;
using System.Printing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AViewer.Views.Model
{
    /// <summary>
    /// 打印设置对话框
    /// </summary>
    internal class SetPrinterModel : BasePreviewDialogModel<SetPrinter>
    {
        private Window ownerWindow;
        /// <summary>
        /// 页码模板，{0} 页码，{1} 最后一页的页码
        /// </summary>
        private static readonly string[] pageCodeTemplates = { "{0}", "- {0} -", "{0} / {1}" };
        /// <summary>
        /// 本机有打印机时为 true，否则已提示用户
        /// </summary>
        public bool BindedPrinter { get; private set; }

        public SetPrinterModel(SetPrinter setPrinter, int currentPageNumber, FileModel fileModel = null) : base(setPrinter)
        {
            CurrentPageNumber = currentPageNumber;
            if (fileModel != null) FileModels.Add(fileModel);
            ownerWindow = setPrinter.Owner;
            printSetting = new PrintSetting();
            // Both local queues and connected network queues are listed.
            List<PrintQueue> queues = new LocalPrintServer().GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections }).ToList();
            BindedPrinter = queues.Count > 0;
            if (!BindedPrinter)
            {
                Helper.ShowNoticeOK(ownerWindow, Application.Current.Resources["Text.Notice"].ToString(), Application.Current.Resources["Text.NoPrinter"].ToString(), "ok");
                // Without a printer, the controls are left uninitialised and no preview is made.
                return;
            }
            InitializeComponent(queues);
            // InitializeComponent runs without waiting until it reaches the font loading. By then
            // a printer, its ticket and paper are set, which RefreshPreview needs. The text size
            // is set only later, so the first preview has no page code.
            ShowPreview();
        }
        private async void ShowPreview()
        {
            await RefreshPreview();
            SetPagination();
        }
        private async void InitializeComponent(List<PrintQueue> queues)
        {
            window.portraitType.IsChecked = true;
            window.rbAll.IsChecked = true;
            window.rbForAll.IsChecked = true;
            window.r22.IsChecked = true;
            window.txbCount.Value = 1;
            window.pageStartCode.Value = 1;
            window.fromPage.Value = 1;
            window.pageCodeTemplate.ItemsSource = pageCodeTemplates;
            window.pageCodeTemplate.SelectedIndex = 0;
            window.PageCodeSetting.SetBinding(UIElement.IsEnabledProperty, new Binding("IsChecked") { Source = window.AddPageCode });
            window.txbPageRang.SetBinding(UIElement.IsEnabledProperty, new Binding("IsChecked") { Source = window.rbSome });
            window.fromPage.SetBinding(UIElement.IsEnabledProperty, new Binding("IsChecked") { Source = window.rbFrome });

            window.paperList.DisplayMemberPath = "PageMediaSizeName";
            window.paperList.SelectionChanged += PaperList_SelectionChanged;
            window.PrinterList.DisplayMemberPath = "FullName";
            window.PrinterList.SelectionChanged += PrinterList_SelectionChanged;
            window.PrinterList.ItemsSource = queues;
            window.btnDefault.Click += Button_Click;
            window.btnPrinterProperty.Click += Button_Click;
            window.btnReloadPageSize.Click += Button_Click;
            window.btnBatch.Click += Button_Click;
            window.btnOK.Click += Button_Click;

            // 影响页面图片的设置重绘预览，其余只重绘页码
            RoutedEventHandler pageChanged = (s, e) => _ = RefreshPreview();
            window.portraitType.Checked += pageChanged;
            window.landscapeType.Checked += pageChanged;
            window.cbHoldViewOrientation.Checked += pageChanged;
            window.cbHoldViewOrientation.Unchecked += pageChanged;
            window.cbGray.Checked += pageChanged;
            window.cbGray.Unchecked += pageChanged;

            RoutedEventHandler codeChanged = (s, e) => { ReadSetting(); AddPageCodePreview(); };
            window.rbAll.Checked += codeChanged;
            window.rbCurrent.Checked += codeChanged;
            window.rbSome.Checked += codeChanged;
            window.txbPageRang.TextChanged += (s, e) => codeChanged(s, e);
            window.AddPageCode.Checked += codeChanged;
            window.AddPageCode.Unchecked += codeChanged;
            window.rbForAll.Checked += codeChanged;
            window.rbFrome.Checked += codeChanged;
            window.pageStartCode.LostKeyboardFocus += (s, e) => codeChanged(s, e);
            window.fromPage.LostKeyboardFocus += (s, e) => codeChanged(s, e);
            window.pageCodeTemplate.SelectionChanged += (s, e) => codeChanged(s, e);
            window.textFont.SelectionChanged += (s, e) => codeChanged(s, e);
            window.textSize.SelectionChanged += (s, e) => codeChanged(s, e);
            foreach (ToggleButton button in window.gdPageCodes.Children.OfType<ToggleButton>())
            {
                button.Click += Position_Click;
            }

            SelectDefaultPrinter();
            await bindSystemFontAndSize();
            window.textSize.SelectedItem = "10.5";
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            switch (((Button)sender).Name)
            {
                case "btnDefault":
                    SelectDefaultPrinter();
                    break;
                case "btnPrinterProperty":
                    // The name is quoted so a printer name with spaces stays one argument.
                    Process.Start("rundll32.exe", $"printui.dll,PrintUIEntry /p /n \"{printSetting.PrinterName}\"");
                    break;
                case "btnReloadPageSize":
                    // 自定义纸张尺寸（毫米），PageMediaSize 的单位为 1/96 英寸
                    printSetting.PrintTicket.PageMediaSize = new PageMediaSize(window.paperWidth.Value.GetValueOrDefault() * 96 / 25.4, window.paperHeight.Value.GetValueOrDefault() * 96 / 25.4);
                    _ = RefreshPreview();
                    break;
                case "btnBatch":
                    BatchOperate batchOperate = new BatchOperate();
                    BatchOperateModel model = new BatchOperateModel(batchOperate, true, FileModels);
                    model.CallerType = this.GetType();
                    batchOperate.DataContext = model;
                    batchOperate.Owner = this.ownerWindow;
                    window.Hide();
                    if (batchOperate.ShowDialog() == true)
                    {
                        FileModels = model.FileModels;
                        // Choosing no files falls back to the open file.
                        if (FileModels.Count == 0 && AppData.FileModel != null)
                        {
                            FileModels.Add(AppData.FileModel);
                        }
                        // A new file list starts the preview at page 1.
                        CurrentPageNumber = 1;
                        ShowPreview();
                    }
                    window.ShowDialog();
                    break;
                case "btnOK":
                    // An invalid or empty page range, or no file, prints nothing and keeps the
                    // dialog open.
                    if (ReadSetting() || FileModels.Count == 0) return;
                    PrintPageCode code = printSetting.PrintPageCode;
                    if (code.AddCode)
                    {
                        // The size is parsed invariantly to match items such as "10.5".
                        code.Font = new System.Drawing.Font(window.textFont.SelectedValue.ToString(), float.Parse(window.textSize.SelectedValue.ToString(), CultureInfo.InvariantCulture));
                    }
                    // This is used when only the current page is printed.
                    printSetting.CurrentPageNumber = CurrentPageNumber;
                    window.Hide();
                    new PrintService(ownerWindow, printSetting).PrintFile(FileModels);
                    window.Close();
                    break;
            }
        }
        private void SelectDefaultPrinter()
        {
            string name = LocalPrintServer.GetDefaultPrintQueue().FullName;
            // If the default queue is not in the list, the first one is used. The list is never
            // empty here because the constructor stops when there are no queues.
            window.PrinterList.SelectedItem = window.PrinterList.Items.Cast<PrintQueue>().FirstOrDefault(q => q.FullName == name) ?? window.PrinterList.Items[0];
        }
        /// <summary>
        /// 换打印机时取其打印票据和纸张列表，纸张的选择会重绘预览
        /// </summary>
        private void PrinterList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PrintQueue queue = (PrintQueue)window.PrinterList.SelectedItem;
            printSetting.PrintQueue = queue;
            // The ticket is cloned so that changes made here do not alter the queue's own ticket.
            printSetting.PrintTicket = (queue.UserPrintTicket ?? queue.DefaultPrintTicket).Clone();
            PageMediaSizeName? name = printSetting.PrintTicket.PageMediaSize?.PageMediaSizeName;
            var sizes = queue.GetPrintCapabilities(printSetting.PrintTicket).PageMediaSizeCapability;
            window.paperList.ItemsSource = sizes;
            // The ticket's paper is kept if this printer offers it, otherwise the first size is
            // used. If there are none, the selection is null.
            window.paperList.SelectedItem = sizes.FirstOrDefault(p => p.PageMediaSizeName == name) ?? sizes.FirstOrDefault();
        }
        private void PaperList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selection is null while the list is being replaced.
            if (!(window.paperList.SelectedItem is PageMediaSize size)) return;
            printSetting.PrintTicket.PageMediaSize = size;
            // 793.7 / 96 * 25.4 rounds to 210 mm.
            window.paperWidth.Value = (long)Math.Round(size.Width.GetValueOrDefault() * 25.4 / 96);
            window.paperHeight.Value = (long)Math.Round(size.Height.GetValueOrDefault() * 25.4 / 96);
            // 打开对话框时由构造函数显示预览
            if (window.IsLoaded) _ = RefreshPreview();
        }
        /// <summary>
        /// 页码位置单选
        /// </summary>
        private void Position_Click(object sender, RoutedEventArgs e)
        {
            foreach (ToggleButton button in window.gdPageCodes.Children.OfType<ToggleButton>())
            {
                button.IsChecked = button == sender;
            }
            // Button names are one letter plus the position, for example "r22" gives 22.
            printSetting.PrintPageCode.Position = int.Parse(((ToggleButton)sender).Name.Substring(1));
            AddPageCodePreview();
        }
        /// <summary>
        /// 按纸张和方向设定预览大小并重绘预览
        /// </summary>
        private async Task RefreshPreview()
        {
            ReadSetting();
            PageMediaSize size = printSetting.PrintTicket.PageMediaSize;
            // Without a paper size, 794 × 1123 (A4 at 96 dpi) is used.
            double width = size?.Width ?? 794, height = size?.Height ?? 1123;
            bool landscape = printSetting.PrintTicket.PageOrientation == PageOrientation.Landscape;
            // Landscape swaps width and height.
            previewSize = GetPreviewSize(landscape ? height : width, landscape ? width : height);
            window.pageThumBorder.Width = previewSize.Width;
            window.pageThumBorder.Height = previewSize.Height;
            await ShowDocumentPreview(true);
        }
        /// <summary>
        /// 把对话框的设置写入打印设置
        /// </summary>
        /// <returns>选择了指定页而页码范围无效 true</returns>
        private bool ReadSetting()
        {
            PrintTicket ticket = printSetting.PrintTicket;
            ticket.PageOrientation = window.landscapeType.IsChecked == true ? PageOrientation.Landscape : PageOrientation.Portrait;
            ticket.OutputColor = window.cbGray.IsChecked == true ? OutputColor.Grayscale : OutputColor.Color;
            // The copy count is at least 1, even when the box is empty or zero.
            ticket.CopyCount = Math.Max(1, (int)window.txbCount.Value.GetValueOrDefault(1));
            printSetting.HoldViewOrientation = window.cbHoldViewOrientation.IsChecked == true;
            printSetting.PrintRange = window.rbAll.IsChecked == true ? PrintRange.AllPages : window.rbCurrent.IsChecked == true ? PrintRange.CurrentPage : PrintRange.SomePages;

            PrintPageCode code = printSetting.PrintPageCode;
            code.AddCode = window.AddPageCode.IsChecked == true;
            code.Template = (string)window.pageCodeTemplate.SelectedItem;
            code.StartNumber = (int)window.pageStartCode.Value.GetValueOrDefault(1);
            // "For all" numbers from the first page.
            code.FromPage = window.rbFrome.IsChecked == true ? (int)window.fromPage.Value.GetValueOrDefault(1) : 1;

            // Other ranges are always valid. PageRange keeps its old value.
            if (printSetting.PrintRange != PrintRange.SomePages) return false;
            bool error = GetPageRang(window.txbPageRang.Text, out int[] pages);
            window.txbPageRang.SetValue(Property.IsErrorProperty, error);
            printSetting.PageRange = pages;
            // An empty range is also invalid, though only a parse error marks the box.
            return error || pages.Length == 0;
        }
        /// <summary>
        /// 在预览页上画出打印时的页码
        /// </summary>
        protected override void AddPageCodePreview()
        {
            // The old overlay is cleared first so that an early return leaves no stale page code.
            window.waterMarkThum.Source = null;
            ImageSource page = window.documentThum.Source;
            if (!printSetting.PrintPageCode.AddCode || page == null || window.textSize.SelectedValue == null) return;
            // 预览页在本次打印页中的序号和打印页数
            int index = CurrentPreviewNumber - 1, total = TotalPage;
            if (printSetting.PrintRange == PrintRange.CurrentPage)
            {
                // Only the current page gets a code. Other preview pages get none.
                index = CurrentPreviewNumber == CurrentPageNumber ? 0 : -1;
                total = 1;
            }
            else if (printSetting.PrintRange == PrintRange.SomePages)
            {
                // This is -1 for a preview page that is not in the range, so it gets no code.
                index = Array.IndexOf(printSetting.PageRange, CurrentPreviewNumber);
                total = printSetting.PageRange.Length;
            }
            if (index < 0) return;

            // 预览图为 96dpi，按页面的磅值（同 PrintService，页边距 50）定位后放大
            double k = 96 / 72.0;
            var point = Helper.GetPrintPageCodePoint(printSetting.PrintPageCode.Position, new System.Drawing.Rectangle(0, 0, (int)(page.Width / k), (int)(page.Height / k)), 50);
            // This uses the same text as printing, so the preview matches the printout.
            var text = new FormattedText(Helper.GetPrintPageCode(index, total, printSetting), CultureInfo.GetCultureInfo("zh-cn"),
                FlowDirection.LeftToRight, new Typeface(window.textFont.SelectedValue.ToString()),
                double.Parse(window.textSize.SelectedValue.ToString(), CultureInfo.InvariantCulture), Brushes.Black, 1);
            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext context = drawingVisual.RenderOpen())
            {
                context.PushTransform(new ScaleTransform(k, k));
                context.DrawText(text, new Point(point.X, point.Y));
            }
            // The overlay has the preview's pixel size so that it lies exactly over the page
            // image.
            var img = new RenderTargetBitmap((int)page.Width, (int)page.Height, 96, 96, PixelFormats.Pbgra32);
            img.Render(drawingVisual);
            window.waterMarkThum.Source = img;
        }
    }
}
