/*
 * Builds lists of named public holidays for a fixed set of 14 countries, placed in the current
 * year. GetHolidays reads the local clock's year once and picks a per-country builder by exact
 * name. Each builder turns hard-coded month and day pairs into HolidayItem objects through H.
 * SupportedCountries names the same 14 countries that the switch handles, so the two must be
 * edited together. No state is kept between calls, and each call builds fresh objects.
 */
using System;
using System.Collections.Generic;
using HRSystem.Client.ViewModels;

namespace HRSystem.Client.Services;

/// <summary>
/// Provides built-in public holiday lists for common countries.
/// </summary>
public static class CountryHolidayProvider
{
    /// <summary>
    /// Every entry must match a switch arm in GetHolidays character for character, or selecting it
    /// yields an empty list.
    /// </summary>
    public static readonly IReadOnlyList<string> SupportedCountries = new[]
    {
        "Egypt", "Saudi Arabia", "United Arab Emirates", "United States",
        "United Kingdom", "Jordan", "Kuwait", "Qatar", "Bahrain",
        "Oman", "India", "Germany", "France", "Canada"
    };

    /// <summary>
    /// Returns a new list on every call, so callers may add, remove or sort items without affecting
    /// later calls. The match uses case-sensitive string equality. For example, "Egypt" returns 16
    /// items, while "egypt", "Egypt " or null fall to the discard arm and return an empty list,
    /// never null.
    /// </summary>
    public static List<HolidayItem> GetHolidays(string country)
    {
        // DateTime.Now is local time, so the year follows the machine's time zone. A call just
        // before local midnight at the turn of the year and a call just after it return the same
        // holidays stamped with consecutive years. Only the year varies; every month and day is
        // constant.
        var year = DateTime.Now.Year;

        return country switch
        {
            "Egypt"                => EgyptHolidays(year),
            "Saudi Arabia"         => SaudiArabiaHolidays(year),
            "United Arab Emirates" => UAEHolidays(year),
            "United States"        => USAHolidays(year),
            "United Kingdom"       => UKHolidays(year),
            "Jordan"               => JordanHolidays(year),
            "Kuwait"               => KuwaitHolidays(year),
            "Qatar"                => QatarHolidays(year),
            "Bahrain"              => BahrainHolidays(year),
            "Oman"                 => OmanHolidays(year),
            "India"                => IndiaHolidays(year),
            "Germany"              => GermanyHolidays(year),
            "France"               => FranceHolidays(year),
            "Canada"               => CanadaHolidays(year),
            _                      => new List<HolidayItem>()
        };
    }

    /// <summary>
    /// Entries are not in calendar order: Sham El-Nessim (April 21) follows Labour Day (May 1), and
    /// the Eid block follows October, so a caller wanting chronological order must sort by Date.
    /// Multi-day holidays appear as one item per day with a "(Day n)" suffix.
    /// </summary>
    private static List<HolidayItem> EgyptHolidays(int y) =>
    [
        H("January 25 Revolution", y, 1, 25),
        H("Sinai Liberation Day", y, 4, 25),
        H("Labour Day", y, 5, 1),
        H("Sham El-Nessim", y, 4, 21),
        H("June 30 Revolution", y, 6, 30),
        H("Revolution Day", y, 7, 23),
        H("Armed Forces Day", y, 10, 6),
        H("Eid al-Fitr (Day 1)", y, 3, 31),
        H("Eid al-Fitr (Day 2)", y, 4, 1),
        H("Eid al-Fitr (Day 3)", y, 4, 2),
        H("Arafat Day", y, 6, 6),
        H("Eid al-Adha (Day 1)", y, 6, 7),
        H("Eid al-Adha (Day 2)", y, 6, 8),
        H("Eid al-Adha (Day 3)", y, 6, 9),
        H("Islamic New Year", y, 6, 27),
        H("Prophet's Birthday", y, 9, 5),
    ];

    /// <summary>
    /// Eid al-Fitr spans four items here (March 31 to April 3), against three in the other
    /// Arab-country lists, giving 10 items in all.
    /// </summary>
    private static List<HolidayItem> SaudiArabiaHolidays(int y) =>
    [
        H("Founding Day", y, 2, 22),
        H("Eid al-Fitr (Day 1)", y, 3, 31),
        H("Eid al-Fitr (Day 2)", y, 4, 1),
        H("Eid al-Fitr (Day 3)", y, 4, 2),
        H("Eid al-Fitr (Day 4)", y, 4, 3),
        H("Arafat Day", y, 6, 6),
        H("Eid al-Adha (Day 1)", y, 6, 7),
        H("Eid al-Adha (Day 2)", y, 6, 8),
        H("Eid al-Adha (Day 3)", y, 6, 9),
        H("Saudi National Day", y, 9, 23),
    ];

    /// <summary>
    /// The Eid, Arafat, Islamic New Year and Prophet's Birthday rows carry the same month and day
    /// here as in the Egypt, Jordan, Kuwait, Bahrain and Oman lists, so a change to one of these
    /// holidays has to be repeated in each list.
    /// </summary>
    private static List<HolidayItem> UAEHolidays(int y) =>
    [
        H("New Year's Day", y, 1, 1),
        H("Eid al-Fitr (Day 1)", y, 3, 31),
        H("Eid al-Fitr (Day 2)", y, 4, 1),
        H("Eid al-Fitr (Day 3)", y, 4, 2),
        H("Arafat Day", y, 6, 6),
        H("Eid al-Adha (Day 1)", y, 6, 7),
        H("Eid al-Adha (Day 2)", y, 6, 8),
        H("Eid al-Adha (Day 3)", y, 6, 9),
        H("Islamic New Year", y, 6, 27),
        H("Prophet's Birthday", y, 9, 5),
        H("Commemoration Day", y, 12, 1),
        H("National Day (Day 1)", y, 12, 2),
        H("National Day (Day 2)", y, 12, 3),
    ];

    /// <summary>
    /// These ten entries are listed in date order, unlike several of the Arab-country lists.
    /// </summary>
    private static List<HolidayItem> USAHolidays(int y) =>
    [
        H("New Year's Day", y, 1, 1),
        H("Martin Luther King Jr. Day", y, 1, 20),
        H("Presidents' Day", y, 2, 17),
        H("Memorial Day", y, 5, 26),
        H("Independence Day", y, 7, 4),
        H("Labor Day", y, 9, 1),
        H("Columbus Day", y, 10, 13),
        H("Veterans Day", y, 11, 11),
        H("Thanksgiving Day", y, 11, 27),
        H("Christmas Day", y, 12, 25),
    ];

    private static List<HolidayItem> UKHolidays(int y) =>
    [
        H("New Year's Day", y, 1, 1),
        H("Good Friday", y, 4, 18),
        H("Easter Monday", y, 4, 21),
        H("Early May Bank Holiday", y, 5, 5),
        H("Spring Bank Holiday", y, 5, 26),
        H("Summer Bank Holiday", y, 8, 25),
        H("Christmas Day", y, 12, 25),
        H("Boxing Day", y, 12, 26),
    ];

    private static List<HolidayItem> JordanHolidays(int y) =>
    [
        H("New Year's Day", y, 1, 1),
        H("Labour Day", y, 5, 1),
        H("Independence Day", y, 5, 25),
        H("Eid al-Fitr (Day 1)", y, 3, 31),
        H("Eid al-Fitr (Day 2)", y, 4, 1),
        H("Eid al-Fitr (Day 3)", y, 4, 2),
        H("Arafat Day", y, 6, 6),
        H("Eid al-Adha (Day 1)", y, 6, 7),
        H("Eid al-Adha (Day 2)", y, 6, 8),
        H("Eid al-Adha (Day 3)", y, 6, 9),
        H("Islamic New Year", y, 6, 27),
        H("Prophet's Birthday", y, 9, 5),
        H("Christmas Day", y, 12, 25),
    ];

    private static List<HolidayItem> KuwaitHolidays(int y) =>
    [
        H("New Year's Day", y, 1, 1),
        H("National Day", y, 2, 25),
        H("Liberation Day", y, 2, 26),
        H("Eid al-Fitr (Day 1)", y, 3, 31),
        H("Eid al-Fitr (Day 2)", y, 4, 1),
        H("Eid al-Fitr (Day 3)", y, 4, 2),
        H("Arafat Day", y, 6, 6),
        H("Eid al-Adha (Day 1)", y, 6, 7),
        H("Eid al-Adha (Day 2)", y, 6, 8),
        H("Eid al-Adha (Day 3)", y, 6, 9),
        H("Islamic New Year", y, 6, 27),
        H("Prophet's Birthday", y, 9, 5),
    ];

    private static List<HolidayItem> QatarHolidays(int y) =>
    [
        H("Eid al-Fitr (Day 1)", y, 3, 31),
        H("Eid al-Fitr (Day 2)", y, 4, 1),
        H("Eid al-Fitr (Day 3)", y, 4, 2),
        H("Arafat Day", y, 6, 6),
        H("Eid al-Adha (Day 1)", y, 6, 7),
        H("Eid al-Adha (Day 2)", y, 6, 8),
        H("Eid al-Adha (Day 3)", y, 6, 9),
        H("National Day", y, 12, 18),
    ];

    private static List<HolidayItem> BahrainHolidays(int y) =>
    [
        H("New Year's Day", y, 1, 1),
        H("Labour Day", y, 5, 1),
        H("Eid al-Fitr (Day 1)", y, 3, 31),
        H("Eid al-Fitr (Day 2)", y, 4, 1),
        H("Eid al-Fitr (Day 3)", y, 4, 2),
        H("Arafat Day", y, 6, 6),
        H("Eid al-Adha (Day 1)", y, 6, 7),
        H("Eid al-Adha (Day 2)", y, 6, 8),
        H("Eid al-Adha (Day 3)", y, 6, 9),
        H("Islamic New Year", y, 6, 27),
        H("Prophet's Birthday", y, 9, 5),
        H("National Day (Day 1)", y, 12, 16),
        H("National Day (Day 2)", y, 12, 17),
    ];

    private static List<HolidayItem> OmanHolidays(int y) =>
    [
        H("New Year's Day", y, 1, 1),
        H("Eid al-Fitr (Day 1)", y, 3, 31),
        H("Eid al-Fitr (Day 2)", y, 4, 1),
        H("Eid al-Fitr (Day 3)", y, 4, 2),
        H("Arafat Day", y, 6, 6),
        H("Eid al-Adha (Day 1)", y, 6, 7),
        H("Eid al-Adha (Day 2)", y, 6, 8),
        H("Eid al-Adha (Day 3)", y, 6, 9),
        H("Islamic New Year", y, 6, 27),
        H("Prophet's Birthday", y, 9, 5),
        H("National Day (Day 1)", y, 11, 18),
        H("National Day (Day 2)", y, 11, 19),
    ];

    private static List<HolidayItem> IndiaHolidays(int y) =>
    [
        H("Republic Day", y, 1, 26),
        H("Holi", y, 3, 14),
        H("Good Friday", y, 4, 18),
        H("Labour Day", y, 5, 1),
        H("Independence Day", y, 8, 15),
        H("Gandhi Jayanti", y, 10, 2),
        H("Diwali", y, 10, 20),
        H("Christmas Day", y, 12, 25),
    ];

    /// <summary>
    /// Good Friday, Easter Monday, Ascension Day and Whit Monday use the same month and day in
    /// every list where they appear (Germany, France, UK, Canada, India), so the lists stay aligned
    /// across countries.
    /// </summary>
    private static List<HolidayItem> GermanyHolidays(int y) =>
    [
        H("New Year's Day", y, 1, 1),
        H("Good Friday", y, 4, 18),
        H("Easter Monday", y, 4, 21),
        H("Labour Day", y, 5, 1),
        H("Ascension Day", y, 5, 29),
        H("Whit Monday", y, 6, 9),
        H("German Unity Day", y, 10, 3),
        H("Christmas Day", y, 12, 25),
        H("Second Christmas Day", y, 12, 26),
    ];

    private static List<HolidayItem> FranceHolidays(int y) =>
    [
        H("New Year's Day", y, 1, 1),
        H("Easter Monday", y, 4, 21),
        H("Labour Day", y, 5, 1),
        H("Victory in Europe Day", y, 5, 8),
        H("Ascension Day", y, 5, 29),
        H("Whit Monday", y, 6, 9),
        H("Bastille Day", y, 7, 14),
        H("Assumption of Mary", y, 8, 15),
        H("All Saints' Day", y, 11, 1),
        H("Armistice Day", y, 11, 11),
        H("Christmas Day", y, 12, 25),
    ];

    private static List<HolidayItem> CanadaHolidays(int y) =>
    [
        H("New Year's Day", y, 1, 1),
        H("Good Friday", y, 4, 18),
        H("Victoria Day", y, 5, 19),
        H("Canada Day", y, 7, 1),
        H("Labour Day", y, 9, 1),
        H("Thanksgiving Day", y, 10, 13),
        H("Remembrance Day", y, 11, 11),
        H("Christmas Day", y, 12, 25),
        H("Boxing Day", y, 12, 26),
    ];

    /// <summary>
    /// Builds one item at midnight with DateTimeKind.Unspecified. The DateTime constructor throws
    /// ArgumentOutOfRangeException for an impossible day. No current entry triggers this, because
    /// none uses February 29 or a day past the end of its month. Adding such an entry would make
    /// that country's whole call throw, not just skip the one holiday.
    /// </summary>
    private static HolidayItem H(string name, int year, int month, int day) =>
        new() { Name = name, Date = new DateTime(year, month, day) };
}
