/*
 * Draws minimize, maximize-or-restore and close caption buttons as a horizontal row of icon
 * buttons acting on whichever window hosts the control. Once loaded, it follows the host window's
 * state so the middle glyph reflects maximized or normal, and it detaches that handler on unload.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;

namespace RelanceFX;

public sealed class WindowCaptionControls : UserControl
{
    private readonly Button _maximize;
    public WindowCaptionControls()
    {
        var panel = new StackPanel { Orientation = Orientation.Horizontal };
        panel.Children.Add(Action("Réduire", "\uE921", window => SystemCommands.MinimizeWindow(window)));
        // Toggles on the current state: a maximized window is restored, any other state is
        // maximized.
        _maximize = Action("Agrandir ou restaurer", "\uE922", window => { if (window.WindowState == WindowState.Maximized) SystemCommands.RestoreWindow(window); else SystemCommands.MaximizeWindow(window); });
        panel.Children.Add(_maximize);
        panel.Children.Add(Action("Fermer la fenêtre", "\uE8BB", window => SystemCommands.CloseWindow(window)));
        Content = panel;
        Loaded += (_, _) =>
        {
            var window = Window.GetWindow(this); if (window is null) return;
            // The cast holds because Action always sets a TextBlock as button content.
            void State(object? sender, EventArgs args) => ((TextBlock)_maximize.Content).Text = window.WindowState == WindowState.Maximized ? "\uE923" : "\uE922";
            // Calls State once right away so the glyph is correct even if the window starts
            // maximized.
            window.StateChanged += State; Unloaded += (_, _) => window.StateChanged -= State; State(null, EventArgs.Empty);
        };
    }
    private Button Action(string label, string glyph, Action<Window> execute)
    {
        var button = new Button { Content = new TextBlock { Text = glyph, FontFamily = new FontFamily("Segoe MDL2 Assets"), FontSize = 12 }, Width = 44, Height = 36, MinHeight = 36, Margin = new(0), Padding = new(0), ToolTip = label };
        AutomationProperties.SetName(button, label);
        // The window is looked up at click time, so a control outside any window does nothing when
        // clicked.
        button.Click += (_, _) => { if (Window.GetWindow(this) is Window window) execute(window); };
        return button;
    }
}
