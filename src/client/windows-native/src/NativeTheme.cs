/*
 * Resolves a requested theme, writes the matching brushes into the application resources and
 * raises Changed so listeners can restyle. Apply normalizes the mode, maps system to light or dark
 * from the user's Windows app setting, and skips all work when the resolved mode is unchanged
 * after the first call. Current holds the resolved mode, so it is never system.
 * Application.Current must exist before the first call.
 */
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;

namespace RelanceFX;

public static class NativeTheme
{
    public static string Current { get; private set; } = "dark";
    /// <summary>
    /// Forces the first call to write brushes even when the resolved mode equals Current's initial
    /// dark.
    /// </summary>
    private static bool _applied;
    public static event Action? Changed;

    public static void Apply(string? mode)
    {
        mode = NativeAppearancePolicy.Theme(mode);
        if (mode == "system")
        {
            // A missing key or value yields the default 1 or null, both resolving to light; only a
            // stored 0 gives dark.
            mode = Registry.GetValue(
                @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Themes\Personalize",
                "AppsUseLightTheme",
                1) is 0 ? "dark" : "light";
        }
        if (_applied && mode == Current) return;
        Current = mode;
        _applied = true;
        var palette = mode == "light" ? new[] {
            "#FFFFFF", "#F1F3F7", "#101820", "#48535D", "#B7C3CD",
            "#DCF0FA", "#C6E6F6", "#006885" } : mode == "grey" ? new[] {
            "#0F1214", "#20252A", "#F2F5F7", "#C4CFD7", "#3B4147",
            "#30434F", "#405C6B", "#ADCFE1" } : new[] {
            "#000000", "#171A1C", "#F4F6F7", "#BFC7CC", "#383C40",
            "#263E4A", "#365565", "#95CFEF" };
        // Keys and palette entries pair by position, so both arrays must keep the same length and
        // order. Assigning new brushes replaces the entries, which updates elements bound to these
        // keys dynamically, such as the release cards.
        var keys = new[] { "WindowBrush", "SurfaceBrush", "TextBrush",
            "MutedBrush", "OutlineBrush", "ButtonBrush", "HoverBrush", "AccentBrush" };
        for (var i = 0; i < keys.Length; ++i)
            Application.Current.Resources[keys[i]] = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString(palette[i]));
        // Only light has its own installed colours; grey shares the dark set.
        var installed = mode == "light" ? new[] { "#EDF7EF", "#206735", "#D2ECD9" }
            : new[] { "#162419", "#79C98C", "#21452A" };
        Application.Current.Resources["InstalledSurfaceBrush"] =
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(installed[0]));
        Application.Current.Resources["InstalledTextBrush"] =
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(installed[1]));
        Application.Current.Resources["InstalledBadgeBrush"] =
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(installed[2]));
        // Raised after every brush is in place, so handlers see the new resources and Current
        // together.
        Changed?.Invoke();
    }
}
