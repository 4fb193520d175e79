using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace AViewer.Extensions
{
    /// <summary>
    /// 水印类型 ⇄ 选中状态，参数为对应的水印类型
    /// </summary>
    internal class WaterMarkTypeToBool : IValueConverter
    {
        /// <summary>
        /// Equals compares boxed values, so the parameter must be the enum member itself, not a
        /// string.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => Equals(value, parameter);
        /// <summary>
        /// Unchecking returns DoNothing, so only the checked button writes the source.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value is true ? parameter : Binding.DoNothing;
    }

    /// <summary>
    /// 水印类型 → 可见性，参数为显示时的水印类型
    /// </summary>
    internal class WaterMarkTypeToVisibility : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => Equals(value, parameter) ? Visibility.Visible : Visibility.Collapsed;
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// 颜色 → 画刷
    /// </summary>
    internal class ColorToBrush : IValueConverter
    {
        /// <summary>
        /// value must be a Color; anything else throws InvalidCastException.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => new SolidColorBrush((Color)value);
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// 长文本省略开头，只保留末尾（参数）个字符
    /// </summary>
    internal class OmitStringStart : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = value as string;
            int length = System.Convert.ToInt32(parameter);
            // The three dots are not counted in the kept tail, e.g. length 5 on "abcdefgh" gives
            // "...defgh". Null passes through.
            return text == null || text.Length <= length ? text : "..." + text.Substring(text.Length - length);
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// 角度 double ⇄ long?
    /// </summary>
    internal class AngleConvert : IValueConverter
    {
        /// <summary>
        /// Convert.ToInt64 rounds halves to even: 2.5 becomes 2 and 3.5 becomes 4.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => (long?)System.Convert.ToInt64(value);
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => System.Convert.ToDouble(value);
    }

    /// <summary>
    /// 位置类型 ⇄ 选中状态，参数为对应的位置类型
    /// </summary>
    internal class PositionTypeToBool : IValueConverter
    {
        /// <summary>
        /// Both sides are compared as Int32, so the parameter may be a string such as "3" or the
        /// enum member.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => System.Convert.ToInt32(value) == System.Convert.ToInt32(parameter);
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value is true ? System.Convert.ToInt32(parameter) : Binding.DoNothing;
    }
}
