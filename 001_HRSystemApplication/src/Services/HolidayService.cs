/*
 * Manages company holidays: each public method validates its input, reads or writes Holiday
 * entities through the holiday repository, converts them to HolidayDto values with MapToDto, and
 * wraps the outcome in a Result. Bad input and lookups that find nothing come back as Result
 * failures, while exceptions from the repository or unit of work are logged with context and
 * rethrown unchanged, so callers must handle both. Every success path calls the unit of work's
 * SaveChangesAsync after its repository calls, so AddAsync, UpdateAsync and DeleteAsync always run
 * before the save in their methods.
 */
using Microsoft.Extensions.Logging;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;

namespace HRSystem.Application.Services
{
    /// <summary>
    /// Service for managing company holidays
    /// </summary>
    public class HolidayService : IHolidayService
    {
        private readonly IHolidayRepository _holidayRepository;
        private readonly ILogger<HolidayService> _logger;
        
        /// <summary>
        /// Shared by every public method, which calls SaveChangesAsync once just before returning
        /// success; early Failure returns skip the save entirely.
        /// </summary>
        private readonly IUnitOfWork _unitOfWork;

        /// <summary>
        /// Dependencies are stored as given, with no null checks.
        /// </summary>
        public HolidayService(
            IHolidayRepository holidayRepository,
            ILogger<HolidayService> logger,
            IUnitOfWork unitOfWork)
        {
            _holidayRepository = holidayRepository;
            _logger = logger;
            _unitOfWork = unitOfWork;
        }

        /// <summary>
        /// Get holiday by ID
        /// </summary>
        public async Task<Result<HolidayDto>> GetByIdAsync(Guid id)
        {
            _logger.LogInformation("Getting holiday by ID: {HolidayId}", id);

            // An empty Guid is rejected before any repository call, so it produces a Failure
            // result rather than a logged error.
            if (id == Guid.Empty)
            {
                return Result<HolidayDto>.Failure("Holiday ID cannot be empty");
            }

            try
            {
                var holiday = await _holidayRepository.GetByIdAsync(id);

                if (holiday == null)
                {
                    return Result<HolidayDto>.Failure($"Holiday with ID '{id}' not found");
                }

                var dto = MapToDto(holiday);
                // The DTO is already built before the save, so values the save itself might set on
                // the entity are not reflected in the returned DTO.
                await _unitOfWork.SaveChangesAsync();
                return Result<HolidayDto>.Success(dto);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting holiday: {HolidayId}", id);
                throw;
            }
        }

        /// <summary>
        /// Get all holidays for a specific year
        /// </summary>
        public async Task<Result<List<HolidayDto>>> GetByYearAsync(int year)
        {
            _logger.LogInformation("Getting holidays for year: {Year}", year);

            try
            {
                var holidays = await _holidayRepository.GetByYearAsync(year);
                // Sorting happens on the mapped DTOs by Date, so the result is ascending by date
                // whatever order the repository returns.
                var dtos = holidays.Select(MapToDto).OrderBy(h => h.Date).ToList();
                await _unitOfWork.SaveChangesAsync();
                return Result<List<HolidayDto>>.Success(dtos);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting holidays for year: {Year}", year);
                throw;
            }
        }

        /// <summary>
        /// Get holidays within a date range
        /// </summary>
        public async Task<Result<List<HolidayDto>>> GetByDateRangeAsync(DateOnly startDate, DateOnly endDate)
        {
            _logger.LogInformation("Getting holidays from {StartDate} to {EndDate}", startDate, endDate);

            try
            {
                var holidays = await _holidayRepository.GetByDateRangeAsync(startDate, endDate);
                // Same ascending Date sort as GetByYearAsync; the range bounds are passed to the
                // repository unchecked, so a start after the end is not rejected here.
                var dtos = holidays.Select(MapToDto).OrderBy(h => h.Date).ToList();
                await _unitOfWork.SaveChangesAsync();
                return Result<List<HolidayDto>>.Success(dtos);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting holidays for date range");
                throw;
            }
        }

        /// <summary>
        /// Get upcoming holidays
        /// </summary>
        public async Task<Result<List<HolidayDto>>> GetUpcomingAsync(int count = 5)
        {
            _logger.LogInformation("Getting upcoming {Count} holidays", count);

            try
            {
                var holidays = await _holidayRepository.GetUpcomingAsync(count);
                // Unlike the year and range queries, no sort is applied, so the order and the
                // handling of count are whatever the repository's GetUpcomingAsync provides.
                var dtos = holidays.Select(MapToDto).ToList();
                await _unitOfWork.SaveChangesAsync();
                return Result<List<HolidayDto>>.Success(dtos);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting upcoming holidays");
                throw;
            }
        }

        /// <summary>
        /// Create a new holiday
        /// </summary>
        public async Task<Result<HolidayDto>> CreateAsync(CreateHolidayDto dto)
        {
            // Logging runs before validation, so a request with a blank name is still logged here
            // before being rejected.
            _logger.LogInformation("Creating holiday: {HolidayName} on {Date}", dto.Name, dto.Date);

            if (string.IsNullOrWhiteSpace(dto.Name))
            {
                return Result<HolidayDto>.Failure("Holiday name is required");
            }

            // The default DateOnly is 0001-01-01, so that exact date is treated as missing.
            if (dto.Date == default)
            {
                return Result<HolidayDto>.Failure("Holiday date is required");
            }

            try
            {
                // Check if a holiday already exists on this date
                var existingHoliday = await _holidayRepository.GetByDateAsync(dto.Date);

                // Only one holiday may exist per calendar date; a clash returns Failure without
                // adding anything.
                if (existingHoliday != null)
                {
                    return Result<HolidayDto>.Failure($"A holiday already exists on {dto.Date}");
                }

                // Year is derived from Date rather than taken from the request, so a holiday on
                // 2025-12-25 always gets Year 2025.
                var holiday = new Holiday
                {
                    Name = dto.Name,
                    Description = dto.Description,
                    Date = dto.Date,
                    Year = dto.Date.Year,
                    Type = dto.Type,
                    IsRecurring = dto.IsRecurring,
                    IsPaid = dto.IsPaid
                };

                // The entity returned by AddAsync is used for the log and the DTO, so its Id comes
                // from the repository rather than the request.
                var created = await _holidayRepository.AddAsync(holiday);

                _logger.LogInformation("Holiday created successfully: {HolidayId}", created.Id);

                var resultDto = MapToDto(created);
                await _unitOfWork.SaveChangesAsync();
                return Result<HolidayDto>.Success(resultDto);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error creating holiday: {HolidayName}", dto.Name);
                throw;
            }
        }

        /// <summary>
        /// Update an existing holiday
        /// </summary>
        public async Task<Result<HolidayDto>> UpdateAsync(UpdateHolidayDto dto)
        {
            _logger.LogInformation("Updating holiday: {HolidayId}", dto.Id);

            if (dto.Id == Guid.Empty)
            {
                return Result<HolidayDto>.Failure("Holiday ID cannot be empty");
            }

            if (string.IsNullOrWhiteSpace(dto.Name))
            {
                return Result<HolidayDto>.Failure("Holiday name is required");
            }

            if (dto.Date == default)
            {
                return Result<HolidayDto>.Failure("Holiday date is required");
            }

            try
            {
                var holiday = await _holidayRepository.GetByIdAsync(dto.Id);

                if (holiday == null)
                {
                    return Result<HolidayDto>.Failure($"Holiday with ID '{dto.Id}' not found");
                }

                // Check if another holiday exists on the new date
                var existingHoliday = await _holidayRepository.GetByDateAsync(dto.Date);

                // Excluding the holiday's own Id lets an update keep the same date; only a
                // different holiday on the target date blocks it.
                if (existingHoliday != null && existingHoliday.Id != dto.Id)
                {
                    return Result<HolidayDto>.Failure($"A holiday already exists on {dto.Date}");
                }

                // Every field is overwritten from the request, so a null Description in the DTO
                // clears the stored one.
                holiday.Name = dto.Name;
                holiday.Description = dto.Description;
                holiday.Date = dto.Date;
                // Year is recomputed from the new date, so moving a holiday from 2024-12-31 to
                // 2025-01-01 also changes its Year from 2024 to 2025.
                holiday.Year = dto.Date.Year;
                holiday.Type = dto.Type;
                holiday.IsRecurring = dto.IsRecurring;
                holiday.IsPaid = dto.IsPaid;

                // Mapping below reads the same in-memory entity that was just updated.
                await _holidayRepository.UpdateAsync(holiday);

                _logger.LogInformation("Holiday updated successfully: {HolidayId}", dto.Id);

                var resultDto = MapToDto(holiday);
                await _unitOfWork.SaveChangesAsync();
                return Result<HolidayDto>.Success(resultDto);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error updating holiday: {HolidayId}", dto.Id);
                throw;
            }
        }

        /// <summary>
        /// Delete a holiday
        /// </summary>
        public async Task<Result<bool>> DeleteAsync(Guid id)
        {
            _logger.LogInformation("Deleting holiday: {HolidayId}", id);

            if (id == Guid.Empty)
            {
                return Result<bool>.Failure("Holiday ID cannot be empty");
            }

            try
            {
                var holiday = await _holidayRepository.GetByIdAsync(id);

                if (holiday == null)
                {
                    return Result<bool>.Failure($"Holiday with ID '{id}' not found");
                }

                // Don't allow deletion of holidays that are in the past
                if (holiday.Date < DateOnly.FromDateTime(DateTime.UtcNow))
                {
                    // The cutoff is today's UTC date with a strict less-than, so a holiday dated
                    // today can still be deleted while one dated yesterday cannot.
                    return Result<bool>.Failure("Cannot delete holidays that have already passed");
                }

                // Deletion is by Id even though the entity was loaded, so the earlier load serves
                // only the existence and date checks.
                await _holidayRepository.DeleteAsync(id);

                _logger.LogInformation("Holiday deleted successfully: {HolidayId}", id);

                await _unitOfWork.SaveChangesAsync();
                return Result<bool>.Success(true);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error deleting holiday: {HolidayId}", id);
                throw;
            }
        }

        /// <summary>
        /// Check if a specific date is a holiday
        /// </summary>
        public async Task<Result<bool>> IsHolidayAsync(DateOnly date)
        {
            try
            {
                // No input validation or informational log here; any DateOnly is passed straight
                // to the repository.
                var isHoliday = await _holidayRepository.IsHolidayAsync(date);
                
                await _unitOfWork.SaveChangesAsync();
                return Result<bool>.Success(isHoliday);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error checking if date is holiday: {Date}", date);
                throw;
            }
        }

        /// <summary>
        /// Copy holidays from one year to another
        /// </summary>
        public async Task<Result<List<HolidayDto>>> CopyToYearAsync(int sourceYear, int targetYear)
        {
            _logger.LogInformation("Copying holidays from {SourceYear} to {TargetYear}", sourceYear, targetYear);

            try
            {
                var sourceHolidays = await _holidayRepository.GetByYearAsync(sourceYear);
                
                // The emptiness check counts all source holidays, so a year with only
                // non-recurring holidays passes this check and returns Success with an empty list.
                if (!sourceHolidays.Any())
                {
                    return Result<List<HolidayDto>>.Failure($"No holidays found for year {sourceYear}");
                }

                var copiedHolidays = new List<Holiday>();

                // Only recurring holidays are copied, and the copies keep IsRecurring set to true.
                foreach (var sourceHoliday in sourceHolidays.Where(h => h.IsRecurring))
                {
                    // The copy keeps month and day, so 2024-07-04 becomes 2025-07-04; a 29
                    // February source with a non-leap target year makes the DateOnly constructor
                    // throw, which the catch block logs and rethrows.
                    var targetDate = new DateOnly(targetYear, sourceHoliday.Date.Month, sourceHoliday.Date.Day);
                    
                    // Check if a holiday already exists on this date
                    var existingHoliday = await _holidayRepository.GetByDateAsync(targetDate);

                    // A target date already holding a holiday is skipped without error, keeping
                    // the one-holiday-per-date rule that CreateAsync enforces.
                    if (existingHoliday == null)
                    {
                        var newHoliday = new Holiday
                        {
                            Name = sourceHoliday.Name,
                            Description = sourceHoliday.Description,
                            Date = targetDate,
                            Year = targetYear,
                            Type = sourceHoliday.Type,
                            IsRecurring = sourceHoliday.IsRecurring,
                            IsPaid = sourceHoliday.IsPaid
                        };

                        var created = await _holidayRepository.AddAsync(newHoliday);
                        // Only holidays actually added are collected, so skipped dates do not
                        // appear in the result or the logged count.
                        copiedHolidays.Add(created);
                    }
                }

                // If three recurring holidays exist and one target date is taken, the logged count
                // and returned list hold two.
                _logger.LogInformation("Copied {Count} holidays to year {TargetYear}", copiedHolidays.Count, targetYear);

                var dtos = copiedHolidays.Select(MapToDto).ToList();
                await _unitOfWork.SaveChangesAsync();
                return Result<List<HolidayDto>>.Success(dtos);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error copying holidays from {SourceYear} to {TargetYear}", sourceYear, targetYear);
                throw;
            }
        }

        #region Helper Methods

        /// <summary>
        /// Static and stateless; it passes Type both as the enum value and as its ToString text, so
        /// the DTO carries the enum member name alongside the value.
        /// </summary>
        private static HolidayDto MapToDto(Holiday holiday)
        {
            return new HolidayDto(
                holiday.Id,
                holiday.Name,
                holiday.Description,
                holiday.Date,
                holiday.Year,
                holiday.Type,
                holiday.Type.ToString(),
                holiday.IsRecurring,
                holiday.IsPaid,
                holiday.CreatedAt
            );
        }

        #endregion
    }
}
