/*
 * A sign-in account, optionally tied to an employee, with soft deletion, role links and lockout
 * state. The two login methods update FailedLoginAttempts, LockoutEnd and LastLoginAt. IsLockedOut
 * reads LockoutEnd against the current UTC time.
 */
using HRSystem.Domain.Common;

namespace HRSystem.Domain.Entities;

public class User : BaseEntity
{
    public string? Email { get; set; }
    public string? EmployeeCode { get; set; }
    public string? PhoneNumber { get; set; }
    public string PasswordHash { get; set; } = string.Empty;
    public Guid? EmployeeId { get; set; }
    public Employee? Employee { get; set; }
    public bool IsActive { get; set; } = true;
    public bool IsDeleted { get; set; }
    public DateTime? DeletedAt { get; set; }
    public int FailedLoginAttempts { get; set; }
    public DateTime? LockoutEnd { get; set; }
    public DateTime? LastLoginAt { get; set; }
    public ICollection<UserRole> UserRoles { get; set; } = new List<UserRole>();

    /// <summary>The employee's name, or the sign-in e-mail of an account with no employee.</summary>
    public string FullName => Employee?.FullName ?? Email ?? string.Empty;

    /// <summary>
    /// This returns false once LockoutEnd has passed, so a lockout lapses with no reset call.
    /// </summary>
    public bool IsLockedOut() => LockoutEnd.HasValue && LockoutEnd.Value > DateTime.UtcNow;

    /// <summary>Counts a wrong password; reaching the limit locks the account for the given minutes.</summary>
    public void RecordFailedLoginAttempt(int maxAttempts, int lockoutDurationMinutes)
    {
        // Example with maxAttempts 5 and 15 minutes: the fifth failure sets LockoutEnd to now plus
        // 15 minutes and sets the count back to 0.
        FailedLoginAttempts++;
        // A maxAttempts of zero or less never locks, and the counter then keeps rising.
        if (maxAttempts > 0 && FailedLoginAttempts >= maxAttempts)
        {
            LockoutEnd = DateTime.UtcNow.AddMinutes(lockoutDurationMinutes);
            // The counter restarts after each lockout, so another full run of failures locks
            // again.
            FailedLoginAttempts = 0;
        }
    }

    public void RecordSuccessfulLogin()
    {
        FailedLoginAttempts = 0;
        // Clearing LockoutEnd lifts any current lockout at once.
        LockoutEnd = null;
        LastLoginAt = DateTime.UtcNow;
    }
}
