/*
 * Benefit plan create, read, update and delete on domain entities, plus enrolling an employee in a
 * plan and listing that employee's enrollments.
 */
using HRSystem.Application.Common;
using HRSystem.Domain.Entities;
using System.Threading.Tasks;

namespace HRSystem.Application.Interfaces;

public interface IBenefitService
{
    Task<Result<List<BenefitPlan>>> GetPlansAsync();
    Task<Result<BenefitPlan>> GetPlanAsync(Guid id);
    Task<Result<BenefitPlan>> CreatePlanAsync(BenefitPlan plan);
    Task<Result<BenefitPlan>> UpdatePlanAsync(Guid id, BenefitPlan plan);
    Task<Result<bool>> DeletePlanAsync(Guid id);
    
    /// <summary>
    /// Enrollment takes the employee id first, then the plan id.
    /// </summary>
    Task<Result<EmployeeBenefitEnrollment>> EnrollAsync(Guid employeeId, Guid planId);
    Task<Result<List<EmployeeBenefitEnrollment>>> GetEnrollmentsByEmployeeAsync(Guid employeeId);
}
