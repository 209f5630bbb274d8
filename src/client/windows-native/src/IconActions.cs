/*
 * Builds a horizontal glyph-plus-label panel and wraps it in a button whose click runs a supplied
 * action, with the label reused as tooltip.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RelanceFX;

public static class IconActions
{
    /// <summary>
    /// The glyph comes first with a 9-unit right gap before the label, and the label wraps when the
    /// row runs out of width.
    /// </summary>
    public static StackPanel Content(string label, string glyph)
    {
        var row = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        row.Children.Add(new TextBlock
        {
            Text = glyph,
            FontFamily = new FontFamily("Segoe MDL2 Assets"),
            FontSize = 16,
            Margin = new Thickness(0, 0, 9, 0),
            VerticalAlignment = VerticalAlignment.Center
        });
        row.Children.Add(new TextBlock { Text = label, VerticalAlignment = VerticalAlignment.Center, TextWrapping = TextWrapping.Wrap });
        return row;
    }

    public static Button Create(string label, string glyph, Action action)
    {
        var button = new Button { Content = Content(label, glyph), ToolTip = label };
        // Sender and event arguments are dropped, so the action cannot tell which button raised
        // it.
        button.Click += (_, _) => action();
        return button;
    }
}
