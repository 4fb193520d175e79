/*
 * Lets a WPF element be dragged with the mouse by moving its TranslateTransform. Setting the
 * EnableDragMove attached property to true hooks preview mouse down, move and up handlers on the
 * element: down records the start point and captures the mouse, move shifts the transform by the
 * mouse travel, and up ends the drag. DragDirection and the Min/Max values can limit the move to
 * one axis and a range. Drag state lives in static fields, so it is shared by all elements and
 * only one drag is tracked at a time.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace AViewer.Extensions
{
    class ControlDragExtends : DependencyObject
    {
        #region other

        /// <summary>
        /// Y轴最大值
        /// </summary>
        public static readonly DependencyProperty MaxYProperty = DependencyProperty.Register("MaxY", typeof(int), typeof(ControlDragExtends), new PropertyMetadata(int.MaxValue));
        /// <summary>
        /// X轴最大值
        /// </summary>
        public static readonly DependencyProperty MaxXProperty = DependencyProperty.Register("MaxX", typeof(int), typeof(ControlDragExtends), new PropertyMetadata(int.MaxValue));
        /// <summary>
        /// Y轴最小值
        /// </summary>
        public static readonly DependencyProperty MinYProperty = DependencyProperty.Register("MinY", typeof(int), typeof(ControlDragExtends), new PropertyMetadata(0));
        /// <summary>
        /// X轴最小值
        /// </summary>
        public static readonly DependencyProperty MinXProperty = DependencyProperty.Register("MinX", typeof(int), typeof(ControlDragExtends), new PropertyMetadata(0));
        /// <summary>
        /// 拖动方向
        /// </summary>
        public static readonly DependencyProperty DragDirectionProperty = DependencyProperty.Register("DragDirection", typeof(DragDirection), typeof(ControlDragExtends), new PropertyMetadata(DragDirection.Any));

        /// <summary>
        /// Limits are read from the dragged element itself; MaxX and MaxY default to int.MaxValue
        /// and MinX and MinY to 0, so a one-axis drag with no settings cannot go below zero.
        /// </summary>
        public static int GetMaxX(DependencyObject obj)
        {
            return (int)obj.GetValue(MaxXProperty);
        }

        public static void SetMaxX(DependencyObject obj, int value)
        {
            obj.SetValue(MaxXProperty, value);
        }

        public static int GetMaxY(DependencyObject obj)
        {
            return (int)obj.GetValue(MaxYProperty);
        }

        public static void SetMaxY(DependencyObject obj, int value)
        {
            obj.SetValue(MaxYProperty, value);
        }

        public static int GetMinX(DependencyObject obj)
        {
            return (int)obj.GetValue(MinXProperty);
        }

        public static void SetMinX(DependencyObject obj, int value)
        {
            obj.SetValue(MinXProperty, value);
        }

        public static int GetMinY(DependencyObject obj)
        {
            return (int)obj.GetValue(MinYProperty);
        }

        public static void SetMinY(DependencyObject obj, int value)
        {
            obj.SetValue(MinYProperty, value);
        }

        /// <summary>
        /// Any is the default direction, and in that mode the limits are not applied.
        /// </summary>
        public static DragDirection GetDragDirection(DependencyObject obj)
        {
            return (DragDirection)obj.GetValue(DragDirectionProperty);
        }

        public static void SetDragDirection(DependencyObject obj, DragDirection value)
        {
            obj.SetValue(DragDirectionProperty, value);
        }

        #endregion Other

        #region Drag

        /// <summary>
        /// 鼠标左击点坐标
        /// </summary>
        private static Point _mouseDownPosition;
        /// <summary>
        /// 按下鼠标时，控件坐标
        /// </summary>
        private static Point _mouseDownControlPosition;
        /// <summary>
        /// Shared by every hooked element: true from a press on any of them until the release.
        /// </summary>
        private static bool _isMouseDown = false;
        public static readonly DependencyProperty EnableDragMoveProperty =
            DependencyProperty.RegisterAttached("EnableDragMove", typeof(bool), typeof(ControlDragExtends), new PropertyMetadata(false, OnEnableDragMove));

        public static bool GetEnableDragMove(DependencyObject obj)
        {
            return (bool)obj.GetValue(EnableDragMoveProperty);
        }

        public static void SetEnableDragMove(DependencyObject obj, bool value)
        {
            obj.SetValue(EnableDragMoveProperty, value);
        }

        /// <summary>
        /// A change to true attaches the handlers and a change back to false detaches them.
        /// </summary>
        private static void OnEnableDragMove(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only FrameworkElements are handled; setting the property on other objects has no
            // effect.
            if (e.NewValue != null && d is FrameworkElement element)
            {
                // The callback runs only when the value actually changes, so handlers are added
                // once on a switch to true and removed on a switch back to false.
                if ((bool)e.NewValue)
                {
                    element.PreviewMouseDown += Element_PreviewMouseDown;
                    element.PreviewMouseMove += Element_PreviewMouseMove;
                    element.PreviewMouseUp += Element_PreviewMouseUp;
                }
                else
                {
                    element.PreviewMouseDown -= Element_PreviewMouseDown;
                    element.PreviewMouseMove -= Element_PreviewMouseMove;
                    element.PreviewMouseUp -= Element_PreviewMouseUp;
                }
            }
        }

        /// <summary>
        /// Reacts to any mouse button, not only the left one; capturing the mouse keeps move and up
        /// events coming even when the pointer leaves the element.
        /// </summary>
        private static void Element_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement ele = sender as FrameworkElement;
            _isMouseDown = true;
            //获取鼠标相对Window的坐标
            _mouseDownPosition = e.GetPosition(null);
            Console.WriteLine(_mouseDownPosition);
            // A RenderTransform that is not a TranslateTransform, such as a rotation, is replaced
            // here by a new transform with zero offset.
            TranslateTransform transform = ele.RenderTransform as TranslateTransform;
            if (transform == null)
            {
                transform = new TranslateTransform();//若为空，初始化TranslateTransform
                ele.RenderTransform = transform;//并赋值给控件的RenderTransform属性
            }
            //获取按下鼠标时，控件在Window中的坐标 
            _mouseDownControlPosition = new Point(transform.X, transform.Y);
            // 开始从Window捕获鼠标 
            ele.CaptureMouse();
        }

        /// <summary>
        /// The new offset is the start offset plus the mouse travel in window coordinates. Example:
        /// press at (100,50) with offset (10,0) and move to (130,45): travel (30,-5) gives (40,-5);
        /// with Horizontal, MinX 0 and MaxX 30, X becomes 30 and Y stays 0.
        /// </summary>
        private static void Element_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (_isMouseDown)
            {
                // If the element's transform is no longer a TranslateTransform, the move is
                // skipped.
                if (sender is not FrameworkElement ele) return;

                //获取控件RenderTransform属性  
                if (ele.RenderTransform is not TranslateTransform transform) return;

                //鼠标划过的长度和宽度
                Vector vector = e.GetPosition(null) - _mouseDownPosition;

                //计算控件坐标  
                double newX = _mouseDownControlPosition.X + vector.X;
                double newY = _mouseDownControlPosition.Y + vector.Y;
                //设置拖动方向
                switch (GetDragDirection(ele))
                {
                    // Horizontal clamps X into MinX to MaxX and keeps Y at its current value.
                    case DragDirection.Horizontal:
                        newX = Math.Max(GetMinX(ele), newX);
                        newX = Math.Min(GetMaxX(ele), newX);
                        newY = transform.Y;//设置为当前位置
                        break;
                    // Vertical clamps Y into MinY to MaxY and keeps X at its current value.
                    case DragDirection.Vertical:
                        newY = Math.Max(GetMinY(ele), newY);
                        newY = Math.Min(GetMaxY(ele), newY);
                        newX = transform.X;//设置为当前位置
                        break;
                    // Any moves both axes freely, without limits.
                    case DragDirection.Any:
                    default:
                        break;
                }

                //设置控件的Translate的坐标
                transform.X = newX;
                transform.Y = newY;
            }
        }

        private static void Element_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement ele = sender as FrameworkElement;
            // Clearing the shared flag stops later moves from shifting the element until the next
            // press.
            _isMouseDown = false;
            // 停止鼠标捕获
            ele.ReleaseMouseCapture();
        }
        #endregion Drag
    }
}
