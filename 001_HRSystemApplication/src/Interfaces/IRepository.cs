/*
 * Generic async CRUD contract for any class implementing the domain IEntity interface, keyed by
 * Guid, with predicate queries, existence checks and a total count.
 */
using System.Linq.Expressions;

namespace HRSystem.Application.Interfaces;

public interface IRepository<T> where T : class, HRSystem.Domain.Interfaces.IEntity
{
    Task<T?> GetByIdAsync(Guid id);
    Task<List<T>> GetAllAsync();
    Task<List<T>> FindAsync(Expression<Func<T, bool>> predicate);
    Task<T> AddAsync(T entity);
    Task UpdateAsync(T entity);
    Task DeleteAsync(Guid id);
    Task<bool> ExistsAsync(Guid id);
    Task<int> CountAsync();
}
