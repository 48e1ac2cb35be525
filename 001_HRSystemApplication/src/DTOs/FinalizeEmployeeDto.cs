/*
 * Option flags whose defaults send an invitation email, leave system login off and set no role.
 */
namespace HRSystem.Application.DTOs;

public record FinalizeEmployeeDto(
    bool SendInvitationEmail = true,
    bool EnableSystemLogin   = false,
    Guid? RoleId             = null
);
