/*
 * Master-catalog EF Core context that exposes tenants, their users and standalone licences, makes
 * each tenant domain unique, links every tenant user to its tenant through TenantId and then
 * applies the shared table, key and column conventions.
 */
using HRSystem.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace HRSystem.Infrastructure.Persistence;

/// <summary>
/// The master catalog: tenants, super admins and issued standalone licences.
/// </summary>
public class MasterDbContext : DbContext
{
    public MasterDbContext(DbContextOptions<MasterDbContext> options) : base(options) { }

    public DbSet<Tenant> Tenants => Set<Tenant>();
    public DbSet<TenantUser> TenantUsers => Set<TenantUser>();
    public DbSet<StandaloneLicense> StandaloneLicenses => Set<StandaloneLicense>();

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // A second tenant with an existing domain is rejected by the database's unique index.
        modelBuilder.Entity<Tenant>().HasIndex(t => t.Domain).IsUnique();
        modelBuilder.Entity<Tenant>().HasMany(t => t.TenantUsers).WithOne(u => u.Tenant).HasForeignKey(u => u.TenantId);
        modelBuilder.Entity<TenantUser>().HasIndex(u => u.Email);
        ModelConventions.Apply(modelBuilder);
    }
}
