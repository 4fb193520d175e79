/*
 * The constructor fills the dialog's texts and QR codes straight from the loaded licence file and
 * wires the download button, which asks for a path and draws the certificate page with Syncfusion,
 * reusing the QR images already shown in the dialog. Layout relies on cumulative translate
 * transforms: each Save/Restore pair returns drawing to page coordinates, and inside a pair every
 * DrawString lands relative to all earlier translations.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing;

using AViewer.Component.Model;
using AViewer.Entitys;
using AViewer.Entitys.Base;
using AViewer.Extensions;
using AViewer.Service;
using AViewer.Service.Data;
using AViewer.Tools;
using AViewer.Properties;

using Microsoft.Win32;

using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;

namespace AViewer.Views.Model
{
    /// <summary>
    /// Shows the open .prilavel file's licence: who granted it, to whom, which rights and until when,
    /// with two QR codes, and can export it as an A4 PDF certificate. Everything is read from
    /// AppData.FileModel.PRILAVELFile, so that file must be loaded first.
    /// </summary>
    internal class PRILAVELLicenseDialogModel : BaseDialogModel<PRILAVELLicenseDialog>
    {
        
        public PRILAVELLicenseDialogModel(PRILAVELLicenseDialog window) : base(window)
        {            
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            window.txtPermissionPerson.Text = $"{Application.Current.Resources["Text.PermissionPerson"]} : {AppData.FileModel.PRILAVELFile.Sender.RealName}";
            window.txtDate.Text = AppData.FileModel.PRILAVELFile.CreateTimeUTC.ToLocalTime().ToString("D");
            window.txtLicenseCode.Text= AppData.FileModel.PRILAVELFile.BusinessAddress;
            window.txtPermission.Text = $"{Application.Current.Resources["Text.Permission"].ToString().Replace("%name%", AppData.FileModel.PRILAVELFile.Receiver.RealName)}{Application.Current.Resources["Text.PermissionFile"].ToString().Replace("%file%", AppData.FileModel.PRILAVELFile.DocumentName)}";
            window.txtShareDocument.Visibility = AppData.FileModel.PRILAVELFile.UserLicense.Communication ? Visibility.Visible : Visibility.Collapsed;
            window.txtCopyDocument.Visibility = AppData.FileModel.PRILAVELFile.UserLicense.Copy ? Visibility.Visible : Visibility.Collapsed;
            window.txtModifyDocument.Visibility = AppData.FileModel.PRILAVELFile.UserLicense.Modify ? Visibility.Visible : Visibility.Collapsed;
            window.txtLimit.Text = AppData.FileModel.PRILAVELFile.UserLicense.LimitTime == DateTime.MaxValue ? Application.Current.Resources["Text.UnLimited"].ToString():  AppData.FileModel.PRILAVELFile.UserLicense.LimitTime.ToString("D");
            System.Drawing.Bitmap bitmapSender = Tools.Helper.GetQRCode(URL.UserAddress + AppData.FileModel.PRILAVELFile.Sender.UserChainID, 50, 0, System.Drawing.Color.White, System.Drawing.Color.FromArgb(255, 230, 0, 18));
            window.imgSender.Source = Tools.Helper.ConvertBitmapToImageSource(bitmapSender);
            bitmapSender.Dispose();
            System.Drawing.Bitmap bitmapLicense = Tools.Helper.GetQRCode(URL.PRILAVELLicense + AppData.FileModel.PRILAVELFile.BusinessAddress, 50, 0,System.Drawing.Color.White, System.Drawing.Color.Black);
            window.imgLicense.Source = Tools.Helper.ConvertBitmapToImageSource(bitmapLicense);
            bitmapLicense.Dispose();
            window.btnDownload.Click += Button_Click;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Title = Application.Current.Resources["Text.Cert.Export"].ToString();
            dlg.DefaultExt = ".pdf";
            dlg.Filter = "PDF(*.pdf)|*.pdf";
            // ShowDialog returns false or null when the user cancels; only true writes a file.
            if (dlg.ShowDialog() == true)
            {
                CreatePRILAVELLicensePDF(dlg.FileName);
            }
        }

        private void CreatePRILAVELLicensePDF(string fileName)
        {
            using (PdfDocument doc = new PdfDocument())
            {
                doc.PageSettings.Size = PdfPageSize.A4;
                var page = doc.Pages.Add();
                // Only X is used: 255 is the horizontal centre that the title and footer are
                // centred on.
                PointF currentPoint = new PointF(255, 360);
                PdfGraphics graphics = page.Graphics;
                PdfGraphicsState state;
                // The background gets its own saved state so the Restore below undoes the scale
                // and rotation before any text is drawn.
                state = page.Graphics.Save();
                System.Drawing.Bitmap bitmap = Resources.certificate;
                var pdfBitmap = new PdfBitmap(bitmap);
                bitmap.Dispose();
                graphics.ScaleTransform(0.97f, 1f);
                // The quarter turn lays the certificate image along the page's height; the
                // negative y offset in DrawImage moves it back onto the page after rotation.
                graphics.RotateTransform(90);
                graphics.DrawImage(pdfBitmap, 0, -532);
                graphics.Restore(state);


                state = page.Graphics.Save();
                float size = 20;
                string content = Application.Current.Resources["Text.License"].ToString();
                var pdfFont = Service.PDFService.GetPdfFont(window, "微软雅黑", size, out _);
                SizeF currentSize = pdfFont.MeasureString(content);
                // Centred text: translate to x = 255 and draw at minus half the measured width, so
                // a title 200 wide spans 155 to 355.
                graphics.TranslateTransform(currentPoint.X, 80);
                graphics.DrawString(content, pdfFont, PdfBrushes.Black, currentSize.Width / -2, 0);

                size = 12;
                pdfFont = Service.PDFService.GetPdfFont(window, "宋体", size, out _);
                float xTranslate = 0;
                float xTranslate2 = 0;
                float yTranslate = 40;
                content = Application.Current.Resources["Text.License.Code"].ToString();
                currentSize = pdfFont.MeasureString(content);
                // Translations accumulate: this row sits at y = 80 + 40 = 120.
                graphics.TranslateTransform(xTranslate, yTranslate);
                // The label ends just left of x = 255 and the code starts just right of it.
                graphics.DrawString(content, pdfFont, PdfBrushes.Black, -currentSize.Width - 6, 0);
                content = AppData.FileModel.PRILAVELFile.BusinessAddress;
                graphics.DrawString(content, pdfFont, PdfBrushes.Black, 6, 0);

                size = 16;
                pdfFont = Service.PDFService.GetPdfFont(window, "宋体", size, out _);
                xTranslate = -160;
                xTranslate2 = 80;
                content = Application.Current.Resources["Text.License.DocumentName"].ToString();
                // Each label/value row moves down 40 and left to the label column, then 80 right
                // for the value: this label lands at x = 255 - 160 = 95, y = 160, and its value at
                // x = 175.
                graphics.TranslateTransform(xTranslate, yTranslate);
                graphics.DrawString(content, pdfFont, PdfBrushes.Black, 0, 0);
                content = AppData.FileModel.PRILAVELFile.DocumentName;
                graphics.TranslateTransform(xTranslate2, 0);
                graphics.DrawString(content, pdfFont, PdfBrushes.Black, 0, 0);
                // From here -80 undoes the previous value shift, so every later label starts again
                // at x = 95, 40 below the row before.
                xTranslate = -80;

                content = Application.Current.Resources["Text.License.Receiver.RealName"].ToString();
                graphics.TranslateTransform(xTranslate, yTranslate);
                graphics.DrawString(content, pdfFont, PdfBrushes.Black, 0, 0);
                graphics.TranslateTransform(xTranslate2, 0);
                content = AppData.FileModel.PRILAVELFile.Receiver.RealName;
                graphics.DrawString(content, pdfFont, PdfBrushes.Black, 0, 0);

                content = Application.Current.Resources["Text.License.Allows"].ToString();
                graphics.TranslateTransform(xTranslate, yTranslate);
                graphics.DrawString(content, pdfFont, PdfBrushes.Black, 0, 0);
                graphics.TranslateTransform(xTranslate2, 0);
                content = "";
                string contentBefor = "";
                // Appends one right to the pending line; if that makes it wider than 300, it draws
                // the text from before this right, keeps the right as the start of the next line
                // and moves down 40. If the pending line was empty, the right alone is too wide,
                // so it is drawn by itself and the line restarts empty. Example: Share and Modify
                // fit, adding Copy overflows, so Share Modify is drawn and Copy carries over.
                void checkWriteLine(string right)
                {
                    content += right;
                    currentSize = pdfFont.MeasureString(content);
                    if (currentSize.Width > 300)
                    {
                        if (string.IsNullOrEmpty(contentBefor))
                        {
                            content = right;
                        }
                        else
                        {
                            content = contentBefor;
                        }
                        graphics.DrawString(content, pdfFont, PdfBrushes.Black, 0, 0);
                        if (string.IsNullOrEmpty(contentBefor))
                        {
                            content = contentBefor;
                        }
                        else
                        {
                            content = right;
                        }
                        graphics.TranslateTransform(0, yTranslate);
                    }
                }
                // contentBefor is captured before every call so an overflow can fall back to the
                // line as it was before this right.
                if (AppData.FileModel.PRILAVELFile.UserLicense.Communication)
                {
                    contentBefor = content;
                    checkWriteLine($"{Application.Current.Resources["Text.License.Allows.Share"]}");
                }
                if (AppData.FileModel.PRILAVELFile.UserLicense.Modify)
                {
                    contentBefor = content;
                    checkWriteLine($"{Application.Current.Resources["Text.License.Allows.Modify"]}");
                }
                if (AppData.FileModel.PRILAVELFile.UserLicense.Copy)
                {
                    contentBefor = content;
                    checkWriteLine($"{Application.Current.Resources["Text.License.Allows.Copy"]}");
                }
                if (AppData.FileModel.PRILAVELFile.UserLicense.Publish)
                {
                    contentBefor = content;
                    checkWriteLine($"{Application.Current.Resources["Text.License.Allows.Publish"]}");
                }
                if (AppData.FileModel.PRILAVELFile.UserLicense.Rental)
                {
                    contentBefor = content;
                    checkWriteLine($"{Application.Current.Resources["Text.License.Allows.Rental"]}");
                }
                if (AppData.FileModel.PRILAVELFile.UserLicense.Exhibition)
                {
                    contentBefor = content;
                    checkWriteLine($"{Application.Current.Resources["Text.License.Allows.Exhibition"]}");
                }
                if (AppData.FileModel.PRILAVELFile.UserLicense.Perform)
                {
                    contentBefor = content;
                    checkWriteLine($"{Application.Current.Resources["Text.License.Allows.Perform"]}");
                }
                if (AppData.FileModel.PRILAVELFile.UserLicense.Show)
                {
                    contentBefor = content;
                    checkWriteLine($"{Application.Current.Resources["Text.License.Allows.Show"]}");
                }
                if (AppData.FileModel.PRILAVELFile.UserLicense.Broadcast)
                {
                    contentBefor = content;
                    checkWriteLine($"{Application.Current.Resources["Text.License.Allows.Broadcast"]}");
                }
                if (AppData.FileModel.PRILAVELFile.UserLicense.Shoot)
                {
                    contentBefor = content;
                    checkWriteLine($"{Application.Current.Resources["Text.License.Allows.Shoot"]}");
                }
                if (AppData.FileModel.PRILAVELFile.UserLicense.Adaptation)
                {
                    contentBefor = content;
                    checkWriteLine($"{Application.Current.Resources["Text.License.Allows.Adaptation"]}");
                }
                if (AppData.FileModel.PRILAVELFile.UserLicense.Translation)
                {
                    contentBefor = content;
                    checkWriteLine($"{Application.Current.Resources["Text.License.Allows.Translation"]}");
                }
                if (AppData.FileModel.PRILAVELFile.UserLicense.Compilation)
                {
                    contentBefor = content;
                    checkWriteLine($"{Application.Current.Resources["Text.License.Allows.Compilation"]}");
                }
                if (AppData.FileModel.PRILAVELFile.UserLicense.Other)
                {
                    contentBefor = content;
                    checkWriteLine($"{Application.Current.Resources["Text.License.Allows.Other"]}");
                }
                // Whatever is still pending is drawn with its last character replaced by the
                // Allows.Stop text; if no right is granted, or the last one overflowed alone,
                // nothing is drawn here.
                if (!string.IsNullOrEmpty(content))
                {
                    graphics.DrawString($"{content.Substring(0,content.Length-1)}{Application.Current.Resources["Text.License.Allows.Stop"]}", pdfFont, PdfBrushes.Black, 0, 0);
                }

                content = Application.Current.Resources["Text.LimitTo"].ToString();
                // Each wrapped rights line already added 40 to the offset, so this row moves down
                // with them.
                graphics.TranslateTransform(xTranslate, yTranslate);
                graphics.DrawString(content, pdfFont, PdfBrushes.Black, 0, 0);
                graphics.TranslateTransform(xTranslate2, 0);
                // Both DateTime.MinValue and DateTime.MaxValue print as unlimited; any other date
                // prints in long form.
                if (AppData.FileModel.PRILAVELFile.UserLicense.LimitTime > DateTime.MinValue && AppData.FileModel.PRILAVELFile.UserLicense.LimitTime < DateTime.MaxValue)
                {
                    content = AppData.FileModel.PRILAVELFile.UserLicense.LimitTime.ToString("D");
                }
                else
                {
                    content = Application.Current.Resources["Text.UnLimited"].ToString();
                }
                graphics.DrawString(content, pdfFont, PdfBrushes.Black, 0, 0);
                // Restore drops every translation made since the title, returning to page
                // coordinates.
                graphics.Restore(state);

                state = page.Graphics.Save();
                content = $"{Application.Current.Resources["Text.PermissionPerson"]} {AppData.FileModel.PRILAVELFile.Sender.RealName}";
                currentSize = pdfFont.MeasureString(content);
                // Right-aligned: the sender line ends at x = 400 whatever its width, at y = 550,
                // in the 16-point font still set from the rows above; the date goes 30 below.
                xTranslate = 400 - currentSize.Width;
                yTranslate = 550;

                graphics.TranslateTransform(xTranslate, yTranslate);
                graphics.DrawString(content, pdfFont, PdfBrushes.Black, 0, 0);
                content = AppData.FileModel.PRILAVELFile.CreateTimeUTC.ToLongDateString();
                yTranslate = 30;
                graphics.TranslateTransform(0, yTranslate);
                graphics.DrawString(content, pdfFont, PdfBrushes.Black, 0, 0);
                graphics.Restore(state);

                state = page.Graphics.Save();
                // The QR codes come from the dialog's images rather than being regenerated, drawn
                // 60 by 60 side by side at y = 610.
                bitmap = Helper.ConvertImageSourceToBitmap((BitmapSource)window.imgSender.Source);
                pdfBitmap = new PdfBitmap(bitmap);
                bitmap.Dispose();
                graphics.DrawImage(pdfBitmap, 300, 610, 60, 60);
                bitmap = Helper.ConvertImageSourceToBitmap((BitmapSource)window.imgLicense.Source);
                pdfBitmap = new PdfBitmap(bitmap);
                bitmap.Dispose();
                graphics.DrawImage(pdfBitmap, 380, 610, 60, 60);              
                graphics.Restore(state);

                // Not wrapped in Save/Restore; as the last drawing on the page, its translation to
                // (255, 680) affects nothing else.
                pdfFont = Service.PDFService.GetPdfFont(window, "宋体", 12, out _);
                content = Application.Current.Resources["Text.AViewer.Support"].ToString();
                currentSize = pdfFont.MeasureString(content);
                graphics.TranslateTransform(currentPoint.X, 680);
                graphics.DrawString(content, pdfFont, PdfBrushes.Black, currentSize.Width / -2, 0);

                // Saved inside the using block, before the document is disposed, and only then is
                // the user told the export finished.
                doc.Save(fileName);
                Helper.ShowNoticeOK(window, $"{Application.Current.Resources["Text.Finish"]}", $"{Application.Current.Resources["Text.License.Downloaded"]}", statu: "ok");
            }
        }
    }
}
