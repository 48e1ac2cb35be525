/*
 * Backs up and restores the current tenant's database as JSON files. Each backup folder is named
 * by its UTC time under the tenant's folder. The table list comes from the EF model, in name
 * order, and is used the same way by backup and restore. A backup reads every table from one
 * snapshot. A restore empties all tables, reloads each from its file with foreign-key checks
 * deferred, and then checks them all before commit. DeleteOlderThan removes old backups for every
 * tenant, using the time in each folder name.
 */
#pragma warning disable EF1002 // Only identifiers (of the model and the catalog) are interpolated; values go as parameters.
using System.Data;
using System.Globalization;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Application.Interfaces;
using HRSystem.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace HRSystem.Infrastructure.Services;

/// <summary>
/// Backs up the current tenant's database as one JSON file per table in a folder named by its UTC
/// time, under Backup:RootPath (else "backups" beside the program) and the tenant's id. A restore
/// replaces every table's rows in one transaction; foreign keys are checked before it commits.
/// </summary>
public class DatabaseBackupService : IDatabaseBackupService
{
    /// <summary>
    /// Fixed-width fields mean folder names sort in time order as plain strings.
    /// </summary>
    public const string StampFormat = "yyyyMMdd-HHmmss-fff";

    private readonly TenantDbContext _db;
    private readonly ITenantProvider _tenant;
    private readonly BackupOptions _options;
    private readonly ILogger<DatabaseBackupService> _logger;

    public DatabaseBackupService(TenantDbContext db, ITenantProvider tenant, IOptions<BackupOptions> options,
        ILogger<DatabaseBackupService> logger)
    {
        _db = db;
        _tenant = tenant;
        _options = options.Value;
        _logger = logger;
    }

    public static string RootPath(BackupOptions options) =>
        string.IsNullOrWhiteSpace(options.RootPath) ? Path.Combine(AppContext.BaseDirectory, "backups") : options.RootPath;

    /// <summary>
    /// Each tenant's backups go in a folder named by its id, so one tenant cannot list or restore
    /// another's.
    /// </summary>
    private string TenantFolder => Path.Combine(RootPath(_options), _tenant.GetCurrentTenantId().ToString());

    public async Task<Result<BackupResultDto>> CreateBackupAsync(CancellationToken cancellationToken = default)
    {
        // Millisecond precision makes a name clash between two backups unlikely.
        var name = DateTime.UtcNow.ToString(StampFormat, CultureInfo.InvariantCulture);
        var folder = Path.Combine(TenantFolder, name);
        try
        {
            Directory.CreateDirectory(folder);
            // In PostgreSQL, a repeatable-read transaction sees one snapshot, so all tables are
            // read as of the same moment.
            await using var snapshot = await _db.Database.BeginTransactionAsync(IsolationLevel.RepeatableRead, cancellationToken);
            foreach (var table in Tables())
            {
                // json_agg turns the whole table into one JSON array. An empty table gives NULL,
                // which coalesce turns into "[]". The column is aliased "Value" because
                // SqlQueryRaw<string> reads that column.
                var rows = await _db.Database.SqlQueryRaw<string>(
                    $"SELECT coalesce(json_agg(t), '[]')::text AS \"Value\" FROM {Quote(table)} t").SingleAsync(cancellationToken);
                await File.WriteAllTextAsync(Path.Combine(folder, table + ".json"), rows, cancellationToken);
            }
            return Result<BackupResultDto>.Success(new BackupResultDto(true, name, null));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Backup into {Folder} failed", folder);
            // Removes a partial backup so it is not listed or restored later.
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            return Result<BackupResultDto>.Failure($"The backup failed: {ex.Message}");
        }
    }

    public Task<IReadOnlyList<string>> ListBackupsAsync(CancellationToken cancellationToken = default)
    {
        var folder = TenantFolder;
        // Only folders whose names parse as a timestamp are listed, newest first.
        IReadOnlyList<string> names = Directory.Exists(folder)
            ? Directory.GetDirectories(folder).Select(Path.GetFileName).OfType<string>()
                .Where(n => StampOf(n) is not null).OrderDescending().ToList()
            : [];
        return Task.FromResult(names);
    }

    /// <summary>
    /// Takes a folder name as listed (or its full path). Foreign keys are made deferrable for the
    /// transaction only, so rows go in table by table whatever their references.
    /// </summary>
    public async Task<Result<bool>> RestoreFromBackupAsync(string backupFolderPath, CancellationToken cancellationToken = default)
    {
        // Trailing separators are removed so that the folder's name is its last path part.
        var given = (backupFolderPath ?? string.Empty).TrimEnd('/', '\\');
        var name = Path.GetFileName(given);
        var folder = Path.Combine(TenantFolder, name);
        // Rejects a name that is not a timestamp or a folder that does not exist. A full path must
        // also resolve to this tenant's folder; a bare name is always looked up there.
        if (StampOf(name) is null || !Directory.Exists(folder) || (given != name && Path.GetFullPath(given) != Path.GetFullPath(folder)))
            return Result<bool>.Failure("Backup not found");

        var tables = Tables().ToList();
        // Every table needs a file before any data is touched, so a partial backup fails without
        // changing anything.
        var missing = tables.FirstOrDefault(t => !File.Exists(Path.Combine(folder, t + ".json")));
        if (missing is not null)
            return Result<bool>.Failure($"The backup has no file for the table {missing}.");

        try
        {
            await using var transaction = await _db.Database.BeginTransactionAsync(cancellationToken);
            // Lists the foreign keys in the current schema that are not deferrable yet. Each one
            // is formatted as "table ALTER CONSTRAINT name", ready to use in ALTER TABLE.
            var constraints = await _db.Database.SqlQueryRaw<string>(
                "SELECT format('%s ALTER CONSTRAINT %I', conrelid::regclass, conname) AS \"Value\" FROM pg_constraint " +
                "WHERE contype = 'f' AND NOT condeferrable AND connamespace = current_schema()::regnamespace").ToListAsync(cancellationToken);
            foreach (var constraint in constraints)
                await _db.Database.ExecuteSqlRawAsync($"ALTER TABLE {constraint} DEFERRABLE INITIALLY DEFERRED", cancellationToken);
            // From here on, foreign keys are checked only at commit or when set back to immediate.
            await _db.Database.ExecuteSqlRawAsync("SET CONSTRAINTS ALL DEFERRED", cancellationToken);
            // One TRUNCATE for all tables, so references between them do not block it.
            await _db.Database.ExecuteSqlRawAsync($"TRUNCATE {string.Join(", ", tables.Select(Quote))}", cancellationToken);
            foreach (var table in tables)
            {
                var rows = await File.ReadAllTextAsync(Path.Combine(folder, table + ".json"), cancellationToken);
                // json_populate_recordset maps each JSON object's keys to the table's columns. The
                // JSON goes in as parameter {0}; the double braces stay literal in the
                // interpolated string.
                await _db.Database.ExecuteSqlRawAsync(
                    $"INSERT INTO {Quote(table)} SELECT * FROM json_populate_recordset(NULL::{Quote(table)}, {{0}}::json)",
                    [rows], cancellationToken);
            }
            // Runs all deferred checks now, so a broken reference fails here and no data is
            // committed.
            await _db.Database.ExecuteSqlRawAsync("SET CONSTRAINTS ALL IMMEDIATE", cancellationToken);
            // Sets the constraints back to non-deferrable. ALTER TABLE is transactional in
            // PostgreSQL, so on failure these changes roll back with the data.
            foreach (var constraint in constraints)
                await _db.Database.ExecuteSqlRawAsync($"ALTER TABLE {constraint} NOT DEFERRABLE", cancellationToken);
            await transaction.CommitAsync(cancellationToken);
            // Drops entities tracked before the restore, so later reads in this context load the
            // restored rows.
            _db.ChangeTracker.Clear();
            return Result<bool>.Success(true);
        }
        catch (Exception ex)
        {
            // The transaction is disposed without a commit, which rolls back the truncate, the
            // inserts and the constraint changes.
            _logger.LogError(ex, "Restore from {Folder} failed", folder);
            return Result<bool>.Failure($"The restore failed: {ex.Message}");
        }
    }

    /// <summary>Deletes every tenant's backups made before the cutoff.</summary>
    public static void DeleteOlderThan(BackupOptions options, DateTime cutoffUtc)
    {
        // Expects the layout root/tenant/stamp and looks only at the stamp folders two levels
        // down.
        var root = RootPath(options);
        if (!Directory.Exists(root))
            return;
        foreach (var folder in Directory.GetDirectories(root).SelectMany(Directory.GetDirectories))
            if (StampOf(Path.GetFileName(folder)) < cutoffUtc)
                Directory.Delete(folder, true);
    }

    /// <summary>
    /// The name is read as UTC, so it compares correctly with UTC cutoffs.
    /// </summary>
    private static DateTime? StampOf(string name) =>
        DateTime.TryParseExact(name, StampFormat, CultureInfo.InvariantCulture,
            DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var stamp) ? stamp : null;

    /// <summary>
    /// Distinct table names from the EF model, sorted; entity types that map to no table are
    /// skipped.
    /// </summary>
    private IEnumerable<string> Tables() =>
        _db.Model.GetEntityTypes().Select(e => e.GetTableName()).OfType<string>().Distinct().Order();

    /// <summary>
    /// Wraps the name in double quotes and doubles any quote inside it, so the name is used exactly
    /// as spelled.
    /// </summary>
    private static string Quote(string identifier) => $"\"{identifier.Replace("\"", "\"\"")}\"";
}
