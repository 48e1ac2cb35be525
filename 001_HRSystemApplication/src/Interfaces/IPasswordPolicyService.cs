/*
 * Declares password policy validation and generation of a policy-compliant password.
 */
using HRSystem.Application.Common;

namespace HRSystem.Application.Interfaces;

public interface IPasswordPolicyService
{
    Result<bool> ValidatePassword(string password);

    string GenerateCompliantPassword();
}
