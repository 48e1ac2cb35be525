/*
 * Exercises the standalone backup endpoints and the scheduled backup service on tenants set up
 * through the ProgramsSeed helpers. Backups are written to per-tenant folders under the configured
 * root path, and the API names each backup by its folder name alone. xUnit builds a new instance
 * for each test and calls Dispose after it, so the whole root is deleted between tests.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Domain.Entities;
using HRSystem.Infrastructure.Services;
using HRSystem.Tests.Support;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using static HRSystem.Tests.Support.ProgramsSeed;

namespace HRSystem.Tests;

/// <summary>
/// The administrator backs up the tenant's database, lists the backups and restores one; a restore
/// that would break a foreign key changes nothing; the daily run backs up and prunes.
/// </summary>
public class BackupTests : IClassFixture<ApiFactory>, IDisposable
{
    private readonly ApiFactory _api;

    public BackupTests(ApiFactory api) => _api = api;

    /// <summary>
    /// Read from the app's own options, so the tests look where the service writes.
    /// </summary>
    private string Root => _api.Services.GetRequiredService<IOptions<BackupOptions>>().Value.RootPath;

    public void Dispose()
    {
        if (Directory.Exists(Root))
            Directory.Delete(Root, true);
    }

    [Fact]
    public async Task Restoring_a_backup_brings_back_a_deleted_record()
    {
        var client = await AdminAsync(_api, "Backup");
        var manager = await HireAsync(client, "Mia");
        var department = await OkAsync<DepartmentDto>(client.PostAsJsonAsync("api/departments",
            new CreateDepartmentDto("Sales", "SAL", null, null, manager, 1, null)));
        await HireAsync(client, "Ben", department.Id);
        // The asset is the record that is later deleted and brought back. The department's manager
        // reference checks that related rows come back with it.
        var asset = await OkAsync<Asset>(client.PostAsJsonAsync("api/assets", new { name = "Projector", status = "Available" }));

        var older = await OkAsync<BackupResultDto>(client.PostAsync("api/standalone/backups", null));
        var backup = await OkAsync<BackupResultDto>(client.PostAsync("api/standalone/backups", null));
        Assert.True(backup.Success);
        // Two backups are taken so that the listing order can be checked: newest first.
        Assert.Equal([backup.BackupFolder!, older.BackupFolder!], await OkAsync<List<string>>(client.GetAsync("api/standalone/backups")));

        await OkAsync<bool>(client.DeleteAsync($"api/assets/{asset.Id}"));
        await FailsAsync(client.GetAsync($"api/assets/{asset.Id}"), HttpStatusCode.NotFound);

        Assert.True(await OkAsync<bool>(client.PostAsJsonAsync("api/standalone/backups/restore", new { backupFolderPath = backup.BackupFolder })));
        Assert.Equal("Projector", (await OkAsync<Asset>(client.GetAsync($"api/assets/{asset.Id}"))).Name);
        Assert.Equal(manager, (await OkAsync<DepartmentDto>(client.GetAsync($"api/departments/{department.Id}"))).ManagerId);
    }

    [Fact]
    public async Task A_restore_that_breaks_a_reference_or_leaves_the_tenant_folder_changes_nothing()
    {
        var client = await AdminAsync(_api, "BadRestore");
        var department = await OkAsync<DepartmentDto>(client.PostAsJsonAsync("api/departments",
            new CreateDepartmentDto("Ops", "OPS", null, null, null, 1, null)));
        var member = await HireAsync(client, "Eve", department.Id);
        var backup = (await OkAsync<BackupResultDto>(client.PostAsync("api/standalone/backups", null))).BackupFolder!;
        // Searches every tenant folder under the root for the one that holds this backup, and
        // fails unless exactly one does.
        var folder = Directory.GetDirectories(Root).Select(d => Path.Combine(d, backup)).Single(Directory.Exists);
        // Emptying the departments file leaves the hired employee pointing at a missing
        // department, so the restore must break a foreign key.
        await File.WriteAllTextAsync(Path.Combine(folder, "Departments.json"), "[]");

        Assert.Contains("foreign key", (await FailsAsync(client.PostAsJsonAsync("api/standalone/backups/restore",
            new { backupFolderPath = backup }), HttpStatusCode.BadRequest)).Message);
        // The employee still has its department after the refused restore, which shows the failed
        // restore left the data unchanged.
        Assert.Equal(department.Id, (await OkAsync<JsonElement>(client.GetAsync($"api/employees/{member}")))
            .GetProperty("departmentId").GetGuid());

        // A parent-relative path, a real backup name under another tenant folder, and a
        // stamp-shaped name with no folder behind it must each give a 404.
        foreach (var path in new[] { "../" + backup, Path.Combine(Root, Guid.NewGuid().ToString(), backup), "20200101-000000-000" })
            await FailsAsync(client.PostAsJsonAsync("api/standalone/backups/restore", new { backupFolderPath = path }), HttpStatusCode.NotFound);
    }

    [Fact]
    public async Task Daily_run_backs_up_every_tenant_and_deletes_expired_backups()
    {
        var client = await AdminAsync(_api, "Daily");
        var first = (await OkAsync<BackupResultDto>(client.PostAsync("api/standalone/backups", null))).BackupFolder!;
        var tenantFolder = Directory.GetDirectories(Root).Single(d => Directory.Exists(Path.Combine(d, first)));
        // A folder stamped 30 days ago in the service's own format, expected to be old enough to
        // be pruned.
        var expired = Path.Combine(tenantFolder, DateTime.UtcNow.AddDays(-30).ToString(DatabaseBackupService.StampFormat));
        Directory.CreateDirectory(expired);

        // Runs the hosted service's work directly instead of waiting for its schedule.
        await _api.Services.GetServices<IHostedService>().OfType<ScheduledBackupService>().Single().RunAsync();

        var listed = await OkAsync<List<string>>(client.GetAsync("api/standalone/backups"));
        // The run adds one new backup, listed first, and removes the expired folder, leaving two.
        Assert.Equal(2, listed.Count);
        Assert.Equal(first, listed[1]);
        Assert.False(Directory.Exists(expired));
    }
}
