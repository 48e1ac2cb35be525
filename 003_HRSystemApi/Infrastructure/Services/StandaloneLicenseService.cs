/*
 * Issues standalone licence keys as signed JWTs recorded in the master catalog, lists and revokes
 * those records, and verifies keys and revocation bundles against the configured public key.
 * Issuing builds the claims, signs them through Sign and saves the row together with its key.
 * Verify and VerifyRevocationBundle both go through Validate for signature, issuer, audience and
 * lifetime, then read their own claims. ImportKey accepts RSA or ECDSA PEM, both for signing and
 * for verifying.
 */
using System.Security.Cryptography;
using System.Text;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Enums;
using HRSystem.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace HRSystem.Infrastructure.Services;

/// <summary>
/// Standalone licences are JWTs signed with the vendor's private key (RSA or ECDSA PEM) and
/// verified here with LicenseSigning:PublicKeyPem: issuer, audience, key id, schema version,
/// lifetime, installation, revocation and superseding are all checked. Issuing needs
/// LicenseSigning:PrivateKeyPem and is refused without it.
/// </summary>
public class StandaloneLicenseService : IStandaloneLicenseService
{
    /// <summary>
    /// Payload claim of a revocation bundle: a list of licence ids as strings.
    /// </summary>
    private const string RevokedLicenseIdsClaim = "revokedLicenseIds";

    /// <summary>
    /// Holds the PEM keys, key id, issuer and audience, read once at construction.
    /// </summary>
    private readonly LicenseSigningOptions _options;
    private readonly MasterDbContext _master;

    public StandaloneLicenseService(IOptions<LicenseSigningOptions> options, MasterDbContext master)
    {
        _options = options.Value;
        _master = master;
    }

    public async Task<Result<StandaloneLicenseDto>> IssueAsync(IssueStandaloneLicenseDto dto, string issuedBy, CancellationToken cancellationToken = default)
    {
        // Checked first, so a server without the private key refuses before any other check or
        // database work.
        if (string.IsNullOrWhiteSpace(_options.PrivateKeyPem))
            return Result<StandaloneLicenseDto>.Failure("Licence issuing needs LicenseSigning:PrivateKeyPem, which this server does not have.");
        if (string.IsNullOrWhiteSpace(issuedBy))
            return Result<StandaloneLicenseDto>.Failure("Issuer is required");
        // Guid.Empty counts as missing, so an issued key always names a real installation id.
        if (string.IsNullOrWhiteSpace(dto.CustomerName) || dto.InstallationId == Guid.Empty)
            return Result<StandaloneLicenseDto>.Failure("Customer name and installation id are required");

        // MaxEmployees goes through the same plan resolution tenants use; the schema version and
        // key id stamped here are what Verify later demands.
        var license = new StandaloneLicense
        {
            CustomerName = dto.CustomerName.Trim(),
            Plan = dto.Plan,
            MaxEmployees = PlanFeatures.ResolveMaxEmployeesForPlan(dto.Plan, dto.MaxEmployees),
            ExpireDate = dto.ExpireDate,
            InstallationId = dto.InstallationId,
            SupersedesLicenseId = dto.SupersedesLicenseId,
            IssuedBy = issuedBy,
            Notes = dto.Notes,
            SchemaVersion = LicenseSecurityConstants.CurrentSchemaVersion,
            KeyId = _options.KeyId
        };
        // Features are the plan's modules at the moment of issue and are fixed into the key.
        var claims = new Dictionary<string, object>
        {
            [LicenseSecurityConstants.SchemaVersionClaim] = license.SchemaVersion,
            [LicenseSecurityConstants.LicenseIdClaim] = license.Id.ToString(),
            [LicenseSecurityConstants.CustomerClaim] = license.CustomerName,
            [LicenseSecurityConstants.PlanClaim] = license.Plan.ToString(),
            [LicenseSecurityConstants.InstallationIdClaim] = license.InstallationId.ToString(),
            [LicenseSecurityConstants.FeaturesClaim] = PlanFeatures.GetAllowedModules(license.Plan).ToArray()
        };
        // Optional claims are left out when unset; Verify reads a missing max as no cap and a
        // missing supersedes id as null.
        if (license.MaxEmployees.HasValue)
            claims[LicenseSecurityConstants.MaxEmployeesClaim] = license.MaxEmployees.Value;
        if (license.SupersedesLicenseId.HasValue)
            claims[LicenseSecurityConstants.SupersedesLicenseIdClaim] = license.SupersedesLicenseId.Value.ToString();
        // Signing happens before the save, so the stored row already holds the finished key; if
        // signing throws, nothing is saved.
        license.LicenseKey = Sign(claims, license.ExpireDate);

        _master.StandaloneLicenses.Add(license);
        await _master.SaveChangesAsync(cancellationToken);
        return Result<StandaloneLicenseDto>.Success(ToDto(license));
    }

    /// <summary>
    /// Newest first by creation time.
    /// </summary>
    public async Task<Result<List<StandaloneLicenseDto>>> GetAllAsync(CancellationToken cancellationToken = default) =>
        Result<List<StandaloneLicenseDto>>.Success((await _master.StandaloneLicenses.AsNoTracking()
            .OrderByDescending(l => l.CreatedAt).ToListAsync(cancellationToken)).Select(ToDto).ToList());

    public async Task<Result<bool>> RevokeAsync(Guid licenseId, CancellationToken cancellationToken = default)
    {
        var license = await _master.StandaloneLicenses.FirstOrDefaultAsync(l => l.Id == licenseId, cancellationToken);
        if (license is null)
            return Result<bool>.Failure($"License with ID '{licenseId}' not found");
        // Only the master record changes. Verify does not read this table, so a key is refused
        // only once its id is in the revoked set the caller passes in.
        license.IsRevoked = true;
        license.RevokedAt = DateTime.UtcNow;
        await _master.SaveChangesAsync(cancellationToken);
        return Result<bool>.Success(true);
    }

    /// <summary>
    /// Checks run in a fixed order and the first failure is returned with its own message: size,
    /// then signature and lifetime, key id, schema version, required claims, installation,
    /// revocation, and superseding.
    /// </summary>
    public Result<VerifiedStandaloneLicenseDto> Verify(string licenseKey, Guid? expectedInstallationId = null,
        IReadOnlySet<Guid>? locallyRevokedLicenseIds = null, IReadOnlySet<string>? supersededTokenFingerprints = null)
    {
        // Surrounding whitespace is trimmed; the trimmed token is what gets fingerprinted and
        // returned as the raw key.
        var token = licenseKey?.Trim() ?? string.Empty;
        if (token.Length == 0)
            return Result<VerifiedStandaloneLicenseDto>.Failure("License key is required");
        // Byte length is checked before any parsing, so an oversized input never reaches the token
        // handler.
        if (Encoding.UTF8.GetByteCount(token) > LicenseSecurityConstants.MaxTokenLengthBytes)
            return Result<VerifiedStandaloneLicenseDto>.Failure("License key is too long");

        // Expiry is optional for licences; a key without exp passes the lifetime check.
        var validation = Validate(token, requireExpiry: false);
        if (validation.Error is not null)
            return Result<VerifiedStandaloneLicenseDto>.Failure(validation.Error);
        var jwt = validation.Token!;

        // A missing kid, or one unequal to the configured KeyId, is refused even when the public
        // key verifies the signature.
        if (!jwt.TryGetHeaderValue<string>(JwtHeaderParameterNames.Kid, out var kid) || kid != _options.KeyId)
            return Result<VerifiedStandaloneLicenseDto>.Failure("License key was signed with an unknown key");
        if (!jwt.TryGetPayloadValue<int>(LicenseSecurityConstants.SchemaVersionClaim, out var schema)
            || schema != LicenseSecurityConstants.CurrentSchemaVersion)
            return Result<VerifiedStandaloneLicenseDto>.Failure("License key has an unsupported schema version");
        // Licence id, installation id and plan are required; the customer is not, and becomes an
        // empty string when absent.
        if (!Guid.TryParse(Claim(jwt, LicenseSecurityConstants.LicenseIdClaim), out var licenseId)
            || !Guid.TryParse(Claim(jwt, LicenseSecurityConstants.InstallationIdClaim), out var installationId)
            || !Enum.TryParse<SubscriptionPlan>(Claim(jwt, LicenseSecurityConstants.PlanClaim), out var plan))
            return Result<VerifiedStandaloneLicenseDto>.Failure("License key is missing required claims");
        // Compared only when the caller supplies an installation id.
        if (expectedInstallationId.HasValue && expectedInstallationId.Value != installationId)
            return Result<VerifiedStandaloneLicenseDto>.Failure("License key was issued for another installation");
        if (locallyRevokedLicenseIds?.Contains(licenseId) == true)
            return Result<VerifiedStandaloneLicenseDto>.Failure("License key has been revoked");
        // Superseded keys are matched by the fingerprint of the whole token, not by licence id.
        if (supersededTokenFingerprints?.Contains(Fingerprint(token)) == true)
            return Result<VerifiedStandaloneLicenseDto>.Failure("License key has been superseded");

        // Missing optional claims fall back: no features gives an empty list, no max gives no cap,
        // and no supersedes id gives null.
        var features = jwt.TryGetPayloadValue<List<string>>(LicenseSecurityConstants.FeaturesClaim, out var list) ? list : new List<string>();
        int? maxEmployees = jwt.TryGetPayloadValue<int>(LicenseSecurityConstants.MaxEmployeesClaim, out var max) ? max : null;
        Guid? supersedes = Guid.TryParse(Claim(jwt, LicenseSecurityConstants.SupersedesLicenseIdClaim), out var s) ? s : null;
        // ValidTo is used only when an exp claim exists; without one it reports DateTime.MinValue.
        DateTime? expires = jwt.TryGetPayloadValue<long>(JwtRegisteredClaimNames.Exp, out _) ? jwt.ValidTo : null;

        return Result<VerifiedStandaloneLicenseDto>.Success(new VerifiedStandaloneLicenseDto(
            licenseId, Claim(jwt, LicenseSecurityConstants.CustomerClaim) ?? string.Empty, plan, maxEmployees, expires,
            installationId, schema, kid, jwt.IssuedAt, jwt.ValidFrom, features, supersedes, token));
    }

    public Result<VerifiedRevocationBundleDto> VerifyRevocationBundle(string signedBundle)
    {
        // Same key, issuer, audience and lifetime rules as licences; a null bundle becomes an
        // empty string and fails validation.
        var validation = Validate(signedBundle?.Trim() ?? string.Empty, requireExpiry: false);
        if (validation.Error is not null)
            return Result<VerifiedRevocationBundleDto>.Failure(validation.Error);
        var jwt = validation.Token!;
        if (!jwt.TryGetPayloadValue<List<string>>(RevokedLicenseIdsClaim, out var ids))
            return Result<VerifiedRevocationBundleDto>.Failure("Revocation bundle lists no licences");
        DateTime? expires = jwt.TryGetPayloadValue<long>(JwtRegisteredClaimNames.Exp, out _) ? jwt.ValidTo : null;
        // Each id goes through Guid.Parse, so an entry that is not a Guid throws FormatException
        // instead of returning a failure.
        return Result<VerifiedRevocationBundleDto>.Success(new VerifiedRevocationBundleDto(
            ids.Select(Guid.Parse).ToList(), jwt.IssuedAt, expires));
    }

    /// <summary>Hex SHA-256 of a licence key, the form superseded keys are remembered in.</summary>
    public static string Fingerprint(string token) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(token)));

    private (JsonWebToken? Token, string? Error) Validate(string token, bool requireExpiry)
    {
        // A missing or unreadable public key comes back as an error message rather than an
        // exception.
        if (string.IsNullOrWhiteSpace(_options.PublicKeyPem))
            return (null, "License verification is not configured (missing LicenseSigning:PublicKeyPem)");
        SecurityKey key;
        try
        {
            key = ImportKey(_options.PublicKeyPem);
        }
        catch (Exception ex) when (ex is ArgumentException or CryptographicException)
        {
            return (null, "License verification key is not a valid PEM public key");
        }

        // The skew applies both ways: a key is accepted until MaxClockSkewMinutes past its expiry,
        // and from that many minutes before its not-before time.
        var skew = TimeSpan.FromMinutes(LicenseSecurityConstants.MaxClockSkewMinutes);
        var result = new JsonWebTokenHandler().ValidateTokenAsync(token, new TokenValidationParameters
        {
            ValidIssuer = _options.Issuer,
            ValidAudience = _options.Audience,
            IssuerSigningKey = key,
            RequireExpirationTime = requireExpiry,
            // A licence without an expiry never expires; the handler would read it as expired.
            LifetimeValidator = (notBefore, expires, _, _) =>
                (expires is not { } end || end == DateTime.MinValue || end > DateTime.UtcNow - skew)
                && (notBefore is not { } start || start <= DateTime.UtcNow + skew)
        }).GetAwaiter().GetResult();
        // Lifetime failures get their own message; every other validation failure shares the
        // generic one.
        if (!result.IsValid)
            return (null, result.Exception is SecurityTokenInvalidLifetimeException ? "License key has expired or is not valid yet" : "License key is not valid");
        return ((JsonWebToken)result.SecurityToken, null);
    }

    private string Sign(Dictionary<string, object> claims, DateTime? expires)
    {
        // Only IssueAsync calls this, after checking that the private key is set; an unreadable
        // key throws to that caller.
        var key = ImportKey(_options.PrivateKeyPem!);
        // Setting the key id puts kid in the header, which Verify compares with KeyId.
        key.KeyId = _options.KeyId;
        // A key that is not RSA came from the ECDSA branch of ImportKey, so it signs with ES256.
        var algorithm = key is RsaSecurityKey ? SecurityAlgorithms.RsaSha256 : SecurityAlgorithms.EcdsaSha256;
        // Issued-at and not-before are both the current time; a verifier whose clock is slightly
        // behind still accepts the key through the skew in Validate.
        return new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
        {
            Issuer = _options.Issuer,
            Audience = _options.Audience,
            Claims = claims,
            IssuedAt = DateTime.UtcNow,
            NotBefore = DateTime.UtcNow,
            Expires = expires,
            SigningCredentials = new SigningCredentials(key, algorithm)
        });
    }

    /// <summary>
    /// Tries RSA first and falls back to ECDSA only when the RSA import throws ArgumentException or
    /// CryptographicException; if the ECDSA import also fails, its exception reaches the caller.
    /// </summary>
    private static AsymmetricSecurityKey ImportKey(string pem)
    {
        try
        {
            var rsa = RSA.Create();
            rsa.ImportFromPem(pem);
            return new RsaSecurityKey(rsa);
        }
        catch (Exception ex) when (ex is ArgumentException or CryptographicException)
        {
            var ecdsa = ECDsa.Create();
            ecdsa.ImportFromPem(pem);
            return new ECDsaSecurityKey(ecdsa);
        }
    }

    /// <summary>
    /// Null when the claim is absent or cannot be read as a string.
    /// </summary>
    private static string? Claim(JsonWebToken jwt, string type) =>
        jwt.TryGetPayloadValue<string>(type, out var value) ? value : null;

    /// <summary>
    /// Status is worked out when read: revoked wins over expired, and a licence whose ExpireDate is
    /// at or before the current UTC time counts as expired, so a licence revoked after it expired
    /// still shows Revoked.
    /// </summary>
    private static StandaloneLicenseDto ToDto(StandaloneLicense l) => new(
        l.Id, l.CustomerName, l.Plan, PlanFeatures.GetPlanDisplayName(l.Plan), l.MaxEmployees, l.ExpireDate, l.CreatedAt,
        l.IssuedBy, l.IsRevoked, l.RevokedAt, l.Notes, l.LicenseKey, l.InstallationId, l.SupersedesLicenseId,
        l.IsRevoked ? StandaloneLicenseStatus.Revoked
            : l.ExpireDate.HasValue && l.ExpireDate.Value <= DateTime.UtcNow ? StandaloneLicenseStatus.Expired
            : StandaloneLicenseStatus.Active,
        l.SchemaVersion, l.KeyId);
}
