using System.Windows;

namespace AViewer.Views
{
    /// <summary>
    /// BatchOperate.xaml 的交互逻辑
    /// </summary>
    public partial class BatchOperate : Window
    {
        /// <summary>
        /// Layout only; file selection is done by the FileManger control.
        /// </summary>
        public BatchOperate()
        {
            InitializeComponent();
        }
    }
}
