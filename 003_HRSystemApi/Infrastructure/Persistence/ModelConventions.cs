using HRSystem.Domain.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;

namespace HRSystem.Infrastructure.Persistence;

/// <summary>
/// What both databases share: plural table names, Guid keys made by the entity itself, text
/// compared without case (citext, as SQL Server compares it) and timestamps without a time zone.
/// </summary>
public static class ModelConventions
{
    public static void Apply(ModelBuilder modelBuilder)
    {
        modelBuilder.HasPostgresExtension("citext");

        foreach (var entity in modelBuilder.Model.GetEntityTypes().Where(e => !e.IsOwned()))
        {
            entity.SetTableName(Pluralize(entity.ClrType.Name));

            var key = entity.FindProperty(nameof(BaseEntity.Id));
            if (key is not null && key.ClrType == typeof(Guid))
                key.ValueGenerated = ValueGenerated.Never;

            foreach (var property in entity.GetProperties())
            {
                if (property.ClrType == typeof(string))
                    property.SetColumnType("citext");
                else if (property.ClrType == typeof(DateTime) || property.ClrType == typeof(DateTime?))
                    property.SetColumnType("timestamp without time zone");
            }
        }
    }

    public static string Pluralize(string name) =>
        name.EndsWith('s') ? name
        : name.EndsWith('y') && !name.EndsWith("ay") && !name.EndsWith("ey") ? name[..^1] + "ies"
        : name + "s";
}
