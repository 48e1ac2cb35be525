/*
 * Backup settings named by the "Backup" section; by default they keep 14 days and run scheduled
 * backups at hour 2.
 */
namespace HRSystem.Application.Common;

public class BackupOptions
{
    public const string SectionName = "Backup";

    public string RootPath { get; set; } = string.Empty;
    public int RetentionDays { get; set; } = 14;
    public bool EnableScheduledBackup { get; set; } = true;
    public int ScheduledHour { get; set; } = 2;
}
