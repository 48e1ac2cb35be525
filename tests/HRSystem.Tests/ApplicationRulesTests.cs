/*
 * Unit tests of startup configuration validation, the payroll formula evaluator, plan limits and
 * attendance enum names, run with no host or database.
 */
using HRSystem.Application.Common;
using HRSystem.Domain.Enums;
using Microsoft.Extensions.Configuration;

namespace HRSystem.Tests;

/// <summary>
/// Rules of the Application layer that need no database.
/// </summary>
public class ApplicationRulesTests
{
    /// <summary>
    /// Builds an in-memory configuration from key/value pairs. With no pairs, every key reads as
    /// missing.
    /// </summary>
    private static IConfiguration Config(params (string Key, string Value)[] values) =>
        new ConfigurationBuilder()
            .AddInMemoryCollection(values.Select(v => new KeyValuePair<string, string?>(v.Key, v.Value)))
            .Build();

    [Fact]
    public void Startup_validation_requires_the_licence_public_key_in_every_mode()
    {
        var error = Assert.Throws<InvalidOperationException>(() =>
            SecureConfigurationValidator.Validate(Config(), "Development", new DeploymentOptions()));
        Assert.Contains("LicenseSigning:PublicKeyPem is required.", error.Message);

        // With only the public key set, validation passes in Development, so the other secrets are
        // not demanded there.
        SecureConfigurationValidator.Validate(
            Config(("LicenseSigning:PublicKeyPem", "public key")), "Development", new DeploymentOptions());
    }

    [Fact]
    public void Startup_validation_refuses_short_secrets_and_a_missing_private_key_in_cloud_production()
    {
        // All three problems come back in one exception message, so validation collects every
        // failure before throwing.
        var error = Assert.Throws<InvalidOperationException>(() => SecureConfigurationValidator.Validate(
            Config(("LicenseSigning:PublicKeyPem", "public key"), ("JwtSettings:Secret", "short")),
            "Production", new DeploymentOptions()));

        Assert.Contains("LicenseSigning:PrivateKeyPem", error.Message);
        Assert.Contains("JwtSettings:Secret must be at least 32 characters.", error.Message);
        Assert.Contains("Encryption:Key is required.", error.Message);
    }

    [Fact]
    public void Payroll_formulas_follow_precedence_functions_and_ternaries()
    {
        var variables = new Dictionary<string, decimal> { ["BasicSalary"] = 10000m, ["OtAmt"] = 0m };

        // Worked values: 10000 × 0.1 + 500 = 1500, so multiplication binds before addition.
        // Max(10000 − 5000, 0) = 5000. OtAmt is 0, so the ternary takes its else branch, 0. Two
        // operands with no operator between them are rejected with ArgumentException.
        Assert.Equal(1500m, PayrollFormulaEngine.Evaluate("BasicSalary * 0.1 + 500", variables));
        Assert.Equal(5000m, PayrollFormulaEngine.Evaluate("Max(BasicSalary - 5000, 0)", variables));
        Assert.Equal(0m, PayrollFormulaEngine.Evaluate("OtAmt > 0 ? OtAmt : 0", variables));
        Assert.Throws<ArgumentException>(() => PayrollFormulaEngine.Evaluate("1 2", variables));
    }

    [Fact]
    public void Plans_cap_employees_and_gate_modules()
    {
        Assert.Equal(50, PlanFeatures.GetMaxEmployees(SubscriptionPlan.Starter));
        Assert.Null(PlanFeatures.GetMaxEmployees(SubscriptionPlan.Enterprise));
        Assert.False(PlanFeatures.IsModuleAllowed(SubscriptionPlan.Starter, "AuditLogs"));
        Assert.True(PlanFeatures.IsModuleAllowed(SubscriptionPlan.Enterprise, "AuditLogs"));
    }

    [Fact]
    public void Attendance_status_names_its_shared_values_as_the_services_and_client_read_them()
    {
        // ON_TIME and Present share one value, and ToString gives the name Present.
        // MissingCheckOut likewise prints as MissingOutPunch, the text that services and client
        // compare.
        Assert.Equal(AttendanceStatus.ON_TIME, AttendanceStatus.Present);
        Assert.Equal("Present", AttendanceStatus.ON_TIME.ToString());
        Assert.Equal("Late", AttendanceStatus.LATE.ToString());
        Assert.Equal("MissingOutPunch", AttendanceExceptionType.MissingCheckOut.ToString());
    }
}
