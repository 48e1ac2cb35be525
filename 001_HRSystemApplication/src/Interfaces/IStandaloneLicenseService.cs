/*
 * Issues, lists, revokes and verifies standalone license keys; issuing records who issued the key,
 * and verification runs synchronously, returning a Result with the verified license or an error.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;

namespace HRSystem.Application.Interfaces;

public interface IStandaloneLicenseService
{
    Task<Result<StandaloneLicenseDto>> IssueAsync(IssueStandaloneLicenseDto dto, string issuedBy, CancellationToken cancellationToken = default);

    Task<Result<List<StandaloneLicenseDto>>> GetAllAsync(CancellationToken cancellationToken = default);

    Task<Result<bool>> RevokeAsync(Guid licenseId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Each extra check input is optional and defaults to null: an expected installation id,
    /// locally revoked license ids and superseded token fingerprints.
    /// </summary>
    Result<VerifiedStandaloneLicenseDto> Verify(
        string licenseKey,
        Guid? expectedInstallationId = null,
        IReadOnlySet<Guid>? locallyRevokedLicenseIds = null,
        IReadOnlySet<string>? supersededTokenFingerprints = null);

    Result<VerifiedRevocationBundleDto> VerifyRevocationBundle(string signedBundle);
}
