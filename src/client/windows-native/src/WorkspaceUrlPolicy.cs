/*
 * Classifies URLs: Internal accepts only HTTPS on port 443 to a fixed host set, while External
 * accepts any HTTPS host plus tel and mailto links. Both reject input over 8,192 characters or not
 * absolute, and the HTTPS and mailto paths reject query text naming a credential-like parameter.
 */
using System.Text.RegularExpressions;

namespace RelanceFX;

public static class WorkspaceUrlPolicy
{
    public const string Entry = "https://relance.weltelor.example/?login=local";

    private static readonly HashSet<string> Hosts = new()
    {
        "relance.weltelor.example", "bill.weltelor.example", "auth.weltelor.example",
        "web.weltelor.example", "api.weltelor.example"
    };

    /// <summary>
    /// Matches a listed key at the start or right after ?, &amp; or #, ignoring case; e.g.
    /// ?a=1&amp;Password=x matches, ?mypassword=x does not.
    /// </summary>
    private static readonly Regex Private = new(
        @"(^|[?&#])(access_token|refresh_token|password|service_role|apikey)=",
        RegexOptions.IgnoreCase);

    public static bool Internal(string value)
    {
        if (value.Length > 8192 || !Uri.TryCreate(value, UriKind.Absolute, out var uri))
            return false;
        try
        {
            // Unescaping first lets percent-encoded keys match too; the host is compared in
            // lowercase IDN form.
            return uri.Scheme == "https" && uri.Port == 443 &&
                uri.UserInfo.Length == 0 && Hosts.Contains(uri.IdnHost.ToLowerInvariant()) &&
                !Private.IsMatch(Uri.UnescapeDataString(uri.Query + uri.Fragment));
        }
        catch (UriFormatException) { return false; }
    }

    public static bool External(string value)
    {
        if (value.Length > 8192 || !Uri.TryCreate(value, UriKind.Absolute, out var uri))
            return false;
        if (uri.Scheme == "tel")
            return Regex.IsMatch(value[4..], @"^\+?[0-9][0-9() .-]{4,31}$");
        if (uri.Scheme == "mailto")
        {
            var target = value[7..].Split('?')[0];
            return Regex.IsMatch(Uri.UnescapeDataString(target), @"^[^@\s<>]+@[^@\s<>]+\.[^@\s<>]+$") &&
                !Private.IsMatch(Uri.UnescapeDataString(uri.Query));
        }
        try
        {
            return uri.UserInfo.Length == 0 && uri.Scheme == "https" && uri.Port == 443 &&
                !Private.IsMatch(Uri.UnescapeDataString(uri.Query + uri.Fragment));
        }
        catch (UriFormatException) { return false; }
    }
}
