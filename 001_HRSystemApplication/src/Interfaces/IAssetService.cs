/*
 * Asset create, read, update and delete on domain entities directly, plus assigning an asset to an
 * employee and returning it.
 */
using HRSystem.Application.Common;
using HRSystem.Domain.Entities;

namespace HRSystem.Application.Interfaces;

public interface IAssetService
{
    Task<Result<List<Asset>>> GetAllAsync();
    Task<Result<Asset>> GetByIdAsync(Guid id);
    Task<Result<Asset>> CreateAsync(Asset item);
    Task<Result<Asset>> UpdateAsync(Guid id, Asset item);
    Task<Result<bool>> DeleteAsync(Guid id);
    Task<Result<AssetAssignment>> AssignToEmployeeAsync(Guid assetId, Guid employeeId);
    /// <summary>
    /// Returning takes the assignment id, not the asset id.
    /// </summary>
    Task<Result<AssetAssignment>> ReturnAssetAsync(Guid assignmentId);
}
