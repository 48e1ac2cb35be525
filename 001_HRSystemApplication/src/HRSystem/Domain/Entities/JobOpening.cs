using HRSystem.Domain.Common;

namespace HRSystem.Domain.Entities;

/// <summary>
/// A vacancy that recruitment applications are made to.
/// </summary>
public class JobOpening : BaseEntity
{

}
