/*
 * Turns English text from the server into Arabic when the culture name begins with "ar", and
 * otherwise returns it unchanged, with null turned into an empty string. Translate is for
 * messages: it looks the trimmed text up in the message table, and failing that rewrites a day
 * count such as "12 Days". TranslateTitle is for headings and looks only in the title table. The
 * two notification methods just forward to these. Both tables and the pattern are static and
 * read-only, so calls share no state and can come in any order.
 */
using System.Text.RegularExpressions;

namespace HRSystem.Application.Common.Localization;

/// <summary>
/// Puts the server's English titles and messages into the reader's language. Only Arabic cultures
/// ("ar", "ar-EG", ...) are translated; any other culture, and any text not known here, is returned
/// unchanged.
/// </summary>
public static class BackendMessageLocalizer
{
    /// <summary>
    /// The comparer ignores case, and every lookup trims the text first, so " error " finds the
    /// "Error" entry. Only TranslateTitle reads this table, so a title passed to Translate is not
    /// matched here.
    /// </summary>
    private static readonly Dictionary<string, string> ArabicTitles = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Request failed"] = "فشل الطلب",
        ["Error"] = "خطأ",
        ["Success"] = "تم بنجاح",
        ["Warning"] = "تحذير",
        ["Attendance Exception Created"] = "تم إنشاء استثناء حضور",
        ["Attendance Exception Resolved"] = "تمت معالجة استثناء الحضور",
        ["Attendance Log Created"] = "تم إنشاء سجل حضور",
        ["Attendance Log Deleted"] = "تم حذف سجل الحضور",
        ["Attendance Log Updated"] = "تم تحديث سجل الحضور",
        ["Contract Created"] = "تم إنشاء العقد",
        ["Contract Deleted"] = "تم حذف العقد",
        ["Contract Renewed"] = "تم تجديد العقد",
        ["Contract Terminated"] = "تم إنهاء العقد",
        ["Contract Updated"] = "تم تحديث العقد",
        ["Department Created"] = "تم إنشاء القسم",
        ["Department Deleted"] = "تم حذف القسم",
        ["Department Updated"] = "تم تحديث القسم",
        ["Document Deleted"] = "تم حذف المستند",
        ["Document Status Updated"] = "تم تحديث حالة المستند",
        ["Document Updated"] = "تم تحديث المستند",
        ["Document Uploaded"] = "تم رفع المستند",
        ["Employee Deleted"] = "تم حذف الموظف",
        ["Employee Finalized"] = "تم اعتماد الموظف",
        ["Employee Status Changed"] = "تم تغيير حالة الموظف",
        ["Employee Terminated"] = "تم إنهاء خدمة الموظف",
        ["Employee Updated"] = "تم تحديث بيانات الموظف",
        ["Event Created"] = "تم إنشاء الحدث",
        ["Event Deleted"] = "تم حذف الحدث",
        ["Event Updated"] = "تم تحديث الحدث",
        ["Goal Progress Updated"] = "تم تحديث تقدم الهدف",
        ["Leave Request Deleted"] = "تم حذف طلب الإجازة",
        ["Leave Request Submitted"] = "تم تقديم طلب إجازة",
        ["Leave Request Updated"] = "تم تحديث طلب الإجازة",
        ["Missing Punch Detection"] = "اكتشاف البصمات المفقودة",
        ["New Employee Added"] = "تمت إضافة موظف جديد",
        ["Payroll Adjustment Created"] = "تم إنشاء تعديل على الرواتب",
        ["Payroll Adjustment Deleted"] = "تم حذف تعديل الرواتب",
        ["Payroll Adjustment Updated"] = "تم تحديث تعديل الرواتب",
        ["Payroll Run Created"] = "تم إنشاء مسير الرواتب",
        ["Payroll Run Processed"] = "تمت معالجة مسير الرواتب",
        ["Performance Goal Created"] = "تم إنشاء هدف أداء",
        ["Performance Goal Deleted"] = "تم حذف هدف الأداء",
        ["Performance Goal Updated"] = "تم تحديث هدف الأداء",
        ["Performance Review Approved"] = "تم اعتماد تقييم الأداء",
        ["Performance Review Updated"] = "تم تحديث تقييم الأداء",
        ["Permissions Assigned"] = "تم تعيين الصلاحيات",
        ["Review Cycle Created"] = "تم إنشاء دورة التقييم",
        ["Review Cycle Updated"] = "تم تحديث دورة التقييم",
        ["Role Created"] = "تم إنشاء الدور",
        ["Role Deleted"] = "تم حذف الدور",
        ["Role Updated"] = "تم تحديث الدور",
        ["Salary Sent"] = "تم إرسال الراتب",
        ["Work Shift Created"] = "تم إنشاء وردية العمل",
        ["Work Shift Deleted"] = "تم حذف وردية العمل",
        ["Work Shift Updated"] = "تم تحديث وردية العمل",
    };

    /// <summary>
    /// Only Translate reads this table. An exact phrase found here wins over the day-count pattern.
    /// </summary>
    private static readonly Dictionary<string, string> ArabicMessages = new(StringComparer.OrdinalIgnoreCase)
    {
        ["An unexpected error occurred."] = "حدث خطأ غير متوقع.",
        ["Invalid credentials"] = "بيانات الدخول غير صحيحة",
        ["Invalid email or password"] = "البريد الإلكتروني أو كلمة المرور غير صحيحة",
    };

    /// <summary>
    /// It matches the whole string: an optional minus sign, digits with an optional decimal part,
    /// at least one space, then "Day" or "Days" in any case. For example, "12 Days" captures "12"
    /// and "-1.5 day" captures "-1.5", but "12Days" fails because a space is required.
    /// </summary>
    private static readonly Regex DaysCount = new(@"^\s*(-?\d+(?:\.\d+)?)\s+Days?\s*$", RegexOptions.IgnoreCase);

    /// <summary>A server message, e.g. an error or a leave balance such as "12 Days".</summary>
    public static string Translate(string? text, string? culture)
    {
        // Both early exits turn null into an empty string. A non-Arabic culture gets the text back
        // exactly as sent, whitespace included.
        if (string.IsNullOrEmpty(text) || !IsArabic(culture))
            return text ?? string.Empty;
        // The lookup uses the trimmed text, but the result is the stored Arabic, so any
        // surrounding whitespace is dropped.
        if (ArabicMessages.TryGetValue(text.Trim(), out var known))
            return known;
        // The untrimmed text is matched here, because the pattern's own leading and trailing
        // spaces absorb any whitespace.
        var days = DaysCount.Match(text);
        // The number is kept exactly as written, and the English unit becomes one Arabic word
        // whatever the count, so "12 Days" becomes "12" followed by that word. Text that does not
        // match is returned as given.
        return days.Success ? $"{days.Groups[1].Value} يوم" : text;
    }

    /// <summary>A short heading from the server, such as a toast title.</summary>
    public static string TranslateTitle(string? text, string? culture) =>
        !string.IsNullOrEmpty(text) && IsArabic(culture) && ArabicTitles.TryGetValue(text.Trim(), out var known)
            ? known
            : text ?? string.Empty;

    /// <summary>
    /// Notification titles follow the same title-table rules as any other heading.
    /// </summary>
    public static string TranslateNotificationTitle(string? title, string? culture) => TranslateTitle(title, culture);

    /// <summary>
    /// This goes through Translate, so notification bodies also get the day-count rewrite.
    /// </summary>
    public static string TranslateNotificationMessage(string? message, string? culture) => Translate(message, culture);

    /// <summary>
    /// This is a prefix test in any case, so "ar", "AR-sa" and "ar-EG" all count. A null culture
    /// gives false.
    /// </summary>
    private static bool IsArabic(string? culture) =>
        culture?.StartsWith("ar", StringComparison.OrdinalIgnoreCase) == true;
}
