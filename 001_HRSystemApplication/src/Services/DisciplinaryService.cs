/*
 * Wraps a generic repository of disciplinary cases in methods that return Result values instead of
 * throwing. Every repository exception is logged and turned into a failure whose message is
 * "Error: " followed by the exception message. Reads and updates treat a case whose IsDeleted flag
 * is set the same as a missing one.
 */
using HRSystem.Application.Common;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace HRSystem.Application.Services;

public class DisciplinaryService : IDisciplinaryService
{
    private readonly IRepository<DisciplinaryCase> _caseRepo;
    private readonly ILogger<DisciplinaryService> _logger;

    public DisciplinaryService(IRepository<DisciplinaryCase> caseRepo, ILogger<DisciplinaryService> logger)
    {
        _caseRepo = caseRepo;
        _logger = logger;
    }

    public async Task<Result<List<DisciplinaryCase>>> GetByEmployeeAsync(Guid employeeId)
    {
        try
        {
            // The filter drops cases flagged IsDeleted, so an employee whose cases are all deleted
            // gets a success with an empty list rather than a failure.
            var items = await _caseRepo.FindAsync(i => i.EmployeeId == employeeId && !i.IsDeleted);
            return Result<List<DisciplinaryCase>>.Success(items);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting cases");
            return Result<List<DisciplinaryCase>>.Failure($"Error: {ex.Message}");
        }
    }

    public async Task<Result<DisciplinaryCase>> GetAsync(Guid id)
    {
        try
        {
            var item = await _caseRepo.GetByIdAsync(id);
            if (item == null || item.IsDeleted)
                return Result<DisciplinaryCase>.Failure("Case not found");
            return Result<DisciplinaryCase>.Success(item);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting case");
            return Result<DisciplinaryCase>.Failure($"Error: {ex.Message}");
        }
    }

    public async Task<Result<DisciplinaryCase>> CreateAsync(DisciplinaryCase incident)
    {
        try
        {
            // The instance passed in is the one returned, so whatever the repository sets on it
            // during AddAsync is visible to the caller.
            await _caseRepo.AddAsync(incident);
            return Result<DisciplinaryCase>.Success(incident);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error creating case");
            return Result<DisciplinaryCase>.Failure($"Error: {ex.Message}");
        }
    }

    public async Task<Result<DisciplinaryCase>> UpdateAsync(Guid id, DisciplinaryCase incident)
    {
        try
        {
            var existing = await _caseRepo.GetByIdAsync(id);
            if (existing == null || existing.IsDeleted)
                return Result<DisciplinaryCase>.Failure("Case not found");

            // Only these eight fields are copied, as given and including nulls. Id, EmployeeId and
            // IsDeleted of the stored case stay as they were, so this method cannot move a case to
            // another employee.
            existing.Title = incident.Title;
            existing.Description = incident.Description;
            existing.Severity = incident.Severity;
            existing.IncidentDate = incident.IncidentDate;
            existing.Resolution = incident.Resolution;
            existing.ResolvedAt = incident.ResolvedAt;
            existing.Status = incident.Status;
            existing.ResolvedByUserId = incident.ResolvedByUserId;
            
            await _caseRepo.UpdateAsync(existing);
            return Result<DisciplinaryCase>.Success(existing);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating case");
            return Result<DisciplinaryCase>.Failure($"Error: {ex.Message}");
        }
    }

    public async Task<Result<bool>> DeleteAsync(Guid id)
    {
        try
        {
            // Unlike the other methods, no lookup or IsDeleted check comes first. Success means
            // only that the repository call did not throw; what an unknown id does is up to the
            // repository.
            await _caseRepo.DeleteAsync(id);
            return Result<bool>.Success(true);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting case");
            return Result<bool>.Failure($"Error: {ex.Message}");
        }
    }
}
