/*
 * Makes a dialog window draggable by its title area. The constructors store the window, and
 * optionally a view model, then look up the elements named dialogTitle and titleText and hook
 * their left-button press to DragMove. Both elements must exist, or construction throws.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AViewer.Entitys.Base
{
    /// <summary>
    /// 窗口对话框方法模型
    /// </summary>
    class BaseDialogModel<T>:BaseModel
    {
        protected T window;
        protected BaseViewModel viewerModel;
        public BaseDialogModel(T window)
            :base(window as Window)
        {
           this.window = window;
           InitializeComponent();
        }
        public BaseDialogModel(T window,BaseViewModel viewerModel)
            :base(window as Window)
        {
           this.window = window;
            this.viewerModel = viewerModel;
            InitializeComponent();
        }
        private void InitializeComponent()
        {
            Grid grid = ((window as Window).FindName("dialogTitle") as Grid);
            TextBlock textBlock = ((window as Window).FindName("titleText") as TextBlock);
            grid.PreviewMouseLeftButtonDown += Window_PreviewMouseLeftButtonDown;
            textBlock.PreviewMouseLeftButtonDown += Window_PreviewMouseLeftButtonDown;
        }

        private void Window_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            (window as Window).DragMove();
        }
    }
}
