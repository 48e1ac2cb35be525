/*
 * Kinds of notification, from general and system alerts to leave, payment, payroll and performance
 * updates, each pinned to a number from zero to seventeen.
 */
namespace HRSystem.Domain.Enums;

public enum NotificationType
{
    General = 0,
    System = 1,
    SystemAlert = 2,
    SystemUpdate = 3,
    InfoAlert = 4,
    Employee = 5,
    EmployeeUpdated = 6,
    Department = 7,
    Attendance = 8,
    Permission = 9,
    LeaveApproved = 10,
    LeaveRejected = 11,
    RequestPending = 12,
    PaymentUpdate = 13,
    PayrollDue = 14,
    PerformanceUpdate = 15,
    HRNotification = 16,
    Release = 17,
}
