using HRSystem.Domain.Entities;

namespace HRSystem.Application.Interfaces;

/// <summary>
/// Repository for ShiftAssignment entities.
/// </summary>
public interface IShiftAssignmentRepository : IRepository<ShiftAssignment>
{
    /// <summary>
    /// Latest assignment that covers the date for the employee, or null.
    /// </summary>
    Task<ShiftAssignment?> GetCoveringDateAsync(Guid employeeId, DateOnly date);

    /// <summary>
    /// Currently-open (EffectiveTo == null) assignment for the employee, or null.
    /// </summary>
    Task<ShiftAssignment?> GetOpenAssignmentAsync(Guid employeeId);

    /// <summary>
    /// Returns every assignment overlapping from to to, unlike the single-result lookups above.
    /// </summary>
    Task<List<ShiftAssignment>> GetOverlappingAsync(Guid employeeId, DateOnly from, DateOnly to);

    /// <summary>
    /// Open assignments whose work shift might produce an open overnight segment ending at <paramref name="localTime"/> on <paramref name="localToday"/>.
    /// </summary>
    Task<List<ShiftAssignment>> GetOpenOvernightCandidatesAsync(Guid employeeId, DateOnly localToday, TimeSpan localTime);
}
