/*
 * Whether a job opening is open or closed, numbered zero and one.
 */
namespace HRSystem.Domain.Enums;

public enum JobOpeningStatus
{
    Open = 0,
    Closed = 1,
}
