/*
 * Shows the dialog template whenever the bound item is a LeavesDialogsViewModel, without looking
 * at its state, and the empty template for anything else, null included.
 */
using System.Windows;
using System.Windows.Controls;
using HRSystem.Client.ViewModels.Pages.Leaves;

namespace HRSystem.Client.Converters;

public class LeavesDialogTemplateSelector : DataTemplateSelector
{
    public DataTemplate DialogTemplate { get; set; } = null!;
    public DataTemplate EmptyTemplate { get; set; } = new DataTemplate();

    public override DataTemplate? SelectTemplate(object item, DependencyObject container)
    {
        if (item is not LeavesDialogsViewModel)
            return EmptyTemplate;

        return DialogTemplate;
    }
}
