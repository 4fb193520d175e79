/*
 * Prints a list of files through Syncfusion's PDF viewer and shows a modal progress dialog with
 * pause and cancel buttons. PrintFile prepares each file in turn with DoWork, which opens its
 * stream and checks PRILAVEL files first. For PDFs, it builds a PdfDocumentView from the selected
 * pages, which are rotated, stamped and numbered, and queues one print handler on the dialog
 * model. Only after every file is queued does PrintFile start the work and show the dialog. The
 * field printtingFileModel holds the file being prepared or printed and is shared by page
 * stamping, printer settings and the button handler, which finds the spooler job by that file's
 * name.
 */
using AViewer.Entitys;
using AViewer.Entitys.Base;
using AViewer.Extensions;
using AViewer.Service.Data;
using AViewer.Views;
using AViewer.Views.Model;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Parsing;
using Syncfusion.Windows.PdfViewer;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Printing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using static AViewer.Tools.Helper;
namespace AViewer.Service
{
    class PrintService : BaseModel
    {
        /// <summary>
        /// This object is shared with the caller. The buttons write PrintCancel and PrintPause into
        /// it, and page stamping advances CurrentPrintIndex on it while each document is built.
        /// </summary>
        private PrintSetting printSetting;

        /// <summary>
        /// A new model is created by each PrintFile call, and every PDF prepared afterwards adds
        /// its print handler to it, so it must exist before DoWork runs.
        /// </summary>
        private ProgressDialogModel progressDialogModel;
        private readonly Window ownerWindow;
        /// <summary>
        /// Holds the file being prepared or printed. DoWork sets it per file, and
        /// GetPdfDocumentView reads it to stamp pages and name the job. Each queued print handler
        /// resets it to its own file, so the cancel and pause lookups match the job being printed.
        /// </summary>
        private FileModel printtingFileModel;
        /// <summary>
        /// Full name of the print queue. It is captured in PrintFile and passed to every Print
        /// call.
        /// </summary>
        private string printerName;
        private static AutoResetEvent autoResetEvent = new AutoResetEvent(true);

        public PrintService(Window ownerWindow, PrintSetting setting) : base(ownerWindow)
        {
            this.ownerWindow = ownerWindow;
            printSetting = setting;
        }

        /// <summary>
        /// 按钮点击事件处理程序
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ControlClick(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            // Dispatches on the button's Name, so the dialog's buttons must keep the names
            // btnCancel and btnPause.
            switch (button.Name)
            {
                // The same button first cancels the job and then, once relabelled, closes the
                // dialog on the next click; once printing has ended it only closes the dialog.
                case "btnCancel":
                    // 继续
                    if (printSetting.PrintCancel || !progressDialogModel.IsBusy)
                    {
                        button.IsCancel = true;
                    }
                    else // 取消
                    {
                        // 查询PrintJob
                        foreach (PrintSystemJobInfo jobInfo in printSetting.PrintQueue.GetPrintJobInfoCollection())
                        {
                            // Spooler jobs are matched on the document name, which
                            // getPDFPrinterSettings sets to the file's name. Only the first match
                            // is cancelled; if none matches, no job is touched, but the flag below
                            // still stops the later files.
                            if (jobInfo.Name == printtingFileModel.FileInfo.Name)
                            {
                                jobInfo.Cancel();
                                jobInfo.Dispose();
                                break;
                            }
                        }

                        // Queued print handlers check this flag before printing and end quietly on
                        // an exception once it is set, so the remaining files are skipped without
                        // an error notice.
                        printSetting.PrintCancel = true;

                        button.SetValue(Property.TextProperty, Application.Current.Resources["Text.OK"]);
                        Button btnPause = ((StackPanel)button.Parent).FindName("btnPause") as Button;
                        // The pause button is disabled, since after a cancel there is no job left
                        // to pause or resume.
                        btnPause.IsEnabled = false;
                        progressDialogModel.ReportProgress(-1, Application.Current.Resources["Text.ReadyCancel"]);
                        progressDialogModel.CancelAsync();
                    }
                    break;
                case "btnPause":
                    // 暂停
                    if (button.Tag == null)
                    {
                        // On the first click, this finds the job by file name, pauses it and keeps
                        // its PrintSystemJobInfo in Tag so later clicks toggle that same job. If
                        // no job matches yet, nothing changes and the next click searches again.
                        foreach (PrintSystemJobInfo jobInfo in printSetting.PrintQueue.GetPrintJobInfoCollection())
                        {
                            if (jobInfo.Name == printtingFileModel.FileInfo.Name)
                            {
                                jobInfo.Pause();
                                printSetting.PrintPause = true;

                                button.Tag = jobInfo;
                                button.SetValue(Property.TextProperty, Application.Current.Resources["Text.Continue"]);
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Later clicks toggle on the stored job's IsPaused state and swap the
                        // label between the Pause and Continue texts.
                        PrintSystemJobInfo jobInfo = (PrintSystemJobInfo)button.Tag;
                        if (jobInfo.IsPaused)
                        {
                            jobInfo.Resume();
                            autoResetEvent.Set();
                            printSetting.PrintPause = false;
                            button.SetValue(Property.TextProperty, Application.Current.Resources["Text.Pause"]);
                        }
                        else
                        {
                            jobInfo.Pause();
                            printSetting.PrintPause = true;
                            button.SetValue(Property.TextProperty, Application.Current.Resources["Text.Continue"]);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// 开始打印
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void pdfViewer_BeginPrint(object sender, BeginPrintEventArgs args)
        {
            // Resets the bar to 0 with the printing text each time a viewer starts a job.
            progressDialogModel.ReportProgress(0, Application.Current.Resources["Text.Printing"]);
        }

        /// <summary>
        /// 打印
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void pdfViewer_PrintProgress(object sender, PrintProgressEventArgs args)
        {
            int pageCount = args.PageCount;
            // PageIndex is zero-based, so one is added. Printing index 2 of 5 pages shows 3 / 5
            // and reports 100 * 3 / 5 = 60 percent; integer division rounds down.
            int progress = args.PageIndex + 1;

            string text = $"{Application.Current.Resources["Text.PrintintPage"]} {progress} / {pageCount}";
            progressDialogModel.ReportProgress((100 * progress) / pageCount, text);
        }

        /// <summary>
        /// 完成打印
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void pdfViewer_EndPrint(object sender, EndPrintEventArgs args)
        {
            // Reports 100 percent when a viewer finishes. With several files, the next BeginPrint
            // drops the bar back to 0.
            progressDialogModel.ReportProgress(100, Application.Current.Resources["Text.Finish"]);
        }

        /// <summary>
        /// 打印文档
        /// </summary>
        /// <param name="fileModels"></param>
        internal async void PrintFile(List<FileModel> fileModels)
        {
            ProgressDialog progressDialog = new ProgressDialog
            {
                Owner = ownerWindow
            };

            // The icon follows the ticket orientation: printP.png for Portrait and printL.png for
            // any other orientation.
            progressDialogModel = new ProgressDialogModel(progressDialog)
            {
                Title = Application.Current.Resources["Text.PrintDocument"].ToString(),
                Ico = printSetting.PrintTicket.PageOrientation == PageOrientation.Portrait ? "printP.png" : "printL.png",
                ShowJobGroupProgress = false,
            };

            progressDialog.DataContext = progressDialogModel;
            // ControlClick serves both the cancel and the pause button of this dialog.
            progressDialogModel.AddButtonHandler(new RoutedEventHandler(ControlClick));

            // 打印机名称
            printerName = printSetting.PrintQueue.FullName;
            // The wait cursor covers only preparation. Each DoWork call is awaited before the next
            // one starts, because they all write printtingFileModel.
            ownerWindow.Cursor = System.Windows.Input.Cursors.Wait;
            foreach (var item in fileModels)
            {
                await DoWork(item);
            }
            ownerWindow.Cursor = System.Windows.Input.Cursors.Arrow;

            // Work is started only after every file has added its handler. The modal dialog is
            // then shown, and ShowDialog returns when it closes.
            progressDialogModel.RunWorkAsync();
            progressDialog.ShowDialog();
        }

        /// <summary>
        /// 准备并打印单个文档
        /// </summary>
        /// <param name="fileModel"></param>
        private async Task DoWork(FileModel fileModel)
        {
            // Missing files are skipped silently and add no print handler.
            if (!fileModel.Exists)
            {
                return;
            }

            printtingFileModel = fileModel;

            // A stream already open on the model is reused; otherwise one is opened here and kept
            // on the model.
            if (printtingFileModel.Stream == null)
            {
                // PRILAVEL files are read and checked first. Printing needs
                // PRILAVELVerification.已验证 and a license with Copy allowed; otherwise a notice is
                // shown and the file is skipped.
                if (printtingFileModel.Type == FileType.PRILAVEL)
                {
                    PRILAVELFileModel prilavelFile = new PRILAVELFileModel()
                    {
                        DocumentInfo = printtingFileModel.FileInfo,
                        Owner = ownerWindow
                    };

                    await prilavelFile.Read(false);
                    if (prilavelFile.Verification != PRILAVELVerification.已验证 || !prilavelFile.UserLicense.Copy)
                    {
                        Tools.Helper.ShowNoticeOK(ownerWindow, Application.Current.Resources["Text.Error"].ToString(), Application.Current.Resources["Text.NeedLicense"].ToString(), "ok");
                        return;
                    }

                    // The PRILAVEL file's inner type and stream replace the model's own, so the
                    // PDF check below sees the inner type.
                    printtingFileModel.RealType = prilavelFile.RealType;
                    printtingFileModel.Stream = prilavelFile.DocumentStream;
                }
                else
                {
                    // Other files are opened read-only from their full path.
                    printtingFileModel.Stream = new FileStream(printtingFileModel.FileInfo.FullName, FileMode.Open, FileAccess.Read);
                }
            }

            // Only files whose RealType is PDF are printed. Other types get a stream but no print
            // handler.
            if (fileModel.RealType == FileType.PDF)
            {
                PrintPDF();
            }
        }

        /// <summary>
        /// 使用Pdf库打印PDF文档
        /// </summary>
        private void PrintPDF()
        {
            // The view is built now, while printtingFileModel still points at this file. fileModel
            // is captured so that the handler below, which runs later, prints and disposes the
            // right file.
            PdfDocumentView pdfView = GetPdfDocumentView();
            FileModel fileModel = printtingFileModel;
            if (pdfView == null)
            {
                // No document could be opened, so this file adds no handler.
                return;
            }

            PageSettings ps = GetPageSettings();

            // Progress events are wired per view, so each document reports its own page counts to
            // the shared dialog.
            pdfView.BeginPrint += new EventHandler<BeginPrintEventArgs>(pdfViewer_BeginPrint);
            pdfView.PrintProgress += new EventHandler<PrintProgressEventArgs>(pdfViewer_PrintProgress);
            pdfView.EndPrint += new EventHandler<EndPrintEventArgs>(pdfViewer_EndPrint);

            // 开始打印
            progressDialogModel.AddDoWorkHandler(new DoWorkEventHandler((object s, DoWorkEventArgs e) =>
            {
                // Each queued handler checks cancellation first, so once cancel is pressed the
                // files not yet printed are skipped.
                if (e.Cancel || printSetting.PrintCancel)
                {
                    return;
                }

                try
                {
                    // Resets the shared field so that cancel and pause look for this file's job.
                    printtingFileModel = fileModel;
                    pdfView.Print(printerName, ps);
                    // 检查：如果当前文档已经不是最后一次打开的PDF文档时释放该PDF文档的资源
                    // 避免重复释放AppData.FileModel文档的资源。
                    if (AppData.FileModel != null && !fileModel.Equals(AppData.FileModel))
                    {
                        // Disposal happens only when AppData.FileModel is set and is a different
                        // file. When AppData.FileModel is null, nothing is disposed here.
                        fileModel.Dispose();
                    }
                }
                catch
                {
                    // A failure after cancel ends quietly. Any other failure shows the error
                    // notice and closes the dialog.
                    if (printSetting.PrintCancel)
                    {
                        return;
                    }

                    ShowError();
                    progressDialogModel.Close();
                }
            }));
        }

        /// <summary>
        /// 获取PdfDocumentView
        /// </summary>
        /// <returns></returns>
        private PdfDocumentView GetPdfDocumentView()
        {
            // 打印页面加码
            PdfLoadedPage getPrintPage(PdfLoadedPage page, int total)
            {
                // 旋转打印页面
                if (((page.Size.Width > page.Size.Height && printSetting.PrintTicket.PageOrientation == PageOrientation.Portrait) ||
                    (page.Size.Width < page.Size.Height && printSetting.PrintTicket.PageOrientation == PageOrientation.Landscape)) && !printSetting.HoldViewOrientation)
                {
                    // Rotation is applied when the page's shape disagrees with the ticket, for
                    // example an 842 x 595 page under a Portrait ticket. HoldViewOrientation keeps
                    // the page as it is.
                    page.Rotation = PdfPageRotateAngle.RotateAngle270;
                }

                // 开始页面
                PdfGraphics graphics = page.Graphics;
                // Corner stamps sit 100 points in from each edge.
                float margins = 100;

                PointF point = new PointF(margins, margins);
                // PRILAVEL documents get the user's QR bitmap in all four corners, each 50 x 50
                // points at 20% opacity. On a 595 x 842 page, the far corners start at X = 595 -
                // 100 - 50 = 445 and Y = 842 - 100 - 50 = 692.
                if (printtingFileModel.Type == FileType.PRILAVEL)
                {
                    SizeF imageSize = new SizeF(50, 50);
                    graphics.SetTransparency(0.2f);
                    point.X = margins;
                    point.Y = margins;
                    PdfBitmap pdfBitmap;
                    using (MemoryStream imageMemoryStream = new MemoryStream())
                    {
                        // The bitmap is saved as PNG into memory so that PdfBitmap can load it
                        // from a stream.
                        AppData.AppUser.UserQRCodeBitmap.Save(imageMemoryStream, System.Drawing.Imaging.ImageFormat.Png);
                        pdfBitmap = new PdfBitmap(imageMemoryStream);
                    }

                    graphics.DrawImage(pdfBitmap, point, imageSize);

                    point.X = page.Size.Width - margins - imageSize.Width;
                    point.Y = margins;
                    graphics.DrawImage(pdfBitmap, point, imageSize);

                    point.X = margins;
                    point.Y = page.Size.Height - margins - imageSize.Height;
                    graphics.DrawImage(pdfBitmap, point, imageSize);

                    point.X = page.Size.Width - margins - imageSize.Width;
                    point.Y = page.Size.Height - margins - imageSize.Height;
                    graphics.DrawImage(pdfBitmap, point, imageSize);

                    // Opacity is restored so the page number drawn next is fully opaque.
                    graphics.SetTransparency(1.0f);
                }

                if (printSetting.PrintPageCode.AddCode)
                {
                    // 打印页码
                    PdfFont font = GetPdfFont(printSetting.PrintPageCode.Font.Name, printSetting.PrintPageCode.Font.Size, out _);
                    // Page numbers use a 50-point margin. The text comes from CurrentPrintIndex,
                    // the zero-based position in the output that the caller advances after each
                    // page, and from the total for the chosen range.
                    margins = 50;
                    Rectangle pagebounds = new Rectangle(0, 0, (int)page.Size.Width, (int)page.Size.Height);
                    string code = Tools.Helper.GetPrintPageCode(printSetting.CurrentPrintIndex, total, printSetting);
                    point = Tools.Helper.GetPrintPageCodePoint(printSetting.PrintPageCode.Position, pagebounds, margins);

                    graphics.DrawString(code, font, PdfBrushes.Black, point);
                }

                return page;
            }

            // The document name is the file's name, which ControlClick uses to find the spooler
            // job. A missing copy count becomes 0 through GetValueOrDefault.
            PdfViewerPrinterSettings getPDFPrinterSettings()
            {
                return new PdfViewerPrinterSettings
                {
                    ShowPrintStatusDialog = false,
                    PageOrientation = printSetting.PrintTicket.PageOrientation == PageOrientation.Portrait ? PdfViewerPrintOrientation.Portrait : PdfViewerPrintOrientation.Landscape,
                    DocumentName = printtingFileModel.FileInfo.Name,
                    Copies = printSetting.PrintTicket.CopyCount.GetValueOrDefault()
                };
            }

            // 判断，在某些时候该文件已经被resources占用，无法进行再次操作
            if (printtingFileModel.LoadedDocument == null)
            {
                // TryOpenPDF may fill LoadedDocument. If it stays null, null is returned and
                // PrintPDF adds no handler for this file.
                TryOpenPDF(ref printtingFileModel);
                if (printtingFileModel.LoadedDocument == null)
                {
                    return null;
                }
            }

            // Pages are stamped on the result of Clone, not on the loaded document the file model
            // holds.
            PdfLoadedDocument printDocument = (PdfLoadedDocument)((PdfLoadedDocument)printtingFileModel.LoadedDocument).Clone();
            PdfDocument document = new PdfDocument();
            // CurrentPrintIndex counts output pages from 0 so that getPrintPage can number them.
            printSetting.CurrentPrintIndex = 0;
            switch (printSetting.PrintRange)
            {
                case PrintRange.AllPages:
                    // AllPages takes every page and numbers it against the full page count.
                    foreach (PdfLoadedPage printPage in printDocument.Pages)
                    {
                        document.ImportPage(printDocument, getPrintPage(printPage, printDocument.Pages.Count));
                        printSetting.CurrentPrintIndex++;
                    }
                    break;
                case PrintRange.CurrentPage:
                    // The page current when the dialog opened, counted as 1 of 1.
                    document.ImportPage(printDocument, getPrintPage((PdfLoadedPage)printDocument.Pages[printSetting.CurrentPageNumber - 1], 1));
                    break;
                default:
                    // PageRange holds 1-based page numbers in print order. {3, 5} imports Pages[2]
                    // and then Pages[4], each numbered out of 2.
                    for (int j = 0; j < printSetting.PageRange.Length; j++)
                    {
                        document.ImportPage(printDocument, getPrintPage((PdfLoadedPage)printDocument.Pages[(printSetting.PageRange[j] - 1)], printSetting.PageRange.Length));
                        printSetting.CurrentPrintIndex++;
                    }
                    break;
            }

            // 获取并转换
            MemoryStream memory = new MemoryStream();
            // The stamped pages are saved to memory and both documents are closed. The memory
            // stream stays open because the view loads from it.
            document.Save(memory);
            document.Close();
            printDocument.Close();

            PdfDocumentView pdfView = new PdfDocumentView();
            pdfView.Load(memory);
            pdfView.PrinterSettings = getPDFPrinterSettings();
            // Pages print at actual size unless the first page is wider than tall under a Portrait
            // ticket; only the first page decides.
            pdfView.PrinterSettings.PageSize = PdfViewerPrintSize.ActualSize;

            if (pdfView.LoadedDocument.Pages[0].Size.Width > pdfView.LoadedDocument.Pages[0].Size.Height)
            {
                if (printSetting.PrintTicket.PageOrientation == PageOrientation.Portrait)
                {
                    pdfView.PrinterSettings.PageSize = PdfViewerPrintSize.FittoPage;
                    if (printSetting.HoldViewOrientation)
                    {
                        PageMediaSize mediaSize = printSetting.PrintTicket.PageMediaSize;
                        // With HoldViewOrientation, the landscape page is scaled by the paper's
                        // width-to-height ratio. For Letter at 816 x 1056 device-independent
                        // units, that is 816 / 1056 * 100 ≈ 77 percent.
                        pdfView.PrinterSettings.ScalePercentage = (float)((mediaSize.Width / mediaSize.Height) * 100);
                    }
                }
            }

            return pdfView;
        }

        /// <summary>
        /// 获取PDF字体
        /// </summary>
        /// <param name="name"></param>
        /// <param name="size"></param>
        /// <param name="haseError"></param>
        /// <returns></returns>
        private PdfFont GetPdfFont(string name, float size, out bool haseError)
        {
            System.Drawing.FontFamily fontFamily;
            try
            {
                fontFamily = new System.Drawing.FontFamily(name);
                haseError = false;
            }
            catch
            {
                // An unknown font name falls back to the generic serif family after a notice with
                // fixed text. haseError reports the fallback, and the returned font is always
                // regular style.
                fontFamily = System.Drawing.FontFamily.GenericSerif;
                haseError = true;
                ShowNoticeOK(ownerWindow, "字体错误", "无法找到指定的字体。", "ok");
            }
            return new PdfTrueTypeFont(new System.Drawing.Font(fontFamily, size), true);
        }

        /// <summary>
        /// 获取PrintDocument.PageSettings
        /// </summary>
        /// <returns></returns>
        private PageSettings GetPageSettings()
        {
            // Landscape follows the ticket orientation.
            PageSettings pageSettings = new PageSettings
            {
                Landscape = printSetting.PrintTicket.PageOrientation == PageOrientation.Landscape
            };

            // Margins are zeroed only for borderless printing; otherwise the PageSettings defaults
            // stay.
            if (printSetting.PrintTicket.PageBorderless == PageBorderless.Borderless)
            {
                pageSettings.Margins = new Margins(0, 0, 0, 0);
            }

            // The paper name and size come from the ticket's media size. A missing name uses the
            // enum's default value, missing sizes become 0, and fractions are truncated.
            pageSettings.PaperSize = new PaperSize(
                printSetting.PrintTicket.PageMediaSize.PageMediaSizeName.GetValueOrDefault().ToString(),
                (int)printSetting.PrintTicket.PageMediaSize.Width.GetValueOrDefault(),
                (int)printSetting.PrintTicket.PageMediaSize.Height.GetValueOrDefault()
                );

            // Color is on only for OutputColor.Color; every other output mode prints without
            // color.
            pageSettings.Color = printSetting.PrintTicket.OutputColor == OutputColor.Color;
            pageSettings.PrinterSettings = GetPrinterSettings();

            return pageSettings;
        }

        /// <summary>
        /// 获取PrintDocument.PrinterSettings
        /// </summary>
        /// <returns></returns>
        private PrinterSettings GetPrinterSettings()
        {
            // Collation and copies mirror the ticket. A missing copy count becomes 0.
            PrinterSettings printerSettings = new PrinterSettings
            {
                PrinterName = printSetting.PrinterName,
                Collate = printSetting.PrintTicket.Collation == Collation.Collated,
                Copies = (short)printSetting.PrintTicket.CopyCount.GetValueOrDefault()
            };

            // Duplex is only set on printers that report CanDuplex. OneSided maps to Simplex, and
            // every other Duplexing value maps to the printer's Default.
            if (printerSettings.CanDuplex)
            {
                printerSettings.Duplex = printSetting.PrintTicket.Duplexing == Duplexing.OneSided ? Duplex.Simplex : Duplex.Default;
            }

            printerSettings.PrintRange = printSetting.PrintRange;
            // The chosen pages are already copied into the new document, so the printer range is
            // all of its pages.
            if (printerSettings.PrintRange == PrintRange.SomePages)
            {
                printerSettings.FromPage = 1;
                // For example, PageRange {2, 4, 7} gives FromPage 1 and ToPage 3.
                printerSettings.ToPage = printSetting.PageRange.Length;
            }

            return printerSettings;
        }

        /// <summary>
        /// 显示错误信息
        /// </summary>
        private void ShowError()
        {
            // Invoke marshals the notice onto the dispatcher thread, so the print handler can call
            // this wherever it runs.
            Application.Current.Dispatcher.Invoke(() =>
            {
                ShowNoticeOK(ownerWindow, Application.Current.Resources["Text.Error"].ToString(), Application.Current.Resources["Text.CanNotOperateFile"].ToString(), "ok");
            });
        }
    }
}
