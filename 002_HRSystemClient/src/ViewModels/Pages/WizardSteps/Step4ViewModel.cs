/*
 * Backs a wizard's review step: Initialize hands it the three earlier step view models, exposed
 * for display, plus callbacks whose commands jump back to edit a step. UploadedFileItem describes
 * one chosen file by name, readable size and a type taken from its extension, and its Remove
 * command passes the item to a callback supplied by whoever holds the list.
 */
using System.Windows;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HRSystem.Application.DTOs.Requests;

namespace HRSystem.Client.ViewModels.Pages.WizardSteps;

public partial class Step4ViewModel : BaseViewModel
{
    public override string Title    => Res("Wiz_Step4_Title");
    public override string Subtitle => Res("Wiz_Step4_SubtitleVM");
    public override string HelpText => Res("Wiz_Step4_Help");

    /// <summary>
    /// Null until Initialize runs, so bindings see real values only after that call.
    /// </summary>
    public Step1ViewModel Step1 { get; private set; } = null!;
    public Step2ViewModel Step2 { get; private set; } = null!;
    public Step3ViewModel Step3 { get; private set; } = null!;

    [ObservableProperty]
    private bool _isConfirmed;

    private Action? _onEditStep1;
    private Action? _onEditStep2;
    private Action? _onEditStep3;

    public void Initialize(
        Step1ViewModel step1,
        Step2ViewModel step2,
        Step3ViewModel step3,
        Action onEditStep1,
        Action onEditStep2,
        Action onEditStep3)
    {
        Step1 = step1;
        Step2 = step2;
        Step3 = step3;
        _onEditStep1 = onEditStep1;
        _onEditStep2 = onEditStep2;
        _onEditStep3 = onEditStep3;

        // These properties have plain setters that raise no change notice, so bindings are told
        // explicitly here.
        OnPropertyChanged(nameof(Step1));
        OnPropertyChanged(nameof(Step2));
        OnPropertyChanged(nameof(Step3));
    }

    /// <summary>
    /// The null-conditional call makes these commands do nothing if invoked before Initialize.
    /// </summary>
    [RelayCommand]
    private void EditStep1() => _onEditStep1?.Invoke();

    [RelayCommand]
    private void EditStep2() => _onEditStep2?.Invoke();

    [RelayCommand]
    private void EditStep3() => _onEditStep3?.Invoke();
}

// ---- Uploaded file item ----
public partial class UploadedFileItem : ObservableObject
{
    public string FilePath { get; }
    public string FileName { get; }
    public string FileSizeText { get; }
    public DocFileType FileType { get; }

    private readonly Action<UploadedFileItem> _remove;

    public UploadedFileItem(string filePath, long bytes, Action<UploadedFileItem> remove)
    {
        FilePath = filePath;
        FileName = Path.GetFileName(filePath);
        FileSizeText = FormatBytes(bytes);
        // The extension is lowercased first, so "Scan.PDF" maps to Pdf; a name without an
        // extension falls to Other.
        FileType = Path.GetExtension(filePath).ToLowerInvariant() switch
        {
            ".pdf"                                                        => DocFileType.Pdf,
            ".jpg" or ".jpeg" or ".png" or ".gif" or ".bmp"              => DocFileType.Image,
            _                                                             => DocFileType.Other
        };
        _remove = remove;
    }

    [RelayCommand]
    private void Remove() => _remove(this);

    /// <summary>
    /// Examples: 1023 gives "1023 B", 1536 gives "1.5 KB", 1048576 gives "1.0 MB".
    /// </summary>
    private static string FormatBytes(long b) =>
        b < 1024 ? $"{b} B" :
        b < 1_048_576 ? $"{b / 1024.0:F1} KB" :
        $"{b / 1_048_576.0:F1} MB";
}
