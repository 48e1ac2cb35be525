using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages.Leaves;

/// <summary>The leaves dialogs: edit a request, comment on it, add a leave entry.</summary>
public partial class LeavesDialogsView : UserControl
{
    public LeavesDialogsView()
    {
        InitializeComponent();
    }
}
