using System.Windows.Controls;

namespace HRSystem.Client.Views.CreateCompany;

/// <summary>The company setup wizard: header, the step of CompanySetupViewModel.CurrentStep, footer and schedule drawer.</summary>
public partial class CtlCompanySetup : UserControl
{
    public CtlCompanySetup()
    {
        InitializeComponent();
    }
}
