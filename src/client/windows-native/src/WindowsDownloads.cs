/*
 * Resolves the current user's Downloads known folder through the shell API and appends a RelanceFX
 * subfolder. A failing HRESULT is raised as an exception before the path is read.
 */
using System.IO;
using System.Runtime.InteropServices;

namespace RelanceFX;

public static class WindowsDownloadsFolder
{
    [DllImport("shell32.dll")]
    private static extern int SHGetKnownFolderPath(in Guid id, uint flags, nint token, out nint path);

    public static string RelanceDownloads()
    {
        // KNOWNFOLDERID_Downloads; Marshal libère le buffer retourné par Windows.
        var downloads = new Guid("374DE290-123F-4565-9164-39C4925E467B");
        Marshal.ThrowExceptionForHR(SHGetKnownFolderPath(downloads, 0, 0, out var value));
        try { return Path.Combine(Marshal.PtrToStringUni(value)!, "RelanceFX"); }
        finally { Marshal.FreeCoTaskMem(value); }
    }
}
