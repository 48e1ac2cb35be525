/*
 * Code-behind for the third wizard step's drop zone. Each dropped file, skipping folders, is added
 * to the Step3ViewModel's UploadedDocuments as an UploadedFileItem that carries its path, its byte
 * size from FileInfo and a callback that removes that item from the same collection.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using HRSystem.Client.ViewModels.Pages.WizardSteps;

namespace HRSystem.Client.Views.Pages.WizardSteps;

public partial class Step3View : UserControl
{
    public Step3View()
    {
        InitializeComponent();
    }

    private void DropZone_Drop(object sender, DragEventArgs e)
    {
        if (!e.Data.GetDataPresent(DataFormats.FileDrop))
            return;

        if (DataContext is not Step3ViewModel vm)
            return;

        var files = (string[])e.Data.GetData(DataFormats.FileDrop)!;
        foreach (var filePath in files)
        {
            if (Directory.Exists(filePath))
                continue;
            var info = new FileInfo(filePath);
            var item = new UploadedFileItem(filePath, info.Length, item => vm.UploadedDocuments.Remove(item));
            vm.UploadedDocuments.Add(item);
        }
    }
}
