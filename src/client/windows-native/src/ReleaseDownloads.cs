/*
 * Fetches the release catalogue and downloads an installer with size and SHA-256 checks. Both
 * calls take an optional client factory, otherwise a client with redirects disabled and a
 * 45-second timeout, and each adds its own cancellation deadline. Download streams into a .part
 * file, hashing as it writes, and renames it to the final name only after size and digest match
 * the catalogue row, so the final path only ever receives verified bytes.
 */
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;

namespace RelanceFX;

public static class ReleaseDownloads
{
    /// <summary>
    /// With redirects off, a 3xx reply reaches EnsureSuccessStatusCode and throws instead of being
    /// followed.
    /// </summary>
    private static HttpClient Client() => new(new HttpClientHandler { AllowAutoRedirect = false })
    {
        Timeout = TimeSpan.FromSeconds(45)
    };

    public static async Task<IReadOnlyList<NativeRelease>> Catalog(
        Func<HttpClient>? createClient = null)
    {
        // The factory's client is disposed here as well, so a factory must hand out a fresh
        // instance on each call.
        using var client = createClient?.Invoke() ?? Client();
        // This 30-second token spans both the request and the body loop below.
        using var deadline = new CancellationTokenSource(TimeSpan.FromSeconds(30));
        using var response = await client.GetAsync(
            NativeRelease.Base + "windows.json",
            HttpCompletionOption.ResponseHeadersRead,
            deadline.Token);
        response.EnsureSuccessStatusCode();
        await using var input = await response.Content.ReadAsStreamAsync();
        using var bytes = new MemoryStream();
        var buffer = new byte[4096];
        int count;
        while ((count = await input.ReadAsync(buffer, deadline.Token)) > 0)
        {
            // Checked before writing, so a body of exactly 65,536 bytes is accepted and one byte
            // more throws.
            if (bytes.Length + count > 65_536) throw new InvalidDataException("Catalogue trop volumineux");
            bytes.Write(buffer, 0, count);
        }
        return NativeRelease.ReadCatalog(System.Text.Encoding.UTF8.GetString(bytes.ToArray()));
    }

    public static async Task<string> Download(
        NativeRelease release,
        IProgress<double> progress,
        Func<HttpClient>? createClient = null,
        string? storageRoot = null)
    {
        var directory = storageRoot ?? Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "WelteLor", "RelanceFX", "Updates");
        Directory.CreateDirectory(directory);
        var file = Path.Combine(directory, $"RelanceFX-{release.Version}-windows-x64-Setup.exe");
        var partial = file + ".part";
        try
        {
            using var client = createClient?.Invoke() ?? Client();
            using var deadline = new CancellationTokenSource(TimeSpan.FromMinutes(10));
            using var response = await client.GetAsync(
                release.Url, HttpCompletionOption.ResponseHeadersRead, deadline.Token);
            response.EnsureSuccessStatusCode();
            // A declared length that differs from the catalogue size fails before any body is
            // read; with no declared length the loop checks take over.
            if (response.Content.Headers.ContentLength is { } length && length != release.Size)
                throw new InvalidDataException("Taille de version incohérente");

            await using var source = await response.Content.ReadAsStreamAsync();
            using var digest = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
            long total = 0;
            var buffer = new byte[64 * 1024];
            // The output stream closes at the end of this block, before verification and the
            // rename need the file.
            await using (var output = File.Create(partial))
            {
                int count;
                while ((count = await source.ReadAsync(buffer, deadline.Token)) > 0)
                {
                    total += count;
                    // Aborts as soon as the running total passes the expected size, so an
                    // oversized body is never fully written.
                    if (total > release.Size) throw new InvalidDataException("Fichier trop volumineux");
                    digest.AppendData(buffer, 0, count);
                    await output.WriteAsync(buffer.AsMemory(0, count));
                    // Percent of the catalogue size; e.g. 32,768 of 65,536 bytes reports 50. Parse
                    // keeps Size at least 1.
                    progress.Report(100.0 * total / release.Size);
                }
            }

            // A short body ends the loop without error, so the exact total is checked here; the
            // digest is lowercased to compare with the lowercase catalogue form.
            if (total != release.Size ||
                Convert.ToHexString(digest.GetHashAndReset()).ToLowerInvariant() != release.Sha256)
                throw new InvalidDataException("Vérification du fichier échouée");
            File.Move(partial, file, true);
            return file;
        }
        finally
        {
            // A successful partial move never aliases this path. Any other
            // outcome must leave the complete-only invariant intact.
            if (File.Exists(partial)) File.Delete(partial);
        }
    }
}
