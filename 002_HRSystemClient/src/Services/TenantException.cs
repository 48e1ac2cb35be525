namespace HRSystem.Client.Services;

/// <summary>
/// The server refused the request because of the tenant: unknown, suspended or expired.
/// </summary>
public class TenantException : Exception
{
    public TenantException(TenantErrorType errorType, string message) : base(message) => ErrorType = errorType;

    public TenantErrorType ErrorType { get; }
}
