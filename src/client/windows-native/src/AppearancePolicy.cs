/*
 * Normalizes theme names and decides whether an update prompt should show; the script applies the
 * same rule as Theme, mapping anything unrecognized to system.
 */
namespace RelanceFX;

public static class NativeAppearancePolicy
{
    /// <summary>
    /// Evaluates to a theme name: a recognized stored name wins, else an integer index 0–3 picks
    /// from the same list, and any miss or exception yields system.
    /// </summary>
    public const string ThemeScript = """
(()=>{try{
  const read=k=>{const raw=localStorage.getItem(k);if(raw===null)return null;
    try{return JSON.parse(raw);}catch{return raw;}};
  const name=read('flutter.theme_mode_name');
  if(['light','dark','grey','system'].includes(name))return name;
  const index=read('flutter.theme_mode');
  return Number.isInteger(index)&&index>=0&&index<4?['light','dark','grey','system'][index]:'system';
}catch{return 'system';}})()
""";

    public static string Theme(string? value) =>
        value is "light" or "dark" or "grey" or "system" ? value : "system";

    /// <summary>
    /// True only when both versions parse, latest differs from the dismissed string and is strictly
    /// greater; e.g. installed 1.2.0, latest 1.10.0 gives true.
    /// </summary>
    public static bool ShowUpdate(string installed, string? latest, string? dismissed) =>
        latest is not null && latest != dismissed &&
        Version.TryParse(installed, out var current) &&
        Version.TryParse(latest, out var candidate) && candidate > current;
}
