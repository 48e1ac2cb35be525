/*
 * Records for job openings: one read shape with display labels and counts, and separate input
 * shapes for creating and updating an opening.
 */
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.Recruitment;

/// <summary>
/// Each enum comes with a string label, and the department appears as an id, a name and display
/// text.
/// </summary>
public record JobOpeningDto(
    Guid Id,
    string Title,
    string? Description,
    string? Location,
    EmploymentType EmploymentType,
    string EmploymentTypeLabel,
    int Vacancies,
    JobOpeningStatus Status,
    string StatusLabel,
    Guid? DepartmentId,
    string? DepartmentName,
    string? DepartmentDisplay,
    Guid? PositionId,
    string? PositionDisplay,
    int Applicants,
    int DaysOpen,
    DateTime PostedDate,
    DateTime CreatedAt);

/// <summary>
/// There is no Status field, so the caller does not set a new opening's status.
/// </summary>
public record CreateJobOpeningDto(
    string Title,
    string? Description,
    string? Location,
    EmploymentType EmploymentType,
    int Vacancies,
    Guid? DepartmentId,
    Guid? PositionId,
    string? DepartmentName);

/// <summary>
/// Unlike the create record, this takes Status but not EmploymentType, so employment type cannot be
/// changed through it.
/// </summary>
public record UpdateJobOpeningDto(
    string Title,
    string? Description,
    string? Location,
    int Vacancies,
    JobOpeningStatus Status,
    Guid? DepartmentId,
    Guid? PositionId,
    string? DepartmentName);
