using System.Linq.Expressions;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace HRSystem.Infrastructure.Persistence;

/// <summary>
/// EF Core store for one tenant entity. Writes are saved at once, so services that hold no unit
/// of work still persist; inside a unit of work's transaction they commit with it.
/// </summary>
public class Repository<T> : IRepository<T> where T : class, IEntity
{
    protected readonly TenantDbContext Context;
    protected readonly DbSet<T> Set;

    public Repository(TenantDbContext context)
    {
        Context = context;
        Set = context.Set<T>();
    }

    public virtual Task<T?> GetByIdAsync(Guid id) => Set.FirstOrDefaultAsync(e => e.Id == id);

    public virtual Task<List<T>> GetAllAsync() => Set.ToListAsync();

    public virtual Task<List<T>> FindAsync(Expression<Func<T, bool>> predicate) => Set.Where(predicate).ToListAsync();

    public virtual async Task<T> AddAsync(T entity)
    {
        await Set.AddAsync(entity);
        await Context.SaveChangesAsync();
        return entity;
    }

    public virtual async Task UpdateAsync(T entity)
    {
        if (Context.Entry(entity).State == EntityState.Detached)
            Set.Update(entity);
        await Context.SaveChangesAsync();
    }

    public virtual async Task DeleteAsync(Guid id)
    {
        var entity = await Set.FindAsync(id);
        if (entity is null)
            return;
        Set.Remove(entity);
        await Context.SaveChangesAsync();
    }

    public virtual Task<bool> ExistsAsync(Guid id) => Set.AnyAsync(e => e.Id == id);

    public virtual Task<int> CountAsync() => Set.CountAsync();
}
