/*
 * Domain event carrying a payroll run's id, its period and its total net pay; OccurredAt is
 * stamped in UTC at construction.
 */
using HRSystem.Domain.Common;

namespace HRSystem.Application.Common;

public record PayrollRunFinalizedEvent(
    Guid PayrollRunId,
    int PeriodYear,
    int PeriodMonth,
    decimal TotalNetPay) : IDomainEvent
{
    public DateTime OccurredAt { get; } = DateTime.UtcNow;
}
