using HRSystem.Domain.Common;

namespace HRSystem.Domain.Entities;

/// <summary>
/// An interview scheduled for a recruitment application.
/// </summary>
public class RecruitmentInterview : BaseEntity
{

}
