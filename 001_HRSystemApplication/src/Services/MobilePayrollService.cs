/*
 * Builds the employee self-service pay views from payroll entries and their runs: a summary for
 * one period, a paged payslip list, and a single payslip broken into earning and deduction lines.
 * Each public method checks its IDs, loads data through the repositories and maps entities into
 * mobile DTOs. All three share the private helpers for the period label, the payment date and the
 * status name, and the detail view also uses the payment-method helper. Bad input and missing data
 * come back as a failed Result, while unexpected exceptions are logged and rethrown. The class
 * keeps no state between calls apart from its injected dependencies.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Payroll;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;
using Microsoft.Extensions.Logging;

namespace HRSystem.Application.Services
{
    /// <summary>
    /// Mobile payroll / pay-statement service for self-service pages.
    /// </summary>
    public class MobilePayrollService : IMobilePayrollService
    {
        private readonly IPayrollEntryRepository _payrollEntryRepository;
        private readonly IEmployeeRepository _employeeRepository;
        private readonly ILogger<MobilePayrollService> _logger;
        /// <summary>
        /// Every summary carries this fixed text, whether or not a payslip exists. It is never
        /// derived from run data, although ResolvePaymentDate's estimated date also lands on day
        /// 28.
        /// </summary>
        private const string DefaultPaymentReminder = "Salaries are usually paid on the 28th of each month.";

        public MobilePayrollService(
            IPayrollEntryRepository payrollEntryRepository,
            IEmployeeRepository employeeRepository,
            ILogger<MobilePayrollService> logger)
        {
            _payrollEntryRepository = payrollEntryRepository;
            _employeeRepository = employeeRepository;
            _logger = logger;
        }

        /// <summary>
        /// When year or month is omitted, the current UTC year or month is used instead. The
        /// returned period can differ from the requested one, because an empty period falls back to
        /// the latest visible entry.
        /// </summary>
        public async Task<Result<MobilePayrollSummaryDto>> GetSummaryAsync(Guid employeeId, int? year = null, int? month = null)
        {
            _logger.LogInformation("Getting payroll summary for employee {EmployeeId}", employeeId);

            // An empty Guid is rejected before any repository call, so no lookup is made for it.
            if (employeeId == Guid.Empty)
            {
                return Result<MobilePayrollSummaryDto>.Failure("Employee ID cannot be empty");
            }

            try
            {
                var employee = await _employeeRepository.GetByIdAsync(employeeId);
                if (employee == null)
                {
                    return Result<MobilePayrollSummaryDto>.Failure($"Employee with ID '{employeeId}' not found");
                }

                // Because the clock is read in UTC, near a month boundary the default month can
                // differ from the user's local month.
                var referenceDate = DateTime.UtcNow;
                var targetYear = year ?? referenceDate.Year;
                var targetMonth = month ?? referenceDate.Month;

                // If the requested period yields nothing, a second lookup is made with no year or
                // month. The placeholder below is built only when this fallback also gives no
                // entry.
                var entry = await _payrollEntryRepository.GetLatestVisibleByEmployeeAsync(employeeId, targetYear, targetMonth)
                    ?? await _payrollEntryRepository.GetLatestVisibleByEmployeeAsync(employeeId, null, null);

                // An entry whose run is not loaded is treated like a missing entry. The
                // placeholder takes the basic salary from the employee record, shows zero totals
                // and uses "SAR" when the employee has no currency. HasPayslip false lets the
                // client tell this case apart from a real payslip.
                if (entry?.PayrollRun == null)
                {
                    return Result<MobilePayrollSummaryDto>.Success(new MobilePayrollSummaryDto(
                        PayrollRunId: null,
                        PeriodYear: targetYear,
                        PeriodMonth: targetMonth,
                        PeriodLabel: FormatPeriodLabel(targetYear, targetMonth),
                        StatusName: "No Payslip",
                        BasicSalary: employee.Salary ?? 0,
                        TotalEarnings: 0,
                        TotalDeductions: 0,
                        NetSalary: 0,
                        Currency: employee.SalaryCurrency ?? "SAR",
                        PaymentDate: null,
                        PaymentDateDisplay: null,
                        PaymentReminder: DefaultPaymentReminder,
                        HasPayslip: false));
                }

                var run = entry.PayrollRun;
                var paymentDate = ResolvePaymentDate(run);
                var statusName = ResolveStatusName(run, entry);

                // The period fields come from the run, not from targetYear and targetMonth, so
                // after the fallback the label names the payslip actually shown. The display text
                // uses a day, abbreviated month and four-digit year.
                return Result<MobilePayrollSummaryDto>.Success(new MobilePayrollSummaryDto(
                    PayrollRunId: run.Id,
                    PeriodYear: run.PeriodYear,
                    PeriodMonth: run.PeriodMonth,
                    PeriodLabel: FormatPeriodLabel(run.PeriodYear, run.PeriodMonth),
                    StatusName: statusName,
                    BasicSalary: entry.BasicSalary,
                    TotalEarnings: entry.GrossPay,
                    TotalDeductions: entry.TotalDeductions,
                    NetSalary: entry.NetPay,
                    Currency: entry.Currency,
                    PaymentDate: paymentDate,
                    PaymentDateDisplay: paymentDate.HasValue
                        ? $"Paid on {paymentDate.Value:dd MMM yyyy}"
                        : null,
                    PaymentReminder: DefaultPaymentReminder,
                    HasPayslip: true));
            }
            catch (Exception ex)
            {
                // The bare throw keeps the original stack trace, so callers receive exceptions
                // rather than a failed Result.
                _logger.LogError(ex, "Error getting payroll summary for employee {EmployeeId}", employeeId);
                throw;
            }
        }

        public async Task<Result<PagedResult<MobilePayslipListItemDto>>> GetPayslipsAsync(Guid employeeId, MobilePayslipFilterDto filter)
        {
            _logger.LogInformation("Getting payslips for employee {EmployeeId}", employeeId);

            if (employeeId == Guid.Empty)
            {
                return Result<PagedResult<MobilePayslipListItemDto>>.Failure("Employee ID cannot be empty");
            }

            try
            {
                var employee = await _employeeRepository.GetByIdAsync(employeeId);
                if (employee == null)
                {
                    return Result<PagedResult<MobilePayslipListItemDto>>.Failure($"Employee with ID '{employeeId}' not found");
                }

                // A page below 1 becomes 1. A page size outside 1 to 50 is reset to 12 rather than
                // capped: 0 or 100 gives 12, while 30 stays 30.
                var page = filter.Page < 1 ? 1 : filter.Page;
                var pageSize = filter.PageSize is < 1 or > 50 ? 12 : filter.PageSize;

                // filter.Year is optional and is passed through unchanged to narrow the list.
                var pagedResult = await _payrollEntryRepository.GetVisibleByEmployeePagedAsync(employeeId, page, pageSize, filter.Year);

                var dtos = pagedResult.Items.Select(entry =>
                {
                    // The null-forgiving operator assumes the repository returns every item with
                    // its run loaded.
                    var run = entry.PayrollRun!;
                    var paymentDate = ResolvePaymentDate(run);
                    return new MobilePayslipListItemDto(
                        PayrollRunId: run.Id,
                        PayrollEntryId: entry.Id,
                        PeriodYear: run.PeriodYear,
                        PeriodMonth: run.PeriodMonth,
                        PeriodLabel: FormatPeriodLabel(run.PeriodYear, run.PeriodMonth),
                        NetPay: entry.NetPay,
                        BasicSalary: entry.BasicSalary,
                        Currency: entry.Currency,
                        StatusName: ResolveStatusName(run, entry),
                        PaymentDate: paymentDate);
                }).ToList();

                // The total count, page and page size come from the repository result, not from
                // the clamped local values.
                return Result<PagedResult<MobilePayslipListItemDto>>.Success(
                    new PagedResult<MobilePayslipListItemDto>(dtos, pagedResult.TotalCount, pagedResult.Page, pagedResult.PageSize));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting payslips for employee {EmployeeId}", employeeId);
                throw;
            }
        }

        public async Task<Result<MobilePayslipDetailDto>> GetPayslipDetailAsync(Guid employeeId, Guid payrollRunId)
        {
            _logger.LogInformation("Getting payslip detail for employee {EmployeeId}, run {RunId}", employeeId, payrollRunId);

            if (employeeId == Guid.Empty || payrollRunId == Guid.Empty)
            {
                return Result<MobilePayslipDetailDto>.Failure("Employee and payroll run are required");
            }

            try
            {
                // The entry is looked up by the run and the employee together, so it is found only
                // if it belongs to that employee.
                var entry = await _payrollEntryRepository.GetByRunAndEmployeeAsync(payrollRunId, employeeId);
                if (entry?.PayrollRun == null)
                {
                    return Result<MobilePayslipDetailDto>.Failure("Payslip not found");
                }

                var run = entry.PayrollRun;
                // A Draft status on either the run or the entry hides the payslip, even though the
                // entry exists.
                if (run.Status == PayrollRunStatus.Draft || entry.Status == PayrollEntryStatus.Draft)
                {
                    return Result<MobilePayslipDetailDto>.Failure("Payslip is not available yet");
                }

                // These four earning lines always appear, even when an amount is zero. Only the
                // house rent line passes a second string, "HRA".
                var earnings = new List<PayStatementLineDto>
                {
                    new("Basic Salary",                null,                                                entry.BasicSalary,             false),
                    new("House Rent Allowance",        "HRA",                                               entry.HouseRentAllowance,      false),
                    new("Transport Allowance",         null,                                                entry.TransportAllowance,      false),
                    new("Special Allowance",           null,                                                entry.SpecialAllowance,        false),
                };
                // Additions are listed only when positive; zero or negative amounts are left out.
                // The conditional deduction lines below follow the same rule.
                if (entry.AdditionsAmount > 0)
                {
                    earnings.Add(new PayStatementLineDto("Bonuses / Overtime", null, entry.AdditionsAmount, false));
                }

                var deductions = new List<PayStatementLineDto>
                {
                    new("Income Tax (PAYE)",           null,                                                entry.IncomeTaxAmount,         false),
                    new("Health Insurance",            null,                                                entry.HealthInsuranceAmount,   false),
                    new("Provident Fund (PF)",         null,                                                entry.ProvidentFundAmount,     false),
                };
                if (entry.AdjustmentDeductionsAmount > 0)
                {
                    deductions.Add(new PayStatementLineDto("Other Deductions", null, entry.AdjustmentDeductionsAmount, false));
                }
                if (entry.LateDeductionAmount > 0)
                {
                    // Late and early-departure deductions get their own line with a descriptive
                    // second string, separate from other adjustment deductions.
                    deductions.Add(new PayStatementLineDto("Late / Early departure", "Attendance late and early-departure hours", entry.LateDeductionAmount, false));
                }

                var paymentDate = ResolvePaymentDate(run);
                // The payment method uses the employee loaded with the entry, which may be null.
                var paymentMethod = BuildPaymentMethod(entry.Employee);

                return Result<MobilePayslipDetailDto>.Success(new MobilePayslipDetailDto(
                    PayrollRunId: run.Id,
                    PayrollEntryId: entry.Id,
                    PeriodYear: run.PeriodYear,
                    PeriodMonth: run.PeriodMonth,
                    PeriodLabel: FormatPeriodLabel(run.PeriodYear, run.PeriodMonth),
                    StatusName: ResolveStatusName(run, entry),
                    BasicSalary: entry.BasicSalary,
                    TotalEarnings: entry.GrossPay,
                    TotalDeductions: entry.TotalDeductions,
                    NetSalary: entry.NetPay,
                    Currency: entry.Currency,
                    PeriodStart: run.PeriodStartDate ?? new DateOnly(run.PeriodYear, run.PeriodMonth, 1),
                    PeriodEnd: run.PeriodEndDate ?? new DateOnly(run.PeriodYear, run.PeriodMonth, DateTime.DaysInMonth(run.PeriodYear, run.PeriodMonth)),
                    PayPeriodDisplay: $"{run.PeriodStartDate ?? new DateOnly(run.PeriodYear, run.PeriodMonth, 1):dd MMM} - {run.PeriodEndDate ?? new DateOnly(run.PeriodYear, run.PeriodMonth, DateTime.DaysInMonth(run.PeriodYear, run.PeriodMonth)):dd MMM yyyy}",
                    PaymentDate: paymentDate,
                    PaymentDateDisplay: paymentDate?.ToString("dd MMM yyyy"),
                    PaymentMethod: paymentMethod,
                    DepartmentName: entry.Employee?.Department?.Name,
                    Earnings: earnings,
                    Deductions: deductions));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting payslip detail for employee {EmployeeId}", employeeId);
                throw;
            }
        }

        private static string FormatPeriodLabel(int year, int month)
        {
            // The DateOnly constructor throws ArgumentOutOfRangeException for a month outside 1 to
            // 12, such as a bad month passed to GetSummaryAsync. "MMMM yyyy" gives the full month
            // name and year in the current culture.
            return new DateOnly(year, month, 1).ToString("MMMM yyyy");
        }

        /// <summary>
        /// Resolve a mobile-friendly payment date for a payroll run.
        /// </summary>
        private static DateOnly? ResolvePaymentDate(PayrollRun run)
        {
            // A paid run with a recorded PaidAt uses the calendar day of that timestamp. A paid
            // run without PaidAt falls through to the estimate below.
            if (run.Status == PayrollRunStatus.Paid && run.PaidAt.HasValue)
            {
                return DateOnly.FromDateTime(run.PaidAt.Value);
            }

            if (run.Status == PayrollRunStatus.Processed
                || run.Status == PayrollRunStatus.Finalized
                || run.Status == PayrollRunStatus.Paid)
            {
                // DaysInMonth is never below 28, so this always gives day 28 of the period month.
                var day = Math.Min(28, DateTime.DaysInMonth(run.PeriodYear, run.PeriodMonth));
                return new DateOnly(run.PeriodYear, run.PeriodMonth, day);
            }

            // Any other status, such as Draft, has no payment date, so the display fields stay
            // null.
            return null;
        }

        /// <summary>
        /// Resolve a display-ready status name for a payslip.
        /// </summary>
        private static string ResolveStatusName(PayrollRun run, PayrollEntry entry)
        {
            // The checks run in priority order: Paid at either level wins first, then a Finalized
            // run, then a Processed run or a Calculated entry.
            if (run.Status == PayrollRunStatus.Paid || entry.Status == PayrollEntryStatus.Paid)
            {
                return "Paid";
            }

            if (run.Status == PayrollRunStatus.Finalized)
            {
                return "Finalized";
            }

            if (run.Status == PayrollRunStatus.Processed || entry.Status == PayrollEntryStatus.Calculated)
            {
                return "Processed";
            }

            // Any other case shows the run status's enum name as written.
            return run.Status.ToString();
        }

        private static string BuildPaymentMethod(Employee? employee)
        {
            // A missing employee or a blank bank name both give plain "Bank Transfer". Otherwise
            // the bank name is added in parentheses.
            if (employee == null)
            {
                return "Bank Transfer";
            }

            if (!string.IsNullOrWhiteSpace(employee.BankName))
            {
                return $"Bank Transfer ({employee.BankName})";
            }

            return "Bank Transfer";
        }
    }
}
