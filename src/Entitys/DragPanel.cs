/*
 * Lets a UserControl panel be dragged within its window by a drag bar and closed by a button, both
 * found in its template once it has loaded. Pressing the bar records the pointer and the current
 * TranslateTransform offset, moving adds the pointer travel to that offset and clamps it, and
 * releasing ends the drag. Closing may first ask for confirmation, then re-enables the window
 * toolbars and empties the parent Grid.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using AViewer.Tools;
using UserControl = System.Windows.Controls.UserControl;

namespace AViewer.Entitys
{
    class DragPanel
    {
        internal UserControl component;
        internal System.Windows.Controls.Grid componentRoot;
        internal Base.BaseViewModel viewModel;

        public DragPanel(UserControl component, Base.BaseViewModel viewModel)
        {
            this.component = component;
            componentRoot = (System.Windows.Controls.Grid)this.component.Content;
            this.component.Loaded += new RoutedEventHandler(Component_Loaded);
            this.viewModel = viewModel;
        }

        virtual internal void Component_Loaded(object sender, RoutedEventArgs e)
        {
            // Template parts exist only after the template is applied, which is why the lookup
            // waits for Loaded; the template must define a Rectangle named dragBar and a Button
            // named btnClose, or these casts and calls fail.
            Rectangle dragBar = (Rectangle)component.Template.FindName("dragBar", component);
            //MouseEventParm
            dragBar.AddHandler(Rectangle.PreviewMouseDownEvent, new MouseButtonEventHandler(dragBar_PreviewMouseDown));
            dragBar.AddHandler(Rectangle.PreviewMouseMoveEvent, new MouseEventHandler(dragBar_PreviewMouseMove));
            dragBar.AddHandler(Rectangle.PreviewMouseUpEvent, new MouseButtonEventHandler(dragBar_PreviewMouseUp));
            //CloseButton
            System.Windows.Controls.Button btnClose = (System.Windows.Controls.Button)component.Template.FindName("btnClose", component);
            btnClose.AddHandler(System.Windows.Controls.Button.ClickEvent, new RoutedEventHandler(CloseClick));
        }

        Point _mouseDownPosition;//滑鼠按下點
        Point _mouseDownControlPosition;//控制項按下點
        bool _isMouseDown = false; //MouseDown
        private void dragBar_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Rectangle dragBar = (Rectangle)sender;
            _isMouseDown = true;
            // GetPosition(null) measures against the root element, so the pointer travel stays
            // correct while the panel itself moves under the pointer.
            _mouseDownPosition = e.GetPosition(null);
            TranslateTransform translate = component.RenderTransform as TranslateTransform;
            if (translate == null)
            {
                translate = new TranslateTransform();
                component.RenderTransform = translate;
            }
            _mouseDownControlPosition = new Point(translate.X, translate.Y);
            // Capture keeps move and up events arriving at the bar even when the pointer leaves
            // it.
            dragBar.CaptureMouse();
        }

        private void dragBar_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (_isMouseDown)
            {
                if (!(sender is FrameworkElement))
                    return;
                TranslateTransform translate = component.RenderTransform as TranslateTransform;
                if (translate == null)
                    return;
                // The new offset is the offset at press time plus the pointer travel, e.g. a start
                // of (10, 0) and a pointer travel of (300, 20) give (310, 20) before clamping.
                Vector diff = e.GetPosition(null) - _mouseDownPosition;
                double newXPos = _mouseDownControlPosition.X + diff.X;
                double newYPos = _mouseDownControlPosition.Y + diff.Y;
                Window window = Window.GetWindow(component);
                // Bounds are symmetric about the untranslated position: half the spare space per
                // axis minus a margin, with 13 more removed when maximized. For a 1000x800 window
                // and a 400x300 panel, X runs from -275 to 270 and Y from -205 to 225, so 310
                // becomes 270.
                double maximizedInset = (window.WindowState == WindowState.Maximized) ? 13 : 0;
                double maxRight = (window.Width - component.Width - maximizedInset) / 2 - 30;
                double maxLeft = -1 * ((window.Width - component.Width - maximizedInset) / 2 - 25);
                double maxTop = (window.Height - component.Height - maximizedInset) / 2 - 25;
                double maxBottom = -1 * ((window.Height - component.Height - maximizedInset) / 2 - 45);
                newXPos = Math.Max(maxLeft, newXPos);
                newXPos = Math.Min(maxRight, newXPos);
                newYPos = Math.Max(maxBottom, newYPos);
                newYPos = Math.Min(maxTop, newYPos);
                translate.X = newXPos;
                translate.Y = newYPos;
            }
        }

        void dragBar_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            Rectangle dragBar = (Rectangle)sender;
            _isMouseDown = false;
            dragBar.ReleaseMouseCapture();
        }

        /// <summary>
        /// With the base CheckClosePanel a dialog is shown and the panel closes only on OK; an
        /// override returning false closes at once.
        /// </summary>
        internal void CloseClick(object sender, RoutedEventArgs e)
        {
            if (CheckClosePanel())
            {
                if (Helper.ShowNoticeOKCancel(viewModel.window
                    , System.Windows.Application.Current.Resources["Text.ConfirmQuit"].ToString()
                    , System.Windows.Application.Current.Resources["Text.ConfirmQuitComment"].ToString()
                    , "ok"))
                    Close();
            }
            else
                Close();
        }

        virtual internal bool CheckClosePanel()
        {
            return true;
        }

        /// <summary>
        /// Both elements are found by name in the hosting window, and Close passes true to turn
        /// them back on.
        /// </summary>
        internal void SetWindowEnable(bool enable)
        {
            Window window = Window.GetWindow(component);
            UIElement topTools = (UIElement)window.FindName("TopTools");
            UIElement leftTools = (UIElement)window.FindName("LeftTools");
            topTools.IsEnabled = enable;
            leftTools.IsEnabled = enable;
        }

        virtual internal void Close()
        {
            SetWindowEnable(true);
            // Clearing all children of the parent Grid removes this panel and anything else placed
            // in that Grid.
            System.Windows.Controls.Grid holderGrid = ((System.Windows.Controls.Grid)component.Parent);
            holderGrid.Children.Clear();
        }
    }
}
