// Stand-in for the Extended WPF Toolkit's IntegerUpDown (the toolkit isn't served here).
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    // A whole number that the buttons step by one; Value never goes below Minimum.
    public partial class IntegerUpDown : UserControl
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(int?), typeof(IntegerUpDown),
                new FrameworkPropertyMetadata(null, OnValueChanged, CoerceValue));

        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(int), typeof(IntegerUpDown),
                new FrameworkPropertyMetadata(int.MinValue, (d, e) => d.CoerceValue(ValueProperty)));

        public IntegerUpDown()
        {
            InitializeComponent();
        }

        public int? Value
        {
            get { return (int?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public int Minimum
        {
            get { return (int)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        private static object CoerceValue(DependencyObject d, object value)
        {
            int minimum = ((IntegerUpDown)d).Minimum;
            if (value != null && (int)value < minimum)
                return minimum;
            return value;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IntegerUpDown)d).textValue.Text = e.NewValue == null ? string.Empty : e.NewValue.ToString();
        }

        // Text that isn't a whole number leaves Value as it was.
        private void textValue_LostFocus(object sender, RoutedEventArgs e)
        {
            int number;
            if (int.TryParse(textValue.Text.Trim(), out number))
                Value = number;
            textValue.Text = Value == null ? string.Empty : Value.ToString();
        }

        private void up_Click(object sender, RoutedEventArgs e)
        {
            // The value always steps by a fixed 1; the toolkit's control steps by its Increment
            // property, which this stub doesn't have.
            Value = Value.GetValueOrDefault() + 1;
        }

        private void down_Click(object sender, RoutedEventArgs e)
        {
            Value = Value.GetValueOrDefault() - 1;
        }
    }
}
