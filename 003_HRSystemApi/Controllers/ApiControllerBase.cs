/*
 * Gives API controllers the caller's ids from JWT claims, the client's address and user agent, and
 * a single path from a failed Result to an error response.
 */
using System.Security.Claims;
using HRSystem.Application.Common;
using HRSystem.Infrastructure.Services;
using Microsoft.AspNetCore.Mvc;

namespace HRSystem.Api.Controllers;

/// <summary>
/// Turns a service's Result into the wire shape: the data itself on success; on failure 404 when
/// the message says not found, else 400, with { message, errors, errorCode }.
/// </summary>
[ApiController]
public abstract class ApiControllerBase : ControllerBase
{
    /// <summary>
    /// A missing or non-Guid claim gives Guid.Empty here, but null for the employee id.
    /// </summary>
    protected Guid CurrentUserId => ClaimGuid(JwtTokenGenerator.UserIdClaim) ?? Guid.Empty;

    protected Guid? CurrentEmployeeId => ClaimGuid(JwtTokenGenerator.EmployeeIdClaim);

    protected Guid CurrentAdminId => ClaimGuid(JwtTokenGenerator.AdminIdClaim) ?? Guid.Empty;

    protected string? ClientIp => HttpContext.Connection.RemoteIpAddress?.ToString();

    protected string? UserAgent => Request.Headers.UserAgent.ToString();

    protected ActionResult<T> FromResult<T>(Result<T> result) =>
        result.IsSuccess ? Ok(result.Data) : Failure(result.Error, result.Errors, result.ErrorCode);

    protected ActionResult Failure(string? message, IEnumerable<string>? errors = null, string? errorCode = null)
    {
        message ??= "The request failed.";
        // A null or empty errors list becomes a one-item list holding the message, so Errors is
        // never empty.
        var body = new ErrorResponse(message, errors?.ToList() is { Count: > 0 } list ? list : new List<string> { message }, errorCode);
        // A match anywhere in the text decides the status: "Employee not found" gives 404 and
        // "Invalid date" gives 400.
        return message.Contains("not found", StringComparison.OrdinalIgnoreCase) ? NotFound(body) : BadRequest(body);
    }

    private Guid? ClaimGuid(string type) =>
        Guid.TryParse(User.FindFirstValue(type), out var id) ? id : null;
}

public record ErrorResponse(string Message, List<string> Errors, string? ErrorCode);
