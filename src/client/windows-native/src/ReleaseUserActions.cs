/*
 * Runs three catalog actions: open a release link in the browser, download and launch its
 * installer, or only download it. Each first re-runs the release fields through
 * NativeRelease.Parse before any download or process start. Downloads and launches are injectable
 * delegates that default to ReleaseDownloads.Download and Process.Start.
 */
using System.Diagnostics;
using System.Text.Json;

namespace RelanceFX;
/// <summary>Actions utilisateur liées au catalogue; le lien vient toujours du manifeste validé.</summary>
public static class ReleaseUserActions
{
    /// <summary>
    /// Rebuilds version, size, hash and link as web-named JSON and passes it back through
    /// NativeRelease.Parse, discarding the result, so only an exception from Parse has any effect.
    /// </summary>
    private static void Validate(NativeRelease release) =>
        NativeRelease.Parse(JsonSerializer.SerializeToElement(new { release.Version, release.Size, release.Sha256, release.Url }, JsonSerializerOptions.Web));

    private static void Launch(ProcessStartInfo info) => Process.Start(info);
    public static void OpenInBrowser(NativeRelease release, Action<ProcessStartInfo>? launch = null)
    {
        Validate(release);
        (launch ?? Launch)(new ProcessStartInfo(release.Url) { UseShellExecute = true });
    }

    public static async Task<bool> DownloadAndInstall(
        NativeRelease release,
        IProgress<double> progress,
        Func<bool> stillOpen,
        Func<NativeRelease, IProgress<double>, Task<string>>? download = null,
        Action<ProcessStartInfo>? launch = null)
    {
        Validate(release);
        var file = await (download ?? ((row, report) => ReleaseDownloads.Download(row, report)))(release, progress);
        // If the window closed during the download, the method returns false without starting the
        // installer.
        if (!stillOpen()) return false;
        // The launch runs on a worker thread so Process.Start does not block the caller, and
        // Create checks the file name against the release version first.
        await Task.Run(() => (launch ?? Launch)(WindowsInstallerLaunch.Create(file, release.Version)));
        return true;
    }

    public static Task<string> DownloadOnly(NativeRelease release, IProgress<double> progress, string? storageRoot = null, Func<NativeRelease, IProgress<double>, string, Task<string>>? download = null)
    {
        Validate(release);
        // Without an explicit root, the file goes to the RelanceFX subfolder of the user's
        // Downloads folder.
        var folder = storageRoot ?? WindowsDownloadsFolder.RelanceDownloads();
        return (download ?? ((row, report, target) => ReleaseDownloads.Download(row, report, storageRoot: target)))(
            release, progress, folder);
    }
}
