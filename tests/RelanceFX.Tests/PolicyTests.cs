/*
 * Pins down the URL, theme, update-notice and dismissal rules with table-driven xUnit cases.
 */
namespace RelanceFX.Tests;

public class PolicyTests
{
    /// <summary>
    /// A workspace URL passes only over https on the default port with no user info, and
    /// credential-like names are refused even in the fragment and percent-encoded (%5F).
    /// </summary>
    [Theory]
    [InlineData("https://relance.weltelor.example/?login=local", true)]
    [InlineData("https://evil.example/", false)]
    [InlineData("http://relance.weltelor.example/", false)]
    [InlineData("https://relance.weltelor.example:8443/", false)]
    [InlineData("https://user@relance.weltelor.example/", false)]
    [InlineData("https://relance.weltelor.example/?access_token=x", false)]
    [InlineData("https://relance.weltelor.example/#refresh%5Ftoken=x", false)]
    public void InternalKeepsOnlyTheWorkspace(string url, bool expected) =>
        Assert.Equal(expected, WorkspaceUrlPolicy.Internal(url));

    /// <summary>
    /// External links allow https on the default port, mailto with a full address and tel with
    /// digits; credential-like parameters are refused even on mailto.
    /// </summary>
    [Theory]
    [InlineData("https://example.org/page", true)]
    [InlineData("mailto:contact@example.org", true)]
    [InlineData("tel:+33123456789", true)]
    [InlineData("http://example.org/", false)]
    [InlineData("https://example.org:8443/", false)]
    [InlineData("https://example.org/?apikey=1", false)]
    [InlineData("mailto:nobody", false)]
    [InlineData("mailto:contact@example.org?password=x", false)]
    [InlineData("tel:call-me", false)]
    public void ExternalOpensOnlySafeLinks(string url, bool expected) =>
        Assert.Equal(expected, WorkspaceUrlPolicy.External(url));

    /// <summary>
    /// Theme names outside the known set fall back to "system".
    /// </summary>
    [Theory]
    [InlineData("grey", "grey")]
    [InlineData("sepia", "system")]
    public void ThemeFallsBackToSystem(string? value, string expected) =>
        Assert.Equal(expected, NativeAppearancePolicy.Theme(value));

    /// <summary>
    /// Versions compare numerically, so 1.10.0 is newer than 1.9.0; a null latest or a matching
    /// dismissed version hides the notice.
    /// </summary>
    [Theory]
    [InlineData("1.0.0", "1.10.0", null, true)]
    [InlineData("1.0.0", "1.10.0", "1.10.0", false)]
    [InlineData("1.10.0", "1.9.0", null, false)]
    [InlineData("1.0.0", null, null, false)]
    public void UpdateShownOnlyForANewerUndismissedVersion(string installed, string? latest, string? dismissed, bool expected) =>
        Assert.Equal(expected, NativeAppearancePolicy.ShowUpdate(installed, latest, dismissed));

    [Fact]
    public void LaterRemembersTheDismissedVersion()
    {
        // A fresh temporary data folder makes the stored state start empty, which the following
        // Null assertion checks.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
        Assert.Null(NativeUiState.DismissedVersion());
        NativeUiState.Dismiss("1.2.0");
        // A value that is not a version is ignored, so 1.2.0 stays recorded.
        NativeUiState.Dismiss("dernière");
        Assert.Equal("1.2.0", NativeUiState.DismissedVersion());
    }
}
