/*
 * Checks security-related configuration and throws one InvalidOperationException listing every
 * problem found, rather than stopping at the first. Validate derives three flags and passes them,
 * with a shared error list, to the license-signing, JWT and encryption-key checks, which only
 * append messages. The flags are: standalone deployment, production-like (any environment name
 * other than Development), and whether a standalone secrets file exists. Cloud production-like
 * deployments need every secret present and not weak. Standalone ones must not carry the private
 * signing key and get weak-value checks only once the secrets file exists.
 */
using HRSystem.Domain.Enums;
using Microsoft.Extensions.Configuration;
using System.Collections.Generic;
using System.Linq;

namespace HRSystem.Application.Common;

public static class SecureConfigurationValidator
{
    public static void Validate(IConfiguration configuration, string environmentName, DeploymentOptions deployment)
    {
        var errors = new List<string>();
        var isStandalone = deployment.IsStandalone;
        // The comparison ignores case, and a null or empty environment name also counts as
        // production-like.
        var isProductionLike = !string.Equals(environmentName, "Development", StringComparison.OrdinalIgnoreCase);
        // Short-circuits, so the file system is probed only for standalone deployments.
        var standaloneSecretsPersisted = isStandalone && HasPersistedStandaloneSecrets(configuration);

        ValidateLicenseSigning(configuration, isStandalone, isProductionLike, errors);
        ValidateJwtSettings(configuration, isStandalone, isProductionLike, standaloneSecretsPersisted, errors);
        ValidateEncryptionKey(configuration, isStandalone, isProductionLike, standaloneSecretsPersisted, errors);

        if (errors.Count > 0)
            throw new InvalidOperationException(
                "Security configuration validation failed:" + Environment.NewLine +
                string.Join(Environment.NewLine, errors.Select(e => " - " + e)));
    }

    private static bool HasPersistedStandaloneSecrets(IConfiguration configuration)
    {
        var stateFilePath = configuration["StandaloneSetup:StateFilePath"];
        // For example, a StateFilePath of C:\data\state.json gives C:\data\state.secrets. Without
        // that setting, a fixed file under the common application data folder is checked instead.
        var secretsPath = !string.IsNullOrWhiteSpace(stateFilePath)
            ? Path.ChangeExtension(stateFilePath, ".secrets")
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "GarreniaHR", "standalone.secrets");

        return File.Exists(secretsPath);
    }

    private static void ValidateLicenseSigning(
        IConfiguration configuration,
        bool isStandalone,
        bool isProductionLike,
        List<string> errors)
    {
        var licenseSection = configuration.GetSection("LicenseSigning");
        var publicKeyPem = licenseSection["PublicKeyPem"];
        var privateKeyPem = licenseSection["PrivateKeyPem"];

        // The public key is required in every deployment and environment, including Development.
        if (string.IsNullOrWhiteSpace(publicKeyPem))
        {
            errors.Add("LicenseSigning:PublicKeyPem is required.");
        }

        if (isStandalone && !string.IsNullOrWhiteSpace(privateKeyPem))
        {
            errors.Add("Standalone deployments must not contain LicenseSigning:PrivateKeyPem.");
        }

        if (!isStandalone && isProductionLike && string.IsNullOrWhiteSpace(privateKeyPem))
        {
            errors.Add("Cloud production/staging requires LicenseSigning:PrivateKeyPem via secret provider or license-private.pem.");
        }
    }

    private static void ValidateJwtSettings(
        IConfiguration configuration,
        bool isStandalone,
        bool isProductionLike,
        bool standaloneSecretsPersisted,
        List<string> errors)
    {
        var secret = configuration["JwtSettings:Secret"];
        // A missing secret is an error only for cloud production-like runs. Otherwise the method
        // returns early, skipping the length and weak-value checks.
        if (string.IsNullOrWhiteSpace(secret))
        {
            if (isProductionLike && !isStandalone)
                errors.Add("JwtSettings:Secret is required.");
            return;
        }

        // Once a value is present, this applies in every mode. A 31-character secret fails even in
        // Development.
        if (secret.Length < 32)
        {
            errors.Add("JwtSettings:Secret must be at least 32 characters.");
        }

        if (isProductionLike && !isStandalone && IsWeakSecret(secret))
        {
            errors.Add("JwtSettings:Secret uses a known weak/default value.");
        }

        // At most one of the two weak-value checks can fire, since they require opposite
        // isStandalone values. A standalone weak secret passes until the secrets file exists.
        if (isStandalone && standaloneSecretsPersisted && IsWeakSecret(secret))
        {
            errors.Add("JwtSettings:Secret uses a known weak/default value.");
        }
    }

    private static void ValidateEncryptionKey(
        IConfiguration configuration,
        bool isStandalone,
        bool isProductionLike,
        bool standaloneSecretsPersisted,
        List<string> errors)
    {
        var key = configuration["Encryption:Key"];
        // Follows the same rules as the JWT secret: missing fails only in cloud production-like
        // runs, while length always applies.
        if (string.IsNullOrWhiteSpace(key))
        {
            if (isProductionLike && !isStandalone)
                errors.Add("Encryption:Key is required.");
            return;
        }

        if (key.Length < 32)
        {
            errors.Add("Encryption:Key must be at least 32 characters.");
        }

        if (isProductionLike && !isStandalone && IsWeakSecret(key))
        {
            errors.Add("Encryption:Key uses a known weak/default value.");
        }

        if (isStandalone && standaloneSecretsPersisted && IsWeakSecret(key))
        {
            errors.Add("Encryption:Key uses a known weak/default value.");
        }
    }

    /// <summary>
    /// Trims first, so surrounding whitespace cannot hide a listed value. Case matching depends on
    /// the comparer WeakSecrets uses.
    /// </summary>
    private static bool IsWeakSecret(string value) =>
        LicenseSecurityConstants.WeakSecrets.Contains(value.Trim());
}
