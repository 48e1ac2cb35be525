using System.Security.Claims;

namespace HRSystem.Application.Interfaces;

/// <summary>
/// Service for generating and validating JWT tokens
/// </summary>
public interface IJwtTokenGenerator
{
    /// <summary>
    /// Generates an access token with the specified claims
    /// </summary>
    string GenerateAccessToken(
        Guid userId,
        Guid tenantId,
        List<string> roles,
        List<string> permissions,
        Guid? employeeId = null);

    /// <summary>
    /// Admin tokens take only an id and an email, with none of the tenant, roles, permissions or
    /// employee id that GenerateAccessToken carries.
    /// </summary>
    string GenerateAdminAccessToken(
        Guid adminId,
        string email);
    
    /// <summary>
    /// Generates a secure refresh token
    /// </summary>
    string GenerateRefreshToken();
    
    /// <summary>
    /// Validates an access token and returns the claims principal
    /// </summary>
    ClaimsPrincipal? ValidateToken(string token);
}
