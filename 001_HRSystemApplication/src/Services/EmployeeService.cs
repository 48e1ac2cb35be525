/*
 * Implements the employee application service: it validates requests, enforces rules on
 * departments, managers and job levels, persists changes through the repositories and a shared
 * unit of work, and maps entities to DTOs. Reads fetch from the employee repository and project
 * with MapToDto or MapToListDto. Writes follow a fixed order: in-memory checks first, then
 * database checks, then changes to the tracked entity, then SaveChangesAsync, then a reload with
 * details so navigation names appear in the result. Creation runs inside a tenant transaction that
 * reserves a subscription slot, and FinalizeAsync can also create a login account and send an
 * invitation email. Most write paths end with a best-effort in-app notification. Most methods log
 * and rethrow unexpected exceptions, while CreateAsync, FinalizeAsync and GetNextEmployeeCodeAsync
 * turn them into failure results.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Application.DTOs.Notification;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace HRSystem.Application.Services;

/// <summary>
/// Service implementation for Employee operations.
/// </summary>
public class EmployeeService : IEmployeeService
{
    /// <summary>
    /// Main data source for this service: lookups, email and code uniqueness checks, direct-report
    /// queries, code generation and the employee writes all go through this repository.
    /// </summary>
    private readonly IEmployeeRepository _employeeRepository;
    private readonly IDepartmentRepository _departmentRepository;
    private readonly IPositionRepository _positionRepository;
    private readonly IUserRepository _userRepository;
    /// <summary>
    /// Used only in FinalizeAsync, to hash the generated temporary password before the new User is
    /// stored.
    /// </summary>
    private readonly IPasswordHasher _passwordHasher;
    private readonly IRoleRepository _roleRepository;
    private readonly IEmailService _emailService;
    private readonly ICompanyProfileRepository _companyProfileRepository;
    private readonly ICompensationChangeRepository _compensationChangeRepository;
    /// <summary>
    /// A concrete service rather than an interface. UpdateAsync asks it for the effective date of a
    /// shift change and then lets it apply that change to the employee.
    /// </summary>
    private readonly ShiftAssignmentService _shiftAssignmentService;
    /// <summary>
    /// Only the App:BaseUrl key is read here, to build the login link for invitation emails.
    /// </summary>
    private readonly IConfiguration _configuration;
    private readonly INotificationService _notificationService;
    private readonly IPasswordPolicyService _passwordPolicyService;
    /// <summary>
    /// FinalizeAsync takes the first settings row, or a fresh default object when no row exists, to
    /// decide whether invitation emails may be sent.
    /// </summary>
    private readonly IRepository<NotificationSettings> _notificationSettingsRepository;
    private readonly ISubscriptionLimitService _subscriptionLimitService;
    private readonly ILogger<EmployeeService> _logger;
    /// <summary>
    /// Used only by CreateAsync, so that the subscription reservation, the uniqueness checks and
    /// the insert all run in one transaction.
    /// </summary>
    private readonly ITenantTransactionCoordinator _tenantTransactionCoordinator;
    /// <summary>
    /// Shared commit point for every write. Each path calls SaveChangesAsync itself, and
    /// FinalizeAsync calls it right after adding the user, so the account exists before the
    /// invitation step.
    /// </summary>
    private readonly IUnitOfWork _unitOfWork;

    /// <summary>
    /// Stores each dependency as given; no argument is checked for null here.
    /// </summary>
    public EmployeeService(
        IEmployeeRepository employeeRepository,
        IDepartmentRepository departmentRepository,
        IPositionRepository positionRepository,
        IUserRepository userRepository,
        IPasswordHasher passwordHasher,
        IRoleRepository roleRepository,
        IEmailService emailService,
        ICompanyProfileRepository companyProfileRepository,
        ICompensationChangeRepository compensationChangeRepository,
        ShiftAssignmentService shiftAssignmentService,
        IConfiguration configuration,
        INotificationService notificationService,
        IPasswordPolicyService passwordPolicyService,
        IRepository<NotificationSettings> notificationSettingsRepository,
        ISubscriptionLimitService subscriptionLimitService,
        ILogger<EmployeeService> logger,
        IUnitOfWork unitOfWork,
        ITenantTransactionCoordinator tenantTransactionCoordinator)
    {
        _employeeRepository = employeeRepository;
        _departmentRepository = departmentRepository;
        _positionRepository = positionRepository;
        _userRepository = userRepository;
        _passwordHasher = passwordHasher;
        _roleRepository = roleRepository;
        _emailService = emailService;
        _companyProfileRepository = companyProfileRepository;
        _compensationChangeRepository = compensationChangeRepository;
        _shiftAssignmentService = shiftAssignmentService;
        _configuration = configuration;
        _notificationService = notificationService;
        _passwordPolicyService = passwordPolicyService;
        _notificationSettingsRepository = notificationSettingsRepository;
        _subscriptionLimitService = subscriptionLimitService;
        _logger = logger;
        _tenantTransactionCoordinator = tenantTransactionCoordinator;
        _unitOfWork = unitOfWork;
    }

    /// <summary>
    /// Loads one employee with its related entities, so department, position, manager and shift
    /// names can fill the DTO. An empty Guid is rejected before any query, and a missing row
    /// becomes a failure result. Repository exceptions are logged and rethrown rather than wrapped.
    /// </summary>
    public async Task<Result<EmployeeDto>> GetByIdAsync(Guid id)
    {
        _logger.LogInformation("Getting employee by ID: {EmployeeId}", id);

        if (id == Guid.Empty)
        {
            return Result<EmployeeDto>.Failure("Employee ID cannot be empty");
        }

        try
        {
            var employee = await _employeeRepository.GetWithDetailsAsync(id);

            if (employee == null)
            {
                return Result<EmployeeDto>.Failure($"Employee with ID '{id}' not found");
            }

            var dto = MapToDto(employee);
            await _unitOfWork.SaveChangesAsync();
            return Result<EmployeeDto>.Success(dto);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting employee: {EmployeeId}", id);
            throw;
        }
    }

    /// <summary>
    /// Same flow as GetByIdAsync, but keyed on employee code. Null, empty and whitespace codes fail
    /// without a query. Navigation names in the DTO are present only if the repository's
    /// GetByCodeAsync loads them, because MapToDto leaves them null otherwise.
    /// </summary>
    public async Task<Result<EmployeeDto>> GetByCodeAsync(string code)
    {
        _logger.LogInformation("Getting employee by code: {Code}", code);

        if (string.IsNullOrWhiteSpace(code))
        {
            return Result<EmployeeDto>.Failure("Employee code cannot be empty");
        }

        try
        {
            var employee = await _employeeRepository.GetByCodeAsync(code);

            if (employee == null)
            {
                return Result<EmployeeDto>.Failure($"Employee with code '{code}' not found");
            }

            var dto = MapToDto(employee);
            await _unitOfWork.SaveChangesAsync();
            return Result<EmployeeDto>.Success(dto);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting employee by code: {Code}", code);
            throw;
        }
    }

    /// <summary>
    /// Looks up an employee by work email. The string is passed to the repository exactly as
    /// received, so any trimming or case handling is up to the repository.
    /// </summary>
    public async Task<Result<EmployeeDto>> GetByEmailAsync(string email)
    {
        _logger.LogInformation("Getting employee by email: {Email}", email);

        if (string.IsNullOrWhiteSpace(email))
        {
            return Result<EmployeeDto>.Failure("Email cannot be empty");
        }

        try
        {
            var employee = await _employeeRepository.GetByEmailAsync(email);

            if (employee == null)
            {
                return Result<EmployeeDto>.Failure($"Employee with email '{email}' not found");
            }

            var dto = MapToDto(employee);
            await _unitOfWork.SaveChangesAsync();
            return Result<EmployeeDto>.Success(dto);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting employee by email: {Email}", email);
            throw;
        }
    }

    /// <summary>
    /// Paging is done in the repository. This method only converts the page's items to list DTOs
    /// and copies TotalCount, Page and PageSize unchanged, so a page of 10 out of 57 rows still
    /// reports 57.
    /// </summary>
    public async Task<Result<PagedResult<EmployeeListDto>>> GetPagedAsync(EmployeeFilterDto filter)
    {
        _logger.LogInformation("Getting paged employees with filter");

        try
        {
            var pagedResult = await _employeeRepository.GetPagedAsync(filter);

            var dtos = pagedResult.Items.Select(MapToListDto).ToList();
            var result = new PagedResult<EmployeeListDto>(dtos, pagedResult.TotalCount, pagedResult.Page, pagedResult.PageSize);
            await _unitOfWork.SaveChangesAsync();
            return Result<PagedResult<EmployeeListDto>>.Success(result);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting paged employees");
            throw;
        }
    }

    /// <summary>
    /// Loads every employee and sorts after mapping, so the FullName ordering happens in memory
    /// over the whole set rather than in the query.
    /// </summary>
    public async Task<Result<List<EmployeeListDto>>> GetAllAsync()
    {
        _logger.LogInformation("Getting all employees");

        try
        {
            var employees = await _employeeRepository.GetAllAsync();
            var dtos = employees
                .Select(MapToListDto)
                .OrderBy(e => e.FullName)
                .ToList();

            await _unitOfWork.SaveChangesAsync();
            return Result<List<EmployeeListDto>>.Success(dtos);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting all employees");
            throw;
        }
    }

    /// <summary>
    /// Results keep the order the repository returns. No sort is applied here, unlike GetAllAsync
    /// and the two select-list methods.
    /// </summary>
    public async Task<Result<List<EmployeeListDto>>> GetByDepartmentAsync(Guid departmentId)
    {
        _logger.LogInformation("Getting employees for department: {DepartmentId}", departmentId);

        try
        {
            var employees = await _employeeRepository.GetByDepartmentAsync(departmentId);
            var dtos = employees.Select(MapToListDto).ToList();

            await _unitOfWork.SaveChangesAsync();
            return Result<List<EmployeeListDto>>.Success(dtos);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting employees for department: {DepartmentId}", departmentId);
            throw;
        }
    }

    /// <summary>
    /// Same projection as GetByDepartmentAsync, with the position filter applied by the repository
    /// and no sorting here.
    /// </summary>
    public async Task<Result<List<EmployeeListDto>>> GetByPositionAsync(Guid positionId)
    {
        _logger.LogInformation("Getting employees for position: {PositionId}", positionId);

        try
        {
            var employees = await _employeeRepository.GetByPositionAsync(positionId);
            var dtos = employees.Select(MapToListDto).ToList();

            await _unitOfWork.SaveChangesAsync();
            return Result<List<EmployeeListDto>>.Success(dtos);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting employees for position: {PositionId}", positionId);
            throw;
        }
    }

    /// <summary>
    /// Returns the employees whose manager is the given id. DeleteAsync and the department-change
    /// rules call the same repository query and block their operation while this list is non-empty.
    /// </summary>
    public async Task<Result<List<EmployeeListDto>>> GetDirectReportsAsync(Guid managerId)
    {
        _logger.LogInformation("Getting direct reports for manager: {ManagerId}", managerId);

        try
        {
            var employees = await _employeeRepository.GetDirectReportsAsync(managerId);
            var dtos = employees.Select(MapToListDto).ToList();

            await _unitOfWork.SaveChangesAsync();
            return Result<List<EmployeeListDto>>.Success(dtos);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting direct reports: {ManagerId}", managerId);
            throw;
        }
    }

    /// <summary>
    /// searchTerm is passed through without validation, so blank or null input is handled by the
    /// repository. The returned list keeps the repository's order.
    /// </summary>
    public async Task<Result<List<EmployeeListDto>>> SearchAsync(string searchTerm)
    {
        _logger.LogInformation("Searching employees: {SearchTerm}", searchTerm);

        try
        {
            // Use repository-level search with limit
            var employees = await _employeeRepository.SearchAsync(searchTerm, 20);
            var dtos = employees.Select(MapToListDto).ToList();
            await _unitOfWork.SaveChangesAsync();
            return Result<List<EmployeeListDto>>.Success(dtos);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error searching employees: {SearchTerm}", searchTerm);
            throw;
        }
    }

    /// <summary>
    /// Builds a lightweight option list for pickers: id, full name, code, department name, picture
    /// and job level, sorted by name. The department name is null when the employee has no
    /// department or the repository did not load it.
    /// </summary>
    public async Task<Result<List<EmployeeSelectDto>>> GetForSelectAsync()
    {
        _logger.LogInformation("Getting employees for select");

        try
        {
            var employees = await _employeeRepository.GetForSelectAsync();
            var dtos = employees
                .Select(e => new EmployeeSelectDto(
                    e.Id,
                    e.FullName,
                    e.EmployeeCode,
                    e.Department?.Name,
                    e.ProfilePictureUrl,
                    e.JobLevel))
                .OrderBy(e => e.FullName)
                .ToList();

            await _unitOfWork.SaveChangesAsync();
            return Result<List<EmployeeSelectDto>>.Success(dtos);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting employees for select");
            throw;
        }
    }

    /// <summary>
    /// Reuses the department query and the same EmployeeSelectDto projection as GetForSelectAsync,
    /// also sorted by FullName, so callers get the same shape limited to one department.
    /// </summary>
    public async Task<Result<List<EmployeeSelectDto>>> GetForSelectByDepartmentAsync(Guid departmentId)
    {
        _logger.LogInformation("Getting employees for select by department: {DepartmentId}", departmentId);

        try
        {
            var employees = await _employeeRepository.GetByDepartmentAsync(departmentId);
            var dtos = employees
                .Select(e => new EmployeeSelectDto(
                    e.Id,
                    e.FullName,
                    e.EmployeeCode,
                    e.Department?.Name,
                    e.ProfilePictureUrl,
                    e.JobLevel))
                .OrderBy(e => e.FullName)
                .ToList();

            await _unitOfWork.SaveChangesAsync();
            return Result<List<EmployeeSelectDto>>.Success(dtos);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting employees for select by department: {DepartmentId}", departmentId);
            throw;
        }
    }

    /// <summary>
    /// Creation runs in three stages. First come cheap in-memory checks and a preliminary
    /// subscription check outside any transaction. Then a transaction reserves a slot, checks email
    /// and code uniqueness, validates department, position and manager, and inserts the row.
    /// Afterwards the employee is reloaded with details, a notification is raised and the DTO is
    /// returned. Unlike most methods here, exceptions become failure results, and database errors
    /// for a duplicate email get the same message as the explicit check.
    /// </summary>
    public async Task<Result<EmployeeDto>> CreateAsync(CreateEmployeeDto dto)
    {
        _logger.LogInformation("Creating employee: {FirstName} {LastName}", dto.FirstName, dto.LastName);

        // Validate input
        if (string.IsNullOrWhiteSpace(dto.FirstName))
        {
            return Result<EmployeeDto>.Failure("First name is required");
        }

        if (string.IsNullOrWhiteSpace(dto.LastName))
        {
            return Result<EmployeeDto>.Failure("Last name is required");
        }

        if (string.IsNullOrWhiteSpace(dto.Email))
        {
            return Result<EmployeeDto>.Failure("Email is required");
        }

        // terminationDate is passed as null because a new employee has none. Every other rule,
        // including phone numbers and working hours, is the one UpdateAsync uses. The helper stops
        // at the first failing rule, so only one message comes back at a time.
        var businessRuleError = ValidateEmployeeBusinessRules(
            dto.Email, dto.DateOfBirth, dto.HireDate,
            dto.ProbationEndDate, dto.ContractStartDate, dto.ContractEndDate,
            terminationDate: null, dto.AnnualLeaveDays, dto.Salary, dto.WorkingHours,
            dto.PhoneNumber, dto.MobileNumber);
        if (businessRuleError != null)
        {
            return businessRuleError;
        }

        // Check user subscription limits first (simpler, fails fast)
        var userLimitValidation = await _subscriptionLimitService.ValidateEmployeeCreationAsync();
        // The error code is forwarded with the message, so callers can tell a subscription limit
        // apart from an ordinary validation failure.
        if (!userLimitValidation.IsAllowed)
        {
            return Result<EmployeeDto>.Failure(userLimitValidation.ErrorMessage!, userLimitValidation.ErrorCode);
        }

        try
        {
            // Wrap limit check + creation in a transaction to prevent race conditions
            var creationResult = await _tenantTransactionCoordinator.ExecuteInTransactionAsync(async () =>
            {
                // Re-check limit inside transaction to prevent race condition,
                // then reserve a slot so a concurrent request cannot pass the same limit.
                var limitValidation = await _subscriptionLimitService.ReserveEmployeeCreationAsync();
                // A refusal here becomes the transaction's result, and no employee row is added.
                if (!limitValidation.IsAllowed)
                {
                    return Result<Employee>.Failure(limitValidation.ErrorMessage!, limitValidation.ErrorCode);
                }

                // Check email uniqueness
                if (await _employeeRepository.EmailExistsAsync(dto.Email))
                {
                    return Result<Employee>.Failure($"Email '{dto.Email}' already exists");
                }

                // A code supplied by the caller is kept as it is and only checked for uniqueness.
                // A blank code is replaced by the repository's next generated code, inside the
                // same transaction as the insert.
                var employeeCode = dto.EmployeeCode;

                // Auto-generate employee code if not provided
                if (string.IsNullOrWhiteSpace(employeeCode))
                {
                    employeeCode = await _employeeRepository.GetNextEmployeeCodeAsync();
                }
                else if (await _employeeRepository.CodeExistsAsync(employeeCode))
                {
                    return Result<Employee>.Failure($"Employee code '{employeeCode}' already exists");
                }

                // Validate department
                Department? department = null;
                // A department is optional. When one is given, it must exist and the new
                // employee's level must not exceed its head's. Null is passed as the employee id,
                // so the new person is never treated as that department's head.
                if (dto.DepartmentId.HasValue)
                {
                    department = await _departmentRepository.GetByIdAsync(dto.DepartmentId.Value);
                    if (department == null)
                    {
                        return Result<Employee>.Failure("Department not found");
                    }

                    var departmentHeadError = await ValidateEmployeeAgainstDepartmentHeadAsync(
                        department,
                        null,
                        dto.JobLevel);

                    if (departmentHeadError != null)
                    {
                        return Result<Employee>.Failure(departmentHeadError);
                    }
                }

                // Validate position
                if (dto.PositionId.HasValue)
                {
                    // Only existence is checked; nothing else from the position is used.
                    var position = await _positionRepository.GetByIdAsync(dto.PositionId.Value);
                    if (position == null)
                    {
                        return Result<Employee>.Failure("Position not found");
                    }
                }

                // Validate manager
                if (dto.ManagerId.HasValue)
                {
                    var manager = await _employeeRepository.GetByIdAsync(dto.ManagerId.Value);
                    if (manager == null)
                    {
                        return Result<Employee>.Failure("Manager not found");
                    }

                    // The manager must be at the same or a higher job level. JobLevelHelper
                    // decides how the level strings are ordered.
                    if (!JobLevelHelper.IsManagerLevelAtOrAbove(manager.JobLevel, dto.JobLevel))
                    {
                        return Result<Employee>.Failure(
                            "The selected manager must be at a job level equal to or higher than the new employee's level.");
                    }
                }

                // Fields not set here keep their defaults, including termination data, work shift,
                // the second emergency contact and the custom fields. UpdateAsync is the path that
                // sets them later.
                var employee = new Employee
                {
                    FirstName = dto.FirstName,
                    MiddleName = dto.MiddleName,
                    LastName = dto.LastName,
                    Email = dto.Email,
                    EmployeeCode = employeeCode,
                    DateOfBirth = dto.DateOfBirth,
                    Gender = dto.Gender,
                    NationalId = dto.NationalId,
                    PassportNumber = dto.PassportNumber,
                    MaritalStatus = dto.MaritalStatus,
                    Nationality = dto.Nationality,
                    TaxId = dto.TaxId,
                    IdentityType = dto.IdentityType,
                    PhoneNumber = dto.PhoneNumber,
                    MobileNumber = dto.MobileNumber,
                    PersonalEmail = dto.PersonalEmail,
                    Address = dto.Address,
                    City = dto.City,
                    State = dto.State,
                    Country = dto.Country,
                    PostalCode = dto.PostalCode,
                    HireDate = dto.HireDate,
                    ProbationEndDate = dto.ProbationEndDate,
                    EmploymentStatus = dto.EmploymentStatus,
                    EmploymentType = dto.EmploymentType,
                    WorkLocation = dto.WorkLocation,
                    ContractStartDate = dto.ContractStartDate,
                    ContractEndDate = dto.ContractEndDate,
                    AnnualLeaveDays = dto.AnnualLeaveDays,
                    JoinAnnouncement = dto.JoinAnnouncement,
                    Headquarters = dto.Headquarters,
                    WorkingHours = dto.WorkingHours,
                    DepartmentId = dto.DepartmentId,
                    PositionId = dto.PositionId,
                    JobLevel = dto.JobLevel,
                    ManagerId = dto.ManagerId,
                    Salary = dto.Salary,
                    SalaryCurrency = dto.SalaryCurrency,
                    PayFrequency = dto.PayFrequency,
                    BankName = dto.BankName,
                    BankAccountNumber = dto.BankAccountNumber,
                    BankRoutingNumber = dto.BankRoutingNumber,
                    EmergencyContactName = dto.EmergencyContactName,
                    EmergencyContactRelation = dto.EmergencyContactRelation,
                    EmergencyContactPhone = dto.EmergencyContactPhone,
                    ProfilePictureUrl = dto.ProfilePictureUrl,
                    Notes = dto.Notes
                };

                // Saving inside the lambda keeps the insert in the same transaction as the
                // reservation and the uniqueness checks. The entity returned is the one AddAsync
                // handed back.
                var savedEmployee = await _employeeRepository.AddAsync(employee);
                await _unitOfWork.SaveChangesAsync();
                return Result<Employee>.Success(savedEmployee);
            });

            // Failures from inside the transaction are re-wrapped as EmployeeDto results.
            // ErrorCode is passed only when one was set, so plain validation failures stay without
            // a code.
            if (!creationResult.IsSuccess)
            {
                return creationResult.ErrorCode == null
                    ? Result<EmployeeDto>.Failure(creationResult.Error!)
                    : Result<EmployeeDto>.Failure(creationResult.Error!, creationResult.ErrorCode);
            }

            var created = creationResult.Data!;

            // Reload with details
            var reloaded = await _employeeRepository.GetWithDetailsAsync(created.Id);
            // The entity saved in the transaction may lack its navigations. When the detailed
            // reload finds the row, it replaces the entity, so department, position and manager
            // names reach the DTO; otherwise the saved entity is mapped as it is.
            if (reloaded != null) created = reloaded;
            _logger.LogInformation("Employee created successfully: {EmployeeId}", created.Id);

            // NotifyAsync catches its own errors, so a failed notification never turns a
            // successful create into a failure.
            await NotifyAsync(
                "New Employee Added",
                $"{created.FullName} has been added as a new employee.",
                NotificationType.Employee,
                relatedEntityId: created.Id,
                relatedEntityType: "Employee");

            return Result<EmployeeDto>.Success(MapToDto(created));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error creating employee: {Email}", dto.Email);
            
            // GetBaseException reaches the innermost exception, typically the database provider's
            // message. Both the duplicate-email test and the returned error text are built from
            // that message.
            var baseEx = ex.GetBaseException();
            var innerMessage = baseEx.Message;
            
            if (IsDuplicateEmailConstraintViolation(innerMessage))
            {
                return Result<EmployeeDto>.Failure($"Email '{dto.Email}' already exists");
            }
            return Result<EmployeeDto>.Failure($"Failed to create employee: {innerMessage}");
        }
    }

    /// <summary>
    /// Recognises a unique-email violation in two ways, both case-insensitive: the message names
    /// the IX_Employees_Email index, or it contains "duplicate key" together with the word Email. A
    /// duplicate-key message about the employee code alone does not match.
    /// </summary>
    private static bool IsDuplicateEmailConstraintViolation(string message)
        => message.Contains("IX_Employees_Email", StringComparison.OrdinalIgnoreCase)
        || (message.Contains("duplicate key", StringComparison.OrdinalIgnoreCase)
            && message.Contains("Email", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Replaces all editable fields of an employee. Before anything changes, it checks input,
    /// existence, email and code uniqueness (excluding this employee), self-management, the
    /// department-head and manager level rules, and the department-move restrictions. The entity is
    /// then overwritten field by field, with a shift change and a salary history row recorded when
    /// those values differ. A save, a detailed reload and a notification follow. Request fields
    /// left null overwrite stored values with null.
    /// </summary>
    public async Task<Result<EmployeeDto>> UpdateAsync(UpdateEmployeeDto dto)
    {
        _logger.LogInformation("Updating employee: {EmployeeId}", dto.Id);

        if (dto.Id == Guid.Empty)
        {
            return Result<EmployeeDto>.Failure("Employee ID cannot be empty");
        }

        if (string.IsNullOrWhiteSpace(dto.FirstName))
        {
            return Result<EmployeeDto>.Failure("First name is required");
        }

        if (string.IsNullOrWhiteSpace(dto.LastName))
        {
            return Result<EmployeeDto>.Failure("Last name is required");
        }

        if (string.IsNullOrWhiteSpace(dto.Email))
        {
            return Result<EmployeeDto>.Failure("Email is required");
        }

        // Unlike creation, the request's termination date is validated here, so it cannot fall
        // before the hire date given in the same request.
        var businessRuleError = ValidateEmployeeBusinessRules(
            dto.Email, dto.DateOfBirth, dto.HireDate,
            dto.ProbationEndDate, dto.ContractStartDate, dto.ContractEndDate,
            dto.TerminationDate, dto.AnnualLeaveDays, dto.Salary, dto.WorkingHours,
            dto.PhoneNumber, dto.MobileNumber);
        if (businessRuleError != null)
        {
            return businessRuleError;
        }

        try
        {
            var employee = await _employeeRepository.GetByIdAsync(dto.Id);
            if (employee == null)
            {
                return Result<EmployeeDto>.Failure($"Employee with ID '{dto.Id}' not found");
            }

            // Check if new email already exists (for a different employee)
            if (await _employeeRepository.EmailExistsAsync(dto.Email, dto.Id))
            {
                return Result<EmployeeDto>.Failure($"Email '{dto.Email}' already exists");
            }

            // Check if new code already exists
            if (!string.IsNullOrWhiteSpace(dto.EmployeeCode) &&
                await _employeeRepository.CodeExistsAsync(dto.EmployeeCode, dto.Id))
            {
                return Result<EmployeeDto>.Failure($"Employee code '{dto.EmployeeCode}' already exists");
            }

            // Prevent self-referencing manager
            if (dto.ManagerId == dto.Id)
            {
                return Result<EmployeeDto>.Failure("An employee cannot be their own manager");
            }

            // Validate department
            if (dto.DepartmentId.HasValue && dto.DepartmentId != Guid.Empty)
            {
                // An empty Guid counts as no department, which matches the later assignment that
                // stores Guid.Empty as null. This employee's id is passed to the head check, so a
                // head editing their own record is not compared against themself.
                var department = await _departmentRepository.GetByIdAsync(dto.DepartmentId.Value);
                if (department == null)
                {
                    return Result<EmployeeDto>.Failure("Department not found");
                }

                var departmentHeadError = await ValidateEmployeeAgainstDepartmentHeadAsync(
                    department,
                    dto.Id,
                    dto.JobLevel);

                if (departmentHeadError != null)
                {
                    return Result<EmployeeDto>.Failure(departmentHeadError);
                }
            }

            // Validate manager
            if (dto.ManagerId.HasValue)
            {
                // The level comparison uses the requested JobLevel, so raising an employee above
                // their current manager in the same edit is refused.
                var manager = await _employeeRepository.GetByIdAsync(dto.ManagerId.Value);
                if (manager == null)
                {
                    return Result<EmployeeDto>.Failure("Manager not found");
                }

                if (!JobLevelHelper.IsManagerLevelAtOrAbove(manager.JobLevel, dto.JobLevel))
                {
                    return Result<EmployeeDto>.Failure(
                        "The selected manager must be at a job level equal to or higher than the employee's level.");
                }
            }

            // Workflow Rule: cannot change department if this employee manages other employees
            if (dto.DepartmentId != employee.DepartmentId)
            {
                // These checks compare the request with the stored DepartmentId before that field
                // is overwritten further down, so they must stay ahead of the field assignments.
                var directReports = await _employeeRepository.GetDirectReportsAsync(dto.Id);
                if (directReports.Count > 0)
                {
                    return Result<EmployeeDto>.Failure("Cannot change department. This employee is the direct manager of other employee(s). Please reassign their manager first.");
                }

                // Workflow Rule: cannot change department if this employee is the head of a department
                var existingDepartment = await _departmentRepository.GetByManagerIdAsync(dto.Id);
                // Departments this employee heads are filtered down to those other than the
                // requested one. Heading X and being placed in X passes; heading X and moving to Y
                // fails and names X. A null target keeps every headed department, so removing a
                // head from all departments is refused.
                var departmentsTheyHead = existingDepartment
                    .Where(d => !dto.DepartmentId.HasValue || d.Id != dto.DepartmentId.Value)
                    .ToList();

                if (departmentsTheyHead.Count > 0)
                {
                    var deptNames = string.Join(", ", departmentsTheyHead.Select(d => d.Name));
                    return Result<EmployeeDto>.Failure($"Cannot change department. This employee is the head of: {deptNames}. Please assign a different department head first.");
                }
            }

            // Update
            employee.FirstName = dto.FirstName;
            employee.MiddleName = dto.MiddleName;
            employee.LastName = dto.LastName;
            employee.Email = dto.Email;
            // The code is copied even when blank; the uniqueness check above ran only for
            // non-blank codes.
            employee.EmployeeCode = dto.EmployeeCode;
            employee.DateOfBirth = dto.DateOfBirth;
            employee.Gender = dto.Gender;
            employee.NationalId = dto.NationalId;
            employee.PassportNumber = dto.PassportNumber;
            employee.MaritalStatus = dto.MaritalStatus;
            employee.Nationality = dto.Nationality;
            employee.TaxId = dto.TaxId;
            employee.IdentityType = dto.IdentityType;
            employee.PhoneNumber = dto.PhoneNumber;
            employee.MobileNumber = dto.MobileNumber;
            employee.PersonalEmail = dto.PersonalEmail;
            employee.Address = dto.Address;
            employee.City = dto.City;
            employee.State = dto.State;
            employee.Country = dto.Country;
            employee.PostalCode = dto.PostalCode;
            employee.HireDate = dto.HireDate;
            employee.ProbationEndDate = dto.ProbationEndDate;
            employee.TerminationDate = dto.TerminationDate;
            employee.TerminationReason = dto.TerminationReason;
            employee.EmploymentStatus = dto.EmploymentStatus;
            employee.EmploymentType = dto.EmploymentType;
            employee.WorkLocation = dto.WorkLocation;
            employee.ContractStartDate = dto.ContractStartDate;
            employee.ContractEndDate = dto.ContractEndDate;
            employee.AnnualLeaveDays = dto.AnnualLeaveDays;
            employee.JoinAnnouncement = dto.JoinAnnouncement;
            employee.Headquarters = dto.Headquarters;
            employee.WorkingHours = dto.WorkingHours;
            // Guid.Empty is stored as null, the same meaning the department validation above gave
            // it.
            employee.DepartmentId = dto.DepartmentId == Guid.Empty ? null : dto.DepartmentId;
            employee.PositionId = dto.PositionId;
            employee.JobLevel = dto.JobLevel;
            // Written directly, because the manager check above already confirmed the manager
            // exists and is at or above the new level.
            employee.ManagerId = dto.ManagerId;

            // Update Shift Assignment Tracking
            if (employee.WorkShiftId != dto.WorkShiftId)
            {
                // The shift service supplies the effective date and then applies the change to
                // this tracked employee. WorkShiftId has not been touched in this method yet, so
                // the comparison and the service both start from the stored value.
                var effectiveDate = await _shiftAssignmentService.GetChangeDateAsync();
                await _shiftAssignmentService.ApplyWorkShiftChangeAsync(employee, dto.WorkShiftId, effectiveDate);
            }
            // Record compensation change if salary changed
            var oldSalary = employee.Salary;
            // oldSalary must be read before employee.Salary is overwritten below. If that
            // assignment moved earlier, both values would be equal and no history row would be
            // written.
            var newSalary = dto.Salary;
            // This is a nullable comparison, so going from null to 50000, or from 50000 to null,
            // also counts as a change. For 50000 to 55000 the Notes read "Previous: 50000.00, New:
            // 55000.00", and a null side prints N/A.
            if (oldSalary != newSalary)
            {
                // Currency falls back from the request to the stored currency and then to USD. The
                // effective date is today's UTC date, not any date taken from the request.
                var compensationChange = new CompensationChange
                {
                    EmployeeId = employee.Id,
                    OldSalary = oldSalary,
                    NewSalary = newSalary,
                    SalaryCurrency = dto.SalaryCurrency ?? employee.SalaryCurrency ?? "USD",
                    EffectiveDate = DateOnly.FromDateTime(DateTime.UtcNow),
                    Reason = "Salary updated via employee edit",
                    Notes = $"Previous: {oldSalary?.ToString("F2") ?? "N/A"}, New: {newSalary?.ToString("F2") ?? "N/A"}"
                };

                await _compensationChangeRepository.AddAsync(compensationChange);
            }

            employee.Salary = dto.Salary;
            employee.SalaryCurrency = dto.SalaryCurrency;
            employee.PayFrequency = dto.PayFrequency;
            employee.BankName = dto.BankName;
            employee.BankAccountNumber = dto.BankAccountNumber;
            employee.BankRoutingNumber = dto.BankRoutingNumber;
            employee.EmergencyContactName = dto.EmergencyContactName;
            employee.EmergencyContactRelation = dto.EmergencyContactRelation;
            employee.EmergencyContactPhone = dto.EmergencyContactPhone;
            employee.EmergencyContactName2 = dto.EmergencyContactName2;
            employee.EmergencyContactPhone2 = dto.EmergencyContactPhone2;
            employee.ProfilePictureUrl = dto.ProfilePictureUrl;
            employee.Notes = dto.Notes;
            employee.CustomField1 = dto.CustomField1;
            employee.CustomField2 = dto.CustomField2;
            employee.CustomField3 = dto.CustomField3;

            await _employeeRepository.UpdateAsync(employee);
            await _unitOfWork.SaveChangesAsync();

            // Reload with details
            var updated = await _employeeRepository.GetWithDetailsAsync(dto.Id);
            // The reload brings in navigation data for the names in the DTO. If it returns null,
            // the in-memory entity is mapped instead.
            if (updated != null) employee = updated;
            _logger.LogInformation("Employee updated successfully: {EmployeeId}", dto.Id);

            await NotifyAsync(
                "Employee Updated",
                $"{employee.FullName}'s profile has been updated.",
                NotificationType.Employee,
                relatedEntityId: employee.Id,
                relatedEntityType: "Employee");

            return Result<EmployeeDto>.Success(MapToDto(employee));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating employee: {EmployeeId}", dto.Id);
            throw;
        }
    }

    /// <summary>
    /// Moves an employee into a department, or out of every department when departmentId is null.
    /// Unlike UpdateAsync, only the department-head rule is checked; direct reports and job levels
    /// are not examined.
    /// </summary>
    public async Task<Result<bool>> AssignToDepartmentAsync(Guid employeeId, Guid? departmentId)
    {
        _logger.LogInformation("Assigning employee {EmployeeId} to department {DepartmentId}",
            employeeId, departmentId);

        if (employeeId == Guid.Empty)
        {
            return Result<bool>.Failure("Employee ID cannot be empty");
        }

        try
        {
            var employee = await _employeeRepository.GetByIdAsync(employeeId);
            if (employee == null)
            {
                return Result<bool>.Failure($"Employee with ID '{employeeId}' not found");
            }

            // Nothing to change if the employee is already in the requested department
            if (employee.DepartmentId == departmentId)
            {
                // When the employee is already in the requested department, this returns success
                // without validation or head checks. Null equal to null also counts as a match.
                await _unitOfWork.SaveChangesAsync();
                return Result<bool>.Success(true);
            }

            // Validate department
            if (departmentId.HasValue)
            {
                var department = await _departmentRepository.GetByIdAsync(departmentId.Value);
                if (department == null)
                {
                    return Result<bool>.Failure("Department not found");
                }
            }

            // Workflow Rule: cannot change department if this employee is the head of a department
            var existingDepartment = await _departmentRepository.GetByManagerIdAsync(employeeId);
            // Headed departments equal to the target are ignored, so a head may be assigned to the
            // department they lead. A null target keeps them all, which blocks the move.
            var departmentsTheyHead = existingDepartment
                .Where(d => !departmentId.HasValue || d.Id != departmentId.Value)
                .ToList();

            if (departmentsTheyHead.Count > 0)
            {
                var deptNames = string.Join(", ", departmentsTheyHead.Select(d => d.Name));
                return Result<bool>.Failure($"Cannot change department. This employee is the head of: {deptNames}. Please assign a different department head first.");
            }

            employee.DepartmentId = departmentId;
            await _employeeRepository.UpdateAsync(employee);
            _logger.LogInformation("Employee {EmployeeId} assigned to department {DepartmentId}",
                employeeId, departmentId);
            await _unitOfWork.SaveChangesAsync();
            return Result<bool>.Success(true);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error assigning employee {EmployeeId} to department", employeeId);
            throw;
        }
    }

    /// <summary>
    /// Self-service edit with two modes. A fixed set of contact and emergency fields is always
    /// overwritten, and a few personal fields change only when supplied. With allowExtendedUpdate,
    /// the employee code, department, position and manager can also change, after the same kinds of
    /// checks UpdateAsync runs. Job-level rules here use the employee's stored JobLevel, because
    /// this method reads no level from the request.
    /// </summary>
    public async Task<Result<EmployeeDto>> UpdateMyProfileAsync(
        Guid employeeId,
        UpdateMyProfileDto dto,
        bool allowExtendedUpdate = false)
    {
        _logger.LogInformation(
            "Updating self-service profile: {EmployeeId}, extended={AllowExtended}",
            employeeId,
            allowExtendedUpdate);

        if (employeeId == Guid.Empty)
        {
            return Result<EmployeeDto>.Failure("Employee ID cannot be empty");
        }

        // Reuse business rule validation for phone numbers
        var businessRuleError = ValidateEmployeeBusinessRules(
            null, null, null,
            null, null, null,
            terminationDate: null, annualLeaveDays: null, salary: null,
            workingHours: null, phoneNumber: dto.PhoneNumber, mobileNumber: dto.MobileNumber);
        if (businessRuleError != null)
        {
            return businessRuleError;
        }

        try
        {
            var employee = await _employeeRepository.GetByIdAsync(employeeId);
            if (employee == null)
            {
                return Result<EmployeeDto>.Failure($"Employee with ID '{employeeId}' not found");
            }

            // Whitelisted self-service fields
            employee.PhoneNumber = dto.PhoneNumber;
            employee.MobileNumber = dto.MobileNumber;
            employee.PersonalEmail = dto.PersonalEmail;
            employee.Address = dto.Address;
            employee.City = dto.City;
            employee.State = dto.State;
            employee.Country = dto.Country;
            employee.PostalCode = dto.PostalCode;
            employee.EmergencyContactName = dto.EmergencyContactName;
            employee.EmergencyContactRelation = dto.EmergencyContactRelation;
            employee.EmergencyContactPhone = dto.EmergencyContactPhone;

            // The fields below change only when supplied: a null date of birth or gender leaves
            // the stored value, blank names or picture URLs are ignored, and supplied text is
            // trimmed.
            if (dto.DateOfBirth.HasValue)      employee.DateOfBirth = dto.DateOfBirth;
            if (dto.Gender.HasValue)           employee.Gender = dto.Gender;
            // Nationality has three cases: null leaves it unchanged, whitespace clears it to null,
            // and any other value is stored trimmed.
            if (dto.Nationality != null)       employee.Nationality = string.IsNullOrWhiteSpace(dto.Nationality) ? null : dto.Nationality.Trim();
            if (!string.IsNullOrWhiteSpace(dto.ProfilePictureUrl)) employee.ProfilePictureUrl = dto.ProfilePictureUrl.Trim();
            if (!string.IsNullOrWhiteSpace(dto.FirstName)) employee.FirstName = dto.FirstName.Trim();
            if (!string.IsNullOrWhiteSpace(dto.LastName))  employee.LastName  = dto.LastName.Trim();

            // Extended checks run after the basic fields have been applied to the entity, so the
            // name checks test the merged result. A blank requested first name passes as long as
            // the stored one is set.
            if (allowExtendedUpdate)
            {
                if (string.IsNullOrWhiteSpace(employee.FirstName))
                {
                    return Result<EmployeeDto>.Failure("First name is required");
                }

                if (string.IsNullOrWhiteSpace(employee.LastName))
                {
                    return Result<EmployeeDto>.Failure("Last name is required");
                }

                // Blank codes become null, so in extended mode an omitted code clears the stored
                // one instead of keeping it.
                var employeeCode = string.IsNullOrWhiteSpace(dto.EmployeeCode)
                    ? null
                    : dto.EmployeeCode.Trim();

                if (!string.IsNullOrWhiteSpace(employeeCode) &&
                    await _employeeRepository.CodeExistsAsync(employeeCode, employeeId))
                {
                    return Result<EmployeeDto>.Failure($"Employee code '{employeeCode}' already exists");
                }

                // Guid.Empty is turned into null before use, so it means no manager and is never
                // looked up.
                var managerId = dto.ManagerId.HasValue && dto.ManagerId.Value != Guid.Empty
                    ? dto.ManagerId
                    : null;

                if (managerId.HasValue && managerId.Value == employeeId)
                {
                    return Result<EmployeeDto>.Failure("An employee cannot be their own manager");
                }

                if (dto.DepartmentId.HasValue && dto.DepartmentId.Value != Guid.Empty)
                {
                    var department = await _departmentRepository.GetByIdAsync(dto.DepartmentId.Value);
                    if (department == null)
                    {
                        return Result<EmployeeDto>.Failure("Department not found");
                    }

                    // The stored level is passed because this method reads no job level from the
                    // request.
                    var departmentHeadError = await ValidateEmployeeAgainstDepartmentHeadAsync(
                        department,
                        employeeId,
                        employee.JobLevel);

                    if (departmentHeadError != null)
                    {
                        return Result<EmployeeDto>.Failure(departmentHeadError);
                    }
                }

                if (managerId.HasValue)
                {
                    var manager = await _employeeRepository.GetByIdAsync(managerId.Value);
                    if (manager == null)
                    {
                        return Result<EmployeeDto>.Failure("Manager not found");
                    }

                    if (!JobLevelHelper.IsManagerLevelAtOrAbove(manager.JobLevel, employee.JobLevel))
                    {
                        return Result<EmployeeDto>.Failure(
                            "The selected manager must be at a job level equal to or higher than the employee's level.");
                    }
                }

                // Every department this employee heads blocks the change; the requested department
                // is not excluded from that list.
                if (dto.DepartmentId != employee.DepartmentId)
                {
                    var directReports = await _employeeRepository.GetDirectReportsAsync(employeeId);
                    if (directReports.Count > 0)
                    {
                        return Result<EmployeeDto>.Failure(
                            "Cannot change department. This employee is the direct manager of other employee(s). Please reassign their manager first.");
                    }

                    var departmentsTheyHead = await _departmentRepository.GetByManagerIdAsync(employeeId);
                    if (departmentsTheyHead.Count > 0)
                    {
                        var deptNames = string.Join(", ", departmentsTheyHead.Select(d => d.Name));
                        return Result<EmployeeDto>.Failure(
                            $"Cannot change department. This employee is the head of: {deptNames}. Please assign a different department head first.");
                    }
                }

                if (dto.PositionId.HasValue && dto.PositionId.Value != Guid.Empty)
                {
                    var position = await _positionRepository.GetByIdAsync(dto.PositionId.Value);
                    if (position == null)
                    {
                        return Result<EmployeeDto>.Failure("Position not found");
                    }
                }

                // These assignments happen only after every extended check has passed. Guid.Empty
                // department and position ids are stored as null, just like the manager id.
                employee.EmployeeCode = employeeCode;
                employee.DepartmentId = dto.DepartmentId.HasValue && dto.DepartmentId.Value != Guid.Empty
                    ? dto.DepartmentId
                    : null;
                employee.PositionId = dto.PositionId.HasValue && dto.PositionId.Value != Guid.Empty
                    ? dto.PositionId
                    : null;
                employee.ManagerId = managerId;
            }

            // Saves whatever was applied. In basic mode, only the whitelisted fields and the
            // supplied personal fields can differ from before.
            await _employeeRepository.UpdateAsync(employee);
            await _unitOfWork.SaveChangesAsync();

            var updated = await _employeeRepository.GetWithDetailsAsync(employeeId);
            // Reloaded so the DTO carries department, position and manager names. Self-service
            // edits raise no notification.
            if (updated != null) employee = updated;

            _logger.LogInformation("Self-service profile updated: {EmployeeId}", employeeId);
            return Result<EmployeeDto>.Success(MapToDto(employee));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating self-service profile: {EmployeeId}", employeeId);
            throw;
        }
    }

    /// <summary>
    /// Sets only the picture URL, trimmed. A blank URL is rejected rather than clearing the
    /// picture, so this method cannot remove one.
    /// </summary>
    public async Task<Result<EmployeeDto>> UpdateProfilePictureAsync(Guid employeeId, string profilePictureUrl)
    {
        _logger.LogInformation("Updating profile picture for employee {EmployeeId}", employeeId);

        if (employeeId == Guid.Empty)
        {
            return Result<EmployeeDto>.Failure("Employee ID cannot be empty");
        }

        if (string.IsNullOrWhiteSpace(profilePictureUrl))
        {
            return Result<EmployeeDto>.Failure("Profile picture URL is required");
        }

        try
        {
            var employee = await _employeeRepository.GetByIdAsync(employeeId);
            if (employee == null)
            {
                return Result<EmployeeDto>.Failure($"Employee with ID '{employeeId}' not found");
            }

            employee.ProfilePictureUrl = profilePictureUrl.Trim();
            await _employeeRepository.UpdateAsync(employee);
            await _unitOfWork.SaveChangesAsync();

            var updated = await _employeeRepository.GetWithDetailsAsync(employeeId);
            if (updated != null) employee = updated;
            return Result<EmployeeDto>.Success(MapToDto(employee));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating profile picture for employee {EmployeeId}", employeeId);
            throw;
        }
    }

    /// <summary>
    /// Refuses deletion while anyone reports to this employee. Otherwise it clears every
    /// department-head link pointing at them and then deletes the row. The notification carries no
    /// related entity id because the row is gone; the name comes from the entity loaded before
    /// deletion.
    /// </summary>
    public async Task<Result<bool>> DeleteAsync(Guid id)
    {
        _logger.LogInformation("Deleting employee: {EmployeeId}", id);

        if (id == Guid.Empty)
        {
            return Result<bool>.Failure("Employee ID cannot be empty");
        }

        try
        {
            var employee = await _employeeRepository.GetByIdAsync(id);
            if (employee == null)
            {
                return Result<bool>.Failure($"Employee with ID '{id}' not found");
            }

            // Check if employee has direct reports
            var directReports = await _employeeRepository.GetDirectReportsAsync(id);
            if (directReports.Count > 0)
            {
                return Result<bool>.Failure("Cannot delete employee with direct reports. Please reassign them first.");
            }

            // Clear any department manager links
            await _departmentRepository.ClearManagerLinksAsync(id);
            
            // Delete the employee
            await _employeeRepository.DeleteAsync(id);
            _logger.LogInformation("Employee deleted successfully: {EmployeeId}", id);

            await NotifyAsync(
                "Employee Deleted",
                $"{employee.FullName} has been removed from the system.",
                NotificationType.Employee);

            // NotifyAsync catches its own exceptions, so reaching this save does not depend on the
            // notification succeeding.
            await _unitOfWork.SaveChangesAsync();
            return Result<bool>.Success(true);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting employee: {EmployeeId}", id);
            throw;
        }
    }

    /// <summary>
    /// Sets whatever status is given, with no transition rules and no empty-id check. Termination
    /// date and reason are left untouched, unlike in TerminateAsync.
    /// </summary>
    public async Task<Result<EmployeeDto>> UpdateStatusAsync(Guid id, EmploymentStatus status)
    {
        _logger.LogInformation("Updating employee status: {EmployeeId} to {Status}", id, status);

        try
        {
            var employee = await _employeeRepository.GetByIdAsync(id);
            if (employee == null)
            {
                return Result<EmployeeDto>.Failure($"Employee with ID '{id}' not found");
            }

            employee.EmploymentStatus = status;
            await _employeeRepository.UpdateAsync(employee);
            await _unitOfWork.SaveChangesAsync();

            var updated = await _employeeRepository.GetWithDetailsAsync(id);
            if (updated != null) employee = updated;
            _logger.LogInformation("Employee status updated: {EmployeeId}", id);

            await NotifyAsync(
                "Employee Status Changed",
                $"{employee.FullName}'s status changed to {status}.",
                NotificationType.Employee,
                relatedEntityId: employee.Id,
                relatedEntityType: "Employee");

            return Result<EmployeeDto>.Success(MapToDto(employee));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating employee status: {EmployeeId}", id);
            throw;
        }
    }

    /// <summary>
    /// Marks the employee terminated with the given date and reason, then saves, reloads with
    /// details and notifies. There is no empty-id check; the id goes straight to the repository
    /// lookup.
    /// </summary>
    public async Task<Result<EmployeeDto>> TerminateAsync(Guid id, DateOnly terminationDate, string reason)
    {
        _logger.LogInformation("Terminating employee: {EmployeeId}", id);

        try
        {
            var employee = await _employeeRepository.GetByIdAsync(id);
            if (employee == null)
            {
                return Result<EmployeeDto>.Failure($"Employee with ID '{id}' not found");
            }

            employee.EmploymentStatus = EmploymentStatus.Terminated;
            employee.TerminationDate = terminationDate;
            employee.TerminationReason = reason;

            await _employeeRepository.UpdateAsync(employee);
            await _unitOfWork.SaveChangesAsync();

            var updated = await _employeeRepository.GetWithDetailsAsync(id);
            if (updated != null) employee = updated;
            _logger.LogInformation("Employee terminated: {EmployeeId}", id);

            // A null reason prints as N/A in the notification text, while the stored value stays
            // null.
            await NotifyAsync(
                "Employee Terminated",
                $"{employee.FullName} has been terminated. Reason: {reason ?? "N/A"}",
                NotificationType.Employee,
                relatedEntityId: employee.Id,
                relatedEntityType: "Employee");

            return Result<EmployeeDto>.Success(MapToDto(employee));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error terminating employee: {EmployeeId}", id);
            throw;
        }
    }

    /// <summary>
    /// Builds headcount figures from three grouped counts plus the department list. Total is the
    /// sum over all statuses, and active counts Active plus Probation. With 40 Active, 5 Probation,
    /// 3 OnLeave and 2 Terminated, total is 50, active 45, on leave 3 and terminated 2. A status
    /// missing from the counts defaults to 0.
    /// </summary>
    public async Task<Result<EmployeeStatisticsDto>> GetStatisticsAsync()
    {
        _logger.LogInformation("Getting employee statistics");

        try
        {
            var countByStatus = await _employeeRepository.GetCountByStatusAsync();
            var countByDepartment = await _employeeRepository.GetCountByDepartmentAsync();
            var countByEmploymentType = await _employeeRepository.GetCountByEmploymentTypeAsync();
            var departments = await _departmentRepository.GetAllAsync();

            var deptLookup = departments.ToDictionary(d => d.Id, d => d.Name);

            // Ids with no matching department become "Unknown". Because the resulting keys are
            // names, ToDictionary throws if two entries map to the same name, for example two
            // unmatched ids or two departments with identical names.
            var byDepartmentString = countByDepartment.ToDictionary(
                kvp => deptLookup.GetValueOrDefault(kvp.Key, "Unknown"),
                kvp => kvp.Value);

            // Enum keys become their names in both breakdowns; for example,
            // EmploymentStatus.OnLeave becomes "OnLeave".
            var byStatus = countByStatus.ToDictionary(
                kvp => kvp.Key.ToString(),
                kvp => kvp.Value);

            var byEmploymentType = countByEmploymentType.ToDictionary(
                kvp => kvp.Key.ToString(),
                kvp => kvp.Value);

            var total = countByStatus.Values.Sum();
            var active = (countByStatus.GetValueOrDefault(EmploymentStatus.Active, 0)) +
                        (countByStatus.GetValueOrDefault(EmploymentStatus.Probation, 0));
            var onLeave = countByStatus.GetValueOrDefault(EmploymentStatus.OnLeave, 0);
            var terminated = countByStatus.GetValueOrDefault(EmploymentStatus.Terminated, 0);

            var statistics = new EmployeeStatisticsDto(
                total,
                active,
                onLeave,
                terminated,
                byDepartmentString,
                byStatus,
                byEmploymentType);
            await _unitOfWork.SaveChangesAsync();
            return Result<EmployeeStatisticsDto>.Success(statistics);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting employee statistics");
            throw;
        }
    }

    /// <summary>
    /// Completes onboarding in up to three steps: optionally create a login account, optionally
    /// send an invitation, then raise a notification. A login is created only when requested and
    /// when no user exists yet for the employee's email; an existing account is reused for the
    /// invitation. If an invitation is requested but no account exists, the method returns success
    /// early, without sending or notifying.
    /// </summary>
    public async Task<Result<bool>> FinalizeAsync(Guid employeeId, FinalizeEmployeeDto dto)
    {
        _logger.LogInformation("Finalizing employee: {EmployeeId}, SendInvitation: {SendInvitation}, EnableLogin: {EnableLogin}", 
            employeeId, dto.SendInvitationEmail, dto.EnableSystemLogin);

        if (employeeId == Guid.Empty)
        {
            return Result<bool>.Failure("Employee ID cannot be empty");
        }

        try
        {
            var employee = await _employeeRepository.GetWithDetailsAsync(employeeId);
            if (employee == null)
            {
                return Result<bool>.Failure($"Employee with ID '{employeeId}' not found");
            }

            // Check if user already exists
            var existingUser = await _userRepository.GetByEmailAsync(employee.Email);

            // Stays null unless a new account is created below. The email step later uses this to
            // decide whether a real password can be sent.
            string? tempPassword = null;

            if (dto.EnableSystemLogin && existingUser == null)
            {
                // Role is required when enabling system login
                var finalRoleId = dto.RoleId;
                // A missing or empty role id falls back to the role named Employee, matched
                // case-insensitively. If no such role exists, the request fails.
                if (!finalRoleId.HasValue || finalRoleId.Value == Guid.Empty)
                {
                    var defaultRole = (await _roleRepository.GetAllWithPermissionsAsync())
                        .FirstOrDefault(r => r.Name.Equals("Employee", StringComparison.OrdinalIgnoreCase));
                    finalRoleId = defaultRole?.Id;
                }

                if (!finalRoleId.HasValue)
                {
                    return Result<bool>.Failure("A role is required to enable system login");
                }

                // Validate role exists
                var role = await _roleRepository.GetByIdWithPermissionsAsync(finalRoleId.Value);
                // The chosen id is looked up again, so an explicitly supplied id that matches no
                // role is rejected.
                if (role == null)
                {
                    return Result<bool>.Failure("Selected role not found");
                }

                // Auto-generate temporary password that satisfies company policy
                tempPassword = _passwordPolicyService.GenerateCompliantPassword();

                // Credentials should match the employee profile
                var newUser = new User
                {
                    Email = employee.Email,
                    PhoneNumber = employee.PhoneNumber,       // aligned with employee profile
                    EmployeeCode = employee.EmployeeCode,     // aligned with employee profile
                    EmployeeId = employee.Id,                 // link login account to employee profile
                    PasswordHash = _passwordHasher.HashPassword(tempPassword),
                    IsActive = true
                };

                // The role link is attached to the user's collection before AddAsync, so the user
                // and its role are added together.
                newUser.UserRoles.Add(new UserRole
                {
                    RoleId = finalRoleId.Value
                });

                // Reassigning existingUser lets the invitation branch below treat the new account
                // the same as a pre-existing one.
                existingUser = newUser;
                await _userRepository.AddAsync(newUser);
                // Saved immediately, before the invitation step, so the account already exists if
                // sending the email later throws.
                await _unitOfWork.SaveChangesAsync();
                _logger.LogInformation("User account created for employee {EmployeeId} with role {RoleId}", 
                    employeeId, finalRoleId.Value);
            }

            if (dto.SendInvitationEmail)
            {
                // Without a user account there is nobody to invite
                var user = existingUser;
                
                // Returning here also skips the finalized notification, although the call still
                // reports success.
                if (user == null)
                {
                    _logger.LogWarning("No user account for employee {EmployeeId}, cannot send invitation", employeeId);
                    return Result<bool>.Success(true);
                }

                // Email notifications are opt-in — skip if the tenant has disabled them
                var notificationSettings = (await _notificationSettingsRepository.GetAllAsync()).FirstOrDefault()
                                           ?? new NotificationSettings();
                // When no settings row exists, the decision rests on EmailEnabled's default value
                // in a fresh NotificationSettings.
                if (!notificationSettings.EmailEnabled)
                {
                    _logger.LogInformation(
                        "Email notifications are disabled; skipping invitation email for {Email}",
                        employee.Email);
                }
                else
                {
                    var company = await _companyProfileRepository.GetAsync();
                    var companyName = company?.Name ?? "HR System";
                    // The company name falls back to a fixed label, and the login URL falls back
                    // to a built-in default when App:BaseUrl is not configured.
                    var loginUrl = _configuration["App:BaseUrl"] ?? "https://garrenia.example/";

                    // For an account that already existed, tempPassword is null, so the password
                    // argument carries an instruction to use Forgot Password instead. The fourth
                    // argument is always null.
                    await _emailService.SendEmployeeInvitationAsync(
                        employee.Email, 
                        employee.FullName, 
                        tempPassword ?? "Please use 'Forgot Password' to set your password.", 
                        null, 
                        loginUrl,
                        companyName);
                    _logger.LogInformation("Invitation email sent to {Email}", employee.Email);
                }
            }

            await NotifyAsync(
                "Employee Finalized",
                $"{employee.FullName}'s onboarding has been finalized.",
                NotificationType.Employee,
                relatedEntityId: employee.Id,
                relatedEntityType: "Employee");

            return Result<bool>.Success(true);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error finalizing employee: {EmployeeId}", employeeId);
            var baseEx = ex.GetBaseException();
            var innerMessage = baseEx.Message;
            // Any base message that names UserRoles, including the foreign-key constraint, gets a
            // generic account-creation message. Other errors are returned with the raw inner
            // message.
            if (innerMessage.Contains("FK_UserRoles_Users_UserId", StringComparison.OrdinalIgnoreCase) ||
                innerMessage.Contains("UserRoles", StringComparison.OrdinalIgnoreCase))
            {
                return Result<bool>.Failure(
                    "Failed to create the employee login account. Please try again or contact support.");
            }
            return Result<bool>.Failure($"Failed to finalize employee: {innerMessage}");
        }
    }

    /// <inheritdoc />
    public async Task<Result<List<CompensationChangeDto>>> GetCompensationHistoryAsync(Guid employeeId)
    {
        if (employeeId == Guid.Empty)
        {
            return Result<List<CompensationChangeDto>>.Failure("Employee ID cannot be empty");
        }

        try
        {
            // Only existence is checked, so an unknown employee gives a failure, while a known
            // employee with no changes gives an empty list.
            var employee = await _employeeRepository.ExistsAsync(employeeId);
            if (!employee)
            {
                return Result<List<CompensationChangeDto>>.Failure("Employee not found");
            }

            var changes = await _compensationChangeRepository.GetByEmployeeAsync(employeeId);
            // The employee name falls back to an em dash when the Employee navigation is not
            // loaded, and the ninth argument is always null.
            var dtos = changes.Select(c => new CompensationChangeDto(
                c.Id,
                c.EmployeeId,
                c.Employee?.FullName ?? "—",
                c.OldSalary,
                c.NewSalary,
                c.SalaryCurrency,
                c.EffectiveDate,
                c.Reason,
                null,
                c.Notes,
                c.CreatedAt,
                c.ContractId)).ToList();
            await _unitOfWork.SaveChangesAsync();
            return Result<List<CompensationChangeDto>>.Success(dtos);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting compensation history for employee {EmployeeId}", employeeId);
            throw;
        }
    }

    /// <summary>
    /// Returns the next code the repository would generate, without reserving it. CreateAsync asks
    /// again inside its transaction, so the code shown here can differ from the one finally
    /// assigned if another employee is created in between. Errors become a failure result instead
    /// of being rethrown.
    /// </summary>
    public async Task<Result<string>> GetNextEmployeeCodeAsync()
    {
        try
        {
            var code = await _employeeRepository.GetNextEmployeeCodeAsync();
            await _unitOfWork.SaveChangesAsync();
            return Result<string>.Success(code);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting next employee code");
            return Result<string>.Failure($"Error: {ex.Message}");
        }
    }

    // ── Shared field / cross-entity validation (applied to Create + Update) ──

    private static Result<EmployeeDto>? ValidateEmployeeBusinessRules(
        string? email,
        DateOnly? dateOfBirth,
        DateOnly? hireDate,
        DateOnly? probationEndDate,
        DateOnly? contractStartDate,
        DateOnly? contractEndDate,
        DateOnly? terminationDate,
        int? annualLeaveDays,
        decimal? salary,
        string? workingHours,
        string? phoneNumber,
        string? mobileNumber)
    {
        // Email format
        if (!string.IsNullOrWhiteSpace(email) &&
            !System.Text.RegularExpressions.Regex.IsMatch(
                email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
        {
            return Result<EmployeeDto>.Failure("Invalid email format");
        }

        // Rules run in a fixed order and stop at the first failure, returning a ready Result; null
        // means every rule passed. Each rule is skipped when its inputs are null, which lets the
        // self-service path check only phone numbers. Today comes from the UTC clock, so near
        // midnight it can differ from the local date.
        var today = DateOnly.FromDateTime(DateTime.UtcNow);
        // Age cap: 16-100
        const int maxAge = 100;
        const int minAge = 16;

        // Date of birth: must be in the past AND yield an age within [minAge, maxAge]
        if (dateOfBirth.HasValue)
        {
            if (dateOfBirth.Value >= today)
            {
                return Result<EmployeeDto>.Failure("Date of birth must be in the past");
            }

            int age = today.Year - dateOfBirth.Value.Year;
            // Age is the year difference, minus one if this year's birthday is still ahead. If
            // someone's sixteenth birthday is tomorrow, the difference is 16, but the birth date
            // is later than today minus 16 years, so age becomes 15 and the minimum fails. On the
            // birthday itself, age is 16 and passes.
            if (dateOfBirth.Value > today.AddYears(-age)) age--;   // birthday hasn't happened yet this year

            if (age < minAge || age > maxAge)
            {
                return Result<EmployeeDto>.Failure(
                    $"Employee age must be between {minAge} and {maxAge} years");
            }
        }

        // Hire date: cannot be in the future
        if (hireDate.HasValue && hireDate.Value > today)
        {
            return Result<EmployeeDto>.Failure("Hire date cannot be in the future");
        }

        // Probation end date is anchored to the hire date
        if (probationEndDate.HasValue && hireDate.HasValue && probationEndDate.Value < hireDate.Value)
        {
            // Each date-pair rule applies only when both dates are present. Probation may end on
            // the hire date itself, whereas a contract must end strictly after it starts, so equal
            // contract dates fail.
            return Result<EmployeeDto>.Failure("Probation end date must be on or after the hire date");
        }

        // Contract end date must come after the contract start date
        if (contractStartDate.HasValue && contractEndDate.HasValue &&
            contractEndDate.Value <= contractStartDate.Value)
        {
            return Result<EmployeeDto>.Failure("Contract end date must be after the contract start date");
        }

        // Termination date cannot precede the hire date
        if (terminationDate.HasValue && hireDate.HasValue && terminationDate.Value < hireDate.Value)
        {
            // Equal termination and hire dates pass; only a termination date strictly earlier than
            // the hire date fails.
            return Result<EmployeeDto>.Failure("Termination date cannot be before the hire date");
        }

        // Annual leave cap per policy (0-365 days)
        if (annualLeaveDays.HasValue)
        {
            // Both bounds are inclusive: 0 and 365 pass, while -1 and 366 fail.
            if (annualLeaveDays.Value < 0 || annualLeaveDays.Value > 365)
            {
                return Result<EmployeeDto>.Failure("Annual leave days must be between 0 and 365");
            }
        }

        // Salary must not be negative
        if (salary.HasValue && salary.Value < 0)
        {
            return Result<EmployeeDto>.Failure("Salary cannot be negative");
        }

        // Working hours must be either a weekly total (0-168) or a valid HH:mm-HH:mm range
        if (!string.IsNullOrWhiteSpace(workingHours))
        {
            var normalized = workingHours.Trim();

            // NumberStyles.Any with the invariant culture accepts forms like "40", "37.5" or
            // "1,000"; the last parses to 1000 and then fails the range. A value that parses as a
            // number never reaches the time-range branch.
            if (decimal.TryParse(
                    normalized,
                    System.Globalization.NumberStyles.Any,
                    System.Globalization.CultureInfo.InvariantCulture,
                    out var parsedHours))
            {
                // Zero is rejected along with negative values, while 168, the number of hours in a
                // week, is allowed as the inclusive maximum.
                if (parsedHours <= 0m || parsedHours > 168m)
                {
                    return Result<EmployeeDto>.Failure(
                        "Weekly working hours must be between 0 and 168");
                }
            }
            else
            {
                // Ranges like "09:00-17:00" or "9:00 - 17:30" match. Hours may have one or two
                // digits, minutes exactly two, and spaces are allowed around the hyphen.
                var match = System.Text.RegularExpressions.Regex.Match(
                    normalized,
                    @"^(\d{1,2}):(\d{2})\s*-\s*(\d{1,2}):(\d{2})$");

                if (!match.Success)
                {
                    return Result<EmployeeDto>.Failure(
                        "Working hours must be a weekly total between 0 and 168, or a valid time range (e.g., 09:00-17:00)");
                }

                var startHour = int.Parse(match.Groups[1].Value);
                var startMinute = int.Parse(match.Groups[2].Value);
                var endHour = int.Parse(match.Groups[3].Value);
                var endMinute = int.Parse(match.Groups[4].Value);

                // The pattern also lets through values like 25:00 or 09:75, so hour and minute
                // bounds are enforced here.
                if (startHour > 23 || endHour > 23 || startMinute > 59 || endMinute > 59)
                {
                    return Result<EmployeeDto>.Failure(
                        "Working hours time range contains invalid hours or minutes");
                }

                var startTotal = (startHour * 60) + startMinute;
                var endTotal = (endHour * 60) + endMinute;

                // Both ends are converted to minutes after midnight. "09:00-17:00" gives 540 and
                // 1020 and passes. Overnight ranges such as "22:00-06:00" give 1320 and 360 and
                // fail, as do equal start and end times.
                if (endTotal <= startTotal)
                {
                    return Result<EmployeeDto>.Failure("Working hours end time must be after start time");
                }
            }
        }

        // Phone number sanity (length + safe characters)
        if (!string.IsNullOrWhiteSpace(phoneNumber) &&
            (phoneNumber.Length > 20 ||
             !System.Text.RegularExpressions.Regex.IsMatch(
                phoneNumber, @"^[\d\s\+\-\(\)]+$")))
        {
            // Allowed characters are digits, whitespace, plus, hyphen and parentheses, up to 20
            // characters in total; letters or dots fail. The mobile number below follows the same
            // rule with its own message.
            return Result<EmployeeDto>.Failure("Phone number contains invalid characters or is too long");
        }
        if (!string.IsNullOrWhiteSpace(mobileNumber) &&
            (mobileNumber.Length > 20 ||
             !System.Text.RegularExpressions.Regex.IsMatch(
                mobileNumber, @"^[\d\s\+\-\(\)]+$")))
        {
            return Result<EmployeeDto>.Failure("Mobile number contains invalid characters or is too long");
        }

        return null; // all rules passed
    }

    /// <summary>
    /// Best-effort notification: the DTO has no action URL, and every caller in this class leaves
    /// userId null. Any exception from the notification service is logged and swallowed, so callers
    /// can await this after their own work has succeeded without risking a failure result.
    /// </summary>
    private async Task NotifyAsync(
        string title,
        string message,
        NotificationType type,
        Guid? relatedEntityId = null,
        string? relatedEntityType = null,
        Guid? userId = null)
    {
        try
        {
            var notificationDto = new CreateNotificationDto(
                UserId: userId,
                Title: title,
                Message: message,
                Type: type,
                ActionUrl: null,
                RelatedEntityType: relatedEntityType,
                RelatedEntityId: relatedEntityId
            );
            await _notificationService.CreateAsync(notificationDto);
        }
        catch (Exception ex)
        {
            // Only the title is logged alongside the exception, not the message body.
            _logger.LogError(ex, "Failed to create notification: {Title}", title);
        }
    }

    /// <summary>
    /// Returns an error message, or null when the rule passes. It passes when there is no head,
    /// when the head id is empty, or when the employee is the head. The head is taken from the
    /// loaded navigation or fetched by id, and a head id that matches no employee is an error. The
    /// employee's level must be at or below the head's, using JobLevelHelper's ordering.
    /// </summary>
    private async Task<string?> ValidateEmployeeAgainstDepartmentHeadAsync(
        Department department,
        Guid? employeeId,
        string? employeeJobLevel)
    {
        if (department.ManagerId is not Guid managerId || managerId == Guid.Empty)
        {
            return null;
        }

        if (employeeId.HasValue && employeeId.Value == managerId)
        {
            return null;
        }

        var departmentHead = department.Manager ?? await _employeeRepository.GetByIdAsync(managerId);
        if (departmentHead is null)
        {
            return "Department head not found";
        }

        // A true result from the policy is logged as a promotion. The comparison below uses the
        // head's level as it stands after this call.
        if (DepartmentHeadJobLevelPolicy.TryEnsureMinimumLevel(departmentHead))
        {
            _logger.LogInformation(
                "Promoted department head {EmployeeId} job level to {JobLevel}",
                departmentHead.Id,
                departmentHead.JobLevel);
        }

        if (!JobLevelHelper.IsManagerLevelAtOrAbove(departmentHead.JobLevel, employeeJobLevel))
        {
            return "The employee's job level cannot be higher than the department head's level.";
        }

        return null;
    }

    /// <summary>
    /// Flattens the entity for API output. Department, position, manager and work shift names come
    /// from navigations and are null when those are not loaded, which is why write paths reload
    /// with details before mapping. Enum values are sent both raw and as their names, and the
    /// Gender, MaritalStatus and IdentityType names stay null when the value is null.
    /// </summary>
    private static EmployeeDto MapToDto(Employee employee)
    {
        return new EmployeeDto(
            employee.Id,
            employee.FirstName,
            employee.MiddleName,
            employee.LastName,
            employee.FullName,
            employee.Email,
            employee.EmployeeCode,
            employee.DateOfBirth,
            employee.Age,
            employee.Gender,
            employee.Gender?.ToString(),
            employee.NationalId,
            employee.PassportNumber,
            employee.MaritalStatus,
            employee.MaritalStatus?.ToString(),
            employee.Nationality,
            employee.TaxId,
            employee.IdentityType,
            employee.IdentityType?.ToString(),
            employee.PhoneNumber,
            employee.MobileNumber,
            employee.PersonalEmail,
            employee.Address,
            employee.City,
            employee.State,
            employee.Country,
            employee.PostalCode,
            employee.HireDate,
            employee.ProbationEndDate,
            employee.TerminationDate,
            employee.TerminationReason,
            employee.EmploymentStatus,
            employee.EmploymentStatus.ToString(),
            employee.EmploymentType,
            employee.EmploymentType.ToString(),
            employee.WorkLocation,
            employee.YearsOfService,
            employee.ContractStartDate,
            employee.ContractEndDate,
            employee.AnnualLeaveDays,
            employee.JoinAnnouncement,
            employee.Headquarters,
            employee.WorkingHours,
            employee.DepartmentId,
            employee.Department?.Name,
            employee.PositionId,
            employee.Position?.Title,
            employee.JobLevel,
            employee.ManagerId,
            employee.Manager?.FullName,
            employee.WorkShiftId,
            employee.WorkShift?.Name,
            employee.Salary,
            employee.SalaryCurrency,
            employee.PayFrequency,
            employee.EmergencyContactName,
            employee.EmergencyContactRelation,
            employee.EmergencyContactPhone,
            employee.ProfilePictureUrl,
            employee.Notes,
            employee.IsActive,
            employee.CreatedAt,
            employee.UpdatedAt
        );
    }

    /// <summary>
    /// Compact projection for lists and search. Department and position names depend on the
    /// navigations the repository query loaded, and status and type are sent both as enums and as
    /// strings.
    /// </summary>
    private static EmployeeListDto MapToListDto(Employee employee)
    {
        return new EmployeeListDto(
            employee.Id,
            employee.FullName,
            employee.Email,
            employee.EmployeeCode,
            employee.ProfilePictureUrl,
            employee.Department?.Name,
            employee.Position?.Title,
            employee.EmploymentStatus,
            employee.EmploymentStatus.ToString(),
            employee.EmploymentType,
            employee.EmploymentType.ToString(),
            employee.HireDate,
            employee.IsActive
        );
    }
}
