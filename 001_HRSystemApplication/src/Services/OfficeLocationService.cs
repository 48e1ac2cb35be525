/*
 * Manages office locations (a name, an optional address, coordinates and a radius in meters, plus
 * active and default flags) by checking input, calling the location repository and returning
 * entities mapped to DTOs inside a Result. Input problems and missing records come back as failed
 * Results. Repository exceptions are logged and rethrown. Each method that reaches the repository
 * and succeeds calls SaveChangesAsync on the unit of work after its repository calls, reads
 * included. Create and update share one coordinate and radius check, and every public method
 * shares a single entity-to-DTO mapping.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Attendance;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using Microsoft.Extensions.Logging;

namespace HRSystem.Application.Services;

public class OfficeLocationService : IOfficeLocationService
{
    private readonly IOfficeLocationRepository _officeLocationRepository;
    private readonly ILogger<OfficeLocationService> _logger;
    /// <summary>
    /// Every success path that touches the repository finishes with SaveChangesAsync on this unit
    /// of work, after all repository calls for that operation have run.
    /// </summary>
    private readonly IUnitOfWork _unitOfWork;

    public OfficeLocationService(
        IOfficeLocationRepository officeLocationRepository,
        ILogger<OfficeLocationService> logger,
        IUnitOfWork unitOfWork)
    {
        _officeLocationRepository = officeLocationRepository;
        _logger = logger;
        _unitOfWork = unitOfWork;
    }

    public async Task<Result<OfficeLocationDto>> GetByIdAsync(Guid id)
    {
        _logger.LogInformation("Getting office location {LocationId}", id);

        // An empty Guid is turned away before any repository call, so it costs no database work
        // and is not logged as an error.
        if (id == Guid.Empty)
        {
            return Result<OfficeLocationDto>.Failure("Office location ID cannot be empty");
        }

        try
        {
            var location = await _officeLocationRepository.GetByIdAsync(id);
            if (location is null)
            {
                return Result<OfficeLocationDto>.Failure($"Office location with ID '{id}' not found");
            }

            await _unitOfWork.SaveChangesAsync();
            return Result<OfficeLocationDto>.Success(MapToDto(location));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting office location {LocationId}", id);
            // The bare throw keeps the original stack trace. Callers therefore get a failed Result
            // only for validation or not-found cases, and an exception for anything else.
            throw;
        }
    }

    public async Task<Result<List<OfficeLocationDto>>> GetActiveAsync()
    {
        _logger.LogInformation("Getting active office locations");

        try
        {
            var locations = await _officeLocationRepository.GetActiveAsync();
            await _unitOfWork.SaveChangesAsync();
            // If the repository returns no active locations, this still succeeds, with an empty
            // list.
            return Result<List<OfficeLocationDto>>.Success(locations.Select(MapToDto).ToList());
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting active office locations");
            throw;
        }
    }

    public async Task<Result<PagedResult<OfficeLocationDto>>> GetPagedAsync(
        int page = 1,
        int pageSize = 20,
        string? searchTerm = null)
    {
        _logger.LogInformation("Getting paged office locations");

        try
        {
            // Out-of-range values are replaced, not rejected. Page 0 becomes 1. A pageSize of 0 or
            // 150 falls back to 20 rather than being capped at 100.
            if (page < 1) page = 1;
            if (pageSize < 1 || pageSize > 100) pageSize = 20;

            var paged = await _officeLocationRepository.GetPagedAsync(page, pageSize, searchTerm);
            var items = paged.Items.Select(MapToDto).ToList();
            await _unitOfWork.SaveChangesAsync();

            return Result<PagedResult<OfficeLocationDto>>.Success(
                new PagedResult<OfficeLocationDto>(items, paged.TotalCount, paged.Page, paged.PageSize));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting paged office locations");
            throw;
        }
    }

    public async Task<Result<OfficeLocationDto>> CreateAsync(CreateOfficeLocationDto dto)
    {
        _logger.LogInformation("Creating office location {Name}", dto.Name);

        // Validation runs outside the try block, so a bad coordinate or radius returns a failure
        // without touching the repository or logging an error.
        var validationError = ValidateCoordinates(dto.Latitude, dto.Longitude, dto.RadiusMeters);
        if (validationError is not null)
        {
            return Result<OfficeLocationDto>.Failure(validationError);
        }

        try
        {
            if (dto.IsDefault)
            {
                // Called with no id and before the new entity exists. UpdateAsync instead passes
                // the id of the location being edited.
                await _officeLocationRepository.ClearDefaultFlagsAsync();
            }

            var location = new OfficeLocation
            {
                Name = dto.Name.Trim(),
                Address = string.IsNullOrWhiteSpace(dto.Address) ? null : dto.Address.Trim(),
                Latitude = dto.Latitude,
                Longitude = dto.Longitude,
                RadiusMeters = dto.RadiusMeters,
                IsActive = dto.IsActive,
                IsDefault = dto.IsDefault
            };

            var saved = await _officeLocationRepository.AddAsync(location);
            _logger.LogInformation("Office location created: {LocationId}", saved.Id);

            await _unitOfWork.SaveChangesAsync();
            // Maps the entity returned by AddAsync rather than the local object, so the DTO
            // carries whatever Id and timestamps that call produced.
            return Result<OfficeLocationDto>.Success(MapToDto(saved));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error creating office location {Name}", dto.Name);
            throw;
        }
    }

    public async Task<Result<OfficeLocationDto>> UpdateAsync(UpdateOfficeLocationDto dto)
    {
        _logger.LogInformation("Updating office location {LocationId}", dto.Id);

        if (dto.Id == Guid.Empty)
        {
            return Result<OfficeLocationDto>.Failure("Office location ID cannot be empty");
        }

        var validationError = ValidateCoordinates(dto.Latitude, dto.Longitude, dto.RadiusMeters);
        if (validationError is not null)
        {
            return Result<OfficeLocationDto>.Failure(validationError);
        }

        try
        {
            var location = await _officeLocationRepository.GetByIdAsync(dto.Id);
            if (location is null)
            {
                return Result<OfficeLocationDto>.Failure($"Office location with ID '{dto.Id}' not found");
            }

            if (dto.IsDefault)
            {
                // Runs only when the update asks for the default flag. When dto.IsDefault is false
                // nothing is cleared, and this location just has its own flag set to false below.
                await _officeLocationRepository.ClearDefaultFlagsAsync(dto.Id);
            }

            // Every editable field is overwritten from the DTO, so this is a full replacement. An
            // update sent without an address clears the stored one.
            location.Name = dto.Name.Trim();
            location.Address = string.IsNullOrWhiteSpace(dto.Address) ? null : dto.Address.Trim();
            location.Latitude = dto.Latitude;
            location.Longitude = dto.Longitude;
            location.RadiusMeters = dto.RadiusMeters;
            location.IsActive = dto.IsActive;
            location.IsDefault = dto.IsDefault;

            await _officeLocationRepository.UpdateAsync(location);
            _logger.LogInformation("Office location updated: {LocationId}", location.Id);

            await _unitOfWork.SaveChangesAsync();
            return Result<OfficeLocationDto>.Success(MapToDto(location));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating office location {LocationId}", dto.Id);
            throw;
        }
    }

    public async Task<Result<bool>> DeleteAsync(Guid id)
    {
        _logger.LogInformation("Deleting office location {LocationId}", id);

        if (id == Guid.Empty)
        {
            return Result<bool>.Failure("Office location ID cannot be empty");
        }

        try
        {
            // Looking the record up first means an unknown id gives a not-found failure instead of
            // reaching the repository's delete.
            var location = await _officeLocationRepository.GetByIdAsync(id);
            if (location is null)
            {
                return Result<bool>.Failure($"Office location with ID '{id}' not found");
            }

            await _officeLocationRepository.DeleteAsync(id);
            _logger.LogInformation("Office location deleted: {LocationId}", id);

            await _unitOfWork.SaveChangesAsync();
            return Result<bool>.Success(true);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting office location {LocationId}", id);
            throw;
        }
    }

    private static string? ValidateCoordinates(double latitude, double longitude, double radiusMeters)
    {
        // Bounds are inclusive and checked in order, and only the first failing message is
        // returned. A latitude of 91 with a radius of 5 reports only the latitude. Latitude 90,
        // longitude -180 and radius 10 all pass.
        if (latitude < -90 || latitude > 90)
        {
            return "Latitude must be between -90 and 90";
        }

        if (longitude < -180 || longitude > 180)
        {
            return "Longitude must be between -180 and 180";
        }

        if (radiusMeters < 10 || radiusMeters > 50000)
        {
            return "Radius must be between 10 and 50000 meters";
        }

        // A null result means valid. Both callers treat any non-null string as the failure
        // message.
        return null;
    }

    private static OfficeLocationDto MapToDto(OfficeLocation location)
    {
        // Arguments are positional, so their order must match the OfficeLocationDto constructor.
        // Swapping Latitude and Longitude here would compile silently.
        return new OfficeLocationDto(
            location.Id,
            location.Name,
            location.Address,
            location.Latitude,
            location.Longitude,
            location.RadiusMeters,
            location.IsActive,
            location.IsDefault,
            location.CreatedAt,
            location.UpdatedAt
        );
    }
}
