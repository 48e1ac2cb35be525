/*
 * Writes rows of strings to a CSV file chosen in a save dialog and reports the outcome through
 * notifications. TrySaveCsv checks for data, asks IFileDialogService for a path, forces a .csv
 * extension, then writes the bytes that CsvHelper.Build produces.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HRSystem.Client.Helpers;

namespace HRSystem.Client.Services;

public sealed class CsvExportService : ICsvExportService
{
    private const string CsvFilter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*";

    private IFileDialogService _fileDialogService;

    private INotificationService _notifications;

    public CsvExportService(IFileDialogService fileDialogService, INotificationService notifications)
    {
        _fileDialogService = fileDialogService;
        _notifications = notifications;
    }

    /// <summary>
    /// Falls back to the key itself when no WPF application is running or the resource is missing
    /// or not a string.
    /// </summary>
    private static string Res(string key)
    {
        return System.Windows.Application.Current?.Resources[key] as string ?? key;
    }

    public bool TrySaveCsv(string dialogTitle, string defaultFileName, IReadOnlyList<string> headers, IEnumerable<IEnumerable<string>> rows)
    {
        // Materialized once, so the emptiness check and the write use the same rows.
        var list = rows.ToList();
        if (list.Count == 0)
        {
            _notifications.ShowWarning("Export", "No data to export.", null);
            return false;
        }

        var filePath = _fileDialogService.ShowSaveFileDialog(new SaveFileDialogOptions(dialogTitle, CsvFilter, defaultFileName));
        if (string.IsNullOrWhiteSpace(filePath))
        {
            return false;
        }

        // "report" becomes "report.csv", while "Data.CSV" is kept as is.
        if (!filePath.EndsWith(".csv", StringComparison.OrdinalIgnoreCase))
        {
            filePath += ".csv";
        }

        try
        {
            // Overwrites any existing file. I/O or permission errors become an error notification
            // and a false result instead of an exception.
            File.WriteAllBytes(filePath, CsvHelper.Build(headers, list));
            _notifications.ShowSuccess(Res("Common_Export"), Res("Common_ExportSuccess"), null);
            return true;
        }
        catch (Exception ex)
        {
            _notifications.ShowError(Res("Common_Export"), ex.Message, null);
            return false;
        }
    }
}
