/*
 * Builds localized "showing X to Y of N" labels and page counts for paged attendance lists, and
 * the three range formats differ only in separators and noun. Each label reads its words from
 * application resources and falls back to the key when a resource is absent.
 */
using System.Windows;

namespace HRSystem.Client.ViewModels.Pages.Attendance;

public static class PaginationFormatter
{
    private static string Res(string key) =>
        System.Windows.Application.Current.Resources[key] as string ?? key;

    public static string FormatResultRange(int page, int pageSize, int totalCount, string noun = "")
    {
        // An empty noun selects the generic results word.
        var suffix = string.IsNullOrEmpty(noun) ? Res("Att_Results") : noun;
        if (totalCount == 0)
            return $"{Res("Att_Showing")} 0 {suffix}";

        // 1-based bounds: page 3, size 20, total 45 gives from 41 and to min(60, 45) = 45.
        var from = (page - 1) * pageSize + 1;
        var to = Math.Min(page * pageSize, totalCount);
        return $"{Res("Att_Showing")} {from} {Res("Att_To")} {to} {Res("Att_Of")} {totalCount} {suffix}";
    }

    public static string FormatExceptionRange(int page, int pageSize, int totalCount)
    {
        if (totalCount == 0)
            return $"{Res("Att_Showing")} 0 {Res("Att_ExceptionsNoun")}";

        var from = (page - 1) * pageSize + 1;
        var to = Math.Min(page * pageSize, totalCount);
        return $"{Res("Att_Showing")} {from}-{to} {Res("Att_Of")} {totalCount} {Res("Att_ExceptionsNoun")}";
    }

    public static string FormatEmployeeRange(int page, int pageSize, int totalCount)
    {
        if (totalCount == 0)
            return $"{Res("Att_Showing")} 0 {Res("Att_Employees")}";

        var from = (page - 1) * pageSize + 1;
        var to = Math.Min(page * pageSize, totalCount);
        return $"{Res("Att_Showing")} {from} - {to} {Res("Att_Of")} {totalCount} {Res("Att_Employees")}";
    }

    /// <summary>
    /// Page size is clamped to at least 1 to avoid dividing by zero; total 45 with size 20 gives
    /// ceil(2.25) = 3, and total 0 gives 0.
    /// </summary>
    public static int TotalPages(int totalCount, int pageSize) =>
        (int)Math.Ceiling(totalCount / (double)Math.Max(pageSize, 1));
}
