/*
 * Tests the release catalog fetch, download verification and the install, download-only and
 * browser actions. An injected HttpClient factory and process launcher replace the network and
 * real processes. Serve answers every request with fixed bytes and records the requested URI.
 * Record keeps the last progress value. Release builds a NativeRelease whose SHA-256 matches the
 * given bytes, and Row and Catalog assemble catalog JSON for the list tests.
 */
using System.Diagnostics;
using System.Net;
using System.Security.Cryptography;

namespace RelanceFX.Tests;

public class ReleaseTests
{
    /// <summary>Serves the test's own bytes for every request, with no network.</summary>
    sealed class Serve(byte[] body, long? length = null) : HttpMessageHandler
    {
        /// <summary>
        /// The last requested URI, which lets a test check which address the catalog was fetched
        /// from.
        /// </summary>
        public Uri? Asked;
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken token)
        {
            Asked = request.RequestUri;
            var content = new ByteArrayContent(body);
            // A length override lets a test announce a Content-Length that differs from the body,
            // to exercise the size check.
            content.Headers.ContentLength = length ?? body.Length;
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = content });
        }
    }

    sealed class Record : IProgress<double> { public double Last; public void Report(double value) => Last = value; }

    static readonly byte[] Installer = "RelanceFX installer"u8.ToArray();
    static string Name(string version) => $"RelanceFX-{version}-windows-x64-Setup.exe";
    /// <summary>
    /// Size is always Installer.Length while the hash covers the given bytes, so other bytes give
    /// the right size with a wrong hash.
    /// </summary>
    static NativeRelease Release(string version, byte[] bytes) =>
        new(version, Installer.Length, Convert.ToHexStringLower(SHA256.HashData(bytes)), NativeRelease.Base + Name(version));
    static Func<HttpClient> Client(Serve serve) => () => new HttpClient(serve);
    /// <summary>
    /// Every download serves the Installer bytes into the given folder, optionally with an
    /// overridden Content-Length.
    /// </summary>
    static Func<NativeRelease, IProgress<double>, Task<string>> Download(string folder, long? length = null) =>
        (row, report) => ReleaseDownloads.Download(row, report, Client(new Serve(Installer, length)), folder);

    /// <summary>
    /// Each row has a fixed size of 10 and a placeholder hash, since the catalog tests only inspect
    /// versions and URLs.
    /// </summary>
    static string Row(string version, string? url = null) =>
        $$"""{"version":"{{version}}","size":10,"sha256":"{{new string('a', 64)}}","url":"{{url ?? NativeRelease.Base + Name(version)}}"}""";
    static string Catalog(params string[] rows) =>
        $$"""{"package":"com.ixlaro.relancefx.windows","releases":[{{string.Join(",", rows)}}]}""";

    [Fact]
    public async Task CatalogListsTheTenNewestFirst()
    {
        // Twelve versions, 1.0.0 to 1.0.11, arrive shuffled. The expected result is 1.0.11 down to
        // 1.0.2: the ten newest, newest first.
        var serve = new Serve(System.Text.Encoding.UTF8.GetBytes(Catalog(
            new[] { 3, 11, 0, 7, 1, 9, 2, 10, 5, 4, 8, 6 }.Select(i => Row($"1.0.{i}")).ToArray())));
        var releases = await ReleaseDownloads.Catalog(Client(serve));
        Assert.Equal(new Uri(NativeRelease.Base + "windows.json"), serve.Asked);
        Assert.Equal(Enumerable.Range(2, 10).Reverse().Select(i => $"1.0.{i}"), releases.Select(r => r.Version));
    }

    [Theory]
    [InlineData("package")]
    [InlineData("empty")]
    [InlineData("duplicate")]
    [InlineData("url")]
    [InlineData("too large")]
    public async Task CatalogRefusesAnUnofficialOrInvalidList(string fault)
    {
        // Each case breaks one rule: a wrong package name, no releases, a repeated version, a URL
        // whose file names 1.0.1 on another host for a 1.0.0 row, or a body padded past 65,536
        // bytes.
        var body = fault switch
        {
            "package" => Catalog(Row("1.0.0")).Replace("com.ixlaro.relancefx.windows", "com.other.windows"),
            "empty" => Catalog(),
            "duplicate" => Catalog(Row("1.0.0"), Row("1.0.0")),
            "url" => Catalog(Row("1.0.0", "https://api.weltelor.example/downloads/relancefx/RelanceFX-1.0.1-windows-x64-Setup.exe")),
            _ => Catalog(Row("1.0.0")) + new string(' ', 65_536),
        };
        await Assert.ThrowsAsync<InvalidDataException>(() =>
            ReleaseDownloads.Catalog(Client(new Serve(System.Text.Encoding.UTF8.GetBytes(body)))));
    }

    [Fact]
    public async Task InstallLaunchesTheVerifiedInstallerSilently()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var progress = new Record();
        ProcessStartInfo? launched = null;
        // The third argument reports that the window is still open, so the verified file is saved
        // and the launcher receives its start info.
        Assert.True(await ReleaseUserActions.DownloadAndInstall(Release("2.0.0", Installer), progress, () => true, Download(folder), info => launched = info));
        var file = Path.Combine(folder, Name("2.0.0"));
        Assert.Equal(Installer, File.ReadAllBytes(file));
        // Progress is reported as a percentage that ends at 100.
        Assert.Equal(100, progress.Last);
        Assert.Equal(file, launched!.FileName);
        // The installer runs silently without reboots or forced closes and writes its log beside
        // the installer, named after it with .install.log.
        Assert.Equal(["/VERYSILENT", "/SUPPRESSMSGBOXES", "/SP-", "/NORESTART", "/CLOSEAPPLICATIONS", "/NOFORCECLOSEAPPLICATIONS",
            "/NORESTARTAPPLICATIONS", "/LOG=" + Path.Combine(folder, "RelanceFX-2.0.0-windows-x64-Setup.install.log")], launched.ArgumentList);
    }

    [Fact]
    public async Task InstallLaunchesNothingOnceTheWindowIsClosed()
    {
        ProcessStartInfo? launched = null;
        // With the window reported closed, the call returns false and the launcher is never
        // invoked, even though the download is set up to succeed.
        Assert.False(await ReleaseUserActions.DownloadAndInstall(Release("2.0.0", Installer), new Record(), () => false, Download(Directory.CreateTempSubdirectory().FullName), info => launched = info));
        Assert.Null(launched);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task DownloadRefusesAnUnverifiedFileAndLeavesNothing(bool wrongLength)
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var release = Release("2.0.0", wrongLength ? Installer : "autre"u8.ToArray());
        // The hash-mismatch case and the wrong-length case both throw, and the empty folder shows
        // that no partial or rejected file is kept.
        await Assert.ThrowsAsync<InvalidDataException>(() => Download(folder, wrongLength ? Installer.Length + 1 : null)(release, new Record()));
        Assert.Empty(Directory.GetFiles(folder));
    }

    [Fact]
    public async Task DownloadOnlyLeavesTheVerifiedFileInTheFolder()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        // DownloadOnly hands its target folder to the downloader, and the returned path must be
        // the verified file inside it.
        var file = await ReleaseUserActions.DownloadOnly(Release("2.1.0", Installer), new Record(), folder,
            (row, report, target) => Download(target)(row, report));
        Assert.Equal(Path.Combine(folder, Name("2.1.0")), file);
        Assert.Equal(Installer, File.ReadAllBytes(file));
    }

    [Fact]
    public void BrowserOpensOnlyTheCatalogLink()
    {
        ProcessStartInfo? launched = null;
        var release = Release("2.0.0", Installer);
        ReleaseUserActions.OpenInBrowser(release, info => launched = info);
        Assert.Equal(release.Url, launched!.FileName);
        Assert.True(launched.UseShellExecute);
        launched = null;
        // A URL outside the catalog base is refused before the launcher is called, even with the
        // expected installer file name.
        Assert.Throws<InvalidDataException>(() => ReleaseUserActions.OpenInBrowser(release with { Url = "https://evil.example/" + Name("2.0.0") }, info => launched = info));
        Assert.Null(launched);
    }

    /// <summary>
    /// Both a bare file name and an absolute path whose version differs from the expected one are
    /// refused.
    /// </summary>
    [Theory]
    [InlineData("RelanceFX-2.0.0-windows-x64-Setup.exe")]
    [InlineData("/tmp/RelanceFX-2.0.1-windows-x64-Setup.exe")]
    public void InstallerLaunchRefusesAnUnexpectedFile(string file) =>
        Assert.Throws<InvalidDataException>(() => WindowsInstallerLaunch.Create(file, "2.0.0"));
}
