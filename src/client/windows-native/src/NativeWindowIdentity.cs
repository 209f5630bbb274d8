using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace RelanceFX;

public static class NativeWindowIdentity
{
    public const string AppId = "WelteLor.RelanceFX";

    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    private static extern int SetCurrentProcessExplicitAppUserModelID(string appId);

    [DllImport("dwmapi.dll")]
    private static extern int DwmSetWindowAttribute(
        IntPtr window, int attribute, ref int value, int size);

    public static void Initialize()
    {
        // Must run before any window is created so the taskbar groups windows under this ID;
        // Program calls it first.
        SetCurrentProcessExplicitAppUserModelID(AppId);
    }

    public static void Attach(Window window)
    {
        Action apply = () => Apply(window);
        // Before SourceInitialized the handle is zero and Apply does nothing, so the first apply
        // waits for it.
        window.SourceInitialized += (_, _) => apply();
        NativeTheme.Changed += apply;
        // The theme-change subscription would otherwise outlive the window
        // and prevent its managed event targets from being reclaimed.
        window.Closed += (_, _) => NativeTheme.Changed -= apply;
    }

    private static void Apply(Window window)
    {
        var handle = new WindowInteropHelper(window).Handle;
        if (handle == IntPtr.Zero) return;
        // Integer literal avoids exposing the SDK enum cross-platform.
        var dark = NativeTheme.Current == "light" ? 0 : 1;
        DwmSetWindowAttribute(handle, 20, ref dark, sizeof(int));
    }
}
