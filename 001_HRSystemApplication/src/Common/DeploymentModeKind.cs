/*
 * Two deployment modes, Cloud and Standalone, fixed to the numeric values 0 and 1.
 */
namespace HRSystem.Application.Common;

public enum DeploymentModeKind
{
    Cloud = 0,
    Standalone = 1
}
