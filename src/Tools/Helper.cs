using AViewer.Extensions;
using AViewer.Service.Data;
using AViewer.Views;
using AViewer.Views.Model;
using Microsoft.Win32;
using QRCoder;
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AViewer.Tools
{
    /// <summary>
    /// 通用帮助方法
    /// </summary>
    internal static partial class Helper
    {
        #region Notice

        /// <summary>
        /// 显示提示（仅确定按钮）
        /// </summary>
        /// <param name="statu">"ok" 保留确定按钮文字，其它文字作为确定按钮文字</param>
        internal static void ShowNoticeOK(Window owner, string title, string message, string statu)
        {
            ShowNotice(owner, title, message, statu, false);
        }

        /// <summary>
        /// 显示提示（确定与取消按钮）
        /// </summary>
        /// <returns>是否确定</returns>
        internal static bool ShowNoticeOKCancel(Window owner, string title, string message, string statu)
        {
            // ShowDialog gives null when the dialog is closed without a result, which counts as
            // not confirmed.
            return ShowNotice(owner, title, message, statu, true) == true;
        }

        private static bool? ShowNotice(Window owner, string title, string message, string statu, bool showCancel)
        {
            Notice notice = new Notice { Title = title };
            notice.DataContext = new NoticeModel(notice, true, showCancel);
            notice.titleText.Text = title;
            notice.Message.Text = message;
            // Only the exact text "ok" keeps the button's own caption.
            if (statu != "ok") notice.btnOK.Content = statu;
            // An owner that has not been shown yet cannot own a dialog.
            if (owner != null && owner.IsVisible) notice.Owner = owner;
            else notice.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            return notice.ShowDialog();
        }

        #endregion

        #region File

        /// <summary>
        /// 显示打开文件对话框，未指定过滤器时为 PDF 与 PRILAVEL 文件
        /// </summary>
        internal static bool ShowOpenFileDialog(bool multiselect, out string[] fileNames, string filter = "")
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                Multiselect = multiselect,
                Filter = string.IsNullOrEmpty(filter) ? "PDF, PRILAVEL(*.pdf;*.prilavel)|*.pdf;*.prilavel" : filter
            };
            // FileNames is read even after cancel, when it is an empty array, so the out value is
            // never null.
            bool result = dialog.ShowDialog() == true;
            fileNames = dialog.FileNames;
            return result;
        }

        /// <summary>
        /// 将文件读入内存，不占用文件；无法读取时提示并返回 null
        /// </summary>
        internal static async Task<Stream> LoadFileStream(Window owner, string fullName)
        {
            try
            {
                // Reading every byte at once releases the file at once, so it is not locked while
                // the stream is used.
                return new MemoryStream(await File.ReadAllBytesAsync(fullName));
            }
            catch
            {
                // Any read failure shows a notice and gives null, so callers must check for null.
                ShowNoticeOK(owner, Application.Current.Resources["Text.CannotOpenFile"].ToString(), Application.Current.Resources["Text.FileDamaged"].ToString().Replace("%name%", Path.GetFileName(fullName)), "ok");
                return null;
            }
        }

        /// <summary>
        /// 文件封面，无封面时为文件类型图标
        /// </summary>
        internal static ImageSource GetFileCover(bool isBigStyle, FileType type, BitmapSource cover)
        {
            if (cover != null) return cover;
            // Any type other than PDF and PRILAVEL gets the unknown-file icon.
            string key = type == FileType.PDF ? "Image.FilePDF" : type == FileType.PRILAVEL ? "Image.FilePRILAVEL" : "Image.FileUnknow";
            return (ImageSource)Application.Current.Resources[key];
        }

        #endregion

        #region Image

        /// <summary>
        /// 生成二维码，size 为最小像素宽度
        /// </summary>
        internal static System.Drawing.Bitmap GetQRCode(string data, int size, int margin, System.Drawing.Color light, System.Drawing.Color dark)
        {
            QRCodeData qrCodeData = QRCodeGenerator.GenerateQrCode(data, QRCodeGenerator.ECCLevel.Q);
            int modules = qrCodeData.ModuleMatrix.Count;
            // Pixels per module are rounded up and at least 1, so the image is never narrower than
            // size. For example, size 100 with 29 modules gives 4 px each, which is 116 px. Any
            // positive margin only switches the quiet zone on. Colours are passed as R, G, B, A.
            byte[] png = new PngByteQRCode(qrCodeData).GetGraphic(Math.Max(1, (size + modules - 1) / modules),
                new[] { dark.R, dark.G, dark.B, dark.A }, new[] { light.R, light.G, light.B, light.A }, margin > 0);
            // A GDI+ Bitmap made from a stream needs that stream for its whole life, so the stream
            // is not disposed.
            return new System.Drawing.Bitmap(new MemoryStream(png));
        }

        internal static BitmapSource ConvertBitmapToImageSource(System.Drawing.Bitmap bitmap)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                return Entitys.BackgroundAction.BytesToBitmapImage(stream.ToArray());
            }
        }

        internal static System.Drawing.Bitmap ConvertImageSourceToBitmap(BitmapSource source)
        {
            MemoryStream stream = new MemoryStream();
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(source));
            encoder.Save(stream);
            // The stream stays open for the same reason as in GetQRCode.
            return new System.Drawing.Bitmap(stream);
        }

        /// <summary>
        /// 灰度图
        /// </summary>
        internal static FormatConvertedBitmap ConvertToGrayBitmapSource(BitmapSource source)
        {
            // Gray8 has no alpha channel, so transparency is not kept.
            return new FormatConvertedBitmap(source, PixelFormats.Gray8, null, 0);
        }

        /// <summary>
        /// 页面九宫格的中心点，[行][列]
        /// </summary>
        internal static Point[][] GetWaterMarkCenter(int width, int height)
        {
            // For width 600 the column centres are 100, 300 and 500. Rows are taken from height
            // the same way.
            return Enumerable.Range(0, 3).Select(row => Enumerable.Range(0, 3)
                .Select(column => new Point(width * (2 * column + 1) / 6.0, height * (2 * row + 1) / 6.0)).ToArray()).ToArray();
        }

        #endregion

        #region Text

        /// <summary>GB2312 一级汉字各拼音首字母的起始编码</summary>
        private static readonly int[] pinyinStarts = { 0xB0A1, 0xB0C5, 0xB2C1, 0xB4EE, 0xB6EA, 0xB7A2, 0xB8C1, 0xB9FE, 0xBBF7, 0xBFA6, 0xC0AC, 0xC2E8, 0xC4C3, 0xC5B6, 0xC5BE, 0xC6DA, 0xC8BB, 0xC8F6, 0xCBFA, 0xCDDA, 0xCEF4, 0xD1B9, 0xD4D1 };
        /// <summary>
        /// This has one letter per entry of pinyinStarts, in the same order. I, U and V are left
        /// out because no pinyin syllable starts with them.
        /// </summary>
        private const string pinyinInitials = "ABCDEFGHJKLMNOPQRSTWXYZ";

        /// <summary>
        /// 首字母：拉丁字母取大写，汉字取拼音首字母，其它为 "#"
        /// </summary>
        internal static string GetInitial(string firstChar)
        {
            // Only the first character is used. An empty string throws.
            char c = firstChar[0];
            if (c < 128) return char.IsLetter(c) ? char.ToUpperInvariant(c).ToString() : "#";
            // On .NET the GB2312 code page is only available after this provider is registered.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            byte[] bytes = Encoding.GetEncoding("GB2312").GetBytes(c.ToString());
            // A character that does not encode to two bytes gets 0, which gives "#".
            int code = bytes.Length == 2 ? bytes[0] << 8 | bytes[1] : 0;
            // B0A1–D7F9 is the level-1 hanzi range. Level-2 hanzi give "#". FindLastIndex picks
            // the last start not above code; for example 0xB0C5 gives "B".
            return code < pinyinStarts[0] || code > 0xD7F9 ? "#" : pinyinInitials[Array.FindLastIndex(pinyinStarts, s => code >= s)].ToString();
        }

        internal static bool RegularVerify(string input, string pattern)
        {
            return Regex.IsMatch(input, pattern);
        }

        /// <summary>
        /// 本机活动网卡的 MAC 地址
        /// </summary>
        internal static string GetMachingInfo()
        {
            // This takes the first adapter in enumeration order that is up and not loopback. With
            // none, the result is an empty string. The address is hex digits with no separators.
            NetworkInterface adapter = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
            return adapter?.GetPhysicalAddress().ToString() ?? string.Empty;
        }

        #endregion

        #region Control

        /// <summary>
        /// 创建图标切换按钮并加入父容器
        /// </summary>
        internal static ToggleButton JoinButton(string name, string toolTip, Thickness margin, Style style, Panel parent, RoutedEventHandler click, IcoButtonExtensionProperty ico)
        {
            ToggleButton button = new ToggleButton { Name = name, ToolTip = toolTip, Margin = margin, Style = style };
            // An icon key missing from the resources sets the icon to null.
            button.SetValue(Property.Ico1Property, Application.Current.Resources["Ico." + ico.IcoName] as StreamGeometry);
            button.Click += click;
            parent.Children.Add(button);
            return button;
        }

        #endregion

        #region App

        private static bool closing;

        /// <summary>
        /// 关闭程序（只执行一次）
        /// </summary>
        internal static Task TryUpdataAndCloseAppAsync()
        {
            // Later calls do nothing; nothing is awaited, so the task is already complete.
            if (!closing)
            {
                closing = true;
                Application.Current.Shutdown();
            }
            return Task.CompletedTask;
        }

        #endregion
    }
}
