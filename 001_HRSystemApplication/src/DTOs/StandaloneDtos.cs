namespace HRSystem.Application.DTOs;

/// <summary>
/// بيانات تهيئة النظام في وضع التشغيل الذاتي
/// </summary>
public record InitializeStandaloneSetupDto(
    string CompanyName,
    string Domain,
    string AdminEmail,
    string AdminPassword,
    string LicenseKey,
    string DatabaseServer,
    string DatabaseName);

/// <summary>
/// بيانات تفعيل التراخيص
/// </summary>
public record ApplyStandaloneLicenseDto(
    string LicenseKey);

/// <summary>
/// نتيجة التهيئة
/// </summary>
public record InitializeStandaloneSetupResultDto(
    Guid TenantId,
    string Domain,
    string AdminEmail);

/// <summary>
/// حالة الترحيلات
/// </summary>
public record StandaloneMigrationStatusDto(
    bool MasterUpToDate,
    IReadOnlyList<TenantMigrationStatusDto> Tenants);

/// <summary>
/// One entry per tenant in StandaloneMigrationStatusDto.Tenants, while the master database is
/// covered by MasterUpToDate. Record equality compares PendingMigrations by list reference, so two
/// entries listing the same migration names are not equal.
/// </summary>
public record TenantMigrationStatusDto(
    Guid TenantId,
    string? TenantName,
    IReadOnlyList<string> PendingMigrations);

/// <summary>
/// نتيجة عملية النسخ الاحتياطي
/// </summary>
public record BackupResultDto(
    bool Success,
    string? BackupFolder,
    string? ErrorMessage);

/// <summary>
/// نتيجة التشخيص
/// </summary>
public record TenantConnectionDiagnoseDto(
    Guid TenantId,
    string? TenantName,
    string? InstanceName,
    ConnectionPathDiagnoseDto? FactoryPath,
    ConnectionPathDiagnoseDto? ManualPath,
    bool DecryptedConnectionStringsMatch);
