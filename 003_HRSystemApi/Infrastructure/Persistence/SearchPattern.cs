using System.Linq.Expressions;
using HRSystem.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;

namespace HRSystem.Infrastructure.Persistence;

/// <summary>
/// An ILIKE pattern that finds the term anywhere, with its own %, _ and \ taken literally (pass
/// <see cref="Escape"/> as ILike's escape character).
/// </summary>
public static class SearchPattern
{
    public const string Escape = "\\";

    public static string Contains(string term) =>
        "%" + term.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_") + "%";

    /// <summary>
    /// Rows whose employee's first name, last name, full name or (when asked) code contains the
    /// term; a blank term leaves the query as it is.
    /// </summary>
    public static IQueryable<T> WhereEmployeeMatches<T>(this IQueryable<T> query, Expression<Func<T, Employee?>> employee,
        string? term, bool includeCode = true)
    {
        if (string.IsNullOrWhiteSpace(term))
            return query;
        var pattern = Contains(term.Trim());
        Expression<Func<Employee, bool>> match = e => EF.Functions.ILike(e.FirstName, pattern, Escape)
            || EF.Functions.ILike(e.LastName, pattern, Escape)
            || EF.Functions.ILike(e.FirstName + " " + e.LastName, pattern, Escape)
            || (includeCode && EF.Functions.ILike(e.EmployeeCode, pattern, Escape));
        var body = ReplacingExpressionVisitor.Replace(match.Parameters[0], employee.Body, match.Body);
        return query.Where(Expression.Lambda<Func<T, bool>>(body, employee.Parameters));
    }
}
