/*
 * Serves training courses and enrolments under api/training through ITrainingService. The routes
 * say courses, while the service methods say Program. Course actions bind the TrainingCourse
 * entity itself from the body and return it, with no separate DTO. The class needs a signed-in
 * user and the Training module, and each action adds a Training permission.
 */
using HRSystem.Api.Filters;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace HRSystem.Api.Controllers;

/// <summary>
/// Training courses, employees' enrolments in them and their completion.
/// </summary>
[Route("api/training")]
[Authorize]
[RequireModule("Training")]
public class TrainingController : ApiControllerBase
{
    /// <summary>
    /// The one service behind every action.
    /// </summary>
    private readonly ITrainingService _training;

    public TrainingController(ITrainingService training) => _training = training;

    [HttpGet("courses")]
    [RequirePermission("Training", "View")]
    public async Task<ActionResult<List<TrainingCourse>>> GetCourses() => FromResult(await _training.GetProgramsAsync());

    [HttpGet("courses/{id:guid}")]
    [RequirePermission("Training", "View")]
    public async Task<ActionResult<TrainingCourse>> GetCourse(Guid id) => FromResult(await _training.GetProgramAsync(id));

    /// <summary>
    /// The request body is bound straight to the TrainingCourse entity, so its JSON shape is the
    /// entity's shape.
    /// </summary>
    [HttpPost("courses")]
    [RequirePermission("Training", "Create")]
    public async Task<ActionResult<TrainingCourse>> CreateCourse(TrainingCourse course) => FromResult(await _training.CreateProgramAsync(course));

    /// <summary>
    /// id and the body are passed separately; the body's own Id is not overwritten here, unlike the
    /// with pattern in other controllers.
    /// </summary>
    [HttpPut("courses/{id:guid}")]
    [RequirePermission("Training", "Update")]
    public async Task<ActionResult<TrainingCourse>> UpdateCourse(Guid id, TrainingCourse course) =>
        FromResult(await _training.UpdateProgramAsync(id, course));

    [HttpDelete("courses/{id:guid}")]
    [RequirePermission("Training", "Delete")]
    public async Task<ActionResult<bool>> DeleteCourse(Guid id) => FromResult(await _training.DeleteProgramAsync(id));

    /// <summary>
    /// Both ids come from the body record, and the answer is the new enrolment entity.
    /// </summary>
    [HttpPost("enrollments")]
    [RequirePermission("Training", "Create")]
    public async Task<ActionResult<TrainingEnrollment>> Enroll(EnrollTrainingRequest request) =>
        FromResult(await _training.EnrollEmployeeAsync(request.EmployeeId, request.CourseId));

    /// <summary>
    /// id names an enrolment, not a course.
    /// </summary>
    [HttpPost("enrollments/{id:guid}/complete")]
    [RequirePermission("Training", "Update")]
    public async Task<ActionResult<TrainingEnrollment>> Complete(Guid id) => FromResult(await _training.CompleteTrainingAsync(id));
}

/// <summary>
/// Body for Enroll; both ids are required by the record's constructor.
/// </summary>
public record EnrollTrainingRequest(Guid EmployeeId, Guid CourseId);
