namespace HRSystem.Client.Services;

public interface IFileDialogService
{
    /// <summary>
    /// A null result must be handled as no path chosen, and options may be omitted.
    /// </summary>
    string? ShowOpenFileDialog(OpenFileDialogOptions? options = null);
    string? ShowSaveFileDialog(SaveFileDialogOptions? options = null);
}
