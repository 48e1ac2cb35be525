/*
 * Hides the open and save file dialogs behind an interface, each returning the chosen path or
 * null, with optional option records.
 */
namespace HRSystem.Client.Services;

public interface IFileDialogService
{
    string? ShowOpenFileDialog(OpenFileDialogOptions? options = null);
    string? ShowSaveFileDialog(SaveFileDialogOptions? options = null);
}

public sealed record OpenFileDialogOptions(
    string Title,
    string Filter,
    bool CheckFileExists = true);

public sealed record SaveFileDialogOptions(
    string Title,
    string Filter,
    string FileName);
