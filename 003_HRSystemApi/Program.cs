/*
 * Builds and starts the API host. It binds the option sections and registers the master context,
 * plus a tenant context whose connection string comes from the request's TenantProvider. It
 * registers Application and Infrastructure classes by scanning for their interfaces, and sets up
 * JWT bearer authentication and MVC with one error body shape. After Build, configuration is
 * validated and the pipeline is wired. The super-administrator seed then runs to completion before
 * the host starts serving requests.
 */
using System.Reflection;
using FluentValidation;
using HRSystem.Api.Controllers;
using HRSystem.Api.Filters;
using HRSystem.Application.Common;
using HRSystem.Application.Interfaces;
using HRSystem.Application.Services;
using HRSystem.Infrastructure.Persistence;
using HRSystem.Infrastructure.Services;
using HRSystem.Infrastructure.Tenancy;
using FileStorage.Core;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

// DateTime values are stored as "timestamp without time zone", whatever their Kind.
AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);

var builder = WebApplication.CreateBuilder(args);
var configuration = builder.Configuration;

// Options of Application/Common, each bound to its section.
builder.Services.Configure<DeploymentOptions>(configuration.GetSection(DeploymentOptions.SectionName));
builder.Services.Configure<CloudTrialOptions>(configuration.GetSection(CloudTrialOptions.SectionName));
builder.Services.Configure<LicenseSigningOptions>(configuration.GetSection(LicenseSigningOptions.SectionName));
builder.Services.Configure<StandaloneSetupOptions>(configuration.GetSection(StandaloneSetupOptions.SectionName));
builder.Services.Configure<BackupOptions>(configuration.GetSection(BackupOptions.SectionName));
builder.Services.Configure<LocalFileStorageOptions>(configuration.GetSection(LocalFileStorageOptions.SectionName));
builder.Services.Configure<EmailSettings>(configuration.GetSection(nameof(EmailSettings)));

// Databases: the master catalog, and the tenant of the request.
static string MasterConnectionString(IServiceProvider sp) =>
    sp.GetRequiredService<IConfiguration>().GetConnectionString("Master")
    ?? throw new InvalidOperationException("ConnectionStrings:Master is required.");
builder.Services.AddSingleton(sp => new TenantConnectionStrings(MasterConnectionString(sp)));
builder.Services.AddDbContext<MasterDbContext>((sp, o) => o.UseNpgsql(MasterConnectionString(sp)));
// This options action runs each time a TenantDbContext is resolved in a scope, so each request's
// context points at the tenant the middleware selected. The async lookup is waited on
// synchronously. Where no tenant is set, as on an endpoint marked SkipTenantResolution, resolving
// the context throws.
builder.Services.AddDbContext<TenantDbContext>((sp, o) => o.UseNpgsql(
    sp.GetRequiredService<TenantProvider>().GetTenantConnectionStringAsync().GetAwaiter().GetResult()
    ?? throw new InvalidOperationException(
        $"No tenant is selected for this request; send the {TenantResolutionMiddleware.TenantHeader} header.")));
builder.Services.AddScoped<TenantContext>();
builder.Services.AddScoped<TenantProvider>();
// ITenantProvider resolves to the same scoped TenantProvider that the middleware receives, so
// services see the tenant it set.
builder.Services.AddScoped<ITenantProvider>(sp => sp.GetRequiredService<TenantProvider>());
builder.Services.AddScoped(typeof(IRepository<>), typeof(Repository<>));
builder.Services.AddSingleton<StandaloneStateStore>();
// An empty or whitespace RootPath falls back to an uploads folder under the application's base
// directory.
builder.Services.AddSingleton<IFileStorageService>(sp =>
{
    var storage = sp.GetRequiredService<IOptions<LocalFileStorageOptions>>().Value;
    return new LocalFileStorageService(
        string.IsNullOrWhiteSpace(storage.RootPath) ? Path.Combine(AppContext.BaseDirectory, "uploads") : storage.RootPath,
        storage.PublicBaseUrl);
});
builder.Services.AddMemoryCache();

// Every Application service and every infrastructure class, under each interface of the
// Application or Domain it implements.
static bool IsContract(Type i) => i.Namespace is "HRSystem.Application.Interfaces" or "HRSystem.Domain.Interfaces";
// Adds one scoped registration for each contract-namespace interface implemented by a concrete,
// non-nested, non-generic-definition class in the listed namespaces. A class with two such
// interfaces gets two registrations, each building its own instance. Where two classes implement
// one contract, resolving a single service gives the one registered last. Classes resolved by
// their own type, such as the two below, need explicit registration.
static void RegisterImplementations(IServiceCollection services, Assembly assembly, params string[] namespaces)
{
    foreach (var type in assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && !t.IsNested && !t.IsGenericTypeDefinition
                                                        && namespaces.Contains(t.Namespace)))
        foreach (var contract in type.GetInterfaces().Where(IsContract))
            services.AddScoped(contract, type);
}
RegisterImplementations(builder.Services, typeof(AuthService).Assembly, "HRSystem.Application.Services");
RegisterImplementations(builder.Services, typeof(Program).Assembly,
    "HRSystem.Infrastructure.Repositories", "HRSystem.Infrastructure.Services", "HRSystem.Infrastructure.Persistence");
builder.Services.AddScoped<ShiftAssignmentService>();
builder.Services.AddScoped<DomainEventDispatcher>();
builder.Services.AddHostedService<ScheduledBackupService>();
builder.Services.AddValidatorsFromAssemblyContaining<HRSystem.Application.Validators.RefreshTokenValidator>(ServiceLifetime.Scoped);

// JWT bearer sign-in with the generator's own key and rules.
builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer();
builder.Services.AddOptions<JwtBearerOptions>(JwtBearerDefaults.AuthenticationScheme).Configure<IConfiguration>((o, config) =>
{
    // Keeps claim names as written in the token, so the middleware's FindFirstValue call finds
    // tenant_id under that name.
    o.MapInboundClaims = false;
    o.TokenValidationParameters = new JwtTokenGenerator(config).ValidationParameters;
});
builder.Services.AddAuthorization();

// The Application's services and validators check required fields (a position's code may be left
// out, for one), so MVC does not treat non-nullable strings of its DTOs as required.
builder.Services.AddControllers(o =>
{
    o.Filters.Add<ValidationFilter>();
    o.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true;
});
builder.Services.Configure<ApiBehaviorOptions>(o => o.InvalidModelStateResponseFactory = context =>
{
    // Each model-binding error becomes one entry, with an empty message replaced by a generic one.
    // The first entry is also the top-level message. For example, two binding errors give two
    // entries, the first one's text as the message, and errorCode ValidationFailed.
    var errors = context.ModelState.Values.SelectMany(v => v.Errors)
        .Select(e => e.ErrorMessage is { Length: > 0 } message ? message : "The request is not valid.").ToList();
    return new BadRequestObjectResult(new ErrorResponse(errors.FirstOrDefault() ?? "The request is not valid.", errors, "ValidationFailed"));
});
builder.Services.AddHttpContextAccessor();

var app = builder.Build();

// Runs after Build and before the pipeline is wired. A throw here, which is
// InvalidOperationException in the tests, stops startup before any request is served.
SecureConfigurationValidator.Validate(app.Configuration, app.Environment.EnvironmentName,
    app.Services.GetRequiredService<IOptions<DeploymentOptions>>().Value);

app.UseExceptionHandler(errorApp => errorApp.Run(async context =>
{
    var error = context.Features.Get<IExceptionHandlerFeature>()?.Error;
    // GetBaseException gives the innermost exception, so a wrapped error reports its own message
    // rather than the wrapper's.
    var message = error?.GetBaseException().Message ?? "An unexpected error occurred.";
    context.Response.StatusCode = StatusCodes.Status500InternalServerError;
    await context.Response.WriteAsJsonAsync(new ErrorResponse(message, new List<string> { message }, null));
}));
app.UseAuthentication();
// Tenant resolution comes after authentication because it compares the token's tenant_id claim
// with the header's tenant. It comes before the controllers, whose tenant context depends on it.
app.UseMiddleware<TenantResolutionMiddleware>();
app.UseAuthorization();
app.MapControllers();

await SuperAdminSeed.RunAsync(app.Services);
await app.RunAsync();

/// <summary>Lets the test host find this program.</summary>
public partial class Program;
