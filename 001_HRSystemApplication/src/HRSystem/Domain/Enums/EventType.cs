/*
 * Kinds of calendar event, from meetings and training to holidays and leave.
 */
namespace HRSystem.Domain.Enums;

public enum EventType
{
    Meeting = 0,
    CompanyMeeting = 1,
    Training = 2,
    PersonalTraining = 3,
    Town_Hall = 4,
    Holiday = 5,
    Leave = 6,
    Other = 7,
}
