namespace HRSystem.Application.DTOs;

/// <summary>
/// Resultado do diagnóstico de um caminho de conexão (hopping).
/// </summary>
public record ConnectionPathDiagnoseDto(
    string PathName,
    string Server,
    string Database,
    bool Select1Succeeded,
    string? Select1Error,
    bool? CanConnectSucceeded,
    string? CanConnectError
);
