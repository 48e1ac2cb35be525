/*
 * Serves the company event calendar. Read methods fetch events from the event repository and map
 * them to full or list DTOs. Create, update and delete validate input, change the Event entity and
 * its participant collection, and commit through the unit of work. Expected problems such as bad
 * input or an unknown ID come back as Result failures, while unexpected exceptions are logged and
 * rethrown. After each change a General notification is sent through NotifyAsync, which swallows
 * its own errors so that a notification problem does not fail the surrounding operation.
 */
using HRSystem.Application.Common;
using HRSystem.Application.Interfaces;
using HRSystem.Application.DTOs;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;
using Microsoft.Extensions.Logging;

namespace HRSystem.Application.Services
{
    /// <summary>
    /// Event service implementation for the company event calendar
    /// </summary>
    public class EventService : IEventService
    {
        private readonly IEventRepository _eventRepository;
        private readonly INotificationService _notificationService;
        private readonly ILogger<EventService> _logger;
        /// <summary>
        /// Commits pending changes. Each public method calls SaveChangesAsync on its successful
        /// path, the read-only ones included, after its repository work.
        /// </summary>
        private readonly IUnitOfWork _unitOfWork;

        public EventService(
            IEventRepository eventRepository,
            INotificationService notificationService,
            ILogger<EventService> logger,
            IUnitOfWork unitOfWork)
        {
            _eventRepository = eventRepository;
            _notificationService = notificationService;
            _logger = logger;
            _unitOfWork = unitOfWork;
        }

        /// <summary>
        /// A missing event is reported as a failure Result rather than an exception. An empty Guid
        /// is not rejected up front here; it simply goes to the lookup.
        /// </summary>
        public async Task<Result<EventDto>> GetByIdAsync(Guid id)
        {
            _logger.LogInformation("Getting event: {EventId}", id);

            try
            {
                var ev = await _eventRepository.GetByIdAsync(id);
                if (ev == null)
                {
                    return Result<EventDto>.Failure($"Event with ID {id} not found");
                }

                await _unitOfWork.SaveChangesAsync();
                return Result<EventDto>.Success(MapToDto(ev));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting event: {EventId}", id);
                // A bare throw rethrows with the original stack trace, so callers still see the
                // underlying exception after it has been logged.
                throw;
            }
        }

        public async Task<Result<PagedResult<EventListDto>>> GetPagedAsync(EventFilterDto filter)
        {
            _logger.LogInformation("Getting paged events");

            try
            {
                var result = await _eventRepository.GetPagedAsync(filter);
                
                // Only the items are remapped. TotalCount, Page and PageSize are copied from the
                // repository's page unchanged, so a page of 3 items out of 45 keeps TotalCount 45.
                var dtos = result.Items.Select(MapToListDto).ToList();
                var pagedResult = new PagedResult<EventListDto>(
                    dtos,
                    result.TotalCount,
                    result.Page,
                    result.PageSize
                );

                await _unitOfWork.SaveChangesAsync();
                return Result<PagedResult<EventListDto>>.Success(pagedResult);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting paged events");
                throw;
            }
        }

        /// <summary>
        /// A null departmentId is forwarded as is, and the repository decides how it affects the
        /// range query.
        /// </summary>
        public async Task<Result<List<EventListDto>>> GetByDateRangeAsync(DateTime startDate, DateTime endDate, Guid? departmentId = null)
        {
            _logger.LogInformation(
                "Getting events from {StartDate} to {EndDate} for department {DepartmentId}",
                startDate,
                endDate,
                departmentId);

            try
            {
                var events = await _eventRepository.GetByDateRangeAsync(startDate, endDate, departmentId);
                
                var dtos = events.Select(MapToListDto).ToList();
                await _unitOfWork.SaveChangesAsync();
                return Result<List<EventListDto>>.Success(dtos);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting events by date range");
                throw;
            }
        }

        /// <summary>
        /// The count, 10 when omitted, is passed straight to the repository, which decides what
        /// counts as upcoming.
        /// </summary>
        public async Task<Result<List<EventListDto>>> GetUpcomingAsync(int count = 10)
        {
            _logger.LogInformation("Getting upcoming {Count} events", count);

            try
            {
                var events = await _eventRepository.GetUpcomingAsync(count);
                
                var dtos = events.Select(MapToListDto).ToList();
                await _unitOfWork.SaveChangesAsync();
                return Result<List<EventListDto>>.Success(dtos);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting upcoming events");
                throw;
            }
        }

        public async Task<Result<List<EventListDto>>> GetByDepartmentAsync(Guid departmentId)
        {
            _logger.LogInformation("Getting events for department: {DepartmentId}", departmentId);

            try
            {
                var events = await _eventRepository.GetByDepartmentAsync(departmentId);
                
                var dtos = events.Select(MapToListDto).ToList();
                await _unitOfWork.SaveChangesAsync();
                return Result<List<EventListDto>>.Success(dtos);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting events for department: {DepartmentId}", departmentId);
                throw;
            }
        }

        /// <summary>
        /// Checks run in order and the first failed rule is returned before any repository call.
        /// For example, a blank title with reversed dates reports only the title error.
        /// </summary>
        public async Task<Result<EventDto>> CreateAsync(CreateEventDto dto, Guid? createdByUserId = null)
        {
            _logger.LogInformation("Creating event: {EventTitle}", dto.Title);

            // Validate input
            if (string.IsNullOrWhiteSpace(dto.Title))
            {
                return Result<EventDto>.Failure("Event title is required");
            }

            // Equal start and end times are rejected too, so an event must last longer than zero.
            if (dto.EndDate <= dto.StartDate)
            {
                return Result<EventDto>.Failure("End date must be after start date");
            }

            // A department is optional: null passes, but a value that is present and equal to
            // Guid.Empty is refused.
            if (dto.DepartmentId.HasValue && dto.DepartmentId.Value == Guid.Empty)
            {
                return Result<EventDto>.Failure("Department ID cannot be empty");
            }

            try
            {
                var ev = new Event
                {
                    Title = dto.Title,
                    Description = dto.Description,
                    StartDate = dto.StartDate,
                    EndDate = dto.EndDate,
                    Location = dto.Location,
                    Type = dto.Type,
                    IsAllDay = dto.IsAllDay,
                    IsRecurring = dto.IsRecurring,
                    RecurrencePattern = dto.RecurrencePattern,
                    Color = dto.Color,
                    EmailNotification = dto.EmailNotification,
                    PushNotification = dto.PushNotification,
                    DepartmentId = dto.DepartmentId,
                    CreatedByUserId = createdByUserId
                };

                // Runs before AddAsync, so the participant rows are already in the entity's
                // collection when it is handed to the repository.
                SyncParticipants(ev, dto.ParticipantEmployeeIds);

                await _eventRepository.AddAsync(ev);
                // The event is saved before the notification refers to ev.Id and before it is
                // reloaded.
                await _unitOfWork.SaveChangesAsync();

                _logger.LogInformation("Event created successfully: {EventId}", ev.Id);

                await NotifyAsync("Event Created", $"Event '{ev.Title}' has been scheduled.", NotificationType.General, ev.Id, "Event");

                // Reloads the event so the DTO can include related data such as the department
                // name and participant employees. If the reload yields null, the in-memory entity
                // is mapped instead, and any navigation left unloaded maps to null or empty names.
                return Result<EventDto>.Success(MapToDto(await _eventRepository.GetByIdAsync(ev.Id) ?? ev));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error creating event: {EventTitle}", dto.Title);
                throw;
            }
        }

        public async Task<Result<EventDto>> UpdateAsync(UpdateEventDto dto)
        {
            _logger.LogInformation("Updating event: {EventId}", dto.Id);

            // Validate input
            if (dto.Id == Guid.Empty)
            {
                return Result<EventDto>.Failure("Event ID cannot be empty");
            }

            if (string.IsNullOrWhiteSpace(dto.Title))
            {
                return Result<EventDto>.Failure("Event title is required");
            }

            if (dto.EndDate <= dto.StartDate)
            {
                return Result<EventDto>.Failure("End date must be after start date");
            }

            if (dto.DepartmentId.HasValue && dto.DepartmentId.Value == Guid.Empty)
            {
                return Result<EventDto>.Failure("Department ID cannot be empty");
            }

            try
            {
                var ev = await _eventRepository.GetByIdAsync(dto.Id);
                if (ev == null)
                {
                    return Result<EventDto>.Failure($"Event with ID {dto.Id} not found");
                }

                // Every editable field is overwritten from the DTO, so an optional value left null
                // in the request, such as Description, replaces the stored value instead of
                // keeping it.
                ev.Title = dto.Title;
                ev.Description = dto.Description;
                ev.StartDate = dto.StartDate;
                ev.EndDate = dto.EndDate;
                ev.Location = dto.Location;
                ev.Type = dto.Type;
                ev.IsAllDay = dto.IsAllDay;
                ev.IsRecurring = dto.IsRecurring;
                ev.RecurrencePattern = dto.RecurrencePattern;
                ev.Color = dto.Color;
                ev.EmailNotification = dto.EmailNotification;
                ev.PushNotification = dto.PushNotification;
                // IsActive is set only here; CreateAsync leaves it at the entity's default.
                ev.IsActive = dto.IsActive;
                ev.DepartmentId = dto.DepartmentId;

                // Reconciles participants on the loaded entity. Rows for kept employees stay, rows
                // for employees not listed are removed, and new IDs are added.
                SyncParticipants(ev, dto.ParticipantEmployeeIds);

                await _eventRepository.UpdateAsync(ev);

                _logger.LogInformation("Event updated successfully: {EventId}", dto.Id);

                await NotifyAsync("Event Updated", $"Event '{ev.Title}' has been updated.", NotificationType.General, ev.Id, "Event");

                // The reload runs before SaveChangesAsync, so the DTO is built from what the
                // repository returns at that point. If it returns null, the edited entity is used.
                var updated = await _eventRepository.GetByIdAsync(ev.Id) ?? ev;
                await _unitOfWork.SaveChangesAsync();
                return Result<EventDto>.Success(MapToDto(updated));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error updating event: {EventId}", dto.Id);
                throw;
            }
        }

        public async Task<Result<bool>> DeleteAsync(Guid id)
        {
            _logger.LogInformation("Deleting event: {EventId}", id);

            if (id == Guid.Empty)
            {
                return Result<bool>.Failure("Event ID cannot be empty");
            }

            try
            {
                // The event is loaded first, both to report an unknown ID as a failure and to keep
                // its Title for the notification text after the delete.
                var ev = await _eventRepository.GetByIdAsync(id);
                if (ev == null)
                {
                    return Result<bool>.Failure($"Event with ID {id} not found");
                }

                await _eventRepository.DeleteAsync(id);

                _logger.LogInformation("Event deleted successfully: {EventId}", id);

                // No related entity ID or type is passed, so this notification does not point at
                // the removed event.
                await NotifyAsync("Event Deleted", $"Event '{ev.Title}' has been deleted.", NotificationType.General);

                await _unitOfWork.SaveChangesAsync();

                return Result<bool>.Success(true);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error deleting event: {EventId}", id);
                throw;
            }
        }

        /// <summary>
        /// Wraps notification creation so that any exception is logged and swallowed, and the
        /// caller carries on. Every caller here leaves userId null, and the fifth argument of
        /// CreateNotificationDto is always null.
        /// </summary>
        private async Task NotifyAsync(string title, string message, NotificationType type, Guid? relatedEntityId = null, string? relatedEntityType = null, Guid? userId = null)
        {
            try
            {
                await _notificationService.CreateAsync(new DTOs.Notification.CreateNotificationDto(
                    userId,
                    title,
                    message,
                    type,
                    null,
                    relatedEntityType,
                    relatedEntityId));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to create notification: {Title}", title);
            }
        }

        /// <summary>
        /// Builds the full view. Type is sent both as the enum value and as its member name.
        /// Participants are ordered by employee first name, then last name. A participant without a
        /// loaded Employee has null keys, which the default string comparer sorts first.
        /// </summary>
        private static EventDto MapToDto(Event e) => new(
            e.Id,
            e.Title,
            e.Description,
            e.StartDate,
            e.EndDate,
            e.Location,
            e.Type,
            e.Type.ToString(),
            e.IsAllDay,
            e.IsRecurring,
            e.RecurrencePattern,
            e.Color,
            e.EmailNotification,
            e.PushNotification,
            e.IsActive,
            e.DepartmentId,
            e.Department?.Name,
            e.Participants
                .OrderBy(p => p.Employee?.FirstName)
                .ThenBy(p => p.Employee?.LastName)
                .Select(MapParticipant)
                .ToList(),
            e.CreatedByUserId,
            e.CreatedAt,
            e.UpdatedAt
        );

        /// <summary>
        /// The list view carries only the number of participants, not their details, so it needs no
        /// Employee data. Department name is null when no Department is loaded.
        /// </summary>
        private static EventListDto MapToListDto(Event e) => new(
            e.Id,
            e.Title,
            e.StartDate,
            e.EndDate,
            e.Type,
            e.Type.ToString(),
            e.IsAllDay,
            e.Color,
            e.DepartmentId,
            e.Department?.Name,
            e.Participants.Count
        );

        /// <summary>
        /// A participant without a loaded Employee maps to an empty name and code but a null
        /// department name.
        /// </summary>
        private static EventParticipantDto MapParticipant(EventParticipant participant) => new(
            participant.EmployeeId,
            participant.Employee?.FullName ?? string.Empty,
            participant.Employee?.EmployeeCode ?? string.Empty,
            participant.Employee?.Department?.Name
        );

        /// <summary>
        /// Updates the collection in place rather than replacing it. Empty GUIDs and duplicates are
        /// dropped from the request, and a null list counts as empty, which removes every
        /// participant. Rows not requested are removed, then requested IDs not yet present are
        /// added as new rows carrying only EmployeeId. For example, existing {A, B} with request
        /// {B, C, C, Guid.Empty} removes A, keeps B's row and adds one row for C.
        /// </summary>
        private static void SyncParticipants(Event ev, IReadOnlyCollection<Guid>? participantEmployeeIds)
        {
            var requestedIds = participantEmployeeIds?
                .Where(id => id != Guid.Empty)
                .Distinct()
                .ToHashSet() ?? new HashSet<Guid>();

            // ToList takes a snapshot of the rows to remove, so the collection is not changed
            // while it is being enumerated.
            foreach (var existing in ev.Participants.Where(p => !requestedIds.Contains(p.EmployeeId)).ToList())
            {
                ev.Participants.Remove(existing);
            }

            // Built after the removals, so only surviving rows count as already present and no
            // employee is added twice.
            var existingIds = ev.Participants.Select(p => p.EmployeeId).ToHashSet();
            foreach (var employeeId in requestedIds.Where(id => !existingIds.Contains(id)))
            {
                ev.Participants.Add(new EventParticipant
                {
                    EmployeeId = employeeId
                });
            }
        }
    }
}
