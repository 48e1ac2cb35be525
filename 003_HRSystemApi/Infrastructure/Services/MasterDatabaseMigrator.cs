using HRSystem.Application.Common;
using HRSystem.Application.Interfaces;
using HRSystem.Infrastructure.Persistence;

namespace HRSystem.Infrastructure.Services;

/// <summary>
/// Makes the master catalog's database and schema from the model when they are missing.
/// </summary>
public class MasterDatabaseMigrator : IMasterDatabaseMigrator
{
    private readonly MasterDbContext _master;

    public MasterDatabaseMigrator(MasterDbContext master) => _master = master;

    public async Task<Result<IReadOnlyList<string>>> ApplyPendingAsync(CancellationToken cancellationToken = default)
    {
        var created = await _master.Database.EnsureCreatedAsync(cancellationToken);
        return Result<IReadOnlyList<string>>.Success(created ? new[] { "InitialSchema" } : Array.Empty<string>());
    }
}
