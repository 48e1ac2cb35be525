/*
 * Wraps one TenantDbContext for explicit saves and transactions. BeginTransactionAsync hands back
 * a wrapper; when a transaction is already open, the wrapper holds nothing and its commit,
 * rollback and dispose do nothing, so only the outermost owner's calls reach the database.
 * ExecuteInTransactionAsync likewise runs its action directly inside an open transaction.
 * Otherwise it runs through the provider's execution strategy: it opens a transaction, runs the
 * action, saves and commits.
 */
using HRSystem.Application.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace HRSystem.Infrastructure.Persistence;

/// <summary>
/// Saves the tenant context and runs work in its transactions. A transaction begun while another
/// is open joins the open one, which its owner commits.
/// </summary>
public class UnitOfWork : IUnitOfWork, ITenantTransactionCoordinator
{
    private readonly TenantDbContext _context;

    public UnitOfWork(TenantDbContext context) => _context = context;

    public Task<int> SaveChangesAsync(CancellationToken cancellationToken = default) =>
        _context.SaveChangesAsync(cancellationToken);

    public async Task<ITransaction> BeginTransactionAsync(CancellationToken cancellationToken = default) =>
        _context.Database.CurrentTransaction is not null
            ? new Transaction(null)
            : new Transaction(await _context.Database.BeginTransactionAsync(cancellationToken));

    public async Task<T> ExecuteInTransactionAsync<T>(Func<Task<T>> action, CancellationToken cancellationToken = default)
    {
        if (_context.Database.CurrentTransaction is not null)
            return await action();

        // Retrying execution strategies require a user transaction to run inside ExecuteAsync; a
        // retry reruns the whole delegate, the action included.
        var strategy = _context.Database.CreateExecutionStrategy();
        return await strategy.ExecuteAsync(async () =>
        {
            await using var transaction = await _context.Database.BeginTransactionAsync(cancellationToken);
            var result = await action();
            // Pending changes the action left unsaved are saved before commit; if the action or
            // the save throws, there is no commit and disposal rolls the transaction back.
            await _context.SaveChangesAsync(cancellationToken);
            await transaction.CommitAsync(cancellationToken);
            return result;
        });
    }

    private sealed class Transaction : ITransaction
    {
        private readonly IDbContextTransaction? _transaction;

        /// <summary>
        /// A null transaction marks a joined call whose operations are all no-ops.
        /// </summary>
        public Transaction(IDbContextTransaction? transaction) => _transaction = transaction;

        public Task CommitAsync(CancellationToken cancellationToken = default) =>
            _transaction?.CommitAsync(cancellationToken) ?? Task.CompletedTask;

        public Task RollbackAsync(CancellationToken cancellationToken = default) =>
            _transaction?.RollbackAsync(cancellationToken) ?? Task.CompletedTask;

        public ValueTask DisposeAsync() => _transaction?.DisposeAsync() ?? ValueTask.CompletedTask;
    }
}
