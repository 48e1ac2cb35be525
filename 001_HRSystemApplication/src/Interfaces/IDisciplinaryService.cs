/*
 * Declares disciplinary case operations that pass the DisciplinaryCase entity itself in and out
 * rather than DTOs, each wrapped in a Result.
 */
using HRSystem.Domain.Entities;
using HRSystem.Application.Common;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace HRSystem.Application.Interfaces
{
    public interface IDisciplinaryService
    {
        Task<Result<List<DisciplinaryCase>>> GetByEmployeeAsync(Guid employeeId);
        Task<Result<DisciplinaryCase>> GetAsync(Guid id);
        Task<Result<DisciplinaryCase>> CreateAsync(DisciplinaryCase incident);
        /// <summary>
        /// Update takes the target id separately from the incident body.
        /// </summary>
        Task<Result<DisciplinaryCase>> UpdateAsync(Guid id, DisciplinaryCase incident);
        Task<Result<bool>> DeleteAsync(Guid id);
    }
}
