/*
 * Manages benefit plans and employees' enrollments in them, reporting validation and lookup
 * failures as Result failure messages rather than exceptions. Plans and enrollments come from
 * separate repositories, and each write is committed through the shared unit of work right after
 * the repository call. Rows flagged IsDeleted are treated as absent by every read and lookup here.
 * An enrollment counts as open while it is not deleted and its EndDate is null; this rule blocks
 * both deleting a plan that is in use and enrolling an employee twice in the same plan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using HRSystem.Domain.Entities;
using HRSystem.Application.Interfaces;
using HRSystem.Application.Common;
using Microsoft.Extensions.Logging;
using System.Linq.Expressions;

namespace HRSystem.Application.Services
{
    public class BenefitService : IBenefitService
    {
        /// <summary>
        /// Plan and enrollment lookups go through these two repositories, while commits go through
        /// the unit of work, so a repository change takes effect only once SaveChangesAsync runs.
        /// </summary>
        private readonly IRepository<BenefitPlan> _planRepository;
        private readonly IRepository<EmployeeBenefitEnrollment> _enrollmentRepository;

        private readonly IUnitOfWork _unitOfWork;

        public BenefitService(
            IRepository<BenefitPlan> planRepository,
            IRepository<EmployeeBenefitEnrollment> enrollmentRepository,
            ILogger<BenefitService> logger,
            IUnitOfWork unitOfWork)
        {
            _planRepository = planRepository;
            _enrollmentRepository = enrollmentRepository;
            _unitOfWork = unitOfWork;
        }

        public async Task<Result<List<BenefitPlan>>> GetPlansAsync()
        {
            var plans = await _planRepository.GetAllAsync();
            await _unitOfWork.SaveChangesAsync();
            // Deleted plans are filtered out in memory after GetAllAsync, so the list excludes
            // them even when the repository returns soft-deleted rows.
            return Result<List<BenefitPlan>>.Success(plans.Where(p => !p.IsDeleted).ToList());
        }

        public async Task<Result<BenefitPlan>> GetPlanAsync(Guid id)
        {
            var plan = await _planRepository.GetByIdAsync(id);
            
            // A missing plan and a soft-deleted plan give the same message, so callers cannot tell
            // the two apart.
            if (plan == null || plan.IsDeleted)
            {
                return Result<BenefitPlan>.Failure("Plan not found");
            }

            await _unitOfWork.SaveChangesAsync();
            return Result<BenefitPlan>.Success(plan);
        }

        public async Task<Result<BenefitPlan>> CreatePlanAsync(BenefitPlan plan)
        {
            // Checks run in order and the first failure is returned: a blank name with
            // EmployeeContribution -5 reports only the name error. Null contributions are allowed
            // and zero passes.
            if (string.IsNullOrWhiteSpace(plan.Name))
                return Result<BenefitPlan>.Failure("Plan name is required.");
            if (plan.EmployeeContribution.HasValue && plan.EmployeeContribution.Value < 0)
                return Result<BenefitPlan>.Failure("Employee contribution cannot be negative.");
            if (plan.EmployerContribution.HasValue && plan.EmployerContribution.Value < 0)
                return Result<BenefitPlan>.Failure("Employer contribution cannot be negative.");

            await _planRepository.AddAsync(plan);
            await _unitOfWork.SaveChangesAsync();
            return Result<BenefitPlan>.Success(plan);
        }

        /// <summary>
        /// The id argument, not plan.Id, selects the row, and validation runs before the lookup, so
        /// an invalid body sent for a missing id reports the validation error rather than "Plan not
        /// found".
        /// </summary>
        public async Task<Result<BenefitPlan>> UpdatePlanAsync(Guid id, BenefitPlan plan)
        {
            if (id == Guid.Empty)
            {
                return Result<BenefitPlan>.Failure("Plan ID cannot be empty");
            }

            if (string.IsNullOrWhiteSpace(plan.Name))
                return Result<BenefitPlan>.Failure("Plan name is required.");
            if (plan.EmployeeContribution.HasValue && plan.EmployeeContribution.Value < 0)
                return Result<BenefitPlan>.Failure("Employee contribution cannot be negative.");
            if (plan.EmployerContribution.HasValue && plan.EmployerContribution.Value < 0)
                return Result<BenefitPlan>.Failure("Employer contribution cannot be negative.");

            var existing = await _planRepository.GetByIdAsync(id);
            if (existing == null || existing.IsDeleted)
            {
                return Result<BenefitPlan>.Failure("Plan not found");
            }

            // Only these six fields are copied onto the stored plan; any other values on the
            // incoming object are ignored.
            existing.Name = plan.Name;
            existing.Description = plan.Description;
            existing.Provider = plan.Provider;
            existing.EmployeeContribution = plan.EmployeeContribution;
            existing.EmployerContribution = plan.EmployerContribution;
            existing.IsActive = plan.IsActive;

            await _planRepository.UpdateAsync(existing);
            await _unitOfWork.SaveChangesAsync();
            return Result<BenefitPlan>.Success(existing);
        }

        public async Task<Result<bool>> DeletePlanAsync(Guid id)
        {
            if (id == Guid.Empty)
            {
                return Result<bool>.Failure("Plan ID cannot be empty");
            }

            var benefit = await _planRepository.GetByIdAsync(id);
            if (benefit == null || benefit.IsDeleted)
            {
                return Result<bool>.Failure("Plan not found");
            }

            // Only open enrollments block deletion: a plan whose enrollments all have an EndDate
            // set can be deleted.
            var activeEnrollments = await _enrollmentRepository.FindAsync(e => 
                e.BenefitPlanId == id && !e.IsDeleted && e.EndDate == null);
                
            if (activeEnrollments.Any())
            {
                return Result<bool>.Failure("Cannot delete a benefit plan with active enrollments.");
            }

            // Deletion goes by id only after the plan has been confirmed to exist, not be deleted,
            // and have no open enrollments.
            await _planRepository.DeleteAsync(id);
            await _unitOfWork.SaveChangesAsync();
            return Result<bool>.Success(true);
        }

        public async Task<Result<EmployeeBenefitEnrollment>> EnrollAsync(Guid employeeId, Guid planId)
        {
            if (employeeId == Guid.Empty)
            {
                return Result<EmployeeBenefitEnrollment>.Failure("Employee ID cannot be empty");
            }

            if (planId == Guid.Empty)
            {
                return Result<EmployeeBenefitEnrollment>.Failure("Plan ID cannot be empty");
            }

            var plan = await _planRepository.GetByIdAsync(planId);
            if (plan == null || plan.IsDeleted) return Result<EmployeeBenefitEnrollment>.Failure("Plan not found");
            if (!plan.IsActive) return Result<EmployeeBenefitEnrollment>.Failure("Plan is not active");

            // Only an open enrollment in the same plan counts as a duplicate, so an employee whose
            // earlier enrollment in it has an EndDate can enroll again.
            var openEnrollments = await _enrollmentRepository.FindAsync(e =>
                e.EmployeeId == employeeId && e.BenefitPlanId == planId && !e.IsDeleted && e.EndDate == null);
            if (openEnrollments.Any())
                return Result<EmployeeBenefitEnrollment>.Failure("Employee is already enrolled in this plan");

            // EndDate is left unset so the new enrollment starts out open, and EnrolledDate is
            // today's UTC date, which can differ by a day from the local date near midnight.
            var enrollment = new EmployeeBenefitEnrollment
            {
                EmployeeId = employeeId,
                BenefitPlanId = planId,
                EnrolledDate = DateOnly.FromDateTime(DateTime.UtcNow)
            };

            await _enrollmentRepository.AddAsync(enrollment);
            await _unitOfWork.SaveChangesAsync();
            return Result<EmployeeBenefitEnrollment>.Success(enrollment);
        }

        public async Task<Result<List<EmployeeBenefitEnrollment>>> GetEnrollmentsByEmployeeAsync(Guid employeeId)
        {
            // Ended enrollments are included and only deleted ones are excluded; an employee with
            // no matches gets a successful result with an empty list.
            var enrollments = await _enrollmentRepository.FindAsync(e => e.EmployeeId == employeeId && !e.IsDeleted);
            await _unitOfWork.SaveChangesAsync();
            return Result<List<EmployeeBenefitEnrollment>>.Success(enrollments);
        }
    }
}
