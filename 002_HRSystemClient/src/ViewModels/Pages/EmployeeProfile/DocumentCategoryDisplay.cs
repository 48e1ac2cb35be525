/*
 * Maps a document category to a localized label from the application's resources. It falls back to
 * the caller's label, and then to the enum name.
 */
using HRSystem.Domain.Enums;

namespace HRSystem.Client.ViewModels.Pages.EmployeeProfile;

/// <summary>Localized document category labels (DocCat_* keys); other categories keep the given label.</summary>
public static class DocumentCategoryDisplay
{
    public static string ToDisplayString(DocumentCategory category, string? fallback)
    {
        var key = category switch
        {
            DocumentCategory.Contract => "DocCat_Contract",
            DocumentCategory.Identity => "DocCat_Identity",
            DocumentCategory.Certificate => "DocCat_Certificate",
            DocumentCategory.Resume => "DocCat_Resume",
            DocumentCategory.Performance => "DocCat_Performance",
            DocumentCategory.Medical => "DocCat_Medical",
            DocumentCategory.Other => "DocCat_Other",
            _ => null
        };
        // A listed category whose key is missing, or a missing running application, also takes the
        // fallback path. For example, an unlisted value with a blank fallback shows its enum name.
        if (key is not null && System.Windows.Application.Current?.Resources[key] is string text)
            return text;
        return string.IsNullOrWhiteSpace(fallback) ? category.ToString() : fallback;
    }
}
