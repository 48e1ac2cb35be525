using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace HRSystem.Client.Models
{
    /// <summary>
    /// Record equality compares Name, IsoCode and DialCode together.
    /// </summary>
    public sealed record Country(string Name, string IsoCode, string DialCode)
    {
        // Short label for the collapsed control: "PS +970".
        public string ShortLabel => IsoCode + " " + DialCode;

        /// <summary>
        /// Dictionary-backed name that respects the runtime culture, with
        /// <see cref="Name"/> (English) as fallback. The collection itself stays
        /// English so the underlying value remains a stable identifier; only the
        /// display label fetches from resources.
        /// </summary>
        public string LocalizedName =>
            (System.Windows.Application.Current?.Resources[$"PhoneCountry_{IsoCode}"] as string) ?? Name;

        /// <summary>
        /// Default is whatever sits first in All (Egypt), so reordering the list changes the
        /// default country.
        /// </summary>
        public static Country Default => All[0];

        /// <summary>
        /// Each IsoCode also forms the resource key "PhoneCountry_{IsoCode}". Dial codes are not
        /// unique here, because US and CA both use "+1". A lookup by dial code alone therefore
        /// cannot tell those two apart.
        /// </summary>
        public static IReadOnlyList<Country> All { get; } = new[]
        {
            // MENA / Gulf first (most relevant for HR use case)
            new Country("Egypt",                 "EG", "+20"),
            new Country("Saudi Arabia",          "SA", "+966"),
            new Country("United Arab Emirates",  "AE", "+971"),
            new Country("Kuwait",                "KW", "+965"),
            new Country("Qatar",                 "QA", "+974"),
            new Country("Bahrain",               "BH", "+973"),
            new Country("Oman",                  "OM", "+968"),
            new Country("Jordan",                "JO", "+962"),
            new Country("Lebanon",               "LB", "+961"),
            new Country("Iraq",                  "IQ", "+964"),
            new Country("Palestine",             "PS", "+970"),
            new Country("Syria",                 "SY", "+963"),
            new Country("Yemen",                 "YE", "+967"),
            new Country("Libya",                 "LY", "+218"),
            new Country("Tunisia",               "TN", "+216"),
            new Country("Algeria",               "DZ", "+213"),
            new Country("Morocco",               "MA", "+212"),
            new Country("Sudan",                 "SD", "+249"),

            // Rest of world
            new Country("United States",         "US", "+1"),
            new Country("United Kingdom",        "GB", "+44"),
            new Country("Canada",                "CA", "+1"),
            new Country("Germany",               "DE", "+49"),
            new Country("France",                "FR", "+33"),
            new Country("Italy",                 "IT", "+39"),
            new Country("Spain",                 "ES", "+34"),
            new Country("Turkey",                "TR", "+90"),
            new Country("India",                 "IN", "+91"),
            new Country("Pakistan",              "PK", "+92"),
            new Country("China",                 "CN", "+86"),
        };
    }
}
