/*
 * Tenant creation input: domain, database credentials, SubscriptionPlan and a nullable expiry
 * date; the employee cap and admin login default to null.
 */
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs;

public record CreateTenantDto(
    string Name, 
    string Domain, 
    string DatabaseName, 
    string UserName,
    string Password, 
    string DatabaseServer, 
    SubscriptionPlan Plan, 
    DateTime? ExpireDate,
    int? MaxEmployees = null,
    string? AdminEmail = null,
    string? AdminPassword = null);
