/*
 * Manages training courses, called programs in these method names, and enrollments, passing domain
 * entities rather than DTOs, with each operation returning a Result.
 */
using HRSystem.Application.Common;
using HRSystem.Domain.Entities;

namespace HRSystem.Application.Interfaces;

public interface ITrainingService
{
    Task<Result<List<TrainingCourse>>> GetProgramsAsync();
    Task<Result<TrainingCourse>> GetProgramAsync(Guid id);
    Task<Result<TrainingCourse>> CreateProgramAsync(TrainingCourse program);
    Task<Result<TrainingCourse>> UpdateProgramAsync(Guid id, TrainingCourse program);
    Task<Result<bool>> DeleteProgramAsync(Guid id);

    /// <summary>
    /// Enrollment links an employee to a course, while completion identifies the enrollment by its
    /// own id.
    /// </summary>
    Task<Result<TrainingEnrollment>> EnrollEmployeeAsync(Guid employeeId, Guid courseId);
    Task<Result<TrainingEnrollment>> CompleteTrainingAsync(Guid enrollmentId);
}
