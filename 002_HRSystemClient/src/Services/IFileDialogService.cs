namespace HRSystem.Client.Services;

/// <summary>
/// Title and Filter are required; only CheckFileExists defaults, to true.
/// </summary>
public sealed record OpenFileDialogOptions(
    string Title,
    string Filter,
    bool CheckFileExists = true);

public sealed record SaveFileDialogOptions(
    string Title,
    string Filter,
    string FileName);
