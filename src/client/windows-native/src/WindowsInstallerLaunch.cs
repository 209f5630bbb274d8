/*
 * Builds start info for a silent installer run, but only for an absolute path whose file name
 * matches the expected setup name for the version, for example
 * RelanceFX-2.1.0-windows-x64-Setup.exe for 2.1.0.
 */
using System.Diagnostics;
using System.IO;

namespace RelanceFX;

public static class WindowsInstallerLaunch
{
    public static ProcessStartInfo Create(string file, string version)
    {
        if (!Path.IsPathFullyQualified(file) || Path.GetFileName(file) != $"RelanceFX-{version}-windows-x64-Setup.exe")
            throw new InvalidDataException("Installateur inattendu");
        var info = new ProcessStartInfo(file) { UseShellExecute = true };
        foreach (var argument in new[] { "/VERYSILENT", "/SUPPRESSMSGBOXES", "/SP-", "/NORESTART", "/CLOSEAPPLICATIONS", "/NOFORCECLOSEAPPLICATIONS", "/NORESTARTAPPLICATIONS" })
            info.ArgumentList.Add(argument);
        // The log sits beside the installer, for example
        // RelanceFX-2.1.0-windows-x64-Setup.install.log.
        info.ArgumentList.Add("/LOG=" + Path.ChangeExtension(file, ".install.log"));
        return info;
    }
}
