/*
 * Decides whether a failure came from a duplicate leave-balance row. It walks the exception and
 * each inner exception, matching either the unique index name or the table name together with
 * "duplicate key", ignoring case.
 */
namespace HRSystem.Application.Common;

public static class LeaveBalanceConcurrency
{
    public static bool IsConcurrentCreate(Exception ex)
    {
        for (var current = ex; current != null; current = current.InnerException)
        {
            var message = current.Message;
            if (message.Contains("IX_EmployeeLeaveBalances_EmployeeId_Category_Year", StringComparison.OrdinalIgnoreCase))
                return true;

            if (message.Contains("EmployeeLeaveBalances", StringComparison.OrdinalIgnoreCase)
                && message.Contains("duplicate key", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }
}
