/*
 * Saves headers and rows as a CSV through a titled dialog, returning whether saving succeeded.
 */
namespace HRSystem.Client.Services;

public interface ICsvExportService
{
    bool TrySaveCsv(
        string dialogTitle,
        string defaultFileName,
        IReadOnlyList<string> headers,
        IEnumerable<IEnumerable<string>> rows);
}
