/*
 * Reports whether an attendance period can go to payroll, with counts and a reason.
 */
namespace HRSystem.Application.DTOs.Attendance;

public record SendToPayrollEligibilityDto(
    bool PeriodIsValid,
    string? PeriodError,
    int ApprovedCount,
    bool CanSend,
    int PendingExceptionCount = 0,
    int UnapprovedTimesheetCount = 0,
    string? BlockingReason = null);
