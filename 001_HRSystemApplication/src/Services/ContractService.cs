/*
 * Manages an employee's employment contracts and keeps the employee's own contract fields (start
 * and end dates, employment type, salary, currency) in step with whichever contract counts as
 * current. Each public method checks its input first and returns a failed Result for bad input. It
 * then loads entities through the repositories, changes them, records salary history through
 * LogCompensationChangeAsync and commits through the unit of work with a single SaveChangesAsync
 * call. Notifications and compensation records are best effort: their helpers log errors and
 * swallow them. Any other exception is logged and rethrown to the caller, not turned into a failed
 * Result.
 */
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Contract;
using HRSystem.Application.DTOs.Notification;
using HRSystem.Application.Interfaces;
using Microsoft.Extensions.Logging;



namespace HRSystem.Application.Services;

public class ContractService : IContractService
{
    private readonly IContractRepository _contractRepository;
    private readonly IEmployeeRepository _employeeRepository;
    /// <summary>
    /// Receives one CompensationChange entry per salary-affecting contract operation, written
    /// through LogCompensationChangeAsync.
    /// </summary>
    private readonly ICompensationChangeRepository _compensationChangeRepository;
    private readonly INotificationService _notificationService;
    private readonly ILogger<ContractService> _logger;
    /// <summary>
    /// Commits in one call everything the repository calls in a method have staged, so each write
    /// operation ends with one SaveChangesAsync.
    /// </summary>
    private readonly IUnitOfWork _unitOfWork;

    public ContractService(
        IContractRepository contractRepository,
        IEmployeeRepository employeeRepository,
        ICompensationChangeRepository compensationChangeRepository,
        INotificationService notificationService,
        ILogger<ContractService> logger,
        IUnitOfWork unitOfWork)
    {
        _contractRepository = contractRepository;
        _employeeRepository = employeeRepository;
        _compensationChangeRepository = compensationChangeRepository;
        _notificationService = notificationService;
        _logger = logger;
        _unitOfWork = unitOfWork;
    }

    /// <summary>
    /// Loads the contract with its related data so MapToDto can fill the employee name and document
    /// name from navigations.
    /// </summary>
    public async Task<Result<ContractDto>> GetByIdAsync(Guid id)
    {
        if (id == Guid.Empty)
        {
            return Result<ContractDto>.Failure("Contract ID cannot be empty");
        }

        try
        {
            var contract = await _contractRepository.GetWithDetailsAsync(id);

            if (contract == null)
            {
                return Result<ContractDto>.Failure($"Contract '{id}' not found");
            }

            await _unitOfWork.SaveChangesAsync();

            return Result<ContractDto>.Success(MapToDto(contract));
        }
        catch (Exception ex)
        {
            // Logs with the contract id and rethrows, so storage failures reach the caller as
            // exceptions rather than as a failed Result.
            _logger.LogError(ex, "Error getting contract {Id}", id);
            throw;
        }
    }

    public async Task<Result<List<ContractDto>>> GetByEmployeeAsync(Guid employeeId)
    {
        if (employeeId == Guid.Empty)
        {
            return Result<List<ContractDto>>.Failure("Employee ID cannot be empty");
        }

        try
        {
            // Checks the employee first so a missing employee gives "Employee not found" rather
            // than a successful empty list.
            var employeeExists = await _employeeRepository.ExistsAsync(employeeId);
            if (!employeeExists)
            {
                return Result<List<ContractDto>>.Failure("Employee not found");
            }

            var contracts = await _contractRepository.GetByEmployeeAsync(employeeId);

            await _unitOfWork.SaveChangesAsync();

            // An employee with no contracts yields a successful empty list.
            return Result<List<ContractDto>>.Success(contracts.Select(c => MapToDto(c)).ToList());
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting contracts for employee {EmployeeId}", employeeId);
            throw;
        }
    }

    public async Task<Result<ContractDto>> GetCurrentByEmployeeAsync(Guid employeeId)
    {
        if (employeeId == Guid.Empty)
        {
            return Result<ContractDto>.Failure("Employee ID cannot be empty");
        }

        try
        {
            // Same existence check as GetByEmployeeAsync, so the two failure messages tell a
            // missing employee apart from a missing current contract.
            var employeeExists = await _employeeRepository.ExistsAsync(employeeId);
            if (!employeeExists)
            {
                return Result<ContractDto>.Failure("Employee not found");
            }

            var contract = await _contractRepository.GetCurrentByEmployeeAsync(employeeId);
            if (contract == null)
            {
                return Result<ContractDto>.Failure("No current contract found for this employee");
            }

            await _unitOfWork.SaveChangesAsync();

            return Result<ContractDto>.Success(MapToDto(contract));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting current contract for employee {EmployeeId}", employeeId);
            throw;
        }
    }

    public async Task<Result<ContractDto>> CreateAsync(CreateContractDto dto)
    {
        // Business rules run before the employee id check, so a request with both a bad date and
        // no employee reports the date error.
        var validationResult = ValidateContractBusinessRules(dto.StartDate, dto.EndDate, dto.EmploymentType, dto.Salary);
        if (validationResult != null) return validationResult;

        if (dto.EmployeeId == Guid.Empty)
        {
            return Result<ContractDto>.Failure("Employee is required");
        }

        try
        {
            var employee = await _employeeRepository.GetByIdAsync(dto.EmployeeId);
            if (employee == null)
            {
                return Result<ContractDto>.Failure("Employee not found");
            }

            // Demotes every contract still flagged current to Expired, so the new contract is the
            // only current one for this employee. These entities must be tracked for the change to
            // be saved by the later SaveChangesAsync.
            var currentContracts = await _contractRepository.GetCurrentTrackedByEmployeeAsync(dto.EmployeeId);
            foreach (var c in currentContracts)
            {
                c.IsCurrent = false;
                c.Status = ContractStatus.Expired;
            }

            // A null SalaryCurrency becomes "USD"; an empty string is kept as given.
            var contract = new Contract
            {
                EmployeeId = dto.EmployeeId,
                StartDate = dto.StartDate,
                EndDate = dto.EndDate,
                EmploymentType = dto.EmploymentType,
                Status = ContractStatus.Active,
                Salary = dto.Salary,
                SalaryCurrency = dto.SalaryCurrency ?? "USD",
                DocumentId = dto.DocumentId,
                BenefitsJson = dto.BenefitsJson,
                Notes = dto.Notes,
                IsCurrent = true
            };

            await _contractRepository.AddAsync(contract);

            // Captured before the employee fields are overwritten so the compensation record can
            // show old and new salary.
            var oldSalary = employee.Salary;
            employee.ContractStartDate = dto.StartDate;
            employee.ContractEndDate = dto.EndDate;
            employee.EmploymentType = dto.EmploymentType;
            employee.Salary = dto.Salary;
            employee.SalaryCurrency = dto.SalaryCurrency ?? "USD";

            // Unlike UpdateAsync, this logs a compensation change even when the salary is
            // unchanged, so each new contract leaves a history entry.
            await LogCompensationChangeAsync(employee.Id, oldSalary, dto.Salary, dto.SalaryCurrency ?? "USD", "New contract created", contract.Id, $"Contract period: {dto.StartDate:yyyy-MM-dd} to {dto.EndDate:yyyy-MM-dd}");

            // One commit persists the demoted contracts, the new contract, the employee changes
            // and the compensation record together.
            await _unitOfWork.SaveChangesAsync();

            // Sent only after the commit succeeds, so no notification is raised for a contract
            // that failed to save.
            await NotifyAsync(
                "Contract Created",
                $"New contract for {employee.FullName} starting {dto.StartDate:yyyy-MM-dd} has been created.",
                NotificationType.EmployeeUpdated,
                relatedEntityId: contract.Id,
                relatedEntityType: "Contract");

            // Reloads with details for the DTO; if that returns null the in-memory contract is
            // used, and MapToDto falls back to the employee name already loaded here.
            var created = await _contractRepository.GetWithDetailsAsync(contract.Id) ?? contract;
            return Result<ContractDto>.Success(MapToDto(created, employee.FullName));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error creating contract for employee {EmployeeId}", dto.EmployeeId);
            throw;
        }
    }

    /// <summary>
    /// Overwrites every editable field from the DTO, including Status and IsCurrent, without
    /// demoting the employee's other current contracts.
    /// </summary>
    public async Task<Result<ContractDto>> UpdateAsync(UpdateContractDto dto)
    {
        if (dto.Id == Guid.Empty)
        {
            return Result<ContractDto>.Failure("Contract ID cannot be empty");
        }

        // The id check comes first here, so an empty id is reported before any date or salary
        // error.
        var validationResult = ValidateContractBusinessRules(dto.StartDate, dto.EndDate, dto.EmploymentType, dto.Salary);
        if (validationResult != null) return validationResult;

        try
        {
            var contract = await _contractRepository.GetByIdAsync(dto.Id);
            if (contract == null)
            {
                return Result<ContractDto>.Failure($"Contract '{dto.Id}' not found");
            }

            contract.StartDate = dto.StartDate;
            contract.EndDate = dto.EndDate;
            contract.EmploymentType = dto.EmploymentType;
            // Status is taken as given, so this path can set any ContractStatus, including
            // Terminated, without TerminateAsync's note or employee revert.
            contract.Status = dto.Status;
            contract.Salary = dto.Salary;
            contract.SalaryCurrency = dto.SalaryCurrency ?? "USD";
            contract.DocumentId = dto.DocumentId;
            contract.BenefitsJson = dto.BenefitsJson;
            contract.Notes = dto.Notes;
            contract.IsCurrent = dto.IsCurrent;

            await _contractRepository.UpdateAsync(contract);

            // Employee fields are copied only when the updated contract is flagged current; a
            // non-current edit leaves the employee untouched.
            if (dto.IsCurrent)
            {
                var employee = await _employeeRepository.GetByIdAsync(contract.EmployeeId);
                if (employee != null)
                {
                    var oldSalary = employee.Salary;
                    employee.ContractStartDate = dto.StartDate;
                    employee.ContractEndDate = dto.EndDate;
                    employee.EmploymentType = dto.EmploymentType;
                    employee.Salary = dto.Salary;
                    employee.SalaryCurrency = dto.SalaryCurrency ?? "USD";
                    await _employeeRepository.UpdateAsync(employee);

                    // Logged only on an actual change: old 5000 and new 5000 writes nothing, while
                    // old null and new 5000 writes an entry.
                    if (oldSalary != dto.Salary)
                    {
                        await LogCompensationChangeAsync(employee.Id, oldSalary, dto.Salary, dto.SalaryCurrency ?? "USD", "Contract updated", contract.Id, $"Contract period: {dto.StartDate:yyyy-MM-dd} to {dto.EndDate:yyyy-MM-dd}");
                    }
                }
            }

            // The name comes from the Employee navigation if GetByIdAsync loaded it, otherwise the
            // text "Employee" is used.
            await NotifyAsync("Contract Updated", $"Contract for {contract.Employee?.FullName ?? "Employee"} has been updated.", NotificationType.EmployeeUpdated, relatedEntityId: contract.Id, relatedEntityType: "Contract");

            await _unitOfWork.SaveChangesAsync();

            // The reloaded contract gives the DTO its navigation data; without it the name shows
            // "—".
            var updated = await _contractRepository.GetWithDetailsAsync(contract.Id) ?? contract;
            return Result<ContractDto>.Success(MapToDto(updated));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating contract {Id}", dto.Id);
            throw;
        }
    }

    /// <summary>
    /// Deleting the current contract rolls the employee back to the contract it was renewed from,
    /// or clears the salary fields if there is none.
    /// </summary>
    public async Task<Result<bool>> DeleteAsync(Guid id)
    {
        if (id == Guid.Empty)
        {
            return Result<bool>.Failure("Contract ID cannot be empty");
        }

        try
        {
            var contract = await _contractRepository.GetWithDetailsAsync(id);
            if (contract == null)
            {
                return Result<bool>.Failure($"Contract '{id}' not found");
            }

            // These values are copied before the delete so the revert logic below does not depend
            // on the deleted entity.
            var wasCurrent = contract.IsCurrent;
            var employeeId = contract.EmployeeId;
            var previousContractId = contract.PreviousContractId;

            // Unlink any successor that points at this contract before deleting it.
            await _contractRepository.ClearPreviousContractReferenceAsync(id);

            await _contractRepository.DeleteAsync(id);

            // Only the current contract drives the employee's fields, so deleting any other
            // contract leaves the employee unchanged.
            if (wasCurrent)
            {
                var employee = await _employeeRepository.GetByIdAsync(employeeId);
                if (employee != null)
                {
                    var oldSalary = employee.Salary;
                    // The predecessor is found only through PreviousContractId, which RenewAsync
                    // sets; contracts from CreateAsync have none, so deleting them clears the
                    // fields.
                    var previous = previousContractId.HasValue
                        ? await _contractRepository.GetByIdAsync(previousContractId.Value)
                        : null;
                    if (previous != null)
                    {
                        employee.ContractStartDate = previous.StartDate;
                        employee.ContractEndDate = previous.EndDate;
                        employee.EmploymentType = previous.EmploymentType;
                        employee.Salary = previous.Salary;
                        employee.SalaryCurrency = previous.SalaryCurrency;
                    }
                    else
                    {
                        // Dates, salary and currency are set to null; EmploymentType keeps its
                        // value in this branch.
                        employee.ContractStartDate = null;
                        employee.ContractEndDate = null;
                        employee.Salary = null;
                        employee.SalaryCurrency = null;
                    }
                    await _employeeRepository.UpdateAsync(employee);

                    // Nullable comparison: old 5000 with no predecessor gives 5000 != null, so an
                    // entry with a null new salary is written. Old null with no predecessor writes
                    // nothing.
                    if (oldSalary != previous?.Salary)
                    {
                        await LogCompensationChangeAsync(employee.Id, oldSalary, previous?.Salary, previous?.SalaryCurrency, "Contract deleted (reverted)", previous?.Id, previous != null ? $"Reverted to previous contract {previous.Id}" : "No previous contract — salary cleared");
                    }
                }
            }

            // No related entity id is attached because the contract no longer exists once the
            // commit runs.
            await NotifyAsync("Contract Deleted", $"Contract for {contract.Employee?.FullName ?? "Employee"} has been deleted.", NotificationType.EmployeeUpdated);

            await _unitOfWork.SaveChangesAsync();

            return Result<bool>.Success(true);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting contract {Id}", id);
            throw;
        }
    }

    /// <summary>
    /// Renews a given contract: marks it Renewed, demotes any other current contracts, and adds a
    /// new current contract linked back to it through PreviousContractId.
    /// </summary>
    public async Task<Result<ContractDto>> RenewAsync(Guid contractId, CreateContractDto dto)
    {
        if (contractId == Guid.Empty)
        {
            return Result<ContractDto>.Failure("Contract ID cannot be empty");
        }

        if (dto.EmployeeId == Guid.Empty)
        {
            return Result<ContractDto>.Failure("Employee is required");
        }

        var validationResult = ValidateContractBusinessRules(dto.StartDate, dto.EndDate, dto.EmploymentType, dto.Salary);
        if (validationResult != null) return validationResult;

        try
        {
            var previousContract = await _contractRepository.GetByIdAsync(contractId);
            if (previousContract == null)
            {
                return Result<ContractDto>.Failure("Previous contract not found");
            }

            // Blocks chaining a renewal onto another employee's contract, since PreviousContractId
            // is what Delete and Terminate follow to restore the employee.
            if (previousContract.EmployeeId != dto.EmployeeId)
            {
                return Result<ContractDto>.Failure("Contract does not belong to this employee");
            }

            // Marked Renewed whether or not the contract was current.
            previousContract.Status = ContractStatus.Renewed;
            previousContract.IsCurrent = false;

            var currentContracts = await _contractRepository.GetCurrentTrackedByEmployeeAsync(dto.EmployeeId);
            // The renewed contract is skipped so that, if it is returned here too, its Renewed
            // status is not replaced by Expired.
            foreach (var c in currentContracts.Where(c => c.Id != contractId))
            {
                c.IsCurrent = false;
                c.Status = ContractStatus.Expired;
            }

            // PreviousContractId is what lets DeleteAsync and TerminateAsync revert the employee
            // to this older contract.
            var contract = new Contract
            {
                EmployeeId = dto.EmployeeId,
                StartDate = dto.StartDate,
                EndDate = dto.EndDate,
                EmploymentType = dto.EmploymentType,
                Status = ContractStatus.Active,
                Salary = dto.Salary,
                SalaryCurrency = dto.SalaryCurrency ?? "USD",
                DocumentId = dto.DocumentId,
                BenefitsJson = dto.BenefitsJson,
                Notes = dto.Notes,
                IsCurrent = true,
                PreviousContractId = contractId
            };

            await _contractRepository.AddAsync(contract);

            // If the employee record is missing, the renewal still commits with no employee update
            // and no compensation record.
            var employee = await _employeeRepository.GetByIdAsync(dto.EmployeeId);
            if (employee != null)
            {
                var oldSalary = employee.Salary;
                employee.ContractStartDate = dto.StartDate;
                employee.ContractEndDate = dto.EndDate;
                employee.EmploymentType = dto.EmploymentType;
                employee.Salary = dto.Salary;
                employee.SalaryCurrency = dto.SalaryCurrency ?? "USD";
                // Logged on every renewal, even when the salary is unchanged, as in CreateAsync.
                await LogCompensationChangeAsync(employee.Id, oldSalary, dto.Salary, dto.SalaryCurrency ?? "USD", "Contract renewed", contract.Id, $"Renewed from contract {contractId}. Period: {dto.StartDate:yyyy-MM-dd} to {dto.EndDate:yyyy-MM-dd}");
            }

            await _unitOfWork.SaveChangesAsync();

            // Sent after the commit; a null employee gives the text "Employee" in the message.
            await NotifyAsync("Contract Renewed", $"Contract for {employee?.FullName ?? "Employee"} has been renewed.", NotificationType.EmployeeUpdated, relatedEntityId: contract.Id, relatedEntityType: "Contract");

            var renewed = await _contractRepository.GetWithDetailsAsync(contract.Id) ?? contract;
            // With no employee loaded, the fallback name is null and MapToDto shows "—" unless the
            // reload supplied the navigation.
            return Result<ContractDto>.Success(MapToDto(renewed, employee?.FullName));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error renewing contract {ContractId}", contractId);
            throw;
        }
    }

    /// <summary>
    /// Terminates without deleting: the contract stays with status Terminated, and if it was
    /// current the employee is reverted as in DeleteAsync.
    /// </summary>
    public async Task<Result<bool>> TerminateAsync(Guid id, string reason)
    {
        if (id == Guid.Empty)
        {
            return Result<bool>.Failure("Contract ID cannot be empty");
        }

        if (string.IsNullOrWhiteSpace(reason))
        {
            return Result<bool>.Failure("Termination reason is required");
        }

        try
        {
            var contract = await _contractRepository.GetByIdAsync(id);
            if (contract == null)
            {
                return Result<bool>.Failure($"Contract '{id}' not found");
            }

            // Read before IsCurrent is cleared below; afterwards it would always be false and the
            // employee would never be reverted.
            var wasCurrent = contract.IsCurrent;
            contract.Status = ContractStatus.Terminated;
            contract.IsCurrent = false;
            // The reason is appended to existing notes on a new line: notes "Probation" and reason
            // "Relocation" become "Probation\nTerminated: Relocation". Empty or whitespace notes
            // are replaced.
            contract.Notes = string.IsNullOrWhiteSpace(contract.Notes)
                ? $"Terminated: {reason}"
                : $"{contract.Notes}\nTerminated: {reason}";

            await _contractRepository.UpdateAsync(contract);

            // Terminating a non-current contract changes only that contract.
            if (wasCurrent)
            {
                var employee = await _employeeRepository.GetByIdAsync(contract.EmployeeId);
                if (employee != null)
                {
                    var oldSalary = employee.Salary;
                    // The predecessor is reached through PreviousContractId, so only contracts
                    // made by RenewAsync can restore older terms.
                    var previous = contract.PreviousContractId.HasValue
                        ? await _contractRepository.GetByIdAsync(contract.PreviousContractId.Value)
                        : null;
                    if (previous != null)
                    {
                        employee.ContractStartDate = previous.StartDate;
                        employee.ContractEndDate = previous.EndDate;
                        employee.EmploymentType = previous.EmploymentType;
                        employee.Salary = previous.Salary;
                        employee.SalaryCurrency = previous.SalaryCurrency;
                    }
                    else
                    {
                        employee.ContractStartDate = null;
                        employee.ContractEndDate = null;
                        employee.Salary = null;
                        employee.SalaryCurrency = null;
                    }
                    await _employeeRepository.UpdateAsync(employee);

                    // Same nullable comparison as DeleteAsync; the reason text carries the
                    // termination reason into the salary history.
                    if (oldSalary != previous?.Salary)
                    {
                        await LogCompensationChangeAsync(employee.Id, oldSalary, previous?.Salary, previous?.SalaryCurrency, $"Contract terminated: {reason}", previous?.Id, previous != null ? $"Reverted to previous contract {previous.Id}" : "No previous contract — salary cleared");
                    }
                }
            }

            // The notification is staged before the commit and includes the termination reason.
            await NotifyAsync("Contract Terminated", $"Contract for {contract.Employee?.FullName ?? "Employee"} has been terminated. Reason: {reason}", NotificationType.EmployeeUpdated, relatedEntityId: contract.Id, relatedEntityType: "Contract");

            await _unitOfWork.SaveChangesAsync();

            return Result<bool>.Success(true);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error terminating contract {Id}", id);
            throw;
        }
    }

    /// <summary>
    /// Returns null when the inputs pass and a failed Result otherwise, so callers return the value
    /// directly when it is not null.
    /// </summary>
    private static Result<ContractDto>? ValidateContractBusinessRules(DateOnly startDate, DateOnly? endDate, EmploymentType employmentType, decimal salary)
    {
        // A salary of zero is accepted; only negative values fail.
        if (salary < 0) return Result<ContractDto>.Failure("Salary cannot be negative");

        // default(DateOnly) is the minimum date, which an unset start date in the request would
        // carry.
        if (startDate == default)
        {
            return Result<ContractDto>.Failure("Start date is required");
        }

        if (endDate.HasValue)
        {
            // An end equal to the start fails; an end one day after the start passes.
            if (endDate.Value <= startDate)
                return Result<ContractDto>.Failure("Contract end date must be after the start date (period must be more than one day)");
        }
        else
        {
            // Contract, internship and freelancer employment types require an end date.
            if (employmentType is EmploymentType.Contract or EmploymentType.Internship or EmploymentType.Freelancer)
            {
                return Result<ContractDto>.Failure("End date is required for contract, internship, or freelancer employment types");
            }
        }

        // Null means valid, including an open-ended contract of a type that does not need an end
        // date.
        return null;
    }

    /// <summary>
    /// Wraps the notification service so a failed notification is logged and does not abort or roll
    /// back the contract operation that called it.
    /// </summary>
    private async Task NotifyAsync(
        string title,
        string message,
        NotificationType type,
        Guid? relatedEntityId = null,
        string? relatedEntityType = null,
        Guid? userId = null)
    {
        // When no userId is given, a null UserId is passed to the notification service.
        try
        {
            await _notificationService.CreateAsync(new CreateNotificationDto(
                UserId: userId,
                Title: title,
                Message: message,
                Type: type,
                RelatedEntityType: relatedEntityType,
                RelatedEntityId: relatedEntityId
            ));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to create notification: {Title}", title);
        }
    }

    /// <summary>
    /// Stages a salary history entry; failures are logged and swallowed, so the surrounding
    /// operation still commits without this record.
    /// </summary>
    private async Task LogCompensationChangeAsync(
        Guid employeeId,
        decimal? oldSalary,
        decimal? newSalary,
        string? currency,
        string reason,
        Guid? contractId,
        string notes)
    {
        try
        {
            // EffectiveDate is today's UTC date, not the contract start date, and a null currency
            // is stored as "USD".
            var compensationChange = new CompensationChange
            {
                EmployeeId = employeeId,
                OldSalary = oldSalary,
                NewSalary = newSalary,
                SalaryCurrency = currency ?? "USD",
                EffectiveDate = DateOnly.FromDateTime(DateTime.UtcNow),
                Reason = reason,
                ContractId = contractId,
                Notes = notes
            };

            await _compensationChangeRepository.AddAsync(compensationChange);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to log compensation change for employee {EmployeeId}", employeeId);
        }
    }

    /// <summary>
    /// Employee name order: Employee navigation, then the caller's fallback, then "—"; the document
    /// name is null when no Document is loaded.
    /// </summary>
    private static ContractDto MapToDto(Contract c, string? employeeNameFallback = null) => new(
        c.Id,
        c.EmployeeId,
        c.Employee?.FullName ?? employeeNameFallback ?? "—",
        c.StartDate,
        c.EndDate,
        c.EmploymentType,
        c.Status,
        c.Salary,
        c.SalaryCurrency,
        c.DocumentId,
        c.Document?.Name,
        c.BenefitsJson,
        c.Notes,
        c.IsCurrent,
        c.PreviousContractId,
        c.CreatedAt
    );
}
