using System.Windows;
using System.Windows.Controls;
using HRSystem.Client.ViewModels.Pages;

namespace HRSystem.Client.Converters;

/// <summary>
/// DataTemplateSelector for the Conflict Dialog.
/// Returns the dialog template only when the item is an EmployeeViewModel.
/// </summary>
public class ConflictDialogTemplateSelector : DataTemplateSelector
{
    public DataTemplate DialogTemplate { get; set; } = null!;
    public DataTemplate EmptyTemplate { get; set; } = new DataTemplate();

    public override DataTemplate? SelectTemplate(object item, DependencyObject container)
    {
        if (item is not EmployeeViewModel)
            return EmptyTemplate;

        // DialogTemplate starts as null!, so when it is never set this returns EmptyTemplate
        // instead of null.
        return DialogTemplate ?? EmptyTemplate;
    }
}
