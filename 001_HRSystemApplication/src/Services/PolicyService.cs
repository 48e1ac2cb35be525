/*
 * Creates, reads, updates, deletes, searches and lists HR policies, returning Result values and
 * mapping Policy entities to full or list DTOs. Each method logs its start, works through the
 * policy repository, then calls the unit of work's SaveChangesAsync before returning success. Bad
 * input and missing records come back as Failure results, while exceptions from the repository or
 * the save are logged and rethrown. Create and update share the same field rules: title and
 * content must not be blank, expiry must follow the effective date when both are set, and sort
 * order must not be negative.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;
using Microsoft.Extensions.Logging;

namespace HRSystem.Application.Services;

/// <summary>
/// Policy management service implementation
/// </summary>
public class PolicyService : IPolicyService
{
    private readonly IPolicyRepository _policyRepository;
    private readonly ILogger<PolicyService> _logger;
    /// <summary>
    /// Changes made through the repository are persisted together when SaveChangesAsync is called
    /// on this, so each write method calls it after its repository step.
    /// </summary>
    private readonly IUnitOfWork _unitOfWork;

    public PolicyService(
        IPolicyRepository policyRepository,
        ILogger<PolicyService> logger,
        IUnitOfWork unitOfWork)
    {
        _policyRepository = policyRepository;
        _logger = logger;
        _unitOfWork = unitOfWork;
    }

    public async Task<Result<PolicyDto>> GetByIdAsync(Guid id)
    {
        _logger.LogInformation("Getting policy: {PolicyId}", id);

        try
        {
            var policy = await _policyRepository.GetByIdAsync(id);
            if (policy == null)
            {
                // A missing policy is reported as a Failure result, not an exception, so callers
                // must check the result rather than catch.
                return Result<PolicyDto>.Failure($"Policy with ID {id} not found");
            }

            await _unitOfWork.SaveChangesAsync();

            return Result<PolicyDto>.Success(MapToDto(policy));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting policy: {PolicyId}", id);
            // "throw;" rethrows the same exception with its original stack trace after logging, so
            // callers still see the underlying error.
            throw;
        }
    }

    public async Task<Result<PagedResult<PolicyListDto>>> GetPagedAsync(PolicyFilterDto filter)
    {
        _logger.LogInformation("Getting paged policies");

        try
        {
            var policies = await _policyRepository.GetPagedAsync(filter);

            var dtos = policies.Items.Select(MapToListDto).ToList();

            // Only the items are mapped to list DTOs, while total count, page and page size are
            // copied unchanged from the repository's result.
            var result = new PagedResult<PolicyListDto>(
                dtos,
                policies.TotalCount,
                policies.Page,
                policies.PageSize
            );

            await _unitOfWork.SaveChangesAsync();

            return Result<PagedResult<PolicyListDto>>.Success(result);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting paged policies");
            throw;
        }
    }

    public async Task<Result<List<PolicyListDto>>> GetByStatusAsync(PolicyStatus status)
    {
        _logger.LogInformation("Getting policies by status: {Status}", status);

        try
        {
            var policies = await _policyRepository.GetByStatusAsync(status);

            await _unitOfWork.SaveChangesAsync();

            return Result<List<PolicyListDto>>.Success(policies.Select(MapToListDto).ToList());
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting policies by status: {Status}", status);
            throw;
        }
    }

    public async Task<Result<List<PolicyListDto>>> GetActiveAsync()
    {
        _logger.LogInformation("Getting active policies");

        try
        {
            var policies = await _policyRepository.GetActiveAsync();

            await _unitOfWork.SaveChangesAsync();

            return Result<List<PolicyListDto>>.Success(policies.Select(MapToListDto).ToList());
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting active policies");
            throw;
        }
    }

    public async Task<Result<List<PolicyListDto>>> SearchAsync(string searchTerm)
    {
        _logger.LogInformation("Searching policies: {SearchTerm}", searchTerm);

        try
        {
            // The term is passed on as given, together with a fixed 20, with no trimming or empty
            // check here.
            var policies = await _policyRepository.SearchAsync(searchTerm, 20);

            await _unitOfWork.SaveChangesAsync();

            return Result<List<PolicyListDto>>.Success(policies.Select(MapToListDto).ToList());
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error searching policies");
            throw;
        }
    }

    public async Task<Result<PolicyDto>> CreateAsync(CreatePolicyDto dto)
    {
        _logger.LogInformation("Creating policy: {PolicyTitle}", dto.Title);

        // Validation runs before any repository call, so a rejected request never reaches storage.
        if (string.IsNullOrWhiteSpace(dto.Title))
        {
            return Result<PolicyDto>.Failure("Policy title is required");
        }

        if (string.IsNullOrWhiteSpace(dto.Content))
        {
            return Result<PolicyDto>.Failure("Policy content is required");
        }

        // The comparison is "<=", so an expiry equal to the effective date is rejected too, and
        // when either date is missing the check is skipped.
        if (dto.EffectiveDate.HasValue && dto.ExpiryDate.HasValue && dto.ExpiryDate <= dto.EffectiveDate)
        {
            return Result<PolicyDto>.Failure("Expiry date must be after effective date");
        }

        if (dto.SortOrder < 0)
        {
            return Result<PolicyDto>.Failure("Sort order cannot be negative");
        }

        try
        {
            // A null Version defaults to "1.0" here. Other fields are copied from the DTO as
            // given.
            var policy = new Policy
            {
                Title = dto.Title,
                Content = dto.Content,
                Summary = dto.Summary,
                Category = dto.Category,
                Status = dto.Status,
                Version = dto.Version ?? "1.0",
                EffectiveDate = dto.EffectiveDate,
                ExpiryDate = dto.ExpiryDate,
                RequiresAcknowledgment = dto.RequiresAcknowledgment,
                DocumentId = dto.DocumentId,
                SortOrder = dto.SortOrder
            };

            // The entity is only added to the repository here and is saved when SaveChangesAsync
            // runs below.
            await _policyRepository.AddAsync(policy);

            _logger.LogInformation("Policy created successfully: {PolicyId}", policy.Id);

            await _unitOfWork.SaveChangesAsync();
            return Result<PolicyDto>.Success(MapToDto(policy));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error creating policy: {PolicyTitle}", dto.Title);
            throw;
        }
    }

    public async Task<Result<PolicyDto>> UpdateAsync(UpdatePolicyDto dto)
    {
        _logger.LogInformation("Updating policy: {PolicyId}", dto.Id);

        // An empty Guid is rejected up front, before any lookup.
        if (dto.Id == Guid.Empty)
        {
            return Result<PolicyDto>.Failure("Policy ID cannot be empty");
        }

        if (string.IsNullOrWhiteSpace(dto.Title))
        {
            return Result<PolicyDto>.Failure("Policy title is required");
        }

        if (string.IsNullOrWhiteSpace(dto.Content))
        {
            return Result<PolicyDto>.Failure("Policy content is required");
        }

        if (dto.EffectiveDate.HasValue && dto.ExpiryDate.HasValue && dto.ExpiryDate <= dto.EffectiveDate)
        {
            return Result<PolicyDto>.Failure("Expiry date must be after effective date");
        }

        if (dto.SortOrder < 0)
        {
            return Result<PolicyDto>.Failure("Sort order cannot be negative");
        }

        try
        {
            var policy = await _policyRepository.GetByIdAsync(dto.Id);
            if (policy == null)
            {
                return Result<PolicyDto>.Failure($"Policy with ID {dto.Id} not found");
            }

            // Every field is overwritten from the DTO, including nulls, so this is a full
            // replacement rather than a partial patch. Unlike create, Version gets no "1.0"
            // default.
            policy.Title = dto.Title;
            policy.Content = dto.Content;
            policy.Summary = dto.Summary;
            policy.Category = dto.Category;
            policy.Status = dto.Status;
            policy.Version = dto.Version;
            policy.EffectiveDate = dto.EffectiveDate;
            policy.ExpiryDate = dto.ExpiryDate;
            policy.RequiresAcknowledgment = dto.RequiresAcknowledgment;
            policy.DocumentId = dto.DocumentId;
            policy.SortOrder = dto.SortOrder;

            await _policyRepository.UpdateAsync(policy);

            _logger.LogInformation("Policy updated successfully: {PolicyId}", dto.Id);

            await _unitOfWork.SaveChangesAsync();
            return Result<PolicyDto>.Success(MapToDto(policy));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating policy: {PolicyId}", dto.Id);
            throw;
        }
    }

    public async Task<Result<bool>> DeleteAsync(Guid id)
    {
        _logger.LogInformation("Deleting policy: {PolicyId}", id);

        if (id == Guid.Empty)
        {
            return Result<bool>.Failure("Policy ID cannot be empty");
        }

        try
        {
            // The lookup lets a missing id return a Failure result rather than leaving that case
            // to the repository's delete.
            var policy = await _policyRepository.GetByIdAsync(id);
            if (policy == null)
            {
                return Result<bool>.Failure($"Policy with ID {id} not found");
            }

            await _policyRepository.DeleteAsync(id);

            _logger.LogInformation("Policy deleted successfully: {PolicyId}", id);

            await _unitOfWork.SaveChangesAsync();
            return Result<bool>.Success(true);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting policy: {PolicyId}", id);
            throw;
        }
    }

    /// <summary>
    /// StatusName is the enum member name from ToString, and the document name is null whenever the
    /// entity's Document is null.
    /// </summary>
    private static PolicyDto MapToDto(Policy p) => new(
        p.Id,
        p.Title,
        p.Content,
        p.Summary,
        p.Category,
        p.Status,
        p.Status.ToString(),
        p.Version,
        p.EffectiveDate,
        p.ExpiryDate,
        p.RequiresAcknowledgment,
        p.DocumentId,
        p.Document?.Name,
        p.SortOrder,
        p.CreatedAt,
        p.CreatedBy,
        p.UpdatedAt
    );

    /// <summary>
    /// The list form leaves out Content, ExpiryDate, the document fields and the update audit
    /// fields that the full DTO carries.
    /// </summary>
    private static PolicyListDto MapToListDto(Policy p) => new(
        p.Id,
        p.Title,
        p.Summary,
        p.Category,
        p.Status,
        p.Status.ToString(),
        p.Version,
        p.EffectiveDate,
        p.RequiresAcknowledgment,
        p.CreatedAt
    );
}
