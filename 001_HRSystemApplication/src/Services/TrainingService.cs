/*
 * Manages training courses and employee enrollments over generic repositories and reports every
 * outcome as a Result rather than throwing. Course reads hide soft-deleted rows (IsDeleted).
 * Create and update reject blank titles, negative durations and titles already used by another
 * live course. A course cannot be deleted while live enrollments point at it, so those must be
 * removed first. Enrolling needs an existing employee and a live course, and a second live
 * enrollment for the same pair is refused. Completion moves an enrollment to "Completed" once.
 * Exceptions inside the try blocks are logged and returned as a Failure carrying the exception
 * message.
 */
using HRSystem.Application.Common;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using Microsoft.Extensions.Logging;

namespace HRSystem.Application.Services
{
    public class TrainingService : ITrainingService
    {
        /// <summary>
        /// Courses and enrollments share the generic repository contract, while employees use their
        /// own repository, which is only asked whether an id exists.
        /// </summary>
        private readonly IRepository<TrainingCourse> _courseRepo;
        private readonly IRepository<TrainingEnrollment> _enrollmentRepo;
        private readonly IEmployeeRepository _employeeRepository;
        private readonly ILogger<TrainingService> _logger;

        public TrainingService(
            IRepository<TrainingCourse> courseRepo,
            IRepository<TrainingEnrollment> enrollmentRepo,
            IEmployeeRepository employeeRepository,
            ILogger<TrainingService> logger)
        {
            _courseRepo = courseRepo;
            _enrollmentRepo = enrollmentRepo;
            _employeeRepository = employeeRepository;
            _logger = logger;
        }
        /// <summary>
        /// Loads every course and drops soft-deleted ones in memory; if no courses remain, the
        /// result is still Success, with an empty list.
        /// </summary>
        public async Task<Result<List<TrainingCourse>>> GetProgramsAsync()
        {
            try
            {
                var items = await _courseRepo.GetAllAsync();
                return Result<List<TrainingCourse>>.Success(items.Where(p => !p.IsDeleted).ToList());
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting courses");
                return Result<List<TrainingCourse>>.Failure($"Error: {ex.Message}");
            }
        }

        /// <summary>
        /// A missing course and a soft-deleted one give the same "Course not found" failure, so
        /// callers cannot tell them apart.
        /// </summary>
        public async Task<Result<TrainingCourse>> GetProgramAsync(Guid id)
        {
            try
            {
                var course = await _courseRepo.GetByIdAsync(id);
                if (course == null || course.IsDeleted)
                    return Result<TrainingCourse>.Failure("Course not found");

                return Result<TrainingCourse>.Success(course);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting course");
                return Result<TrainingCourse>.Failure($"Error: {ex.Message}");
            }
        }

        /// <summary>
        /// The checks run before the try, so a null program throws instead of becoming a Failure.
        /// </summary>
        public async Task<Result<TrainingCourse>> CreateProgramAsync(TrainingCourse program)
        {
            if (string.IsNullOrWhiteSpace(program.Title))
                return Result<TrainingCourse>.Failure("Title is required");
            
            // A null duration is allowed; for example 0 passes and -1 is rejected.
            if (program.DurationHours.HasValue && program.DurationHours.Value < 0)
                return Result<TrainingCourse>.Failure("Duration hours cannot be negative");

            try
            {
                // Only the incoming title is trimmed for the comparison, so " Safety " matches a
                // stored "Safety", but the program is then saved with its title as given.
                var existing = await _courseRepo.FindAsync(c => c.Title == program.Title.Trim() && !c.IsDeleted);
                if (existing.Count > 0)
                    return Result<TrainingCourse>.Failure("A course with this title already exists");

                await _courseRepo.AddAsync(program);
                return Result<TrainingCourse>.Success(program);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error creating course");
                return Result<TrainingCourse>.Failure($"Error: {ex.Message}");
            }
        }

        /// <summary>
        /// Validation mirrors CreateProgramAsync, plus an empty-id check before any repository
        /// call.
        /// </summary>
        public async Task<Result<TrainingCourse>> UpdateProgramAsync(Guid id, TrainingCourse program)
        {
            if (id == Guid.Empty)
                return Result<TrainingCourse>.Failure("Course ID cannot be empty");
            
            if (string.IsNullOrWhiteSpace(program.Title))
                return Result<TrainingCourse>.Failure("Title is required");
            
            if (program.DurationHours.HasValue && program.DurationHours.Value < 0)
                return Result<TrainingCourse>.Failure("Duration hours cannot be negative");

            try
            {
                var existing = await _courseRepo.GetByIdAsync(id);
                if (existing == null || existing.IsDeleted)
                    return Result<TrainingCourse>.Failure("Course not found");

                // Excluding the course's own id lets an update keep its current title without
                // counting as a duplicate of itself.
                var duplicate = await _courseRepo.FindAsync(c => c.Title == program.Title.Trim() && c.Id != id && !c.IsDeleted);
                if (duplicate.Count > 0)
                    return Result<TrainingCourse>.Failure("A course with this title already exists");

                // Only these five fields are copied onto the loaded entity; its id and any other
                // fields keep their stored values.
                existing.Title = program.Title;
                existing.Description = program.Description;
                existing.Provider = program.Provider;
                existing.DurationHours = program.DurationHours;
                existing.IsActive = program.IsActive;

                await _courseRepo.UpdateAsync(existing);
                return Result<TrainingCourse>.Success(existing);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error updating course");
                return Result<TrainingCourse>.Failure($"Error: {ex.Message}");
            }
        }

        public async Task<Result<bool>> DeleteProgramAsync(Guid id)
        {
            if (id == Guid.Empty)
                return Result<bool>.Failure("Course ID cannot be empty");

            try
            {
                // Existence here comes from ExistsAsync, not from the IsDeleted check the read
                // methods apply.
                if (!await _courseRepo.ExistsAsync(id))
                    return Result<bool>.Failure("Course not found");

                # region varsa silme işlemi engellenir.
                // Any enrollment that is not soft-deleted blocks deletion, including completed
                // ones, because status is not checked.
                var enrollments = await _enrollmentRepo.FindAsync(e => e.CourseId == id && !e.IsDeleted);
                if (enrollments.Count > 0)
                    return Result<bool>.Failure("Cannot delete course with active enrollments");

                await _courseRepo.DeleteAsync(id);
                return Result<bool>.Success(true);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error deleting course");
                return Result<bool>.Failure($"Error: {ex.Message}");
            }
            # endregion
        }

        /// <summary>
        /// Checks run in a fixed order, so when both ids are unknown the caller gets "Employee not
        /// found".
        /// </summary>
        public async Task<Result<TrainingEnrollment>> EnrollEmployeeAsync(Guid employeeId, Guid courseId)
        {
            if (employeeId == Guid.Empty)
                return Result<TrainingEnrollment>.Failure("Employee ID cannot be empty");
            
            if (courseId == Guid.Empty)
                return Result<TrainingEnrollment>.Failure("Course ID cannot be empty");

            try
            {
                if (!await _employeeRepository.ExistsAsync(employeeId))
                    return Result<TrainingEnrollment>.Failure("Employee not found");
                var course = await _courseRepo.GetByIdAsync(courseId);
                
                if (course == null || course.IsDeleted)
                    return Result<TrainingEnrollment>.Failure("Course not found");

                // This lookup is the only guard against duplicate enrollment; soft-deleted
                // enrollments do not count, so a pair can be enrolled again after one is removed.
                var existing = await _enrollmentRepo.FindAsync(e => e.EmployeeId == employeeId && e.CourseId == courseId && !e.IsDeleted);
                if (existing.Count > 0)
                    return Result<TrainingEnrollment>.Failure("Employee is already enrolled in this course");

                // The date is the UTC calendar day, and the "Enrolled" literal is the starting
                // status that CompleteTrainingAsync later replaces.
                var record = new TrainingEnrollment
                {
                    EmployeeId = employeeId,
                    CourseId = courseId,
                    EnrolledDate = DateOnly.FromDateTime(DateTime.UtcNow),
                    Status = "Enrolled"
                };
                
                await _enrollmentRepo.AddAsync(record);
                return Result<TrainingEnrollment>.Success(record);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error enrolling employee");
                return Result<TrainingEnrollment>.Failure($"Error: {ex.Message}");
            }
        }

        /// <summary>
        /// Works only on a live enrollment found by id and changes it in place before saving.
        /// </summary>
        public async Task<Result<TrainingEnrollment>> CompleteTrainingAsync(Guid enrollmentId)
        {
            if (enrollmentId == Guid.Empty)
                return Result<TrainingEnrollment>.Failure("Enrollment ID cannot be empty");

            try
            {
                var record = await _enrollmentRepo.GetByIdAsync(enrollmentId);
                if (record == null || record.IsDeleted)
                    return Result<TrainingEnrollment>.Failure("Enrollment not found");

                // Only an exact, case-sensitive "Completed" is rejected; any other status,
                // including "Enrolled", moves on to completion.
                if (record.Status == "Completed")
                    return Result<TrainingEnrollment>.Failure("Training is already completed");

                // Status and completion date are set together before the single UpdateAsync call,
                // so they are saved together.
                record.Status = "Completed";
                record.CompletionDate = DateOnly.FromDateTime(DateTime.UtcNow);
                await _enrollmentRepo.UpdateAsync(record);
                
                return Result<TrainingEnrollment>.Success(record);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error completing training");
                return Result<TrainingEnrollment>.Failure($"Error: {ex.Message}");
            }
        }
    }
}
