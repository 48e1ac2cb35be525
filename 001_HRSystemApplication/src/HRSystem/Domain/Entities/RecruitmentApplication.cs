using HRSystem.Domain.Common;

namespace HRSystem.Domain.Entities;

/// <summary>
/// A candidate's application to a job opening.
/// </summary>
public class RecruitmentApplication : BaseEntity
{

}
