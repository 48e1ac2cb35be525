/*
 * Per-tenant EF Core context. Its model is built by reflection from each concrete BaseEntity class
 * in Employee's namespace except Tenant and TenantUser, then refined with relationships, unique
 * indexes and delete rules, and finished with the shared conventions. Saving is overridden:
 * modified entities get a fresh UpdatedAt and, when the request carries a user id claim that
 * parses as a Guid and audit logging is on, an AuditLog row is added for each audited change.
 * Because those rows are added before the base save, they are written in the same save as the
 * changes they describe.
 */
using HRSystem.Domain.Common;
using HRSystem.Domain.Entities;
using HRSystem.Infrastructure.Services;
using Microsoft.EntityFrameworkCore;

namespace HRSystem.Infrastructure.Persistence;

/// <summary>
/// One tenant's own database: every Domain entity except the master catalog's.
/// </summary>
public class TenantDbContext : DbContext
{
    /// <summary>
    /// Types that belong to the master catalog and so are left out of the reflection scan.
    /// </summary>
    private static readonly Type[] MasterTypes = { typeof(Tenant), typeof(TenantUser) };

    /// <summary>
    /// Changes to these types never produce audit rows, so tokens, reset codes, password history,
    /// notifications, outbox messages and audit rows themselves do not fill the log.
    /// </summary>
    private static readonly Type[] NotAudited =
    {
        typeof(AuditLog), typeof(RefreshToken), typeof(PasswordResetCode), typeof(PasswordHistory),
        typeof(Notification), typeof(NotificationUserState), typeof(OutboxMessage)
    };

    /// <summary>
    /// Without an accessor, or outside a request, AuditAsync finds no user and writes nothing.
    /// </summary>
    private readonly IHttpContextAccessor? _http;

    public TenantDbContext(DbContextOptions<TenantDbContext> options, IHttpContextAccessor? http = null) : base(options) =>
        _http = http;

    /// <summary>
    /// Stamps UpdatedAt on every changed entity and, when SecuritySettings.AuditLogging is on,
    /// writes an audit row for each change a signed-in user makes.
    /// </summary>
    public override async Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default)
    {
        // Only Modified entries are stamped; Added entities keep whatever UpdatedAt they were
        // given.
        foreach (var entry in ChangeTracker.Entries<BaseEntity>().Where(e => e.State == EntityState.Modified))
            entry.Entity.UpdatedAt = DateTime.UtcNow;
        // Auditing runs after stamping and before the base save, so audit rows and the changes are
        // committed together.
        await AuditAsync(cancellationToken);
        return await base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
    }

    private async Task AuditAsync(CancellationToken cancellationToken)
    {
        var http = _http?.HttpContext;
        // Without a user id claim that parses as a Guid, as in anonymous requests or work outside
        // a request, nothing is audited.
        if (!Guid.TryParse(http?.User.FindFirst(JwtTokenGenerator.UserIdClaim)?.Value, out var userId))
            return;
        // The list is materialized before any AuditLog is added, so the audit rows added below are
        // never audited themselves.
        var changes = ChangeTracker.Entries<BaseEntity>()
            .Where(e => e.State is EntityState.Added or EntityState.Modified or EntityState.Deleted
                        && !NotAudited.Contains(e.Entity.GetType()))
            .ToList();
        // The settings query runs only when there is something to audit; any settings row with
        // AuditLogging on enables it.
        if (changes.Count == 0 || !await Set<SecuritySettings>().AsNoTracking().AnyAsync(s => s.AuditLogging, cancellationToken))
            return;

        foreach (var entry in changes)
        {
            var type = entry.Entity.GetType().Name;
            // Here only Modified entries reach the default branch, which names them "Update".
            var action = entry.State switch { EntityState.Added => "Create", EntityState.Deleted => "Delete", _ => "Update" };
            // Example: a modified Employee gives Action "Update", Details "Employee updated" and
            // Entity "Employees" (the pluralized fallback); a PayrollRun files under "Payroll", a
            // Timesheet under "Attendance", SecuritySettings under "Settings".
            Add(new AuditLog
            {
                UserId = userId,
                Action = action,
                Entity = AuditModule(type),
                EntityId = entry.Entity.Id,
                Details = $"{type} {action.ToLowerInvariant()}d",
                IpAddress = http!.Connection.RemoteIpAddress?.ToString(),
                UserAgent = http.Request.Headers.UserAgent.ToString(),
                Timestamp = DateTime.UtcNow
            });
        }
    }

    /// <summary>The module an audit row is filed under, as the audit-log screen filters them.</summary>
    private static string AuditModule(string type) => type switch
    {
        _ when type.StartsWith("Payroll") => "Payroll",
        _ when type.StartsWith("Attendance") || type is "Timesheet" or "WorkShift" or "ShiftAssignment" or "OfficeLocation" => "Attendance",
        _ when type.StartsWith("Recruitment") || type == "JobOpening" => "Recruitment",
        "CompanyProfile" or "BusinessHours" or "SecuritySettings" or "NotificationSettings" or "NotificationEventTrigger" => "Settings",
        _ => ModelConventions.Pluralize(type)
    };

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Any new concrete BaseEntity class in that namespace joins the tenant model automatically
        // unless it is listed in MasterTypes.
        var entityTypes = typeof(BaseEntity).Assembly.GetTypes()
            .Where(t => t.Namespace == typeof(Employee).Namespace && t.IsClass && !t.IsAbstract
                        && typeof(BaseEntity).IsAssignableFrom(t) && !MasterTypes.Contains(t));
        foreach (var type in entityTypes)
            modelBuilder.Entity(type);

        // The email index is named explicitly so it keeps that name whatever the conventions do.
        modelBuilder.Entity<Employee>(e =>
        {
            e.HasIndex(x => x.Email).IsUnique().HasDatabaseName("IX_Employees_Email");
            e.HasIndex(x => x.EmployeeCode).IsUnique();
            e.HasOne(x => x.Department).WithMany(d => d.Employees).HasForeignKey(x => x.DepartmentId);
            e.HasOne(x => x.Position).WithMany(p => p.Employees).HasForeignKey(x => x.PositionId);
            e.HasOne(x => x.WorkShift).WithMany(w => w.Employees).HasForeignKey(x => x.WorkShiftId);
            // Manager references another Employee with no inverse collection.
            e.HasOne(x => x.Manager).WithMany().HasForeignKey(x => x.ManagerId);
            // The foreign key sits on User, so a user points to its employee through EmployeeId.
            e.HasOne(x => x.User).WithOne(u => u.Employee).HasForeignKey<User>(u => u.EmployeeId);
        });
        modelBuilder.Entity<Department>(d =>
        {
            d.HasOne(x => x.Manager).WithMany().HasForeignKey(x => x.ManagerId);
            d.HasOne(x => x.ParentDepartment).WithMany(p => p.ChildDepartments).HasForeignKey(x => x.ParentDepartmentId);
        });
        modelBuilder.Entity<PerformanceReview>()
            .HasOne(r => r.Cycle).WithMany(c => c.Reviews).HasForeignKey(r => r.PerformanceReviewCycleId);
        modelBuilder.Entity<OnboardingTemplate>()
            .HasMany(t => t.TaskDefinitions).WithOne().HasForeignKey(d => d.TemplateId);
        modelBuilder.Entity<OnboardingInstance>()
            .HasMany(i => i.Tasks).WithOne().HasForeignKey(t => t.InstanceId);
        modelBuilder.Entity<OffboardingTemplate>()
            .HasMany(t => t.TaskDefinitions).WithOne().HasForeignKey(d => d.TemplateId);
        modelBuilder.Entity<OffboardingInstance>()
            .HasMany(i => i.Tasks).WithOne().HasForeignKey(t => t.InstanceId);
        modelBuilder.Entity<UserRole>()
            .HasOne(ur => ur.User).WithMany(u => u.UserRoles).HasForeignKey(ur => ur.UserId)
            .HasConstraintName("FK_UserRoles_Users_UserId");
        // At most one balance row per employee, leave category and year.
        modelBuilder.Entity<EmployeeLeaveBalance>()
            .HasIndex(b => new { b.EmployeeId, b.Category, b.Year }).IsUnique()
            .HasDatabaseName("IX_EmployeeLeaveBalances_EmployeeId_Category_Year");
        // At most one payroll run per year and month.
        modelBuilder.Entity<PayrollRun>()
            .HasIndex(r => new { r.PeriodYear, r.PeriodMonth }).IsUnique().HasDatabaseName("UX_PayrollRuns_Period");
        modelBuilder.Entity<Permission>().HasIndex(p => p.PermissionKey).IsUnique();
        // One state row per notification and user; this configuration also brings
        // NotificationUserState into the model, since it lives outside the scanned namespace.
        modelBuilder.Entity<NotificationUserState>().HasIndex(s => new { s.NotificationId, s.UserId }).IsUnique();
        // A query for notification settings loads their event triggers without an explicit
        // Include.
        modelBuilder.Entity<NotificationSettings>().Navigation(s => s.EventTriggers).AutoInclude();
        // Positions, events, job openings and review cycles let go of a deleted department, as its
        // employees do.
        foreach (var foreignKey in modelBuilder.Model.FindEntityType(typeof(Department))!.GetReferencingForeignKeys().ToList())
            foreignKey.DeleteBehavior = DeleteBehavior.SetNull;

        // Conventions run last so they reach every entity type, including those added by the
        // explicit configuration above.
        ModelConventions.Apply(modelBuilder);
    }
}
