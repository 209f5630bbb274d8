/*
 * Describes one published installer and turns catalogue JSON into a short, newest-first list.
 * Parse rejects any row whose version, size, digest or URL break the expected shape, and
 * ReadCatalog adds checks on the package id, row count and duplicate versions, throwing
 * InvalidDataException on any failure.
 */
using System.IO;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace RelanceFX;

public sealed record NativeRelease(string Version, long Size, string Sha256, string Url)
{
    // Unversioned release pointer; each row still carries its immutable URL.
    public const string Base = "https://api.weltelor.example/downloads/relancefx/";

    public static NativeRelease Parse(JsonElement row)
    {
        // A null string becomes empty and then fails its pattern; a missing property or wrong JSON
        // type throws from the accessor instead.
        var version = row.GetProperty("version").GetString() ?? "";
        var size = row.GetProperty("size").GetInt64();
        var sha = row.GetProperty("sha256").GetString() ?? "";
        var url = row.GetProperty("url").GetString() ?? "";
        // Requires three numeric parts of one to six digits, a size from 1 byte to 500 MiB, 64
        // lowercase hex digits, and exactly the URL built from Base and the version.
        if (!Regex.IsMatch(version, @"^[0-9]{1,6}\.[0-9]{1,6}\.[0-9]{1,6}$") ||
            size is < 1 or > 524_288_000 ||
            !Regex.IsMatch(sha, "^[a-f0-9]{64}$") ||
            url != $"{Base}RelanceFX-{version}-windows-x64-Setup.exe")
            throw new InvalidDataException("Identité de version non officielle");
        return new NativeRelease(version, size, sha, url);
    }

    public static IReadOnlyList<NativeRelease> ReadCatalog(string json)
    {
        using var document = JsonDocument.Parse(json);
        var root = document.RootElement;
        if (root.GetProperty("package").GetString() != "com.ixlaro.relancefx.windows")
            throw new InvalidDataException("Catalogue non officiel");
        var rows = root.GetProperty("releases");
        if (rows.GetArrayLength() is < 1 or > 100) throw new InvalidDataException("Catalogue invalide");
        var releases = rows.EnumerateArray().Select(Parse).ToList();
        if (releases.Select(r => r.Version).Distinct().Count() != releases.Count)
            throw new InvalidDataException("Version dupliquée");
        // Sorting by parsed version keeps 1.10.0 above 1.9.0; only the ten newest are returned.
        return releases.OrderByDescending(r => System.Version.Parse(r.Version)).Take(10).ToList();
    }

    /// <summary>
    /// Throws when installed does not parse as a version.
    /// </summary>
    public bool NewerThan(string installed) => System.Version.Parse(Version) > System.Version.Parse(installed);
}
