/*
 * Drives a two-tab page that lists documents and policies page by page, and lets the user upload,
 * download, delete and inspect them. The filter and page-size properties are generated observable
 * properties. Their change hooks reset the page to 1 and call the load methods. Each load replaces
 * the bound collection, copies the totals and the page number back from the service result, then
 * refreshes the page buttons and the prev/next commands. An upload runs in order: UploadDocument
 * clears and opens the dialog, SelectUploadFile or AcceptDroppedFile sets the path, and
 * ConfirmUpload validates and sends it. Upload and delete are gated by session permissions, and
 * every operation shares the IsLoading flag.
 */
using System.IO;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HRSystem.Application.DTOs;
using HRSystem.Client.Helpers;
using HRSystem.Client.Models;
using HRSystem.Client.Services;
using HRSystem.Client.ViewModels.Pages.EmployeeProfile;
using HRSystem.Domain.Enums;

namespace HRSystem.Client.ViewModels.Pages;

public partial class DocumentsViewModel : ObservableObject, IRefreshable, IUploadDialogHost
{
    /// <summary>
    /// Every document list shown on the page comes from this service's GetAllAsync; uploads,
    /// downloads and deletes also go through it.
    /// </summary>
    private readonly IDocumentService _documentService;
    private readonly IPolicyService _policyService;
    private readonly IFileDialogService _fileDialogService;
    private readonly INotificationService _notifications;
    /// <summary>
    /// Source of the current user and plan features read by the permission and module checks below.
    /// </summary>
    private readonly ISessionManager _sessionManager;

    /// <summary>
    /// Fixed page size for every policy request and for PolicyPaginationInfo, and the initial
    /// document page size.
    /// </summary>
    private const int DefaultPageSize = 15;

    [ObservableProperty]
    private bool _isToastVisible;

    /// <summary>
    /// Holds the timer of the toast currently on screen, so a newer toast or a dismiss can cancel
    /// its pending hide.
    /// </summary>
    private System.Threading.CancellationTokenSource? _toastCts;

    private async Task ShowToastAsync(string message, bool isSuccess = true)
    {
        // Cancel before replacing: otherwise an older toast's delay would finish and hide this
        // newer message early.
        _toastCts?.Cancel();
        _toastCts = new System.Threading.CancellationTokenSource();
        ToastMessage = message;
        ToastIsSuccess = isSuccess;
        IsToastVisible = true;
        // A cancelled wait returns without hiding, leaving visibility to whichever call cancelled
        // it.
        try { await Task.Delay(3500, _toastCts.Token); }
        catch (OperationCanceledException) { return; }
        IsToastVisible = false;
    }

    [RelayCommand]
    private void DismissToast()
    {
        // Stops the pending hide timer, so the earlier ShowToastAsync call exits without touching
        // the flag again.
        _toastCts?.Cancel();
        IsToastVisible = false;
    }

    /// <summary>
    /// Changing the index runs OnSelectedTabIndexChanged, which loads the tab's list when it is
    /// still empty.
    /// </summary>
    [RelayCommand]
    private void ShowDocumentsTab() => SelectedTabIndex = 0;

    [RelayCommand]
    private void ShowPoliciesTab() => SelectedTabIndex = 1;

    /// <summary>
    /// Busy flag shared by every list load and by upload, download, delete and policy fetch.
    /// </summary>
    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private string _toastMessage = string.Empty;

    [ObservableProperty]
    private bool _toastIsSuccess = true;

    [ObservableProperty]
    private string _pageTitle = "Documents & Policy";

    [ObservableProperty]
    private int _selectedTabIndex;

    // ========== DOCUMENTS TAB ==========

    [ObservableProperty]
    private string _documentSearchText = string.Empty;

    /// <summary>
    /// 0 means every category; a higher index is cast directly to DocumentCategory in
    /// LoadDocumentsAsync, so the index is used as the enum value.
    /// </summary>
    [ObservableProperty]
    private int _selectedDocumentCategoryIndex;

    /// <summary>
    /// Mapped to an extension by ResolveFileExtensionFilter; 0 means any type.
    /// </summary>
    [ObservableProperty]
    private int _selectedDocumentFileTypeIndex;

    [ObservableProperty]
    private DateTime? _documentDateFrom;

    /// <summary>
    /// Treated as inclusive: LoadDocumentsAsync extends it to the last tick of that day.
    /// </summary>
    [ObservableProperty]
    private DateTime? _documentDateTo;

    /// <summary>
    /// Changing the size resets to page 1 and reloads through OnSelectedDocumentPageSizeChanged.
    /// </summary>
    [ObservableProperty]
    private int _selectedDocumentPageSize = DefaultPageSize;

    /// <summary>
    /// 1-based; LoadDocumentsAsync overwrites it with the page the server reports back.
    /// </summary>
    [ObservableProperty]
    private int _documentCurrentPage = 1;

    [ObservableProperty]
    private int _documentTotalPages;

    [ObservableProperty]
    private int _documentTotalCount;

    [ObservableProperty]
    private bool _isUploadDialogOpen;

    [ObservableProperty]
    private string _newDocumentName = string.Empty;

    /// <summary>
    /// -1 means no category chosen, which makes ConfirmUpload infer one from the file name.
    /// </summary>
    [ObservableProperty]
    private int _newDocumentCategoryIndex = -1;

    [ObservableProperty]
    private DateTime? _newDocumentExpiry;

    /// <summary>
    /// Holds the full local path of the file to upload; every assignment updates HasUploadedFile.
    /// </summary>
    [ObservableProperty]
    private string _uploadedFileName = string.Empty;

    [ObservableProperty]
    private bool _hasUploadedFile;

    [ObservableProperty]
    private bool _isDocumentsLoading;

    public ObservableCollection<DocumentListDto> Documents { get; } = new();
    public ObservableCollection<int> DocumentPageSizeOptions { get; } = new() { 15, 25, 50, 100 };
    /// <summary>
    /// Rebuilt by BuildDocumentPageNumbers after every document load; an item with a null number
    /// marks more pages beyond the window.
    /// </summary>
    public ObservableCollection<PageItem> DocumentPageNumbers { get; } = new();

    // Document categories for upload
    public ObservableCollection<LocalizedOption> DocumentCategories { get; } = new()
    {
        new(DocumentCategory.Contract, "DocCat_Contract"),
        new(DocumentCategory.Identity, "DocCat_Identity"),
        new(DocumentCategory.Certificate, "DocCat_Certificate"),
        new(DocumentCategory.Resume, "DocCat_Resume"),
        new(DocumentCategory.Performance, "DocCat_Performance"),
        new(DocumentCategory.Medical, "DocCat_Medical"),
        new(DocumentCategory.Other, "DocCat_Other"),
    };

    // ========== POLICIES TAB ==========

    [ObservableProperty]
    private string _policySearchText = string.Empty;

    /// <summary>
    /// 0 means all statuses; any higher index is cast straight to PolicyStatus in
    /// LoadPoliciesAsync.
    /// </summary>
    [ObservableProperty]
    private int _selectedPolicyStatusIndex;

    [ObservableProperty]
    private int _policyCurrentPage = 1;

    [ObservableProperty]
    private int _policyTotalPages;

    [ObservableProperty]
    private int _policyTotalCount;

    /// <summary>
    /// Set together with SelectedPolicyDetail by ViewPolicy and cleared by ClosePolicyDetail.
    /// </summary>
    [ObservableProperty]
    private bool _isPolicyDetailVisible;

    [ObservableProperty]
    private PolicyDto? _selectedPolicyDetail;

    public ObservableCollection<PolicyListDto> Policies { get; } = new();

    // ========== CTOR ==========

    public DocumentsViewModel(
        IDocumentService documentService,
        IPolicyService policyService,
        IFileDialogService fileDialogService,
        INotificationService notifications,
        ISessionManager sessionManager)
    {
        _documentService = documentService;
        _policyService = policyService;
        _fileDialogService = fileDialogService;
        _notifications = notifications;
        _sessionManager = sessionManager;

        // Relabel category options on the fly when the user switches language.
        LocalizationManager.LanguageChanged += (_, _) =>
        {
            // Each option re-reads its label for the new language.
            foreach (var c in DocumentCategories)
            {
                c.RefreshDisplay();
            }

            // Re-render documents already in the grid with their new category label.
            RelabelDocuments();
            // These strings are built from a translated template on each read, so bindings must be
            // told to read them again.
            OnPropertyChanged(nameof(DocumentPaginationInfo));
            OnPropertyChanged(nameof(PolicyPaginationInfo));
        };

        // Only documents load at construction; policies wait until their tab is first shown. The
        // task is not awaited, so the constructor returns before the list arrives.
        _ = LoadDocumentsAsync();
    }

    /// <summary>
    /// Evaluated from the current session user on every read; nothing raises a change notification
    /// for it.
    /// </summary>
    public bool CanUploadDocument =>
        PermissionHelper.HasPermission(_sessionManager.CurrentUser, "Documents", "Create");

    public bool CanDeleteDocument =>
        PermissionHelper.HasPermission(_sessionManager.CurrentUser, "Documents", "Delete");

    /// <summary>The server serves policies only on plans with the Policies module.</summary>
    public bool CanViewPolicies => PlanHelper.IsModuleAllowed(_sessionManager.CurrentPlanFeatures, "Policies");

    /// <summary>
    /// Looks up a string resource of the running WPF application, falling back to the key itself
    /// when there is no application or the entry is not a string.
    /// </summary>
    private static string Res(string key) =>
        System.Windows.Application.Current?.Resources[key] as string ?? key;

    /// <summary>
    /// Re-localize the category labels of the document rows currently in the grid, since the
    /// language can change after the rows were loaded.
    /// </summary>
    private void RelabelDocuments()
    {
        // Assigning by index replaces each row, which raises a Replace change on the collection so
        // the grid redraws it.
        for (var i = 0; i < Documents.Count; i++)
        {
            var doc = Documents[i];
            Documents[i] = LocalizeDocument(doc);
        }
    }

    /// <summary>
    /// Returns a copy whose CategoryName is the display text for the row's category, passing the
    /// server's name along; the original row is left unchanged.
    /// </summary>
    private static DocumentListDto LocalizeDocument(DocumentListDto doc) =>
        doc with
        {
            CategoryName = DocumentCategoryDisplay.ToDisplayString(doc.Category, doc.CategoryName)
        };

    /// <summary>
    /// Accepts a file path dragged onto the upload drop area and pre-fills the file name
    /// (same behavior as opening a file through the picker).
    /// </summary>
    public void AcceptDroppedFile(string path)
    {
        // Ignored when the user may not upload or the path is blank.
        if (!CanUploadDocument || string.IsNullOrWhiteSpace(path)) return;
        UploadedFileName = path;
        // A name the user already typed is kept, and only an empty name is filled: a drop of
        // C:\scan\offer.pdf gives offer.
        if (string.IsNullOrWhiteSpace(NewDocumentName))
            NewDocumentName = Path.GetFileNameWithoutExtension(path);
    }

    public async Task RefreshAsync()
    {
        // Both lists load in parallel; the task completes when both have finished.
        await Task.WhenAll(
            LoadDocumentsAsync(),
            LoadPoliciesAsync());
    }

    // ========== DOCUMENT COMMANDS ==========

    [RelayCommand]
    private async Task RefreshDocuments()
    {
        await LoadDocumentsAsync();
    }

    [RelayCommand]
    private async Task SearchDocuments()
    {
        // Page 1 first; the page's change hook only refreshes the pagination text, so the explicit
        // load below does the fetch.
        DocumentCurrentPage = 1;
        await LoadDocumentsAsync();
    }

    [RelayCommand]
    private async Task ClearDocumentFilters()
    {
        // Each assignment that changes a value fires its own hook, which resets to page 1 and
        // starts a reload; the final await then loads once more with all filters cleared.
        DocumentSearchText = string.Empty;
        SelectedDocumentCategoryIndex = 0;
        SelectedDocumentFileTypeIndex = 0;
        DocumentDateFrom = null;
        DocumentDateTo = null;
        DocumentCurrentPage = 1;
        await LoadDocumentsAsync();
    }

    [RelayCommand]
    private void UploadDocument()
    {
        // Clears leftover input from an earlier attempt before opening the dialog.
        if (!CanUploadDocument) return;
        NewDocumentName = string.Empty;
        NewDocumentCategoryIndex = -1;
        NewDocumentExpiry = null;
        UploadedFileName = string.Empty;
        HasUploadedFile = false;
        IsUploadDialogOpen = true;
    }

    [RelayCommand]
    private void SelectUploadFile()
    {
        var options = new OpenFileDialogOptions(
            Title: "Select Document to Upload",
            Filter: "Supported Files|*.pdf;*.png;*.jpg;*.jpeg;*.docx;*.doc|All Files|*.*");

        // A blank result is treated as a cancel and leaves the fields as they were.
        var result = _fileDialogService.ShowOpenFileDialog(options);
        if (!string.IsNullOrWhiteSpace(result))
        {
            UploadedFileName = result;
            if (string.IsNullOrWhiteSpace(NewDocumentName))
            {
                NewDocumentName = Path.GetFileNameWithoutExtension(result);
            }
        }
    }

    [RelayCommand]
    private void CancelUpload()
    {
        // Closes without clearing the fields; UploadDocument clears them the next time the dialog
        // opens.
        IsUploadDialogOpen = false;
    }

    [RelayCommand]
    private async Task ConfirmUpload()
    {
        // The permission is checked again at submit time, not only when the dialog opens.
        if (!CanUploadDocument) return;

        if (string.IsNullOrWhiteSpace(UploadedFileName))
        {
            _notifications.ShowError("Documents", "Please select a file to upload first.");
            return;
        }

        if (string.IsNullOrWhiteSpace(NewDocumentName))
        {
            _notifications.ShowError("Documents", "Please enter a document name.");
            return;
        }

        // A picked index in range wins; otherwise the category is guessed from the file name, e.g.
        // index -1 with Employment_Contract.pdf gives Contract.
        var category = NewDocumentCategoryIndex >= 0 && NewDocumentCategoryIndex < DocumentCategories.Count
            ? (DocumentCategory)DocumentCategories[NewDocumentCategoryIndex].Value
            : ResolveCategoryFromFileName(UploadedFileName);

        // Only the calendar date is sent; the picker's time of day is dropped.
        DateOnly? expiry = NewDocumentExpiry.HasValue
            ? DateOnly.FromDateTime(NewDocumentExpiry.Value)
            : null;

        IsDocumentsLoading = true;
        IsLoading = true;
        try
        {
            var result = await _documentService.UploadAsync(
                employeeId: Guid.Empty,
                name: NewDocumentName.Trim(),
                description: null,
                category: category,
                expiryDate: expiry,
                localFilePath: UploadedFileName);

            // A null result means failure. On success the dialog closes and the documents tab is
            // shown and reloaded so the new row appears.
            if (result is not null)
            {
                IsUploadDialogOpen = false;
                SelectedTabIndex = 0;
                await LoadDocumentsAsync();
                _notifications.ShowSuccess("Document Uploaded", "Document uploaded successfully.");
            }
            else
            {
                _notifications.ShowError("Documents", "Failed to upload document.");
            }
        }
        finally
        {
            IsDocumentsLoading = false;
            IsLoading = false;
        }
    }

    [RelayCommand]
    private async Task DownloadDocument(Guid documentId)
    {
        // Only rows on the current page can be found; an unknown id does nothing.
        var document = Documents.FirstOrDefault(d => d.Id == documentId);
        if (document is null) return;

        var saveOptions = new SaveFileDialogOptions(
            Title: "Save Document",
            Filter: "All Files|*.*",
            FileName: document.FileName);

        var savePath = _fileDialogService.ShowSaveFileDialog(saveOptions);

        if (string.IsNullOrWhiteSpace(savePath)) return;

        // The service is given only the folder, so the file name the user picked is applied
        // afterwards.
        var saveFolder = Path.GetDirectoryName(savePath)!;
        var desiredName = Path.GetFileName(savePath);

        IsLoading = true;
        try
        {
            var result = await _documentService.DownloadAsync(documentId, saveFolder);
            if (result is not null && File.Exists(result))
            {
                // When the service saved under a different name, the file is renamed to the chosen
                // one, replacing any file already there: saving report.pdf as final.pdf moves it
                // to final.pdf in the same folder. The comparison ignores case, so a difference
                // only in case leaves the file as saved.
                if (!string.Equals(Path.GetFileName(result), desiredName, StringComparison.OrdinalIgnoreCase))
                {
                    var finalPath = Path.Combine(saveFolder, desiredName);
                    File.Move(result, finalPath, overwrite: true);
                }

                _notifications.ShowSuccess("Document Downloaded", "Document downloaded successfully.");
            }
            else
            {
                _notifications.ShowError("Documents", "Failed to download document.");
            }
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private async Task DeleteDocument(Guid documentId)
    {
        // Delete has its own permission, separate from upload.
        if (!CanDeleteDocument) return;

        var document = Documents.FirstOrDefault(d => d.Id == documentId);
        if (document is null) return;

        var confirm = System.Windows.MessageBox.Show(
            $"Are you sure you want to delete '{document.Name}'? This action cannot be undone.",
            "Confirm Delete",
            System.Windows.MessageBoxButton.YesNo,
            System.Windows.MessageBoxImage.Warning);

        // Any answer but Yes cancels, including closing the box.
        if (confirm != System.Windows.MessageBoxResult.Yes) return;

        IsLoading = true;
        try
        {
            var success = await _documentService.DeleteAsync(documentId);
            if (success)
            {
                _notifications.ShowSuccess("Document Deleted", "Document has been removed.");
                // Reloads the same page after the removal.
                await LoadDocumentsAsync();
            }
            else
            {
                System.Windows.MessageBox.Show("Failed to delete document.", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand(CanExecute = nameof(CanGoPrevDocumentPage))]
    private async Task PrevDocumentPage()
    {
        // Same bound as CanGoPrevDocumentPage, so a call on page 1 does nothing.
        if (DocumentCurrentPage > 1)
        {
            DocumentCurrentPage--;
            await LoadDocumentsAsync();
        }
    }

    private bool CanGoPrevDocumentPage() => DocumentCurrentPage > 1;

    [RelayCommand(CanExecute = nameof(CanGoNextDocumentPage))]
    private async Task NextDocumentPage()
    {
        if (DocumentCurrentPage < DocumentTotalPages)
        {
            DocumentCurrentPage++;
            await LoadDocumentsAsync();
        }
    }

    private bool CanGoNextDocumentPage() => DocumentCurrentPage < DocumentTotalPages;

    [RelayCommand]
    private async Task GoToDocumentPage(object param)
    {
        // Only an int between 1 and DocumentTotalPages that differs from the current page triggers
        // a load; any other parameter, such as null, is ignored.
        if (param is int page && page >= 1 && page <= DocumentTotalPages && page != DocumentCurrentPage)
        {
            DocumentCurrentPage = page;
            await LoadDocumentsAsync();
        }
    }

    private void BuildDocumentPageNumbers()
    {
        DocumentPageNumbers.Clear();
        // Shows a window of at most three pages starting one before the current page. With 5
        // pages: on page 1 it is 1-3 plus an ellipsis, on page 3 it is 2-4 plus an ellipsis, and
        // on page 5 it is 4-5 with none. With 0 pages the loop adds nothing.
        var start = Math.Max(1, DocumentCurrentPage - 1);
        var end = Math.Min(DocumentTotalPages, start + 2);
        for (var i = start; i <= end; i++)
        {
            DocumentPageNumbers.Add(new PageItem(i, i == DocumentCurrentPage));
        }

        // A null-numbered item marks that pages exist beyond the window.
        if (DocumentTotalPages > end)
        {
            DocumentPageNumbers.Add(new PageItem(null, false));
        }
    }

    // ========== POLICY COMMANDS ==========

    [RelayCommand]
    private async Task RefreshPolicies()
    {
        await LoadPoliciesAsync();
    }

    [RelayCommand]
    private async Task SearchPolicies()
    {
        // Page 1 first; the page's change hook only updates the pagination text, so the load below
        // does the fetch.
        PolicyCurrentPage = 1;
        await LoadPoliciesAsync();
    }

    [RelayCommand]
    private async Task ViewPolicy(Guid policyId)
    {
        // Fetches the full policy by id instead of using the list row, then shows it in the detail
        // panel.
        IsLoading = true;
        try
        {
            var policy = await _policyService.GetByIdAsync(policyId);
            if (policy is not null)
            {
                SelectedPolicyDetail = policy;
                IsPolicyDetailVisible = true;
            }
            else
            {
                System.Windows.MessageBox.Show("Failed to load policy details.", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private void ClosePolicyDetail()
    {
        IsPolicyDetailVisible = false;
        SelectedPolicyDetail = null;
    }

    [RelayCommand]
    private async Task DeletePolicy(Guid policyId)
    {
        // Only policies on the current page can be found; an unknown id does nothing.
        var policy = Policies.FirstOrDefault(p => p.Id == policyId);
        if (policy is null) return;

        var confirm = System.Windows.MessageBox.Show(
            $"Are you sure you want to delete '{policy.Title}'? This action cannot be undone.",
            "Confirm Delete",
            System.Windows.MessageBoxButton.YesNo,
            System.Windows.MessageBoxImage.Warning);

        if (confirm != System.Windows.MessageBoxResult.Yes) return;

        IsLoading = true;
        try
        {
            var success = await _policyService.DeleteAsync(policyId);
            if (success)
            {
                _notifications.ShowSuccess("Policy Deleted", "Policy has been removed.");
                // Closes the detail panel when it shows the policy just deleted, so the removed
                // record is no longer on screen.
                if (SelectedPolicyDetail?.Id == policyId)
                {
                    ClosePolicyDetail();
                }

                await LoadPoliciesAsync();
            }
            else
            {
                System.Windows.MessageBox.Show("Failed to delete policy.", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand(CanExecute = nameof(CanGoPrevPolicyPage))]
    private async Task PrevPolicyPage()
    {
        if (PolicyCurrentPage > 1)
        {
            PolicyCurrentPage--;
            await LoadPoliciesAsync();
        }
    }

    private bool CanGoPrevPolicyPage() => PolicyCurrentPage > 1;

    [RelayCommand(CanExecute = nameof(CanGoNextPolicyPage))]
    private async Task NextPolicyPage()
    {
        if (PolicyCurrentPage < PolicyTotalPages)
        {
            PolicyCurrentPage++;
            await LoadPoliciesAsync();
        }
    }

    private bool CanGoNextPolicyPage() => PolicyCurrentPage < PolicyTotalPages;

    /// <summary>
    /// Used by the filter change hooks, so any filter change starts again at page 1.
    /// </summary>
    private async Task ResetAndLoadDocumentsAsync()
    {
        DocumentCurrentPage = 1;
        await LoadDocumentsAsync();
    }

    private async Task LoadDocumentsAsync()
    {
        IsLoading = true;
        try
        {
            // Index 0 sends no category filter.
            var category = SelectedDocumentCategoryIndex > 0
                ? (DocumentCategory)SelectedDocumentCategoryIndex
                : (DocumentCategory?)null;

            // Arguments in order: page, page size, search text (null when blank), category, a
            // parameter passed as null, file extension and date range. The To date is stretched to
            // the end of its day, so a pick at midnight becomes 23:59:59.9999999 and that whole
            // day is included.
            var result = await _documentService.GetAllAsync(
                DocumentCurrentPage,
                SelectedDocumentPageSize,
                string.IsNullOrWhiteSpace(DocumentSearchText) ? null : DocumentSearchText,
                category,
                null,
                ResolveFileExtensionFilter(),
                DocumentDateFrom?.Date,
                DocumentDateTo?.Date.AddDays(1).AddTicks(-1));

            // The list is cleared even when the call returns nothing, so a failed load shows an
            // empty grid with zero totals.
            Documents.Clear();
            if (result?.Items is not null)
            {
                foreach (var doc in result.Items)
                    Documents.Add(LocalizeDocument(doc));
                DocumentTotalCount = result.TotalCount;
                DocumentTotalPages = result.TotalPages;
                // Takes the page back from the server, which can differ from the one requested;
                // this setter only refreshes the pagination text, so it does not start another
                // load.
                DocumentCurrentPage = result.Page;
            }
            else
            {
                DocumentTotalCount = 0;
                DocumentTotalPages = 0;
            }

            // The page buttons and prev/next availability depend on the new totals, so they are
            // refreshed after every load; the commands would not re-check CanExecute otherwise.
            BuildDocumentPageNumbers();
            PrevDocumentPageCommand.NotifyCanExecuteChanged();
            NextDocumentPageCommand.NotifyCanExecuteChanged();
        }
        finally
        {
            IsLoading = false;
        }
    }

    private async Task ResetAndLoadPoliciesAsync()
    {
        PolicyCurrentPage = 1;
        await LoadPoliciesAsync();
    }

    private async Task LoadPoliciesAsync()
    {
        IsLoading = true;
        try
        {
            PolicyStatus? status = SelectedPolicyStatusIndex > 0
                ? (PolicyStatus)SelectedPolicyStatusIndex
                : null;

            // Policies always use the fixed page size, which PolicyPaginationInfo assumes too.
            var result = await _policyService.GetAllAsync(
                PolicyCurrentPage,
                DefaultPageSize,
                string.IsNullOrWhiteSpace(PolicySearchText) ? null : PolicySearchText,
                status);

            Policies.Clear();
            if (result?.Items is not null)
            {
                foreach (var policy in result.Items)
                {
                    Policies.Add(policy);
                }

                PolicyTotalCount = result.TotalCount;
                PolicyTotalPages = result.TotalPages;
                PolicyCurrentPage = result.Page;
            }
            else
            {
                PolicyTotalCount = 0;
                PolicyTotalPages = 0;
            }

            PrevPolicyPageCommand.NotifyCanExecuteChanged();
            NextPolicyPageCommand.NotifyCanExecuteChanged();
        }
        finally
        {
            IsLoading = false;
        }
    }


    /// <summary>
    /// Worked example: page 2 with size 15 and 20 documents gives entries 16 to 20. Empty when
    /// there are no documents.
    /// </summary>
    public string DocumentPaginationInfo
    {
        get
        {
            if (DocumentTotalCount == 0) return string.Empty;
            var start = (DocumentCurrentPage - 1) * SelectedDocumentPageSize + 1;
            var end = Math.Min(DocumentCurrentPage * SelectedDocumentPageSize, DocumentTotalCount);
            // Built from a translated template.
            return string.Format(Res("Doc_ShowingEntries"), start, end, DocumentTotalCount);
        }
    }

    public string PolicyPaginationInfo
    {
        get
        {
            if (PolicyTotalCount == 0) return string.Empty;
            var start = (PolicyCurrentPage - 1) * DefaultPageSize + 1;
            var end = Math.Min(PolicyCurrentPage * DefaultPageSize, PolicyTotalCount);
            return string.Format(Res("Doc_ShowingEntries"), start, end, PolicyTotalCount);
        }
    }

    /// <summary>
    /// Checks keywords in a fixed order and returns the first match, so order decides overlaps:
    /// medical_id matches id before medical and yields Identity. Falls back to General when nothing
    /// matches.
    /// </summary>
    private static DocumentCategory ResolveCategoryFromFileName(string path)
    {
        var name = Path.GetFileNameWithoutExtension(path).ToLowerInvariant();
        if (name.Contains("contract") || name.Contains("agreement")) return DocumentCategory.Contract;
        if (name.Contains("id") || name.Contains("passport") || name.Contains("identity")) return DocumentCategory.Identity;
        if (name.Contains("cert") || name.Contains("degree") || name.Contains("diploma")) return DocumentCategory.Certificate;
        if (name.Contains("medical") || name.Contains("health") || name.Contains("insurance")) return DocumentCategory.Medical;
        if (name.Contains("payroll") || name.Contains("salary") || name.Contains("payslip")) return DocumentCategory.Payroll;
        if (name.Contains("policy") || name.Contains("handbook")) return DocumentCategory.Policy;
        return DocumentCategory.General;
    }

    /// <summary>
    /// Index 0 and any index above 5 mean no extension filter.
    /// </summary>
    private string? ResolveFileExtensionFilter()
    {
        return SelectedDocumentFileTypeIndex switch
        {
            1 => "pdf",
            2 => "docx",
            3 => "jpg",
            4 => "png",
            5 => "xlsx",
            _ => null
        };
    }

    partial void OnSelectedTabIndexChanged(int value)
    {
        // Loads a tab's list only while it is empty, so switching back and forth keeps the rows
        // already fetched.
        if (value == 0 && Documents.Count == 0)
        {
            _ = LoadDocumentsAsync();
            return;
        }

        if (value == 1 && Policies.Count == 0)
        {
            _ = LoadPoliciesAsync();
        }
    }

    /// <summary>
    /// Every filter hook resets to page 1 and reloads. The task is not awaited, so several quick
    /// changes can each start a load.
    /// </summary>
    partial void OnDocumentSearchTextChanged(string value) => _ = ResetAndLoadDocumentsAsync();

    partial void OnSelectedDocumentCategoryIndexChanged(int value) => _ = ResetAndLoadDocumentsAsync();

    partial void OnSelectedDocumentFileTypeIndexChanged(int value) => _ = ResetAndLoadDocumentsAsync();

    partial void OnDocumentDateFromChanged(DateTime? value) => _ = ResetAndLoadDocumentsAsync();

    partial void OnDocumentDateToChanged(DateTime? value) => _ = ResetAndLoadDocumentsAsync();

    partial void OnSelectedDocumentPageSizeChanged(int value) => _ = ResetAndLoadDocumentsAsync();

    /// <summary>
    /// Page and total changes only refresh the pagination text; page changes load through the
    /// commands, not here.
    /// </summary>
    partial void OnDocumentCurrentPageChanged(int value) => OnPropertyChanged(nameof(DocumentPaginationInfo));

    partial void OnDocumentTotalCountChanged(int value) => OnPropertyChanged(nameof(DocumentPaginationInfo));

    /// <summary>
    /// Keeps HasUploadedFile in step with the path on every assignment, including drops and dialog
    /// resets.
    /// </summary>
    partial void OnUploadedFileNameChanged(string value) => HasUploadedFile = !string.IsNullOrEmpty(value);

    partial void OnPolicySearchTextChanged(string value) => _ = ResetAndLoadPoliciesAsync();

    partial void OnSelectedPolicyStatusIndexChanged(int value) => _ = ResetAndLoadPoliciesAsync();

    partial void OnPolicyCurrentPageChanged(int value) => OnPropertyChanged(nameof(PolicyPaginationInfo));

    partial void OnPolicyTotalCountChanged(int value) => OnPropertyChanged(nameof(PolicyPaginationInfo));
}
