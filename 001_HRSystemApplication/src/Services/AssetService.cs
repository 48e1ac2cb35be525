/*
 * Manages assets and their hand-out history: it reads, creates, edits and deletes assets, and
 * records assignments to employees and their returns. Apart from the asset fetched during a
 * return, lookups treat records flagged IsDeleted as absent. An asset's Status string links the
 * two repositories. Assigning sets it to "Assigned" and adds an AssetAssignment, returning stamps
 * the assignment's ReturnedDate and sets it to "Available", and deletion is refused while it reads
 * "Assigned". Assign and return group their paired writes in a unit-of-work transaction, while
 * create, update and delete call the asset repository directly.
 */
using HRSystem.Application.Common;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using Microsoft.Extensions.Logging;

namespace HRSystem.Application.Services
{
    public class AssetService : IAssetService
    {
        private readonly IRepository<Asset> _assetRepo;
        private readonly IRepository<AssetAssignment> _assignmentRepo;
        /// <summary>
        /// Used only by the assign and return flows, to commit their two writes together.
        /// </summary>
        private readonly IUnitOfWork _unitOfWork;

        public AssetService(
            IRepository<Asset> assetRepo,
            IRepository<AssetAssignment> assignmentRepo,
            ILogger<AssetService> logger,
            IUnitOfWork unitOfWork)
        {
            _assetRepo = assetRepo;
            _assignmentRepo = assignmentRepo;
            _unitOfWork = unitOfWork;
        }

        /// <summary>
        /// Loads every asset and drops IsDeleted ones in memory, so an empty or fully deleted store
        /// yields a successful empty list rather than a failure.
        /// </summary>
        public async Task<Result<List<Asset>>> GetAllAsync()
        { return Result<List<Asset>>.Success((await _assetRepo.GetAllAsync()).Where(i => !i.IsDeleted).ToList()); }

        public async Task<Result<Asset>> GetByIdAsync(Guid id)
        {
            var entity = await _assetRepo.GetByIdAsync(id);
            // A missing row and a deleted row give the same failure, so a caller cannot tell them
            // apart.
            if (entity == null || entity.IsDeleted)
                return Result<Asset>.Failure("Asset not found");

            return Result<Asset>.Success(entity);
        }

        public async Task<Result<Asset>> CreateAsync(Asset item)
        {
            if (string.IsNullOrWhiteSpace(item.Name))
                return Result<Asset>.Failure("Asset name is required.");

            // A null cost is allowed and zero passes; only values below zero fail.
            if (item.PurchaseCost.HasValue && item.PurchaseCost.Value < 0)
                return Result<Asset>.Failure("Purchase cost cannot be negative.");

            await _assetRepo.AddAsync(item);
            return Result<Asset>.Success(item);
        }

        public async Task<Result<Asset>> UpdateAsync(Guid id, Asset item)
        {
            // Guid.Empty is rejected before the body is validated or any lookup runs.
            if (id == Guid.Empty)
                return Result<Asset>.Failure("Asset ID cannot be empty");

            if (string.IsNullOrWhiteSpace(item.Name))
                return Result<Asset>.Failure("Asset name is required.");

            if (item.PurchaseCost.HasValue && item.PurchaseCost.Value < 0)
                return Result<Asset>.Failure("Purchase cost cannot be negative.");

            var existing = await _assetRepo.GetByIdAsync(id);
            if (existing == null || existing.IsDeleted)
                return Result<Asset>.Failure("Asset not found");

            // Only these six fields are copied onto the stored entity. Other properties of item,
            // including any id it carries, are ignored, so the id argument alone decides which
            // asset changes.
            existing.Name = item.Name;
            existing.Description = item.Description;
            existing.SerialNumber = item.SerialNumber;
            existing.PurchaseDate = item.PurchaseDate;
            existing.PurchaseCost = item.PurchaseCost;
            existing.Status = item.Status;
            await _assetRepo.UpdateAsync(existing);
            return Result<Asset>.Success(existing);
        }

        public async Task<Result<bool>> DeleteAsync(Guid id)
        {
            if (id == Guid.Empty)
                return Result<bool>.Failure("Asset ID cannot be empty");

            var entity = await _assetRepo.GetByIdAsync(id);
            if (entity == null || entity.IsDeleted)
                return Result<bool>.Failure("Asset not found");

            // Status is compared as an exact, case-sensitive string against "Assigned".
            if (entity.Status == "Assigned")
                return Result<bool>.Failure("Cannot delete an asset that is currently assigned.");

            await _assetRepo.DeleteAsync(id);
            return Result<bool>.Success(true);
        }

        public async Task<Result<AssetAssignment>> AssignToEmployeeAsync(Guid assetId, Guid employeeId)
        {
            if (assetId == Guid.Empty)
                return Result<AssetAssignment>.Failure("Asset ID cannot be empty");

            if (employeeId == Guid.Empty)
                return Result<AssetAssignment>.Failure("Employee ID cannot be empty");

            var asset = await _assetRepo.GetByIdAsync(assetId);
            if (asset == null || asset.IsDeleted)
                return Result<AssetAssignment>.Failure("Asset not found");

            // Double assignment is blocked using only the asset's Status, not the assignment
            // history.
            if (asset.Status == "Assigned")
                return Result<AssetAssignment>.Failure("Asset already assigned");

            // The status change and the new assignment row are written inside one transaction,
            // which is committed only after both repository calls finish.
            await using var transaction = await _unitOfWork.BeginTransactionAsync();
            asset.Status = "Assigned";
            await _assetRepo.UpdateAsync(asset);

            // AssignedDate is the current UTC calendar date, and ReturnedDate stays unset until
            // ReturnAssetAsync runs.
            var assignment = new AssetAssignment
            {
                AssetId = assetId,
                EmployeeId = employeeId,
                AssignedDate = DateOnly.FromDateTime(DateTime.UtcNow)
            };

            await _assignmentRepo.AddAsync(assignment);
            await transaction.CommitAsync();
            return Result<AssetAssignment>.Success(assignment);
        }

        public async Task<Result<AssetAssignment>> ReturnAssetAsync(Guid assignmentId)
        {
            if (assignmentId == Guid.Empty)
                return Result<AssetAssignment>.Failure("Assignment ID cannot be empty");

            var assignment = await _assignmentRepo.GetByIdAsync(assignmentId);
            if (assignment == null || assignment.IsDeleted)
                return Result<AssetAssignment>.Failure("Assignment not found");

            // A non-null ReturnedDate marks a closed assignment, so each assignment can be
            // returned only once.
            if (assignment.ReturnedDate != null)
                return Result<AssetAssignment>.Failure("Asset already returned");

            await using var transaction = await _unitOfWork.BeginTransactionAsync();
            assignment.ReturnedDate = DateOnly.FromDateTime(DateTime.UtcNow);
            await _assignmentRepo.UpdateAsync(assignment);

            // This lookup has no IsDeleted check. If no asset is found, the return still commits
            // and succeeds with only the assignment updated.
            var asset = await _assetRepo.GetByIdAsync(assignment.AssetId);
            if (asset != null)
            {
                asset.Status = "Available";
                await _assetRepo.UpdateAsync(asset);
            }

            await transaction.CommitAsync();
            return Result<AssetAssignment>.Success(assignment);
        }
    }
}
