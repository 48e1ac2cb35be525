using System.Windows;
using System.Windows.Controls;

namespace HRSystem.Client.ViewModels.Pages.WizardSteps;

/// <summary>
/// Pdf is the zero value, so an unset file type reads as Pdf.
/// </summary>
public enum DocFileType { Pdf, Image, Other }

/// <summary>The add-employee wizard's footer: cancel, back and next, and on the last step the confirmation and submit.</summary>
public partial class WizardCompletionFooter : UserControl
{
    public WizardCompletionFooter()
    {
        InitializeComponent();
    }
}
