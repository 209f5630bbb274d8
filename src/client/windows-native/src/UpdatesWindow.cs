/*
 * Shows the installed version, the release catalog and actions on the newest release, and hands
 * the actual work to ReleaseUserActions. A preview list renders at once; otherwise the catalog is
 * fetched when the window loads and again on Actualiser. The _busy flag keeps refreshes, installs
 * and downloads from overlapping: each returns immediately if another is running. Installs and
 * downloads also disable the action and history panels until they finish. History cards call back
 * into the same download, browser and copy methods used for the latest release.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace RelanceFX;

public partial class UpdatesWindow : Window
{
    /// <summary>
    /// _latest is set by Render to the first catalog entry. _downloadedFile keeps the path from the
    /// last successful download-only run for ShowFileClick.
    /// </summary>
    NativeRelease? _latest; bool _busy; string? _downloadedFile;
    public UpdatesWindow(IReadOnlyList<NativeRelease>? preview = null)
    {
        InitializeComponent(); Installed.Text = $"Version installée : {WorkspaceWindow.InstalledVersion}"; NativeWindowIdentity.Attach(this);
        Install.Content = IconActions.Content("Télécharger et installer", "\uE896"); OpenBrowser.Content = IconActions.Content("Télécharger avec le navigateur", "\uE8A7");
        CopyLatest.Content = IconActions.Content("Copier le lien", "\uE8C8"); OpenApplication.Content = IconActions.Content("Ouvrir l’application", "\uE8A7"); Reload.Content = IconActions.Content("Actualiser", "\uE72C");
        // Picks one action column below 720 pixels of width, two below 960 and three otherwise;
        // for example, 800 gives two.
        SizeChanged += (_, _) => Actions.Columns = ActualWidth < 720 ? 1 : ActualWidth < 960 ? 2 : 3;
        // Caps the window at the work area minus 32 pixels per side total, but never below its
        // minimum size.
        MaxWidth = Math.Max(MinWidth, SystemParameters.WorkArea.Width - 32); MaxHeight = Math.Max(MinHeight, SystemParameters.WorkArea.Height - 32);
        if (preview is not null) Render(preview);
        else Loaded += async (_, _) => await Refresh();
    }

    private async Task Refresh()
    {
        if (_busy) return;
        _busy = true;
        // If the fetch or rendering fails, the earlier list and buttons stay in place and only the
        // summary switches to a connection message.
        try { Render(await ReleaseDownloads.Catalog()); }
        catch { Summary.Text = "Catalogue indisponible. Vérifiez votre connexion puis actualisez."; }
        finally { _busy = false; }
    }

    private void Render(IReadOnlyList<NativeRelease> releases)
    {
        // The first entry is taken as the latest. The summary suffix and the install tooltip
        // depend on whether it is newer than the installed version.
        _latest = releases[0]; var newer = _latest.NewerThan(WorkspaceWindow.InstalledVersion);
        Summary.Text = $"Dernière version : {_latest.Version}" + (newer ? " • disponible" : " • à jour");
        Install.IsEnabled = OpenBrowser.IsEnabled = true;
        Install.ToolTip = newer ? "Installer la dernière version" : "Télécharger et réinstaller la dernière version";
        CopyLatest.IsEnabled = true;
        History.Children.Clear();
        // Rebuilds the history with one card per release and flags the entry equal to _latest.
        // Cards download only, open the browser or copy a link.
        foreach (var row in releases) History.Children.Add(new ReleaseHistoryCard(row, WorkspaceWindow.InstalledVersion, row == _latest,
            row => DownloadRelease(row),
            BrowserRelease, Copy));
    }

    private async void InstallClick(object sender, RoutedEventArgs e) { if (_latest is not null) await InstallRelease(_latest); }

    private async Task InstallRelease(NativeRelease release)
    {
        if (_busy) return;
        _busy = true;
        // Both panels stay disabled until the finally block, so no second action can start
        // mid-transfer.
        Actions.IsEnabled = History.IsEnabled = false;
        Transfer.Visibility = Visibility.Visible;
        Transfer.Value = 0;
        try
        {
            ActionStatus.Text = $"Téléchargement et vérification de RelanceFX {release.Version}…";
            // stillOpen is IsLoaded, so closing the window during the download gives false and
            // nothing more happens. On true, the application shuts down while the installer runs.
            if (await ReleaseUserActions.DownloadAndInstall(release, new Progress<double>(v => Transfer.Value = v), () => IsLoaded))
            {
                ActionStatus.Text = "Installation et redémarrage de RelanceFX…";
                Application.Current.Shutdown();
            }
        }
        catch { ActionStatus.Text = "Installation non confirmée. Réessayez ou ouvrez le lien dans le navigateur."; }
        finally { _busy = false; Actions.IsEnabled = History.IsEnabled = true; Transfer.Visibility = Visibility.Collapsed; }
    }

    private void Copy(string value)
    {
        try { Clipboard.SetText(value); ActionStatus.Text = "Lien copié"; }
        catch { ActionStatus.Text = "Copie indisponible. Réessayez."; }
    }

    private async Task DownloadRelease(NativeRelease release)
    {
        if (_busy) return;
        // Hides the show-file button left over from any earlier download before the new transfer
        // starts.
        _busy = true; Actions.IsEnabled = History.IsEnabled = false; Transfer.Visibility = Visibility.Visible; Transfer.Value = 0; ShowFile.Visibility = Visibility.Collapsed;
        try
        {
            ActionStatus.Text = $"Téléchargement et vérification de RelanceFX {release.Version}…";
            // No storage root is passed, so the file lands in Downloads\RelanceFX, as the message
            // below states.
            _downloadedFile = await ReleaseUserActions.DownloadOnly(release, new Progress<double>(v => Transfer.Value = v));
            ActionStatus.Text = "Fichier vérifié dans Téléchargements\\RelanceFX. Aucune installation lancée.";
            ShowFile.Visibility = Visibility.Visible;
        }
        catch { ActionStatus.Text = "Téléchargement non confirmé. Réessayez ou copiez le lien."; }
        finally { _busy = false; Actions.IsEnabled = History.IsEnabled = true; Transfer.Visibility = Visibility.Collapsed; }
    }

    private void ShowFileClick(object sender, RoutedEventArgs e)
    {
        if (_downloadedFile is null) return;
        var info = new ProcessStartInfo("explorer.exe") { UseShellExecute = true };
        // The "/select," argument makes Explorer open the folder with the downloaded file
        // highlighted. If Explorer cannot start, the status line tells the user where to look.
        info.ArgumentList.Add("/select,");
        info.ArgumentList.Add(_downloadedFile);
        try { Process.Start(info); }
        catch { ActionStatus.Text = @"Ouvrez le dossier Téléchargements\RelanceFX."; }
    }
    private void BrowserRelease(NativeRelease release)
    {
        try { ReleaseUserActions.OpenInBrowser(release); ActionStatus.Text = "Lien ouvert dans votre navigateur."; }
        catch { ActionStatus.Text = "Ouverture indisponible. Réessayez ou copiez le lien."; }
    }
    private void BrowserClick(object sender, RoutedEventArgs e) { if (_latest is not null) BrowserRelease(_latest); }
    private void CopyClick(object sender, RoutedEventArgs e) { if (_latest is not null) Copy(_latest.Url); }
    /// <summary>
    /// Only closes this window.
    /// </summary>
    private void OpenClick(object sender, RoutedEventArgs e) => Close();
    private async void RefreshClick(object sender, RoutedEventArgs e) => await Refresh();
}
