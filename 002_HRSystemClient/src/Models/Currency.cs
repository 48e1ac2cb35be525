using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace HRSystem.Client.Models
{
    /// <summary>
    /// ISO 4217 currency catalogue used by the salary input. Kept on the same shape
    /// as <see cref="Country"/>: an ISO code for canonical storage, plus a localized
    /// name that's resolved at runtime against the active resource dictionary.
    /// </summary>
    public sealed record Currency(string Code, string Name)
    {
        /// <summary>
        /// The resource key is "Cur_{Code}". It falls back to the English Name when there is no
        /// running Application, or when the key is missing or not a string.
        /// </summary>
        public string LocalizedName =>
            (System.Windows.Application.Current?.Resources[$"Cur_{Code}"] as string) ?? Name;

        public string DisplayLabel => $"{Code} — {LocalizedName}";

        /// <summary>
        /// Identical to NormalizeCode. A blank code yields EGP, not USD.
        /// </summary>
        public static string UnitFor(string code) => NormalizeCode(code);

        public static string NormalizeCode(string? code)
        {
            if (string.IsNullOrWhiteSpace(code))
                return CompanyDefaultCode;
            // For example " usd " becomes "USD". The result is not checked against All, so
            // unlisted codes pass through unchanged.
            return code.Trim().ToUpperInvariant();
        }

        /// <summary>
        /// Suggests a payroll currency from a nationality name; everything not listed
        /// falls back to USD. This is a UX hint only — the user can still pick any code
        /// from <see cref="All"/> manually.
        /// </summary>
        public static string CodeForNationality(string? nationality)
        {
            // A blank nationality yields DefaultCode (USD). A blank code in NormalizeCode yields
            // CompanyDefaultCode (EGP) instead.
            if (string.IsNullOrWhiteSpace(nationality)) return DefaultCode;
            // The match is exact on the trimmed, invariant-lowercased text. "Egyptian" maps to
            // EGP, while variants such as "egyptians" fall through to USD.
            return nationality.Trim().ToLowerInvariant() switch
            {
                "egyptian" or "egypt"                       => CompanyDefaultCode,
                "saudi" or "saudi arabian" or "saudi arabia" => "SAR",
                "emirati" or "uae" or "united arab emirates" => "AED",
                "kuwaiti" or "kuwait"                       => "KWD",
                "qatar" or "qatari"                         => "QAR",
                "bahraini" or "bahrain"                     => "BHD",
                "omani" or "oman"                           => "OMR",
                "jordan" or "jordanian"                     => "JOD",
                "lebanese" or "lebanon"                     => "LBP",
                "iraqi" or "iraq"                           => "IQD",
                "american" or "united states" or "usa"      => "USD",
                "british" or "uk" or "united kingdom"       => "GBP",
                "canadian" or "canada"                      => "CAD",
                "turkish" or "turkey"                       => "TRY",
                "india" or "indian"                         => "INR",
                "pakistan" or "pakistani"                   => "PKR",
                "china" or "chinese"                        => "CNY",
                "italy" or "spain" or "germany" or "italian" or "spanish" or "german" or "french" or "france" => "EUR",
                _ => DefaultCode,
            };
        }

        /// <summary>
        /// DefaultCode is the fallback for nationality suggestions. CompanyDefaultCode is the
        /// fallback for blank codes. The two values differ.
        /// </summary>
        public const string DefaultCode = "USD";
        public const string CompanyDefaultCode = "EGP";

        public static IReadOnlyList<Currency> All { get; } = new[]
        {
            // MENA first so a Cairo/Riyadh/Dubai HR admin doesn't have to scroll.
            new Currency("EGP", "Egyptian Pound"),
            new Currency("SAR", "Saudi Riyal"),
            new Currency("AED", "UAE Dirham"),
            new Currency("KWD", "Kuwaiti Dinar"),
            new Currency("QAR", "Qatari Riyal"),
            new Currency("BHD", "Bahraini Dinar"),
            new Currency("OMR", "Omani Rial"),
            new Currency("JOD", "Jordanian Dinar"),
            new Currency("LBP", "Lebanese Pound"),
            new Currency("IQD", "Iraqi Dinar"),
            // Western + global
            new Currency("USD", "US Dollar"),
            new Currency("EUR", "Euro"),
            new Currency("GBP", "British Pound"),
            new Currency("CAD", "Canadian Dollar"),
            new Currency("TRY", "Turkish Lira"),
            new Currency("INR", "Indian Rupee"),
            new Currency("PKR", "Pakistani Rupee"),
            new Currency("CNY", "Chinese Yuan"),
        };
    }
}
