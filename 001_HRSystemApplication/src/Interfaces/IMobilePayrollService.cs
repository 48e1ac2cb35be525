/*
 * Declares the mobile payroll reads for one employee: a summary for an optional year and month, a
 * paged payslip list, and one payslip's detail.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Payroll;

namespace HRSystem.Application.Interfaces;

public interface IMobilePayrollService
{
    Task<Result<MobilePayrollSummaryDto>> GetSummaryAsync(
        Guid employeeId,
        int? year = null,
        int? month = null);

    Task<Result<PagedResult<MobilePayslipListItemDto>>> GetPayslipsAsync(
        Guid employeeId,
        MobilePayslipFilterDto filter);

    /// <summary>
    /// A payslip is looked up by payroll run id together with the employee id.
    /// </summary>
    Task<Result<MobilePayslipDetailDto>> GetPayslipDetailAsync(
        Guid employeeId,
        Guid payrollRunId);
}
