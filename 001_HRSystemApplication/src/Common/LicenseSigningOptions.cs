/*
 * Settings for the LicenseSigning section; issuer, audience and key id have defaults, while both
 * PEM keys stay null unless set.
 */
namespace HRSystem.Application.Common;

public class LicenseSigningOptions
{
    public const string SectionName = "LicenseSigning";

    public string Issuer { get; set; } = "GarreniaHR";
    public string Audience { get; set; } = "GarreniaHRStandalone";
    public string KeyId { get; set; } = "garrenia-standalone-v2";
    public string? PrivateKeyPem { get; set; }
    public string? PublicKeyPem { get; set; }
}
