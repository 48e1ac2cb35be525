/*
 * Manages the single company profile record, its weekly business hours and the first-run setup
 * that seeds departments, positions and employees. Public methods check input first and report
 * broken rules as failed Result values, while repository or database exceptions are logged and
 * rethrown. Repository calls stage changes and the shared unit of work writes them, so most
 * successful paths end with SaveChangesAsync. SetupCompanyAsync is the main flow: it fills the
 * profile, writes business hours, builds a case-insensitive department lookup, then reserves
 * subscription capacity and creates employees inside a transaction. Static helpers derive position
 * codes, split names and build placeholder email addresses from the setup request.
 */
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;

namespace HRSystem.Application.Services;

/// <summary>
/// Service implementation for Company Profile management
/// </summary>
public class CompanyProfileService : ICompanyProfileService
{
    private readonly ICompanyProfileRepository _companyProfileRepository;
    private readonly IDepartmentRepository _departmentRepository;
    private readonly IEmployeeRepository _employeeRepository;
    /// <summary>
    /// Used only by setup, to find or add positions by their code.
    /// </summary>
    private readonly IPositionRepository _positionRepository;
    /// <summary>
    /// Consulted only in SetupCompanyAsync, to reserve room for the number of employees about to be
    /// created before any of them is added.
    /// </summary>
    private readonly ISubscriptionLimitService _subscriptionLimitService;
    private readonly ILogger<CompanyProfileService> _logger;
    /// <summary>
    /// Every public method except UpdateBusinessHoursAsync calls SaveChangesAsync on this directly,
    /// and SetupCompanyAsync also opens its employee transaction through it.
    /// </summary>
    private readonly IUnitOfWork _unitOfWork;

    public CompanyProfileService(
        ICompanyProfileRepository companyProfileRepository,
        IDepartmentRepository departmentRepository,
        IEmployeeRepository employeeRepository,
        IPositionRepository positionRepository,
        ISubscriptionLimitService subscriptionLimitService,
        ILogger<CompanyProfileService> logger,
        IUnitOfWork unitOfWork)
    {
        _companyProfileRepository = companyProfileRepository;
        _departmentRepository = departmentRepository;
        _employeeRepository = employeeRepository;
        _positionRepository = positionRepository;
        _subscriptionLimitService = subscriptionLimitService;
        _logger = logger;
        _unitOfWork = unitOfWork;
    }

    /// <inheritdoc />
    public async Task<Result<CompanyProfileDto>> GetCompanyProfileAsync()
    {
        _logger.LogInformation("Getting company profile");

        try
        {
            var companyProfile = await _companyProfileRepository.GetAsync();

            // A missing profile is created rather than reported, so this method returns a profile
            // even on first use. These defaults (currency EGP, setup not completed) differ from
            // the fallback in CompleteSetupAsync, which uses USD and marks setup as completed.
            if (companyProfile == null)
            {
                // Auto-create a default company profile so the app can function
                companyProfile = new CompanyProfile
                {
                    Name = "My Company",
                    Currency = "EGP",
                    TimeZone = "UTC",
                    DateFormat = "dd/MM/yyyy",
                    FiscalYearStartMonth = 1,
                    IsSetupCompleted = false,
                    Language = "English (United States)",
                    TimeFormat = "12",
                    IsRTLEnabled = false,
                    LandingPage = "Executive Dashboard",
                    Theme = "Light"
                };
                await _companyProfileRepository.AddAsync(companyProfile);
                _logger.LogInformation("Auto-created default company profile");
            }

            var dto = MapToDto(companyProfile);
            // Writes the auto-created profile when one was added above; when the profile already
            // existed, this method stages nothing itself.
            await _unitOfWork.SaveChangesAsync();
            return Result<CompanyProfileDto>.Success(dto);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting company profile");
            // Rethrowing keeps exceptions apart from the Result failures used for validation, so
            // callers see a thrown error here, not a failed Result.
            throw;
        }
    }

    /// <inheritdoc />
    public async Task<Result<CompanyProfileDto>> UpdateCompanyProfileAsync(UpdateCompanyProfileDto dto)
    {
        _logger.LogInformation("Updating company profile");

        // Validate
        if (string.IsNullOrWhiteSpace(dto.Name))
        {
            return Result<CompanyProfileDto>.Failure("Company name is required");
        }

        if (string.IsNullOrWhiteSpace(dto.Currency))
        {
            return Result<CompanyProfileDto>.Failure("Currency is required");
        }

        if (string.IsNullOrWhiteSpace(dto.TimeZone))
        {
            return Result<CompanyProfileDto>.Failure("Time zone is required");
        }

        // The month is a 1-based calendar month, so 1 starts the fiscal year in January and 12 in
        // December; 0 or 13 is refused.
        if (dto.FiscalYearStartMonth < 1 || dto.FiscalYearStartMonth > 12)
        {
            return Result<CompanyProfileDto>.Failure("Fiscal year start month must be between 1 and 12");
        }

        if (!string.IsNullOrWhiteSpace(dto.Email) && !Regex.IsMatch(dto.Email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
        {
            return Result<CompanyProfileDto>.Failure("Invalid email address");
        }

        try
        {
            var companyProfile = await _companyProfileRepository.GetAsync();

            // Unlike GetCompanyProfileAsync, an update never creates the profile; a missing one is
            // reported as a failure.
            if (companyProfile == null)
            {
                return Result<CompanyProfileDto>.Failure("Company profile not found");
            }

            // Update properties
            companyProfile.Name = dto.Name;
            // Every optional field is overwritten from the request, so a null value there clears
            // the stored one. IsSetupCompleted is not touched by an update.
            companyProfile.LegalName = dto.LegalName;
            companyProfile.TaxId = dto.TaxId;
            companyProfile.RegistrationNumber = dto.RegistrationNumber;
            companyProfile.Industry = dto.Industry;
            companyProfile.Address = dto.Address;
            companyProfile.City = dto.City;
            companyProfile.State = dto.State;
            companyProfile.Country = dto.Country;
            companyProfile.PostalCode = dto.PostalCode;
            companyProfile.Phone = dto.Phone;
            companyProfile.Email = dto.Email;
            companyProfile.Website = dto.Website;
            companyProfile.LogoUrl = dto.LogoUrl;
            companyProfile.FaviconUrl = dto.FaviconUrl;
            companyProfile.Currency = dto.Currency;
            companyProfile.TimeZone = dto.TimeZone;
            companyProfile.DateFormat = dto.DateFormat;
            companyProfile.FiscalYearStartMonth = dto.FiscalYearStartMonth;
            companyProfile.Language = dto.Language;
            companyProfile.TimeFormat = dto.TimeFormat;
            companyProfile.IsRTLEnabled = dto.IsRTLEnabled;
            companyProfile.LandingPage = dto.LandingPage;
            companyProfile.Theme = dto.Theme;

            // UpdateAsync only stages the change; the SaveChangesAsync below writes it.
            await _companyProfileRepository.UpdateAsync(companyProfile);

            _logger.LogInformation("Company profile updated successfully");

            var resultDto = MapToDto(companyProfile);
            await _unitOfWork.SaveChangesAsync();
            return Result<CompanyProfileDto>.Success(resultDto);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating company profile");
            throw;
        }
    }

    /// <inheritdoc />
    public async Task<Result<CompanyProfileDto>> SetupCompanyAsync(CompanySetupDto dto)
    {
        _logger.LogInformation("Setting up company profile: {CompanyName}", dto.CompanyName);

        // Validate required fields
        if (string.IsNullOrWhiteSpace(dto.CompanyName))
        {
            return Result<CompanyProfileDto>.Failure("Company name is required");
        }

        if (string.IsNullOrWhiteSpace(dto.Currency))
        {
            return Result<CompanyProfileDto>.Failure("Currency is required");
        }

        if (string.IsNullOrWhiteSpace(dto.TimeZone))
        {
            return Result<CompanyProfileDto>.Failure("Time zone is required");
        }

        if (dto.FiscalYearStartMonth < 1 || dto.FiscalYearStartMonth > 12)
        {
            return Result<CompanyProfileDto>.Failure("Fiscal year start month must be between 1 and 12");
        }

        // Same email rule as the update path, applied to the setup request.
        if (!string.IsNullOrWhiteSpace(dto.Email) && !Regex.IsMatch(dto.Email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
        {
            return Result<CompanyProfileDto>.Failure("Invalid email address");
        }

        try
        {
            // Create or update company profile
            var existingProfile = await _companyProfileRepository.GetTrackedAsync();

            // Setup runs at most once. When the stored profile is already marked complete, the
            // whole request, including its departments and employees, is ignored, and the current
            // profile is returned without saving.
            if (existingProfile != null && existingProfile.IsSetupCompleted)
            {
                _logger.LogInformation("Company setup is already completed; skipping recreate");
                return Result<CompanyProfileDto>.Success(MapToDto(existingProfile));
            }

            // An unfinished profile, such as the default one GetCompanyProfileAsync creates, is
            // filled in place rather than adding a second one. It is not passed to UpdateAsync, so
            // its changes are written by a later SaveChangesAsync.
            var companyProfile = existingProfile ?? new CompanyProfile();

            companyProfile.Name = dto.CompanyName;
            companyProfile.LegalName = dto.LegalName;
            companyProfile.TaxId = dto.TaxId;
            companyProfile.Industry = dto.Industry;
            companyProfile.Address = dto.Address;
            companyProfile.City = dto.City;
            companyProfile.State = dto.State;
            companyProfile.Country = dto.Country;
            companyProfile.PostalCode = dto.PostalCode;
            companyProfile.Phone = dto.Phone;
            companyProfile.Email = dto.Email;
            companyProfile.Website = dto.Website;
            companyProfile.Currency = dto.Currency;
            companyProfile.TimeZone = dto.TimeZone;
            companyProfile.DateFormat = dto.DateFormat;
            companyProfile.FiscalYearStartMonth = dto.FiscalYearStartMonth;
            // Display settings are not taken from the setup request; each setup run resets them to
            // these fixed values.
            companyProfile.Language = "English"; // Default values
            companyProfile.TimeFormat = "12";
            companyProfile.IsRTLEnabled = false;
            companyProfile.LandingPage = "Executive Dashboard";
            companyProfile.Theme = "Light";
            companyProfile.IsSetupCompleted = true; // Mark as completed

            if (existingProfile == null)
            {
                // The entity returned by AddAsync replaces the local reference, so the Id used for
                // business hours and in the log below comes from it.
                companyProfile = await _companyProfileRepository.AddAsync(companyProfile);
            }

            // Create business hours
            if (dto.BusinessHours != null && dto.BusinessHours.Any())
            {
                // Each supplied day becomes a row linked to the profile. No time checks are made
                // here, unlike in UpdateBusinessHoursAsync.
                var businessHoursList = dto.BusinessHours.Select(bh => new BusinessHours
                {
                    CompanyProfileId = companyProfile.Id,
                    DayOfWeek = bh.DayOfWeek,
                    IsWorkingDay = bh.IsWorkingDay,
                    StartTime = bh.StartTime,
                    EndTime = bh.EndTime,
                    BreakStartTime = bh.BreakStartTime,
                    BreakEndTime = bh.BreakEndTime
                }).ToList();

                await _companyProfileRepository.UpdateBusinessHoursAsync(businessHoursList);
            }
            else
            {
                // Create default business hours
                await CreateDefaultBusinessHoursAsync(companyProfile.Id);
            }

            // Load existing departments to map names/codes to IDs
            var departmentMap = new Dictionary<string, Guid>(StringComparer.OrdinalIgnoreCase);
            // A null result from the repository is treated as having no departments.
            var existingDepartments = await _departmentRepository.GetAllAsync() ?? new List<Department>();
            foreach (var existing in existingDepartments)
            {
                // Names and codes share one case-insensitive key space. A department named "HR"
                // and another coded "hr" therefore map to one key, and the later write wins.
                departmentMap[existing.Name] = existing.Id;
                if (!string.IsNullOrWhiteSpace(existing.Code))
                {
                    departmentMap[existing.Code] = existing.Id;
                }
            }

            // Create departments
            if (dto.Departments != null && dto.Departments.Any())
            {
                foreach (var deptDto in dto.Departments)
                {
                    // A requested department is matched to a stored one first by name and then by
                    // code; a new department is created only when both lookups miss.
                    if (departmentMap.TryGetValue(deptDto.Name, out var existingDeptId))
                    {
                        departmentMap[deptDto.Name] = existingDeptId;
                    }
                    else if (!string.IsNullOrWhiteSpace(deptDto.Code) && departmentMap.TryGetValue(deptDto.Code, out var existingDeptByCode))
                    {
                        // Mapping the requested name to the department found by code lets
                        // employees that use that name still resolve. For example, a request for
                        // "People" coded "HR" links to the stored HR department.
                        departmentMap[deptDto.Name] = existingDeptByCode;
                    }
                    else
                    {
                        var department = new Department
                        {
                            Name = deptDto.Name,
                            Code = deptDto.Code,
                            Description = deptDto.Description,
                            SortOrder = deptDto.SortOrder,
                            Color = deptDto.Color,
                            IsActive = true
                        };

                        var createdDept = await _departmentRepository.AddAsync(department);
                        // The new department is keyed by both its name and its code, so later
                        // entries in this request and the employees below find it without a second
                        // insert.
                        departmentMap[createdDept.Name] = createdDept.Id;
                        if (!string.IsNullOrWhiteSpace(createdDept.Code))
                        {
                            departmentMap[createdDept.Code] = createdDept.Id;
                        }

                        _logger.LogInformation("Department created: {DepartmentName} ({DepartmentId})", createdDept.Name, createdDept.Id);
                    }
                }
            }

            // Create employees - filter out those with existing email addresses
            if (dto.Employees != null && dto.Employees.Any())
            {
                // Filter employees and prepare data for creation
                var employeesToCreate = new List<(SetupEmployeeDto Dto, string Email)>();
                // Holds every address generated in this request, compared case-insensitively.
                // Addresses that are skipped because they are already stored stay in it too.
                var usedEmails = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var empDto in dto.Employees)
                {
                    // The address comes from the full name and the company name, with a number
                    // added when it repeats an earlier address in this request. An employee
                    // whose generated address is already stored is skipped silently, and the
                    // method does not fail.
                    var baseEmail = GenerateSetupEmail(empDto.FullName, companyProfile.Name);
                    var email = baseEmail;
                    var suffix = 2;
                    while (!usedEmails.Add(email))
                    {
                        email = baseEmail.Replace("@", $"{suffix++}@");
                    }
                    // Only addresses with no stored employee are queued, so the reservation below
                    // counts just the employees that will be created.
                    var existingEmployee = await _employeeRepository.EmailExistsAsync(email);
                    if (!existingEmployee)
                    {
                        employeesToCreate.Add((empDto, email));
                    }
                }

                // When every employee was filtered out, nothing is reserved and no transaction is
                // opened.
                if (employeesToCreate.Count > 0)
                {
                    var employeeTransaction = await _unitOfWork.BeginTransactionAsync();

                    try
                    {
                        // One call reserves the exact number of queued employees, rather than
                        // checking each employee on its own.
                        var reservation = await _subscriptionLimitService.ReserveEmployeeCreationAsync(employeesToCreate.Count);
                        if (!reservation.IsAllowed)
                        {
                            // On refusal the method returns without CommitAsync, and the finally
                            // block still disposes the transaction. The null-forgiving operator
                            // assumes a refused reservation carries a message.
                            return Result<CompanyProfileDto>.Failure(reservation.ErrorMessage!, reservation.ErrorCode);
                        }

                        // Local cache to prevent duplicate position creation
                        var positionCache = new Dictionary<string, Guid>(StringComparer.OrdinalIgnoreCase);
                    
                        // Refresh department map from database before position creation
                        var updatedDepartments = await _departmentRepository.GetAllAsync() ?? new List<Department>();
                        // Only names missing from the map are added, so entries already resolved
                        // above, including names mapped through a code, are kept.
                        foreach (var dept in updatedDepartments)
                        {
                            if (!departmentMap.ContainsKey(dept.Name))
                            {
                                departmentMap[dept.Name] = dept.Id;
                            }
                        }

                        // Codes are numbered on from the next free one, so they stay distinct
                        // whether or not a repository saves each employee before the loop ends.
                        var nextCode = await _employeeRepository.GetNextEmployeeCodeAsync();
                        // The text after the "EMP-" prefix is parsed as a number. "EMP-0042" gives
                        // 42, so the first employee gets EMP-0042 and the next EMP-0043. int.Parse
                        // throws on a non-numeric remainder, and the outer catch logs and rethrows
                        // that exception.
                        var codeNumber = int.Parse(nextCode["EMP-".Length..]);

                        foreach (var (empDto, email) in employeesToCreate)
                        {
                            // Parse the full name into first and last name
                            var (firstName, lastName) = ParseFullName(empDto.FullName);

                            // Look up department
                            Guid? departmentId = null;
                            // The lookup is case-insensitive. An unknown or blank department name
                            // leaves the employee without a department instead of failing.
                            if (!string.IsNullOrEmpty(empDto.DepartmentName) && departmentMap.TryGetValue(empDto.DepartmentName, out var deptId))
                            {
                                departmentId = deptId;
                            }

                            // Create position from title and link to department (database-aware)
                            Guid? positionId = null;
                            // Positions are shared per title within this setup,
                            // case-insensitively, so "Developer" and "developer" resolve to one
                            // position. A blank title leaves the employee without a position.
                            if (!string.IsNullOrWhiteSpace(empDto.Title))
                            {
                                // Check local cache first, then database via repository
                                if (!positionCache.TryGetValue(empDto.Title, out var cachedPositionId))
                                {
                                    // Generate position code using title and index
                                    var positionCode = GeneratePositionCode(empDto.Title, positionCache.Count + 1);

                                    // Check if position already exists in database
                                    var existingPosition = await _positionRepository.GetByCodeAsync(positionCode);
                                    // The code's number is the count of distinct titles seen so
                                    // far plus one. Titles "Developer", "Designer", "Developer"
                                    // give DEV-001, DES-002 and then the cached DEV-001. A stored
                                    // position with the same code is reused, and the match is by
                                    // code alone.
                                    if (existingPosition != null)
                                    {
                                        cachedPositionId = existingPosition.Id;
                                    }
                                    else
                                    {
                                        // The new position takes the department of the first
                                        // employee seen with that title; later employees with the
                                        // same title reuse it whatever their department.
                                        var position = new Position
                                        {
                                            Title = empDto.Title,
                                            Code = positionCode,
                                            DepartmentId = departmentId,
                                            IsActive = true
                                        };

                                        var createdPosition = await _positionRepository.AddAsync(position);
                                        cachedPositionId = createdPosition.Id;
                                    }

                                    // Cache for this setup session
                                    positionCache[empDto.Title] = cachedPositionId;
                                }

                                positionId = cachedPositionId;
                            }

                            // Each employee is created active, full time and hired on today's UTC
                            // date. codeNumber++ hands out consecutive codes in the order of the
                            // request.
                            var employee = new Employee
                            {
                                EmployeeCode = $"EMP-{codeNumber++:D4}",
                                FirstName = firstName,
                                LastName = lastName,
                                Email = email,
                                DepartmentId = departmentId,
                                PositionId = positionId,
                                EmploymentStatus = EmploymentStatus.Active,
                                EmploymentType = EmploymentType.FullTime,
                                HireDate = DateOnly.FromDateTime(DateTime.UtcNow)
                            };

                            var savedEmployee = await _employeeRepository.AddAsync(employee);

                            // Assign head role if this employee is designated as department head
                            if (empDto.IsHead && departmentId.HasValue)
                            {
                                // The department is reloaded and its ManagerId set. When several
                                // heads are named for one department, the last one processed wins.
                                var dept = await _departmentRepository.GetByIdAsync(departmentId.Value);
                                if (dept != null)
                                {
                                    dept.ManagerId = savedEmployee.Id;
                                    await _departmentRepository.UpdateAsync(dept);
                                }
                            }

                            _logger.LogInformation(
                                "Employee created: {EmployeeName} ({EmployeeId}) with position {Title}",
                                empDto.FullName, savedEmployee.Id, empDto.Title);
                        }

                        // Pending employee, position and department changes are saved before the
                        // commit, so they are written while the transaction is open.
                        await _unitOfWork.SaveChangesAsync();
                        await employeeTransaction.CommitAsync();
                    }
                    finally
                    {
                        // Ensure cleanup even if exception occurs
                        if (employeeTransaction != null)
                        {
                            // Runs on success, on a refused reservation and on exceptions alike;
                            // no rollback call is made here, only disposal.
                            await employeeTransaction.DisposeAsync();
                        }
                    }
                }
            }

            _logger.LogInformation("Company setup completed: {CompanyId}", companyProfile.Id);

            // Return updated company profile
            var resultDto = MapToDto(companyProfile);
            // On paths that never open the employee transaction, this is the save that writes the
            // profile, the business hours and any new departments.
            await _unitOfWork.SaveChangesAsync();
            return Result<CompanyProfileDto>.Success(resultDto);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error setting up company profile");
            throw;
        }
    }

    /// <inheritdoc />
    public async Task<Result<List<BusinessHoursDto>>> GetBusinessHoursAsync()
    {
        _logger.LogInformation("Getting business hours");

        try
        {
            var companyProfile = await _companyProfileRepository.GetAsync();

            // Unlike GetCompanyProfileAsync, a missing profile is reported here, not created.
            if (companyProfile == null)
            {
                return Result<List<BusinessHoursDto>>.Failure("Company profile not found");
            }

            var businessHours = await _companyProfileRepository.GetBusinessHoursAsync(companyProfile.Id);

            // Rows are sorted by DayOfWeek, so Sunday (value 0) comes first and Saturday last,
            // whatever order the repository returns.
            var dtos = businessHours
                .Select(bh => new BusinessHoursDto(
                    bh.Id,
                    bh.DayOfWeek,
                    bh.DayOfWeek.ToString(),
                    bh.IsWorkingDay,
                    bh.StartTime,
                    bh.EndTime,
                    bh.BreakStartTime,
                    bh.BreakEndTime,
                    bh.GetWorkingHours()))
                .OrderBy(bh => bh.DayOfWeek)
                .ToList();

            // This save also serves UpdateBusinessHoursAsync, which returns through this method
            // and does not call SaveChangesAsync on its own.
            await _unitOfWork.SaveChangesAsync();
            return Result<List<BusinessHoursDto>>.Success(dtos);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting business hours");
            throw;
        }
    }

    /// <inheritdoc />
    public async Task<Result<List<BusinessHoursDto>>> UpdateBusinessHoursAsync(UpdateAllBusinessHoursDto dto)
    {
        _logger.LogInformation("Updating business hours");

        // Validate
        if (dto.BusinessHours == null || !dto.BusinessHours.Any())
        {
            // A null or empty list fails, so this method cannot clear all days at once.
            return Result<List<BusinessHoursDto>>.Failure("Business hours list cannot be empty");
        }

        // Validate each business hours entry
        foreach (var bh in dto.BusinessHours.Where(b => b.IsWorkingDay))
        {
            // Only working days are checked, so a day marked non-working passes whatever times it
            // carries. Equal times fail too, so 09:00 to 09:00 is refused, and a check is skipped
            // when either of its two times is null.
            if (bh.StartTime.HasValue && bh.EndTime.HasValue && bh.StartTime >= bh.EndTime)
            {
                return Result<List<BusinessHoursDto>>.Failure("Business hours start time must be before end time");
            }

            // Breaks are compared only with each other, not with the working span. A 12:00 to
            // 13:00 break therefore passes even on a day running 14:00 to 18:00.
            if (bh.BreakStartTime.HasValue && bh.BreakEndTime.HasValue && bh.BreakStartTime >= bh.BreakEndTime)
            {
                return Result<List<BusinessHoursDto>>.Failure("Break start time must be before break end time");
            }
        }

        try
        {
            var companyProfile = await _companyProfileRepository.GetAsync();

            if (companyProfile == null)
            {
                return Result<List<BusinessHoursDto>>.Failure("Company profile not found");
            }

            // Each entry becomes a new entity linked to the current profile's Id, built the same
            // way as in SetupCompanyAsync.
            var businessHoursList = dto.BusinessHours.Select(bh => new BusinessHours
            {
                CompanyProfileId = companyProfile.Id,
                DayOfWeek = bh.DayOfWeek,
                IsWorkingDay = bh.IsWorkingDay,
                StartTime = bh.StartTime,
                EndTime = bh.EndTime,
                BreakStartTime = bh.BreakStartTime,
                BreakEndTime = bh.BreakEndTime
            }).ToList();

            await _companyProfileRepository.UpdateBusinessHoursAsync(businessHoursList);

            _logger.LogInformation("Business hours updated successfully");

            // Returning through GetBusinessHoursAsync gives the caller the sorted list and runs
            // the only SaveChangesAsync on this path.
            return await GetBusinessHoursAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating business hours");
            throw;
        }
    }

    /// <inheritdoc />
    public async Task<Result<bool>> IsSetupCompletedAsync()
    {
        try
        {
            var companyProfile = await _companyProfileRepository.GetAsync();
            await _unitOfWork.SaveChangesAsync();
            // A missing profile counts as not completed; unlike GetCompanyProfileAsync, this
            // method creates nothing.
            return Result<bool>.Success(companyProfile?.IsSetupCompleted ?? false);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error checking setup status");
            throw;
        }
    }

    /// <inheritdoc />
    public async Task<Result<bool>> CompleteSetupAsync()
    {
        _logger.LogInformation("Completing company setup");

        try
        {
            var companyProfile = await _companyProfileRepository.GetTrackedAsync();

            // With no profile yet, a default one is added that is already marked complete, so
            // setup can be finished without SetupCompanyAsync ever running.
            if (companyProfile == null)
            {
                // Create a basic company profile entity if it doesn't exist yet
                companyProfile = new CompanyProfile
                {
                    Name = "My Company",
                    Currency = "USD",
                    TimeZone = "UTC",
                    DateFormat = "dd/MM/yyyy",
                    FiscalYearStartMonth = 1,
                    IsSetupCompleted = true,
                    Language = "English (United States)",
                    TimeFormat = "12",
                    IsRTLEnabled = false,
                    LandingPage = "Executive Dashboard",
                    Theme = "Light"
                };
                await _companyProfileRepository.AddAsync(companyProfile);
            }
            else
            {
                // The tracked profile is changed in place; the SaveChangesAsync below writes it
                // without an UpdateAsync call.
                companyProfile.IsSetupCompleted = true;
            }

            _logger.LogInformation("Company setup marked as completed");

            await _unitOfWork.SaveChangesAsync();

            return Result<bool>.Success(true);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error completing setup");
            throw;
        }
    }

    /// <summary>
    /// Creates default business hours for all days of the week
    /// </summary>
    private async Task CreateDefaultBusinessHoursAsync(Guid companyProfileId)
    {
        var businessHours = new List<BusinessHours>();

        // Builds one row for each of the seven DayOfWeek values.
        foreach (DayOfWeek day in Enum.GetValues(typeof(DayOfWeek)))
        {
            // Monday to Friday run 09:00 to 17:00 with a 12:00 to 13:00 break; Saturday and Sunday
            // are non-working, with all four times null.
            var isWorkingDay = day != DayOfWeek.Saturday && day != DayOfWeek.Sunday;

            businessHours.Add(new BusinessHours
            {
                CompanyProfileId = companyProfileId,
                DayOfWeek = day,
                IsWorkingDay = isWorkingDay,
                StartTime = isWorkingDay ? TimeSpan.FromHours(9) : null,
                EndTime = isWorkingDay ? TimeSpan.FromHours(17) : null,
                BreakStartTime = isWorkingDay ? TimeSpan.FromHours(12) : null,
                BreakEndTime = isWorkingDay ? TimeSpan.FromHours(13) : null
            });
        }

        await _companyProfileRepository.UpdateBusinessHoursAsync(businessHours);
    }


    /// <summary>
    /// Generates a position code from position title.
    /// </summary>
    private static string GeneratePositionCode(string title, int index)
    {
        // SetupCompanyAsync checks titles first and never passes a blank one. A blank title would
        // give "POS-" plus the index, such as POS-004.
        if (string.IsNullOrWhiteSpace(title))
        {
            return $"POS-{index:D3}";
        }

        // Take initials from the title, e.g., "Human Resources Manager" -> "HRM-001"
        var words = title.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Two or more words give up to four initials, so "Senior Backend Software Engineer Lead"
        // becomes SBSE. A single word gives its first three letters in upper case, so "Accountant"
        // becomes ACC, and a shorter word is kept whole, so "QA" stays QA.
        var prefix = words.Length >= 2
            ? string.Concat(words.Take(4).Select(w => char.ToUpper(w[0])))
            : title.Length >= 3 ? title[..3].ToUpper() : title.ToUpper();

        // D3 pads the index to three digits, so 7 becomes 007; from 1000 onward the number has
        // four digits.
        return $"{prefix}-{index:D3}";
    }

    /// <summary>
    /// Parses a full name into first and last name components.
    /// </summary>
    private static (string FirstName, string LastName) ParseFullName(string fullName)
    {
        if (string.IsNullOrWhiteSpace(fullName))
        {
            return ("Employee", "Unknown");
        }

        var parts = fullName.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // The first word becomes the first name and the rest form the last name, so "Mary Ann Lee"
        // gives Mary and "Ann Lee". A single word such as "Ana" gets "." as its last name.
        return parts.Length switch
        {
            0 => ("Employee", "Unknown"),
            1 => (parts[0], "."), // Last name is required, use "." as placeholder
            _ => (parts[0], string.Join(" ", parts.Skip(1)))
        };
    }

    /// <summary>
    /// Generates a temporary email for setup employees based on their name and company.
    /// Format: firstname.lastname@companyname.com
    /// </summary>
    private static string GenerateSetupEmail(string fullName, string companyName)
    {
        // Clean and normalize the full name
        var cleanName = fullName.Trim().Replace(" ", ".").ToLowerInvariant();
        // Spaces turn into dots before filtering, and only letters, digits, dots and hyphens
        // survive. "José  O'Neil" becomes "josé..oneil", because each of the two spaces maps to a
        // dot and the apostrophe is dropped.
        cleanName = new string(cleanName.Where(c => char.IsLetterOrDigit(c) || c == '.' || c == '-').ToArray());

        // Ensure we have something meaningful
        if (string.IsNullOrWhiteSpace(cleanName))
        {
            // A name with no usable characters falls back to "employee". Setup numbers such
            // names apart when one request holds several.
            cleanName = "employee";
        }

        // Clean company name
        var cleanCompany = companyName.Trim().Replace(" ", "").ToLowerInvariant();
        // The company part keeps only letters and digits, so "Acme & Co." becomes "acmeco".
        cleanCompany = new string(cleanCompany.Where(char.IsLetterOrDigit).ToArray());

        if (string.IsNullOrWhiteSpace(cleanCompany))
        {
            cleanCompany = "company";
        }

        // The result holds exactly one @, since both parts were filtered to exclude it. The
        // numbering loop in SetupCompanyAsync relies on this when it inserts a number before the
        // @.
        return $"{cleanName}@{cleanCompany}.com";
    }

    /// <summary>
    /// Arguments are positional, so their order must match CompanyProfileDto's constructor. Many of
    /// them are strings, so a swap still compiles and silently moves values between fields.
    /// </summary>
    private static CompanyProfileDto MapToDto(CompanyProfile profile)
    {
        return new CompanyProfileDto(
            profile.Id,
            profile.Name,
            profile.LegalName,
            profile.TaxId,
            profile.RegistrationNumber,
            profile.Industry,
            profile.Address,
            profile.City,
            profile.State,
            profile.Country,
            profile.PostalCode,
            profile.Phone,
            profile.Email,
            profile.Website,
            profile.LogoUrl,
            profile.FaviconUrl,
            profile.Currency,
            profile.TimeZone,
            profile.DateFormat,
            profile.FiscalYearStartMonth,
            profile.IsSetupCompleted,
            profile.Language,
            profile.TimeFormat,
            profile.IsRTLEnabled,
            profile.LandingPage,
            profile.Theme,
            profile.CreatedAt,
            profile.UpdatedAt);
    }
}
