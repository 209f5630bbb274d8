/*
 * Persists a single dismissed update version as JSON under local application data and reads it
 * back, treating any I/O or parse failure as no dismissal.
 */
using System.IO;
using System.Text.Json;

namespace RelanceFX;

public static class NativeUiState
{
    private static string FilePath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "WelteLor", "RelanceFX", "native-appearance.json");

    public static string? DismissedVersion()
    {
        try
        {
            using var document = JsonDocument.Parse(File.ReadAllText(FilePath));
            var value = document.RootElement.GetProperty("dismissed_update").GetString();
            // A missing file or property, or a value that is not a version, all come back as null.
            return Version.TryParse(value, out _) ? value : null;
        }
        catch { return null; }
    }

    public static void Dismiss(string version)
    {
        if (!Version.TryParse(version, out _)) return;
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            // Writing a side file and moving it over the target means a failure during the write
            // leaves the previous file untouched.
            var temporary = FilePath + ".incoming";
            File.WriteAllText(temporary, JsonSerializer.Serialize(new { dismissed_update = version }));
            File.Move(temporary, FilePath, true);
        }
        catch { }
    }
}
