using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;

namespace HRSystem.Application.Interfaces;

/// <summary>
/// Repository interface for LeavePolicy operations
/// </summary>
public interface ILeavePolicyRepository : IRepository<LeavePolicy>
{
    /// <summary>
    /// Get active leave policies for a category
    /// </summary>
    Task<List<LeavePolicy>> GetActiveByCategoryAsync(LeaveCategory category);
    
    /// <summary>
    /// Get all active policies
    /// </summary>
    Task<List<LeavePolicy>> GetAllActiveAsync();
    
    /// <summary>
    /// Get default policy for a category
    /// </summary>
    Task<LeavePolicy?> GetDefaultByCategoryAsync(LeaveCategory category);
}
