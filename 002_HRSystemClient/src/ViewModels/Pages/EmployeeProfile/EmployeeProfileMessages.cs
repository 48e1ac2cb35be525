/*
 * Holds the user-facing texts for the employee profile view models, mostly as fixed English
 * constants that are compiled into callers. The documents view model uses the document texts for
 * validation and failure notices, and uses ApiRequestFailed when an API error has no message.
 */
namespace HRSystem.Client.ViewModels.Pages.EmployeeProfile;

/// <summary>
/// Centralized user-facing messages and error text for Employee Profile
/// and related wizard ViewModels.
/// </summary>
public static class EmployeeProfileMessages
{
    // Core / generic
    public const string EmployeeNotFound = "Employee not found.";
    public const string SaveFailedGeneric = "Failed to save changes.";
    public const string JobUpdateFailed = "Failed to update job details.";

    /// <summary>
    /// Unlike the constants, this is looked up on each access from the running WPF application's
    /// resources, so it follows the current resource set. It falls back to the English text when
    /// the key is missing or is not a string.
    /// </summary>
    public static string InvalidPhone =>
        System.Windows.Application.Current.Resources["Wiz_InvalidPhone"] as string
        ?? "Enter a valid phone number (digits only, at least 7 digits).";

    // Profile photo
    public const string ProfilePhotoUpdated = "Profile photo updated successfully.";
    public const string ProfilePhotoSaveFailed = "Failed to save profile photo.";
    /// <summary>
    /// Ends with a colon and no trailing space.
    /// </summary>
    public const string ProfilePhotoUploadFailedPrefix = "Failed to upload photo:";

    // Documents
    public const string SelectFileFirst = "Please select a file first.";
    public const string EnterDocumentName = "Please enter a document name.";
    public const string DocumentUploadFailed = "Failed to upload document.";
    public const string DocumentDeleteFailed = "Failed to delete document.";
    public const string DocumentDownloadFailed = "Failed to download document.";

    // API / transport
    public const string ApiRequestFailed = "Request could not be completed. Please try again.";
}
