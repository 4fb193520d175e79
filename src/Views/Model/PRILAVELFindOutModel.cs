/*
 * Fills a PRILAVELFindOut window from a file that ReadPRILAVELFile loads through
 * PRILAVELFileModel. The window shows the document details, the sender and receiver, and a text of
 * granted rights and the time limit. The loaded model is kept in a field, and both the hyperlinks
 * and the report button rely on it. The links open web addresses built from the business address
 * or a user chain ID. The report button asks for a path and draws the same data onto a one-page A4
 * PDF with a QR code, then shows a notice. The export reads prilavelFile, so it needs
 * ReadPRILAVELFile to have finished first.
 */
using AViewer.DAL;
using AViewer.Entitys;
using AViewer.Entitys.Base;
using AViewer.Extensions;
using AViewer.Service;
using AViewer.Service.Data;
using AViewer.Tools;
using Microsoft.Win32;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Documents;

namespace AViewer.Views.Model
{
    class PRILAVELFindOutModel : BaseDialogModel<PRILAVELFindOut>
    {
        /// <summary>
        /// Set only by ReadPRILAVELFile; Hyplink_Click and CreateFindOutPDF both read it without a
        /// null check.
        /// </summary>
        PRILAVELFileModel prilavelFile;

        public PRILAVELFindOutModel(PRILAVELFindOut window) : base(window)
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            window.btnReport.Click += Button_Click;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog
            {
                Title = Application.Current.Resources["Text.Cert.Export"].ToString(),
                DefaultExt = ".pdf",
                Filter = "PDF(*.pdf)|*.pdf"
            };
            // ShowDialog returns bool?, and GetValueOrDefault turns both false and null into no
            // export.
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                CreateFindOutPDF(dialog.FileName);
            }
        }
  
        /// <summary>
        /// Declared async void so window code can start it without awaiting. The link handlers are
        /// attached only after Read(true) completes, so before then a link click reaches no handler
        /// here.
        /// </summary>
        internal async void ReadPRILAVELFile(string filename)
        {
            prilavelFile = new PRILAVELFileModel
            {
                DocumentInfo = new FileInfo(filename)
            };
            await prilavelFile.Read(true);

            window.hypEmail.Click += Hyplink_Click;
            window.tbDocumentName.Text = prilavelFile.DocumentName;
            window.tbHash0.Text = prilavelFile.Hash0;
            // The stored UTC time is shown in local time with the culture's full date and time
            // pattern, F.
            window.tbCreateTime.Text = prilavelFile.CreateTimeUTC.ToLocalTime().ToString("F");
            window.tbDCI.Text = prilavelFile.DCI;
            window.tbDOI.Text = prilavelFile.DOI;

            window.tbSenderName.Text = prilavelFile.Sender.RealName;
            window.tbSenderUserChainID.Text = prilavelFile.Sender.UserChainID;
            window.hypSender.Click += Hyplink_Click;
            window.tbReceiverName.Text = prilavelFile.Receiver.RealName;
            window.tbReceiverUserChainID.Text = prilavelFile.Receiver.UserChainID;
            window.hypReceiver.Click += Hyplink_Click;


            // The text always starts with the View phrase, then adds one phrase for each granted
            // right in a fixed order.
            StringBuilder sb = new StringBuilder(
                string.Format("{0}", Application.Current.Resources["Text.License.Allows.View"]));
            if (prilavelFile.UserLicense.Communication)
            {
                sb.Append(string.Format("{0}", Application.Current.Resources["Text.License.Allows.Share"]));
            }
            if (prilavelFile.UserLicense.Modify)
            {
                sb.Append(string.Format("{0}", Application.Current.Resources["Text.License.Allows.Modify"]));
            }
            if (prilavelFile.UserLicense.Copy)
            {
                sb.Append(string.Format("{0}", Application.Current.Resources["Text.License.Allows.Copy"]));
            }
            if (prilavelFile.UserLicense.Publish)
            {
                sb.Append(string.Format("{0}", Application.Current.Resources["Text.License.Allows.Publish"]));
            }
            if (prilavelFile.UserLicense.Rental)
            {
                sb.Append(string.Format("{0}", Application.Current.Resources["Text.License.Allows.Rental"]));
            }
            if (prilavelFile.UserLicense.Exhibition)
            {
                sb.Append(string.Format("{0}", Application.Current.Resources["Text.License.Allows.Exhibition"]));
            }

            if (prilavelFile.UserLicense.Perform)
            {
                sb.Append(string.Format("{0}", Application.Current.Resources["Text.License.Allows.Perform"]));
            }
            if (prilavelFile.UserLicense.Show)
            {
                sb.Append(string.Format("{0}", Application.Current.Resources["Text.License.Allows.Show"]));
            }
            if (prilavelFile.UserLicense.Broadcast)
            {
                sb.Append(string.Format("{0}", Application.Current.Resources["Text.License.Allows.Broadcast"]));
            }

            if (prilavelFile.UserLicense.Shoot)
            {
                sb.Append(string.Format("{0}", Application.Current.Resources["Text.License.Allows.Shoot"]));
            }
            if (prilavelFile.UserLicense.Adaptation)
            {
                sb.Append(string.Format("{0}", Application.Current.Resources["Text.License.Allows.Adaptation"]));
            }
            if (prilavelFile.UserLicense.Translation)
            {
                sb.Append(string.Format("{0}", Application.Current.Resources["Text.License.Allows.Translation"]));
            }
            if (prilavelFile.UserLicense.Compilation)
            {
                sb.Append(string.Format("{0}", Application.Current.Resources["Text.License.Allows.Compilation"]));
            }

            if (prilavelFile.UserLicense.Other)
            {
                sb.Append(string.Format("{0}", Application.Current.Resources["Text.License.Allows.Other"]));
            }

            if (sb.Length > 0)
            {
                // When the text is not empty, the last character of the final phrase is dropped
                // and the Stop text takes its place; if no right is granted, that last character
                // comes from the View phrase itself.
                sb.Length--;
                sb.Append(string.Format("{0}", Application.Current.Resources["Text.License.Allows.Stop"]));
            }
            sb.AppendLine();
            // The two line breaks end the rights line and leave one blank line before the time
            // limit.
            sb.AppendLine();

            // Only a date strictly between the two DateTime extremes counts as a limit, shown in
            // the long date pattern D; MinValue or MaxValue both read as unlimited.
            if (prilavelFile.UserLicense.LimitTime > DateTime.MinValue && prilavelFile.UserLicense.LimitTime < DateTime.MaxValue)
            {
                
                sb.Append(string.Format("{0} : {1}", Application.Current.Resources["Text.LimitTo"], prilavelFile.UserLicense.LimitTime.ToString("D")));
            }
            else
            {
                sb.Append(string.Format("{0} : {1}", Application.Current.Resources["Text.LimitTo"], Application.Current.Resources["Text.UnLimited"]));
            }
            window.tbPermissionRang.Text = sb.ToString();
        }

        private void Hyplink_Click(object sender, RoutedEventArgs e)
        {
            Hyperlink hyperlink = (Hyperlink)sender;
            string uriToLaunch = string.Empty;
            // The clicked link is matched by its Name; for any other name uriToLaunch stays empty
            // when it reaches Process.Start.
            switch (hyperlink.Name)
            {
                case "hypEmail":
                    uriToLaunch = URL.PRILAVELBusiness + prilavelFile.BusinessAddress;
                    break;
                case "hypSender":
                    uriToLaunch = URL.UserAddress + prilavelFile.Sender.UserChainID;
                    break;
                case "hypReceiver":
                    uriToLaunch = URL.UserAddress + prilavelFile.Receiver.UserChainID;
                    break;
            }
            // UseShellExecute = true hands the address to the shell, so it opens with whatever
            // program is registered for it.
            Process.Start(new ProcessStartInfo(uriToLaunch) { UseShellExecute = true });
        }

        /// <summary>
        /// Draws on one page with cumulative transforms: each TranslateTransform moves the origin
        /// relative to the last one, and every string is then drawn at 0,0. To move a row, change
        /// the translate before it, and keep in mind that every later row shifts with it.
        /// </summary>
        private void CreateFindOutPDF(string fileName)
        {
            using (PdfDocument doc = new PdfDocument())
            {
                doc.PageSettings.Size = PdfPageSize.A4;
                // Add a new page to the document.
                PdfPage page = doc.Pages.Add();
                // Only X is used here: translating to x 255 and drawing at minus half the measured
                // width centres the heading on that x.
                PointF position = new PointF(255F, 360F);
                // Get the Graphics of the page.
                PdfGraphics graphics = page.Graphics;
                // This state is saved before any transform, so Restore brings the origin back to
                // the top left of the page.
                var graphicStateSaved = page.Graphics.Save();

                System.Drawing.Bitmap bitmap = AViewer.Properties.Resources.certificate;
                PdfBitmap jsTotalImg = new PdfBitmap(bitmap);
                bitmap.Dispose();

                string curContent = Application.Current.Resources["Text.PRILAVEL.TargetSharingInfo"].ToString();
                PdfFont largeFont = PDFService.GetPdfFont(window, "微软雅黑", 20, out _);
                SizeF curTextSize = largeFont.MeasureString(curContent);
                graphics.TranslateTransform(position.X, 0F);
                graphics.DrawString(curContent, largeFont, PdfBrushes.Black, curTextSize.Width / -2, 0);
                graphics.Restore(graphicStateSaved);


                graphicStateSaved = page.Graphics.Save();
                float translateY = 40;
                // translateY is the gap before each label and yTranslate2 the gap between a label
                // and its value; translateY changes from 40 to 90 to 30 as the page goes down.
                float yTranslate2 = 20;
                bitmap = Helper.GetQRCode(URL.PRILAVELBusiness + prilavelFile.BusinessAddress, 60, 0,
                    Color.White, Color.Black);
                jsTotalImg = new PdfBitmap(bitmap);
                bitmap.Dispose();
                graphics.TranslateTransform(0F, translateY);
                // The QR code is made at size 60 but drawn at 80 by 80 points, with its top at y
                // 40.
                graphics.DrawImage(jsTotalImg, 0F, 0F, 80F, 80F);
  
                PdfFont titleFont = PDFService.GetPdfFont(window, "宋体", 14, out _);
                PdfFont contentFont = PDFService.GetPdfFont(window, "宋体", 14, out _, false);

                translateY = 90;
                curContent = Application.Current.Resources["Text.License.DocumentName"].ToString();
                // The total is now 40 + 90, so the document name label sits at y 130 and its value
                // at y 150.
                graphics.TranslateTransform(0F, translateY);
                
                graphics.DrawString(curContent, titleFont, PdfBrushes.Black, 0F, 0F);

                curContent = prilavelFile.DocumentName;
                graphics.TranslateTransform(0F, yTranslate2);
                graphics.DrawString(curContent, contentFont, PdfBrushes.Black, 0F, 0F);

                // From here each block adds 30 then 20: the hash is at 180/200, the business
                // address at 230/250, the creation time at 280/300 and the Sender label at 330.
                translateY = 30;
                curContent = Application.Current.Resources["Text.PRILAVEL.Hash0"].ToString();
                graphics.TranslateTransform(0F, translateY);
                graphics.DrawString(curContent, titleFont, PdfBrushes.Black, 0F, 0F);
                graphics.TranslateTransform(0F, yTranslate2);
                curContent = prilavelFile.Hash0;
                graphics.DrawString(curContent, contentFont, PdfBrushes.Black, 0F, 0F);


                curContent = Application.Current.Resources["Text.PRILAVEL.BusinessAddress"].ToString();
                graphics.TranslateTransform(0F, translateY);
                graphics.DrawString(curContent, titleFont, PdfBrushes.Black, 0F, 0F);
                graphics.TranslateTransform(0F, yTranslate2);
                curContent = prilavelFile.BusinessAddress;
                graphics.DrawString(curContent, contentFont, PdfBrushes.Black, 0F, 0F);

                curContent = Application.Current.Resources["Text.PRILAVEL.CreateTime"].ToString();
                graphics.TranslateTransform(0F, translateY);
                graphics.DrawString(curContent, titleFont, PdfBrushes.Black, 0F, 0F);
                graphics.TranslateTransform(0F, yTranslate2);
                curContent = prilavelFile.CreateTimeUTC.ToLocalTime().ToString("F");
                graphics.DrawString(curContent, contentFont, PdfBrushes.Black, 0F, 0F);

                curContent = Application.Current.Resources["Text.PRILAVEL.Sender"].ToString();
                graphics.TranslateTransform(0F, translateY);
                graphics.DrawString(curContent, titleFont, PdfBrushes.Black, 0F, 0F);
                // The contact rows form a column. The ContactName label goes 70 to the right of
                // the Sender label, and the name goes 50 further, at x 120. The step of -50, +20
                // returns to x 70 on the next row, at y 350, for the chain ID label, with its
                // value again at x 120.
                float leftIndent = 50F;
                float rightIndent = -1F * leftIndent;
                curContent = Application.Current.Resources["Text.ContactName"].ToString();
                graphics.TranslateTransform(70F, 0F);
                graphics.DrawString(curContent, titleFont, PdfBrushes.Black, 0F, 0F);
                graphics.TranslateTransform(leftIndent, 0F);
                curContent = prilavelFile.Sender.RealName;
                graphics.DrawString(curContent, contentFont, PdfBrushes.Black, 0F, 0F);
                curContent = Application.Current.Resources["Text.User.ChainID"].ToString();
                graphics.TranslateTransform(rightIndent, yTranslate2);
                graphics.DrawString(curContent, titleFont, PdfBrushes.Black, 0F, 0F);
                graphics.TranslateTransform(leftIndent, 0F);
                curContent = prilavelFile.Sender.UserChainID;
                graphics.DrawString(curContent, contentFont, PdfBrushes.Black, 0F, 0F);

                curContent = Application.Current.Resources["Text.PRILAVEL.Receiver"].ToString();
                // Moving -120 undoes the 70 + 50 shift and translateY adds 30, so Receiver starts
                // at x 0, y 380 and its rows fill y 380 and 400.
                graphics.TranslateTransform(-1 * 120, translateY);
                graphics.DrawString(curContent, titleFont, PdfBrushes.Black, 0F, 0F);
                curContent = Application.Current.Resources["Text.ContactName"].ToString();
                graphics.TranslateTransform(70, 0F);
                graphics.DrawString(curContent, titleFont, PdfBrushes.Black, 0F, 0F);
                graphics.TranslateTransform(leftIndent, 0F);
                curContent = prilavelFile.Receiver.RealName;
                graphics.DrawString(curContent, contentFont, PdfBrushes.Black, 0F, 0F);
                curContent = Application.Current.Resources["Text.User.ChainID"].ToString();
                graphics.TranslateTransform(rightIndent, yTranslate2);
                graphics.DrawString(curContent, titleFont, PdfBrushes.Black, 0F, 0F);
                graphics.TranslateTransform(leftIndent, 0F);
                curContent = prilavelFile.Receiver.UserChainID;
                graphics.DrawString(curContent, contentFont, PdfBrushes.Black, 0F, 0F);

                curContent = Application.Current.Resources["Text.PermissionRang"].ToString();
                // The rights label is at x 0, y 430, and the rights themselves start at y 450.
                graphics.TranslateTransform(-1 * 120, translateY);
                graphics.DrawString(curContent, titleFont, PdfBrushes.Black, 0F, 0F);
                curContent = "";
                graphics.TranslateTransform(0F, yTranslate2);

                curContent = "";
                string contentBefor = "";


                // Adds a phrase to the current row and measures it with contentFont. If the row
                // grows wider than 520, the row before this phrase (contentBefor) is drawn and the
                // phrase starts a new row. If the phrase alone is too wide, it is drawn by itself
                // and the row is left empty. Either way the origin moves down 20. Example: a row
                // measuring 400 plus a phrase measuring 160 gives 560, so the first 400 is printed
                // and the phrase carries over.
                void checkWriteLine(string right)
                {
                    curContent += right;
                    curTextSize = contentFont.MeasureString(curContent);
                    if (curTextSize.Width > 520)
                    {
                        curContent = string.Empty.Equals(contentBefor) ? (right) : (contentBefor);
                        graphics.DrawString(curContent, contentFont, PdfBrushes.Black, 0F, 0F);
                        curContent = string.Empty.Equals(contentBefor) ? (contentBefor) : (right);
                        graphics.TranslateTransform(0F, yTranslate2);
                    }
                }
                
                // Unlike the on-screen text, no View phrase is included here; rights are listed in
                // the same order as in ReadPRILAVELFile.
                if (prilavelFile.UserLicense.Communication)
                {
                    // Each branch copies the current row into contentBefor before adding its
                    // phrase, so checkWriteLine can print the row without that phrase.
                    contentBefor = curContent;
                    checkWriteLine(string.Format("{0}", Application.Current.Resources["Text.License.Allows.Share"]));
                }
                if (prilavelFile.UserLicense.Modify)
                {
                    contentBefor = curContent;
                    checkWriteLine(string.Format("{0}", Application.Current.Resources["Text.License.Allows.Modify"]));
                }
                if (prilavelFile.UserLicense.Copy)
                {
                    contentBefor = curContent;
                    checkWriteLine(string.Format("{0}", Application.Current.Resources["Text.License.Allows.Copy"]));
                }
                if (prilavelFile.UserLicense.Publish)
                {
                    contentBefor = curContent;
                    checkWriteLine(string.Format("{0}", Application.Current.Resources["Text.License.Allows.Publish"]));
                }
                if (prilavelFile.UserLicense.Rental)
                {
                    contentBefor = curContent;
                    checkWriteLine(string.Format("{0}", Application.Current.Resources["Text.License.Allows.Rental"]));
                }
                if (prilavelFile.UserLicense.Exhibition)
                {
                    contentBefor = curContent;
                    checkWriteLine(string.Format("{0}", Application.Current.Resources["Text.License.Allows.Exhibition"]));
                }

                if (prilavelFile.UserLicense.Perform)
                {
                    contentBefor = curContent;
                    checkWriteLine(string.Format("{0}", Application.Current.Resources["Text.License.Allows.Perform"]));
                }
                if (prilavelFile.UserLicense.Show)
                {
                    contentBefor = curContent;
                    checkWriteLine(string.Format("{0}", Application.Current.Resources["Text.License.Allows.Show"]));
                }
                if (prilavelFile.UserLicense.Broadcast)
                {
                    contentBefor = curContent;
                    checkWriteLine(string.Format("{0}", Application.Current.Resources["Text.License.Allows.Broadcast"]));
                }

                if (prilavelFile.UserLicense.Shoot)
                {
                    contentBefor = curContent;
                    checkWriteLine(string.Format("{0}", Application.Current.Resources["Text.License.Allows.Shoot"]));
                }
                if (prilavelFile.UserLicense.Adaptation)
                {
                    contentBefor = curContent;
                    checkWriteLine(string.Format("{0}", Application.Current.Resources["Text.License.Allows.Adaptation"]));
                }
                if (prilavelFile.UserLicense.Translation)
                {
                    contentBefor = curContent;
                    checkWriteLine(string.Format("{0}", Application.Current.Resources["Text.License.Allows.Translation"]));
                }
                if (prilavelFile.UserLicense.Compilation)
                {
                    contentBefor = curContent;
                    checkWriteLine(string.Format("{0}", Application.Current.Resources["Text.License.Allows.Compilation"]));
                }

                if (prilavelFile.UserLicense.Other)
                {
                    contentBefor = curContent;
                    checkWriteLine(string.Format("{0}", Application.Current.Resources["Text.License.Allows.Other"]));
                }
                // Whatever is left is printed on the current row, with its last character replaced
                // by the Stop text as on screen. If no right was granted, or a too-wide phrase
                // emptied the row, nothing is drawn here.
                if (!string.IsNullOrEmpty(curContent))
                {
                    graphics.DrawString(
                        string.Format("{0}{1}",
                        curContent.Substring(0, curContent.Length - 1),
                        Application.Current.Resources["Text.License.Allows.Stop"]), contentFont, PdfBrushes.Black, 0F, 0F);
                }
                curContent = Application.Current.Resources["Text.LimitTo"].ToString();
                // The limit label sits 30 below the last rights row, and its value is drawn 70 to
                // the right on the same row.
                graphics.TranslateTransform(0F, translateY);
                graphics.DrawString(curContent, titleFont, PdfBrushes.Black, 0F, 0F);
                graphics.TranslateTransform(70, 0F);
                // This uses the same rule as the on-screen text: only a date strictly inside the
                // DateTime range is shown, and either extreme prints the unlimited text.
                if (prilavelFile.UserLicense.LimitTime > DateTime.MinValue && prilavelFile.UserLicense.LimitTime < DateTime.MaxValue)
                {
                    curContent = prilavelFile.UserLicense.LimitTime.ToString("D");
                }
                else
                {
                    curContent = Application.Current.Resources["Text.UnLimited"].ToString();
                }
                graphics.DrawString(curContent, contentFont, PdfBrushes.Black, 0F, 0F);

                // This returns to the origin, so the support line below is placed at the absolute
                // y of 720, however many rows the rights took.
                graphics.Restore(graphicStateSaved);

                curContent = Application.Current.Resources["Text.AViewer.Support"].ToString();

                graphics.TranslateTransform(0F, 720);
                graphics.DrawString(curContent, contentFont, PdfBrushes.Black, 0F, 0F);



                // Save the document.
                doc.Save(fileName);

                // The notice is shown only after Save returns; if saving throws, neither the
                // notice nor any confirmation appears.
                Helper.ShowNoticeOK(window, string.Format("{0}", Application.Current.Resources["Text.Finish"]),
                    string.Format("{0}", Application.Current.Resources["Text.License.Downloaded"]), "ok");
            }
        }
    }
}
