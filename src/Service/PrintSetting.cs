using System.Drawing.Printing;
using System.Printing;

namespace AViewer.Service
{
    /// <summary>
    /// 打印设置（打印对话框填写，PrintService读取）
    /// </summary>
    internal class PrintSetting
    {
        public PrintQueue PrintQueue { get; set; }
        public PrintTicket PrintTicket { get; set; }
        public string PrinterName => PrintQueue.FullName;
        /// <summary>
        /// 保持页面方向（不随纸张方向旋转）
        /// </summary>
        public bool HoldViewOrientation { get; set; }
        public bool PrintPause { get; set; }
        public bool PrintCancel { get; set; }
        /// <summary>
        /// 正在打印的页在本次打印页中的序号（从0开始）
        /// </summary>
        public int CurrentPrintIndex { get; set; }
        /// <summary>
        /// 打开打印对话框时的当前页（从1开始），打印当前页时使用
        /// </summary>
        public int CurrentPageNumber { get; set; } = 1;
        public PrintRange PrintRange { get; set; } = PrintRange.AllPages;
        /// <summary>
        /// 打印指定页时的页码（从1开始）
        /// </summary>
        public int[] PageRange { get; set; } = new int[0];
        public PrintPageCode PrintPageCode { get; } = new PrintPageCode();
    }

    /// <summary>
    /// 页码设置
    /// </summary>
    internal class PrintPageCode
    {
        public bool AddCode { get; set; }
        /// <summary>
        /// 页码模板，{0} 为页码，{1} 为最后一页的页码
        /// </summary>
        public string Template { get; set; } = "{0}";
        /// <summary>
        /// 起始页码
        /// </summary>
        public int StartNumber { get; set; } = 1;
        /// <summary>
        /// 从打印的第几页起加页码（从1开始），之前的页无页码
        /// </summary>
        public int FromPage { get; set; } = 1;
        public System.Drawing.Font Font { get; set; }
        /// <summary>
        /// 页码位置：行号*10+列号（11–13 页眉，21–23 页脚）
        /// </summary>
        public int Position { get; set; } = 22;
    }
}
