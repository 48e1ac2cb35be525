/*
 * Lifecycle states of an employment contract, each with a fixed number.
 */
namespace HRSystem.Domain.Enums;

public enum ContractStatus
{
    Active = 0,
    Expired = 1,
    Renewed = 2,
    Terminated = 3,
}
