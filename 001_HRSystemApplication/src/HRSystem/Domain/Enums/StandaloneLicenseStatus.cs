/*
 * States of a standalone license: active, revoked or expired.
 */
namespace HRSystem.Domain.Enums;

public enum StandaloneLicenseStatus
{
    Active = 0,
    Revoked = 1,
    Expired = 2,
}
