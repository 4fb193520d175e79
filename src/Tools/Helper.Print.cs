using AViewer.Service;
using System.Drawing;

namespace AViewer.Tools
{
    internal static partial class Helper
    {
        /// <summary>
        /// 打印页的页码文本：从“起始页”起按起始页码编号（{0} 页码，{1} 最后一页的页码），之前的页无页码
        /// </summary>
        /// <param name="currentPrintIndex">本次打印页中的序号（从0开始）</param>
        /// <param name="total">本次打印的页数</param>
        internal static string GetPrintPageCode(int currentPrintIndex, int total, PrintSetting setting)
        {
            // Example: FromPage 3, StartNumber 1, 10 pages: the third printed page shows "1" and
            // the last page number is 1 + 10 - 3 = 8.
            PrintPageCode code = setting.PrintPageCode;
            int page = currentPrintIndex + 1 - code.FromPage;
            // Pages before FromPage get no page code.
            if (page < 0) return string.Empty;
            return string.Format(code.Template, code.StartNumber + page, code.StartNumber + total - code.FromPage);
        }

        /// <summary>
        /// 页码的绘制点（文字左上角）：位置 11–13 为页眉左中右，21–23 为页脚左中右；
        /// 按宽 margins、高 margins/2 的文字留出页边距
        /// </summary>
        internal static PointF GetPrintPageCodePoint(int position, Rectangle pageBounds, float margins)
        {
            // position % 10 gives 1, 2 or 3. With width 600 and margins 50 the step is (600 - 150)
            // / 2 = 225, so x is 50, 275 or 500.
            float x = pageBounds.Left + margins + (pageBounds.Width - 3 * margins) * (position % 10 - 1) / 2;
            // Tens digit 1 is the header. Any other tens digit is placed as a footer.
            float y = position / 10 == 1 ? pageBounds.Top + margins : pageBounds.Bottom - margins * 1.5f;
            return new PointF(x, y);
        }
    }
}
