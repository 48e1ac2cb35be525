namespace HRSystem.Client.Services;

/// <summary>
/// Manages the application-wide font family — a global setting that is
/// applied on startup and persisted in user settings. The family is stored
/// in the <c>DefaultFontFamily</c> application resource.
/// </summary>
public static class FontFamilyManager
{
    /// <summary>
    /// Both names also select a face inside the bundled font files through the "#" fragment, so
    /// they must match the family names in those files.
    /// </summary>
    public const string NeoSansArabic = "Neo Sans Arabic";
    public const string Cairo = "Cairo";

    /// <summary>
    /// Families bundled inside the assembly (pack://…/Assets/Fonts) rather than
    /// installed on the system.
    /// </summary>
    private static readonly HashSet<string> EmbeddedFamilies = new(StringComparer.OrdinalIgnoreCase)
    {
        NeoSansArabic,
        Cairo,
    };

    /// <summary>Font families offered for selection.</summary>
    public static IReadOnlyList<string> AvailableFamilies { get; } =
    [
        NeoSansArabic,
        Cairo,
        "Segoe UI",
        "Tahoma",
        "Arial",
        "Times New Roman",
        "Sakkal Majalla",
        "Simplified Arabic",
        "Traditional Arabic",
    ];

    /// <summary>The family name currently applied across the application.</summary>
    public static string CurrentFamily { get; private set; } = NeoSansArabic;

    public static event EventHandler? FontFamilyChanged;

    /// <summary>
    /// Seeds the application resource from the persisted setting. Call once
    /// during startup, before any styled control is rendered.
    /// </summary>
    public static void Initialize()
    {
        // Initialize skips the equality check in SetFontFamily, so the resource is set even when
        // the stored value normalizes to the default. persist is false so startup does not write
        // settings.
        Apply(Normalize(Properties.Settings.Default.FontFamily), persist: false);
    }

    /// <summary>Applies a new family everywhere and persists it.</summary>
    public static void SetFontFamily(string? familyName)
    {
        var normalized = Normalize(familyName);
        // If the family is unchanged, nothing is saved and FontFamilyChanged is not raised.
        if (normalized == CurrentFamily)
        {
            return;
        }

        Apply(normalized, persist: true);
    }

    private static void Apply(string family, bool persist)
    {
        // CurrentFamily is updated first, so FontFamilyChanged handlers read the new value.
        CurrentFamily = family;

        var fontFamily = BuildFontFamily(family);
        // Without a running Application the resource is not touched. Persisting and the event
        // still happen.
        if (System.Windows.Application.Current is { } app)
        {
            app.Resources["DefaultFontFamily"] = fontFamily;
        }

        if (persist)
        {
            Properties.Settings.Default.FontFamily = family;
            Properties.Settings.Default.Save();
        }

        FontFamilyChanged?.Invoke(null, EventArgs.Empty);
    }

    /// <summary>
    /// Bundled families resolve through the "#FamilyName" fragment of the
    /// assembly-relative font folder. Every other family is an installed font
    /// referenced by plain name.
    /// </summary>
    private const string FontFolderUri = "pack://application:,,,/Assets/Fonts/";

    private static System.Windows.Media.FontFamily BuildFontFamily(string family)
    {
        return EmbeddedFamilies.Contains(family)
            ? new System.Windows.Media.FontFamily(
                new Uri(FontFolderUri, UriKind.Absolute), "./#" + family)
            : new System.Windows.Media.FontFamily(family);
    }

    /// <summary>Keeps the persisted value safe — unknown values fall back to the default.</summary>
    private static string Normalize(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
        {
            return NeoSansArabic;
        }

        // A match returns the canonical spelling, so "tahoma" is stored as "Tahoma". Blank or
        // unlisted values fall back to Neo Sans Arabic.
        foreach (var family in AvailableFamilies)
        {
            if (string.Equals(family, raw, StringComparison.OrdinalIgnoreCase))
            {
                return family;
            }
        }

        return NeoSansArabic;
    }
}
