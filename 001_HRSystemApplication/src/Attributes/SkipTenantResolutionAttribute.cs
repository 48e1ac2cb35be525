namespace HRSystem.Application.Attributes;

/// <summary>
/// Marks a controller or action to bypass tenant resolution middleware and database querying rules.
/// Useful for endpoints like Registration and Login which happen before the tenant context is established.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = false)]
public sealed class SkipTenantResolutionAttribute : Attribute
{
}
