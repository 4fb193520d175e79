// Stand-in for the Syncfusion WPF controls, licensing and skin manager used by AViewer.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.Windows.Shared")]
[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.Windows.Tools.Controls")]
[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.Windows.Controls.Input")]

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        internal static string Key;

        /// <summary>Keeps the key; nothing is checked.</summary>
        public static void RegisterLicense(string licenseKey) => Key = licenseKey;
    }
}

namespace Syncfusion.SfSkinManager
{
    public static class SfSkinManager
    {
        public static bool ApplyStylesOnApplication { get; set; }
    }
}

namespace Syncfusion.Windows.Shared
{
    public static class StringExtensions
    {
        public static bool IsNullOrWhiteSpace(this string value) => string.IsNullOrWhiteSpace(value);
    }

    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> execute;

        public DelegateCommand(Action<T> execute) { this.execute = execute; }

        public event EventHandler CanExecuteChanged { add { } remove { } }
        public bool CanExecute(object parameter) => true;
        public void Execute(object parameter) => execute((T)parameter);
    }

    /// <summary>A text box for whole numbers whose text follows <see cref="Value"/> (empty for null), kept at most <see cref="MaxValue"/>.</summary>
    public class IntegerTextBox : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(long?), typeof(IntegerTextBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((IntegerTextBox)d).ShowValue(),
                (d, v) => v is long l && l > ((IntegerTextBox)d).MaxValue ? ((IntegerTextBox)d).MaxValue : v));

        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(nameof(MaxValue), typeof(long), typeof(IntegerTextBox),
            new PropertyMetadata(long.MaxValue, (d, e) => d.CoerceValue(ValueProperty)));

        public long? Value
        {
            get => (long?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public long MaxValue
        {
            get => (long)GetValue(MaxValueProperty);
            set => SetValue(MaxValueProperty, value);
        }

        private void ShowValue()
        {
            string text = Value?.ToString() ?? "";
            if (Text != text && !(Text.Length == 0 && Value == 0)) Text = text;
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            e.Handled = !e.Text.All(c => char.IsDigit(c) || c == '-');
            base.OnPreviewTextInput(e);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (long.TryParse(Text, out long value)) Value = value;
            else if (Text.Length == 0) Value = 0;
        }
    }

    /// <summary>A date picker whose value is the nullable <see cref="DateTime"/>.</summary>
    public class DateTimeEdit : DatePicker
    {
        public static readonly DependencyProperty DateTimeProperty = DependencyProperty.Register(nameof(DateTime), typeof(System.DateTime?), typeof(DateTimeEdit),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) =>
            {
                var edit = (DateTimeEdit)d;
                edit.SelectedDate = (System.DateTime?)e.NewValue;
                edit.DateTimeChanged?.Invoke(d, e);
            }));

        public System.DateTime? DateTime
        {
            get => (System.DateTime?)GetValue(DateTimeProperty);
            set => SetValue(DateTimeProperty, value);
        }

        public event PropertyChangedCallback DateTimeChanged;

        protected override void OnSelectedDateChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectedDateChanged(e);
            if (SelectedDate?.Date != DateTime?.Date) DateTime = SelectedDate;
        }
    }
}

namespace Syncfusion.Windows.Tools.Controls
{
    public class SelectedBrushChangedEventArgs : EventArgs
    {
        public Brush OldBrush { get; internal set; }
    }

    /// <summary>A grid of colour swatches; a click picks <see cref="Color"/>.</summary>
    public class ColorPickerPalette : UserControl
    {
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(nameof(Color), typeof(Color), typeof(ColorPickerPalette),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) =>
                ((ColorPickerPalette)d).SelectedBrushChanged?.Invoke(d, new SelectedBrushChangedEventArgs
                {
                    OldBrush = new SolidColorBrush((Color)e.OldValue)
                })));

        public ColorPickerPalette()
        {
            var grid = new UniformGrid { Columns = 8 };
            foreach (var color in new[] { Colors.Black, Colors.DimGray, Colors.Gray, Colors.Silver, Colors.White, Colors.Brown, Colors.Red, Colors.OrangeRed,
                Colors.Orange, Colors.Gold, Colors.Yellow, Colors.YellowGreen, Colors.Green, Colors.Teal, Colors.Cyan, Colors.DodgerBlue,
                Colors.Blue, Colors.Navy, Colors.Indigo, Colors.Purple, Colors.Magenta, Colors.HotPink, Colors.Pink, Colors.Tan })
            {
                var swatch = new Button { Background = new SolidColorBrush(color), Width = 18, Height = 18, Margin = new Thickness(1) };
                swatch.Click += (s, e) => Color = color;
                grid.Children.Add(swatch);
            }
            Content = grid;
        }

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public event EventHandler<SelectedBrushChangedEventArgs> SelectedBrushChanged;
    }
}

namespace Syncfusion.Windows.Controls.Input
{
    /// <summary>A range control shown and dragged like a slider.</summary>
    public class SfRangeSlider : RangeBase
    {
        public static readonly DependencyProperty OrientationProperty = Slider.OrientationProperty.AddOwner(typeof(SfRangeSlider));

        static SfRangeSlider()
        {
            // A slider in the template; the value is bound last, so the range is set when it arrives.
            var slider = new FrameworkElementFactory(typeof(Slider));
            foreach (var property in new[] { MinimumProperty, MaximumProperty, SmallChangeProperty, LargeChangeProperty, OrientationProperty, ValueProperty })
                slider.SetBinding(property, new Binding(property.Name) { RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay });
            TemplateProperty.OverrideMetadata(typeof(SfRangeSlider), new FrameworkPropertyMetadata(new ControlTemplate(typeof(SfRangeSlider)) { VisualTree = slider }));
        }

        public Orientation Orientation
        {
            get => (Orientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }
    }
}
