/*
 * Entry point: sets the process app identity, loads the theme dictionary, applies the system theme
 * before any window exists, then runs until the main window closes.
 */
using System.Windows;

namespace RelanceFX;

internal static class Program
{
    [STAThread]
    public static void Main()
    {
        NativeWindowIdentity.Initialize();
        var app = new Application { ShutdownMode = ShutdownMode.OnMainWindowClose };
        app.Resources.MergedDictionaries.Add(
            new ResourceDictionary { Source = new Uri("Theme.xaml", UriKind.Relative) });
        NativeTheme.Apply("system");
        app.Run(new WorkspaceWindow(false));
    }
}
