/*
 * Whether a recruitment interview is held online or on site.
 */
namespace HRSystem.Domain.Enums;

public enum RecruitmentInterviewType
{
    Online = 0,
    OnSite = 1,
}
