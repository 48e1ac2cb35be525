/*
 * Declares one export call that takes a PageKey to pick the page and an optional
 * CancellationToken.
 */
using HRSystem.Client.ViewModels.Navigation;

namespace HRSystem.Client.Services;

public interface IReportExportService
{
	Task ExportAsync(PageKey targetPage, CancellationToken cancellationToken = default);
}
