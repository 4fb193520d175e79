using AViewer.Entitys;
using AViewer.Entitys.Base;
using AViewer.Service.Data;
using AViewer.Tools;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Parsing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace AViewer.Service
{
    /// <summary>
    /// Writes watermarked copies of documents into an output folder, drawn as the watermark
    /// dialog's preview draws them.
    /// </summary>
    class WaterMarkService : BaseModel
    {
        private readonly Window ownerWindow;
        private readonly string outputFolder;
        private readonly Random random = new Random();
        private PdfFont font;
        private PdfBrush brush;
        private PdfBitmap bitmap;
        private System.Drawing.SizeF imageSize;

        /// <summary>
        /// The output of the document open in the viewer; null when it was not among the files.
        /// </summary>
        public FileModel CurrentFileModel { get; private set; }

        public WaterMarkService(Window ownerWindow, string outputFolder) : base(ownerWindow)
        {
            this.ownerWindow = ownerWindow;
            this.outputFolder = outputFolder;
        }

        /// <summary>
        /// 为文件添加水印，各文件以原名保存到输出文件夹
        /// </summary>
        public void ApplyToFile(List<FileModel> fileModels, WaterMarkSetting setting)
        {
            foreach (FileModel item in fileModels)
            {
                FileModel fileModel = item;
                PdfLoadedDocument document = null;
                try
                {
                    if (fileModel.Stream == null && fileModel.LoadedDocument == null)
                    {
                        fileModel.Stream = new FileStream(fileModel.FileInfo.FullName, FileMode.Open, FileAccess.Read);
                    }
                    TryOpenPDF(ref fileModel);
                    // TryOpenPDF has already told the user why the document could not be loaded.
                    if (fileModel.LoadedDocument == null) continue;
                    // The marks are drawn on a copy, so the document open in the viewer is not changed.
                    document = (PdfLoadedDocument)((PdfLoadedDocument)fileModel.LoadedDocument).Clone();
                    string path = outputFolder;
                    if (Convert.ToBoolean(AppData.Configs["SaveFileInFolderTree"]))
                    {
                        path = path + fileModel.RootPath + "\\";
                    }
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                    string outputFilename = Path.Combine(path, fileModel.FileInfo.Name);
                    using (PdfDocument output = new PdfDocument())
                    {
                        for (int i = 0; i < document.Pages.Count; i++)
                        {
                            PdfLoadedPage page = (PdfLoadedPage)document.Pages[i];
                            // -1 stands for all pages, else PageRange holds page numbers from 1.
                            if (setting.PageRange.Contains(-1) || setting.PageRange.Contains(i + 1))
                            {
                                DrawWaterMark(page, setting);
                            }
                            output.ImportPage(document, page);
                        }
                        output.Save(outputFilename);
                    }
                    if (item == AppData.FileModel)
                    {
                        fileModel.OutputFilename = outputFilename;
                        CurrentFileModel = fileModel;
                    }
                }
                catch
                {
                    Helper.ShowNoticeOK(ownerWindow, Application.Current.Resources["Text.Error"].ToString(), Application.Current.Resources["Text.CanNotOperateFile"].ToString(), "ok");
                }
                finally
                {
                    document?.Close();
                    // Only the open document keeps its resources, as in PrintService.
                    if (item != AppData.FileModel) fileModel.Dispose();
                }
            }
        }

        /// <summary>
        /// Draws the mark at the grid cells chosen by PositionType and Position, in page points
        /// where the preview uses pixels (the preview's factor 1.33).
        /// </summary>
        private void DrawWaterMark(PdfPageBase page, WaterMarkSetting setting)
        {
            bool isText = setting.WaterMarkType == WaterMarkType.Text;
            if (isText && font == null)
            {
                font = PDFService.GetPdfFont(ownerWindow, setting.FontName, float.Parse(setting.FontSize), out _);
                brush = new PdfSolidBrush(new PdfColor(setting.TextColor.R, setting.TextColor.G, setting.TextColor.B));
            }
            else if (!isText && bitmap == null)
            {
                // Read from memory, so the image file is not kept locked.
                var image = System.Drawing.Image.FromStream(new MemoryStream(File.ReadAllBytes(setting.ImageFileName)));
                imageSize = new System.Drawing.SizeF(image.Width * setting.ImageScale / 100f, image.Height * setting.ImageScale / 100f);
                bitmap = new PdfBitmap(image);
            }
            var size = isText ? font.MeasureString(setting.TextContent) : imageSize;
            var centers = Helper.GetWaterMarkCenter((int)page.Size.Width, (int)page.Size.Height);
            int randomCell = random.Next(9);
            PdfGraphics graphics = page.Graphics;
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    // 0 centre, 1 tile, 2 one random cell, 3 the cells the user chose.
                    if (setting.PositionType == 0 && i == 1 && j == 1 || setting.PositionType == 1 || setting.PositionType == 2 && i * 3 + j == randomCell
                        || setting.PositionType == 3 && (bool)typeof(Position).GetProperty($"P{i + 1}{j + 1}").GetValue(setting.Position))
                    {
                        PdfGraphicsState state = graphics.Save();
                        graphics.TranslateTransform((float)centers[i][j].X, (float)centers[i][j].Y);
                        graphics.RotateTransform((float)setting.Angle);
                        // The preview's text brush carries the colour's alpha as well.
                        graphics.SetTransparency(setting.Opacity / 100f * (isText ? setting.TextColor.A / 255f : 1f));
                        if (isText)
                        {
                            graphics.DrawString(setting.TextContent, font, brush, size.Width / -2, size.Height / -2);
                        }
                        else
                        {
                            graphics.DrawImage(bitmap, size.Width / -2, size.Height / -2, size.Width, size.Height);
                        }
                        graphics.Restore(state);
                    }
                }
            }
        }
    }
}
