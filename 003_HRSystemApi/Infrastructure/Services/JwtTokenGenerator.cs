/*
 * Creates and validates the API's signed access tokens and makes opaque refresh tokens. Both kinds
 * of access token go through Create, using the same key, issuer and audience that
 * ValidationParameters checks. A token issued here therefore validates here while it is unexpired
 * and the key is unchanged.
 */
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using HRSystem.Application.Interfaces;
using HRSystem.Infrastructure.Tenancy;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace HRSystem.Infrastructure.Services;

/// <summary>
/// HMAC-SHA256 tokens signed with JwtSettings:Secret. A tenant user's token carries the user,
/// tenant and employee ids, roles and permissions and lasts 15 minutes; a super admin's carries
/// the admin id and e-mail with the SuperAdmin role and lasts 8 hours.
/// </summary>
public class JwtTokenGenerator : IJwtTokenGenerator
{
    /// <summary>
    /// Claim names shared with the code that reads tokens; UserIdClaim is also the name claim in
    /// ValidationParameters.
    /// </summary>
    public const string UserIdClaim = "user_id";
    public const string EmployeeIdClaim = "employee_id";
    public const string PermissionClaim = "permission";
    public const string AdminIdClaim = "admin_id";
    public const string SuperAdminRole = "SuperAdmin";

    private readonly SymmetricSecurityKey _key;
    private readonly string _issuer;
    private readonly string _audience;

    public JwtTokenGenerator(IConfiguration configuration)
    {
        _key = SigningKey(configuration);
        // Both settings fall back to the same default, and tokens are checked against exactly
        // these values.
        _issuer = configuration["JwtSettings:Issuer"] ?? "HRSystem";
        _audience = configuration["JwtSettings:Audience"] ?? "HRSystem";
    }

    /// <summary>
    /// The key of JwtSettings:Secret; without one (Development only) a key made for this process.
    /// </summary>
    public static SymmetricSecurityKey SigningKey(IConfiguration configuration)
    {
        var secret = configuration["JwtSettings:Secret"];
        if (string.IsNullOrWhiteSpace(secret))
        {
            // A generated 48-byte secret is written back into the configuration, so later calls in
            // this process build the same key; tokens signed with it stop validating after a
            // restart.
            secret = Convert.ToBase64String(RandomNumberGenerator.GetBytes(48));
            configuration["JwtSettings:Secret"] = secret;
        }
        return new SymmetricSecurityKey(Encoding.UTF8.GetBytes(secret));
    }

    /// <summary>
    /// A new parameter set is built on every read. The 30-second clock skew lets a token pass
    /// briefly after expiry. Admin tokens carry no user_id, so their identity name is null.
    /// </summary>
    public TokenValidationParameters ValidationParameters => new()
    {
        ValidIssuer = _issuer,
        ValidAudience = _audience,
        IssuerSigningKey = _key,
        ClockSkew = TimeSpan.FromSeconds(30),
        RoleClaimType = ClaimTypes.Role,
        NameClaimType = UserIdClaim
    };

    public string GenerateAccessToken(Guid userId, Guid tenantId, List<string> roles, List<string> permissions, Guid? employeeId = null)
    {
        // The tenant claim uses the middleware's claim name so that tenant resolution can read it.
        var claims = new List<Claim>
        {
            new(UserIdClaim, userId.ToString()),
            new(TenantResolutionMiddleware.TenantIdClaim, tenantId.ToString())
        };
        if (employeeId.HasValue)
            claims.Add(new Claim(EmployeeIdClaim, employeeId.Value.ToString()));
        // Each role and each permission becomes its own claim, so an empty list adds none.
        claims.AddRange(roles.Select(r => new Claim(ClaimTypes.Role, r)));
        claims.AddRange(permissions.Select(p => new Claim(PermissionClaim, p)));
        return Create(claims, TimeSpan.FromMinutes(15));
    }

    public string GenerateAdminAccessToken(Guid adminId, string email) => Create(new List<Claim>
    {
        new(AdminIdClaim, adminId.ToString()),
        new(ClaimTypes.Email, email),
        new(ClaimTypes.Role, SuperAdminRole)
    }, TimeSpan.FromHours(8));

    /// <summary>
    /// 64 random bytes, or 88 Base64 characters; not a JWT, and not stored here.
    /// </summary>
    public string GenerateRefreshToken() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(64));

    public ClaimsPrincipal? ValidateToken(string token)
    {
        // Blocks on the async handler; any failure, expiry included, gives null.
        var result = new JsonWebTokenHandler().ValidateTokenAsync(token, ValidationParameters).GetAwaiter().GetResult();
        return result.IsValid ? new ClaimsPrincipal(result.ClaimsIdentity) : null;
    }

    /// <summary>
    /// Expiry is counted from creation time: a tenant token made at 09:00 UTC expires at 09:15.
    /// </summary>
    private string Create(List<Claim> claims, TimeSpan lifetime) => new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
    {
        Subject = new ClaimsIdentity(claims),
        Issuer = _issuer,
        Audience = _audience,
        Expires = DateTime.UtcNow.Add(lifetime),
        SigningCredentials = new SigningCredentials(_key, SecurityAlgorithms.HmacSha256)
    });
}
