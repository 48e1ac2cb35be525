/*
 * Code-behind for the upload dialog's drop zone. DragOver and Drop both call TryGetDroppedFile, so
 * the copy cursor appears only when the drop would be accepted. Drop passes the accepted path to
 * the DataContext if it implements IUploadDialogHost, and does nothing otherwise.
 */
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace HRSystem.Client.Views.Shell;

public partial class UploadDocumentDialogView : UserControl
{
    /// <summary>
    /// Compared against lowercased extensions, so ".PDF" or ".Docx" also match.
    /// </summary>
    private static readonly string[] AllowedExtensions = [".pdf", ".png", ".jpg", ".jpeg", ".docx", ".doc"];

    public UploadDocumentDialogView()
    {
        InitializeComponent();
    }

    private void DropZone_DragOver(object sender, DragEventArgs e)
    {
        e.Effects = TryGetDroppedFile(e) != null ? DragDropEffects.Copy : DragDropEffects.None;
        e.Handled = true;
    }

    private void DropZone_Drop(object sender, DragEventArgs e)
    {
        var path = TryGetDroppedFile(e);
        if (path != null && DataContext is HRSystem.Client.Services.IUploadDialogHost host)
            host.AcceptDroppedFile(path);
        e.Handled = true;
    }

    /// <summary>
    /// Returns the first dropped path that is non-blank, exists on disk and has an allowed
    /// extension. It returns null for non-file data, and later files in a multi-file drop are
    /// ignored.
    /// </summary>
    private static string? TryGetDroppedFile(DragEventArgs e)
    {
        if (!e.Data.GetDataPresent(DataFormats.FileDrop)) return null;
        if (e.Data.GetData(DataFormats.FileDrop) is not string[] files) return null;
        return files.FirstOrDefault(p =>
            !string.IsNullOrWhiteSpace(p) &&
            File.Exists(p) &&
            AllowedExtensions.Contains(Path.GetExtension(p).ToLowerInvariant()));
    }
}
