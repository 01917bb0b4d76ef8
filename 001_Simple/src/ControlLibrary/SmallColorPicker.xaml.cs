/*
 * Lists every public static Color property of the Colors class in colorList and keeps the list's
 * selection and the SelectedColor dependency property in step. A pick in the list goes through
 * colorList_SelectionChanged into SelectedColor. Any change of SelectedColor, whether from code or
 * from the list, runs OnSelectedColorChanged, which moves the list selection and raises the
 * bubbling ColorChanged event.
 */
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Simple.ControlLibrary
{
    // A small colour picker: a list of the named colours, each with its swatch.
    public partial class SmallColorPicker : UserControl
    {
        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register("SelectedColor", typeof(Color), typeof(SmallColorPicker),
                new FrameworkPropertyMetadata(Colors.White, OnSelectedColorChanged));

        public static readonly RoutedEvent ColorChangedEvent =
            EventManager.RegisterRoutedEvent("ColorChanged", RoutingStrategy.Bubble,
                typeof(RoutedPropertyChangedEventHandler<Color>), typeof(SmallColorPicker));

        public SmallColorPicker()
        {
            InitializeComponent();

            // Reflection over Colors gives one entry per named colour, keyed by the property name,
            // so each item is a name and Color pair.
            colorList.ItemsSource = typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .ToDictionary(p => p.Name, p => (Color)p.GetValue(null));
            // This runs after ItemsSource is filled, so the default White can be matched against
            // the items.
            colorList.SelectedValue = SelectedColor;
        }

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        // Raised whenever SelectedColor changes, whether the user or code changed it.
        public event RoutedPropertyChangedEventHandler<Color> ColorChanged
        {
            add { AddHandler(ColorChangedEvent, value); }
            remove { RemoveHandler(ColorChangedEvent, value); }
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (SmallColorPicker)d;
            // A colour that isn't a named one is still held; the list then shows no selection.
            picker.colorList.SelectedValue = e.NewValue;
            picker.RaiseEvent(new RoutedPropertyChangedEventArgs<Color>((Color)e.OldValue, (Color)e.NewValue, ColorChangedEvent));
        }

        private void colorList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null SelectedValue (no selection) is skipped, so the colour isn't cleared. The
            // setter re-enters through OnSelectedColorChanged, which writes the same value back to
            // the list.
            if (colorList.SelectedValue is Color)
                SelectedColor = (Color)colorList.SelectedValue;
        }
    }
}
