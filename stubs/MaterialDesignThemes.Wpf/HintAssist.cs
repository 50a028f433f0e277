// Stand-in for the MaterialDesignThemes.Wpf package (not served here): the attached Hint
// property the program sets on inputs. It only stores the value; nothing shows it.
using System.Windows;

namespace MaterialDesignThemes.Wpf
{
    public static class HintAssist
    {
        public static readonly DependencyProperty HintProperty = DependencyProperty.RegisterAttached(
            "Hint", typeof(object), typeof(HintAssist), new FrameworkPropertyMetadata(null));

        public static object GetHint(DependencyObject element) => element.GetValue(HintProperty);

        public static void SetHint(DependencyObject element, object value) => element.SetValue(HintProperty, value);
    }
}
