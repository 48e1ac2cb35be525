/*
 * Exposes benefit plans and enrolments. Each action is gated by a Benefits permission and
 * delegated to IBenefitService, whose result goes through FromResult. Plans are BenefitPlan
 * entities bound straight from the body, and UpdatePlan passes the route id alongside the entity
 * instead of copying it in. Enrolling posts an employee id and a plan id together, and enrolments
 * are read back per employee.
 */
using HRSystem.Api.Filters;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace HRSystem.Api.Controllers;

/// <summary>
/// Benefit plans, and employees' enrolments in them.
/// </summary>
[Route("api/benefits")]
[Authorize]
[RequireModule("Benefits")]
public class BenefitsController : ApiControllerBase
{
    private readonly IBenefitService _benefits;

    public BenefitsController(IBenefitService benefits) => _benefits = benefits;

    [HttpGet("plans")]
    [RequirePermission("Benefits", "View")]
    public async Task<ActionResult<List<BenefitPlan>>> GetPlans() => FromResult(await _benefits.GetPlansAsync());

    [HttpGet("plans/{id:guid}")]
    [RequirePermission("Benefits", "View")]
    public async Task<ActionResult<BenefitPlan>> GetPlan(Guid id) => FromResult(await _benefits.GetPlanAsync(id));

    [HttpPost("plans")]
    [RequirePermission("Benefits", "Create")]
    public async Task<ActionResult<BenefitPlan>> CreatePlan(BenefitPlan plan) => FromResult(await _benefits.CreatePlanAsync(plan));

    [HttpPut("plans/{id:guid}")]
    [RequirePermission("Benefits", "Update")]
    public async Task<ActionResult<BenefitPlan>> UpdatePlan(Guid id, BenefitPlan plan) => FromResult(await _benefits.UpdatePlanAsync(id, plan));

    [HttpDelete("plans/{id:guid}")]
    [RequirePermission("Benefits", "Delete")]
    public async Task<ActionResult<bool>> DeletePlan(Guid id) => FromResult(await _benefits.DeletePlanAsync(id));

    /// <summary>
    /// Enrolment needs Create. It takes no route id, so both ids come from the EnrollBenefitRequest
    /// body.
    /// </summary>
    [HttpPost("enrollments")]
    [RequirePermission("Benefits", "Create")]
    public async Task<ActionResult<EmployeeBenefitEnrollment>> Enroll(EnrollBenefitRequest request) =>
        FromResult(await _benefits.EnrollAsync(request.EmployeeId, request.PlanId));

    [HttpGet("enrollments/by-employee/{employeeId:guid}")]
    [RequirePermission("Benefits", "View")]
    public async Task<ActionResult<List<EmployeeBenefitEnrollment>>> GetEnrollments(Guid employeeId) =>
        FromResult(await _benefits.GetEnrollmentsByEmployeeAsync(employeeId));
}

/// <summary>
/// Body of Enroll: which employee joins which plan.
/// </summary>
public record EnrollBenefitRequest(Guid EmployeeId, Guid PlanId);
