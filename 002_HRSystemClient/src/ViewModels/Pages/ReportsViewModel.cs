/*
 * Exports the module chosen by the command parameter through the report export service.
 * IsExporting stays true for the whole call, so the view can reflect that an export is running.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HRSystem.Client.Services;
using HRSystem.Client.ViewModels.Navigation;

namespace HRSystem.Client.ViewModels.Pages;

/// <summary>The reports page: exports one module's data through the report export service.</summary>
public partial class ReportsViewModel : ObservableObject
{
    private readonly IReportExportService _reportExportService;

    public ReportsViewModel(IReportExportService reportExportService) => _reportExportService = reportExportService;

    [ObservableProperty] private bool _isExporting;

    [RelayCommand]
    private async Task ExportAsync(PageKey page)
    {
        IsExporting = true;
        try
        {
            await _reportExportService.ExportAsync(page);
        }
        catch (ApiException)
        {
        }
        finally
        {
            // IsExporting is cleared in finally, so it resets whether the export completes or
            // throws.
            IsExporting = false;
        }
    }
}
