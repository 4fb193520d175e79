/*
 * Declares attached properties that let XAML store two sets of icon and transform values on an
 * element, one grouped as preview mode and one as normal mode, plus a notification text and an
 * error flag. Each set holds an icon geometry, a rotation angle, a transform origin, X and Y
 * offsets and X and Y scales. The class only stores these values through the standard static Get
 * and Set pairs and computes nothing from them.
 */
using System.Windows;
using System.Windows.Media;

namespace AViewer.Extensions
{
    class Property
    {
        #region PreviewMode

        /// <summary>
        /// Ico1 stays null until a geometry is set on the element.
        /// </summary>
        public static readonly DependencyProperty Ico1Property = DependencyProperty.RegisterAttached("Ico1", typeof(StreamGeometry), typeof(Property), new PropertyMetadata(null));

        /// <summary>
        /// The default is written as (double)0 because WPF requires a default of exactly the
        /// registered type; a plain int 0 would make registration throw.
        /// </summary>
        public static readonly DependencyProperty Angle1Property = DependencyProperty.RegisterAttached("Angle1", typeof(double), typeof(Property), new PropertyMetadata((double)0));

        /// <summary>
        /// default(Point) is (0,0), so an unset origin is the element's top-left corner.
        /// </summary>
        public static readonly DependencyProperty RenderTransformOrigin1Property = DependencyProperty.RegisterAttached("RenderTransformOrigin1", typeof(Point), typeof(Property), new PropertyMetadata(default(Point)));

        /// <summary>
        /// Offsets default to 0, like the angle.
        /// </summary>
        public static readonly DependencyProperty X1Property = DependencyProperty.RegisterAttached("X1", typeof(double), typeof(Property), new PropertyMetadata((double)0));

        public static readonly DependencyProperty Y1Property = DependencyProperty.RegisterAttached("Y1", typeof(double), typeof(Property), new PropertyMetadata((double)0));

        /// <summary>
        /// Scales default to 1.0 while angle and offsets default to 0, so an element with nothing
        /// set carries identity transform values.
        /// </summary>
        public static readonly DependencyProperty ScaleX1Property = DependencyProperty.RegisterAttached("ScaleX1", typeof(double), typeof(Property), new PropertyMetadata(1.0));

        public static readonly DependencyProperty ScaleY1Property = DependencyProperty.RegisterAttached("ScaleY1", typeof(double), typeof(Property), new PropertyMetadata(1.0));

        /// <summary>
        /// The accessors take UIElement, so from code these values can be set and read only on
        /// UIElements; XAML finds them through the Set and Get name pattern.
        /// </summary>
        public static void SetIco1(UIElement element, StreamGeometry value)
        {
            element.SetValue(Ico1Property, value);
        }

        /// <summary>
        /// The cast back to the registered type holds because WPF only accepts values of that type
        /// for the property.
        /// </summary>
        public static StreamGeometry GetIco1(UIElement element)
        {
            return (StreamGeometry)element.GetValue(Ico1Property);
        }

        public static void SetAngle1(UIElement element, double value)
        {
            element.SetValue(Angle1Property, value);
        }

        public static double GetAngle1(UIElement element)
        {
            return (double)element.GetValue(Angle1Property);
        }

        public static void SetRenderTransformOrigin1(UIElement element, Point value)
        {
            element.SetValue(RenderTransformOrigin1Property, value);
        }

        /// <summary>
        /// Returns (0,0) for an element where nothing was set.
        /// </summary>
        public static Point GetRenderTransformOrigin1(UIElement element)
        {
            return (Point)element.GetValue(RenderTransformOrigin1Property);
        }

        public static void SetX1(UIElement element, double value)
        {
            element.SetValue(X1Property, value);
        }

        public static double GetX1(UIElement element)
        {
            return (double)element.GetValue(X1Property);
        }

        public static void SetY1(UIElement element, double value)
        {
            element.SetValue(Y1Property, value);
        }

        public static double GetY1(UIElement element)
        {
            return (double)element.GetValue(Y1Property);
        }

        /// <summary>
        /// ScaleX1 and ScaleY1 are separate, so X and Y scaling can differ.
        /// </summary>
        public static void SetScaleX1(UIElement element, double value)
        {
            element.SetValue(ScaleX1Property, value);
        }

        public static double GetScaleX1(UIElement element)
        {
            return (double)element.GetValue(ScaleX1Property);
        }

        public static void SetScaleY1(UIElement element, double value)
        {
            element.SetValue(ScaleY1Property, value);
        }

        public static double GetScaleY1(UIElement element)
        {
            return (double)element.GetValue(ScaleY1Property);
        }

        #endregion

        #region NormalMode

        /// <summary>
        /// The normal-mode group mirrors the preview-mode group one to one, with suffix 2 in place
        /// of 1 and the same defaults.
        /// </summary>
        public static readonly DependencyProperty Ico2Property = DependencyProperty.RegisterAttached("Ico2", typeof(StreamGeometry), typeof(Property), new PropertyMetadata(null));

        /// <summary>
        /// The explicit double cast is needed here for the same reason as for Angle1.
        /// </summary>
        public static readonly DependencyProperty Angle2Property = DependencyProperty.RegisterAttached("Angle2", typeof(double), typeof(Property), new PropertyMetadata((double)0));

        public static readonly DependencyProperty RenderTransformOrigin2Property = DependencyProperty.RegisterAttached("RenderTransformOrigin2", typeof(Point), typeof(Property), new PropertyMetadata(default(Point)));

        public static readonly DependencyProperty X2Property = DependencyProperty.RegisterAttached("X2", typeof(double), typeof(Property), new PropertyMetadata((double)0));

        public static readonly DependencyProperty Y2Property = DependencyProperty.RegisterAttached("Y2", typeof(double), typeof(Property), new PropertyMetadata((double)0));

        /// <summary>
        /// Scales default to 1.0, as in the preview-mode group.
        /// </summary>
        public static readonly DependencyProperty ScaleX2Property = DependencyProperty.RegisterAttached("ScaleX2", typeof(double), typeof(Property), new PropertyMetadata(1.0));

        public static readonly DependencyProperty ScaleY2Property = DependencyProperty.RegisterAttached("ScaleY2", typeof(double), typeof(Property), new PropertyMetadata(1.0));

        public static void SetIco2(UIElement element, StreamGeometry value)
        {
            element.SetValue(Ico2Property, value);
        }

        /// <summary>
        /// Returns null until a normal-mode icon is set.
        /// </summary>
        public static StreamGeometry GetIco2(UIElement element)
        {
            return (StreamGeometry)element.GetValue(Ico2Property);
        }

        public static void SetAngle2(UIElement element, double value)
        {
            element.SetValue(Angle2Property, value);
        }

        public static double GetAngle2(UIElement element)
        {
            return (double)element.GetValue(Angle2Property);
        }

        public static void SetRenderTransformOrigin2(UIElement element, Point value)
        {
            element.SetValue(RenderTransformOrigin2Property, value);
        }

        /// <summary>
        /// Returns (0,0) for an element where nothing was set.
        /// </summary>
        public static Point GetRenderTransformOrigin2(UIElement element)
        {
            return (Point)element.GetValue(RenderTransformOrigin2Property);
        }

        public static void SetX2(UIElement element, double value)
        {
            element.SetValue(X2Property, value);
        }

        public static double GetX2(UIElement element)
        {
            return (double)element.GetValue(X2Property);
        }

        public static void SetY2(UIElement element, double value)
        {
            element.SetValue(Y2Property, value);
        }

        public static double GetY2(UIElement element)
        {
            return (double)element.GetValue(Y2Property);
        }

        /// <summary>
        /// Values set here do not affect the preview-mode ScaleX1; the two groups are stored
        /// separately.
        /// </summary>
        public static void SetScaleX2(UIElement element, double value)
        {
            element.SetValue(ScaleX2Property, value);
        }

        public static double GetScaleX2(UIElement element)
        {
            return (double)element.GetValue(ScaleX2Property);
        }

        public static void SetScaleY2(UIElement element, double value)
        {
            element.SetValue(ScaleY2Property, value);
        }

        public static double GetScaleY2(UIElement element)
        {
            return (double)element.GetValue(ScaleY2Property);
        }

        #endregion

        #region NotifyMassage

        /// <summary>
        /// Text defaults to an empty string rather than null.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.RegisterAttached("Text", typeof(string), typeof(Property), new PropertyMetadata(""));

        public static void SetText(UIElement element, string value)
        {
            element.SetValue(TextProperty, value);
        }

        public static string GetText(UIElement element)
        {
            // A value set to null is returned as null.
            return (string)element.GetValue(TextProperty);
        }

        /// <summary>
        /// IsError defaults to false and is stored apart from Text, so setting one does not change
        /// the other.
        /// </summary>
        public static readonly DependencyProperty IsErrorProperty = DependencyProperty.RegisterAttached("IsError", typeof(bool), typeof(Property), new PropertyMetadata(false));

        /// <summary>
        /// Any bool can be set; nothing here checks it against the current Text.
        /// </summary>
        public static void SetIsError(UIElement element, bool value)
        {
            element.SetValue(IsErrorProperty, value);
        }

        /// <summary>
        /// Returns false for an element where the flag was never set.
        /// </summary>
        public static bool GetIsError(UIElement element)
        {
            return (bool)element.GetValue(IsErrorProperty);
        }

        #endregion
    }
}
