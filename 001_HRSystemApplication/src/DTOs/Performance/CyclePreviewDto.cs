namespace HRSystem.Application.DTOs.Performance;

/// <summary>DTO representing the cycle preview.</summary>
public record CyclePreviewDto(
    int AffectedEmployeeCount,
    List<string> DepartmentNames);
