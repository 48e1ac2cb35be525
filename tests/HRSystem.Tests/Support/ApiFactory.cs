/*
 * Hosts the API in process for tests, configured with per-run database names, freshly generated
 * secrets and a local SMTP sink, and hands out HTTP clients already signed in. A ten-character run
 * id links the master database, every tenant database created through `CreateTenantAsync`, and the
 * temporary file and backup folders, so that disposal can find and drop them all.
 * `CreateTenantAsync` signs in as the seeded super admin and posts a tenant. `TenantClientAsync`
 * then signs into that tenant through the `X-Tenant-Domain` header. Disposal stops the host before
 * clearing connection pools and dropping the run's databases.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Cryptography;
using HRSystem.Application.DTOs;
using HRSystem.Domain.Enums;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Npgsql;

namespace HRSystem.Tests.Support;

/// <summary>
/// The API on a fresh master database of its own, with random secrets, the public half of a key
/// pair whose private half is thrown away (so no licence verifies), and mail to a local sink.
/// Its databases are dropped when it is disposed.
/// </summary>
public class ApiFactory : WebApplicationFactory<Program>
{
    /// <summary>
    /// The same constants go into the `SuperAdmin` settings and into the login in
    /// `SuperAdminClientAsync`, so the seeded account and the test login always match.
    /// </summary>
    public const string SuperAdminEmail = "superadmin@test.local";
    public const string SuperAdminPassword = "SuperAdmin#2026";
    /// <summary>
    /// This comma form is used as the database server for cloud trial, standalone setup and every
    /// tenant created here, unlike the key-value form of `MasterBase`.
    /// </summary>
    public const string PostgresServer = "127.0.0.1,5432";
    private const string MasterBase = "Host=127.0.0.1;Port=5432;Username=hrsystem;Password=hrsystem";

    /// <summary>
    /// The first ten hex characters of a hyphen-free GUID; the value appears in every database name
    /// and folder of this run, which is what the `ILIKE` in Dispose matches on.
    /// </summary>
    private readonly string _runId = Guid.NewGuid().ToString("N")[..10];
    private readonly string _mode;
    /// <summary>
    /// Has its own GUID and is deleted in Dispose.
    /// </summary>
    private readonly string _stateFile = Path.Combine(Path.GetTempPath(), $"hr-state-{Guid.NewGuid():N}.json");

    public ApiFactory() : this("Cloud") { }

    /// <summary>
    /// Becomes `Deployment:Mode`; the public constructor passes "Cloud" and `StandaloneApiFactory`
    /// passes "Standalone".
    /// </summary>
    protected ApiFactory(string mode) => _mode = mode;

    /// <summary>
    /// Created by the initializer, so the sink is listening before `ConfigureWebHost` reads its
    /// `Port`.
    /// </summary>
    public SmtpSink Mail { get; } = new();

    /// <summary>A name unique to this run, for tenant domains and so their databases.</summary>
    public string Unique(string name) => $"{name}{_runId}";

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        // The `using` disposes the key when the method returns, after its public PEM has been
        // copied into the settings.
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        builder.UseEnvironment("Development");
        var settings = new Dictionary<string, string>
        {
            ["ConnectionStrings:Master"] = $"{MasterBase};Database=hrsystem_test_{_runId}",
            ["Deployment:Mode"] = _mode,
            ["CloudTrial:Enabled"] = "true",
            ["CloudTrial:DatabaseServer"] = PostgresServer,
            ["CloudTrial:DatabaseUser"] = "hrsystem",
            ["CloudTrial:DatabasePassword"] = "hrsystem",
            ["JwtSettings:Secret"] = Convert.ToBase64String(RandomNumberGenerator.GetBytes(48)),
            ["Encryption:Key"] = Convert.ToBase64String(RandomNumberGenerator.GetBytes(48)),
            ["LicenseSigning:PublicKeyPem"] = key.ExportSubjectPublicKeyInfoPem(),
            ["SuperAdmin:Email"] = SuperAdminEmail,
            ["SuperAdmin:Password"] = SuperAdminPassword,
            ["StandaloneSetup:StateFilePath"] = _stateFile,
            ["StandaloneSetup:DefaultDatabaseServer"] = PostgresServer,
            ["LocalFileStorage:RootPath"] = Path.Combine(Path.GetTempPath(), $"hr-files-{_runId}"),
            ["Backup:RootPath"] = Path.Combine(Path.GetTempPath(), $"hr-backups-{_runId}"),
            ["EmailSettings:SmtpHost"] = "127.0.0.1",
            ["EmailSettings:SmtpPort"] = Mail.Port.ToString(),
            ["EmailSettings:EnableSsl"] = "false",
            ["EmailSettings:FromEmail"] = "hr@test.local",
            ["EmailSettings:FromName"] = "HR System"
        };
        // Each pair is applied as host configuration through `UseSetting`.
        foreach (var (name, value) in settings)
            builder.UseSetting(name, value);
    }

    /// <summary>A client signed in as the seeded super admin.</summary>
    public async Task<HttpClient> SuperAdminClientAsync()
    {
        var client = CreateClient();
        var login = await client.PostAsJsonAsync("api/admin/login", new AdminLoginDto(SuperAdminEmail, SuperAdminPassword));
        login.EnsureSuccessStatusCode();
        var auth = await login.Content.ReadFromJsonAsync<AdminAuthResponseDto>();
        // The token goes on the default headers, so every later request from this client carries
        // it; `auth!` assumes the body deserialised.
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", auth!.AccessToken);
        return client;
    }

    /// <summary>Creates a tenant with an administrator account and returns its domain.</summary>
    public async Task<string> CreateTenantAsync(string name, string adminEmail, string adminPassword,
        SubscriptionPlan plan = SubscriptionPlan.Enterprise, int? maxEmployees = null)
    {
        // For example, name "Beta" with run id "3f2a9c1d0e" gives domain "beta3f2a9c1d0e.test" and
        // database "hrsystem_test_beta3f2a9c1d0e", which Dispose later matches and drops.
        var domain = Unique(name).ToLowerInvariant() + ".test";
        // Each call signs in a new super-admin client.
        var admin = await SuperAdminClientAsync();
        var response = await admin.PostAsJsonAsync("api/tenants", new CreateTenantDto(name, domain,
            $"hrsystem_test_{Unique(name).ToLowerInvariant()}", "hrsystem", "hrsystem", PostgresServer, plan, null,
            maxEmployees, adminEmail, adminPassword));
        response.EnsureSuccessStatusCode();
        return domain;
    }

    /// <summary>A client of the tenant, signed in with the given credentials.</summary>
    public async Task<HttpClient> TenantClientAsync(string domain, string email, string password)
    {
        var client = CreateClient();
        // The header sits on the default headers, so the login and every later request target this
        // tenant.
        client.DefaultRequestHeaders.Add("X-Tenant-Domain", domain);
        var login = await client.PostAsJsonAsync("api/auth/login", new LoginDto(email, password));
        login.EnsureSuccessStatusCode();
        var auth = await login.Content.ReadFromJsonAsync<AuthResponseDto>();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", auth!.AccessToken);
        return client;
    }

    protected override void Dispose(bool disposing)
    {
        // Base disposal runs first so the host is stopped before its databases are dropped.
        base.Dispose(disposing);
        // On the finalizer path nothing but base disposal happens.
        if (!disposing)
            return;
        Mail.Dispose();
        File.Delete(_stateFile);
        // Closes this process's pooled connections, which would otherwise keep the databases in
        // use.
        NpgsqlConnection.ClearAllPools();
        // Connects to the `postgres` database, because a database cannot be dropped from a
        // connection to itself.
        using var connection = new NpgsqlConnection($"{MasterBase};Database=postgres");
        connection.Open();
        var names = new List<string>();
        using (var list = new NpgsqlCommand("SELECT datname FROM pg_database WHERE datname ILIKE @pattern", connection))
        {
            // `%id%` matches the master database `hrsystem_test_<id>` and every tenant database
            // named by `CreateTenantAsync`.
            list.Parameters.AddWithValue("pattern", $"%{_runId}%");
            using var reader = list.ExecuteReader();
            while (reader.Read())
                names.Add(reader.GetString(0));
        }
        // The names are gathered first because the reader must be closed before the connection can
        // run another command.
        foreach (var name in names)
        {
            // A database still being connected to by the stopping host can refuse the first try.
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    // `WITH (FORCE)` ends other sessions on the database, and `IF EXISTS` lets a
                    // name already gone pass.
                    new NpgsqlCommand($"DROP DATABASE IF EXISTS \"{name}\" WITH (FORCE)", connection).ExecuteNonQuery();
                    break;
                }
                catch (PostgresException) when (attempt < 5)
                {
                    // Attempts 1 to 4 sleep 500 ms each, so up to 2 s in all; the fifth failure
                    // escapes the filter and is thrown.
                    Thread.Sleep(500);
                }
            }
        }
    }
}

/// <summary>The API in Standalone mode.</summary>
public class StandaloneApiFactory : ApiFactory
{
    public StandaloneApiFactory() : base("Standalone") { }
}
