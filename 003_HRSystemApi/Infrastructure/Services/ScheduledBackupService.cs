/*
 * Runs as a hosted background loop that sleeps until the next configured hour, then backs up each
 * tenant in turn and prunes old backups. Each tenant gets its own DI scope. In that scope the
 * TenantProvider is set to the tenant before IDatabaseBackupService is resolved from the same
 * scope. A failure in one tenant is logged and the run moves on to the next.
 */
using HRSystem.Application.Common;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Infrastructure.Persistence;
using HRSystem.Infrastructure.Tenancy;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace HRSystem.Infrastructure.Services;

/// <summary>
/// The daily run BackupOptions describes: at ScheduledHour (server time) every tenant is backed up,
/// then backups older than RetentionDays are deleted (none when RetentionDays is not positive).
/// </summary>
public class ScheduledBackupService : BackgroundService
{
    private readonly IServiceScopeFactory _scopes;
    private readonly BackupOptions _options;
    private readonly ILogger<ScheduledBackupService> _logger;

    public ScheduledBackupService(IServiceScopeFactory scopes, IOptions<BackupOptions> options, ILogger<ScheduledBackupService> logger)
    {
        _scopes = scopes;
        _options = options.Value;
        _logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // When scheduled backup is disabled, the method returns at once and no run is ever
        // scheduled.
        if (!_options.EnableScheduledBackup)
            return;
        while (!stoppingToken.IsCancellationRequested)
        {
            var now = DateTime.Now;
            // Uses server local time. With ScheduledHour 2 at 14:30, today's 02:00 has passed, so
            // the wait is 11 h 30 min until tomorrow's; an hour of 30 is clamped to 23.
            var next = now.Date.AddHours(Math.Clamp(_options.ScheduledHour, 0, 23));
            if (next <= now)
                next = next.AddDays(1);
            // Stopping the host cancels the delay, which throws and ends the loop.
            await Task.Delay(next - now, stoppingToken);
            await RunAsync(stoppingToken);
        }
    }

    public async Task RunAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            List<Tenant> tenants;
            // The scope holding the master context is disposed before any backup starts.
            await using (var scope = _scopes.CreateAsyncScope())
                tenants = await scope.ServiceProvider.GetRequiredService<MasterDbContext>().Tenants.AsNoTracking().ToListAsync(cancellationToken);

            foreach (var tenant in tenants)
            {
                try
                {
                    await using var scope = _scopes.CreateAsyncScope();
                    scope.ServiceProvider.GetRequiredService<TenantProvider>().Use(tenant);
                    var result = await scope.ServiceProvider.GetRequiredService<IDatabaseBackupService>().CreateBackupAsync(cancellationToken);
                    if (!result.IsSuccess)
                        _logger.LogWarning("Scheduled backup of tenant {Domain} failed: {Error}", tenant.Domain, result.Error);
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    _logger.LogError(ex, "Scheduled backup of tenant {Domain} failed", tenant.Domain);
                }
            }

            // Pruning runs after all tenants and uses UTC: with RetentionDays 30 the cutoff is 30
            // days before now.
            if (_options.RetentionDays > 0)
                DatabaseBackupService.DeleteOlderThan(_options, DateTime.UtcNow.AddDays(-_options.RetentionDays));
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Both filters let cancellation through, so it leaves RunAsync and skips the remaining
            // tenants and the pruning.
            _logger.LogError(ex, "Scheduled backup run failed");
        }
    }
}
