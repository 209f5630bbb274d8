/*
 * Renders one catalogue release as a bordered card with version, badges, size and three action
 * buttons. Colours come through resource references, so a theme switch repaints cards already on
 * screen. The grid has a flexible title column, a fixed 85-unit size column and an auto-width
 * actions column; below 920 units of width the actions move to a second row spanning all three
 * columns.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace RelanceFX;

public sealed class ReleaseHistoryCard : Border
{
    public bool IsInstalled { get; }
    public bool IsLatest { get; }
    private readonly Grid _layout = new();
    private readonly WrapPanel _actions = new();
    private bool? _narrow;

    public ReleaseHistoryCard(NativeRelease release, string installed, bool latest,
        Action<NativeRelease> download, Action<NativeRelease> browser, Action<string> copy)
    {
        // Compares version strings exactly rather than as parsed versions.
        IsInstalled = release.Version == installed;
        IsLatest = latest;
        // The automation id derives from the version, which ReadCatalog keeps unique within one
        // catalogue.
        AutomationProperties.SetAutomationId(this, "release-" + release.Version);
        CornerRadius = new CornerRadius(8);
        Padding = new Thickness(10, 8, 10, 8);
        Margin = new Thickness(0, 0, 0, 7);
        BorderThickness = new Thickness(1);
        // Installed cards switch to the installed surface brush and use the installed text brush
        // as their border.
        SetResourceReference(BackgroundProperty, IsInstalled ? "InstalledSurfaceBrush" : "SurfaceBrush");
        SetResourceReference(BorderBrushProperty, IsInstalled ? "InstalledTextBrush" : "OutlineBrush");
        _layout.ColumnDefinitions.Add(new ColumnDefinition());
        _layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(85) });
        _layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        _layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        _layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        var title = new WrapPanel { VerticalAlignment = VerticalAlignment.Center };
        title.Children.Add(new TextBlock
        {
            Text = release.Version, FontSize = 14, FontWeight = FontWeights.Bold,
            Margin = new Thickness(0, 0, 6, 0), VerticalAlignment = VerticalAlignment.Center
        });
        if (IsInstalled) title.Children.Add(Badge("installée", true));
        if (latest) title.Children.Add(Badge("dernière", false));
        _layout.Children.Add(title);
        // Size in decimal megabytes with one decimal; e.g. 52,428,800 bytes shows as 52.4, with
        // separators following the current culture.
        var size = new TextBlock { Text = $"{release.Size / 1_000_000.0:N1} Mo", FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(size, 1);
        _layout.Children.Add(size);
        // The callbacks receive this release, or only its URL for copying; the card performs none
        // of the actions itself.
        Add("Télécharger", "\uE896", () => download(release));
        Add("Télécharger avec le navigateur", "\uE8A7", () => browser(release));
        Add("Copier le lien", "\uE8C8", () => copy(release.Url));
        Grid.SetColumn(_actions, 2);
        _layout.Children.Add(_actions);
        Child = _layout;
    }

    /// <summary>
    /// The installed badge sets an inherited foreground for its text; the other keeps default text
    /// over the outline brush.
    /// </summary>
    private static Border Badge(string label, bool installed)
    {
        var badge = new Border { CornerRadius = new CornerRadius(9),
            Padding = new Thickness(6, 3, 6, 3), Margin = new Thickness(0, 0, 5, 0),
            Child = new TextBlock { Text = label, FontSize = 11 } };
        badge.SetResourceReference(BackgroundProperty, installed ? "InstalledBadgeBrush" : "OutlineBrush");
        if (installed) badge.SetResourceReference(TextBlock.ForegroundProperty, "InstalledTextBrush");
        return badge;
    }

    private void Add(string label, string icon, Action action)
    {
        var button = IconActions.Create(label, icon, action);
        // During construction the card has no parent, so the style must come from its own or the
        // application's resources, otherwise FindResource throws.
        button.Style = (Style)FindResource("ReleaseActionButton");
        // Gives screen readers the plain label, since the button content is a panel rather than
        // text.
        AutomationProperties.SetName(button, label);
        _actions.Children.Add(button);
    }

    protected override void OnRenderSizeChanged(SizeChangedInfo info)
    {
        base.OnRenderSizeChanged(info);
        // _narrow starts null so the first size change always places the actions; later changes
        // act only when the width crosses 920.
        var narrow = info.NewSize.Width < 920;
        if (_narrow == narrow) return;
        _narrow = narrow;
        // Stacking preserves every label and control at minimum window width;
        // horizontal scrolling would strand controls off-screen at 125 % DPI.
        Grid.SetRow(_actions, narrow ? 1 : 0);
        Grid.SetColumn(_actions, narrow ? 0 : 2);
        Grid.SetColumnSpan(_actions, narrow ? 3 : 1);
        _actions.Margin = narrow ? new Thickness(0, 5, 0, 0) : new Thickness(0);
    }
}
