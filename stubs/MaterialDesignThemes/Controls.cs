// Stand-in for MaterialDesignThemes (MaterialDesignThemes.Wpf): only the members this program calls.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// A panel that shows its content.
    /// </summary>
    public class Card : ContentControl
    {
    }

    /// <summary>
    /// The hint of an input; here it shows as the input's tool tip.
    /// </summary>
    public static class HintAssist
    {
        public static readonly DependencyProperty HintProperty = DependencyProperty.RegisterAttached(
            "Hint", typeof(object), typeof(HintAssist),
            new PropertyMetadata(null, (d, e) => ((FrameworkElement)d).ToolTip = e.NewValue));

        public static object GetHint(DependencyObject element)
        {
            return element.GetValue(HintProperty);
        }

        public static void SetHint(DependencyObject element, object value)
        {
            element.SetValue(HintProperty, value);
        }
    }

    public enum PackIconKind
    {
        Database
    }

    /// <summary>
    /// An icon of the given kind; it draws nothing here.
    /// </summary>
    public class PackIcon : Control
    {
        public PackIconKind Kind { get; set; }
    }
}
