using System.Data.Common;
using Npgsql;

namespace HRSystem.Infrastructure.Tenancy;

/// <summary>
/// Reads the SQL-Server-style connection string that TenantService builds (Server, Database,
/// User Id/Password or Trusted_Connection) as a PostgreSQL one. "tcp:" and ",port" are understood,
/// a named instance is ignored, a local alias such as "(local)" or "." means the master's host, and
/// Trusted_Connection means the master's own credentials.
/// </summary>
public class TenantConnectionStrings
{
    private readonly NpgsqlConnectionStringBuilder _master;

    public TenantConnectionStrings(string masterConnectionString)
    {
        _master = new NpgsqlConnectionStringBuilder(masterConnectionString);
    }

    public string MasterConnectionString => _master.ConnectionString;

    public string ToNpgsql(string sqlServerStyle)
    {
        var source = new DbConnectionStringBuilder { ConnectionString = sqlServerStyle };
        var target = new NpgsqlConnectionStringBuilder(_master.ConnectionString)
        {
            Database = Read(source, "Database", "Initial Catalog") ?? _master.Database
        };

        var server = Read(source, "Server", "Data Source");
        if (!string.IsNullOrWhiteSpace(server))
        {
            var value = server.Trim();
            if (value.StartsWith("tcp:", StringComparison.OrdinalIgnoreCase))
                value = value[4..];
            var parts = value.Split(',', 2);
            var host = parts[0].Split('\\', 2)[0].Trim();
            if (host is not ("." or "(local)") && !host.StartsWith("(localdb)", StringComparison.OrdinalIgnoreCase))
                target.Host = host;
            target.Port = parts.Length > 1 && int.TryParse(parts[1], out var port) ? port : _master.Port;
        }

        var user = Read(source, "User Id", "UID", "User");
        var password = Read(source, "Password", "PWD");
        if (!string.IsNullOrEmpty(user) && !string.IsNullOrEmpty(password))
        {
            target.Username = user;
            target.Password = password;
        }

        return target.ConnectionString;
    }

    private static string? Read(DbConnectionStringBuilder builder, params string[] keys)
    {
        foreach (var key in keys)
            if (builder.TryGetValue(key, out var value) && value is not null)
                return value.ToString();
        return null;
    }
}
