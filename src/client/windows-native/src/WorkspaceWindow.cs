/*
 * Hosts the workspace web page in a WebView2 control and shows an update notice when a newer
 * release exists. Every navigation and new-window request goes through Inside. Inside lets
 * workspace URLs load and hands allowed external links to the system shell while the view itself
 * stays put. After each successful navigation, the page's theme script result is applied to the
 * native window. On load, the newest catalog version is compared with the installed and dismissed
 * versions, and LaterClick records the dismissal. Preview mode builds only the UI.
 */
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using System.Windows;
using Microsoft.Web.WebView2.Wpf;

namespace RelanceFX;

public partial class WorkspaceWindow : Window
{
    /// <summary>
    /// ToString(3) keeps major.minor.build, for example 2.0.1, which is the form compared with
    /// catalog versions.
    /// </summary>
    public static string InstalledVersion { get; } = typeof(WorkspaceWindow).Assembly.GetName().Version!.ToString(3);
    /// <summary>
    /// Holds the version shown in the notice and stays null until a notice appears, so LaterClick
    /// then dismisses nothing.
    /// </summary>
    string? _notice;

    public WorkspaceWindow(bool preview)
    {
        InitializeComponent(); NativeWindowIdentity.Attach(this); Updates.Content = IconActions.Content("Mises à jour", "\uE895");
        // Preview stops here, before any WebView2 setup, navigation or update check.
        if (preview) return;
        // Le dossier d'installation peut être en lecture seule.
        View.CreationProperties = new CoreWebView2CreationProperties { UserDataFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WelteLor", "RelanceFX", "WebView2") };
        // External links are opened by the shell inside Inside but still cancelled here, so the
        // view never leaves the workspace.
        View.NavigationStarting += (_, e) => e.Cancel = !Inside(e.Uri);
        View.CoreWebView2InitializationCompleted += (_, ready) =>
        {
            // Handled suppresses WebView2's own popup; internal targets load in this view instead.
            // The handler is attached only on success because CoreWebView2 is unusable otherwise.
            if (ready.IsSuccess) View.CoreWebView2.NewWindowRequested += (_, e) => { e.Handled = true; if (Inside(e.Uri)) View.CoreWebView2.Navigate(e.Uri); };
        };
        View.NavigationCompleted += async (_, e) =>
        {
            // ExecuteScriptAsync returns the result JSON-encoded, so it is deserialized to a plain
            // string before use.
            if (e.IsSuccess) NativeTheme.Apply(JsonSerializer.Deserialize<string>(await View.ExecuteScriptAsync(NativeAppearancePolicy.ThemeScript)));
        };
        View.Source = new Uri(WorkspaceUrlPolicy.Entry);
        Loaded += async (_, _) =>
        {
            // Any failure, such as the network or an InvalidDataException from the catalog, leaves
            // the notice hidden.
            try
            {
                // Element 0 is the newest release because the catalog is ordered newest first.
                var latest = (await ReleaseDownloads.Catalog())[0].Version;
                if (!NativeAppearancePolicy.ShowUpdate(InstalledVersion, latest, NativeUiState.DismissedVersion())) return;
                _notice = latest; NoticeText.Text = $"RelanceFX {latest} est disponible."; Notice.Visibility = Visibility.Visible;
            }
            catch { }
        };
    }

    /// <summary>Garde les liens de l'espace de travail; ouvre les liens externes autorisés avec le système.</summary>
    private static bool Inside(string uri)
    {
        if (WorkspaceUrlPolicy.Internal(uri)) return true;
        // Links that are neither internal nor allowed external are refused without opening
        // anything.
        if (WorkspaceUrlPolicy.External(uri))
            try { Process.Start(new ProcessStartInfo(uri) { UseShellExecute = true }); } catch { }
        return false;
    }

    private void UpdatesClick(object sender, RoutedEventArgs e) => new UpdatesWindow { Owner = this }.ShowDialog();
    /// <summary>
    /// The dismissed version is stored so that ShowUpdate hides the notice for that version on
    /// later launches.
    /// </summary>
    private void LaterClick(object sender, RoutedEventArgs e) { if (_notice is not null) NativeUiState.Dismiss(_notice); Notice.Visibility = Visibility.Collapsed; }
}
