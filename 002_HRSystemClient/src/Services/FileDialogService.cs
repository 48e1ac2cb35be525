/*
 * Wraps the Win32 open and save dialogs, fills each unset option with a default, and returns the
 * chosen path, or null when the dialog is cancelled or closed.
 */
using Microsoft.Win32;

namespace HRSystem.Client.Services;

/// <summary>
/// Default <see cref="IFileDialogService"/> implementation — delegates to
/// Microsoft.Win32 dialogs.
/// </summary>
public sealed class FileDialogService : IFileDialogService
{
    public string? ShowOpenFileDialog(OpenFileDialogOptions? options = null)
    {
        // A null options object, or a null property on it, falls back to the default; the open
        // dialog requires an existing file unless told otherwise.
        OpenFileDialog dialog = new OpenFileDialog
        {
            Title = options?.Title ?? "Select file",
            Filter = options?.Filter ?? "All files|*.*",
            CheckFileExists = options?.CheckFileExists ?? true,
        };

        // ShowDialog returns bool?, and GetValueOrDefault treats null like false, so only an
        // explicit true yields a path.
        bool? result = dialog.ShowDialog();
        if (!result.GetValueOrDefault())
        {
            return null;
        }

        return dialog.FileName;
    }

    public string? ShowSaveFileDialog(SaveFileDialogOptions? options = null)
    {
        SaveFileDialog dialog = new SaveFileDialog
        {
            Title = options?.Title ?? "Save file",
            Filter = options?.Filter ?? "All Files|*.*",
            FileName = options?.FileName ?? "document",
        };

        bool? result = dialog.ShowDialog();
        if (!result.GetValueOrDefault())
        {
            return null;
        }

        return dialog.FileName;
    }
}
