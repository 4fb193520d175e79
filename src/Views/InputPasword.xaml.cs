namespace AViewer.Views
{
    /// <summary>
    /// InputPasword.xaml 的交互逻辑
    /// </summary>
    public partial class InputPasword : System.Windows.Window
    {
        /// <summary>
        /// Layout only; the password is entered in a plain TextBox.
        /// </summary>
        public InputPasword()
        {
            InitializeComponent();
        }
    }
}
