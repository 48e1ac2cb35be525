/*
 * Who gives the reviews in a cycle: manager, self, peers or all-round.
 */
namespace HRSystem.Domain.Enums;

public enum ReviewerAssignment
{
    ManagerLed = 0,
    SelfReview = 1,
    PeerReview = 2,
    ThreeSixty = 3,
}
