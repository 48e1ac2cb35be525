/*
 * Builds, splits and checks phone numbers that are stored as a country dial code, a space and then
 * the local digits. Compose joins the two parts, and ParseStored reverses that by matching known
 * dial code prefixes. GetValidationError checks the local digits first and then checks the
 * composed string against the stored length and character limits. IsValid wraps that check as a
 * boolean.
 */
using HRSystem.Client.Models;
using System.Linq;
using System.Text.RegularExpressions;

namespace HRSystem.Client.Utilities;

public static class PhoneNumberHelper
{
    public const int MinLocalDigits = 7;
    public const int MaxStoredLength = 20;

    /// <summary>
    /// Allows digits, whitespace, plus, hyphen and parentheses, and runs on the composed string, so
    /// the dial code's characters must pass too.
    /// </summary>
    private static readonly Regex StoredPhoneRegex = new(@"^[\d\s+\-()]+$", RegexOptions.Compiled);

    public static string Compose(Country? country, string localNumber)
    {
        localNumber = localNumber?.Trim() ?? string.Empty;
        if (string.IsNullOrWhiteSpace(localNumber))
            return string.Empty;

        return country != null ? $"{country.DialCode} {localNumber}" : localNumber;
    }

    public static (Country Country, string LocalNumber) ParseStored(string? stored)
    {
        if (string.IsNullOrWhiteSpace(stored))
            return (Country.Default, string.Empty);

        var trimmed = stored.Trim();
        // Longest codes are tried first, so a code that begins with a shorter code wins over that
        // shorter one.
        foreach (var country in Country.All.OrderByDescending(c => c.DialCode.Length))
        {
            if (trimmed.StartsWith(country.DialCode, System.StringComparison.Ordinal))
                return (country, trimmed[country.DialCode.Length..].TrimStart());
        }

        // When no dial code matches, the whole trimmed string becomes the local number under the
        // default country.
        return (Country.Default, trimmed);
    }

    public static string? GetValidationError(Country? country, string localNumber, string invalidMessage)
    {
        localNumber = localNumber?.Trim() ?? string.Empty;

        // Empty input counts as valid and yields no error.
        if (string.IsNullOrWhiteSpace(localNumber))
            return null;

        if (!Regex.IsMatch(localNumber, @"^\d+$"))
            return invalidMessage;

        if (localNumber.Length < MinLocalDigits)
            return invalidMessage;

        var composed = Compose(country, localNumber);
        if (composed.Length > MaxStoredLength || !StoredPhoneRegex.IsMatch(composed))
            return invalidMessage;

        return null;
    }

    public static bool IsValid(Country? country, string localNumber)
        => GetValidationError(country, localNumber, string.Empty) == null;
}
