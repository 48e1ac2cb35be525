using System.Windows;
using System.Windows.Controls;
using HRSystem.Client.ViewModels.Pages;

namespace HRSystem.Client.Converters;

/// <summary>
/// DataTemplateSelector for the Upload Dialog.
/// Returns DataTemplate only when EmployeeProfileViewModel or DocumentsViewModel are available.
/// </summary>
public class UploadDialogTemplateSelector : DataTemplateSelector
{
    public DataTemplate DialogTemplate { get; set; } = null!;
    public DataTemplate DocumentsDialogTemplate { get; set; } = null!;
    public DataTemplate EmptyTemplate { get; set; } = new DataTemplate();

    /// <summary>
    /// Profile and documents pages share this selector; the view model type picks which upload
    /// template is shown.
    /// </summary>
    public override DataTemplate? SelectTemplate(object item, DependencyObject container)
    {
        // Check if item is EmployeeProfileViewModel (bound to ContentControl for EmployeeProfile)
        if (item is EmployeeProfileViewModel)
            return DialogTemplate;

        // Check if item is DocumentsViewModel (bound to ContentControl for Documents)
        if (item is DocumentsViewModel)
            return DocumentsDialogTemplate;

        // Any other view model, or null, gets the empty template so nothing renders.
        return EmptyTemplate;
    }
}
