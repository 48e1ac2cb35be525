/*
 * Backs the documents tab of an employee profile. It loads an employee's documents into a bindable
 * list, runs an upload dialog whose fields it resets and validates, and deletes, downloads or
 * opens documents through the document service. Each server result becomes a display item with a
 * formatted type, size and date, and changes to the list go through UiThreadHelper so they run on
 * the UI thread. Uploads use the id stored by SetEmployeeId, but LoadDocumentsAsync takes its own
 * id, so a caller has to supply the id both ways. A language change refreshes the category options
 * and re-labels the loaded items, and failures are logged and shown as notifications.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HRSystem.Application.DTOs;
using HRSystem.Client.Helpers;
using HRSystem.Client.Models;
using HRSystem.Client.Services;
using HRSystem.Client.Utilities;
using HRSystem.Domain.Enums;

namespace HRSystem.Client.ViewModels.Pages.EmployeeProfile;

/// <summary>
/// ViewModel for the Documents tab in the employee profile wizard.
/// </summary>
public partial class EmployeeProfileDocumentsViewModel : ObservableObject, IUploadDialogHost
{
    private readonly IDocumentService _documentService;
    private readonly IFileDialogService _fileDialogService;
    private readonly IEmployeeProfileLogger _logger;
    private readonly INotificationService _notifications;
    private readonly ISessionManager _sessionManager;
    /// <summary>
    /// Target employee for uploads only. It holds whatever SetEmployeeId last stored, and
    /// LoadDocumentsAsync does not update it.
    /// </summary>
    private Guid _employeeId;

    public ObservableCollection<DocumentItem> Documents { get; } = new();

    /// <summary>Category options for upload dialog. Refreshes on language change.</summary>
    public ObservableCollection<LocalizedOption> DocumentCategories { get; } = new()
    {
        new LocalizedOption(DocumentCategory.Contract, "DocCat_Contract"),
        new LocalizedOption(DocumentCategory.Identity, "DocCat_Identity"),
        new LocalizedOption(DocumentCategory.Certificate, "DocCat_Certificate"),
        new LocalizedOption(DocumentCategory.Resume, "DocCat_Resume"),
        new LocalizedOption(DocumentCategory.PerformanceReview, "DocCat_Performance"),
        new LocalizedOption(DocumentCategory.Medical, "DocCat_Medical"),
        new LocalizedOption(DocumentCategory.Other, "DocCat_Other")
    };

    [ObservableProperty]
    private string _documentSearchText = string.Empty;

    [ObservableProperty]
    private bool _isUploadDialogOpen;

    [ObservableProperty]
    private string _newDocumentName = string.Empty;

    [ObservableProperty]
    private int _newDocumentCategoryIndex = -1;

    [ObservableProperty]
    private DateTime? _newDocumentExpiry;

    [ObservableProperty]
    private string _uploadedFileName = string.Empty;

    [ObservableProperty]
    private bool _hasUploadedFile;

    [ObservableProperty]
    private string _documentsError = string.Empty;

    [ObservableProperty]
    private bool _isDocumentsLoading;

    public EmployeeProfileDocumentsViewModel(IDocumentService documentService, IFileDialogService fileDialogService, IEmployeeProfileLogger logger, INotificationService notifications, ISessionManager sessionManager)
    {
        _documentService = documentService;
        _fileDialogService = fileDialogService;
        _logger = logger;
        _notifications = notifications;
        _sessionManager = sessionManager;
        // The handler is a static lambda that receives the view model as a parameter, so it
        // captures no instance. It refreshes the option texts first and then rebuilds each
        // document's category label.
        LocalizationManager.AddWeakLanguageChangedHandler(this, static self =>
        {
            foreach (var c in self.DocumentCategories)
                c.RefreshDisplay();
            self.RelabelDocuments();
        });
    }

    /// <summary>
    /// Rebuilds each item's category label in place. Because DocumentItem is copied with a `with`
    /// expression, assigning through the indexer raises a Replace notification for each slot, which
    /// makes bound views redraw. An index loop is used because a foreach would fail once the
    /// collection is modified.
    /// </summary>
    private void RelabelDocuments()
    {
        for (var i = 0; i < Documents.Count; i++)
        {
            var d = Documents[i];
            // The current label is passed as the second argument, in the same way the mappers pass
            // the server's category name.
            Documents[i] = d with { CategoryLabel = DocumentCategoryDisplay.ToDisplayString(d.Category, d.CategoryLabel) };
        }
    }

    public void SetEmployeeId(Guid employeeId)
    {
        _employeeId = employeeId;
    }

    /// <summary>
    /// Keeps HasUploadedFile in step with the file path. This hook runs only when the value
    /// actually changes.
    /// </summary>
    partial void OnUploadedFileNameChanged(string value) => HasUploadedFile = !string.IsNullOrEmpty(value);

    private void ShowError(string message)
    {
        _notifications.ShowError("Documents", message);
    }

    [RelayCommand]
    private void UploadNewDocument()
    {
        // Without the Create permission the dialog simply does not open, and no message is shown.
        if (!PermissionHelper.HasPermission(_sessionManager.CurrentUser, "Documents", "Create")) return;
        NewDocumentName = string.Empty;
        NewDocumentCategoryIndex = -1;
        NewDocumentExpiry = null;
        UploadedFileName = string.Empty;
        // Set directly as well, because clearing a file name that is already empty does not
        // trigger the change hook.
        HasUploadedFile = false;
        IsUploadDialogOpen = true;
    }

    [RelayCommand]
    private void SelectUploadFile()
    {
        // The filter alternates labels and patterns, so the dialog offers two choices: the listed
        // document types, or all files.
        var file = _fileDialogService.ShowOpenFileDialog(new OpenFileDialogOptions(
            Title: "Select Document",
            Filter: "Supported Files|*.pdf;*.png;*.jpg;*.jpeg;*.docx|All Files|*.*"));
        // A null result means the dialog was cancelled, and the current selection is kept.
        if (file == null) return;
        UploadedFileName = file;
        // Fills the name only when it is blank, so a name the user typed survives. For example,
        // "C:\docs\contract.pdf" gives "contract".
        if (string.IsNullOrWhiteSpace(NewDocumentName))
            NewDocumentName = System.IO.Path.GetFileNameWithoutExtension(file);
    }

    [RelayCommand]
    private void CancelUpload() => IsUploadDialogOpen = false;

    /// <summary>
    /// Drop target for the upload dialog. It behaves like SelectUploadFile, but the dropped file's
    /// type is not checked against any filter.
    /// </summary>
    public void AcceptDroppedFile(string? path)
    {
        if (string.IsNullOrWhiteSpace(path)) return;
        UploadedFileName = path;
        if (string.IsNullOrWhiteSpace(NewDocumentName))
            NewDocumentName = System.IO.Path.GetFileNameWithoutExtension(path);
    }

    [RelayCommand]
    private async Task ConfirmUploadAsync()
    {
        DocumentsError = string.Empty;
        // Both checks run before the loading flag is raised, so an early return leaves the busy
        // state untouched.
        if (string.IsNullOrWhiteSpace(UploadedFileName))
        {
            ShowError(EmployeeProfileMessages.SelectFileFirst);
            return;
        }
        if (string.IsNullOrWhiteSpace(NewDocumentName))
        {
            ShowError(EmployeeProfileMessages.EnterDocumentName);
            return;
        }

        // Maps the selected index onto the category options. For example, index 2 gives
        // Certificate, and -1 (nothing chosen) or any out-of-range index gives Other.
        var category = NewDocumentCategoryIndex >= 0 && NewDocumentCategoryIndex < DocumentCategories.Count
            ? (DocumentCategory)DocumentCategories[NewDocumentCategoryIndex].Value
            : DocumentCategory.Other;

        IsDocumentsLoading = true;
        try
        {
            // Only the date part of the picker value is kept.
            DateOnly? expires = NewDocumentExpiry.HasValue ? DateOnly.FromDateTime(NewDocumentExpiry.Value) : null;
            var uploaded = await _documentService.UploadAsync(_employeeId, NewDocumentName.Trim(), null, category, expires, UploadedFileName!);
            if (uploaded != null)
            {
                // The new item is added and the dialog is closed only after a successful upload.
                // If the upload fails, the dialog stays open with its inputs so the user can
                // retry.
                await UiThreadHelper.RunOnUiAsync(() =>
                {
                    Documents.Add(MapDocumentDtoToItem(uploaded));
                    IsUploadDialogOpen = false;

                });
                _notifications.ShowSuccess("Document Uploaded", "Document has been uploaded successfully.");
            }
            else
            {
                ShowError(EmployeeProfileMessages.DocumentUploadFailed);
            }
        }
        catch (ApiException apiEx)
        {
            _logger.LogError(apiEx, nameof(ConfirmUploadAsync));
            // Falls back to a generic text when the API error has no message.
            var message = string.IsNullOrWhiteSpace(apiEx.Message) ? EmployeeProfileMessages.ApiRequestFailed : apiEx.Message;
            await UiThreadHelper.RunOnUiAsync(() =>
            {
                ShowError(message);
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(ConfirmUploadAsync));
            await UiThreadHelper.RunOnUiAsync(() =>
            {
                ShowError(ex.Message);
            });
        }
        finally
        {
            // Runs whether the upload succeeded, failed or threw, so the busy indicator always
            // turns off.
            await UiThreadHelper.RunOnUiAsync(() => IsDocumentsLoading = false);

        }
    }

    /// <summary>
    /// Replaces the whole list for the given employee. A null result is treated as an empty list.
    /// </summary>
    public async Task LoadDocumentsAsync(Guid employeeId)
    {
        DocumentsError = string.Empty;
        IsDocumentsLoading = true;
        try
        {
            var list = await _documentService.GetByEmployeeAsync(employeeId);
            await UiThreadHelper.RunOnUiAsync(() =>
            {
                Documents.Clear();
                foreach (var d in (list ?? new List<DocumentListDto>()))
                {
                    Documents.Add(MapDocumentListDtoToItem(d));
                }
            });
        }
        catch (ApiException apiEx)
        {
            _logger.LogError(apiEx, nameof(LoadDocumentsAsync));
            await UiThreadHelper.RunOnUiAsync(() =>
            {
                // Clearing the list on failure stops documents from an earlier load from staying
                // on screen.
                Documents.Clear();
                var message = string.IsNullOrWhiteSpace(apiEx.Message) ? EmployeeProfileMessages.ApiRequestFailed : apiEx.Message;
                ShowError(message);
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(LoadDocumentsAsync));
            await UiThreadHelper.RunOnUiAsync(() =>
            {
                Documents.Clear();
                ShowError(ex.Message);
            });
        }
        finally
        {
            await UiThreadHelper.RunOnUiAsync(() => IsDocumentsLoading = false);

        }
    }

    [RelayCommand]
    private async Task DeleteDocumentAsync(DocumentItem doc)
    {
        if (doc == null) return;
        // Without the Delete permission the command does nothing. Unlike upload and load, delete
        // does not raise the loading flag.
        if (!PermissionHelper.HasPermission(_sessionManager.CurrentUser, "Documents", "Delete")) return;
        DocumentsError = string.Empty;
        try
        {
            var ok = await _documentService.DeleteAsync(doc.Id);
            if (ok)
            {
                // The item is removed locally only after the server reports success. Remove
                // matches the first item that is equal to the one passed in.
                await UiThreadHelper.RunOnUiAsync(() => Documents.Remove(doc));
                _notifications.ShowSuccess("Document Deleted", "Document has been removed.");
            }
            else{
                ShowError(EmployeeProfileMessages.DocumentDeleteFailed);
            }
        }
        catch (ApiException apiEx)
        {
            _logger.LogError(apiEx, nameof(DeleteDocumentAsync));
            var message = string.IsNullOrWhiteSpace(apiEx.Message) ? EmployeeProfileMessages.ApiRequestFailed : apiEx.Message;
            ShowError(message);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(DeleteDocumentAsync));
            ShowError(ex.Message);
        }
    }

    [RelayCommand]
    private async Task DownloadDocumentAsync(DocumentItem doc)
    {
        if (doc == null) return;
        var savePath = _fileDialogService.ShowSaveFileDialog(new SaveFileDialogOptions(
            Title: "Save Document",
            Filter: "All Files|*.*",
            FileName: doc.Name));
        // A null save path means the user cancelled the dialog.
        if (savePath == null) return;
        DocumentsError = string.Empty;
        try
        {
            // Only the directory of the chosen path is passed to the service. If the path has no
            // directory part, the method returns without a message.
            var dir = System.IO.Path.GetDirectoryName(savePath);
            if (string.IsNullOrEmpty(dir)) return;
            var path = await _documentService.DownloadAsync(doc.Id, dir);
            // The returned path is checked only for being empty. An empty result is reported as a
            // failed download.
            if (string.IsNullOrEmpty(path))
            {
                ShowError(EmployeeProfileMessages.DocumentDownloadFailed);

            }
        }
        catch (ApiException apiEx)
        {
            _logger.LogError(apiEx, nameof(DownloadDocumentAsync));
            var message = string.IsNullOrWhiteSpace(apiEx.Message) ? EmployeeProfileMessages.ApiRequestFailed : apiEx.Message;
            ShowError(message);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(DownloadDocumentAsync));
            ShowError(ex.Message);
        }
    }

    [RelayCommand]
    private async Task ViewDocumentAsync(DocumentItem doc)
    {
        if (doc == null) return;
        // Each document gets its own folder under the system temp path, named by its id, so files
        // from different documents with the same name do not collide. CreateDirectory does nothing
        // if the folder already exists.
        var dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "HRSystem", doc.Id.ToString());
        System.IO.Directory.CreateDirectory(dir);
        try
        {
            var path = await _documentService.DownloadAsync(doc.Id, dir);
            if (!string.IsNullOrEmpty(path))
            {
                // UseShellExecute opens the file with the application the shell associates with
                // its extension.
                Process.Start(new ProcessStartInfo { FileName = path, UseShellExecute = true });
            }
        }
        catch (Exception ex)
        {
            // Errors here are logged only, and the user sees no notification.
            _logger.LogError(ex, nameof(ViewDocumentAsync));
        }
    }

    /// <summary>
    /// Builds the metadata text from the extension and size. For example, "report.pdf" with 2048
    /// bytes gives "PDF • 2.0 KB". Without a file name the type becomes "—", and a size of 0 or
    /// less leaves only the type. The date uses the current culture's abbreviated month name.
    /// </summary>
    private static DocumentItem MapDocumentListDtoToItem(DocumentListDto dto)
    {
        var ext = string.IsNullOrEmpty(dto.FileName) ? "—" : System.IO.Path.GetExtension(dto.FileName).TrimStart('.').ToUpperInvariant();
        var size = dto.FileSize > 0 ? FormatFileSize(dto.FileSize) : "";
        var meta = string.IsNullOrEmpty(size) ? ext : ext + " • " + size;
        var date = dto.CreatedAt.ToString("MMM dd, yyyy");
        return new DocumentItem(dto.Id, dto.Name, meta, dto.Category, DocumentCategoryDisplay.ToDisplayString(dto.Category, dto.CategoryName), date);
    }

    /// <summary>
    /// Has the same shape as the list mapper but reads the full DTO that UploadAsync returns.
    /// </summary>
    private static DocumentItem MapDocumentDtoToItem(DocumentDto dto)
    {
        var ext = string.IsNullOrEmpty(dto.FileName) ? "—" : System.IO.Path.GetExtension(dto.FileName).TrimStart('.').ToUpperInvariant();
        var size = dto.FileSize > 0 ? FormatFileSize(dto.FileSize) : "";
        var meta = string.IsNullOrEmpty(size) ? ext : ext + " • " + size;
        var date = dto.CreatedAt.ToString("MMM dd, yyyy");
        return new DocumentItem(dto.Id, dto.Name, meta, dto.Category, DocumentCategoryDisplay.ToDisplayString(dto.Category, dto.CategoryName), date);
    }

    /// <summary>
    /// Uses binary steps of 1024. For example, 1023 gives "1023 B", 1536 gives "1.5 KB" and
    /// 5,242,880 gives "5.0 MB". Nothing goes above MB, so 2 GiB shows as "2048.0 MB". The decimal
    /// separator follows the current culture.
    /// </summary>
    private static string FormatFileSize(long bytes)
    {
        if (bytes < 1024) return $"{bytes} B";
        if (bytes < 1024 * 1024) return $"{bytes / 1024.0:F1} KB";
        return $"{bytes / (1024.0 * 1024.0):F1} MB";
    }
}
